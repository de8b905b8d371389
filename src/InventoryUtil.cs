/*
 * Removes items from the player's inventory, refreshes the matching HUD text and backpack capacity
 * bar, then posts the whole inventory to a progress server. RemoveItem changes the local counts
 * first and only then starts SyncInventorySilently, so the upload always carries the values after
 * the removal. The sync builds its payload from current state on every run. If the request fails,
 * it starts a fresh copy of itself one second later, counting attempts in the shared retries
 * field.
 */
using System.Collections;
using UnityEngine;
using UnityEngine.Networking;
using UnityEngine.UI;
using Fusion;

public partial class InventoryUtil : NetworkBehaviour
{
    private WWWForm currentForm;
    private int retries = 0;

    /// <summary>
    /// For Flashlight, dropAmount is battery to drain; for stackable items it is a unit count.
    /// Fists and Knife change nothing, but every case still refreshes the capacity bar and starts a
    /// sync.
    /// </summary>
    public void RemoveItem(Items what, int dropAmount)
    {
        switch(what)
        {
            case Items.Flashlight:
                // The battery clamps at zero. For example, battery 30 and drop 50 gives 0, and so
                // does drop 30, because 30 - 30 > 0 is false.
                if(flashlightBattery - dropAmount > 0)
                {
                    flashlightBattery -= dropAmount;
                }
                else
                {
                    flashlightBattery = 0;
                }

                if(flashlightBattery == 0)
                {
                    // An empty battery also clears the flashlight's weapon slot.
                    weapons.Set(Items.Flashlight, 0);
                }
                break;
            case Items.AlmondWater:
                for(int i = 0; i < dropAmount; i++)
                {
                    // Decrements one unit per pass, so dropping 3 of a stack of 5 leaves 2.
                    items.Set(Items.AlmondWater, items.Get(Items.AlmondWater) - 1);
                }

                UIStuff.almondWaterAmountText.text = items.Get(Items.AlmondWater).ToString();

                // Freed space is the per-unit volume times the count dropped.
                filledVolume -= almondWaterVolumeInInventory * dropAmount;

                break;
            case Items.GreasyMarshmallows:
                for (int i = 0; i < dropAmount; i++)
                {
                    items.Set(Items.GreasyMarshmallows, items.Get(Items.GreasyMarshmallows) - 1);
                }

                UIStuff.marshmallowAmountText.text = items.Get(Items.GreasyMarshmallows).ToString();

                filledVolume -= marshmallowVolumeInInventory * dropAmount;

                break;
            case Items.HealthKit:
                for (int i = 0; i < dropAmount; i++)
                {
                    items.Set(Items.HealthKit, items.Get(Items.HealthKit) - 1);
                }

                UIStuff.healthKitAmountText.text = items.Get(Items.HealthKit).ToString();

                filledVolume -= healthKitVolumeInInventory * dropAmount;

                break;
            case Items.Fists:
                break;
            case Items.Knife:
                break;
        }

        // The bar shows used space as a fraction of total capacity.
        UIStuff.backpackCapacityBar.fillAmount = filledVolume / overallCapacity;

        StartCoroutine(SyncInventorySilently());
    }
    public IEnumerator SyncInventorySilently()
    {
        // Packs six values joined by "&": battery, squirt gun, almond water, marshmallows, health
        // kits and hp. Battery and hp are rounded up, so 12.3 is sent as "13".
        string inventoryToSync = Mathf.Ceil(flashlightBattery).ToString() + "&" + weapons.Get(Items.SquirtGun).ToString() + "&" + items.Get(Items.AlmondWater).ToString() + "&" + items.Get(Items.GreasyMarshmallows).ToString() + "&" + items.Get(Items.HealthKit).ToString() + "&" + Mathf.Ceil(CommonVars.ourPlayer.hp).ToString();
        AccountInfo.inventory = inventoryToSync;
        currentForm = new WWWForm();

        currentForm.AddField("id", AccountInfo.id);
        currentForm.AddField("chips", AccountInfo.chips);
        // Sends the rank text only for the five listed ranks, otherwise the numeric rankRaw as a
        // string.
        currentForm.AddField("rank", AccountInfo.rank == "A" || AccountInfo.rank == "VIP" || AccountInfo.rank == "ART" || AccountInfo.rank == "PRO" || AccountInfo.rank == "$" ? AccountInfo.rank : AccountInfo.rankRaw.ToString());
        currentForm.AddField("level", CommonVars.nextLevel);
        currentForm.AddField("inventory", inventoryToSync);
        currentForm.AddField("token", "YOUR_API_TOKEN");

        using (UnityWebRequest currentWebRequest = UnityWebRequest.Post("https://progress-server.example/lore/progress.php", currentForm))
        {
            yield return currentWebRequest.SendWebRequest();

            yield return new WaitUntil(() => currentWebRequest.isDone);

            if(currentWebRequest.result == UnityWebRequest.Result.Success)
            {
                UIStuff.loadingPanel.SetActive(false);
                retries = 0;
                // The server replies with plain text, which is matched exactly here; any other
                // reply counts as success only if it contains "Success!".
                switch(currentWebRequest.downloadHandler.text)
                {
                    case "Error 404: Page Not Found!":
                        UIStuff.ShowError(LangStrings.errorUnknownTitle, LangStrings.errorUnknownMessage);
                        break;
                    case "Username does not exist!":
                        UIStuff.ShowNotification(LangStrings.errorUsernameDoesntExist);
                        break;
                    case "Logged out!":
                        UIStuff.ShowError(LangStrings.errorLoggedOutTitle, LangStrings.errorLoggedOutMessage);
                        // Adds a fixed password parameter to the stored authentication values
                        // after the server reports a logout.
                        AccountInfo.authValues.AddAuthParameter("password", "wrong");
                        break;
                    default:
                        if (currentWebRequest.downloadHandler.text.Contains("Success!"))
                        {
                            Debug.Log("Synced inventory silently. I mean other than this log :)))");
                        }
                        else
                        {
                            UIStuff.ShowError(LangStrings.errorUnknownTitle, LangStrings.errorUnknownMessage);
                            Debug.LogError("Error: " + currentWebRequest.downloadHandler.text);
                        }
                        break;
                }
            }
            else if(retries > 4)
            {
                retries = 0;
                UIStuff.ShowNotification(LangStrings.errorFailedNetworkOperationAfterTenTries);
                FindFirstObjectByType<UICaller>(FindObjectsInactive.Include).PauseOrUnpause(true);
                UIStuff.ShowError(LangStrings.errorUnknownTitle, LangStrings.errorUnknownMessage);
                Debug.LogError("Error when syncing inventory: " + currentWebRequest.error);
            }
            else
            {
                retries++;
                UIStuff.loadingPanel.SetActive(true);
                UIStuff.loadingState.text = "Failed to connect. Retrying...";
                yield return CommonVars.oneSec;
                // Each retry is a new coroutine that rebuilds the form from the current state. The
                // current run ends once this call returns.
                StartCoroutine(SyncInventorySilently());
            }
        }
    }
}
