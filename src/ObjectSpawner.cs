/*
 * Spawns networked players, their cars, roaming entities and loose pickups through the Fusion
 * runner, placing each at a random scene spawn point that is not already taken. SpawnAPlayer
 * places a player and, in the "Level 69" scene, seats them in a car: a new one from
 * SpawnThePlayerCar, the car found under the vehicles parent that matches the model and owner they
 * slept in, or a fallback car after a ten-step wait; Level69StartProcess then runs the start
 * sequence. SpawnItemsAndEntities fills entities and parentless items up to their maxima, keeps
 * per-type caps and wall versus floor points apart, and adds an exit item if none exists. Every
 * occupancy and cap check rescans the scene with FindObjectsOfType, and the random index and temp
 * fields are scratch state shared between methods.
 */
using System.Collections;
using System.Collections.Generic;
using System.Linq;
using UnityEngine;
using Fusion;
using UnityEngine.AI;
using UnityEngine.UI;
using UnityEngine.SceneManagement;
using TMPro;

public class ObjectSpawner : NetworkBehaviour
{
    [SerializeField] private Player _playerPrefab;

    [Header("Entities")]
    [SerializeField] private int maximumNumberOfEntities;
    [SerializeField] private Entity[] entities;
    [SerializeField] private Transform[] entitySpawnPoints;

    [Header("Items - First one MUST be an exit")]
    [SerializeField] private int maximumNumberOfItems;
    [SerializeField] private List<Item> items;
    [SerializeField] private Item entityChips;
    [SerializeField] private Item knifeHitEffect;

    [Header("Number of wall spawnpoints must be lower than normal ones")]
    [SerializeField] private Transform[] itemSpawnPoints;
    [SerializeField] private Transform[] itemWallSpawnPoints;

    [Header("Vehicles")]
    [SerializeField] private Transform[] vehicleSpawnPoints;
    [SerializeField] private NetworkObject[] vehicles;

    /// <summary>
    /// Scratch indices reused by every spawning method; they hold no meaning between calls.
    /// </summary>
    private int randomIndex;
    private int randomPosIndex;
    private Entity tempEntity;
    private Item tempItem;
    private bool weHaveAtLeastOneExit;
    private int spawnedItems;
    /// <summary>
    /// Unlike spawnedItems, this is never reset, so wall placements add up across all calls to
    /// SpawnItemsAndEntities.
    /// </summary>
    private int spawnedWallItems;
    /// <summary>
    /// Set only on the "Level 69" path of SpawnAPlayer, so SpawnItemsAndEntities does not spawn a
    /// second car for that player.
    /// </summary>
    private bool alreadySpawnedPlayerCar;
    /// <summary>
    /// Assigned in SpawnAPlayer before ManagedToWakeUpInTheCar reads it; calling that method
    /// earlier would dereference an unassigned transform.
    /// </summary>
    private Transform carsParent;

    public override void Spawned()
    {
        // Any configured vehicle prefab marks the level as supporting cars on the shared game
        // manager.
        if (vehicles.Length != 0)
        {
            CommonVars.gameManager.carSupportedLevel = true;
        }
    }

