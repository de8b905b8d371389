/*
 * Acts as the Photon Fusion runner callback sink for a Unity game, and persists across scene
 * loads. It builds the local InputData: Update sets action bits every frame and OnInput adds
 * movement bits before handing the struct to the runner each tick. Connection events update the
 * loading text, show error panels or pass shutdown reasons to NetManager, and the leaderboard is
 * pruned when players leave. When the lobby's session list arrives, it either joins the fullest
 * open session for CommonVars.nextLevel or creates a new numbered one. The scene helpers at the
 * end turn a map name into a build index and a Fusion SceneRef for those loads.
 */
using Fusion;
using UnityEngine;
using TMPro;
using static PlayerMovement;
using System.Collections.Generic;
using UnityEngine.UI;
using Fusion.Photon.Realtime;
using Fusion.Sockets;
using System;
using System.Threading.Tasks;
using UnityEngine.SceneManagement;
public class NetCallbacks : MonoBehaviour, INetworkRunnerCallbacks
{   

    /// <summary>
    /// Prefab instantiated once per session in the moderator list; its first child must carry the
    /// Text used as the row label.
    /// </summary>
    [SerializeField] GameObject sessionButton;
    GameObject tempSpawnedSessionButton;

    NetManager netManager;

    private WaitForEndOfFrame waitAFrame = new WaitForEndOfFrame();
    private void Start()
    {
        // Needs an active object tagged NetManager with a NetManager component; FindWithTag
        // returns null otherwise, and the GetComponent call then throws.
        netManager = GameObject.FindWithTag("NetManager").GetComponent<NetManager>();
        DontDestroyOnLoad(gameObject);

        //destroy other NetCallbacks, since we added this script to network manager prefab
        NetCallbacks[] otherCallbacks = FindObjectsOfType<NetCallbacks>();
        // Destroy removes each other instance's whole GameObject, not just the component, and
        // takes effect at the end of the frame.
        foreach (NetCallbacks _callback in otherCallbacks)
        {
            if (_callback != this) Destroy(_callback.gameObject);
        }
    }

    InputData _data;
    /// <summary>
    /// Only the action bits are written here; OnInput writes the movement bits of the same struct,
    /// and the runner reads both.
    /// </summary>
    private void Update()
    {
        if (CommonVars.inputManager)
        {
            // XOR flips the bit on every frame the input is true, and nothing in this class clears
            // Actions. Holding horn for three frames turns Horning on, off, then on.
            _data.Actions = (_data.Actions ^ (CommonVars.inputManager.horn == true ? InputAction.Horning : InputAction.None ));
            _data.Actions = (_data.Actions ^ (CommonVars.inputManager.jump == true ? InputAction.Jumping : InputAction.None ));
        }
        else
        {
            _data.Actions = _data.Actions ^ (InputAction.None);
            _data.Actions = _data.Actions ^ (InputAction.None);
        }
    }

