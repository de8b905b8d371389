/*
 * Drives one networked world object whose behaviour is chosen by its itemName value. Particle
 * effects despawn once stopped, loose items sink step by step until a ground ray hits, and
 * vehicles handle drivers, authority and a reset when they fall too low. NoClipPoint items send
 * the local player on to a scene that was picked at random on spawn from the list for the current
 * scene. Office terminals switch to a cinematic camera. Spawned and the TheStart coroutine
 * (started from OnEnable) prepare state, and cooldownOver gates falling and triggers until
 * TheStart finishes. Removal is requested through the despawnMe flag, which FixedUpdateNetwork
 * acts on.
 */
using Fusion.Addons.SimpleKCC;
using System;
using System.Collections;
using System.Collections.Generic;
using Fusion;
using UnityEngine;
using TMPro;
using UnityEngine.UI;
using UnityEngine.SceneManagement;
using UnityEngine.AI;
using UnityEngine.Animations;
using UnityEngine.Playables;
using System.Linq;
using UnityEngine.EventSystems;

public partial class Item : NetworkBehaviour, IDespawned
#region voids
{

    /// <summary>
    /// TheStart indexes these two arrays in parallel, one pair per unit of charge, so both must
    /// hold at least as many entries as the charges they are asked to show.
    /// </summary>
    [SerializeField] GameObject[] chipsVisual, chipsVisualBG;
    [Header("Put to \"None (string)\" if you don't want to show anything when the player sees this item")]
    public UnityEngine.Localization.LocalizedString itemDisplayName;
    /// <summary>
    /// Every per-kind branch in this class compares against this value, so it decides which
    /// behaviour the object gets.
    /// </summary>
    public Items itemName;
    public int maximumNumber;
    [Networked] public int volumeInInventory { get; set; }
    /// <summary>
    /// When true, FixedUpdateNetwork skips the ground-settling step, so the item stays where it was
    /// placed.
    /// </summary>
    public bool onWall;

    /// <summary>
    /// randomPos only takes effect in Spawned, and only while collected is 0.
    /// </summary>
    public bool collectible = true, randomPos = true;

    public GameObject outline;

    [Header("These are the names of the levels that this Item can load IF IT'S AN EXIT")]
    public bool isExit;
    public Transform doorTeleportTarget;

    /// <summary>
    /// Each array lists candidate destination scenes for one source scene. Spawned picks one entry
    /// at random for the active scene only. An empty array leaves the matching destination property
    /// unset.
    /// </summary>
    [SerializeField] private string[] levelsToLoadWhenInLevelMinus0;
    [SerializeField] private string[] levelsToLoadWhenInLevel0;
    [SerializeField] private string[] levelsToLoadWhenInManilaRoom;
    [SerializeField] private string[] levelsToLoadWhenInLevel1;
    [SerializeField] private string[] levelsToLoadWhenInLevel2;
    [SerializeField] private string[] levelsToLoadWhenInLevel3;
    [SerializeField] private string[] levelsToLoadWhenInLevel4;
    [SerializeField] private string[] levelsToLoadWhenInLevel6;
    [SerializeField] private string[] levelsToLoadWhenInLevel12;
    [SerializeField] private string[] levelsToLoadWhenInLevel19;
    [SerializeField] private string[] levelsToLoadWhenInLevel202;
    [SerializeField] private string[] levelsToLoadWhenInLevel69;
    [SerializeField] private string[] levelsToLoadWhenInLevelFun;
    [SerializeField] private string[] levelsToLoadWhenInTheHub;


    /// <summary>
    /// For Chips items, TheStart shows one visual pair per unit of charge, but only when charge is
    /// below 9.
    /// </summary>
    [Networked] public float charge { get; set; }
    [Networked] public bool spawned { get; set; }
    [Networked] public bool locked { get; set; }
    /// <summary>
    /// 0 means never collected. RPC_CollectThisGem leaves it at 2, and Spawned adds one to any
    /// nonzero value instead of randomizing the position.
    /// </summary>
    [Networked] public int collected { get; set; }
    [Networked] public float carSpeed { get; set; }

    ParticleSystem myParticle;

    [Networked, Capacity(36)] public string access { get; set; }
    /// <summary>
    /// Only vehicles whose parent name contains "Free" write the driver's username here, and they
    /// clear it to empty when nobody is driving.
    /// </summary>
    [Networked, Capacity(36)] public string ownerName { get; set; }
    [Networked] public bool hasADriver { get; set; }
    /// <summary>
    /// KickEveryoneAndDespawn treats the third child of each seat as the seated Player.
    /// </summary>
    public Transform[] seats, doors;
    /// <summary>
    /// Stays false until TheStart has finished its waits. It blocks ground settling and NoClipPoint
    /// triggers until then.
    /// </summary>
    public bool cooldownOver;
    public AudioSource carDoor;
    public GameObject cinematicCamera;
    /// <summary>
    /// Layers that the short downward ray in FixedUpdateNetwork counts as ground.
    /// </summary>
    [SerializeField] LayerMask possibleGrounds;

    ChangeDetector changeDetectorFFS;
    /// <summary>
    /// Captured in Spawned and restored when a settling item drops below y = -5.
    /// </summary>
    Vector3 startingPos;

    /// <summary>
    /// Read by every peer in FixedUpdateNetwork, which then despawns the parent NetworkObject if
    /// there is one, or otherwise this object.
    /// </summary>
    public bool despawnMe;

    [HideInInspector]
    public Vector3 teleportPos;
    [HideInInspector]
    public Quaternion teleportRot;
    [HideInInspector]
    public bool doTeleportation;

    public override void Spawned()
    {
        // The terminal screen is cached only when the first child is named exactly "Screen
        // Canvas".
        if (transform.childCount > 0 && transform.GetChild(0).gameObject.name == "Screen Canvas")
        {
            terminalScreen = transform.GetChild(0).gameObject;
        }

        changeDetectorFFS = GetChangeDetector(ChangeDetector.Source.SimulationState, true);
        changeDetectorFFS.Init(this, ChangeDetector.Source.SimulationState, true);

        // A nonzero collected value skips the random offset, so an item that was collected before
        // keeps its placement when it spawns again.
        if (collected != 0)
        {
            collected += 1;
        }
        else if (randomPos)
        {
            // Translate works in the child's local space here. Random.Range with floats gives x
            // and z offsets from 0 to 1, and the integer overload excludes its maximum, so the
            // turn is 0 to 89 whole degrees.
            transform.GetChild(0).Translate(new Vector3(UnityEngine.Random.Range(0f, 1f), 0, UnityEngine.Random.Range(0f, 1f)));
            transform.GetChild(0).Rotate(new Vector3(0, UnityEngine.Random.Range(0, 90), 0));
        }

        if (itemName == Items.ParticleEffect)
            myParticle = GetComponent<ParticleSystem>();

        if (itemName == Items.Vehicle)
        {
            carDoor = GetComponent<AudioSource>();
            // The vehicle root is moved under the object tagged VehiclesParent. If no object has
            // that tag, FindWithTag returns null and reading .transform throws.
            transform.parent.SetParent(GameObject.FindWithTag("VehiclesParent").transform);
        }

        // This is taken after the child offset, but that offset moved only the child, so this
        // object's own position is unchanged.
        startingPos = transform.position;

        // A vehicle that already has a driver when it spawns reapplies its driver state without
        // requesting authority, except in Level 3. Because initialization is still false at this
        // point, BuggyControl is not toggled.
        if (hasADriver)
        {
            if (SceneManager.GetActiveScene().name != "Level 3")
            {
                UpdateVehiclePhysics(hasADriver, default, "", false);
            }
        }

        // Integer Random.Range excludes its upper bound, so a list of three scenes gives index 0,
        // 1 or 2. Each scene fills only its own destination property.
        switch (SceneManager.GetActiveScene().name)
        {
            case "Level -0":
                if (levelsToLoadWhenInLevelMinus0.Length > 0)
                {
                    theLevelIWouldBringToOnLevelMinus0 = levelsToLoadWhenInLevelMinus0[UnityEngine.Random.Range(0, levelsToLoadWhenInLevelMinus0.Length)];
                }
                break;
            case "Level 0":
                if (levelsToLoadWhenInLevel0.Length > 0)
                {
                    theLevelIWouldBringToOnLevel0 = levelsToLoadWhenInLevel0[UnityEngine.Random.Range(0, levelsToLoadWhenInLevel0.Length)];
                }
                break;
            case "The Manila Room":
                if (levelsToLoadWhenInManilaRoom.Length > 0)
                {
                    theLevelIWouldBringToOnManilaRoom = levelsToLoadWhenInManilaRoom[UnityEngine.Random.Range(0, levelsToLoadWhenInManilaRoom.Length)];
                }
                break;
            case "Level 1":
                if (levelsToLoadWhenInLevel1.Length > 0)
                {
                    theLevelIWouldBringToOnLevel1 = levelsToLoadWhenInLevel1[UnityEngine.Random.Range(0, levelsToLoadWhenInLevel1.Length)];
                }
                break;
            case "Level 2":
                if (levelsToLoadWhenInLevel2.Length > 0)
                {
                    theLevelIWouldBringToOnLevel2 = levelsToLoadWhenInLevel2[UnityEngine.Random.Range(0, levelsToLoadWhenInLevel2.Length)];
                }
                break;
            case "Level 3":
                if (levelsToLoadWhenInLevel3.Length > 0)
                {
                    theLevelIWouldBringToOnLevel3 = levelsToLoadWhenInLevel3[UnityEngine.Random.Range(0, levelsToLoadWhenInLevel3.Length)];
                }
                break;
            case "Level 4":
                if (levelsToLoadWhenInLevel4.Length > 0)
                {
                    theLevelIWouldBringToOnLevel4 = levelsToLoadWhenInLevel4[UnityEngine.Random.Range(0, levelsToLoadWhenInLevel4.Length)];
                }
                break;
            case "Level 6":
                if (levelsToLoadWhenInLevel6.Length > 0)
                {
                    theLevelIWouldBringToOnLevel6 = levelsToLoadWhenInLevel6[UnityEngine.Random.Range(0, levelsToLoadWhenInLevel6.Length)];
                }
                break;
            case "Level 12":
                if (levelsToLoadWhenInLevel12.Length > 0)
                {
                    theLevelIWouldBringToOnLevel12 = levelsToLoadWhenInLevel12[UnityEngine.Random.Range(0, levelsToLoadWhenInLevel12.Length)];
                }
                // Level 12 also starts a 60-second timer that clears locked.
                StartCoroutine(Level12OneMinuteWait());
                break;
            case "Level 202":
                if (levelsToLoadWhenInLevel202.Length > 0)
                {
                    theLevelIWouldBringToOnLevel202 = levelsToLoadWhenInLevel202[UnityEngine.Random.Range(0, levelsToLoadWhenInLevel202.Length)];
                }
                break;
            case "Level 69":
                if (levelsToLoadWhenInLevel69.Length > 0)
                {
                    theLevelIWouldBringToOnLevel69 = levelsToLoadWhenInLevel69[UnityEngine.Random.Range(0, levelsToLoadWhenInLevel69.Length)];
                }
                break;
            case "Level Fun =)":
                if (levelsToLoadWhenInLevelFun.Length > 0)
                {
                    theLevelIWouldBringToOnLevelFun = levelsToLoadWhenInLevelFun[UnityEngine.Random.Range(0, levelsToLoadWhenInLevelFun.Length)];
                }
                break;
            case "The Hub":
                if (levelsToLoadWhenInTheHub.Length > 0)
                {
                    theLevelIWouldBringToOnTheHub = levelsToLoadWhenInTheHub[UnityEngine.Random.Range(0, levelsToLoadWhenInTheHub.Length)];
                }
                break;
            case "Level 19":
                if (levelsToLoadWhenInLevel19.Length > 0)
                {
                    theLevelIWouldBringToOnLevel19 = levelsToLoadWhenInLevel19[UnityEngine.Random.Range(0, levelsToLoadWhenInLevel19.Length)];
                }
                break;
            default:
                // An unknown scene only logs an error, and every destination property stays unset.
                Debug.LogError("Apparently you're in an unidentified level named " + SceneManager.GetActiveScene().name);
                break;
        }

        // Set last, so UpdateVehiclePhysics touches BuggyControl only after spawn setup is
        // complete.
        initialization = true;
    }

    /// <summary>
    /// There is no authority check here, so every peer that spawned this item in Level 12 runs the
    /// timer and writes locked.
    /// </summary>
    IEnumerator Level12OneMinuteWait()
    {
        yield return new WaitForSeconds(60);
        locked = false;
    }
    /// <summary>
    /// Destination scene names chosen in Spawned and read by ExitThePlayerFromThisLevel. Each is
    /// capped at 40 characters by its capacity.
    /// </summary>
    [Networked, Capacity(40)] public string theLevelIWouldBringToOnLevel0 { get; set; }
    [Networked, Capacity(40)] public string theLevelIWouldBringToOnLevelMinus0 { get; set; }
    [Networked, Capacity(40)] public string theLevelIWouldBringToOnLevel1 { get; set; }
    [Networked, Capacity(40)] public string theLevelIWouldBringToOnLevel2 { get; set; }
    [Networked, Capacity(40)] public string theLevelIWouldBringToOnLevel3 { get; set; }
    [Networked, Capacity(40)] public string theLevelIWouldBringToOnLevel4 { get; set; }
    [Networked, Capacity(40)] public string theLevelIWouldBringToOnLevel6 { get; set; }
    [Networked, Capacity(40)] public string theLevelIWouldBringToOnLevel12 { get; set; }
    [Networked, Capacity(40)] public string theLevelIWouldBringToOnLevel19 { get; set; }
    [Networked, Capacity(40)] public string theLevelIWouldBringToOnLevel69 { get; set; }
    [Networked, Capacity(40)] public string theLevelIWouldBringToOnLevel202 { get; set; }
    [Networked, Capacity(40)] public string theLevelIWouldBringToOnLevelFun { get; set; }
    [Networked, Capacity(40)] public string theLevelIWouldBringToOnManilaRoom { get; set; }
    [Networked, Capacity(40)] public string theLevelIWouldBringToOnTheHub { get; set; }

    public bool initialization;

    /// <summary>
    /// Runs on each enable. It waits CommonVars.oneSec, refreshes the chips visuals, and holds
    /// vehicles still for a further wait before it opens the cooldown.
    /// </summary>
    private IEnumerator TheStart()
    {
        yield return CommonVars.oneSec;

        // Everything is hidden first, then pairs are shown from index 0. The loop compares an int
        // against a float, so a charge of 2.5 shows indices 0, 1 and 2. A charge of 9 or more
        // leaves the visuals as they were.
        if (itemName == Items.Chips && charge < 9)
        {
            foreach (GameObject thing in chipsVisual)
                thing.SetActive(false);
            foreach (GameObject thing2 in chipsVisualBG)
                thing2.SetActive(false);

            for (int i = 0; i < charge; i++)
            {
                chipsVisual[i].SetActive(true);
                chipsVisualBG[i].SetActive(true);
            }
        }

        if (itemName == Items.Vehicle)
        {
            // Physics on the vehicle's body is paused for one more wait. cooldownOver therefore
            // opens for vehicles only after two waits.
            GetComponentInParent<Rigidbody>().isKinematic = true;
            yield return CommonVars.oneSec;
            GetComponentInParent<Rigidbody>().isKinematic = false;
        }

        cooldownOver = true;

    }

    /// <summary>
    /// Each re-enable restarts the wait and redraws the chips. cooldownOver is never cleared, so it
    /// stays true from the first run.
    /// </summary>
    private void OnEnable()
    {
        StartCoroutine(TheStart());
    }

    public override void FixedUpdateNetwork()
    {
        // Particle despawn, ground settling and vehicle reset run only on the state authority. The
        // despawnMe check below runs on every peer.
        if (Object.HasStateAuthority)
        {
            // myParticle is fetched in Spawned only for ParticleEffect items, which is why the
            // kind is checked first.
            if (itemName == Items.ParticleEffect && myParticle.isStopped)
            {
                CommonVars.netRunner.Despawn(Object);
            }

            if (cooldownOver && itemName != Items.ParticleEffect && itemName != Items.Vehicle && !isExit)
            {
                if (!onWall)
                {
                    
                    // The ray starts 0.005 above the pivot and reaches 0.025 along local down, so
                    // it finds ground up to 0.02 below the pivot. With no hit, the item drops 0.02
                    // per tick in local space; for example, 0.1 above ground takes about four
                    // ticks.
                    if (!Physics.Raycast(transform.position + (Vector3.up * 0.005f), -transform.up, 0.025f, possibleGrounds))
                    {
                        if (transform.position.y > -5)
                        {
                            transform.Translate(Vector3.down * 0.02f);
                        }
                        else
                        {
                            // Once an item has sunk below y = -5, it returns to its spawn position
                            // instead of falling forever.
                            transform.position = startingPos;
                        }
                    }
                }
            }

            // A vehicle below y = -10 is frozen and flagged, so the teleport block right after
            // this moves it in the same tick.
            if (itemName == Items.Vehicle && transform.position.y < -10)
            {
                GetComponentInParent<Rigidbody>().Sleep();
                GetComponentInParent<Rigidbody>().isKinematic = true;
                doTeleportation = true;
            }

            if (doTeleportation)
            {
                // The parent is moved, not this transform, because the Rigidbody and the vehicle
                // body sit on the parent.
                transform.parent.position = teleportPos;
                transform.parent.rotation = teleportRot;
                doTeleportation = false;
                GetComponentInParent<Rigidbody>().WakeUp();
                GetComponentInParent<Rigidbody>().isKinematic = false;
            }
        }

        if (despawnMe)
        {
            // This check runs outside the authority test, so every peer where despawnMe is true
            // asks the runner to despawn.
            if (transform.parent && transform.parent.GetComponent<NetworkObject>())
            {
                CommonVars.netRunner.Despawn(transform.parent.GetComponent<NetworkObject>());
            }
            else
            {
                CommonVars.netRunner.Despawn(Object);
            }
        }

    }

    /// <summary>
    /// Any peer may call this, but only the state authority acts. It hides the collider and the
    /// first child right away, and the despawn itself happens on a later network tick.
    /// </summary>
    [Rpc(RpcSources.All, RpcTargets.All)]
    public void RPC_KillYourselfRightNow()
    {
        if (Object.HasStateAuthority)
        {
            GetComponent<BoxCollider>().enabled = false;
            transform.GetChild(0).gameObject.SetActive(false);
            despawnMe = true;
        }
    }

    /// <summary>
    /// Applies a driver entering or leaving. Authority is requested only when assignAuth is true
    /// and theRef is the local player. CarStuffSyncer is told through its RPC, and BuggyControl is
    /// switched only after initialization.
    /// </summary>
    public void UpdateVehiclePhysics(bool on, PlayerRef theRef, string driverUsername, bool assignAuth = true)
    {
        if (transform.parent.gameObject.name.Contains("Free"))
        {
            if (on)
                ownerName = driverUsername;
            else
                ownerName = "";
        }

        carSpeed = 0;

        if (assignAuth && theRef == CommonVars.ourPlayer.myRef)
            AssignProperAuthority(theRef, driverUsername, on);

        // This is set locally before the CarStuffSyncer RPC, so the new value is already in place
        // when that call is made.
        hasADriver = on;

        transform.parent.GetComponent<CarStuffSyncer>().RPC_DriverEntered(on);

        if (initialization)
            transform.parent.GetComponent<BuggyControl>().activeControl = on;
    }

    private IEnumerator EnableCarKinematicForASecond()
    {
        transform.parent.GetComponent<Rigidbody>().Sleep();
        transform.parent.GetComponent<Rigidbody>().isKinematic = true;
        yield return CommonVars.oneSec;
        transform.parent.GetComponent<Rigidbody>().isKinematic = false;
        transform.parent.GetComponent<Rigidbody>().WakeUp();
    }
    /// <summary>
    /// Only the peer whose local player is toWho starts the authority transfer. Every other peer
    /// does nothing.
    /// </summary>
    public void AssignProperAuthority(PlayerRef toWho, string driverUsername = "", bool hasDriver = false)
    {
        if (CommonVars.ourPlayer.myRef == toWho)
            StartCoroutine(AssignAuth(toWho, hasDriver, driverUsername));
    }

    /// <summary>
    /// Requests state authority on both the vehicle root and this object and gives input authority
    /// to toWho. Input authority is assigned again after the wait, and the networked driver fields
    /// are written only after that wait.
    /// </summary>
    private IEnumerator AssignAuth(PlayerRef toWho, bool hasDriver, string driverUsername = "")
    {
        transform.parent.GetComponent<NetworkObject>().RequestStateAuthority();
        transform.GetComponent<NetworkObject>().RequestStateAuthority();
        transform.parent.GetComponent<NetworkObject>().AssignInputAuthority(toWho);
        transform.GetComponent<NetworkObject>().AssignInputAuthority(toWho);
        yield return CommonVars.oneSec;
        transform.parent.GetComponent<NetworkObject>().AssignInputAuthority(toWho);
        transform.GetComponent<NetworkObject>().AssignInputAuthority(toWho);

        if (transform.parent.gameObject.name.Contains("Free"))
        {
            if (hasDriver)
                ownerName = driverUsername;
            else
                ownerName = "";
        }

        hasADriver = hasDriver;
        carSpeed = 0;
    }





    /// <summary>
    /// Only the state authority writes, and the value it leaves is 2.
    /// </summary>
    [Rpc(RpcSources.All, RpcTargets.All)]
    public void RPC_CollectThisGem(RpcInfo info = default)
    {
        if (Object.HasStateAuthority)
        {
            collected = 1;
            collected = 2;
        }
    }

    private void OnTriggerEnter(Collider other)
    {
        // Only NoClipPoint items react, and only once cooldownOver is true.
        if (cooldownOver && itemName == Items.NoClipPoint)
        {
            // Only the local player's own body, the one with input authority, triggers the exit,
            // so other players passing through do nothing here.
            if (other.GetComponent<Player>() && other.GetComponent<NetworkObject>().HasInputAuthority)
            {
                ExitThePlayerFromThisLevel();
            }
            
            // A NoClipPoint whose name contains "Car" also exits the local player when the vehicle
            // they are riding enters it. The Item is looked up on the collider, then its children,
            // then its parents.
            if (gameObject.name.Contains("Car") && CommonVars.ourPlayer.inAVehicle != null)
            {
                if ((other.gameObject.GetComponent<Item>() || other.gameObject.GetComponentInChildren<Item>() || other.gameObject.GetComponentInParent<Item>()))
                {
                    Item item = other.gameObject.GetComponent<Item>() ? other.gameObject.GetComponent<Item>() : other.gameObject.GetComponentInChildren<Item>() ? other.gameObject.GetComponentInChildren<Item>() : other.gameObject.GetComponentInParent<Item>();
                    if (item.itemName == Items.Vehicle)
                    {
                        if (CommonVars.ourPlayer.theCarImIn == item)
                        {
                            ExitThePlayerFromThisLevel();
                        }
                    }
                }
            }
        }
    }

    /// <summary>
    /// Copies the destination chosen in Spawned for the active scene into CommonVars.nextLevel and
    /// passes Won a flag for the scenes treated as public areas. In an unknown scene it shows an
    /// error, leaves nextLevel unchanged and still calls Won with false.
    /// </summary>
    public void ExitThePlayerFromThisLevel()
    {
        bool isGettingInPublicArea = false;

        switch (SceneManager.GetActiveScene().name)
        {
            case "Level -0":
                CommonVars.nextLevel = theLevelIWouldBringToOnLevelMinus0;
                break;
            case "Level 0":
                CommonVars.nextLevel = theLevelIWouldBringToOnLevel0;
                break;
            case "The Manila Room":
                isGettingInPublicArea = true;
                CommonVars.nextLevel = theLevelIWouldBringToOnManilaRoom;
                break;
            case "Level 1":
                CommonVars.nextLevel = theLevelIWouldBringToOnLevel1;
                break;
            case "Level 2":
                CommonVars.nextLevel = theLevelIWouldBringToOnLevel2;
                break;
            case "Level 3":
                CommonVars.nextLevel = theLevelIWouldBringToOnLevel3;
                break;
            case "Level 4":
                CommonVars.nextLevel = theLevelIWouldBringToOnLevel4;
                break;
            case "Level 6":
                isGettingInPublicArea = true;
                CommonVars.nextLevel = theLevelIWouldBringToOnLevel6;
                break;
            case "Level 12":
                isGettingInPublicArea = true;
                CommonVars.nextLevel = theLevelIWouldBringToOnLevel12;
                break;
            case "Level 202":
                isGettingInPublicArea = true;
                CommonVars.nextLevel = theLevelIWouldBringToOnLevel202;
                break;
            case "Level 69":
                isGettingInPublicArea = true;
                CommonVars.nextLevel = theLevelIWouldBringToOnLevel69;
                break;
            case "Level Fun =)":
                CommonVars.nextLevel = theLevelIWouldBringToOnLevelFun;
                break;
            case "The Hub":
                isGettingInPublicArea = true;
                CommonVars.nextLevel = theLevelIWouldBringToOnTheHub;
                break;
            case "Level 19":
                CommonVars.nextLevel = theLevelIWouldBringToOnLevel19;
                break;
            default:
                UIStuff.ShowError("Unidentified Level", "Apparently you're in an unidentified level named " + SceneManager.GetActiveScene().name);
                Debug.LogError("Apparently you're in an unidentified level named " + SceneManager.GetActiveScene().name);
                break;
        }

        CommonVars.ourPlayer.Won(isGettingInPublicArea);
    }

    public void KickEveryoneAndDespawn()
    {
        for (int i = 0; i < seats.Length; i++)
        {
            if (seats[i].childCount > 2)//despite the name the seat has two children, it's fine I promise
            {
                // The RPC asks the seated player to leave. The child count is checked again
                // afterwards, and IGotInACar is called on that child only if a third child is
                // still there.
                seats[i].GetChild(2).GetComponent<Player>().RPC_EnterOrExitVehicle(false, this, (byte)seats[i].GetChild(2).GetComponent<Player>().myPassengerNum, true);

                if (seats[i].childCount > 2)
                    seats[i].GetChild(2).GetComponent<FollowButDontRotateLOL>().IGotInACar(seats[i].GetChild(2), false);
            }
        }

        // If any authority call throws, the exception is swallowed and despawnMe stays as it was.
        try
        {
            transform.parent.GetComponent<NetworkObject>().RequestStateAuthority();
            GetComponent<NetworkObject>().RequestStateAuthority();
            transform.parent.GetComponent<NetworkObject>().AssignInputAuthority(CommonVars.ourPlayer.myRef);
            transform.GetComponent<NetworkObject>().AssignInputAuthority(CommonVars.ourPlayer.myRef);
            despawnMe = true;
        }
        catch (System.Exception) { }
    }




    #endregion

    #region computer stuff

    GameObject terminalScreen;

    /// <summary>
    /// Cancel closes the terminal only while a terminal is in use, this item is an OfficeTerminal,
    /// and its camera is active. That limits it to the terminal the player actually opened.
    /// </summary>
    private void Update()
    {
        if (CommonVars.usingTerminal && itemName == Items.OfficeTerminal && cinematicCamera.activeSelf && Input.GetButtonDown("Cancel"))
        {
            ToggleTerminal();
        }
    }
    /// <summary>
    /// Switches on the shared CommonVars.usingTerminal flag. Opening sets the Eye state before the
    /// player object is deactivated, then hides the first on-screen control or frees the cursor.
    /// Closing undoes these steps and sets the "skip" animator trigger after the player is active
    /// again.
    /// </summary>
    public void ToggleTerminal()
    {
        if (!CommonVars.usingTerminal)
        {
            CommonVars.usingTerminal = true;
            GetComponent<BoxCollider>().enabled = false;
            CommonVars.ourPlayer.GetComponent<Eye>().Be(EyeState.Normal);
            cinematicCamera.SetActive(true);
            CommonVars.ourPlayer.gameObject.SetActive(false);

            if (CommonVars.inputManager.onScreenInput)
                CommonVars.inputManager.showWhenMobile[0].SetActive(false);


            if (!CommonVars.inputManager.onScreenInput)
            {
                Cursor.lockState = CursorLockMode.None;
                Cursor.visible = true;
            }
        }
        else
        {
            CommonVars.usingTerminal = false;
            GetComponent<BoxCollider>().enabled = true;
            cinematicCamera.SetActive(false);
            CommonVars.ourPlayer.gameObject.SetActive(true);

            if (CommonVars.inputManager.onScreenInput)
                CommonVars.inputManager.showWhenMobile[0].SetActive(true);

            CommonVars.ourPlayer.myAnimator.SetTrigger("skip");


            if (!CommonVars.inputManager.onScreenInput)
            {
                Cursor.lockState = CursorLockMode.Locked;
                Cursor.visible = false;
            }
        }
    }

    #endregion
}
