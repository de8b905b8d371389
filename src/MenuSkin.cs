/*
 * Runs a shop menu for skins, cars, emotes and the player avatar. It downloads a discount list,
 * redraws every item button from the shared AccountInfo state, and previews items on meshes, a car
 * showcase and the character animator. Buttons call PreviewSkin or PreviewEmote to set
 * previewingSkinIndex, then call CheckSkin or CheckEmote, which show an error, apply the item
 * directly or ask for a purchase. Purchases and applies post a form to the backend and update
 * AccountInfo on a "Success!" reply. They then start UpdateSkinFromMelvarelCloud, which reloads
 * the equipped and bought lists and re-runs Start to redraw. AccountInfo.equipped_skins is used as
 * slots: 0 avatar, 1 knife, 2 flashlight, 3 car, 4 squirt gun, 5 wall mask.
 */
using System.Collections;
using System.Collections.Generic;
using UnityEngine;
using UnityEngine.UI;
using TMPro;
using System;
using UnityEngine.Networking;

public class MenuSkin : MonoBehaviour
{
    /// <summary>
    /// Address that Start fetches with a GET. The reply is an '&amp;'-separated list: its first
    /// field goes to unupdatedMelvarelGames and its later fields describe discounts.
    /// </summary>
    [SerializeField] private string discountedSkinsLink;
    /// <summary>
    /// Input for an avatar link. CheckCharacterURL falls back to equipped slot 0 when this field is
    /// empty, and AvatarValid copies its text into that slot.
    /// </summary>
    [SerializeField] private TMP_InputField characterURL;
    [SerializeField] private GameObject readyPlayerMePanel,stellarSpecialPanel;
    [SerializeField] private MeshRenderer knifePreview, flashlightPreview;
    [SerializeField] private Text carNameText, carSpeedText;
    [SerializeField] private Slider carSpeedSlider;
    [SerializeField] private Text carAccelerationText;
    [SerializeField] private Slider carAccelerationSlider;
    [SerializeField] private Text carHandlingText;
    [SerializeField] private Slider carHandlingSlider;
    [SerializeField] private Text carCapacityText;
    [SerializeField] private Slider carCapacitySlider;
    [SerializeField] private Text carLoreText;
    [SerializeField] private RawImage carLogo;
    /// <summary>
    /// Every sellable item, emotes included. Items are found by comparing names, and an index into
    /// this array is what previewingSkinIndex and the latestChosen fields hold.
    /// </summary>
    [SerializeField] private Skin[] skins;
    [SerializeField] private GameObject flashlightLight;
    /// <summary>
    /// Each array holds every renderer that shows one item type, so a preview recolours all of them
    /// together.
    /// </summary>
    [SerializeField] private MeshRenderer[] knives, flashlights, squirtGuns;
    /// <summary>
    /// Index into skins of the item that the next CheckSkin, CheckEmote, BuyOrApplySkin or
    /// UpdateEmotes call acts on. It is set by PreviewSkin, PreviewEmote and
    /// OpenedDifferentItemMenu, and it starts at 0.
    /// </summary>
    private int previewingSkinIndex;
    /// <summary>
    /// Shared by all four request coroutines; each one assigns it before sending and reads the
    /// result from it afterwards.
    /// </summary>
    private UnityEngine.Networking.UnityWebRequest currentWebRequest;
    private WWWForm currentForm;
    /// <summary>
    /// Failure count shared by every request coroutine. A failure while the count is 10 or less
    /// adds one and retries after a second; a failure above 10 reports instead. Counting from zero,
    /// that allows up to 12 attempts. The three POST coroutines set it back to zero on any
    /// successful response.
    /// </summary>
    private int retries;
    /// <summary>
    /// Cached in Start so every retry reuses one wait instruction.
    /// </summary>
    private WaitForSeconds oneSecWait;
    /// <summary>
    /// The discount reply split on '&amp;'. It stays null until a non-empty reply arrives, and
    /// UpdateItemsBasedOnAccountInfo checks for null before reading it.
    /// </summary>
    private string[] discountedSkins;
    /// <summary>
    /// Scratch out target for the int.TryParse checks on required ranks.
    /// </summary>
    private int temp;
    /// <summary>
    /// First '&amp;' field of the discount reply. CheckSkin searches it for knife and flashlight
    /// rank codes and blocks an item whose code it finds.
    /// </summary>
    private string unupdatedMelvarelGames;
    private bool firstTimeChangingAvatar;
    /// <summary>
    /// Fetched from the same GameObject in Start. It supplies the animator for emote previews, and
    /// the colour and logo values for ApplyCharacterCustomization.
    /// </summary>
    private CharacterCustomizationHandler customizationHandler;

    /// <summary>
    /// Last item index chosen in each tab, written by previews and by the equipped pass, so
    /// OpenedDifferentItemMenu can restore the selection when a tab reopens.
    /// </summary>
    int latestChosenKnife, latestChosenFlashlight, latestChosenCar, latestChosenEmote;
    /// <summary>
    /// Loads the discount list, then redraws every button. It runs again after a failed fetch and
    /// after every successful skin sync.
    /// </summary>
    private IEnumerator Start()
    {
        // Assigned before any request, so the cached wait and the customization handler exist for
        // every later coroutine and button call.
        oneSecWait = new WaitForSeconds(1);
        customizationHandler = GetComponent<CharacterCustomizationHandler>();
        // The using declaration disposes this request when the coroutine ends, after its result
        // has been read below.
        using var discountsRequest = currentWebRequest = UnityWebRequest.Get(discountedSkinsLink);

        // Yielding the send operation suspends the coroutine until the request has finished.
        yield return currentWebRequest.SendWebRequest();

        yield return new WaitUntil(() => currentWebRequest.isDone);

        // Only a Success result is parsed; every other result, such as a connection or protocol
        // error, takes the retry branch.
        switch (currentWebRequest.result)
        {
            case UnityWebRequest.Result.Success:
                // An empty reply leaves discountedSkins as it was (null on the first run), and the
                // button pass treats null as no discounts.
                if (!string.IsNullOrEmpty(currentWebRequest.downloadHandler.text))
                {
                    // For example, "codes&Red Knife#350#NO CHANGE" splits into "codes" and one
                    // discount entry for "Red Knife".
                    discountedSkins = currentWebRequest.downloadHandler.text.Split('&');
                    unupdatedMelvarelGames = discountedSkins[0];
                }
                break;
            default:
                if (retries > 10)
                {
                    UIStuff.ShowNotification(LangStrings.errorFailedNetworkOperationAfterTenTries);
                    UIStuff.ReportUWRError(currentWebRequest);
                }
                else
                {
                    retries++;
                    yield return oneSecWait;
                    // The retry runs as a new Start coroutine; this one still falls through to the
                    // button pass below.
                    StartCoroutine(Start());
                }
                break;
        }

        // Reached after both branches, so the buttons are redrawn from account data even when no
        // discount list was loaded.
        UpdateItemsBasedOnAccountInfo();
    }

