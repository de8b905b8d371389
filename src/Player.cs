/*
 * Runs one networked player avatar in Photon Fusion: at spawn it splits into a local setup and a
 * remote setup, copies account data into networked properties and builds the nameplate and the
 * scoreboard row from them. Each network tick, FixedUpdateNetwork applies any teleport queued by
 * TeleportTo and polls a change detector. Changes to hp, inAVehicle and gameStarted are passed on
 * to RPCs that redraw health, seat or stand up the body and reset animation. Vehicle entry and
 * exit go through RPC_EnterOrExitVehicle, which only edits the seat name and owner; the change
 * detector then starts the visual swap. Damage arrives through RPC_Hit, and a death or a win ends
 * in a delayed despawn. The class shares state with other code through the static CommonVars flags
 * and the UIStuff panels.
 */
using System.Collections;
using Fusion;
using Fusion.Addons.SimpleKCC;
using TMPro;
using UnityEngine;
using UnityEngine.SceneManagement;
using UnityEngine.UI;
using RTLTMPro;
using System.Linq;
using UnityEngine.Localization.Settings;

/// <summary>
/// IPlayerLeft supplies the PlayerLeft callback at the bottom, and IDespawned supplies Despawned,
/// which removes this player's UI traces.
/// </summary>
public class Player : NetworkBehaviour, IPlayerLeft, IDespawned
{
    /// <summary>
    /// Assigned from outside this class and used as the key for SetPlayerObject, for vehicle
    /// authority calls and for object spawning in UnFreeze.
    /// </summary>
    public PlayerRef myRef;
    /// <summary>
    /// Only raised through AddChips, and only by the instance that has input authority.
    /// </summary>
    [Networked] public int score { get; set; }
    /// <summary>
    /// Points at the instance this machine controls; it is set in Spawned when input authority is
    /// held.
    /// </summary>
    public static Player Local { get; set; }
    [Networked, Capacity(20)] public string username { get; set; }
    /// <summary>
    /// Holds a short code compared against "A", "VIP", "PRO", "ART" and "$"; empty or "0" means no
    /// rank, and a non-empty value also gates the skin and icon setup in
    /// SetAccountSkinAndPlatformAndPFP.
    /// </summary>
    [Networked, Capacity(10)] private string rank { get; set; }
    /// <summary>
    /// Kept in 0..100 by RPC_HPChanged and divided by 100 to fill the bars.
    /// </summary>
    [Networked] public float hp { get; set; }
    [SerializeField] private GameObject playerScoreboardName;
    [SerializeField] private GameObject gemEffect;
    [SerializeField] private Text usernameText;
    /// <summary>
    /// Set in UnFreeze; its change makes every copy trigger the "skip" animation through
    /// RPC_SkipStandingAnimation.
    /// </summary>
    [Networked] public bool gameStarted { get; set; }
    [SerializeField] private Text rankText;
    /// <summary>
    /// A comma-separated customization string; a first field of "F" selects seat child 1 instead of
    /// child 0 when seated.
    /// </summary>
    [Networked, Capacity(100)] private string avatar { get; set; }
    /// <summary>
    /// Index into profilePics.
    /// </summary>
    [Networked] private int pfp { get; set; }
    /// <summary>
    /// Index into platformIcons, chosen from Application.platform in Spawned.
    /// </summary>
    [Networked] private int platform { get; set; }
    [SerializeField] private Image hpBar;
    [SerializeField] private ParticleSystem hitEffect;
    [SerializeField] private ParticleSystem startingEffect;
    [SerializeField] private LayerMask blockables;
    [SerializeField] private Sprite[] profilePics;
    [SerializeField] private Sprite[] platformIcons;
    /// <summary>
    /// Destroyed on every copy this machine doesn't control.
    /// </summary>
    [SerializeField] private GameObject[] destroyWhenNotMyPlayer;

    private RandomSoundPlayer2000 hitSource;
    private GameObject scoreboardName;
    /// <summary>
    /// Spawn point, used at first placement and whenever the player falls below y = -2.
    /// </summary>
    [HideInInspector] public Transform posToSpawnTo;
    private SimpleKCC myCharController;
    private ControllerKCC myNetController;
    private Vector3 lastPos;
    private float speed;
    private bool notFirstHit;
    /// <summary>
    /// Previous hp, so RPC_HPChanged can tell a drop from a rise.
    /// </summary>
    private float beforeHP;
    private Transform spawnedGems;
    /// <summary>
    /// True in scenes whose name contains "Social"; it blocks damage, regeneration and chip gains.
    /// </summary>
    private bool isSocialSpace;
    /// <summary>
    /// Set for 0.5 s after a positional hit; RPC_Hit ignores hits while it is set.
    /// </summary>
    [HideInInspector] public bool damageCooldown;
    [HideInInspector] public Animator myAnimator;
    /// <summary>
    /// Cached so DoDamageCooldown does not allocate a new wait on each hit.
    /// </summary>
    private WaitForSeconds cooldown;
    private float gameReadyCountdownNum = 7;
    /// <summary>
    /// Spawned replaces this with the 7-second value; FixedUpdateNetwork counts it down and calls
    /// UnFreeze once it goes negative.
    /// </summary>
    private float gameReadyCountdown = -0.1f;
    private Eye eye;
    /// <summary>
    /// While true, Update rewrites the body and camera rotations every frame with the values saved
    /// in SetCameraRotationLockState.
    /// </summary>
    private bool rotationLocked = false;
    private Quaternion lastRotation;
    private Quaternion lastCamRotation;
    public Transform myCamera;
    /// <summary>
    /// Name of the seat GameObject the player sits in; empty or null means on foot.
    /// </summary>
    [Networked, Capacity(64)] public string inAVehicle { get; set; }
    /// <summary>
    /// Owner name of the occupied vehicle, used to tell apart seats with the same name in different
    /// vehicles.
    /// </summary>
    [Networked, Capacity(64)] private string whoseVehicle { get; set; }
    /// <summary>
    /// Seat index; 0 is the driver seat, which alone controls vehicle physics and authority.
    /// </summary>
    [Networked] public int myPassengerNum { get; set; }
    private float temp;
    private Rigidbody myBody;
    /// <summary>
    /// teleportPos, teleportRot and doTeleportation form a one-slot queue that TeleportTo fills and
    /// FixedUpdateNetwork consumes.
    /// </summary>
    private Vector3 teleportPos;
    private Quaternion teleportRot;
    private bool doTeleportation;
    private CapsuleCollider myCollider;
    /// <summary>
    /// Exit spot picked from the vehicle's doors on exit; the restore branch of
    /// RPC_UpdateVisualForBeingInAVehicle teleports the player here.
    /// </summary>
    private Vector3 carDoorPos;
    private Quaternion carDoorRot;
    /// <summary>
    /// Tells the next applied teleport to re-enable the controllers and collider that were switched
    /// off while seated.
    /// </summary>
    [HideInInspector] public bool wasInACar;
    /// <summary>
    /// Created in Spawned; FixedUpdateNetwork reads it to react to networked property changes.
    /// </summary>
    private ChangeDetector changeDetectorFFS;
    /// <summary>
    /// Resolved lazily in Update from inAVehicle and whoseVehicle, and reset to null after an exit
    /// so it is looked up again.
    /// </summary>
    public Item theCarImIn;
    /// <summary>
    /// Set for one second after an accepted enter or exit; non-forced requests are ignored until it
    /// clears.
    /// </summary>
    private bool carExitEntranceCooldown;
    private bool alreadyEnteredLevel69;
    public bool spawned;

