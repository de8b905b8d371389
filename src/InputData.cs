/*
 * Network input packed as explicit bit flags: actions and held states are tested by mask, and
 * Preprocess turns the raw actions into only the bits that changed since the previous input.
 */
using System.Runtime.InteropServices;
using UnityEngine;
using Fusion;

// Custom struct network input.
// All INetworkInput should be explicit and marked with StructLayout.
[StructLayout(LayoutKind.Explicit)]
public struct  InputData : INetworkInput {
    [FieldOffset(0)]
    private NetworkBool _isPreprocessed;

    [FieldOffset(4)]
	public InputAction Actions;

	[FieldOffset(8)]
	public InputState States;

    public bool GetAction(InputAction action) {
        return ((Actions & action) == action);
    }
    public bool GetState(InputState state) {
        return ((States & state) == state);
    }
    public InputAction Preprocess(InputAction previousActions) {
        InputAction output = Actions;

        // With previous 0b01 and current 0b11, Actions becomes 0b10 while the raw 0b11 is
        // returned.
        Actions = previousActions ^ Actions;
        _isPreprocessed = true;
        return output;
    }
}