    /// <summary>
    /// Walks the skins once. For each item it sets the Applied mark, and the knife and flashlight
    /// materials or the car showcase when the item is equipped. It then merges any discount entry
    /// and sets the lock, price, rank and discount labels from the bought and emote lists. It only
    /// reads AccountInfo and discountedSkins and writes to skins and the UI, so it can be called
    /// again at any time to redraw.
    /// </summary>
    private void UpdateItemsBasedOnAccountInfo()
    {
        //loop through skins
        for (int i = 0; i < skins.Length; i++)
        {
            //make all not applied
            skins[i].rootButtonObject.transform.Find("Applied").gameObject.SetActive(false);

            //checks if this skin is the currently equipped knife
            if (AccountInfo.equipped_skins.Length > 1 && skins[i].name == AccountInfo.equipped_skins[1])
            {
                //get current skin and make applied
                skins[i].rootButtonObject.transform.Find("Applied").gameObject.SetActive(true);

                //loop through knives
                foreach (MeshRenderer knife in knives)
                {
                    // The Length > 1 guard above keeps slot 1 from being read on a shorter list.
                    // The index recorded here lets OpenedDifferentItemMenu return to the equipped
                    // knife.
                    latestChosenKnife = i;
                    knife.material = skins[i].skin;
                }
            }

            // The same test on slot 2, the equipped flashlight.
            if (AccountInfo.equipped_skins.Length > 2 && skins[i].name == AccountInfo.equipped_skins[2])
            {
                skins[i].rootButtonObject.transform.Find("Applied").gameObject.SetActive(true);

                foreach (MeshRenderer flash in flashlights)
                {
                    latestChosenFlashlight = i;
                    flash.material = skins[i].skin;
                }
            }

            // The no-car entry hides its own showcase object and sets the car tab's stored index
            // to 0.
            if (skins[i].name == "No Car Default")
            {
                skins[i].previewCar.SetActive(false);
                latestChosenCar = 0;
            }

            // Slot 3 holds the equipped car's name. Its showcase object is shown and the stat
            // panel is filled from the same fields PreviewSkin uses.
            if (AccountInfo.equipped_skins.Length > 3 && skins[i].name == AccountInfo.equipped_skins[3])
            {
                skins[i].rootButtonObject.transform.Find("Applied").gameObject.SetActive(true);

                latestChosenCar = i;

                skins[i].previewCar.SetActive(true);

                
                carNameText.text = skins[i].previewCar.name;
                // "N0" prints a whole number with the current culture's group separator; the
                // matching slider gets the unformatted value.
                carSpeedText.text = skins[i].speed.ToString("N0");
                carSpeedSlider.value = skins[i].speed;
                carAccelerationText.text = skins[i].acceleration.ToString("N0");
                carAccelerationSlider.value = skins[i].acceleration;
                carHandlingText.text = skins[i].handling.ToString("N0");
                carHandlingSlider.value = skins[i].handling;
                carCapacityText.text = skins[i].capacity.ToString("N0");
                carCapacitySlider.value = skins[i].capacity;
                carLoreText.text = skins[i].carLore;
                carLogo.texture = skins[i].logo;
            }

            // Discounts apply only when the reply has at least two fields and the second is not
            // "NO DISCOUNTS". Entries read "name#price#rank": "Red Knife#350#20" sets
            // discountedPrice to 350 and discountedRank to 20, while "NO CHANGE" in third place
            // leaves discountedRank as it was.
            if (discountedSkins != null && discountedSkins.Length > 1 && discountedSkins[1] != "NO DISCOUNTS")
            {
                // Every field is tried, the first included; a field matches only when its text
                // before the first '#' equals this item's name.
                for (int x = 0; x < discountedSkins.Length; x++)
                {
                    if (skins[i].name == discountedSkins[x].Split('#')[0])
                    {
                        skins[i].discountedPrice = int.Parse(discountedSkins[x].Split('#')[1]);

                        if (discountedSkins[x].Split('#')[2] != "NO CHANGE")
                        {
                            skins[i].discountedRank = int.Parse(discountedSkins[x].Split('#')[2]);
                        }
                    }
                }
            }

            // Items whose name contains "Admin" or "Moderator" keep their name and get none of the
            // label, lock or emote updates below.
            if (!skins[i].name.Contains("Admin") && !skins[i].name.Contains("Moderator"))
            {
                // From here on, the item's name is its button object's name. The equipped and
                // discount matches above compared the name as it was before this line; later
                // passes and the other methods compare the button's name.
                skins[i].name = skins[i].rootButtonObject.name;

                // Each button must contain this child path, because Transform.Find returns null
                // for a missing child.
                skins[i].rootButtonObject.transform.Find("Lock/Price/Price Text").GetComponent<Text>().text = skins[i].price.ToString("N0");

                // A nonzero discountedRank replaces the required rank in the label. A numeric
                // requiredRank is reformatted, e.g. "1500" becomes "1,500" under an English
                // culture, and a code such as "CAB" is shown unchanged.
                if (skins[i].discountedRank == 0)
                {
                    skins[i].rootButtonObject.transform.Find("Lock/Rank/Rank Text").GetComponent<Text>().text = int.TryParse(skins[i].requiredRank, out temp) ? int.Parse(skins[i].requiredRank).ToString("N0") : skins[i].requiredRank;
                }
                else
                {
                    skins[i].rootButtonObject.transform.Find("Lock/Rank/Rank Text").GetComponent<Text>().text = skins[i].discountedRank.ToString("N0");
                }

                // Owning the item hides the whole Lock child, which also holds the price, rank and
                // discount labels.
                for (int x = 0; x < AccountInfo.bought_skins.Length; x++)
                {
                    if (skins[i].name == AccountInfo.bought_skins[x])
                    {
                        //unlock the skin
                        skins[i].rootButtonObject.transform.Find("Lock").gameObject.SetActive(false);
                    }
                }

                // AccountInfo.emotes has the form "unlocked&applied", each side comma-separated,
                // e.g. "Wave,Bow&Wave". A name in the first list is unlocked like a bought skin.
                // The string must contain an '&', since part 1 is read below.
                for (int x = 0; x < AccountInfo.emotes.Split('&')[0].Split(',').Length; x++)
                {
                    if (skins[i].name == AccountInfo.emotes.Split('&')[0].Split(',')[x])
                    {
                        //unlock the emote
                        skins[i].rootButtonObject.transform.Find("Lock").gameObject.SetActive(false);
                    }
                }

                // A name in the second list gets the Applied mark; an emote can appear in both
                // lists.
                for (int x = 0; x < AccountInfo.emotes.Split('&')[1].Split(',').Length; x++)
                {
                    if (skins[i].name == AccountInfo.emotes.Split('&')[1].Split(',')[x])
                    {
                        //apply emote
                        skins[i].rootButtonObject.transform.Find("Applied").gameObject.SetActive(true);
                    }
                }

                // The discount panel is only ever turned on here. It sits under Lock, so it
                // disappears with the lock once the item is owned.
                if (skins[i].discountedPrice != 0)
                {
                    skins[i].rootButtonObject.transform.Find("Lock/Discounted Panel").gameObject.SetActive(true);
                    skins[i].rootButtonObject.transform.Find("Lock/Discounted Panel/Discount Price Text").GetComponent<Text>().text = skins[i].discountedPrice.ToString("N0");
                }
            }
        }
    }
    /// <summary>
    /// Posts the account id and token. On a "Success!" reply it rebuilds equipped_skins and
    /// bought_skins from the reply, applies slot 0 to the character and re-runs Start to refresh
    /// discounts and buttons. BuyOrApplySkin and UpdateEmotes start it after every success, and it
    /// restarts itself after a failed connection.
    /// </summary>
    private IEnumerator UpdateSkinFromMelvarelCloud() //custom skin updater based on API
    {
        // The loading panel stays up for the whole request. The success and give-up branches hide
        // it, while a retry leaves it up for the next run.
        UIStuff.loadingPanel.SetActive(true);
        UIStuff.loadingState.text = "Syncing Skins...";

        currentForm = new WWWForm();

        currentForm.AddField("id", AccountInfo.id);
        currentForm.AddField("token", "YOUR_API_TOKEN");

        using (currentWebRequest = UnityWebRequest.Post("https://game-backend.example/lore/skins-of-this-user.php", currentForm))
        {
            yield return currentWebRequest.SendWebRequest();

            yield return new WaitUntil(() => currentWebRequest.isDone);

            switch (currentWebRequest.result)
            {
                case UnityWebRequest.Result.Success:
                    UIStuff.loadingPanel.SetActive(false);
                    retries = 0;

                    // Exact reply texts get their own messages; any other reply is parsed only
                    // when it contains "Success!".
                    switch (currentWebRequest.downloadHandler.text)
                    {
                        case "Error 404: Page Not Found!":
                            UIStuff.ShowError(LangStrings.errorUnknownTitle, LangStrings.errorUnknownMessage);
                            break;
                        case "Logged out!":
                            UIStuff.ShowError(LangStrings.errorLoggedOutTitle, LangStrings.errorLoggedOutMessage);
                            AccountInfo.authValues.AddAuthParameter("password", "wrong");
                            break;
                        default:
                            if (currentWebRequest.downloadHandler.text.Contains("Success!"))
                            {
                                //drops the empty entry the trailing '&' leaves; empty slots before it keep their place
                                AccountInfo.equipped_skins = currentWebRequest.downloadHandler.text.Split('|')[1].Split('&');
                                List<string> list = new List<string>();

                                // For example, slot text "url&Red Knife&&Car&" splits into five
                                // entries ending in an empty one. Only that last one is dropped,
                                // giving url, Red Knife, an empty flashlight slot and Car, so the
                                // car stays in slot 3.
                                for (int i = 0; i < AccountInfo.equipped_skins.Length; i++)
                                {
                                    if (!string.IsNullOrEmpty(AccountInfo.equipped_skins[i]) || i < AccountInfo.equipped_skins.Length - 1)
                                        list.Add(AccountInfo.equipped_skins[i]);
                                }

                                AccountInfo.equipped_skins = list.ToArray();

                                // The third '|' field is the bought list, split on '&' without
                                // trimming.
                                AccountInfo.bought_skins = currentWebRequest.downloadHandler.text.Split('|')[2].Split('&');
                                // Slot 0 is passed whole to the customization handler, then Start
                                // runs again to reload discounts and redraw with the new lists.
                                customizationHandler.ApplyCustomization(AccountInfo.equipped_skins[0]);
                                StartCoroutine(Start());
                            }
                            else
                            {
                                UIStuff.ShowError(LangStrings.errorUnknownTitle, LangStrings.errorUnknownMessage);
                                Debug.LogError("Error: " + currentWebRequest.downloadHandler.text);
                            }
                            break;
                    }
                    break;
                default:
                    // Gives up once the shared counter has passed 10: hides the panel, shows a
                    // notification and reports the failed request.
                    if (retries > 10)
                    {
                        UIStuff.loadingPanel.SetActive(false);
                        UIStuff.ShowNotification(LangStrings.errorFailedNetworkOperationAfterTenTries);
                        UIStuff.ReportUWRError(currentWebRequest);
                    }
                    else
                    {
                        retries++;
                        UIStuff.loadingPanel.SetActive(true);
                        UIStuff.loadingState.text = "Failed to connect. Retrying...";
                        yield return oneSecWait;
                        // The retry is a new coroutine with a freshly built form; this one ends,
                        // and its using block disposes its request.
                        StartCoroutine(UpdateSkinFromMelvarelCloud());
                    }
                    break;
            }
        }
    }
    /// <summary>
    /// Finds the item by name. For a non-car item, the last word of the name picks which renderers
    /// get its material: "Neon Squirt Gun" ends in "Gun" and recolours the squirt guns. A car hides
    /// every car showcase, shows its own and fills the stat panel. The matched index becomes
    /// previewingSkinIndex; an unknown name only turns the flashlight light off.
    /// </summary>
    public void PreviewSkin(string skinName)
    {

        flashlightLight.SetActive(false); //resets flashlight stuff preview

        for (int i = 0; i < skins.Length; i++)
        {
            if (skins[i].name == skinName)
            {
                // The car flag alone selects the car branch, whatever the name says.
                if (!skins[i].car)
                {
                    //preview the skin
                    if (skins[i].name.Split(' ')[skins[i].name.Split(' ').Length - 1] == "Knife")
                    {
                        latestChosenKnife = i;
                        foreach (MeshRenderer knife in knives)
                        {
                            knife.material = skins[i].skin;
                        }
                    }
                    else if (skins[i].name.Split(' ')[skins[i].name.Split(' ').Length - 1] == "Flashlight")
                    {
                        latestChosenFlashlight = i;
                        foreach (MeshRenderer flashlight in flashlights)
                        {
                            flashlight.material = skins[i].skin;
                        }
                    }
                    else if (skins[i].name.Split(' ')[skins[i].name.Split(' ').Length - 1] == "Gun")
                    {
                        // Squirt gun previews have no latestChosen field, so
                        // OpenedDifferentItemMenu cannot bring them back.
                        foreach (MeshRenderer squirtGun in squirtGuns)
                        {
                            squirtGun.material = skins[i].skin;
                        }
                    }
                }
                else
                {
                    latestChosenCar = i;

                    // Every car showcase is hidden first, so only the chosen one is visible.
                    foreach (Skin car in skins)
                    {
                        if (car.car)
                            car.previewCar.SetActive(false);
                    }

                    skins[i].previewCar.SetActive(true);

                    carNameText.text = skins[i].previewCar.name;
                    carSpeedText.text = skins[i].speed.ToString("N0");
                    carSpeedSlider.value = skins[i].speed;
                    carAccelerationText.text = skins[i].acceleration.ToString("N0");
                    carAccelerationSlider.value = skins[i].acceleration;
                    carHandlingText.text = skins[i].handling.ToString("N0");
                    carHandlingSlider.value = skins[i].handling;
                    carCapacityText.text = skins[i].capacity.ToString("N0");
                    carCapacitySlider.value = skins[i].capacity;
                    carLoreText.text = skins[i].carLore;
                    carLogo.texture = skins[i].logo;
                }

                // Set on every match, so when names repeat, the last match in the array wins.
                previewingSkinIndex = i;
            }
        }
    }
    /// <summary>
    /// Plays emote number what through the animator's "Emote" integer and maps 1 to 14 onto emote
    /// names; for example, 7 is "Bow". It then selects the item with that name so CheckEmote acts
    /// on it. A number outside 1 to 14 leaves the name empty and no index changes. The buttons are
    /// redrawn either way.
    /// </summary>
    public void PreviewEmote(int what)
    {
        // The animator gets the raw number, even one that has no name below.
        customizationHandler.myAnimator.SetInteger("Emote", what);

        var emoteName = "";

        switch (what)
        {
            case 1:
                emoteName = "Wave";
                break;
            case 2:
                emoteName = "Yes";
                break;
            case 3:
                emoteName = "Point";
                break;
            case 4:
                emoteName = "Disappointed";
                break;
            case 5:
                emoteName = "IDK";
                break;
            case 6:
                emoteName = "Angry";
                break;
            case 7:
                emoteName = "Bow";
                break;
            case 8:
                emoteName = "Excited";
                break;
            case 9:
                emoteName = "No";
                break;
            case 10:
                emoteName = "Happy";
                break;
            case 11:
                emoteName = "Punch";
                break;
            case 12:
                emoteName = "Salute";
                break;
            case 13:
                emoteName = "Threatening";
                break;
            case 14:
                emoteName = "Kiss";
                break;
        }

        for (int i = 0; i < skins.Length; i++)
        {
            if (skins[i].name == emoteName)
            {
                previewingSkinIndex = i;
                latestChosenEmote = i;
            }
        }

        // Redraws so the Applied marks from the emote lists are current.
        UpdateItemsBasedOnAccountInfo();
    }
    /// <summary>
    /// Decides what happens to the selected item. An equipped item only shows a notification;
    /// default items, owned items and rank "A" accounts apply at once. Any other item must pass
    /// rank or unlock checks and a chips check, then a yes/no prompt whose yes runs
    /// StartApplyOrBuyAndApplySkin. Each failed check shows an error and stops.
    /// </summary>
    public void CheckSkin() //checks skin if compatible/buyable
    {
        // This one item opens its own panel instead of going through any check.
        if (skins[previewingSkinIndex].name == "Jolt Stellar")
        {
            stellarSpecialPanel.SetActive(true);
            return;
        }

        // Each equipped test first checks that the list is long enough, then compares the slot for
        // the item's category: slot 1 for names containing "Knife", 2 for "Flashlight", 3 for
        // cars.
        if ((AccountInfo.equipped_skins.Length > 1 && skins[previewingSkinIndex].name.Contains("Knife") && AccountInfo.equipped_skins[1] == skins[previewingSkinIndex].name) || (AccountInfo.equipped_skins.Length > 2 && skins[previewingSkinIndex].name.Contains("Flashlight") && AccountInfo.equipped_skins[2] == skins[previewingSkinIndex].name) || (AccountInfo.equipped_skins.Length > 3 && skins[previewingSkinIndex].car && AccountInfo.equipped_skins[3] == skins[previewingSkinIndex].name))
        {
            UIStuff.ShowNotification(LangStrings.skinAlreadyEquipped);
        }
        else
        {
            if (skins[previewingSkinIndex].name.Contains("Default")) //default skins are applied directly
            {
                StartApplyOrBuyAndApplySkin();
            }
            else
            {
                // Owned items are applied again with no prompt and no charge.
                for (int i = 0; i < AccountInfo.bought_skins.Length; i++)
                {
                    if (AccountInfo.bought_skins[i] == skins[previewingSkinIndex].name)
                    {
                        StartApplyOrBuyAndApplySkin();
                        return;
                    }
                }
                // Rank "A" skips the prompt and every check; BuyOrApplySkin then sends a price of
                // 0, and no chips are taken.
                if (AccountInfo.rank == "A")
                {
                    UIStuff.ShowNotification(LangStrings.rankSkinPrivilege);
                    StartApplyOrBuyAndApplySkin();
                }
                else if (int.TryParse(skins[previewingSkinIndex].requiredRank, out temp)) //only skins with a numeric required rank
                {
                        //Check if is Admin, donator, mod, benefactor or artisan to apply without rank check
                        if (AccountInfo.isMod || AccountInfo.rank == "VIP" || AccountInfo.rank == "ART" || AccountInfo.rank == "PRO" || AccountInfo.rank == "$")
                        {
                            //check if chips are enough
                            if ((skins[previewingSkinIndex].discountedPrice == 0 ? skins[previewingSkinIndex].price : skins[previewingSkinIndex].discountedPrice) > AccountInfo.chips)
                            {
                                UIStuff.ShowError(LangStrings.notEnoughChipsTitle, LangStrings.notEnoughChipsMessage);
                            }
                            else
                            {
                                UIStuff.ShowNotification(LangStrings.rankSkinPrivilege);
                                // Privileged ranks still pay and still confirm; only the rank
                                // comparison is skipped.
                                UIStuff.ShowYesNoPanel(LangStrings.buyingPromptTitle + "\"" + skins[previewingSkinIndex].name + "\"", LangStrings.buyingPromptMessage, StartApplyOrBuyAndApplySkin);
                            }
                        }
                        else //check rank, THEN check chips
                        {
                            // The effective rank is discountedRank when nonzero, else requiredRank
                            // parsed as a number, and it is compared with the account rank parsed
                            // the same way. With required 20, no discount and account rank "15"
                            // this fails; with "20" it passes.
                            if ((skins[previewingSkinIndex].discountedRank == 0 ? int.Parse(skins[previewingSkinIndex].requiredRank) : skins[previewingSkinIndex].discountedRank) > int.Parse(AccountInfo.rank))
                            {
                                UIStuff.ShowError(LangStrings.notEnoughRankTitle, LangStrings.notEnoughRankMessage);
                            }
                            else //check if chips are enough
                            {
                                if ((skins[previewingSkinIndex].discountedPrice == 0 ? skins[previewingSkinIndex].price : skins[previewingSkinIndex].discountedPrice) > AccountInfo.chips)
                                {
                                    UIStuff.ShowError(LangStrings.notEnoughChipsTitle, LangStrings.notEnoughChipsMessage);
                                }
                                else
                                {
                                    UIStuff.ShowYesNoPanel(LangStrings.buyingPromptTitle + "\"" + skins[previewingSkinIndex].name + "\"", LangStrings.buyingPromptMessage, StartApplyOrBuyAndApplySkin);
                                }
                            }
                        }
                    }
                    else
                    {
                        // Items with a non-numeric required rank are gated by their code. If
                        // unupdatedMelvarelGames contains the code, the item is not available;
                        // otherwise skin_unlocks must contain the matching unlock, e.g. code "BJ"
                        // needs "BJ_knife". An unlisted code, or an item of another category, goes
                        // straight to the chips check.
                        if (skins[previewingSkinIndex].name.Contains("Knife"))
                        {
                            switch (skins[previewingSkinIndex].requiredRank)
                            {
                                case "CAB":
                                    if (unupdatedMelvarelGames.Contains("CAB"))
                                    {
                                        UIStuff.ShowError(LangStrings.skinNotAvailableTitle, LangStrings.skinNotAvailableMessage);
                                        return;
                                    }
                                    if (!AccountInfo.skin_unlocks.Contains("CAB_knife"))
                                    {
                                        UIStuff.ShowError(LangStrings.CABKnifeTitle, LangStrings.CABKnifeMessage);
                                        return;
                                    }
                                    break;
                                case "BJ":
                                    if (unupdatedMelvarelGames.Contains("BJ"))
                                    {
                                        UIStuff.ShowError(LangStrings.skinNotAvailableTitle, LangStrings.skinNotAvailableMessage);
                                        return;
                                    }
                                    if (!AccountInfo.skin_unlocks.Contains("BJ_knife"))
                                    {
                                        UIStuff.ShowError(LangStrings.BitJailKnifeTitle, LangStrings.BitJailKnifeMessage);
                                        return;
                                    }
                                    break;
                                case "ABN":
                                    if (unupdatedMelvarelGames.Contains("ABN"))
                                    {
                                        UIStuff.ShowError(LangStrings.skinNotAvailableTitle, LangStrings.skinNotAvailableMessage);
                                        return;
                                    }
                                    if (!AccountInfo.skin_unlocks.Contains("ABN_knife"))
                                    {
                                        UIStuff.ShowError(LangStrings.ABNKnifeTitle, LangStrings.ABNKnifeMessage);
                                        return;
                                    }
                                    break;
                                case "D3D":
                                    if (unupdatedMelvarelGames.Contains("D3D"))
                                    {
                                        UIStuff.ShowError(LangStrings.skinNotAvailableTitle, LangStrings.skinNotAvailableMessage);
                                        return;
                                    }
                                    if (!AccountInfo.skin_unlocks.Contains("D3D_knife"))
                                    {
                                        UIStuff.ShowError(LangStrings.DasherKnifeTitle, LangStrings.DasherKnifeMessage);
                                        return;
                                    }
                                    break;
                                case "DN":
                                    if (unupdatedMelvarelGames.Contains("D3D"))
                                    {
                                        UIStuff.ShowError(LangStrings.skinNotAvailableTitle, LangStrings.skinNotAvailableMessage);
                                        return;
                                    }
                                    if (!AccountInfo.skin_unlocks.Contains("DN_knife"))
                                    {
                                        UIStuff.ShowError(LangStrings.DasherNeonKnifeTitle, LangStrings.DasherNeonKnifeMessage);
                                        return;
                                    }
                                    break;
                                default:
                                    break;
                            }
                        }
                        else if (skins[previewingSkinIndex].name.Contains("Flashlight"))
                        {
                            // Flashlights pass the same gate, using unlocks that end in
                            // "_flashlight".
                            switch (skins[previewingSkinIndex].requiredRank)
                            {
                                case "CAB":
                                    if (unupdatedMelvarelGames.Contains("CAB"))
                                    {
                                        UIStuff.ShowError(LangStrings.skinNotAvailableTitle, LangStrings.skinNotAvailableMessage);
                                        return;
                                    }
                                    if (!AccountInfo.skin_unlocks.Contains("CAB_flashlight"))
                                    {
                                        UIStuff.ShowError(LangStrings.CABFlashlightTitle, LangStrings.CABFlashlightMessage);
                                        return;
                                    }
                                    break;
                                case "BJ":
                                    if (unupdatedMelvarelGames.Contains("BJ"))
                                    {
                                        UIStuff.ShowError(LangStrings.skinNotAvailableTitle, LangStrings.skinNotAvailableMessage);
                                        return;
                                    }
                                    if (!AccountInfo.skin_unlocks.Contains("BJ_flashlight"))
                                    {
                                        UIStuff.ShowError(LangStrings.BitJailFlashlightTitle, LangStrings.BitJailFlashlightMessage);
                                        return;
                                    }
                                    break;
                                case "ABN":
                                    if (unupdatedMelvarelGames.Contains("ABN"))
                                    {
                                        UIStuff.ShowError(LangStrings.skinNotAvailableTitle, LangStrings.skinNotAvailableMessage);
                                        return;
                                    }
                                    if (!AccountInfo.skin_unlocks.Contains("ABN_flashlight"))
                                    {
                                        UIStuff.ShowError(LangStrings.ABNFlashlightTitle, LangStrings.ABNFlashlightMessage);
                                        return;
                                    }
                                    break;
                                case "D3D":
                                    if (unupdatedMelvarelGames.Contains("D3D"))
                                    {
                                        UIStuff.ShowError(LangStrings.skinNotAvailableTitle, LangStrings.skinNotAvailableMessage);
                                        return;
                                    }
                                    if (!AccountInfo.skin_unlocks.Contains("D3D_flashlight"))
                                    {
                                        UIStuff.ShowError(LangStrings.DasherFlashlightTitle, LangStrings.DasherFlashlightMessage);
                                        return;
                                    }
                                    break;
                                default:
                                    break;
                            }
                        }

                        // Reached after the code gates. The effective price is discountedPrice
                        // when nonzero, else price: with price 500 and discountedPrice 350, an
                        // account with 400 chips passes and one with 300 fails.
                        if ((skins[previewingSkinIndex].discountedPrice == 0 ? skins[previewingSkinIndex].price : skins[previewingSkinIndex].discountedPrice) > AccountInfo.chips)
                        {
                            UIStuff.ShowError(LangStrings.notEnoughChipsTitle, LangStrings.notEnoughChipsMessage);
                        }
                        else
                        {
                            UIStuff.ShowYesNoPanel(LangStrings.buyingPromptTitle + "\"" + skins[previewingSkinIndex].name + "\"", LangStrings.buyingPromptMessage, StartApplyOrBuyAndApplySkin);
                        }
                    }
                }
        }
    }
    /// <summary>
    /// Called when a tab opens, so that the Check buttons act on that tab's last chosen item
    /// instead of whatever was previewed in another tab. An unknown key leaves the selection
    /// unchanged.
    /// </summary>
    public void OpenedDifferentItemMenu(string which)
    {
        switch (which)
        {
            case "knife":
                previewingSkinIndex = latestChosenKnife;
                break;
            case "flashlight":
                previewingSkinIndex = latestChosenFlashlight;
                break;
            case "car":
                previewingSkinIndex = latestChosenCar;
                break;
            case "emote":
                previewingSkinIndex = latestChosenEmote;
                break;
            default:
                break;
        }
    }
    /// <summary>
    /// The emote counterpart of CheckSkin. An unlocked emote, or any emote for rank "A", is applied
    /// with mode "0", so no price is sent. Other emotes pass the same privileged-rank, rank and
    /// chips checks, then a confirmation that buys and applies through UpdateEmotes.
    /// </summary>
    public void CheckEmote()
    {
        // Reads only the unlocked half of AccountInfo.emotes, the part before '&'.
        foreach (string emote in AccountInfo.emotes.Split('&')[0].Split(',')) //checks if emote is already unlocked
        {
            if (skins[previewingSkinIndex].name == emote)
            {
                StartCoroutine(UpdateEmotes("0"));
                return;
            }
        }

        // Unlike CheckSkin, rank "A" sends an apply-only request here, not a zero-price purchase,
        // so nothing is added to the unlocked list by buying.
        if (AccountInfo.rank == "A")
        {
            UIStuff.ShowNotification(LangStrings.rankSkinPrivilege);
            StartCoroutine(UpdateEmotes("0"));
        }
        else
        {
            //Check if is Admin, donator, mod, benefactor or artisan to apply without rank check
            if (AccountInfo.isMod || AccountInfo.rank == "VIP" || AccountInfo.rank == "ART" || AccountInfo.rank == "PRO" || AccountInfo.rank == "$")
            {
                //check if chips are enough
                if ((skins[previewingSkinIndex].discountedPrice == 0 ? skins[previewingSkinIndex].price : skins[previewingSkinIndex].discountedPrice) > AccountInfo.chips)
                {
                    UIStuff.ShowError(LangStrings.notEnoughChipsTitle, LangStrings.notEnoughChipsMessage);
                }
                else
                {
                    UIStuff.ShowNotification(LangStrings.rankSkinPrivilege);
                    // A lambda is needed because the prompt's callback takes no arguments, while
                    // UpdateEmotes needs its mode and must be started as a coroutine.
                    UIStuff.ShowYesNoPanel(LangStrings.buyingPromptTitle + "\"" + skins[previewingSkinIndex].name + "\"", LangStrings.buyingPromptMessage, () => StartCoroutine(UpdateEmotes("buy and apply")));
                }
            }
            else //check rank, THEN check chips
            {
                // Both values are parsed without a TryParse guard, so an emote that reaches this
                // branch needs a numeric requiredRank, and the account rank must be numeric too.
                if ((skins[previewingSkinIndex].discountedRank == 0 ? int.Parse(skins[previewingSkinIndex].requiredRank) : skins[previewingSkinIndex].discountedRank) > int.Parse(AccountInfo.rank))
                {
                    UIStuff.ShowError(LangStrings.notEnoughRankTitle, LangStrings.notEnoughRankMessage);
                }
                else //check if chips are enough
                {
                    if ((skins[previewingSkinIndex].discountedPrice == 0 ? skins[previewingSkinIndex].price : skins[previewingSkinIndex].discountedPrice) > AccountInfo.chips)
                    {
                        UIStuff.ShowError(LangStrings.notEnoughChipsTitle, LangStrings.notEnoughChipsMessage);
                    }
                    else
                    {
                        UIStuff.ShowYesNoPanel(LangStrings.buyingPromptTitle + "\"" + skins[previewingSkinIndex].name + "\"", LangStrings.buyingPromptMessage, () => StartCoroutine(UpdateEmotes("buy and apply")));
                    }
                }
            }
        }
    }
    /// <summary>
    /// Marks the selected button Applied before any reply arrives. It then starts BuyOrApplySkin
    /// with mode "0" for default or owned items, or "buy and apply" for anything else. The next
    /// UpdateItemsBasedOnAccountInfo pass resets every Applied mark from account data.
    /// </summary>
    private void StartApplyOrBuyAndApplySkin()
    {
        skins[previewingSkinIndex].rootButtonObject.transform.Find("Applied").gameObject.SetActive(true); //sets skin to applied

        if (skins[previewingSkinIndex].name.Contains("Default"))
        {
            StartCoroutine(BuyOrApplySkin("0"));
        }
        else
        {
            for (int i = 0; i < AccountInfo.bought_skins.Length; i++)
            {
                if (AccountInfo.bought_skins[i] == skins[previewingSkinIndex].name)
                {
                    StartCoroutine(BuyOrApplySkin("0"));
                    return;
                }
            }

            StartCoroutine(BuyOrApplySkin("buy and apply"));
        }
    }