    void OnEnable()
    {
        // Caches this object's components before Spawned and the RPCs use them; the transform is
        // also moved under the shared players parent.
        myCollider = GetComponent<CapsuleCollider>();
        cooldown = new WaitForSeconds(0.5f);
        transform.parent = CommonVars.playersParent;
        myCharController = GetComponent<SimpleKCC>();
        eye = GetComponent<Eye>();
        myNetController = GetComponent<ControllerKCC>();
        hitSource = hitEffect.gameObject.GetComponent<RandomSoundPlayer2000>();
        myCamera = GetComponentInChildren<Camera>().transform;
        myBody = GetComponent<Rigidbody>();
    }

    /// <summary>
    /// Runs once per copy on every peer when the network object appears.
    /// </summary>
    public override void Spawned()
    {
        startingEffect.Play();
        startingEffect.GetComponent<AudioSource>().Play();
        // Tracks simulation state, and initial values are copied in, so only later changes are
        // reported; values already set at spawn never produce an event.
        changeDetectorFFS = GetChangeDetector(ChangeDetector.Source.SimulationState, true);
        // Only the controlled copy keeps its prefab tag.
        if (!Object.HasInputAuthority)
        {
            gameObject.tag = "Untagged";
        }
        else
        {
            // The sixth '&'-separated inventory field is the starting hp: "a&b&c&d&e&80" gives 80,
            // and a string with fewer than six fields gives 100. int.Parse throws if that field is
            // not an integer.
            hp = (AccountInfo.inventory.Split('&').Length > 5) ? int.Parse(AccountInfo.inventory.Split('&')[5]) : 100;
            CommonVars.ourPlayer = this;
        }
        // Starting from 100 means the first RPC_HPChanged call counts any value under 100 as a
        // hit.
        beforeHP = 100;
        // Maps hp to a 0..1 fill, so 80 gives 0.8.
        hpBar.fillAmount = hp / 100;

        Scene activeScene = SceneManager.GetActiveScene();
        // Social scenes hide the overhead health bar and switch off damage and scoring through
        // isSocialSpace.
        if (activeScene.name.Contains("Social"))
        {
            hpBar.transform.parent.gameObject.SetActive(false);
            isSocialSpace = true;
        }

        // At quality levels 0 and 1, the reflection probe on the first child is turned off for the
        // local copy as well.
        if (QualitySettings.GetQualityLevel() < 2)
        {
            transform.GetChild(0).GetComponent<ReflectionProbe>().enabled = false;
        }

        if (Object.HasInputAuthority)
        {
            Local = this;

            CommonVars.died = false;
            CommonVars.usingTerminal = false;
            // Registers this object as the player object of myRef with the runner.
            CommonVars.netRunner.SetPlayerObject(myRef, Object);
            // The local first-person camera takes the MainCamera tag; TurnOnTheEngine moves that
            // tag to the vehicle camera while driving.
            myCamera.tag = "MainCamera";
            GetComponent<CharacterCustomizationHandler>().SetFirstPerson();
            // Every LookAtMe icon in the scene is pointed at this camera so it faces the local
            // viewer.
            LookAtMe[] icons = FindObjectsOfType<LookAtMe>();
            for (int i = 0; i < icons.Length; i++)
            {
                icons[i].theCamera = myCamera;
            }
                // Account values are copied only when a username exists; otherwise the networked
                // strings stay empty and the failure labels below are shown.
                if (!string.IsNullOrEmpty(AccountInfo.username))
                {
                    username = AccountInfo.username;
                    rank = AccountInfo.rank;
                    // The first equipped skin is the avatar string that later drives
                    // ApplyCustomization.
                    avatar = AccountInfo.equipped_skins[0];
                    pfp = AccountInfo.profilePicture;
                    // Picks the platformIcons index: Android gives 2 and Linux gives 4, for
                    // example; the web and console cases leave platform at its current value,
                    // which is 0 unless set earlier.
                    switch (Application.platform)
                    {
                        case RuntimePlatform.WebGLPlayer:
                        case RuntimePlatform.PS4:
                        case RuntimePlatform.XboxOne:
                        case RuntimePlatform.Switch:
                        case RuntimePlatform.Stadia:
                        case RuntimePlatform.PS5:
                        {
                            break;
                        }
                        case RuntimePlatform.OSXPlayer:
                        {
                            platform = 3;
                            break;
                        }
                        case RuntimePlatform.WindowsPlayer:
                        case RuntimePlatform.WindowsEditor:
                        {
                            platform = 1;
                            break;
                        }
                        case RuntimePlatform.IPhonePlayer:
                        {
                            platform = 3;
                            break;
                        }
                        case RuntimePlatform.Android:
                        {
                            platform = 2;
                            break;
                        }
                        case RuntimePlatform.LinuxPlayer:
                        {
                            platform = 4;
                            break;
                        }
                        case RuntimePlatform.tvOS:
                        {
                            platform = 3;
                            break;
                        }
                        default:
                        {
                            platform = 0;
                            break;
                        }
                    }
                }
        }
        else
        {
            // Remote copies drop their probe and local-only objects, and their character
            // controller is switched on.
            transform.GetChild(0).GetComponent<ReflectionProbe>().enabled = false;

            foreach (GameObject style in destroyWhenNotMyPlayer)
            {
                Destroy(style);
            }

            myCharController.enabled = true;
        }

        // Shown on every copy that has a username, the local one included, with a fixed prefix
        // added when the selected locale is Persian.
        if (!string.IsNullOrEmpty(username))
        {
            usernameText.text = username;
            UIStuff.ShowNotification((LocalizationSettings.SelectedLocale.LocaleName == "Persian (fa)" ? "کاربر " : "") + "<color=yellow><b>" + username + "</color>" + LangStrings.notifPlayerJoined);
        }
        else
        {
            usernameText.text = "<color=red>PLAYER INFO FAILED TO LOAD</color>";
        }
        
        // Colors the overhead rank badge by code; an unknown non-empty code keeps its text with
        // the default color.
        if (!string.IsNullOrEmpty(rank) && rank != "0")
        {
            rankText.text = rank;
            if (rank == "A")
            {
                rankText.transform.parent.GetComponent<Image>().color = Color.red;
            }
            if (rank == "VIP")
            {
                rankText.transform.parent.GetComponent<Image>().color = Color.cyan;
            }
            if (rank == "PRO")
            {
                rankText.transform.parent.GetComponent<Image>().color = Color.magenta;
            }
            if (rank == "ART")
            {
                rankText.transform.parent.GetComponent<Image>().color = Color.yellow;
            }
            if (rank == "$")
            {
                rankText.transform.parent.GetComponent<Image>().color = Color.green;
            }
        }
        else
        {
            rankText.text = "<color=red>E</color>";
        }
        usernameText.transform.parent.gameObject.SetActive(true);
        // One scoreboard row per player under the leaderboard; Despawned destroys it.
        scoreboardName = Instantiate(playerScoreboardName, UIStuff.leaderboard);
        if (!string.IsNullOrEmpty(username))
        {
            scoreboardName.transform.Find("Username").GetComponent<Text>().text = username;
        }
        else
        {
            scoreboardName.transform.Find("Username").GetComponent<Text>().text = "<color=red>PLAYER INFO FAILED TO LOAD</color>";
            // Without a username, the report button on this row is disabled.
            scoreboardName.transform.Find("Report Button").GetComponent<Button>().interactable = false;
        }
        // Same rank mapping as the badge, plus a title line and color for each known code.
        if (!string.IsNullOrEmpty(rank) && rank != "0")
        {
            scoreboardName.transform.Find("Rank").GetComponent<Text>().text = rank;
            if (rank == "A")
            {
                scoreboardName.transform.Find("Rank BG").GetComponent<Image>().color = Color.red;
                scoreboardName.transform.Find("Special Rank").GetComponent<Text>().text = "Administrator";
                scoreboardName.transform.Find("Special Rank").GetComponent<Text>().color = Color.red;
            }
            if (rank == "VIP")
            {
                scoreboardName.transform.Find("Rank BG").GetComponent<Image>().color = Color.cyan;
                scoreboardName.transform.Find("Special Rank").GetComponent<Text>().text = "Very Important Player";
                scoreboardName.transform.Find("Special Rank").GetComponent<Text>().color = Color.cyan;
            }
            if (rank == "PRO")
            {
                scoreboardName.transform.Find("Rank BG").GetComponent<Image>().color = Color.magenta;
                scoreboardName.transform.Find("Special Rank").GetComponent<Text>().text = "Professional Player";
                scoreboardName.transform.Find("Special Rank").GetComponent<Text>().color = Color.magenta;
            }
            if (rank == "ART")
            {
                scoreboardName.transform.Find("Rank BG").GetComponent<Image>().color = Color.yellow;
                scoreboardName.transform.Find("Special Rank").GetComponent<Text>().text = "Community Artist";
                scoreboardName.transform.Find("Special Rank").GetComponent<Text>().color = Color.yellow;
            }
            if (rank == "$")
            {
                scoreboardName.transform.Find("Rank BG").GetComponent<Image>().color = Color.green;
                scoreboardName.transform.Find("Special Rank").GetComponent<Text>().text = "Donor";
                scoreboardName.transform.Find("Special Rank").GetComponent<Text>().color = Color.green;
            }
        }
        else
        {
            scoreboardName.transform.Find("Rank").GetComponent<Text>().text = "<color=red>E</color>";
        }
        UIStuff.SetCorrectFontFor(UIStuff.playersListText, true);
        // Starts the 7-second ready countdown that FixedUpdateNetwork uses.
        gameReadyCountdown = gameReadyCountdownNum;

        // Skin, icons and placement run as a coroutine because the local branch must wait a frame
        // and the remote branch waits seven seconds.
        StartCoroutine(SetAccountSkinAndPlatformAndPFP());
        // The count includes this object, since it is already in the scene.
        UIStuff.playersListText.text = LangStrings.uiPlayersListTitle + FindObjectsOfType<Player>().Count();
        spawned = true;
    }

