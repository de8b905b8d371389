/*
 * Turns the local player's end-of-round score and health into a chip payout and rank gain, shows
 * them on a payout panel, and posts the result to a progress endpoint. UploadProgress is the entry
 * point: it applies a health-based multiplier, updates AccountInfo in memory, primes the rank
 * slider and starts the UploadGemsAndRank coroutine. That coroutine packs inventory and account
 * values into a form, reacts to the server's text reply, and starts itself again after a
 * one-second wait when the request fails. Update then animates the slider from the old rank value
 * up to the new one. UploadProgress must run first, because it creates the oneSecWait that the
 * retry path yields on.
 */
using System.Collections;
using System.Collections.Generic;
using UnityEngine;
using RTLTMPro;
using UnityEngine.Networking;
using TMPro;
using UnityEngine.UI;


public class AddGemsAndRank : MonoBehaviour
{
    /// <summary>
    /// Counts consecutive failed upload attempts across the coroutine's restarts; reset to 0 when a
    /// request completes or when giving up.
    /// </summary>
    int retries = 0;
    [SerializeField] RTLTextMeshPro payoutText;
    WaitForSeconds oneSecWait;
    [SerializeField] Text prevRank;
    [SerializeField] Text nextRank;
    [SerializeField] Slider rankSlider;
    /// <summary>
    /// Snapshot of the player's hp taken by UploadProgress; picks the payout multiplier and scales
    /// the rank gain.
    /// </summary>
    [HideInInspector] public float health;
    /// <summary>
    /// Score after the health multiplier is applied.
    /// </summary>
    [HideInInspector] public int collectedGems;

    /// <summary>
    /// Payout sentence, reused by Update as the prefix of the animated rank text.
    /// </summary>
    string payoutBase;

    /// <summary>
    /// Starts at the pre-gain rankRaw and climbs toward the new rankRaw in Update.
    /// </summary>
    public float animatedRank;

    UnityWebRequest currentWebRequest;
    WWWForm currentForm;

