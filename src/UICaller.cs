/*
 * Handles the game's on-screen buttons and per-frame UI input. It checks the account's ban state
 * before play, builds Fusion StartGameArgs for NetManager's CheckUserInfoThenLoadLevel coroutine,
 * and toggles the pause and emote panels along with cursor and camera lock. Confirmations go
 * through UIStuff.ShowYesNoPanel. State is shared through the static CommonVars and AccountInfo,
 * except linkToOpen, which AskIfOpenThisLink sets before the yes-callback OpenTheLink reads it.
 * Vehicle actions first give the local player authority over the car, wait one second through
 * CommonVars.oneSec, and only then change the car.
 */
using Fusion;
using System;
using System.Collections;
using System.Diagnostics;
using TMPro;
using UnityEngine;
using UnityEngine.SceneManagement;
using UnityEngine.UI;
using Debug = UnityEngine.Debug;

public class UICaller : MonoBehaviour
{
    /// <summary>
    /// pausePanel is shown and hidden only through PauseOrUnpause; emotePanel is toggled by the
    /// horn input in Update and, while open, stops OnApplicationFocus from unpausing.
    /// </summary>
    [SerializeField] GameObject pausePanel, emotePanel;
    [SerializeField] Button menuButton;
    /// <summary>
    /// These buttons are enabled by CarSpawn and disabled by CarRemove, so they are usable only
    /// while a car has been spawned from this UI.
    /// </summary>
    [SerializeField] Button[] carKeysOtherThanSpawn;
    /// <summary>
    /// Each of these starts hidden and is activated in Start when its GameObject name matches an
    /// emote the account owns.
    /// </summary>
    [SerializeField] GameObject[] emoteButtons;
    [SerializeField] Image carLock;
    /// <summary>
    /// The lock coroutine swaps between these two sprites, and both CarSpawn and CarRemove reset
    /// the icon to carUnlocked.
    /// </summary>
    [SerializeField] Sprite carLocked, carUnlocked;

    /// <summary>
    /// The yes/no callback takes no arguments, so the chosen link is kept here until OpenTheLink
    /// runs.
    /// </summary>
    private string linkToOpen;

    /// <summary>
    /// A ban reason of exactly "Bad Username" opens the appeal object in the menu; the true
    /// argument lets FindObjectOfType find it while it is inactive. Any other reason shows an error
    /// with the reason inserted before the closing color tag.
    /// </summary>
    void Start()
    {
        if (!string.IsNullOrEmpty(AccountInfo.banned))
        {
            if (SceneManager.GetActiveScene().name == "Menu" && AccountInfo.banned == "Bad Username")
            {
                FindObjectOfType<Appeal>(true).gameObject.SetActive(true);
            }
            else
                UIStuff.ShowError(LangStrings.errorBanTitle, LangStrings.errorBanMessage + AccountInfo.banned + "</color>");
        }

        // Returning to the menu shuts down the shared network runner so no session stays open
        // behind it.
        if (SceneManager.GetActiveScene().name == "Menu")
            CommonVars.netRunner.Shutdown(true);

        // Gameplay scenes lock and hide the cursor unless on-screen input is in use, while Menu
        // and Startup always free it.
        if (SceneManager.GetActiveScene().name != "Menu" && SceneManager.GetActiveScene().name != "Startup")
        {
            if (!CommonVars.inputManager.onScreenInput)
            {
                Cursor.lockState = CursorLockMode.Locked;
                Cursor.visible = false;
            }
            foreach (var button in emoteButtons)
            {
                // Only the segment after the first '&' is read, split on commas. For example,
                // "a&wave,dance&b" gives "wave" and "dance", which enables the buttons named wave
                // and dance.
                foreach (var emote in AccountInfo.emotes.Split('&')[1].Split(','))
                {
                    if (button.name == emote)
                    {
                        button.SetActive(true);
                    }
                }
            }
        }
        else
        {
            Cursor.lockState = CursorLockMode.None;
            Cursor.visible = true;
        }
    }

