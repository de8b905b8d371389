/*
 * Connects the game to Photon Fusion sessions. On startup it picks a region, builds default
 * main-menu session arguments and fetches the user's account record over HTTP before any level
 * loads. The account coroutine fills AccountInfo from a pipe-separated reply and stops on a ban or
 * an error. Otherwise it hands off to LoadLevel, which checks DLC scenes, replaces the
 * NetworkRunner, and either joins the custom lobby or starts a game on the scene ref from
 * GetFusionSceneRef. Shared state lives in CommonVars, AccountInfo and UIStuff, with the runner
 * kept in CommonVars.netRunner. A self-restarting coroutine refreshes the ping display each
 * second, and ShowNetError turns Fusion shutdown reasons into on-screen errors.
 */
using System.Collections;
using System.Threading.Tasks;
using TMPro;
using UnityEngine;
using UnityEngine.Networking;
using UnityEngine.SceneManagement;
using UnityEngine.UI;
using Fusion;
using Fusion.Photon.Realtime;
using Fusion.Sockets;
using System.Linq;

public class NetManager : MonoBehaviour
{
    #region Menu Shit
    /// <summary>
    /// When set, Start skips the main menu and joins a session named "Test#0" on the build index in
    /// levelToLoadInsteadOfMenu.
    /// </summary>
    [SerializeField] bool dontLoadMenu;
    [SerializeField] int levelToLoadInsteadOfMenu;

    #endregion

    /// <summary>
    /// Prefab that SpawnTheNetRunner instantiates to get a fresh NetworkRunner for each new
    /// connection.
    /// </summary>
    [SerializeField] GameObject netRunner;
    [SerializeField] string gameName;

    /// <summary>
    /// Maps ping to a colour, where 0 ms samples the left end and 1000 ms the right end.
    /// </summary>
    [SerializeField] Gradient pingGradient;

    StartGameResult result;

    /// <summary>
    /// While true, Update rewrites the loading label each frame from the runner's cloud state;
    /// LoadLevel raises and clears it around connecting.
    /// </summary>
    bool updateLoadingState;
    NetworkSceneManagerDefault sceneProvider;

    double ping;
    Image pingIcon;

    StartGameArgs menuArgs;
    StartGameArgs newArgs;

    UnityWebRequest currentWebRequest;
    WWWForm currentForm;
    /// <summary>
    /// Counts consecutive failed account requests; a successful reply resets it to 0.
    /// </summary>
    int retries;

    WaitForSeconds oneSecWait;

    bool canLoadNextLevel;

    // Start is called before the first frame update
    void Start()
    {
        oneSecWait = new WaitForSeconds(1);

        // Lets the app keep updating while it does not have focus.
        Application.runInBackground = true;

        CommonVars.netRunner = FindObjectOfType<NetworkRunner>();

        // Retrieves the player's prefered region from PlayerPrefs
        if (PlayerPrefs.HasKey("PreferedRegion"))
        {
            CommonVars.preferedRegion = PlayerPrefs.GetString("PreferedRegion");
        }
        else
        {
            // With no saved preference, the region falls back to "eu".
            CommonVars.preferedRegion = "eu";
        }

        // Must run after the preferred region is known, because it builds CommonVars.appSettings
        // from it and both sets of start arguments below read those settings.
        SetRegion();

        sceneProvider = GetComponent<NetworkSceneManagerDefault>();

        // Makes this thing persistent
        if (FindObjectOfType<NetManager>() && FindObjectOfType<NetManager>() != this)
        { Destroy(FindObjectOfType<NetManager>().gameObject); }
        DontDestroyOnLoad(gameObject);

        // Default arguments used whenever LoadLevel is called with menu set. Range(0, 9) on ints
        // gives 0 to 8, and the lobby and session names are drawn separately, so they can differ,
        // e.g. "MainMenu#3" and "MainMenu#7".
        menuArgs = new StartGameArgs()
        {
            CustomLobbyName = "MainMenu#" + UnityEngine.Random.Range(0, 9).ToString(),
            GameMode = GameMode.AutoHostOrClient,
            SessionName = "MainMenu#" + UnityEngine.Random.Range(0, 9).ToString(),
            SceneManager = GetComponent<NetworkSceneManagerDefault>(),
            PlayerCount = 20,
            Scene = SceneRef.FromIndex(1),
            CustomPhotonAppSettings = CommonVars.appSettings,
            AuthValues = AccountInfo.authValues
        };

        if (dontLoadMenu)
        {
            var scene = levelToLoadInsteadOfMenu;
            var args = new StartGameArgs()
            {
                GameMode = GameMode.AutoHostOrClient,
                SessionName = "Test#0",
                SceneManager = GetComponent<NetworkSceneManagerDefault>(),
                Scene = SceneRef.FromIndex(levelToLoadInsteadOfMenu),
                CustomPhotonAppSettings = CommonVars.appSettings,
                CustomLobbyName = "TheLobby",
                AuthValues = AccountInfo.authValues
            };
            StartCoroutine(CheckUserInfoThenLoadLevel(scene, args));
        }
        else
        {
            // We load the MainMenu
            var scene = 1;
            // These empty arguments are never used, because passing menu as true makes LoadLevel
            // substitute menuArgs.
            var args = new StartGameArgs();
            StartCoroutine(CheckUserInfoThenLoadLevel(scene, args, false, true));
        }

        StartCoroutine(ShowPing());
    }