    public void SpawnAPlayer(PlayerRef player)
    {
        // Start points are the children of the object tagged "Respawn", so that object must exist
        // in the scene.
        Transform playerSpawnPoints = GameObject.FindWithTag("Respawn").transform;
        // Keeps picking start points until one has no player within 2 units, or takes any when every one has.
        do
        {
            randomPosIndex = Random.Range(0, playerSpawnPoints.childCount);
        } while (TheresAnotherPlayerNearby(playerSpawnPoints.GetChild(randomPosIndex).position) && playerSpawnPoints.Cast<Transform>().Any(p => !TheresAnotherPlayerNearby(p.position)));
        // Spawns with the joining player as input authority; the same child index supplies both
        // position and rotation.
        Player temp = CommonVars.netRunner.Spawn(_playerPrefab, playerSpawnPoints.GetChild(randomPosIndex).position, playerSpawnPoints.GetChild(randomPosIndex).rotation, player);
        temp.myRef = player;
        temp.posToSpawnTo = playerSpawnPoints.GetChild(randomPosIndex);
        if (SceneManager.GetActiveScene().name == "Level 69")
        {
            alreadySpawnedPlayerCar = true;
            StartCoroutine(temp.UnFreeze());
            temp.gameStarted = false;
            if (CommonVars.carSeatISleptIn == 0)
            {
                // With no slept-in model, uses equipped skin slot 3 unless it is empty or "No Car
                // Default", else a fixed default name. A slept-in model has its last seven
                // characters dropped, so the result can match a prefab name in vehicles inside
                // SpawnThePlayerCar.
                string carNameToSpawn = string.IsNullOrEmpty(CommonVars.carModelISleptIn) ? (AccountInfo.equipped_skins[3] != "No Car Default" && !string.IsNullOrEmpty(AccountInfo.equipped_skins[3])) ? AccountInfo.equipped_skins[3] : "Free Ehsan Motors Citista" : CommonVars.carModelISleptIn.Remove(CommonVars.carModelISleptIn.Length - 7, 7);
                SpawnThePlayerCar(temp.myRef, carNameToSpawn, temp);
                // Relies on CommonVars.ourCar, which SpawnThePlayerCar has just set, so these two
                // calls must stay in this order.
                temp.RPC_EnterOrExitVehicle(true, CommonVars.ourCar.GetComponentInChildren<Item>(), CommonVars.carSeatISleptIn, true, true, false);
                StartCoroutine(Level69StartProcess());
            }
            else
            {
                carsParent = GameObject.FindWithTag("VehiclesParent").transform;
                temp.myCamera.gameObject.SetActive(false);
                // A nonzero seat means another player drives, so the car is searched for instead
                // of spawned; if it is not in the scene yet, polling begins.
                if (!ManagedToWakeUpInTheCar())
                {
                    StartCoroutine(TenSecondsWaitForTheDriver());
                }
            }
        }
    }

    private bool ManagedToWakeUpInTheCar()
    {
        Debug.LogError("Checking if we manage to wake up in a " + CommonVars.carModelISleptIn + " from " + carsParent.childCount.ToString() + " vehicles.");
        for (int i = 0; i < carsParent.childCount; i++)
        {
            // A car matches only if both its object name and the owner on its Item equal the saved
            // values, so two cars of the same model are told apart by owner.
            if (carsParent.GetChild(i).gameObject.name == CommonVars.carModelISleptIn)
            {
                if (carsParent.GetChild(i).GetComponentInChildren<Item>().ownerName == CommonVars.carOwnerISleptIn)
                {
                    UIStuff.loadingPanel.SetActive(false);
                    CommonVars.ourPlayer.RPC_EnterOrExitVehicle(true, carsParent.GetChild(i).GetComponentInChildren<Item>(), CommonVars.carSeatISleptIn, true, false, false);
                    StartCoroutine(Level69StartProcess());
                    return true;
                }
            }
        }
        return false;
    }

    /// <summary>
    /// Polls ManagedToWakeUpInTheCar once per CommonVars.oneSec wait for ten passes, with a
    /// countdown text from 10 to 1. If no pass finds the car, it spawns the fallback car and puts
    /// the player in seat 0 as driver.
    /// </summary>
    IEnumerator TenSecondsWaitForTheDriver()
    {
        UIStuff.gameReadyText.SetActive(false);
        UIStuff.loadingPanel.SetActive(true);
        UIStuff.loadingState.text = "Waiting for the driver to join...";
        for (int i = 10; i > 0; i--)
        {
            UIStuff.loadingPanel.SetActive(true);
            UIStuff.loadingState.text = "Waiting for the driver to join " + i.ToString() + "...";
            yield return CommonVars.oneSec;
            if (ManagedToWakeUpInTheCar()) yield break;
        }
        UIStuff.loadingPanel.SetActive(false);
        SpawnThePlayerCar(CommonVars.ourPlayer.myRef, "Free Ehsan Motors Citista", CommonVars.ourPlayer);
        CommonVars.ourPlayer.RPC_EnterOrExitVehicle(true, CommonVars.ourCar.GetComponentInChildren<Item>(), 0, true, true, false);
        // Resetting the seat to 0 makes Level69StartProcess start the engine, since the player now
        // drives their own car.
        CommonVars.carSeatISleptIn = 0;
        StartCoroutine(Level69StartProcess());
    }

    /// <summary>
    /// Shows the ready text and the car's cinematic camera, waits about seven seconds in total,
    /// then releases the player with gameStarted and hides both again.
    /// </summary>
    IEnumerator Level69StartProcess()
    {
        yield return CommonVars.oneSec;
        UIStuff.gameReadyText.SetActive(true);
        CommonVars.ourPlayer.theCarImIn.cinematicCamera.SetActive(true);
        yield return new WaitForSeconds(1f);
        UIStuff.gameReadyText.SetActive(true);
        yield return new WaitForSeconds(5f);
        CommonVars.ourPlayer.gameStarted = true;
        UIStuff.gameReadyText.SetActive(false);
        CommonVars.ourPlayer.theCarImIn.cinematicCamera.SetActive(false);
        // Only the driver's seat starts the engine; passengers leave it to the owner.
        if (CommonVars.carSeatISleptIn == 0)
        {
            CommonVars.ourPlayer.TurnOnTheEngine(CommonVars.ourCar.GetComponentInChildren<Item>(), true, 0);
        }
    }

