/*
 * Clears the bool parameter named by boolName when the animator leaves the attached state;
 * entering the state does nothing.
 */
using UnityEngine;

public class DisableBoolOnEnd : StateMachineBehaviour
{
    public string boolName;
    public override void OnStateEnter(Animator animator, AnimatorStateInfo stateInfo, int layerIndex)
    {
    }

    public override void OnStateExit(Animator animator, AnimatorStateInfo stateInfo, int layerIndex)
    {
        animator.SetBool(boolName, false);
    }
}