    /// <summary>
    /// Runs on each peer as the object is removed; the count subtracts one because this object is
    /// still found while it is being despawned.
    /// </summary>
    public override void Despawned(NetworkRunner runner, bool hasState)
    {
        UIStuff.playersListText.text = LangStrings.uiPlayersListTitle + ((FindObjectsOfType<Player>().Count()) - 1);
        // A hp of 0 means the player died, which already had a death notice, so the leave notice
        // is shown only for living remote players.
        if (hp != 0 && !Object.HasInputAuthority)
        {
            UIStuff.ShowNotification((LocalizationSettings.SelectedLocale.LocaleName == "Persian (fa)" ? "کاربر " : "") + "<color=yellow><b>" + username + LangStrings.notifPlayerLeft);
        }
        Destroy(scoreboardName);
        // When still parented under a seat, the seated body models (children 0 and 1, shown by
        // RPC_UpdateVisualForBeingInAVehicle) are hidden so no body stays in the car.
        if (inAVehicle != null && transform.parent.gameObject.tag != "PlayersParent")
        {
            transform.parent.GetChild(0).gameObject.SetActive(false);
            transform.parent.GetChild(1).gameObject.SetActive(false);
        }
        CommonVars.gameManager.CleanTheCars();
    }

    /// <summary>
    /// Local entry point: not forced, authority assigned, and exit-speed damage enabled.
    /// </summary>
    public void EnterOrExitVehicle(bool enter, Item vehicle, byte passengerNumber)
    {
        RPC_EnterOrExitVehicle(enter, vehicle, passengerNumber, false, true, true);
    }

