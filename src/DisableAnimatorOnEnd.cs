/*
 * Once an animator state passes its halfway point while the Shake float is zero, turns the
 * Animator off and calls FadeIn on the parent ControllerKCC.
 */
using UnityEngine;

public class DisableAnimatorOnEnd : StateMachineBehaviour
{
    private ControllerKCC camShake;
    public override void OnStateUpdate(Animator animator, AnimatorStateInfo stateInfo, int layerIndex)
    {
        camShake = animator.gameObject.GetComponentInParent<ControllerKCC>();
        // For example, normalizedTime 0.6 with Shake 0 passes, but 0.4 does not.
        if (stateInfo.normalizedTime > 0.5f && animator.GetFloat("Shake") == 0)
        {
            // Disable the animator component
            animator.enabled = false;
            camShake.FadeIn();
        }
    }
}