    public void UploadProgress(bool skippingWinPanel)
    {
        UIStuff.SetCorrectFontFor(payoutText, false);
        oneSecWait = new WaitForSeconds(1);
        health = CommonVars.ourPlayer.hp;

        // A zero score gives no payout, but the upload still runs so inventory and level are
        // saved.
        if (CommonVars.ourPlayer.score == 0)
        {
            payoutText.text = LangStrings.payoutDidntGetAnything;

            rankSlider.gameObject.SetActive(false);

            nextRank.enabled = false;
            prevRank.enabled = false;

            // For these rank labels the rank field is uploaded as the label itself rather than as
            // rankRaw.
            if (AccountInfo.rank == "A" || AccountInfo.rank == "VIP" || AccountInfo.rank == "ART" || AccountInfo.rank == "PRO" || AccountInfo.rank == "$")
            {
                StartCoroutine(UploadGemsAndRank(false, skippingWinPanel));
            } else
            {
                StartCoroutine(UploadGemsAndRank(true, skippingWinPanel));
            }
            
        }else
        {
            collectedGems = CommonVars.ourPlayer.score;
            if (AccountInfo.rank == "A" || AccountInfo.rank == "VIP" || AccountInfo.rank == "ART" || AccountInfo.rank == "PRO" || AccountInfo.rank == "$")
            {
                rankSlider.gameObject.SetActive(false);
                // Below 75 hp the score is kept, from 75 up to below 98 it doubles, from 98 it
                // triples; for example score 10 at 80 hp gives 20.
                if (health < 75)
                {
                    payoutBase = LangStrings.payoutYouGot + collectedGems.ToString() + LangStrings.payoutChips + LangStrings.payoutX1Chips;
                } else if (health < 98)
                {
                    collectedGems *= 2;
                    payoutBase = LangStrings.payoutYouGot + collectedGems.ToString() + LangStrings.payoutChips + LangStrings.payoutX2Chips;
                } else 
                {
                    collectedGems *= 3;
                    payoutBase = LangStrings.payoutYouGot + collectedGems.ToString() + LangStrings.payoutChips + LangStrings.payoutX3Chips;
                }
    
                payoutText.text = payoutBase + LangStrings.payoutDontNeedRank;
                
                // At most 2000 chips are added per round, even though the payout text shows the
                // uncapped figure.
                if (collectedGems > 2000)
                {
                    AccountInfo.chips += 2000;
                } else
                {
                    AccountInfo.chips += collectedGems;
                }

                StartCoroutine(UploadGemsAndRank(false, skippingWinPanel));
            } else
            {

if (health < 75)
                {
                    payoutBase = LangStrings.payoutYouGot + collectedGems.ToString() + LangStrings.payoutChips + LangStrings.payoutX1Chips;
                } else if (health < 98)
                {
                    collectedGems *= 2;
                    payoutBase = LangStrings.payoutYouGot + collectedGems.ToString() + LangStrings.payoutChips + LangStrings.payoutX2Chips;
                } else 
                {
                    collectedGems *= 3;
                    payoutBase = LangStrings.payoutYouGot + collectedGems.ToString() + LangStrings.payoutChips + LangStrings.payoutX3Chips;
                }

            
               if (collectedGems > 2000)
                {
                    AccountInfo.chips += 2000;
                }else
                {
                    AccountInfo.chips += collectedGems;
                }
               
                animatedRank = AccountInfo.rankRaw;
                // Gain is floor(health) times gems, tripled while floor(rankRaw/1000) is 0 or 1
                // and taken once from 2000 up, since floor(3/2) is 1; Max keeps a rank of 0 from
                // dividing by zero. Example: health 80.4, 20 gems, rankRaw 1500 gives 80*20*3 =
                // 4800.
                int totalgained = ((int)Mathf.Floor(health) * collectedGems) * (Mathf.Floor(AccountInfo.rankRaw / 1000) < 3 ? (int)Mathf.Floor(3 / Mathf.Max(1f, Mathf.Floor(AccountInfo.rankRaw / 1000))) : 1);
                // A total above 100000 adds exactly 100000; otherwise half is added, so the 4800
                // above adds 2400 and rankRaw 1500 becomes 3900, rank "3".
                if (totalgained > 100000)
                {
                    AccountInfo.rankRaw += 100000;
                } else
                {
                    AccountInfo.rankRaw += (int)Mathf.Floor(totalgained / 2);
                }

                AccountInfo.rank = Mathf.Floor(AccountInfo.rankRaw / 1000).ToString();
                
                // The slider shows progress within the current thousand, starting from the
                // pre-gain value.
                rankSlider.value = animatedRank % 1000;

                prevRank.text = AccountInfo.rank;
                // int.Parse relies on rank being the numeric string set just above.
                nextRank.text = (int.Parse(AccountInfo.rank) + 1).ToString();

                animateRank = true;

                StartCoroutine(UploadGemsAndRank(true, skippingWinPanel));
                  
                
            }
            

        }
    }
    
    bool animateRank = false;
    