    /// <summary>
    /// Uses the same ban branch as Start. Unbanned players can start public play only from Menu or
    /// Startup, or after dying in a gameplay scene, which is why GoBackToMainMenu sets died.
    /// </summary>
    public void PlayPublicGame()
    {
        if (!string.IsNullOrEmpty(AccountInfo.banned))
        {
            if (SceneManager.GetActiveScene().name == "Menu" && AccountInfo.banned == "Bad Username")
            {
                FindObjectOfType<Appeal>(true).gameObject.SetActive(true);
            }
            else
                UIStuff.ShowError(LangStrings.errorBanTitle, LangStrings.errorBanMessage + AccountInfo.banned + "</color>");
        }
        else if (SceneManager.GetActiveScene().name == "Menu" || SceneManager.GetActiveScene().name == "Startup" || CommonVars.died)
            StartCoroutine(FindObjectOfType<NetManager>().CheckUserInfoThenLoadLevel(-1, default, true));
    }

    /// <summary>
    /// Starts a single-player Fusion session in build scene 2, with the scene manager component
    /// taken from the object tagged NetManager.
    /// </summary>
    public void PlaySinglePlayerGame()
    {
        StartCoroutine(
            FindObjectOfType<NetManager>().CheckUserInfoThenLoadLevel(
                2,
                new StartGameArgs()
                {
                    GameMode = GameMode.Single,
                    SessionName = "Singleplayer",
                    SceneManager = GameObject.FindWithTag("NetManager").GetComponent<NetworkSceneManagerDefault>(),
                    Scene = SceneRef.FromIndex(2),
                    CustomLobbyName = "TheLobby",
                    CustomPhotonAppSettings = CommonVars.appSettings,
                    AuthValues = AccountInfo.authValues
                }
            )
        );
    }
    
    /// <summary>
    /// Banned accounts get the same appeal-or-error handling as PlayPublicGame. Otherwise this
    /// hosts the shared social session in build scene 1 with a cap of 16 players.
    /// </summary>
    public void PlaySocialSpace()
    {
        if (!string.IsNullOrEmpty(AccountInfo.banned))
        {
            var scene = SceneManager.GetActiveScene();
            if (scene.name == "Menu" && AccountInfo.banned == "Bad Username")
            {
                FindObjectOfType<Appeal>(true).gameObject.SetActive(true);
            }
            else
                UIStuff.ShowError(LangStrings.errorBanTitle, LangStrings.errorBanMessage + AccountInfo.banned + "</color>");
        }
        else StartCoroutine(
            FindObjectOfType<NetManager>().CheckUserInfoThenLoadLevel(
                1,
                new StartGameArgs()
                {
                    GameMode = GameMode.Host,
                    SessionName = "#Social Space",
                    SceneManager = GameObject.FindWithTag("NetManager").GetComponent<NetworkSceneManagerDefault>(),
                    Scene = SceneRef.FromIndex(1),
                    PlayerCount = 16,
                    CustomLobbyName = "TheLobby",
                    CustomPhotonAppSettings = CommonVars.appSettings,
                    AuthValues = AccountInfo.authValues
                }
            )
        );
    }
    /// <summary>
    /// Runs on both focus gain and focus loss. During active play on foot, with no emote panel or
    /// terminal open, it calls PauseOrUnpause(false), closing the pause panel and relocking the
    /// cursor.
    /// </summary>
    private void OnApplicationFocus(bool focus)
    {
        if (CommonVars.inputManager && !CommonVars.died && CommonVars.ourPlayer && CommonVars.ourPlayer.gameStarted && !emotePanel.activeInHierarchy && !CommonVars.usingTerminal)
        {
            PauseOrUnpause(false);
        }
    }

    /// <summary>
    /// Input is handled only in gameplay scenes, either before any player exists under
    /// playersParent or while our player is alive and has started. Terminal use blocks it entirely.
    /// </summary>
    void Update()
    {
        if (SceneManager.GetActiveScene().name != "Menu" && SceneManager.GetActiveScene().name != "Startup")
        {
            if (CommonVars.playersParent.childCount == 0 || (CommonVars.ourPlayer && !CommonVars.died && CommonVars.ourPlayer.gameStarted))
            {
                if (!CommonVars.usingTerminal)
                {
                    if (CommonVars.inputManager.pause || Input.GetButtonDown("Cancel"))
                    {
                        // The pause input and the Cancel button both flip the current state rather
                        // than forcing one.
                        PauseOrUnpause(!CommonVars.paused);
                    }

                    // The horn input doubles as the emote-panel toggle, but only on foot and with
                    // chat closed. Opening the panel closes the backpack and locks camera rotation
                    // so the mouse can pick an emote.
                    if (CommonVars.inputManager.horn && CommonVars.ourPlayer && string.IsNullOrEmpty(CommonVars.ourPlayer.inAVehicle) && !CommonVars.usingTerminal && !CommonVars.chatOpen)
                    {
                        emotePanel.SetActive(!emotePanel.activeInHierarchy);
                        UIStuff.backpackPanel.SetActive(false);
                        CommonVars.ourPlayer.SetCameraRotationLockState(emotePanel.activeInHierarchy);
                        if (!CommonVars.inputManager.onScreenInput)
                        {
                            Cursor.lockState = emotePanel.activeInHierarchy ? CursorLockMode.None : CursorLockMode.Locked;
                            Cursor.visible = emotePanel.activeInHierarchy;
                        }
                    }
                }
            }
        }
    }