    /// <summary>
    /// Runs on every peer; the cooldown is per copy, and forced calls skip it.
    /// </summary>
    [Rpc(RpcSources.All, RpcTargets.All)]
    public void RPC_EnterOrExitVehicle(bool enter, Item vehicle, byte passengerNumber, bool forced = false, bool assignAuth = true, bool hitMe = false, RpcInfo info = default)
    {
        if (!carExitEntranceCooldown || forced)
        {
            // The door sound plays on every copy.
            vehicle.carDoor.Play();
            if (Object.HasInputAuthority)
            {
                // The second argument tells the input layer whether this is a passenger seat.
                CommonVars.inputManager.ShowOrHideVehicleInput(enter, passengerNumber != 0);
            }
            if (enter)
            {
                // Writing these networked values is what the change detector reacts to;
                // RPC_UpdateVisualForBeingInAVehicle then parents the player to the seat.
                inAVehicle = vehicle.seats[passengerNumber].gameObject.name;
                whoseVehicle = vehicle.ownerName;
                myPassengerNum = passengerNumber;
                if (Object.HasInputAuthority)
                {
                    // The occupant hears the idle engine in 2D; it goes back to 3D on exit.
                    vehicle.transform.parent.GetComponent<BuggyControl>().carSounds.IdleEngine.spatialBlend = 0;
                    myNetController.energy = 1;
                    UIStuff.energyPercentage.text = "100%";
                    UIStuff.energyBar.fillAmount = 1;
                    // The driver's copy makes the vehicle body dynamic, and other copies set it
                    // kinematic in the branch below.
                    if (passengerNumber == 0)
                    {
                        vehicle.transform.parent.GetComponent<Rigidbody>().isKinematic = false;
                    }
                    // In "Level 3", entering is a sleep action instead of driving: the next level,
                    // car, owner and seat are stored in CommonVars and a cinematic camera is
                    // shown.
                    if (SceneManager.GetActiveScene().name != "Level 3")
                    {
                        TurnOnTheEngine(vehicle, assignAuth, passengerNumber);
                    }
                    else
                    {
                        CommonVars.nextLevel = "Scenes/Levels/Level 69";
                        CommonVars.carModelISleptIn = vehicle.transform.parent.gameObject.name;
                        // With no owner name, the owner falls back to the driver: this player when
                        // seat 0 is taken, else the Player found under child 2 of seat 0.
                        CommonVars.carOwnerISleptIn = string.IsNullOrEmpty(vehicle.ownerName) ? (passengerNumber == 0 ? username : vehicle.seats[0].GetChild(2).GetComponent<Player>().username) : vehicle.ownerName;
                        CommonVars.carSeatISleptIn = passengerNumber;
                        vehicle.cinematicCamera.SetActive(true);
                        if (passengerNumber == 0)
                        {
                            vehicle.AssignProperAuthority(myRef, username, true);
                        }
                    }
                    // Clears held movement flags so keys pressed on foot don't carry into the
                    // vehicle.
                    CommonVars.inputManager.forward = false;
                    CommonVars.inputManager.backward = false;
                    CommonVars.inputManager.right = false;
                    CommonVars.inputManager.left = false;
                    eye.Be(EyeState.Normal);
                    // Queued and applied on the next network tick.
                    TeleportTo(vehicle.seats[passengerNumber].position, vehicle.seats[passengerNumber].rotation);
                }
                else if (passengerNumber == 0)
                {
                    vehicle.transform.parent.GetComponent<Rigidbody>().isKinematic = true;
                }
            }
            else
            {
                // The seated models are hidden and the player is unparented first; if no exit is
                // found, the return below leaves inAVehicle set, so the visual RPC puts the player
                // back in the seat.
                transform.parent.GetChild(0).gameObject.SetActive(false);
                transform.parent.GetChild(1).gameObject.SetActive(false);
                transform.SetParent(null);
                if (Object.HasInputAuthority)
                {
                    vehicle.transform.parent.GetComponent<BuggyControl>().carSounds.IdleEngine.spatialBlend = 1;
                    // Leaving above speed 5 deals damage equal to carSpeed, so 12 gives a 12 hp
                    // hit; the position is non-zero, which also starts the damage cooldown.
                    if (theCarImIn.carSpeed > 5 & hitMe)
                    {
                        RPC_Hit(theCarImIn.carSpeed, transform.position);
                        UIStuff.ShowNotification(LangStrings.errorSlowDownVehicleBeforeExiting);
                    }
                    if (SceneManager.GetActiveScene().name != "Level 3")
                    {
                        if (passengerNumber == 0)
                        {
                            vehicle.transform.parent.GetComponent<Rigidbody>().isKinematic = false;
                        }
                        UIStuff.speedometer.gameObject.SetActive(false);
                    }
                    bool didIDoIt = false;
                    // The first door whose line from the vehicle center is not blocked by
                    // blockables becomes the exit spot.
                    foreach (Transform door in vehicle.doors)
                    {
                        if (!UnityEngine.Physics.Linecast(vehicle.transform.position, door.transform.position, blockables))
                        {
                            didIDoIt = true;
                            carDoorPos = door.transform.position;
                            carDoorRot = door.transform.rotation;
                            wasInACar = true;
                            break;
                        }
                    }
                    if (didIDoIt)
                    {
                        SetCameraRotationLockState(false);
                    }
                    else
                    {
                        // With every door blocked, the exit is abandoned before inAVehicle is
                        // cleared and before the cooldown starts.
                        UIStuff.ShowNotification(LangStrings.NoDropSpaceAlert);
                        if (!forced) RPC_UpdateVisualForBeingInAVehicle();
                        return;
                    }
                    // Outside "Level 3", the driver hands vehicle physics back, and the shared
                    // vehicle camera is swapped back for this player's own camera.
                    if (SceneManager.GetActiveScene().name != "Level 3")
                    {
                        if (passengerNumber == 0)
                        {
                            vehicle.UpdateVehiclePhysics(false, myRef, username, assignAuth);
                        }
                        VehicleCamera vehicleCamera = FindObjectOfType<VehicleCamera>(true);
                        vehicleCamera.enabled = false;
                        vehicleCamera.GetComponent<Camera>().enabled = false;
                        vehicleCamera.GetComponent<AudioListener>().enabled = false;
                        vehicleCamera.gameObject.tag = "Untagged";
                        myCamera.gameObject.SetActive(true);
                        LookAtMe[] icons = FindObjectsOfType<LookAtMe>();
                        for (int i = 0; i < icons.Length; i++)
                        {
                            icons[i].theCamera = myCamera;
                        }
                    }
                    else
                    {
                        vehicle.cinematicCamera.SetActive(false);
                        if (passengerNumber == 0)
                        {
                            vehicle.AssignProperAuthority(myRef, username, false);
                        }
                    }
                }
                else
                {
                    // Remote copies only reset the nameplate follower and keep the vehicle
                    // kinematic.
                    usernameText.transform.parent.parent.GetComponent<FollowButDontRotateLOL>().inACar = false;
                    if (passengerNumber == 0)
                    {
                        vehicle.transform.parent.GetComponent<Rigidbody>().isKinematic = true;
                    }
                }
                myAnimator.SetTrigger("skip");
                // Clearing these values triggers the restore branch of
                // RPC_UpdateVisualForBeingInAVehicle on the next tick.
                inAVehicle = null;
                whoseVehicle = null;
            }

            // Only accepted requests start the cooldown.
            StartCoroutine(CarEnterExitCooldown());
        }
    }

