/*
 * Keeps a chosen item's visuals in step with an animator state through the parent
 * CharacterCustomizationHandler: entering the state asks the handler to show the item, and exiting
 * asks it to hide it. During the state, each update checks the item's three visual objects (plain,
 * F and first-person). If none of them is active in the hierarchy, it asks the handler to show the
 * item again. The handler is looked up from the animator's parents on every callback rather than
 * cached.
 */
using UnityEngine;

public class ShowItemInHand : StateMachineBehaviour
{
    /// <summary>
    /// Set in the inspector; it selects which item's visuals the handler shows and hides.
    /// </summary>
    [SerializeField]
    Items whichItem;

    // OnStateEnter is called when a transition starts and the state machine starts to evaluate this state
    override public void OnStateEnter(Animator animator, AnimatorStateInfo stateInfo, int layerIndex)
    {
        // play the shit
        animator.GetComponentInParent<CharacterCustomizationHandler>().ShowItemTypeShit(whichItem);
    }

    // OnStateExit is called when a transition ends and the state machine finishes evaluating this state
    override public void OnStateExit(Animator animator, AnimatorStateInfo stateInfo, int layerIndex)
    {
        // hide the shit
        animator.GetComponentInParent<CharacterCustomizationHandler>().HideItemTypeShit(whichItem);
    }

    override public void OnStateUpdate(Animator animator, AnimatorStateInfo stateInfo, int layerIndex)
    {
        // Stays false unless the switch below finds all three visuals of the item inactive.
        bool showTheShit = false;
        CharacterCustomizationHandler c = animator.GetComponentInParent<CharacterCustomizationHandler>();

        switch (whichItem)
        {
            case Items.Knife:
                // For example, if only the first-person knife object is active, the condition is
                // false and no show call is made this frame.
                if (!c.knifeVisual.activeInHierarchy && !c.knifeVisualF.activeInHierarchy && !c.knifeVisualFirstPerson.activeInHierarchy)
                {
                    showTheShit = true;
                }
                break;
            case Items.Flashlight:
                if (!c.flashlightVisual.activeInHierarchy && !c.flashlightVisualF.activeInHierarchy && !c.flashlightVisualFirstPerson.activeInHierarchy)
                {
                    showTheShit = true;
                }
                break;
            case Items.AlmondWater:
                if (!c.almondWaterVisual.activeInHierarchy && !c.almondWaterVisualF.activeInHierarchy && !c.almondWaterVisualFirstPerson.activeInHierarchy)
                {
                    showTheShit = true;
                }
                break;
            case Items.GreasyMarshmallows:
                if (!c.greasyMarshmallowsVisual.activeInHierarchy && !c.greasyMarshmallowsVisualF.activeInHierarchy && !c.greasyMarshmallowsVisualFirstPerson.activeInHierarchy)
                {
                    showTheShit = true;
                }
                break;
            case Items.SquirtGun:
                if (!c.squirtGunVisual.activeInHierarchy && !c.squirtGunVisualF.activeInHierarchy && !c.squirtGunVisualFirstPerson.activeInHierarchy)
                {
                    showTheShit = true;
                }
                break;
            // These items have no visual check here, so the update never shows them again; only
            // entering and exiting the state affect them.
            case Items.Fists:
                break;
            case Items.MemoryJar:
                break;
            case Items.OfficeTerminal:
                break;
            case Items.InvoluntarilyPortableRadio:
                break;
            case Items.HealthKit:
                break;
            case Items.ParticleEffect:
                break;
            case Items.Door:
                break;
            case Items.NoClipPoint:
                break;
            case Items.Chips:
                break;
            case Items.Vehicle:
                break;
            default:
                break;
        }

        if (showTheShit)
        {
            // Fetches the handler again rather than reusing c from the lookup above.
            animator.GetComponentInParent<CharacterCustomizationHandler>().ShowItemTypeShit(whichItem);
        }
    }
}