    /// <summary>
    /// Rebuilds the Photon settings for CommonVars.preferedRegion and shuts down a running runner,
    /// so the next connection is made with the new region.
    /// </summary>
    public void SetRegion()
    {
        CommonVars.appSettings = BuildCustomAppSetting(CommonVars.preferedRegion);

        if (CommonVars.netRunner.IsRunning)
        {
            CommonVars.netRunner.Shutdown();
        }
    }

    private void Update()
    {
        if (updateLoadingState)
        {
            if (CommonVars.netRunner && CommonVars.netRunner.IsCloudReady)
            {
                UIStuff.loadingState.text = "Retrieving data...";
            }
            else
            {
                UIStuff.loadingState.text = "Waiting for response...";
            }
        }
    }

    /// <summary>
    /// Runs once, waits one second and then starts itself again, so the display refreshes about
    /// every second for the object's lifetime. Nothing is updated while there is no ping label or
    /// no connected runner.
    /// </summary>
    IEnumerator ShowPing()
    {
        if (UIStuff.pingText && CommonVars.netRunner && CommonVars.netRunner.IsConnectedToServer)
        {
            if (!pingIcon)
            { pingIcon = UIStuff.pingText.transform.parent.GetChild(1).GetComponent<Image>(); }

            ping = CommonVars.netRunner.GetPlayerRtt(CommonVars.netRunner.LocalPlayer);
            // The round-trip time comes back in seconds; for example, 0.25 becomes 250 ms, which
            // samples the gradient at 0.25.
            ping *= 1000; // Convert it to ms

            pingIcon.color = pingGradient.Evaluate((float)ping / 1000f);

            // Only moderators and users of rank "A" see the detailed text with region, ping and
            // session name; everyone else sees only the coloured icon.
            if (AccountInfo.isMod || AccountInfo.rank == "A")
            {
                if (UIStuff.pingText)
                {
                    if (!UIStuff.pingText.enabled)
                    { UIStuff.pingText.enabled = true; }

                    UIStuff.pingText.text = $"<b>Region:</b> {CommonVars.netRunner.SessionInfo.Region}\n<b>Ping:</b> <color=#{ColorUtility.ToHtmlStringRGB(pingGradient.Evaluate((float)ping / 1000f))}>{ping.ToString("N")}</color>\n<b>Session Name:</b> {CommonVars.netRunner.SessionInfo.Name}";
                }
            }
        }

        yield return oneSecWait;
        StartCoroutine(ShowPing());
    }

    /// <summary>
    /// Destroys the current runner's GameObject, if there is one, and replaces it with a new
    /// instance whose callbacks go to the scene's NetCallbacks object.
    /// </summary>
    public void SpawnTheNetRunner()
    {
        if (CommonVars.netRunner)
        {
            Destroy(CommonVars.netRunner.gameObject);
        }
        CommonVars.netRunner = Instantiate(netRunner).GetComponent<NetworkRunner>();
        CommonVars.netRunner.AddCallbacks(FindObjectOfType<NetCallbacks>());
    }

