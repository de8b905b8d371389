using System.Collections;
using UnityEngine;

/// <summary>
/// Per-level manager on the ObjectSpawner's object. Registers itself and the players' parent in
/// CommonVars, and clears away the cars of players who left.
/// </summary>
public class GameManager : MonoBehaviour
{
    public bool carSupportedLevel;

    void Awake()
    {
        CommonVars.gameManager = this;
        GameObject playersParent = GameObject.FindWithTag("PlayersParent");
        if (playersParent)
        {
            CommonVars.playersParent = playersParent.transform;
        }
    }

    /// <summary>
    /// Called when a player despawns: every owned car whose owner is no longer in the session is
    /// emptied and despawned.
    /// </summary>
    public void CleanTheCars()
    {
        if (carSupportedLevel && isActiveAndEnabled)
        {
            StartCoroutine(CleanTheCarsNextFrame());
        }
    }

    private IEnumerator CleanTheCarsNextFrame()
    {
        // The leaving player is still in the scene while it despawns.
        yield return null;

        GameObject vehiclesParent = GameObject.FindWithTag("VehiclesParent");
        if (!vehiclesParent || !CommonVars.ourPlayer || !CommonVars.netRunner || !CommonVars.netRunner.IsRunning)
        {
            yield break;
        }

        Player[] players = FindObjectsOfType<Player>();
        foreach (Transform car in vehiclesParent.transform)
        {
            Item vehicle = car.GetComponentInChildren<Item>();
            if (!vehicle || string.IsNullOrEmpty(vehicle.ownerName))
            {
                continue;
            }

            bool ownerHere = false;
            foreach (Player player in players)
            {
                if (player && player.username == vehicle.ownerName)
                {
                    ownerHere = true;
                }
            }
            if (!ownerHere)
            {
                vehicle.KickEveryoneAndDespawn();
            }
        }
    }
}