    /// <summary>
    /// Only the driver (seat 0) changes vehicle physics; any occupant switches to the shared
    /// VehicleCamera, which follows this vehicle and takes the MainCamera tag and audio listener.
    /// </summary>
    public void TurnOnTheEngine(Item vehicle, bool assignAuth, byte passengerNumber)
    {
        UIStuff.speedometer.gameObject.SetActive(true);
        if (passengerNumber == 0)
        {
            vehicle.UpdateVehiclePhysics(true, myRef, username, assignAuth);
        }
        VehicleCamera vehicleCamera = FindObjectOfType<VehicleCamera>(true);
        vehicleCamera.target = vehicle.transform;
        vehicleCamera.cameraSwitchView = vehicle.transform.parent.GetComponent<BuggyControl>().carSetting.cameraSwitchView;
        vehicleCamera.enabled = true;
        vehicleCamera.GetComponent<Camera>().enabled = true;
        vehicleCamera.GetComponent<AudioListener>().enabled = true;
        vehicleCamera.gameObject.tag = "MainCamera";
        myCamera.gameObject.SetActive(false);
        LookAtMe[] icons = FindObjectsOfType<LookAtMe>();
        for (int i = 0; i < icons.Length; i++)
        {
            // Icons face the vehicle camera while driving.
            icons[i].theCamera = FindObjectOfType<VehicleCamera>().transform;
        }
    }

    /// <summary>
    /// Blocks further non-forced enter or exit requests for one second.
    /// </summary>
    IEnumerator CarEnterExitCooldown()
    {
        carExitEntranceCooldown = true;
        yield return CommonVars.oneSec;
        carExitEntranceCooldown = false;
    }
    
    [Rpc(RpcSources.All, RpcTargets.All)]
    public void RPC_UpdateVisualForBeingInAVehicle()
    {
        if (myAnimator)
        {
            if (!string.IsNullOrEmpty(inAVehicle))
            {
                if (GameObject.Find(inAVehicle))
                {
                    myAnimator.gameObject.SetActive(false);
                    // A None shape with zero size plus disabled controllers and collider keeps the
                    // hidden body from colliding with the vehicle.
                    myCharController.SetShape(EKCCShape.None, 0, 0);
                    myCharController.enabled = false;
                    myNetController.enabled = false;
                    myCollider.enabled = false;
                    // GameObject.Find gives the first seat with that name; the loop replaces it
                    // with the seat of the vehicle whose owner matches whoseVehicle.
                    Transform where = GameObject.Find(inAVehicle).transform; // Janky but hey, It works.
                    foreach (Item vehicle in FindObjectsByType<Item>(FindObjectsSortMode.None))
                    {
                        if (vehicle.itemName == Items.Vehicle && vehicle.ownerName == whoseVehicle)
                        {
                            if (vehicle.transform.Find(inAVehicle))
                            {
                                where = vehicle.transform.Find(inAVehicle);
                            }
                        }
                    }
                    // After parenting, the seated model is child 0 or child 1 of the seat, chosen
                    // by the avatar's first field.
                    transform.SetParent(where);
                    where.GetChild(avatar.Split(',')[0] == "F" ? 1 : 0).gameObject.SetActive(true);
                    where.GetChild(avatar.Split(',')[0] == "F" ? 1 : 0).GetComponent<CharacterCustomizationHandler>().ApplyCustomization(avatar);
                    // The nameplate follows the seat only when it is active.
                    if (usernameText && usernameText.transform.parent.parent.gameObject.activeInHierarchy)
                    {
                        usernameText.transform.parent.parent.GetComponent<FollowButDontRotateLOL>().IGotInACar(where, true);
                    }
                }
                else
                {
                    myAnimator.gameObject.SetActive(true);
                    myAnimator.SetTrigger("skip");
                    transform.SetParent(CommonVars.playersParent);
                    // Restores the walking capsule (radius 0.3, height 1.85) and sends the player
                    // to the door spot picked on exit.
                    myCharController.SetShape(EKCCShape.Capsule, 0.3f, 1.85f);
                    myCharController.enabled = true;
                    myNetController.enabled = true;
                    myCollider.enabled = true;
                    TeleportTo(carDoorPos, carDoorRot);
                    if (usernameText && usernameText.transform.parent.parent.gameObject.activeInHierarchy)
                    {
                        usernameText.transform.parent.parent.GetComponent<FollowButDontRotateLOL>().IGotInACar(transform, false);
                    }
                }
            }
            else
            {
                myAnimator.gameObject.SetActive(true);
                myAnimator.SetTrigger("skip");
                transform.SetParent(CommonVars.playersParent);
                myCharController.SetShape(EKCCShape.Capsule, 0.3f, 1.85f);
                myCharController.enabled = true;
                myNetController.enabled = true;
                myCollider.enabled = true;
                TeleportTo(carDoorPos, carDoorRot);
                if (usernameText && usernameText.transform.parent.parent.gameObject.activeInHierarchy)
                {
                    usernameText.transform.parent.parent.GetComponent<FollowButDontRotateLOL>().IGotInACar(transform, false);
                }
            }
        }
    }