    public void OnPlayerJoined(NetworkRunner runner, PlayerRef player)
    {
        //gets callbacks on all peers, but only on the joined player will execute that operation

        if(player == runner.LocalPlayer)
        FindObjectOfType<ObjectSpawner>().SpawnAPlayer(player);
    }
    Player tempPlayer;
    Transform scoreboard;
    Transform spawnPoints;
    /// <summary>
    /// The leaving PlayerRef is not used; rows are matched by name instead. Each leaderboard row
    /// keeps its username Text on its third child. A row survives if any Player under
    /// CommonVars.playersParent has that username. Because Destroy is deferred, childCount and the
    /// indexes stay fixed during the loop. Example: rows A, B, C with players A and C left removes
    /// only row B.
    /// </summary>
    public void OnPlayerLeft(NetworkRunner runner, PlayerRef player)
    {
        scoreboard = UIStuff.leaderboard;
        for (int i = 0; i < scoreboard.childCount; i++)
        {
            bool stillPresent = false;
            for (int j = 0; j < CommonVars.playersParent.childCount; j++)
            {
                if (scoreboard.GetChild(i).GetChild(2).gameObject.GetComponent<Text>().text == CommonVars.playersParent.GetChild(j).GetComponent<Player>().username)
                {
                    stillPresent = true;
                }
            }
            if (!stillPresent)
            {
                Destroy(scoreboard.GetChild(i).gameObject);
            }
        }
    }
    /// <summary>
    /// Movement bits are ORed in, so several keys can be down in one tick, for example forward and
    /// run together.
    /// </summary>
    public void OnInput(NetworkRunner runner, NetworkInput input)
    {
        if (CommonVars.inputManager)
        {
            _data.States = (_data.States | (CommonVars.inputManager.forward ? InputState.forwardDown : InputState.None));
            _data.States = (_data.States | (CommonVars.inputManager.left ? InputState.leftDown : InputState.None));
            _data.States = (_data.States | (CommonVars.inputManager.backward ? InputState.backwardDown : InputState.None));
            _data.States = (_data.States | (CommonVars.inputManager.right ? InputState.rightDown : InputState.None));
            _data.States = (_data.States | (CommonVars.inputManager.run ? InputState.runDown : InputState.None));
        }
        else
        {
            _data.States = (_data.States | (InputState.None));
        }
        input.Set(_data); //can only be set once per tick
        // States are cleared after sending so released keys don't linger into the next tick;
        // Actions are left as they are.
        _data.States = InputState.None;
    }
    public void OnConnectedToServer(NetworkRunner runner)
    {
        if (UIStuff.loadingState)
        {
            UIStuff.loadingState.text = "Initializing world...";
        }
    }
    public void OnInputMissing(NetworkRunner runner, PlayerRef player, NetworkInput input) { } //HAS to be added, otherwise it's missing method! doesn't do anything tho, all the logic in inputs are in 'OnInput' method!
    public void OnShutdown(NetworkRunner runner, ShutdownReason shutdownReason) 
    {
        // netManager is assigned in Start, so this relies on Start having run before the runner
        // shuts down.
        netManager.ShowNetError(shutdownReason); 
    }

    public void OnDisconnectedFromServer(NetworkRunner runner)
    { } //has to be added
 
    public void OnConnectRequest(NetworkRunner runner, NetworkRunnerCallbackArgs.ConnectRequest request, byte[] token)
    {
        if (UIStuff.loadingState)
        {
            UIStuff.loadingState.text = "Successfully sent conncection request";
        }
    }
    /// <summary>
    /// Nothing is shown unless UIStuff.errorPanel exists. Timeout and ServerRefused share the
    /// generic connection message, and any other reason shows nothing.
    /// </summary>
    public void OnConnectFailed(NetworkRunner runner, NetAddress remoteAddress, NetConnectFailedReason reason)
    {
        if (UIStuff.errorPanel)
        {
            // Show user-friendly error based on the failure reason
            switch (reason)
            {
                case NetConnectFailedReason.Timeout:
                    UIStuff.ShowError(LangStrings.errorConnectionTitle, LangStrings.errorConnectionMessage);
                    break;
                case NetConnectFailedReason.ServerFull:
                    UIStuff.ShowError(LangStrings.errorGameFullTitle, LangStrings.errorGameFullMessage);
                    break;
                case NetConnectFailedReason.ServerRefused:
                    UIStuff.ShowError(LangStrings.errorConnectionTitle, LangStrings.errorConnectionMessage);
                    break;
                default:
                    break;
            }
        }
    }

    public void OnUserSimulationMessage(NetworkRunner runner, SimulationMessagePtr message) { }

    /// <summary>
    /// bestRoom is meaningful only while haveBestRoom is true; both flags and the count are reset
    /// at the start of each LoadTheBestRoom run.
    /// </summary>
    SessionInfo bestRoom;
    bool haveBestRoom = false;
    int mostPopulatedNumber = 0;
    StartGameArgs newArgs;