    // Retrieves user info before entering a game
    public IEnumerator CheckUserInfoThenLoadLevel(int sceneIndex, StartGameArgs game = default, bool lobby = false, bool menu = false)
    {
        UIStuff.loadingPanel.SetActive(true);
        UIStuff.loadingState.text = "Syncing User info...";

        currentForm = new WWWForm();

        currentForm.AddField("id", AccountInfo.id);
        currentForm.AddField("game_name", gameName);
        currentForm.AddField("token", "YOUR_API_TOKEN");

        using (currentWebRequest = UnityWebRequest.Post("https://accounts.example/id/user-info.php", currentForm))
        {
            currentWebRequest.method = "POST";
            yield return currentWebRequest.SendWebRequest();
            yield return new WaitUntil(() => currentWebRequest.isDone);

            if (currentWebRequest.result == UnityWebRequest.Result.Success)
            {
                UIStuff.loadingPanel.SetActive(false);

                retries = 0;

                // The server can answer with HTTP success but a 404 text body, so the body text is
                // checked as well as the request result.
                if (currentWebRequest.downloadHandler.text == "Error 404: Page Not Found!")
                {
                    UIStuff.ShowError(LangStrings.error404Title, LangStrings.error404Message);
                }
                else if (currentWebRequest.downloadHandler.text.Contains("Success!") || currentWebRequest.downloadHandler.text.Contains("Logged out!"))
                {
                    // The reply is pipe-separated: 1 id, 2 username, 3 picture number, 4 email, 5
                    // ban reason, 6 edit date, 7 creation date, 8 rank, 9 chips, 10 and 11
                    // '&'-separated skin lists, 12 moderator flag, 13 inventory. int.Parse throws
                    // on non-numeric fields 3, 8 and 9.
                    var split = currentWebRequest.downloadHandler.text.Split('|');
                    AccountInfo.id = split[1];
                    AccountInfo.username = split[2];
                    AccountInfo.profilePicture = int.Parse(split[3]);
                    AccountInfo.email = split[4];
                    AccountInfo.edit_date = split[6];
                    AccountInfo.creation_date = split[7];

                    // A numeric rank is stored raw and shown in thousands, e.g. 2500 becomes "2".
                    // The named ranks A, VIP, PRO, ART and $ are kept as text.
                    if (split[8] != "A" && split[8] != "VIP" && split[8] != "PRO" && split[8] != "ART" && split[8] != "$")
                    {
                        AccountInfo.rankRaw = int.Parse(split[8]);
                        AccountInfo.rank = Mathf.Floor(AccountInfo.rankRaw / 1000).ToString();
                    } else {
                        AccountInfo.rank = split[8];
                    }

                    AccountInfo.chips = int.Parse(split[9]);
                    AccountInfo.bought_skins = split[10].Split('&');
                    AccountInfo.equipped_skins = split[11].Split('&');
                    AccountInfo.isMod = split[12] == "1";
                    AccountInfo.inventory = split[13];

                    // A non-empty ban reason stops the load. A user banned for "Bad Username"
                    // while in the Menu scene gets the appeal panel, even if it is inactive, so
                    // they can pick a new name.
                    if (!string.IsNullOrEmpty(split[5]) || split[5] != "")
                    {
                        AccountInfo.banned = split[5];
                        UIStuff.loadingPanel.SetActive(false);

                        // Specific case if user is banned for "Bad Username", let the user be able to create a new one.
                        if (SceneManager.GetActiveScene().name == "Menu" && AccountInfo.banned == "Bad Username")
                        {
                            FindObjectOfType<Appeal>(true).gameObject.SetActive(true);
                        }
                        else
                        {
                            UIStuff.ShowError(LangStrings.errorBanTitle, $"{LangStrings.errorBanMessage}{split[5]}</color>");
                        }
                    } else {
                        // Waits for the end of the frame before LoadLevel so the hidden loading
                        // panel takes effect first; LoadLevel then reopens it.
                        yield return new WaitForEndOfFrame();

                        LoadLevel(sceneIndex, game, lobby, menu);
                    }
                } else {
                    UIStuff.ShowError(LangStrings.errorUnknownTitle, LangStrings.errorUnknownMessage);
                    Debug.LogError("Error: " + currentWebRequest.downloadHandler.text);
                }
            }
            else
            {
                // Gives up only when retries exceeds 10, so with the reset at 0 the request is
                // sent 12 times before the notification is shown.
                if (retries > 10)
                {
                    UIStuff.loadingPanel.SetActive(false);
                    UIStuff.ShowNotification("<color=red>ERROR</color>: Failed to update user info after 10 tries!");
                    UIStuff.ReportUWRError(currentWebRequest);
                } else {
                    retries++;

                    UIStuff.loadingPanel.SetActive(true);
                    UIStuff.loadingState.text = "Failed to connect. Retrying...";

                    yield return oneSecWait;

                    // Each retry is a new coroutine with the same arguments, while this one ends;
                    // retries is a field, so the count carries over.
                    StartCoroutine(CheckUserInfoThenLoadLevel(sceneIndex, game, lobby, menu));
                }
            }
        }
    }