    [Rpc(RpcSources.All, RpcTargets.All)]
    public void RPC_Emote(int which)
    {
        // Each copy's animator gets the same emote index.
        myAnimator.SetInteger("Emote", which);
    }

    /// <summary>
    /// rank doubles as a sign that account data loaded; without it the avatar, profile picture and
    /// platform icon keep their prefab defaults.
    /// </summary>
    public IEnumerator SetAccountSkinAndPlatformAndPFP()
    {
        if(!string.IsNullOrEmpty(rank))
        {
            GetComponent<CharacterCustomizationHandler>().ApplyCustomization(avatar);
            scoreboardName.transform.Find("Profile Picture").GetComponent<Image>().sprite = profilePics[pfp];
            scoreboardName.transform.Find("Platform Icon").GetComponent<Image>().sprite = platformIcons[platform];
        }

        if (Object.HasInputAuthority)
        {
            // The one-frame wait comes before the inventory setup and the placement.
            yield return CommonVars.oneFrame;
            GetComponent<Inventory>().ImSpawned(AccountInfo.equipped_skins);
            // Controllers are off while the transform is written directly; UnFreeze turns them
            // back on.
            myCharController.enabled = false;
            myNetController.enabled = false;
            transform.position = posToSpawnTo.position;
            transform.rotation = posToSpawnTo.rotation;
        }
        else
        {
            InventoryUtil inventoryUtil = GetComponent<InventoryUtil>();
            Inventory inventory = GetComponent<Inventory>();
            // Remote copies show the pocket models only when the synced item count is above zero.
            if (inventoryUtil.items.TryGet(Items.AlmondWater, out int almondWaterCount)) if (almondWaterCount > 0) inventory.almondWaterPocket.SetActive(true);
            if (inventoryUtil.items.TryGet(Items.Flashlight, out int flashlightCount)) if (flashlightCount > 0) inventory.flashlightPocket.SetActive(true);
            // Seven one-second waits; after them, a player who was already seated when this copy
            // spawned is seated here too, because the change detector reports no change for an
            // initial value.
            yield return CommonVars.oneSec;
            yield return CommonVars.oneSec;
            yield return CommonVars.oneSec;
            yield return CommonVars.oneSec;
            yield return CommonVars.oneSec;
            yield return CommonVars.oneSec;
            yield return CommonVars.oneSec;
            if (!string.IsNullOrEmpty(inAVehicle))
            {
                RPC_UpdateVisualForBeingInAVehicle();
            }
        }
    }

    /// <summary>
    /// Runs each simulation tick: first the queued teleport, then change handling, then local-only
    /// rules.
    /// </summary>
    public override void FixedUpdateNetwork()
    {
        if (doTeleportation)
        {
            if(wasInACar)
            {
                // Components switched off while seated come back before the move, so SetPosition
                // acts on an enabled controller.
                myCharController.enabled = true;
                myNetController.enabled = true;
                myCollider.enabled = true;
                wasInACar = false;
            }
            myCharController.SetPosition(teleportPos);
            myCharController.SetLookRotation(teleportRot);
            UIStuff.code.FadeIn();
            // The teleport also sets the capsule to radius 0.25 and height 1.85.
            myCharController.SetShape(EKCCShape.Capsule, 0.25f, 1.85f);
            doTeleportation = false;
        }
        // Each changed networked property name is passed to an RPC so every peer redraws health,
        // seating or animation.
        foreach (string change in changeDetectorFFS.DetectChanges(this))
        {
            switch (change)
            {
                case nameof(hp):
                    {
                        RPC_HPChanged();
                        break;
                    }
                case nameof(inAVehicle):
                    {
                        RPC_UpdateVisualForBeingInAVehicle();
                        break;
                    }
                case nameof(gameStarted):
                    {
                        RPC_SkipStandingAnimation();
                        break;
                    }
            }
        }
        lastPos = transform.position;
        if (Object.HasInputAuthority)
        {
            // Below 20 hp, health rises by the tick's delta time, about 1 hp per second, so 10 hp
            // reaches 20 after roughly 10 seconds.
            if (!isSocialSpace && hp < 20 && !CommonVars.died)
            {
                hp += CommonVars.netRunner.DeltaTime;
            }
            // Falling below y = -2 leaves any vehicle, returns to the spawn point and raises hp to
            // at least 50.
            if (transform.position.y < -2)
            {
                if (!string.IsNullOrEmpty(inAVehicle))
                {
                    EnterOrExitVehicle(false, theCarImIn, (byte)myPassengerNum);
                }
                TeleportTo(posToSpawnTo.position, posToSpawnTo.rotation);
                if (hp < 50)
                {
                    hp = 50;
                }
            }
            // UnFreeze sets gameStarted before its first yield, so it starts only once.
            if (!gameStarted)
            {
                if (gameReadyCountdown >= 0) { gameReadyCountdown -= CommonVars.netRunner.DeltaTime; }
                if (gameReadyCountdown < 0)
                {
                    StartCoroutine(UnFreeze());
                }
            }
        }
    }

    [Rpc(RpcSources.All, RpcTargets.All)]
    public void RPC_SkipStandingAnimation()
    {
        myAnimator.SetTrigger("skip");
    }

    /// <summary>
    /// A later call before the next tick replaces the earlier target.
    /// </summary>
    public void TeleportTo(Vector3 where, Quaternion whatRotation)
    {
        teleportPos = where;
        teleportRot = whatRotation;
        doTeleportation = true;
    }

