using System.Collections;
using System.Collections.Generic;
using UnityEngine;

/// <summary>
/// Turns the player's keys into flags the game reads each frame. Held keys (forward, backward,
/// left, right, run) stay true while held; the others (jump, horn, use, pause, inventory,
/// switchWeapons) are true only on the frame they are pressed. With on-screen input, or when
/// overrideDefaultInput is set, the keyboard is not read and the on-screen buttons set the flags
/// through InputDownForAFrame.
/// </summary>
public class InputManager : MonoBehaviour
{
    public bool forward, backward, left, right, run;
    public bool jump, horn, use, pause, inventory, switchWeapons;
    public bool onScreenInput;
    public bool overrideDefaultInput;

    // Index 0 holds the on-foot controls, index 1 the driving controls.
    public GameObject[] showWhenMobile;

    private readonly HashSet<string> downForAFrame = new HashSet<string>();
    private bool inAVehicle, asPassenger;

    void Update()
    {
        if (!overrideDefaultInput && !onScreenInput)
        {
            forward = Input.GetKey(KeyCode.W);
            backward = Input.GetKey(KeyCode.S);
            left = Input.GetKey(KeyCode.A);
            right = Input.GetKey(KeyCode.D);
            run = Input.GetKey(KeyCode.LeftShift);
            jump = Input.GetKeyDown(KeyCode.Space);
            horn = Input.GetKeyDown(KeyCode.H);
            use = Input.GetKeyDown(KeyCode.E);
            pause = Input.GetKeyDown(KeyCode.P);
            inventory = Input.GetKeyDown(KeyCode.Tab);
            switchWeapons = Input.GetKeyDown(KeyCode.Q);
        }

        // A button pressed for a frame stays down whatever order the scripts update in.
        foreach (string input in downForAFrame)
        {
            SetInput(input, true);
        }
    }

    public void InputDownForAFrame(string input)
    {
        StartCoroutine(DownForAFrame(input));
    }

    private IEnumerator DownForAFrame(string input)
    {
        downForAFrame.Add(input);
        SetInput(input, true);
        yield return null;
        downForAFrame.Remove(input);
        SetInput(input, false);
    }

    private void SetInput(string input, bool down)
    {
        switch (input)
        {
            case "forward": forward = down; break;
            case "backward": backward = down; break;
            case "left": left = down; break;
            case "right": right = down; break;
            case "run": run = down; break;
            case "jump": jump = down; break;
            case "horn": horn = down; break;
            case "use": use = down; break;
            case "pause": pause = down; break;
            case "inventory": inventory = down; break;
            case "switchWeapons": switchWeapons = down; break;
            default: Debug.LogError("No input named " + input); break;
        }
    }

    /// <summary>
    /// Turns the on-screen controls on or off. Waits a frame so the level's UI has started.
    /// </summary>
    public IEnumerator ScreenInput(bool on)
    {
        onScreenInput = on;
        yield return null;
        ShowControls();
    }

    /// <summary>
    /// In a vehicle the driver gets the driving controls; a passenger keeps the on-foot ones.
    /// </summary>
    public void ShowOrHideVehicleInput(bool show, bool passenger)
    {
        inAVehicle = show;
        asPassenger = passenger;
        ShowControls();
    }

    private void ShowControls()
    {
        if (showWhenMobile == null) return;
        for (int i = 0; i < showWhenMobile.Length; i++)
        {
            if (!showWhenMobile[i]) continue;
            bool driving = inAVehicle && !asPassenger;
            showWhenMobile[i].SetActive(onScreenInput && (i == 0 ? !driving : driving));
        }
    }
}