    private void StopLoadingAndShowPadError(string title, string message)
    {
        updateLoadingState = false;

        if (UIStuff.loadingPanel)
        {
            UIStuff.loadingPanel.SetActive(false);
        }

        UIStuff.ShowError(title, message);
    }

    /// <summary>
    /// True for build indices 4 to 15, the same range that GetAddressableScenePath and
    /// GetLegacySceneIndex map to level scene paths.
    /// </summary>
    private bool IsDlcScene(int sceneIndex)
    {
        return sceneIndex == 4
            || sceneIndex == 5
            || sceneIndex == 6
            || sceneIndex == 7
            || sceneIndex == 8
            || sceneIndex == 9
            || sceneIndex == 10
            || sceneIndex == 11
            || sceneIndex == 12
            || sceneIndex == 13
            || sceneIndex == 14
            || sceneIndex == 15;
    }

    /// <summary>
    /// Only the Play Store build checks DLC. There, indices 4 to 15 may load only when the
    /// PadBackgroundDownloader instance exists and allows preloaded content. Otherwise the loading
    /// panel is hidden, a message is shown and false is returned.
    /// </summary>
    private bool CanProceedWithDlcLevel(int sceneIndex)
    {
        if (!CommonVars.playStoreVersion)
        {
            return true;
        }

        if (!IsDlcScene(sceneIndex))
        {
            return true;
        }

        PadBackgroundDownloader downloadGate = PadBackgroundDownloader.Instance;
        if (downloadGate != null && downloadGate.CanLoadPreloadedContentNow())
        {
            return true;
        }

        if (UIStuff.loadingPanel)
        {
            UIStuff.loadingPanel.SetActive(false);
        }

        UIStuff.ShowError("DLC Not Loaded Yet!", "Please wait for the level to be downloaded and try again.");
        return false;
    }

    /// <summary>
    /// Sends the player to the menu session, the custom lobby or a level. It runs unawaited from
    /// the callers here, so its errors and its completion are not seen by them. The menu flag
    /// overrides the passed arguments with menuArgs. When init is true, a new runner replaces the
    /// old one before connecting.
    /// </summary>
    public async Task LoadLevel(int sceneIndex, StartGameArgs game = default, bool lobby = false, bool menu = false, bool init = true)
    {
        if (menu)
        {
            game = menuArgs;
        }

        updateLoadingState = true;
        UIStuff.loadingPanel.SetActive(true);

        // The DLC check runs before a runner is spawned, so a refused level leaves the current
        // runner as it is.
        if (!lobby && !menu && sceneIndex != -1 && !CanProceedWithDlcLevel(sceneIndex))
        {
            updateLoadingState = false;
            return;
        }

        if (init) SpawnTheNetRunner();

        CommonVars.netRunner.ProvideInput = true;

        // Shutdown the current Network Runner because we are connecting to somewhere new.
        if (init && CommonVars.netRunner.IsConnectedToServer)
        {
            // Shuts down without destroying the GameObject, so the runner just created can start
            // the next session.
            await CommonVars.netRunner.Shutdown(false, ShutdownReason.Ok, false);
        }

        result = null;

        // Loads lobby
        if (lobby)
        {
            result = await CommonVars.netRunner.JoinSessionLobby(SessionLobby.Custom, "TheLobby", AccountInfo.authValues, CommonVars.appSettings, false);
        }
        else
        { // Loads levels
            // A -1 index means GetLegacySceneIndex matched no scene. The runner is shut down as
            // GameNotFound and the main menu (build index 1) is loaded instead, without waiting
            // for it.
            if (sceneIndex == -1)
            {
                Debug.LogError("Didn't find a suitable game scene!");
                await CommonVars.netRunner.Shutdown(default, ShutdownReason.GameNotFound, false);

                LoadLevel(1, new StartGameArgs(), false, true);

                updateLoadingState = false;
                return;
            }
            UIStuff.loadingState.text = "Connecting...";

            // Makes the cursor visible again, since a level may have hidden it.
            if (!Cursor.visible)
            { Cursor.visible = true; }

            // The index is resolved here rather than by the caller, so DLC levels are addressed by
            // path and all other scenes by build index.
            game.Scene = GetFusionSceneRef(sceneIndex);
            result = await CommonVars.netRunner.StartGame(game);
        }

        updateLoadingState = false;

        // Show error message if there is any problem starting the game.
        if (result.Ok)
        {
            if (!lobby)
            {
                UIStuff.loadingState.text = "Connected! Loading level...";
            } else {
                UIStuff.loadingState.text = "Joined the lobby! Searching for a session...";
            }
        }
        else
        {
            // result is set by either branch above, so a failed join or start always goes through
            // the shutdown-reason messages.
            ShowNetError(result.ShutdownReason);
        }
        
        updateLoadingState = false;
    }

