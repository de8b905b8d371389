using Fusion;
using Fusion.Photon.Realtime;
using UnityEngine;

/// <summary>
/// Game-wide state shared between scenes. Owners fill in their own entries (Settings the input
/// manager, GameManager itself and the players parent, Player the local player); the two shared
/// waits are made once here.
/// </summary>
public static class CommonVars
{
    public static NetworkRunner netRunner;
    public static AppSettings appSettings;
    public static string preferedRegion;

    // Scene path of the level a public game goes to; sessions are named "<nextLevel>#n".
    public static string nextLevel = "Scenes/Levels/Level 0";

    public static bool died;
    public static bool paused;
    public static bool chatOpen;
    public static bool usingTerminal;
    public static bool playStoreVersion;

    public static InputManager inputManager;
    public static GameManager gameManager;
    public static Player ourPlayer;
    public static NetworkObject ourCar;
    public static Transform playersParent;

    public static WaitForSeconds oneSec = new WaitForSeconds(1);
    public static WaitForEndOfFrame oneFrame = new WaitForEndOfFrame();

    // The car slept in on Level 3, so Level 69 wakes the player up in it.
    public static string carModelISleptIn;
    public static string carOwnerISleptIn;
    public static byte carSeatISleptIn;
}
