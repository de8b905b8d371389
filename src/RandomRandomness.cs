/*
 * Animator state behaviour that, on entering a state, sets the "Randomness" parameter and can turn
 * root motion on. On exiting, it can flag a SkinLoader with straightMeUp.
 */
using UnityEngine;
using Fusion;

public class RandomRandomness : StateMachineBehaviour
{
    [SerializeField] bool parentIsSkinLoader, enableRootMotion;
    private SkinLoader parentCode;

    void Awake()
    {
        if(parentIsSkinLoader)
        {
            // Takes whichever SkinLoader FindObjectOfType returns, which is not necessarily one on
            // this animator's object.
            parentCode = FindObjectOfType<SkinLoader>();
        }
    }

    public override void OnStateEnter(Animator animator, AnimatorStateInfo stateInfo, int layerIndex)
    {
        // With integer arguments the upper bound is exclusive, so the parameter gets a whole
        // number from 1 to 9.
        animator.SetFloat("Randomness", UnityEngine.Random.Range(1, 10));

        if(enableRootMotion)
        {
            // Root motion is only ever switched on here, never off.
            animator.applyRootMotion = true;
        }
    }

    public override void OnStateExit(Animator animator, AnimatorStateInfo stateInfo, int layerIndex)
    {
        if(parentIsSkinLoader)
        {
            parentCode.straightMeUp = true;
        }
    }
}