    /// <summary>
    /// Maps a scene path to a build index. A path in the build settings returns its real index.
    /// Otherwise backslashes become slashes and the scene name is matched against the DLC levels 4
    /// to 15. Anything else gives -1.
    /// </summary>
    public int GetLegacySceneIndex(string scenePath)
    {
        int buildIndex = SceneUtility.GetBuildIndexByScenePath(scenePath);
        if (buildIndex >= 0)
        {
            return buildIndex;
        }

        // Normalising separators lets Windows-style paths match the "/" prefix checked in
        // IsScenePath.
        scenePath = scenePath.Replace("\\", "/");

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
    /// Matches the name as the last path segment, with or without ".unity" and ignoring case. The
    /// leading "/" stops "Levels/Level 12.unity" from matching "Level 2".
    /// </summary>
    private bool IsScenePath(string scenePath, string sceneName)
    {
        return scenePath.EndsWith("/" + sceneName, System.StringComparison.OrdinalIgnoreCase)
            || scenePath.EndsWith("/" + sceneName + ".unity", System.StringComparison.OrdinalIgnoreCase);
    }

    // Call this every time we want to load a level
    public SceneRef GetFusionSceneRef(int sceneIndex)
    {
        string addressableScenePath = GetAddressableScenePath(sceneIndex);
        if (!string.IsNullOrEmpty(addressableScenePath))
        {
            return SceneRef.FromPath(addressableScenePath);
        }

        return SceneRef.FromIndex(sceneIndex);
    }

    private string GetAddressableScenePath(int sceneIndex)
    {
        switch (sceneIndex)
        {
            case 4:
                return "Assets/Scenes/Levels/Level -0.unity";
            case 5:
                return "Assets/Scenes/Levels/Level 1.unity";
            case 6:
                return "Assets/Scenes/Levels/Level 2.unity";
            case 7:
                return "Assets/Scenes/Levels/The Hub.unity";
            case 8:
                return "Assets/Scenes/Levels/Level 19.unity";
            case 9:
                return "Assets/Scenes/Levels/Level 3.unity";
            case 10:
                return "Assets/Scenes/Levels/Level 4.unity";
            case 11:
                return "Assets/Scenes/Levels/Level 6.unity";
            case 12:
                return "Assets/Scenes/Levels/Level 12.unity";
            case 13:
                return "Assets/Scenes/Levels/Level 202.unity";
            case 14:
                return "Assets/Scenes/Levels/Level 69.unity";
            case 15:
                return "Assets/Scenes/Levels/Level Fun =).unity";
            default:
                return null;
        }
    }

    /// <summary>
    /// Hides the loading panel for any reason except Ok, and resets the status label even for Ok.
    /// Most reasons share the generic connection message and some also log a detail line.
    /// DisconnectedByPluginLogic only logs.
    /// </summary>
    public void ShowNetError(ShutdownReason reason)
    {
        if (UIStuff.loadingPanel && reason != ShutdownReason.Ok)
        { UIStuff.loadingPanel.SetActive(false); }
        if (UIStuff.loadingState)
        { UIStuff.loadingState.text = "Initialization failed! Press the button to try again..."; }

        switch (reason)
        {
            case ShutdownReason.Ok:
                break;
            case ShutdownReason.Error:
                UIStuff.ShowError(LangStrings.errorConnectionTitle, LangStrings.errorConnectionMessage);
                break;
            case ShutdownReason.IncompatibleConfiguration:
                UIStuff.ShowError(LangStrings.errorConnectionTitle, LangStrings.errorConnectionMessage);
                Debug.LogError("Incompatible Configuration");
                break;
            case ShutdownReason.ServerInRoom:
                UIStuff.ShowError(LangStrings.errorServerNameTakenTitle, LangStrings.errorServerNameTakenMessage);
                break;
            case ShutdownReason.DisconnectedByPluginLogic:
                Debug.LogError("Disconnected By Plugin Logic");
                break;
            case ShutdownReason.GameClosed:
                UIStuff.ShowError(LangStrings.errorConnectionTitle, LangStrings.errorConnectionMessage);
                Debug.LogError("The Room is Closed");
                break;
            case ShutdownReason.GameNotFound:
                UIStuff.ShowError(LangStrings.errorGameNotFoundTitle, LangStrings.errorGameNotFoundMessage);
                break;
            case ShutdownReason.MaxCcuReached:
                UIStuff.ShowError(LangStrings.errorCCUTitle, LangStrings.errorCCUMessage);
                break;
            case ShutdownReason.InvalidRegion:
                UIStuff.ShowError(LangStrings.errorConnectionTitle, LangStrings.errorConnectionMessage);
                Debug.LogError("Invalid Region");
                break;
            case ShutdownReason.GameIdAlreadyExists:
                UIStuff.ShowError(LangStrings.errorConnectionTitle, LangStrings.errorConnectionMessage);
                Debug.LogError("Game ID Already Exists");
                break;
            case ShutdownReason.GameIsFull:
                UIStuff.ShowError(LangStrings.errorGameFullTitle, LangStrings.errorGameFullMessage);
                break;
            case ShutdownReason.InvalidAuthentication:
                UIStuff.ShowError(LangStrings.errorAuthTitle, LangStrings.errorAuthMessage);
                break;
            case ShutdownReason.CustomAuthenticationFailed:
                UIStuff.ShowError(LangStrings.errorAuthTitle, LangStrings.errorAuthMessage);
                Debug.LogError("Custom Authentication Failed");
                break;
            case ShutdownReason.AuthenticationTicketExpired:
                UIStuff.ShowError(LangStrings.errorAuthTitle, LangStrings.errorAuthMessage);
                Debug.LogError("Authentication Ticket Expired");
                break;
            case ShutdownReason.PhotonCloudTimeout:
                UIStuff.ShowError(LangStrings.errorConnectionTitle, LangStrings.errorConnectionMessage);
                Debug.LogError("Connection Timeout!");
                break;
            case ShutdownReason.AlreadyRunning:
                UIStuff.ShowError(LangStrings.errorConnectionTitle, LangStrings.errorConnectionMessage);
                Debug.LogError("Already Running");
                break;
            default:
                UIStuff.ShowError(LangStrings.errorConnectionTitle, LangStrings.errorConnectionMessage);
                Debug.LogError("UNKNOWN REASON!!!");
                break;
        }
    }

    /// <summary>
    /// Works on a copy of the global Photon settings, so the project-wide defaults stay unchanged.
    /// The region is lowercased, e.g. "EU" becomes "eu", and a blank value lets the name server
    /// pick the nearest region.
    /// </summary>
    AppSettings BuildCustomAppSetting(string region)
    {
        var appSettings = PhotonAppSettings.Global.AppSettings.GetCopy();

        // Use the name server to find the nearest region
        appSettings.UseNameServer = true;

        // Set fixed region (ex: "asia", "eu", etc...), leave blank otherwise to find the nearest region
        appSettings.FixedRegion = region.ToLower();

        return appSettings;
    }
}