    /// <summary>
    /// Posts id, chips, rank, level, inventory and token. uploadRank chooses between rankRaw and
    /// the rank label for the rank field; skipWinPanel makes a successful upload go straight into a
    /// public game.
    /// </summary>
    IEnumerator UploadGemsAndRank(bool uploadRank, bool skipWinPanel)
    {
        // Create a new WWWForm object
        UIStuff.loadingPanel.SetActive(true);
        UIStuff.loadingState.text = "Uploading Progress...";
        InventoryUtil util = CommonVars.ourPlayer.gameObject.GetComponent<InventoryUtil>();

        // Six '&'-joined fields in fixed order: battery rounded up, squirt gun, almond water,
        // marshmallows, health kits, hp rounded up; also stored in AccountInfo.inventory.
        string userInventory = Mathf.Ceil(util.flashlightBattery) + "&" + util.weapons.Get(Items.SquirtGun) + "&" + util.items.Get(Items.AlmondWater) + "&" + util.items.Get(Items.GreasyMarshmallows) + "&" + util.items.Get(Items.HealthKit) + "&" + Mathf.Ceil(CommonVars.ourPlayer.hp);
        AccountInfo.inventory = userInventory;

		currentForm = new WWWForm();

        // Add form fields
        currentForm.AddField("id", AccountInfo.id);
        currentForm.AddField("chips", AccountInfo.chips);
        currentForm.AddField("rank", uploadRank ? AccountInfo.rankRaw.ToString() : AccountInfo.rank);
        currentForm.AddField("level", CommonVars.nextLevel);
        currentForm.AddField("inventory", userInventory);
        currentForm.AddField("token", "YOUR_API_TOKEN");

        // Send the request
        using (currentWebRequest = UnityWebRequest.Post("https://melvarel.example/lore/progress.php", currentForm))
        {
            yield return currentWebRequest.SendWebRequest();

            yield return new WaitUntil(() => currentWebRequest.isDone);

            // Success means only that the transport worked; the reply body is then compared with
            // fixed strings, exactly except for "Success!", which only has to appear somewhere.
            if (currentWebRequest.result == UnityWebRequest.Result.Success)
            {
                UIStuff.loadingPanel.SetActive(false);
                retries = 0;
                if (currentWebRequest.downloadHandler.text == "Error 404: Page Not Found!")
                {
                    // Show "Unexpected Error" Dialog
                    UIStuff.ShowError(LangStrings.errorUnknownTitle, LangStrings.errorUnknownMessage);
                }
                else if (currentWebRequest.downloadHandler.text == "Username does not exist!")
                {
                    // Show "Account Not Found" Notification
                    UIStuff.ShowNotification(LangStrings.errorUsernameDoesntExist);
                }
                else if (currentWebRequest.downloadHandler.text == "Logged out!")
                {
                    // Notify The User They Have Signed In Somewhere Else
                    UIStuff.ShowError(LangStrings.errorLoggedOutTitle, LangStrings.errorLoggedOutMessage);
                    // Adds a fixed password auth parameter to the stored auth values once the
                    // server reports this session as logged out.
                    AccountInfo.authValues.AddAuthParameter("password", "wrong");
                }
                else if (currentWebRequest.downloadHandler.text.Contains("Success!"))
                {
                    UIStuff.ShowNotification(LangStrings.notifProgressUploadedSuccessfully);

                    if (skipWinPanel)
                    {
                        FindObjectOfType<UICaller>().PlayPublicGame();
                    }
                    
                }
                else
                {
                    UIStuff.ShowError(LangStrings.errorUnknownTitle, LangStrings.errorUnknownMessage);
                    Debug.LogError("Error: " + currentWebRequest.downloadHandler.text);
                }

            }
            else
            {
                // Failures with retries 0 through 4 each schedule another attempt, so the sixth
                // consecutive failure gives up here.
                if (retries > 4)
                {
                    retries = 0;
                    UIStuff.loadingPanel.SetActive(false);
                    UIStuff.ShowNotification(LangStrings.errorFailedNetworkOperationAfterTenTries);
                    UIStuff.ReportUWRError(currentWebRequest);

                } else
                {
                    ++retries;
                    UIStuff.loadingPanel.SetActive(true);
                    UIStuff.loadingState.text = "Failed to connect. Retrying...";
                    yield return oneSecWait;
                    // The new coroutine rebuilds the form, so it sends the current AccountInfo
                    // values.
                    StartCoroutine(UploadGemsAndRank(uploadRank, skipWinPanel));
                }
            }
            


        }




    }

    /// <summary>
    /// Animates only while CommonVars.netRunner tests true and animateRank is set. At 700 per
    /// second, a 2400 gain takes about 3.4 seconds, and the text stops refreshing once animatedRank
    /// reaches or passes rankRaw.
    /// </summary>
    void Update()
    {
        if (CommonVars.netRunner)
        {
            if (animateRank)
            {
                if (animatedRank < AccountInfo.rankRaw)
                {
                    animatedRank += Time.deltaTime * 700;
        
                    // Modulo 1000 sends the slider back to the start each time the animation
                    // crosses a thousand.
                    rankSlider.value = animatedRank % 1000;
    
                    payoutText.text = payoutBase + LangStrings.payoutRank + AccountInfo.rank + " (" + rankSlider.value.ToString("N0") + " / 1,000)\n" + LangStrings.payoutMoreHPMoreRank;
    
                }
    
                
            }
        }
        
    }

}