    /// <summary>
    /// Besides setting the flag, pausing or unpausing always closes the backpack and emote panels.
    /// The cursor is changed only with physical input, and camera rotation lock follows the pause
    /// state.
    /// </summary>
    public void PauseOrUnpause(bool pause)
    {
        pausePanel.SetActive(pause);
        CommonVars.paused = pause;
        UIStuff.backpackPanel.SetActive(false);
        UIStuff.emotePanel.SetActive(false);
        if (!CommonVars.inputManager.onScreenInput)
        {
            Cursor.lockState = pause ? CursorLockMode.None : CursorLockMode.Locked;
            Cursor.visible = pause;
        }
        if (CommonVars.ourPlayer)
        {
            CommonVars.ourPlayer.SetCameraRotationLockState(pause);
        }
    }

    public void AskIfGoBackToMainMenu()
    {
        UIStuff.ShowYesNoPanel(LangStrings.promptBackToMenuTitle, LangStrings.promptBackToMenuMessage, GoBackToMainMenu);
    }

    /// <summary>
    /// The confirmation text is a fixed English string. Confirming shuts the runner down, shows the
    /// loading panel, and loads build scene 0.
    /// </summary>
    public void AskIfGoBackToLoginMenu()
    {
        UIStuff.ShowYesNoPanel("Go Back to the Login Menu?", "Are you sure you want to go back to the login menu? Please note that if you have auto login turned on, this will only refresh the game and doesn't let you change accounts! Turn off the auto login toggle first if you wish to change accounts.",
        () =>
        {
            CommonVars.netRunner.Shutdown(true);
            UIStuff.loadingState.text = "Loading login menu...";
            UIStuff.loadingPanel.SetActive(true);
            SceneManager.LoadScene(0);
        });
    }

    /// <summary>
    /// died is set before shutdown, and the level load targets scene 1 with empty StartGameArgs.
    /// </summary>
    public void GoBackToMainMenu()
    {
        CommonVars.died = true;
        CommonVars.netRunner.Shutdown(true);
        StartCoroutine(FindObjectOfType<NetManager>().CheckUserInfoThenLoadLevel(1, new StartGameArgs(), false, true));
    }

    public void AskIfQuitTheGame()
    {
        UIStuff.ShowYesNoPanel(LangStrings.promptQuitTitle, LangStrings.promptQuitMessage, QuitTheGame);
    }

    /// <summary>
    /// The loading panel and farewell text are set before Application.Quit is called.
    /// </summary>
    void QuitTheGame()
    {
        UIStuff.loadingPanel.SetActive(true);
        UIStuff.loadingState.text = "Bye! Come back soon :)";
        Application.Quit();
    }