    /// <summary>
    /// Ends the pre-game freeze: movement and look come on, the camera plays its "End" clip, and
    /// after 0.5 s items and entities are spawned with the fourth equipped skin, or an empty string
    /// when there are three or fewer.
    /// </summary>
    public IEnumerator UnFreeze()
    {
        gameStarted = true;
        myCharController.enabled = true;
        GetComponent<MouseLook>().enabled = true;
        myNetController.enabled = true;
        myCamera.gameObject.GetComponent<Animator>().Play("End");
        yield return new WaitForSeconds(0.5f);
        CommonVars.gameManager.GetComponent<ObjectSpawner>().SpawnItemsAndEntities(myRef, AccountInfo.equipped_skins.Length > 3 ? AccountInfo.equipped_skins[3] : "", this);
        myCamera.gameObject.GetComponent<Animator>().enabled = false;
        myCamera.gameObject.GetComponent<KCCCamera>().enabled = true;
        UIStuff.gameReadyText.SetActive(false);
        myAnimator.SetTrigger("skip");
        if (!CommonVars.inputManager.onScreenInput)
        {
            // The cursor is locked only when on-screen input is not in use.
            Cursor.lockState = CursorLockMode.Locked;
            Cursor.visible = false;
        }
        if (UIStuff.chat != null)
        {
            UIStuff.chat.SetActive(true);
        }
        yield return CommonVars.oneFrame;
        CommonVars.paused = false;
        CommonVars.usingTerminal = false;
        CommonVars.chatOpen = false;
        // The rotation unlock is repeated at once and after one and two seconds.
        SetCameraRotationLockState(false);
        yield return CommonVars.oneSec;
        SetCameraRotationLockState(false);
        yield return CommonVars.oneSec;
        SetCameraRotationLockState(false);
    }

    void Update()
    {
        // While seated, the vehicle Item is found again whenever theCarImIn is null.
        if(!string.IsNullOrEmpty(inAVehicle))
        {
            if(theCarImIn == null)
            {
                // Found through the seat's parent first, then replaced by a scan of VehiclesParent
                // for an Item whose owner matches whoseVehicle and which has a seat with this
                // name.
                theCarImIn = GameObject.Find(inAVehicle)?.transform.GetComponentInParent<Item>();
                Transform vehiclesParent = GameObject.FindWithTag("VehiclesParent").transform;
                for (int i = 0; i < vehiclesParent.childCount; i++)
                {
                    Item item = vehiclesParent.GetChild(i).GetComponentInChildren<Item>();
                    bool didIFoundIt = false;
                    if (item.ownerName == whoseVehicle)
                    {
                        for (int j = 0; j < item.seats.Length; j++)
                        {
                            if (item.seats[j].gameObject.name == inAVehicle)
                            {
                                didIFoundIt = true;
                            }
                        }
                    }
                    if (didIFoundIt)
                    {
                        theCarImIn = item;
                        break;
                    }
                }
            }
            if(Object.HasInputAuthority && theCarImIn)
            {
                if(!UIStuff.speedometer.gameObject.activeInHierarchy)
                {
                    if (SceneManager.GetActiveScene().name != "Level 3")
                    {
                        UIStuff.speedometer.gameObject.SetActive(true);
                    }
                }
                // carSpeed is scaled by 1.3333333 and rounded with N0, so 30 shows as "40 KM/H".
                UIStuff.speedometer.text = (theCarImIn.carSpeed * 1.3333333f).ToString("N0") + " KM/H";
                // Use exits only when chat, pause, error panel and death are all clear, the game
                // has started and the window has focus.
                if (CommonVars.inputManager.use && !CommonVars.chatOpen && !CommonVars.paused && !UIStuff.errorPanel.activeInHierarchy && gameStarted && !CommonVars.died && Application.isFocused)
                {
                    EnterOrExitVehicle(false, theCarImIn, (byte)myPassengerNum);
                    theCarImIn = null;
                }
                // In "Level 3" the driver's horn sends RPC_SleepInCar to every Player with this
                // car's name and owner; each copy checks locally whether it sits in that car.
                if(SceneManager.GetActiveScene().name == "Level 3")
                {
                    if(CommonVars.inputManager.horn)
                    {
                        if(myPassengerNum == 0)
                        {
                            Player[] players = FindObjectsByType<Player>(FindObjectsSortMode.None);
                            for (int i = 0; i < players.Length; i++)
                            {
                                players[i].RPC_SleepInCar(theCarImIn.gameObject.name, theCarImIn.ownerName);
                            }
                        }
                        else
                        {
                            UIStuff.ShowError(LangStrings.errorCannotSleepTitle, LangStrings.errorCannotSleepText);
                        }
                    }
                }
            }
        }
        // Reapplies the saved rotations every frame to hold the view still.
        if (rotationLocked)
        {
            transform.localRotation = lastRotation;
            myCamera.localRotation = lastCamRotation;
        }
    }

    /// <summary>
    /// Has no effect while seated; the current rotations are saved so Update can hold them, and
    /// MouseLook is toggled to match.
    /// </summary>
    public void SetCameraRotationLockState(bool locked)
    {
        if (string.IsNullOrEmpty(inAVehicle))
        {
            if (!myCamera)
            {
                myCamera = GetComponentInChildren<Camera>().transform;
            }
            GetComponent<MouseLook>().enabled = !locked;
            lastRotation = transform.localRotation;
            lastCamRotation = myCamera.localRotation;
            rotationLocked = locked;
        }
    }

    /// <summary>
    /// Only the controlling copy changes score, and never in social scenes.
    /// </summary>
    public void AddChips(int howMuch)
    {
        if (!isSocialSpace)
        {
            if (Object.HasInputAuthority)
            {
                score += howMuch;
            }
        }
    }

