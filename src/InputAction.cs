using System;

/// <summary>
/// One-shot actions sent in InputData (4 bytes at offset 4). NetCallbacks toggles Jumping and
/// Horning; ControllerKCC reads JUMP, the same bit.
/// </summary>
[Flags]
public enum InputAction : int
{
    None = 0,
    Jumping = 1 << 0,
    Horning = 1 << 1,
    JUMP = Jumping
}