    /// <summary>
    /// The placeholder text "This Level's wiki page" is replaced by an archived wiki page chosen by
    /// the active scene name. Any unlisted scene falls back to the wiki's home page.
    /// </summary>
    public void AskIfOpenThisLink(string link)
    {
        if (link == "This Level's wiki page")
        {
            link = SceneManager.GetActiveScene().name switch
            {
                "Level 0" => "https://web.archive.org/web/20221022031007/https://backrooms-wiki.wikidot.com/level-0",
                "The Manila Room" => "https://web.archive.org/web/20260210072939/https://backrooms-wiki.wikidot.com/manila-room",
                "Level -0" => "https://web.archive.org/web/20240213145316/http://backrooms-wiki.wikidot.com/level-minus-0",
                "Level 1" => "https://web.archive.org/web/20220410020234/https://backrooms-wiki.wikidot.com/level-1",
                "Level 2" => "https://web.archive.org/web/20260618235920/https://backrooms-wiki.wikidot.com/level-2",
                "The Hub" => "https://web.archive.org/web/20230427195746/http://backrooms-wiki.wikidot.com/the-hub",
                "Level 19" => "https://web.archive.org/web/20260307015632/https://backrooms-wiki.wikidot.com/level-19",
                "Level 3" => "https://web.archive.org/web/20250922162238/https://backrooms-wiki.wikidot.com/level-3",
                "Level 4" => "https://web.archive.org/web/20241002175303/https://backrooms-wiki.wikidot.com/level-4",
                "Level 6" => "https://web.archive.org/web/20260215084825/https://backrooms-wiki.wikidot.com/level-6",
                "Level 12" => "https://web.archive.org/web/20260428005706/https://backrooms-wiki.wikidot.com/level-12",
                "Level 69" => "https://web.archive.org/web/20260608172205/https://backrooms-wiki.wikidot.com/level-69",
                "Level 202" => "https://web.archive.org/web/20220312193625/https://backrooms-wiki.wikidot.com/level-202",
                "Level Fun =)" => "https://web.archive.org/web/20220212173912/http://backrooms-wiki.wikidot.com/level-fun",
                _ => "http://backrooms-wiki.wikidot.com",
            };
        }

        linkToOpen = link;
        UIStuff.ShowYesNoPanel(LangStrings.promptLinkTitle, LangStrings.promptLinkMessage + link + "</color>", OpenTheLink);
    }

    /// <summary>
    /// The session name embeds the scene index, so index 3 gives "New Session#3". Unlike the social
    /// space, no PlayerCount is set here.
    /// </summary>
    public void LoadANewSession(int sceneIndex)
    {
        StartCoroutine(FindObjectOfType<NetManager>().CheckUserInfoThenLoadLevel(sceneIndex,
            new StartGameArgs()
            {
                GameMode = GameMode.Host,
                SessionName = "New Session#" + sceneIndex,
                SceneManager = GameObject.FindWithTag("NetManager").GetComponent<NetworkSceneManagerDefault>(),
                Scene = SceneRef.FromIndex(sceneIndex),
                CustomPhotonAppSettings = CommonVars.appSettings,
                CustomLobbyName = "TheLobby",
                AuthValues = AccountInfo.authValues
            }
        ));
    }

    /// <summary>
    /// Linux players open the link with Process.Start instead of Application.OpenURL. Meanwhile the
    /// loading panel shows for one second.
    /// </summary>
    void OpenTheLink()
    {
        StartCoroutine(EnableLoadingPanelForASec());

        if (Application.platform != RuntimePlatform.LinuxPlayer)
            Application.OpenURL(linkToOpen);
        else
            Process.Start(linkToOpen);
    }

    IEnumerator EnableLoadingPanelForASec()
    {
        UIStuff.loadingPanel.SetActive(true);
        UIStuff.loadingState.text = "Opening your browser...";
        yield return new WaitForSeconds(1);
        UIStuff.loadingPanel.SetActive(false);
    }

    /// <summary>
    /// Takes the last child of playersParent as the target Player and starts its UnFreeze coroutine
    /// on that Player, so the coroutine runs on that player's object rather than on this UI object.
    /// </summary>
    public void PrivateGameStart()
    {
        CommonVars.playersParent.GetChild(CommonVars.playersParent.childCount - 1).GetComponent<Player>().StartCoroutine(CommonVars.playersParent.GetChild(CommonVars.playersParent.childCount - 1).GetComponent<Player>().UnFreeze());
    }

    public void CameraNextPlayer()
    {
        FindObjectOfType<PlayerCamera>().NextPlayer();
    }

    public void CameraPrevPlayer()
    {
        FindObjectOfType<PlayerCamera>().PreviousPlayer();
    }

    public void ComingSoon()
    {
        UIStuff.ShowError(LangStrings.comingSoonTitle, LangStrings.comingSoonMessage);
    }

    public void CarLockUnlock()
    {
        StartCoroutine(LockOrUnlockAfterASecond());
    }

