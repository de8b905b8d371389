/// <summary>
/// The player's old movement script, named only by NetCallbacks' `using static`. Movement now
/// lives in ControllerKCC over SimpleKCC, and the input flags in InputAction and InputState.
/// </summary>
public static class PlayerMovement
{
}
