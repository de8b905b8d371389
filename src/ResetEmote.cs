/*
 * Sets the Emote integer back to zero whenever the attached state is entered.
 */
using UnityEngine;

public class ResetEmote : StateMachineBehaviour
{
    public override void OnStateEnter(Animator animator, AnimatorStateInfo stateInfo, int layerIndex)
    {
        animator.SetInteger("Emote", 0);
    }
}
