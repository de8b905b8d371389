using System;

/// <summary>
/// Keys held during a tick, sent in InputData. NetCallbacks writes the ...Down names and
/// ControllerKCC reads the upper-case ones; each pair is one bit.
/// </summary>
[Flags]
public enum InputState : int
{
    None = 0,
    forwardDown = 1 << 0,
    backwardDown = 1 << 1,
    leftDown = 1 << 2,
    rightDown = 1 << 3,
    runDown = 1 << 4,
    FORWARD = forwardDown,
    BACKWARD = backwardDown,
    LEFT = leftDown,
    RIGHT = rightDown,
    RUN = runDown
}