    public void OnSessionListUpdated(NetworkRunner runner, List<SessionInfo> sessionList)
    {
        // Not awaited; an exception in it is raised on the main loop and logged.
        LoadTheBestRoom(runner, sessionList);
    }
    /// <summary>
    /// Runs on every session list update. Moderators and rank "A" users in the Menu scene get a
    /// list of sessions and never auto-join. Everyone else joins the fullest open session for
    /// CommonVars.nextLevel, or creates one if none exists.
    /// </summary>
    async void LoadTheBestRoom(NetworkRunner runner, List<SessionInfo> sessionList)
    {
        haveBestRoom = false;
        mostPopulatedNumber = 0;
        if (AccountInfo.isMod || AccountInfo.rank == "A")
        {
            Scene currentScene = SceneManager.GetActiveScene();

            // Use the Scene's name property.
            string sceneName = currentScene.name;
            if (sceneName == "Menu")
            {
                // Four parents up from the list is the panel that must be shown for the list to be
                // visible.
                UIStuff.sessionsListForModerators.parent.parent.parent.parent.gameObject.SetActive(true);
            }
        }

        foreach (SessionInfo roomary in sessionList)
        {
            // Only rooms with at least one player, a free slot and a valid state count as
            // candidates.
            if (roomary.PlayerCount > 0 && roomary.PlayerCount < roomary.MaxPlayers && roomary.IsValid == true)
            {
                // The map is the text before '#'. Strict > keeps the first room seen on a tie.
                // Example: with nextLevel "Level 1", rooms "Level 1#0" (3/10), "Level 1#2" (5/10)
                // and "Level 2#1" (8/10) give "Level 1#2".
                if (roomary.PlayerCount > mostPopulatedNumber && roomary.Name.Split('#')[0] == CommonVars.nextLevel)
                {
                    mostPopulatedNumber = roomary.PlayerCount;
                    haveBestRoom = true;
                    bestRoom = roomary;
                }
                // The moderator list is filled from every room passing the count check, whatever
                // its level.
                if (AccountInfo.isMod || AccountInfo.rank == "A")
                {
                    Scene currentScene = SceneManager.GetActiveScene();

                    // Use the Scene's name property.
                    string sceneName = currentScene.name;
                    if (sceneName == "Menu")
                    {
                        bool alreadyExists = false;
                        for (int i = 0; i < UIStuff.sessionsListForModerators.childCount; i++)
                        {
                            // A session is listed once, keyed by the button GameObject's name; the
                            // label prefix is the button's position among its siblings.
                            if (UIStuff.sessionsListForModerators.GetChild(i).gameObject.name == roomary.Name)
                            {
                                alreadyExists = true;
                            }
                        }
                        if (!alreadyExists)
                        {
                            tempSpawnedSessionButton = Instantiate(sessionButton, UIStuff.sessionsListForModerators);
                            tempSpawnedSessionButton.name = roomary.Name;
                            tempSpawnedSessionButton.transform.GetChild(0).GetComponent<Text>().text = tempSpawnedSessionButton.transform.GetSiblingIndex() + "- Session Name: " + roomary.Name + " | Player Count: " + roomary.PlayerCount + " | Map: " + roomary.Name.Split('#')[0];
                        }
                    }
                }
            }
        }
        if (haveBestRoom)
        {
            // For moderators in the Menu scene the method stops here, hiding the loading panel
            // instead of joining.
            if (AccountInfo.isMod || AccountInfo.rank == "A")
            {
                Scene currentScene = SceneManager.GetActiveScene();

                // Use the Scene's name property.
                string sceneName = currentScene.name;
                if (sceneName == "Menu")
                {
                    UIStuff.loadingPanel.SetActive(false);
                    return;
                }
            }
            string mapName = bestRoom.Name.Split('#')[0];
            int sceneIndex = GetLegacySceneIndex(mapName);
            // With EnableClientSessionCreation false, the join fails rather than creating a new
            // session if the chosen one has just closed. The scene comes from the map prefix of
            // the session name.
            await FindObjectOfType<NetManager>().LoadLevel(sceneIndex, new StartGameArgs()
            {
                GameMode = GameMode.Shared,
                SessionName = bestRoom.Name,
                SceneManager = GameObject.FindWithTag("NetManager").GetComponent<NetworkSceneManagerDefault>(),
                EnableClientSessionCreation = false,
                Scene = GetFusionSceneRef(mapName),

                CustomPhotonAppSettings = (FusionAppSettings)CommonVars.appSettings,
                CustomLobbyName = "TheLobby",

                AuthValues = AccountInfo.authValues
            }, init: false);
        }
        else
        {
            if (AccountInfo.isMod || AccountInfo.rank == "A")
            {
                Scene currentScene = SceneManager.GetActiveScene();

                // Use the Scene's name property.
                string sceneName = currentScene.name;
                if (sceneName == "Menu")
                {
                    UIStuff.loadingPanel.SetActive(false);
                    return;
                }
            }
            int sceneIndex = GetLegacySceneIndex(CommonVars.nextLevel);
            // Numbering starts at the total session count across all maps and steps up until the
            // name is unused. Example: three sessions including "Level 1#3" with nextLevel "Level
            // 1" gives "Level 1#4".
            int sessionNumber = sessionList.Count;
            while (sessionList.Exists(room => room.Name == CommonVars.nextLevel + "#" + sessionNumber)) sessionNumber++;
            newArgs = new StartGameArgs()
            {
                GameMode = GameMode.Shared,
                SessionName = CommonVars.nextLevel + "#" + sessionNumber,
                SceneManager = GameObject.FindWithTag("NetManager").GetComponent<NetworkSceneManagerDefault>(),
                Scene = GetFusionSceneRef(CommonVars.nextLevel),

                CustomPhotonAppSettings = (FusionAppSettings)CommonVars.appSettings,

                AuthValues = AccountInfo.authValues
            };
            // Unlike the join path, these args set no CustomLobbyName and leave client session
            // creation unset. The load goes through NetManager's coroutine rather than LoadLevel.
            StartCoroutine(FindObjectOfType<NetManager>().CheckUserInfoThenLoadLevel(sceneIndex, newArgs));
        }
    }
    public void OnCustomAuthenticationResponse(NetworkRunner runner, Dictionary<string, object> data) { }

