using UnityEngine;

/// <summary>
/// Scrolling forward fires the "Go" trigger and scrolling back fires "Back" on an Animator that
/// must be on the same object.
/// </summary>
public class AnimatorDebug : MonoBehaviour
{
    
    Animator animator;

    // Start is called before the first frame update
    void Start()
    {
        animator = GetComponent<Animator>();
    }

    // Update is called once per frame
    void Update()
    {

        if (Input.GetAxis("Mouse ScrollWheel") > 0f) // forward
        {
            animator.SetTrigger("Go");
        }
        if (Input.GetAxis("Mouse ScrollWheel") < 0f) // backwards
        {
		    animator.SetTrigger("Back");
        }
        
            
        
    }
}