    public void SpawnItemsAndEntities(PlayerRef inputAuth, string myVehicle, Player me)
    {
        // "No Car Default" means the player chose no car; an empty vehicles array means the level
        // has none.
        if (myVehicle != "No Car Default" && vehicles != null && vehicles.Length != 0 && !alreadySpawnedPlayerCar)
        {
            SpawnThePlayerCar(inputAuth, myVehicle, me);
        }
        if (FindObjectsOfType<Entity>().Length < maximumNumberOfEntities)
        {
            // Starts counting at the entities already in the scene, so with a maximum of 5 and 3
            // present only two more spawn.
            for (int i = FindObjectsOfType<Entity>().Length; i < maximumNumberOfEntities; i++)
            {
                // Breaks when every entity type is at its cap; without this, the retry loop below
                // would never end.
                if (entities.All(MaximumNumberOfEntityReached)) { break; }
                randomIndex = Random.Range(0, entities.Length);
                while (MaximumNumberOfEntityReached(entities[randomIndex]))
                {
                    randomIndex = Random.Range(0, entities.Length);
                }
                randomPosIndex = Random.Range(0, entitySpawnPoints.Length);
                tempEntity = CommonVars.netRunner.Spawn(entities[randomIndex], null, null, inputAuth);
                // The NavMeshAgent is turned off around the move so it does not hold the entity at
                // its old position, then turned back on at the spawn point.
                tempEntity.GetComponent<NavMeshAgent>().enabled = false;
                tempEntity.transform.SetPositionAndRotation(entitySpawnPoints[randomPosIndex].position, entitySpawnPoints[randomPosIndex].rotation);
                tempEntity.GetComponent<NavMeshAgent>().enabled = true;
                tempEntity.GetComponent<NetworkObject>().ReleaseStateAuthority();
            }
        }

        spawnedItems = 0;
        // Counts only root items, so items parented under other objects, such as car items, do not
        // use up the item budget.
        foreach (var x in FindObjectsOfType<Item>())
        {
            if (!x.transform.parent)
            {
                spawnedItems += 1;
            }
        }
        if (spawnedItems < maximumNumberOfItems)
        {
            for (int i = spawnedItems; i < maximumNumberOfItems; i++)
            {
                if (items.Count > 0)
                {
                    // Once every wall point has been used, only floor items may be picked.
                    if (spawnedWallItems > itemWallSpawnPoints.Length - 1)
                    {
                        // Means we can't spawn more wall items so spawn normals from there.
                        if (items.All(x => x.onWall)) { break; }
                        randomIndex = Random.Range(0, items.Count);
                        while (items[randomIndex].onWall)
                        {
                            randomIndex = Random.Range(0, items.Count);
                        }
                    }
                    else
                    {
                        randomIndex = Random.Range(0, items.Count);
                    }
                    // Stops the whole fill if no point of the needed kind is free; this check is
                    // what lets the placement loops below end.
                    if (!(items[randomIndex].onWall ? itemWallSpawnPoints : itemSpawnPoints).Any(p => !TheresAnotherItemNearby(p.position))) { break; }
                    tempItem = CommonVars.netRunner.Spawn(items[randomIndex]);
                    tempItem.GetComponent<NetworkObject>().ReleaseStateAuthority();
                    if (tempItem.onWall)
                    {
                        spawnedWallItems += 1;
                        do
                        {
                            randomPosIndex = Random.Range(0, itemWallSpawnPoints.Length);
                        } while (TheresAnotherItemNearby(itemWallSpawnPoints[randomPosIndex].position));
                        tempItem.transform.SetPositionAndRotation(itemWallSpawnPoints[randomPosIndex].position, itemWallSpawnPoints[randomPosIndex].rotation);
                    }
                    else
                    {
                        do
                        {
                            randomPosIndex = Random.Range(0, itemSpawnPoints.Length);
                        } while (TheresAnotherItemNearby(itemSpawnPoints[randomPosIndex].position));
                        tempItem.transform.SetPositionAndRotation(itemSpawnPoints[randomPosIndex].position, itemSpawnPoints[randomPosIndex].rotation);
                    }
                    if (tempItem.itemName == Items.Flashlight || tempItem.itemName == Items.SquirtGun)
                    {
                        // The int overload of Random.Range excludes its upper bound, so charge is
                        // 20 to 69 here and 2 to 9 for chips.
                        tempItem.charge = Mathf.Ceil(Random.Range(20, 70));
                    }
                    if (tempItem.itemName == Items.Chips)
                    {
                        tempItem.charge = Mathf.Ceil(Random.Range(2, 10));
                    }
                    // A type that reaches its cap is dropped from the list, so later picks skip
                    // it, and the Count check above ends the fill once the list is empty.
                    if (MaximumNumberOfItemReached(tempItem))
                    {
                        items.RemoveAt(randomIndex);
                    }
                }
            }
            // The flag is never cleared, so once any exit has been seen, later calls skip this
            // fallback.
            foreach (var x in FindObjectsOfType<Item>())
            {
                if (x.isExit)
                {
                    weHaveAtLeastOneExit = true;
                }
            }
            if (!weHaveAtLeastOneExit)
            {
                // Spawns the first list entry as the exit; its placement loops accept an occupied
                // point when every point is taken.
                tempItem = CommonVars.netRunner.Spawn(items[0]);
                if (tempItem.onWall)
                {
                    do
                    {
                        randomPosIndex = Random.Range(0, itemWallSpawnPoints.Length);
                    } while (TheresAnotherItemNearby(itemWallSpawnPoints[randomPosIndex].position) && itemWallSpawnPoints.Any(p => !TheresAnotherItemNearby(p.position)));
                    tempItem.transform.SetPositionAndRotation(itemWallSpawnPoints[randomPosIndex].position, itemWallSpawnPoints[randomPosIndex].rotation);
                    return;
                }
                do
                {
                    randomPosIndex = Random.Range(0, itemSpawnPoints.Length);
                } while (TheresAnotherItemNearby(itemSpawnPoints[randomPosIndex].position) && itemSpawnPoints.Any(p => !TheresAnotherItemNearby(p.position)));
                tempItem.transform.SetPositionAndRotation(itemSpawnPoints[randomPosIndex].position, itemSpawnPoints[randomPosIndex].rotation);
            }
        }
    }