    /// <summary>
    /// First requests authority over the car's Item, then waits a second before changing its
    /// networked access value. access toggles between the local username and "Unlocked".
    /// </summary>
    IEnumerator LockOrUnlockAfterASecond()
    {
        CommonVars.ourCar.GetComponentInChildren<Item>().AssignProperAuthority(CommonVars.ourPlayer.myRef);
        yield return CommonVars.oneSec;

        // This starts a separate kick coroutine, which requests authority and waits another second
        // on its own.
        CarKickPeopleOut();

        if (CommonVars.ourCar.GetComponentInChildren<Item>().access == AccountInfo.username)
        {
            CommonVars.ourCar.GetComponentInChildren<Item>().access = "Unlocked";
            carLock.sprite = carLocked;
            UIStuff.ShowNotification(LangStrings.notifVehicleUnlocked);
        }
        else
        {
            CommonVars.ourCar.GetComponentInChildren<Item>().access = AccountInfo.username;
            carLock.sprite = carUnlocked;
            UIStuff.ShowNotification(LangStrings.notifVehicleLocked);
        }
    }

    public void CarKickPeopleOut()
    {
        StartCoroutine(KickPeopleOutAfterASecond());
    }

    /// <summary>
    /// Every Player under the car whose username differs from ours is sent an exit RPC with its own
    /// passenger number. If the car's parent has BuggyControl, CommonVars.ourCar is replaced by
    /// that parent's NetworkObject before the animation plays.
    /// </summary>
    IEnumerator KickPeopleOutAfterASecond()
    {
        CommonVars.ourCar.GetComponentInChildren<Item>().AssignProperAuthority(CommonVars.ourPlayer.myRef);
        yield return CommonVars.oneSec;

        foreach (var player in CommonVars.ourCar.GetComponentsInChildren<Player>())
        {
            if (player.username != AccountInfo.username)
                player.RPC_EnterOrExitVehicle(false, CommonVars.ourCar.GetComponentInChildren<Item>(), (byte)player.myPassengerNum, true, false, false, default);
        }
        if (CommonVars.ourCar.transform.parent.GetComponent<BuggyControl>() != null)
        {
            CommonVars.ourCar = CommonVars.ourCar.transform.parent.GetComponent<NetworkObject>();
        }
        CommonVars.ourCar.GetComponentInChildren<RPCPlayMyAnimation>().RPCPlay();
    }

    /// <summary>
    /// The other car buttons are enabled before the coroutine runs, so they become usable before
    /// the spawn has finished.
    /// </summary>
    public void CarSpawn()
    {
        foreach (var button in carKeysOtherThanSpawn)
        {
            button.interactable = true;
        }

        StartCoroutine(CarDespawnAndSpawn());
    }

    /// <summary>
    /// An existing car is despawned, with everyone kicked out, and given one second before the new
    /// one is requested.
    /// </summary>
    IEnumerator CarDespawnAndSpawn()
    {
        if (CommonVars.ourCar != null)
        {
            CommonVars.ourCar.GetComponentInChildren<Item>().KickEveryoneAndDespawn();
            yield return CommonVars.oneSec;
        }

        // The car skin is the fourth equipped skin when one exists. With three or fewer entries it
        // is an empty string.
        FindObjectOfType<ObjectSpawner>().SpawnThePlayerCar(CommonVars.ourPlayer.myRef, AccountInfo.equipped_skins.Length > 3 ? AccountInfo.equipped_skins[3] : "", CommonVars.ourPlayer);
        // Two seconds pass before CommonVars.ourCar is read for the spawn animation.
        yield return CommonVars.oneSec;
        yield return CommonVars.oneSec;
        CommonVars.ourCar.GetComponentInChildren<RPCPlayMyAnimation>().RPCPlay();
        carLock.sprite = carUnlocked;
    }

    /// <summary>
    /// Unlike the lock and kick actions, this requests authority and despawns straight away, with
    /// no one-second wait in between.
    /// </summary>
    public void CarRemove()
    {
        foreach (var button in carKeysOtherThanSpawn)
        {
            button.interactable = false;
        }
        CommonVars.ourCar.GetComponentInChildren<Item>().AssignProperAuthority(CommonVars.ourPlayer.myRef);
        CommonVars.ourCar.GetComponentInChildren<Item>().KickEveryoneAndDespawn();
        UIStuff.ShowNotification(LangStrings.notifVehicleRemoved);
        carLock.sprite = carUnlocked;
    }

    /// <summary>
    /// The horn input is marked for one frame through the input manager, and Update reads horn to
    /// toggle the emote panel. The emote number is then sent over our player's RPC.
    /// </summary>
    public void DoEmote(int which)
    {
        CommonVars.inputManager.InputDownForAFrame("horn");
        CommonVars.ourPlayer.RPC_Emote(which);
    }
}
