/*
 * Keeps the camera rig easing toward a target transform each frame, and picks a target when it has
 * none, outside the "Menu" scene. A live player gets the child of CommonVars.playersParent that
 * has input authority. After CommonVars.died is set, it falls back to the first child. NextPlayer
 * and PreviousPlayer cycle through those same children by sibling index, so they expect
 * cameraTarget to be a current child of that parent.
 */
using UnityEngine;
using UnityEngine.SceneManagement;
using Fusion;
using Steamworks;

public class PlayerCamera : MonoBehaviour
{
    [SerializeField] private float followPower;
    public Transform cameraTarget;

    private void Update()
    {
        // A destroyed target compares as false here, so the else branch picks a new target on the
        // next frame.
        if (cameraTarget)
        {
            // The lerp factor is deltaTime times followPower, so at 60 fps with followPower 5 the
            // camera covers about 8% of the remaining distance each frame: fast when far, slowing
            // as it closes.
            transform.position = Vector3.Lerp(transform.position, cameraTarget.position, Time.deltaTime * followPower);
        }
        else
        {
            if (SceneManager.GetActiveScene().name != "Menu")
            {
                if (!CommonVars.died)
                {
                    // If more than one child had input authority, the last one in sibling order
                    // would win.
                    foreach (Transform player in CommonVars.playersParent)
                    {
                        if (player.gameObject.GetComponent<NetworkObject>().HasInputAuthority)
                        {
                            cameraTarget = player;
                        }
                    }
                }
                else
                {
                    if (CommonVars.playersParent.childCount > 0)
                    {
                        cameraTarget = CommonVars.playersParent.GetChild(0);
                    }
                }
            }
        }
    }

    /// <summary>
    /// The index wraps, so with three players the order is 0, 1, 2, 0; the parent must have at
    /// least one child.
    /// </summary>
    public void NextPlayer()
    {
        if(cameraTarget.GetSiblingIndex() + 1 < CommonVars.playersParent.childCount)
        {
            cameraTarget = CommonVars.playersParent.GetChild(cameraTarget.GetSiblingIndex() + 1);
        }
        else
        {
            cameraTarget = CommonVars.playersParent.GetChild(0);
        }
    }
    
    /// <summary>
    /// Counterpart of NextPlayer that wraps from index 0 back to the last child.
    /// </summary>
    public void PreviousPlayer()
    {
        if (cameraTarget.GetSiblingIndex() - 1 >= 0)
        {
            cameraTarget = CommonVars.playersParent.GetChild(cameraTarget.GetSiblingIndex() - 1);
        }
        else
        {
            cameraTarget = CommonVars.playersParent.GetChild(CommonVars.playersParent.childCount - 1);
        }
    }
}