    /// <summary>
    /// Drops a chips item at a corpse unless an item already sits at that exact spot, with charge
    /// 20 to 99.
    /// </summary>
    public void SpawnEntityChips(Vector3 entityCorpse)
    {
        if (!TheresAnotherItemNearby(entityCorpse))
        {
            tempItem = CommonVars.netRunner.Spawn(entityChips, null, null);
            tempItem.charge = int.Parse(Mathf.Ceil(Random.Range(20, 100)).ToString());
            tempItem.transform.SetPositionAndRotation(entityCorpse, Quaternion.identity);
        }
    }

    /// <summary>
    /// Spawns the hit effect at the impact point facing the given direction, skipped when an item
    /// is already at that spot.
    /// </summary>
    public void SpawnKnifeEffect(Vector3 where, Vector3 forward)
    {
        if(!TheresAnotherItemNearby(where))
        {
            tempItem = CommonVars.netRunner.Spawn(knifeHitEffect, null, null);
            tempItem.charge = Mathf.Ceil(Random.Range(20, 100));
            tempItem.transform.SetPositionAndRotation(where, Quaternion.identity);
            tempItem.transform.forward = forward;
        }
    }

    public void SpawnThePlayerCar(PlayerRef inputAuth, string myCar, Player me)
    {
        // A car already owned by this username is reused as ourCar, so each player has at most one
        // car.
        for(int i = 0; i < GameObject.FindWithTag("VehiclesParent").transform.childCount; i++)
        {
            if(GameObject.FindWithTag("VehiclesParent").transform.GetChild(i).GetComponentInChildren<Item>().ownerName == me.username)
            {
                CommonVars.ourCar = GameObject.FindWithTag("VehiclesParent").transform.GetChild(i).GetComponentInChildren<NetworkObject>();
                return;
            }
        }
        if (!string.IsNullOrEmpty(myCar))
        {
            int spawnIndex = 0;
            float dist = Mathf.Infinity;
            // Picks the nearest point at least 4 units from the player with no player within 2 and
            // no vehicle within 4. With free points at 3, 6 and 9 units, 3 is too close and 6
            // wins. If none qualifies, index 0 is used.
            for (int i = 0; i < vehicleSpawnPoints.Length; i++)
            {
                float curDist = Vector3.Distance(me.transform.position, vehicleSpawnPoints[i].position);
                if(curDist >= 4 && curDist < dist && !TheresAPlayerOrCarNearby(vehicleSpawnPoints[i].position))
                {
                    spawnIndex = i;
                    dist = curDist;
                }
            }
            foreach (NetworkObject vehicle in vehicles)
            {
                // Spawns only for the local account's own player, and only when a prefab name
                // matches exactly.
                if (vehicle.gameObject.name == myCar && me.username == AccountInfo.username)
                {
                    CommonVars.ourCar = CommonVars.netRunner.Spawn(vehicle, vehicleSpawnPoints[spawnIndex].position, vehicleSpawnPoints[spawnIndex].rotation, inputAuth);
                    if (CommonVars.ourCar.transform.parent.GetComponent<BuggyControl>() != null) //I had to do this as I'm too lazy to put the network object on the parent in the prefab.
                    {
                        // For a buggy, the NetworkObject sits on a child, so the parent's
                        // NetworkObject is stored instead.
                        CommonVars.ourCar = CommonVars.ourCar.transform.parent.GetComponent<NetworkObject>();
                    }
                    // In "Level 69" the car is left unlocked so passengers can enter; elsewhere
                    // access is limited to the owner's name.
                    CommonVars.ourCar.GetComponentInChildren<Item>().access = SceneManager.GetActiveScene().name == "Level 69" ? "Unlocked" : me.username;
                    CommonVars.ourCar.GetComponentInChildren<Item>().ownerName = me.username;
                    CommonVars.ourCar.GetComponentInChildren<Item>().teleportPos = vehicleSpawnPoints[spawnIndex].position;
                    CommonVars.ourCar.GetComponentInChildren<Item>().teleportRot = vehicleSpawnPoints[spawnIndex].rotation;
                    // Stores the spawn pose and raises the teleport flag for the Item, which is
                    // handed the point the car was spawned at.
                    CommonVars.ourCar.GetComponentInChildren<Item>().doTeleportation = true;
                }
            }
        }
    }

