/*
 * Resets the animator's "dead" bool to false when its state is exited.
 */
using UnityEngine;

public class DisableDeathBoolWhenEntered : StateMachineBehaviour
{

    public override void OnStateExit(Animator animator, AnimatorStateInfo stateInfo, int layerIndex)
    {
        animator.SetBool("dead", false);
    }
}