    public void OnReliableDataReceived(NetworkRunner runner, PlayerRef player, System.ArraySegment<byte> data) { }
    public void OnSceneLoadDone(NetworkRunner runner) 
    {
        
    }
    public void OnSceneLoadStart(NetworkRunner runner) 
    {
        if (UIStuff.loadingState)
        {
            UIStuff.loadingState.text = "Loading level...\n<size=12><color=grey>This might take a while depending on the level</color></size>";
        }
    }

    public void OnHostMigration(NetworkRunner runner, HostMigrationToken hostMigrationToken)
    { }

    /// <summary>
    /// Uses Unity's build index when the path is in the build settings. Otherwise it normalises
    /// backslashes and matches known level names to fixed indexes 4–15, returning -1 for anything
    /// else. Example: "Assets\Scenes\Levels\Level 3.unity" not in the build settings becomes
    /// ".../Level 3.unity" and returns 9.
    /// </summary>
    private int GetLegacySceneIndex(string scenePath)
    {
        int buildIndex = SceneUtility.GetBuildIndexByScenePath(scenePath);
        if (buildIndex >= 0) return buildIndex;

        scenePath = scenePath.Replace('\\', '/');

        if (IsScenePath(scenePath, "Level -0")) return 4;
        if (IsScenePath(scenePath, "Level 1")) return 5;
        if (IsScenePath(scenePath, "Level 2")) return 6;
        if (IsScenePath(scenePath, "The Hub")) return 7;
        if (IsScenePath(scenePath, "Level 19")) return 8;
        if (IsScenePath(scenePath, "Level 3")) return 9;
        if (IsScenePath(scenePath, "Level 4")) return 10;
        if (IsScenePath(scenePath, "Level 6")) return 11;
        if (IsScenePath(scenePath, "Level 12")) return 12;
        if (IsScenePath(scenePath, "Level 202")) return 13;
        if (IsScenePath(scenePath, "Level 69")) return 14;
        if (IsScenePath(scenePath, "Level Fun =)")) return 15;

        return -1;
    }