    /// <summary>
    /// Damage applies only on the controlling copy and only when that same peer sent the RPC, the
    /// player is alive and the cooldown is clear.
    /// </summary>
    [Rpc(RpcSources.All, RpcTargets.All)]
    public void RPC_Hit(float damage, Vector3 enemyPos, RpcInfo info = default)
    {
        if (!isSocialSpace && Object.HasInputAuthority && info.Source == CommonVars.netRunner.LocalPlayer && hp > 0 && !CommonVars.died && !damageCooldown)
        {
            hp -= damage;
            // The dead flag keeps the death sequence from running twice: root motion on, lose
            // panel shown, cursor freed, open panels closed, and despawn after 4 seconds.
            if (hp <= 0 && !myAnimator.GetBool("dead"))
            {
                myAnimator.applyRootMotion = true;
                myAnimator.SetBool("dead", true);
                GetComponent<Inventory>().OutOfDarkArea();
                CommonVars.died = true;
                UIStuff.losePanel.SetActive(true);
                Cursor.lockState = CursorLockMode.None;
                Cursor.visible = true;
                eye.Be(EyeState.Dead);
                if (UIStuff.backpackPanel.activeInHierarchy)
                {
                    UIStuff.backpackPanel.SetActive(false);
                }
                if (UIStuff.emotePanel.activeInHierarchy)
                {
                    UIStuff.emotePanel.SetActive(false);
                }
                RPC_ShowNotification(username, false, true);
                StartCoroutine(DespawnAfter2Or4Seconds(true));
            }
            // A zero enemy position skips the cooldown, so such hits can land back to back.
            if (enemyPos != Vector3.zero)
            {
                StartCoroutine(DoDamageCooldown());
            }
        }
    }

    [Rpc(RpcSources.All, RpcTargets.All)]
    public void RPC_Kick(RpcInfo info = default)
    {
        // Acts only on the kicked player's own peer, and only if the sender's Player has rank "A".
        if (HasInputAuthority && FindObjectsOfType<Player>().Any(sender => sender.Object.InputAuthority == info.Source && sender.rank == "A"))
        {
            PlayerPrefs.SetInt("KickedByAdmin", 1);
            UIStuff.ShowError(LangStrings.kickedByAdminTitle, LangStrings.kickedByAdminMessage);
            FindObjectOfType<NetManager>().LoadLevel(1, new StartGameArgs(), false, true);
            UIStuff.ShowError(LangStrings.kickedByAdminTitle, LangStrings.kickedByAdminMessage);
        }
    }

    [Rpc(RpcSources.All, RpcTargets.All)]
    public void RPC_SleepInCar(string parent, string owner, RpcInfo info = default)
    {
        // The check goes by the grandparent's name: the player is parented to a seat, and the
        // seat's parent is the car object that was named.
        if (Object.HasInputAuthority && transform.parent.parent != null)
        {
            if (transform.parent.parent.gameObject.name == parent)
            {
                // Without whoseVehicle, the owner is taken as the username of the Player under
                // seat 0.
                if (owner == (string.IsNullOrEmpty(whoseVehicle) ? theCarImIn.seats[0].GetComponentInChildren<Player>().username : whoseVehicle))
                {
                    Won(false);
                }
            }
        }
    }

    /// <summary>
    /// Marks the player done, shows the win panel, or the loading panel too when skipped, uploads
    /// progress, then despawns after 2 seconds.
    /// </summary>
    public void Won(bool skipTheWinPanel)
    {
        CommonVars.died = true;
        UIStuff.winPanel.SetActive(true);
        if (skipTheWinPanel)
        {
            UIStuff.loadingPanel.SetActive(true);
        }
            UIStuff.winPanel.GetComponent<AddGemsAndRank>().UploadProgress(skipTheWinPanel);
        Cursor.lockState = CursorLockMode.None;
        Cursor.visible = true;
        eye.Be(EyeState.Drug);
        RPC_ShowNotification(username, true, false);
        StartCoroutine(DespawnAfter2Or4Seconds(false));
    }

    [Rpc(RpcSources.All, RpcTargets.All)]
    public void RPC_HPChanged()
    {
        if (hp > 100)
        {
            hp = 100;
        }
        if (hp < 0)
        {
            hp = 0;
        }
        hpBar.fillAmount = hp / 100;
        if (Object.HasInputAuthority)
        {
            UIStuff.healthBar.fillAmount = hp / 100;
            UIStuff.healthPercentage.text = hp.ToString("N0") + "%";
            UIStuff.healthBar.GetComponent<Animation>().Play();
        }
        // From beforeHP 100 to hp 80 the difference is -20, so the hit effect and the "hit"
        // trigger play; the first drop skips the random sound.
        if (hp - beforeHP < 0)
        {
            hitEffect.Play();
            if (myAnimator)
            {
                myAnimator.SetTrigger("hit");
            }
            if (notFirstHit)
            {
                hitSource.RandomIt();
            }
            else
            {
                notFirstHit = true;
            }
        }
        beforeHP = hp;
    }

    /// <summary>
    /// Keeps damageCooldown set for 0.5 s.
    /// </summary>
    IEnumerator DoDamageCooldown()
    {
        damageCooldown = true;
        yield return cooldown;
        damageCooldown = false;
    }

    [Rpc(RpcSources.All, RpcTargets.All)]
    public void RPC_ShowNotification(string message, bool winMessage = false, bool dieMessage = false, RpcInfo info = default)
    {
        // Adds the won or died suffix; win takes priority if both flags are set.
        UIStuff.ShowNotification((LocalizationSettings.SelectedLocale.LocaleName == "Persian (fa)" ? "کاربر " : "") + message + (winMessage ? LangStrings.won : (dieMessage ? LangStrings.died : "")));
    }

    /// <summary>
    /// Death waits 4 s and a win waits 2 s; a fallback camera gets an AudioListener so the scene
    /// keeps one after this player's camera is despawned.
    /// </summary>
    IEnumerator DespawnAfter2Or4Seconds(bool four)
    {
        CommonVars.died = true;
        if (four)
        {
            yield return new WaitForSeconds(4);
        }
        else
        {
            yield return new WaitForSeconds(2);
        }
        GameObject.Find("Fallback Camera").AddComponent<AudioListener>();
        CommonVars.netRunner.Despawn(Object);
    }

    /// <summary>
    /// Called on this object for each player who leaves; it acts only when the leaver controls this
    /// object.
    /// </summary>
    public void PlayerLeft(PlayerRef player)
    { 
        if(player == Object.InputAuthority)
        {
            GameObject.Find("Fallback Camera").AddComponent<AudioListener>();
            Runner.Despawn(Object);
        }
    }
}
