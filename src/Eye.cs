using UnityEngine;

/// <summary>
/// The player's state as the HUD eye shows it. Only the local player's eye drives the HUD
/// animator; entities may set the state of any player.
/// </summary>
public class Eye : MonoBehaviour
{
    public EyeState currentState = EyeState.Normal;

    public void Be(EyeState state)
    {
        currentState = state;

        if (UIStuff.eyeAnimator && CommonVars.ourPlayer && CommonVars.ourPlayer.gameObject == gameObject)
        {
            // Pursuit is the "Scared" animation; every other state plays the state of its name.
            UIStuff.eyeAnimator.Play(state == EyeState.Pursuit ? "Scared" : state.ToString());
        }
    }
}