    /// <summary>
    /// Checks if the URL is valid. If not, gives an error. If so, un-enables panels and downloads avatar.
    /// </summary>
    public void CheckCharacterURL(string url)
    {
        // The url argument is overwritten: the input field's text is used, or equipped slot 0 when
        // the field is empty.
        if (string.IsNullOrEmpty(characterURL.text))
            url = AccountInfo.equipped_skins[0];
        else
            url = characterURL.text;

        if (!url.Contains("https://") || !url.Contains(".readyplayer.me") || url.Remove(0, url.Length - 4) != ".glb")
        {
            UIStuff.ShowError("Invalid Link", "The link you've entered is invalid. Please check if it's correct and try again.");
            return;
        }

        // Each GetComponent call returns the same loader on this GameObject. Its flags and link
        // are all set before the load is started.
        GetComponent<SkinLoader>().settingNewAvatar = true;
        GetComponent<SkinLoader>().avatarShowcaseAvatar = false;
        GetComponent<SkinLoader>().avatarUrl = url;
        GetComponent<SkinLoader>().doneDownloading = false;
        GetComponent<SkinLoader>().LoadMyFuckingAvatar();
        // The panel closes as soon as the download starts, before any result is known.
        readyPlayerMePanel.SetActive(false);
        UIStuff.ShowNotification("Character download started...");
    }
    /// <summary>
    /// Runs the same link check and loader setup as CheckCharacterURL, but on the url passed in and
    /// with the showcase flag set to true.
    /// </summary>
    public void CheckCharacterURLAvatarShowcase(string url)
    {
        if (!url.Contains("https://") || !url.Contains(".readyplayer.me") || url.Remove(0, url.Length - 4) != ".glb")
        {
            UIStuff.ShowError("Invalid Link", "The link you've entered is invalid. Please check if it's correct and try again.");
            return;
        }

        GetComponent<SkinLoader>().settingNewAvatar = true;
        GetComponent<SkinLoader>().avatarShowcaseAvatar = true;
        GetComponent<SkinLoader>().avatarUrl = url;
        GetComponent<SkinLoader>().doneDownloading = false;
        GetComponent<SkinLoader>().LoadMyFuckingAvatar();
        readyPlayerMePanel.SetActive(false);
        UIStuff.ShowNotification("Avatar download started...");
    }
    /// <summary>
    /// Copies the input field's link into slot 0 and sends the equipped list with mode "avatar".
    /// The flag is set only when slot 0 held one fixed link just before being replaced.
    /// </summary>
    public void AvatarValid()
    {
        if (AccountInfo.equipped_skins[0] == "https://api.readyplayer.me/v1/avatars/629e38611e270d2d0bc17d3b.glb")
        {
            firstTimeChangingAvatar = true;
        }

        AccountInfo.equipped_skins[0] = characterURL.text;
        StartCoroutine(BuyOrApplySkin("avatar"));
    }
    /// <summary>
    /// Slot 0 must be comma-separated. Its first field is kept and everything after it is replaced
    /// by the handler's six values: visor, suit, gloves, belt, shoes and logo, each after a comma.
    /// The result is sent with mode "avatar".
    /// </summary>
    public void ApplyCharacterCustomization()
    {
        if (!AccountInfo.equipped_skins[0].Contains(','))
        {
            UIStuff.ShowError("Invalid Character Info", "Your character data has invalid information! Please restart the game and try again. Contact the developer if this persists.");
            return;
        }

        AccountInfo.equipped_skins[0] = AccountInfo.equipped_skins[0].Split(',')[0] + ',' + customizationHandler.visorColor + ',' + customizationHandler.suitColor + ',' + customizationHandler.glovesColor + ',' + customizationHandler.beltColor + ',' + customizationHandler.shoesColor + ',' + customizationHandler.logoName;
        StartCoroutine(BuyOrApplySkin("avatar"));
    }
    /// <summary>
    /// Sends one buy or apply request. Mode "avatar" sends an empty skin name, and the new slot 0
    /// travels inside the equipped list. Any other mode first writes the selected item into its
    /// slot. "buy and apply" also sends the effective price and, on success, subtracts it locally
    /// unless the rank is "A". Every success starts the cloud sync, which replaces the local lists
    /// with the server's.
    /// </summary>
    private IEnumerator BuyOrApplySkin(string buy)
    {
        UIStuff.loadingPanel.SetActive(true);
        UIStuff.loadingState.text = "Applying Skin...";

        currentForm = new WWWForm();

        currentForm.AddField("id", AccountInfo.id);

        if (buy == "avatar")
        {
            currentForm.AddField("skin", "");
        }
        else
        {
            currentForm.AddField("skin", skins[previewingSkinIndex].name);

            // The slot is chosen from the name: "Knife" 1, "Flashlight" 2, "Squirt Gun" 4, "Wall
            // Mask" 5, and the car flag picks slot 3. A name that matches more than one fills each
            // matching slot.
            if (skins[previewingSkinIndex].name.Contains("Knife"))
            {
                // Resizing to one past the needed slot leaves a trailing null entry. A list
                // holding only url becomes url, knife, null, which is sent as "url&knife&&".
                if (AccountInfo.equipped_skins.Length <= 1)
                {
                    Array.Resize(ref AccountInfo.equipped_skins, 3);
                }

                AccountInfo.equipped_skins[1] = skins[previewingSkinIndex].name;
            }

            if (skins[previewingSkinIndex].name.Contains("Flashlight"))
            {
                if (AccountInfo.equipped_skins.Length <= 2)
                {
                    Array.Resize(ref AccountInfo.equipped_skins, 4);
                }

                AccountInfo.equipped_skins[2] = skins[previewingSkinIndex].name;
            }

            if (skins[previewingSkinIndex].car)
            {
                if (AccountInfo.equipped_skins.Length <= 3)
                {
                    Array.Resize(ref AccountInfo.equipped_skins, 5);
                }

                AccountInfo.equipped_skins[3] = skins[previewingSkinIndex].name;
            }

            if (skins[previewingSkinIndex].name.Contains("Squirt Gun"))
            {
                if (AccountInfo.equipped_skins.Length <= 4)
                {
                    Array.Resize(ref AccountInfo.equipped_skins, 6);
                }

                AccountInfo.equipped_skins[4] = skins[previewingSkinIndex].name;
            }

            if (skins[previewingSkinIndex].name.Contains("Wall Mask"))
            {
                if (AccountInfo.equipped_skins.Length <= 5)
                {
                    Array.Resize(ref AccountInfo.equipped_skins, 7);
                }

                AccountInfo.equipped_skins[5] = skins[previewingSkinIndex].name;
            }
        }

        var skinsURL = "";
        // Every slot is followed by '&', the last one included, which is why the sync trims one
        // trailing empty entry when the list comes back.
        for (int i = 0; i < AccountInfo.equipped_skins.Length; i++)
        {
            skinsURL += AccountInfo.equipped_skins[i] + '&';
        }
        currentForm.AddField("equipped_skins", skinsURL);

        if (buy == "buy and apply")
        {
            // Rank "A" sends 0; others send the effective price, e.g. 350 when discountedPrice is
            // 350 and price is 500.
            currentForm.AddField("price", AccountInfo.rank == "A" ? 0 : (skins[previewingSkinIndex].discountedPrice == 0 ? skins[previewingSkinIndex].price : skins[previewingSkinIndex].discountedPrice));
        }
        else
        {
            currentForm.AddField("price", "");
        }

        // The callers in this class pass "0", "buy and apply" or "avatar" as the mode.
        currentForm.AddField("buy", buy);
        currentForm.AddField("token", "YOUR_API_TOKEN");

        using (currentWebRequest = UnityWebRequest.Post("https://game-backend.example/lore/buy-or-apply-skin.php", currentForm))
        {
            yield return currentWebRequest.SendWebRequest();

            yield return new WaitUntil(() => currentWebRequest.isDone);

            switch (currentWebRequest.result)
            {
                case UnityWebRequest.Result.Success:
                    UIStuff.loadingPanel.SetActive(false);
                    retries = 0;

                    switch (currentWebRequest.downloadHandler.text)
                    {
                        case "Error 404: Page Not Found!":
                            UIStuff.ShowError("Unexpected Error", "An unexpected error has occured! Please update your game or contact the developer at contact@game-backend.example");
                            break;
                        case "Username does not exist!":
                            UIStuff.ShowNotification(LangStrings.errorUsernameDoesntExist);
                            break;
                        case "Logged out!":
                            UIStuff.ShowError(LangStrings.errorLoggedOutTitle, LangStrings.errorLoggedOutMessage);
                            AccountInfo.authValues.AddAuthParameter("password", "wrong");
                            break;
                        default:
                            if (currentWebRequest.downloadHandler.text.Contains("Success!"))
                            {
                                if (buy == "buy and apply")
                                {
                                    UIStuff.ShowNotification(LangStrings.skinApplied);

                                    // Deducts the same effective price that was sent in the form,
                                    // so the local chip count matches the charge before the sync
                                    // returns.
                                    if (AccountInfo.rank != "A")
                                        AccountInfo.chips -= (skins[previewingSkinIndex].discountedPrice == 0 ? skins[previewingSkinIndex].price : skins[previewingSkinIndex].discountedPrice);

                                    // Refreshes the first DisplayAccountInfo found in the scene so
                                    // the new chip count shows.
                                    FindObjectOfType<DisplayAccountInfo>().UpdateInfo();
                                }
                                else
                                {
                                    UIStuff.ShowNotification(LangStrings.skinApplied);
                                }

                                StartCoroutine(UpdateSkinFromMelvarelCloud()); //THIS IS WHAT UPDATES skins equipped, and skins bought
                                // Redraws now from the locally updated equipped list; the sync
                                // started above redraws again through Start once it succeeds.
                                UpdateItemsBasedOnAccountInfo();
                            }
                            else
                            {
                                UIStuff.ShowError(LangStrings.errorUnknownTitle, LangStrings.errorUnknownMessage);
                                Debug.LogError("Error: " + currentWebRequest.downloadHandler.text);
                            }
                            break;
                    }
                    break;
                default:
                    if (retries > 10)
                    {
                        UIStuff.loadingPanel.SetActive(false);
                        UIStuff.ShowNotification(LangStrings.errorFailedNetworkOperationAfterTenTries);
                        UIStuff.ReportUWRError(currentWebRequest);
                    }
                    else
                    {
                        retries++;
                        UIStuff.loadingPanel.SetActive(true);
                        UIStuff.loadingState.text = "Failed to connect. Retrying...";
                        yield return oneSecWait;
                        // The retry keeps the same mode and rebuilds the form from the current
                        // selection and slots.
                        StartCoroutine(BuyOrApplySkin(buy));
                    }
                    break;
            }
        }
    }
    /// <summary>
    /// Posts the selected emote's name, the mode and, for purchases, the effective price. On
    /// success it replaces AccountInfo.emotes with the reply's second '|' field, redraws and starts
    /// a sync. The equipped slots are not touched here.
    /// </summary>
    private IEnumerator UpdateEmotes(string buy)
    {
        UIStuff.loadingPanel.SetActive(true);
        UIStuff.loadingState.text = "Applying Emote...";

        currentForm = new WWWForm();

        currentForm.AddField("id", AccountInfo.id);

        //emote is the skin in this case

        currentForm.AddField("skin", skins[previewingSkinIndex].name);

        if (buy == "buy and apply")
        {
            currentForm.AddField("price", AccountInfo.rank == "A" ? 0 : (skins[previewingSkinIndex].discountedPrice == 0 ? skins[previewingSkinIndex].price : skins[previewingSkinIndex].discountedPrice));
        }
        else
        {
            currentForm.AddField("price", "");
        }

        currentForm.AddField("buy", buy);
        currentForm.AddField("token", "YOUR_API_TOKEN");

        using (currentWebRequest = UnityWebRequest.Post("https://game-backend.example/lore/update-emotes.php", currentForm))
        {
            yield return currentWebRequest.SendWebRequest();

            yield return new WaitUntil(() => currentWebRequest.isDone);

            switch (currentWebRequest.result)
            {
                case UnityWebRequest.Result.Success:
                    UIStuff.loadingPanel.SetActive(false);
                    retries = 0;

                    switch (currentWebRequest.downloadHandler.text)
                    {
                        case "Error 404: Page Not Found!":
                            UIStuff.ShowError(LangStrings.errorUnknownTitle, LangStrings.errorUnknownMessage);
                            break;
                        case "Username does not exist!":
                            UIStuff.ShowNotification(LangStrings.errorUsernameDoesntExist);
                            break;
                        case "Logged out!":
                            UIStuff.ShowError(LangStrings.errorLoggedOutTitle, LangStrings.errorLoggedOutMessage);
                            AccountInfo.authValues.AddAuthParameter("password", "wrong");
                            break;
                        default:
                            if (currentWebRequest.downloadHandler.text.Contains("Success!"))
                            {
                                if (buy == "buy and apply")
                                {
                                    UIStuff.ShowNotification(LangStrings.skinApplied);

                                    if (AccountInfo.rank != "A")
                                        AccountInfo.chips -= (skins[previewingSkinIndex].discountedPrice == 0 ? skins[previewingSkinIndex].price : skins[previewingSkinIndex].discountedPrice);

                                    FindObjectOfType<DisplayAccountInfo>().UpdateInfo();
                                }
                                else
                                {
                                    UIStuff.ShowNotification(LangStrings.skinApplied);
                                }

                                // The reply's second '|' field must have the "unlocked&applied"
                                // form that UpdateItemsBasedOnAccountInfo reads on the next line.
                                AccountInfo.emotes = currentWebRequest.downloadHandler.text.Split('|')[1];
                                UpdateItemsBasedOnAccountInfo();
                                StartCoroutine(UpdateSkinFromMelvarelCloud()); //THIS IS WHAT UPDATES skins equipped, and skins bought
                            }
                            else
                            {
                                UIStuff.ShowError(LangStrings.errorUnknownTitle, LangStrings.errorUnknownMessage);
                                Debug.LogError("Error: " + currentWebRequest.downloadHandler.text);
                            }
                            break;
                    }
                    break;
                default:
                    if (retries > 10)
                    {
                        UIStuff.loadingPanel.SetActive(false);
                        UIStuff.ShowNotification(LangStrings.errorFailedNetworkOperationAfterTenTries);
                        UIStuff.ReportUWRError(currentWebRequest);
                    }
                    else
                    {
                        retries++;
                        UIStuff.loadingPanel.SetActive(true);
                        UIStuff.loadingState.text = "Failed to connect. Retrying...";
                        yield return oneSecWait;
                        // The retry keeps the same mode and rebuilds the form from whichever item
                        // is selected at that moment.
                        StartCoroutine(UpdateEmotes(buy));
                    }
                    break;
            }
        }
    }
}