    /// <summary>
    /// The 0.01 threshold makes this a check for an item at practically the same position, not for
    /// one in a radius.
    /// </summary>
    private bool TheresAnotherItemNearby(Vector3 what)
    {
        foreach (Item x in FindObjectsOfType<Item>())
        {
            if (Vector3.Distance(x.transform.position, what) < 0.01f)
            {
                return true;
            }
        }
        return false;
    }

    private bool TheresAnotherPlayerNearby(Vector3 what)
    {
        foreach (Player x in FindObjectsOfType<Player>())
        {
            if (Vector3.Distance(x.transform.position, what) < 2f)
            {
                return true;
            }
        }
        return false;
    }

    /// <summary>
    /// Scans all players and all vehicle items without stopping early; a player within 2 units or a
    /// vehicle within 4 marks the point as taken.
    /// </summary>
    private bool TheresAPlayerOrCarNearby(Vector3 what)
    {
        bool playerNear = false;
        bool carNear = false;

        foreach (Player x in FindObjectsOfType<Player>())
        {
            if (Vector3.Distance(x.transform.position, what) < 2f)
            {
                playerNear = true;
            }
        }

        foreach (Item x in FindObjectsOfType<Item>())
        {
            if (x.itemName == Items.Vehicle)
            {
                if (Vector3.Distance(x.transform.position, what) < 4f)
                {
                    carNear = true;
                }
            }
        }

        return playerNear || carNear;
    }

    /// <summary>
    /// Counts scene entities sharing this name and reports the cap only when the count equals
    /// maximumNumber exactly.
    /// </summary>
    private bool MaximumNumberOfEntityReached(Entity ofWhat)
    {
        int count = 0;
        foreach (Entity x in FindObjectsOfType<Entity>())
        {
            if (x.entityName == ofWhat.entityName)
            {
                count += 1;
            }
        }
        if (count == ofWhat.maximumNumber)
        {
            return true;
        }
        return false;
    }

    /// <summary>
    /// Same exact-equality cap check as for entities, applied to items by itemName.
    /// </summary>
    private bool MaximumNumberOfItemReached(Item ofWhat)
    {
        int count = 0;
        foreach (Item x in FindObjectsOfType<Item>())
        {
            if (x.itemName == ofWhat.itemName)
            {
                count += 1;
            }
        }
        if (count == ofWhat.maximumNumber)
        {
            return true;
        }
        return false;
    }
}