    /// <summary>
    /// An addressable asset path is preferred for indexes 4–15. Otherwise it falls back to the
    /// build index, and finally logs and returns SceneRef.None, which the StartGameArgs above would
    /// then carry.
    /// </summary>
    private SceneRef GetFusionSceneRef(string scenePath)
    {
        int sceneIndex = GetLegacySceneIndex(scenePath);
        string addressableScenePath = GetAddressableScenePath(sceneIndex);
        if (!string.IsNullOrEmpty(addressableScenePath))
        {
            return SceneRef.FromPath(addressableScenePath);
        }

        int buildIndex = SceneUtility.GetBuildIndexByScenePath(scenePath);
        if (buildIndex >= 0)
        {
            return SceneRef.FromIndex(buildIndex);
        }

        Debug.LogError("Could not resolve scene path: " + scenePath);
        return SceneRef.None;
    }

    /// <summary>
    /// Reverse of the table in GetLegacySceneIndex; an index added there needs a matching path
    /// here, or GetFusionSceneRef falls back to build indexes.
    /// </summary>
    private string GetAddressableScenePath(int sceneIndex)
    {
        switch (sceneIndex)
        {
            case 4: return "Assets/Scenes/Levels/Level -0.unity";
            case 5: return "Assets/Scenes/Levels/Level 1.unity";
            case 6: return "Assets/Scenes/Levels/Level 2.unity";
            case 7: return "Assets/Scenes/Levels/The Hub.unity";
            case 8: return "Assets/Scenes/Levels/Level 19.unity";
            case 9: return "Assets/Scenes/Levels/Level 3.unity";
            case 10: return "Assets/Scenes/Levels/Level 4.unity";
            case 11: return "Assets/Scenes/Levels/Level 6.unity";
            case 12: return "Assets/Scenes/Levels/Level 12.unity";
            case 13: return "Assets/Scenes/Levels/Level 202.unity";
            case 14: return "Assets/Scenes/Levels/Level 69.unity";
            case 15: return "Assets/Scenes/Levels/Level Fun =).unity";
            default: return null;
        }
    }

    private bool IsScenePath(string scenePath, string sceneName)
    {
        // The name must follow a '/', with or without ".unity", ignoring case. So "/Level 1" does
        // not match a path ending in "/Level 12", and the order of the checks above doesn't
        // matter.
        return scenePath.EndsWith("/" + sceneName, System.StringComparison.OrdinalIgnoreCase) ||
               scenePath.EndsWith("/" + sceneName + ".unity", System.StringComparison.OrdinalIgnoreCase);
    }

    //INetworkRunnerCallbacks.cs Interface callback fallbacks
    void INetworkRunnerCallbacks.OnObjectExitAOI(NetworkRunner runner, NetworkObject obj, PlayerRef player) { }
    /// <summary>
    /// Explicit implementations of the remaining interface members; their empty bodies leave these
    /// events unhandled.
    /// </summary>
    void INetworkRunnerCallbacks.OnObjectEnterAOI(NetworkRunner runner, NetworkObject obj, PlayerRef player) { }
    void INetworkRunnerCallbacks.OnDisconnectedFromServer(NetworkRunner runner, NetDisconnectReason reason) { }
    void INetworkRunnerCallbacks.OnReliableDataReceived(NetworkRunner runner, PlayerRef player, ReliableKey key, ArraySegment<byte> data) { }
    void INetworkRunnerCallbacks.OnReliableDataProgress(NetworkRunner runner, PlayerRef player, ReliableKey key, float progress) { }

    public void LogThis(string what)
    { }
}
