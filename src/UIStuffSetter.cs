/*
 * Connects UI objects placed in a scene to the static UIStuff and LangStrings holders, and carries
 * out the actions those UI objects call. On each enable it shows a car icon in two named scenes
 * and copies its serialized references into UIStuff, skipping optional HUD pieces that are not
 * assigned. It also subscribes LanguageUpdated to the localization table and takes a
 * ColorAdjustments override from the first Volume it finds. Start then settles the default post
 * exposure, and Update fades the screen between that value and -7. The remaining public methods
 * work on the player's Inventory, the drop-amount field, scene loading, quitting and yes/no
 * confirmation.
 */
using System.Collections;
using UnityEngine;
using RTLTMPro;
using UnityEngine.SceneManagement;
using TMPro;
using UnityEngine.Rendering;
using UnityEngine.Rendering.Universal;
using UnityEngine.UI;

public class UIStuffSetter : MonoBehaviour
{
    /// <summary>
    /// Text target for loading messages; copied into UIStuff on every enable without a null check,
    /// and written directly by ShowTheStartMenuOrLoadTheStartupCutscene.
    /// </summary>
    [SerializeField] RTLTextMeshPro loadingState;
    [SerializeField] GameObject loadingPanel;
    [SerializeField] GameObject losePanel;
    [SerializeField] GameObject winPanel;
    [SerializeField] GameObject gameReadyText;
    [SerializeField] RTLTextMeshPro winText;
    [SerializeField] RTLTextMeshPro notificationText;
    [SerializeField] Animation notification;
    [SerializeField] RTLTextMeshPro errorText;
    [SerializeField] RTLTextMeshPro errorTitle;
    [SerializeField] GameObject errorPanel;
    [SerializeField] RTLTextMeshPro yesNoText;
    [SerializeField] RTLTextMeshPro yesNoTitle;
    [SerializeField] GameObject yesNoPanel;
    [SerializeField] GameObject backpackPanel;
    [SerializeField] GameObject emotePanel;
    [SerializeField] RTLTextMeshPro pingText;
    [SerializeField] RTLTextMeshPro playersListText;
    [SerializeField] UnityEngine.UI.Text autoKickText;
    [SerializeField] Transform sessionsListForModerators;
    [SerializeField] UnityEngine.Localization.LocalizedStringTable langStringsTable;
    /// <summary>
    /// One title font and one message font per language; all eight are copied into UIStuff on every
    /// enable, so whatever this scene assigns replaces the previous values, including unassigned
    /// ones.
    /// </summary>
    [SerializeField] TMP_FontAsset titleFontENG;
    [SerializeField] TMP_FontAsset messageFontENG;
    [SerializeField] TMP_FontAsset titleFontFA;
    [SerializeField] TMP_FontAsset messageFontFA;
    [SerializeField] TMP_FontAsset titleFontRU;
    [SerializeField] TMP_FontAsset messageFontRU;
    [SerializeField] TMP_FontAsset titleFontTH;
    [SerializeField] TMP_FontAsset messageFontTH;
    /// <summary>
    /// Each of the three bars must have a Text component on its child at index 1, because OnEnable
    /// reads that child as the percentage label.
    /// </summary>
    [SerializeField] Image healthBar;
    [SerializeField] Image energyBar;
    [SerializeField] Image batteryBar;
    [SerializeField] RTLTextMeshPro actionText;
    [SerializeField] RTLTextMeshPro itemInfoAmount;
    [SerializeField] RTLTextMeshPro itemInfoName;
    [SerializeField] RTLTextMeshPro itemInfoDescription;
    [SerializeField] Animator eyeAnimator;
    /// <summary>
    /// These seven texts are copied into UIStuff as a group, and only when almondWaterAmountText is
    /// assigned, so in practice they are either set together or not at all.
    /// </summary>
    [SerializeField] Text almondWaterAmountText;
    [SerializeField] Text marshmallowAmountText;
    [SerializeField] Text realityFreshnerAmountText;
    [SerializeField] Text healthKitAmountText;
    [SerializeField] Text flashlightChargeText;
    [SerializeField] Text squirtGunChargeText;
    [SerializeField] Text totalChipsText;
    [SerializeField] Image backpackCapacityBar;
    [SerializeField] Image useOrAttackIcon;
    /// <summary>
    /// Text field holding how many of the current item to drop; DropItem, DropAmountChanged,
    /// AddDropAmount and ReduceDropAmount all read and write its text.
    /// </summary>
    [SerializeField] InputField dropAmount;
    /// <summary>
    /// Upper limit for the drop amount, checked by DropAmountChanged and AddDropAmount; it is
    /// hidden from the Inspector and starts at 0 until other code sets it.
    /// </summary>
    [HideInInspector] public float maximumDropAmount;
    [SerializeField] GameObject chat;
    [SerializeField] GameObject chatNotif;
    [SerializeField] GameObject cursorAlert;
    [SerializeField] Text speedometer;
    [SerializeField] Transform leaderboard;
    [SerializeField] GameObject carKey;
    [SerializeField] GameObject carKeyLock;
    [SerializeField] Image carLogo;
    [SerializeField] Animator menuCanvasAnimator;
    [SerializeField] UnityEngine.Events.UnityEvent onCustomizationPanelShown;
    [SerializeField] GameObject donorButton;
    /// <summary>
    /// Pairs a text fragment with a logo; OnEnable shows the logo when the fragment appears in the
    /// equipped skin string at index 3.
    /// </summary>
    [System.Serializable]
    private struct CarCompanies
    {
        public string carCompany;
        public Sprite companyLogo;
    }
    /// <summary>
    /// Searched in array order; when several entries match, the last one wins.
    /// </summary>
    [SerializeField] CarCompanies[] cars;
    /// <summary>
    /// Runs every time the component is enabled, not just once, so the UIStuff assignments and the
    /// table subscription are redone on each enable.
    /// </summary>
    private void OnEnable()
    {
        #region Initialize the car icon
        // The car key icon appears only in these two scenes, matched by exact scene name.
        if (SceneManager.GetActiveScene().name == "The Hub" || SceneManager.GetActiveScene().name == "Level 69")
        {
            carKey.SetActive(true);
            // The logo is chosen only when the skin array has a fourth entry that is not the
            // literal "No Car Default"; otherwise the lock overlay is shown instead.
            if (AccountInfo.equipped_skins.Length > 3 && AccountInfo.equipped_skins[3] != "No Car Default")
            {
                // Each entry whose carCompany text occurs anywhere in the skin string overwrites
                // the sprite, so with two matches the later entry wins; with no match the sprite
                // stays as set in the scene.
                foreach (var car in cars)
                    if (AccountInfo.equipped_skins[3].Contains(car.carCompany))
                        carLogo.sprite = car.companyLogo;
            }
            else carKeyLock.SetActive(true);
        }
        #endregion
        // The handler is added on every enable and removed again in OnDisable.
        langStringsTable.TableChanged += LanguageUpdated;
        // Uses the first active Volume found. If its profile has no ColorAdjustments override,
        // TryGet leaves fadeImageEffect null, and Start and Update then skip all exposure work.
        if (FindObjectOfType<Volume>())
        {
            FindObjectOfType<Volume>().profile.TryGet(out fadeImageEffect);
            // Asks for a fade-in from -7 as soon as the scene opens; Update holds it back until
            // Start has stored a nonzero exposureDefault.
            fadeIn = true;
        }
        // Fonts, the loading UI, this instance and the error UI are assigned without null checks,
        // so a scene that leaves them empty clears the previous values in UIStuff.
        UIStuff.messageFontENG = messageFontENG;
        UIStuff.titleFontENG = titleFontENG;
        UIStuff.messageFontFA = messageFontFA;
        UIStuff.titleFontFA = titleFontFA;
        UIStuff.titleFontRU = titleFontRU;
        UIStuff.messageFontRU = messageFontRU;
        UIStuff.titleFontTH = titleFontTH;
        UIStuff.messageFontTH = messageFontTH;
        UIStuff.loadingState = loadingState;
        UIStuff.loadingPanel = loadingPanel;
        // Gives static UIStuff code a reference back to this component.
        UIStuff.code = this;
        // Optional HUD references are copied only when assigned, so a scene without them keeps
        // whatever UIStuff held from an earlier scene.
        if (losePanel)
            UIStuff.losePanel = losePanel;
        if (winPanel)
            UIStuff.winPanel = winPanel;
        if (notification)
            UIStuff.notification = notification;
        if (notificationText)
            UIStuff.notificationText = notificationText;
        if (gameReadyText)
            UIStuff.gameReadyText = gameReadyText;
        if (pingText)
            UIStuff.pingText = pingText;
        if (playersListText)
            UIStuff.playersListText = playersListText;
        if (autoKickText)
            UIStuff.autoKickText = autoKickText;
        if (healthBar)
        {
            UIStuff.healthBar = healthBar;
            // Caches the percentage label by child index; reordering the bar's children would
            // break this lookup.
            UIStuff.healthPercentage = UIStuff.healthBar.transform.GetChild(1).GetComponent<Text>();
        }
        if (energyBar)
        {
            UIStuff.energyBar = energyBar;
            UIStuff.energyPercentage = UIStuff.energyBar.transform.GetChild(1).GetComponent<Text>();
        }
        if (batteryBar)
        {
            UIStuff.batteryBar = batteryBar;
            UIStuff.batteryPercentage = UIStuff.batteryBar.transform.GetChild(1).GetComponent<Text>();
        }
        if (actionText)
            UIStuff.actionText = actionText;
        if (itemInfoAmount)
            UIStuff.itemInfoAmount = itemInfoAmount;
        if (itemInfoName)
            UIStuff.itemInfoName = itemInfoName;
        if (itemInfoDescription)
            UIStuff.itemInfoDescription = itemInfoDescription;
        if (sessionsListForModerators)
            UIStuff.sessionsListForModerators = sessionsListForModerators;
        // The text and title are tied to the panel, so they are copied only when the panel itself
        // is assigned.
        if (yesNoPanel)
        {
            UIStuff.yesNoPanel = yesNoPanel;
            UIStuff.yesNoText = yesNoText;
            UIStuff.yesNoTitle = yesNoTitle;
        }
        if (backpackPanel)
            UIStuff.backpackPanel = backpackPanel;
        if (emotePanel)
            UIStuff.emotePanel = emotePanel;
        if (backpackCapacityBar)
            UIStuff.backpackCapacityBar = backpackCapacityBar;
        if (useOrAttackIcon)
            UIStuff.useOrAttackIcon = useOrAttackIcon;
        if (eyeAnimator)
            UIStuff.eyeAnimator = eyeAnimator;
        // chatNotif is copied only along with chat.
        if (chat)
        {
            UIStuff.chat = chat;
            UIStuff.chatNotif = chatNotif;
        }
        if (cursorAlert)
            UIStuff.cursorAlert = cursorAlert;
        if (almondWaterAmountText)
        {
            UIStuff.almondWaterAmountText = almondWaterAmountText;
            UIStuff.marshmallowAmountText = marshmallowAmountText;
            UIStuff.realityFreshnerAmountText = realityFreshnerAmountText;
            UIStuff.healthKitAmountText = healthKitAmountText;
            UIStuff.flashlightChargeText = flashlightChargeText;
            UIStuff.squirtGunChargeText = squirtGunChargeText;
            UIStuff.totalChipsText = totalChipsText;
        }
        // No null checks here, unlike the HUD fields above, so every scene using this component
        // should assign the error panel and its texts.
        UIStuff.errorText = errorText;
        UIStuff.errorTitle = errorTitle;
        UIStuff.errorPanel = errorPanel;
        if (speedometer)
            UIStuff.speedometer = speedometer;
        if (leaderboard)
            UIStuff.leaderboard = leaderboard;
    }
    /// <summary>
    /// Undoes the subscription made in OnEnable so a disabled or destroyed instance no longer
    /// receives table changes.
    /// </summary>
    private void OnDisable()
    {
        langStringsTable.TableChanged -= LanguageUpdated;
    }
    /// <summary>
    /// A coroutine Start runs once after the first enable and spreads the exposure read over up to
    /// two frames; re-enabling later does not run it again.
    /// </summary>
    IEnumerator Start()
    {
        // In the Menu scene the donor button is hidden when CommonVars.playStoreVersion is set.
        if (SceneManager.GetActiveScene().name == "Menu" && CommonVars.playStoreVersion)
            donorButton.SetActive(false);
        // exposureDefault stays 0 until one of the branches below sets it, and that zero is what
        // keeps Update's fade-in waiting.
        if (fadeImageEffect != null)
        {
            if (fadeImageEffect.postExposure.value == 0) // If the scene has just been loaded, exposure should not be set to zero, but we get zero in the next line so we wait a single frame
            {
                yield return CommonVars.oneFrame;
                if (fadeImageEffect.postExposure.value == 0) // If the result is still zero, it is assumed that the developer basically did not intend to set it, so we wait another frame and at the end we manually set it ourselves
                {
                    yield return CommonVars.oneFrame;
                    // After the second frame the value is taken as it is; if it is still zero, the
                    // fade-in in Update never starts.
                    exposureDefault = fadeImageEffect.postExposure.value;
                }
                else exposureDefault = fadeImageEffect.postExposure.value;
            }
            else exposureDefault = fadeImageEffect.postExposure.value;
        }
    }
    /// <summary>
    /// Requested fades; each flag clears itself once its interpolation passes the end.
    /// </summary>
    bool fadeIn;
    bool fadeOut;
    /// <summary>
    /// Progress of the current fade from 0 to just past 1, shared by both fades and reset to 0 when
    /// either one finishes.
    /// </summary>
    float t;
    public ColorAdjustments fadeImageEffect;
    UnityEngine.Localization.Tables.StringTable stringTable;
    /// <summary>
    /// The exposure the scene rests at, read in Start; fade-out starts here and fade-in ends here.
    /// </summary>
    float exposureDefault;
    /// <summary>
    /// Sets a flag only; Update performs the fade over the following frames.
    /// </summary>
    public void FadeIn() => fadeIn = true;
    public void FadeOut() => fadeOut = true;
    /// <summary>
    /// Drives the fades frame by frame through the ColorAdjustments post exposure. Mathf.Lerp
    /// clamps its factor to 0–1, so the last frame of a fade lands exactly on its end value.
    /// </summary>
    void Update()
    {
        if (fadeImageEffect != null)
        {
            if (fadeOut)
            {
                // At 0.5 per second a fade-out takes about two seconds; for example, with
                // exposureDefault 1, t = 0.5 gives Lerp(1, -7, 0.5) = -3.
                t += .5f * Time.deltaTime;
                fadeImageEffect.postExposure.value = Mathf.Lerp(exposureDefault, -7, t);
                // Once t passes 1 the flag clears and t resets, so a later FadeIn or FadeOut
                // starts again from the beginning.
                if (t > 1)
                {
                    fadeOut = false;
                    t = 0;
                }
            }
            // Fade-in needs a known default, so it waits while exposureDefault is still 0; because
            // both fades share t, running both together advances t by 1.2 per second.
            if (fadeIn && exposureDefault != 0f)
            {
                // At 0.7 per second a fade-in takes about 1.4 seconds; for example, with
                // exposureDefault 1, t = 0.5 gives Lerp(-7, 1, 0.5) = -3.
                t += .7f * Time.deltaTime;
                fadeImageEffect.postExposure.value = Mathf.Lerp(-7, exposureDefault, t);
                if (t > 1)
                {
                    fadeIn = false;
                    t = 0;
                }
            }
        }
    }
    /// <summary>
    /// Destroys the first NetManager found, if there is one, before loading the scene at build
    /// index 0, so the reload starts without that object.
    /// </summary>
    public void InitializationRepeat()
    {
        if (FindObjectOfType<NetManager>())
        {
            Destroy(FindObjectOfType<NetManager>().gameObject);
        }
        SceneManager.LoadScene(0);
    }
    /// <summary>
    /// Shows the loading panel first so something stays visible while the application closes;
    /// Application.Quit has no effect inside the Unity editor.
    /// </summary>
    public void RageQuit()
    {
        UIStuff.loadingPanel.SetActive(true);
        Application.Quit();
    }
    public void YesAction()
    {
        UIStuff.todoWhenYes.Invoke();
    }
    /// <summary>
    /// A comma anywhere in the first equipped skin string is the test for having finished the
    /// startup process; without one, the cutscene scene is loaded by its path, otherwise the menu
    /// animator receives the "Wake Up" trigger.
    /// </summary>
    public void ShowTheStartMenuOrLoadTheStartupCutscene()
    {
        // Indexes the array without a length check, so equipped_skins needs at least one entry
        // before this is called.
        if (!AccountInfo.equipped_skins[0].Contains(','))
        {
            UIStuff.loadingState.text = "Loading the startup cutscene...";
            UIStuff.loadingPanel.SetActive(true);
            SceneManager.LoadScene("Scenes/Rallaro Headquarters");
        }
        else menuCanvasAnimator.SetTrigger("Wake Up");
    }
    /// <summary>
    /// Uses the same comma test as ShowTheStartMenuOrLoadTheStartupCutscene, so the two stay
    /// consistent only while both check the same condition.
    /// </summary>
    public void ShowCustomizationIfUserHasDoneTheStartupProcess()
    {
        // Without a comma an error dialog with localized texts is shown and the customization
        // event does not fire.
        if (!AccountInfo.equipped_skins[0].Contains(','))
            UIStuff.ShowError(LangStrings.errorCustomizationUnavailableTitle, LangStrings.errorCustomizationUnavailableText);
        else
            onCustomizationPanelShown.Invoke();
    }
    /// <summary>
    /// Copies every localized entry from the table into the static LangStrings fields, so any text
    /// read from LangStrings afterwards is in the language of the table that was passed in.
    /// </summary>
    void LanguageUpdated(UnityEngine.Localization.Tables.StringTable value)
    {
        // Kept in a field as well as used here, so the most recently delivered table is still
        // available after the handler returns.
        stringTable = value;
        // Every key must exist in the table: GetEntry returns null for a missing key, the call
        // after it would then throw, and the assignments that follow would be skipped.
        LangStrings.promptQuitTitle = stringTable.GetEntry("PromptQuitTitle").GetLocalizedString();
        LangStrings.promptQuitMessage = stringTable.GetEntry("PromptQuitMessage").GetLocalizedString();
        LangStrings.promptLinkTitle = stringTable.GetEntry("PromptLinkTitle").GetLocalizedString();
        LangStrings.promptLinkMessage = stringTable.GetEntry("PromptLinkMessage").GetLocalizedString();
        LangStrings.promptBackToMenuTitle = stringTable.GetEntry("PromptBackToMenuTitle").GetLocalizedString();
        LangStrings.promptBackToMenuMessage = stringTable.GetEntry("PromptBackToMenuMessage").GetLocalizedString();
        // Keys are matched exactly and their casing differs from line to line, so copy a key
        // exactly as it is written here when adding a table entry.
        LangStrings.promptResetAllSettingsTitle = stringTable.GetEntry("promptResetAllSettingsTitle").GetLocalizedString();
        LangStrings.promptResetAllSettingsMessage = stringTable.GetEntry("promptResetAllSettingsMessage").GetLocalizedString();
        LangStrings.error404Title = stringTable.GetEntry("error404Title").GetLocalizedString();
        LangStrings.error404Message = stringTable.GetEntry("error404Message").GetLocalizedString();
        LangStrings.errorLoggedOutTitle = stringTable.GetEntry("errorLoggedOutTitle").GetLocalizedString();
        LangStrings.errorLoggedOutMessage = stringTable.GetEntry("errorLoggedOutMessage").GetLocalizedString();
        LangStrings.errorBanTitle = stringTable.GetEntry("errorBanTitle").GetLocalizedString();
        LangStrings.errorBanMessage = stringTable.GetEntry("errorBanMessage").GetLocalizedString();
        LangStrings.errorUnknownTitle = stringTable.GetEntry("errorUnknownTitle").GetLocalizedString();
        LangStrings.errorUnknownMessage = stringTable.GetEntry("errorUnknownMessage").GetLocalizedString();
        LangStrings.error500Title = stringTable.GetEntry("error500Title").GetLocalizedString();
        LangStrings.error500Message = stringTable.GetEntry("error500Message").GetLocalizedString();
        LangStrings.errorNetworkTitle = stringTable.GetEntry("errorNetworkTitle").GetLocalizedString();
        LangStrings.errorNetworkMessage = stringTable.GetEntry("errorNetworkMessage").GetLocalizedString();
        LangStrings.errorConnectionTitle = stringTable.GetEntry("errorConnectionTitle").GetLocalizedString();
        LangStrings.errorConnectionMessage = stringTable.GetEntry("errorConnectionMessage").GetLocalizedString();
        LangStrings.errorServerNameTakenTitle = stringTable.GetEntry("errorServerNameTakenTitle").GetLocalizedString();
        LangStrings.errorServerNameTakenMessage = stringTable.GetEntry("errorServerNameTakenMessage").GetLocalizedString();
        LangStrings.errorGameNotFoundTitle = stringTable.GetEntry("errorGameNotFoundTitle").GetLocalizedString();
        LangStrings.errorGameNotFoundMessage = stringTable.GetEntry("errorGameNotFoundMessage").GetLocalizedString();
        LangStrings.errorCCUTitle = stringTable.GetEntry("errorCCUTitle").GetLocalizedString();
        LangStrings.errorCCUMessage = stringTable.GetEntry("errorCCUMessage").GetLocalizedString();
        LangStrings.errorGameFullTitle = stringTable.GetEntry("errorGameFullTitle").GetLocalizedString();
        LangStrings.errorGameFullMessage = stringTable.GetEntry("errorGameFullMessage").GetLocalizedString();
        LangStrings.errorAuthTitle = stringTable.GetEntry("errorAuthTitle").GetLocalizedString();
        LangStrings.errorAuthMessage = stringTable.GetEntry("errorAuthMessage").GetLocalizedString();
        // Notification strings such as these are shown through UIStuff.ShowNotification, for
        // example NoItemAlert from the drop-amount methods below.
        LangStrings.notifPlayerLeft = stringTable.GetEntry("notifPlayerLeft").GetLocalizedString();
        LangStrings.notifPlayerJoined = stringTable.GetEntry("notifPlayerJoined").GetLocalizedString();
        LangStrings.uiPlayersListTitle = stringTable.GetEntry("uiPlayersListTitle").GetLocalizedString();
        LangStrings.addedToInventory = stringTable.GetEntry("addedToInventory").GetLocalizedString();
        LangStrings.amount = stringTable.GetEntry("amount").GetLocalizedString();
        LangStrings.inventoryCapacityAlert = stringTable.GetEntry("inventoryCapacityAlert").GetLocalizedString();
        LangStrings.NoItemAlert = stringTable.GetEntry("NoItemAlert").GetLocalizedString();
        LangStrings.NoDropSpaceAlert = stringTable.GetEntry("NoDropSpaceAlert").GetLocalizedString();
        LangStrings.cantDropKnifeAlert = stringTable.GetEntry("cantDropKnifeAlert").GetLocalizedString();
        LangStrings.itemUsed = stringTable.GetEntry("itemUsed").GetLocalizedString();
        LangStrings.died = stringTable.GetEntry("died").GetLocalizedString();
        LangStrings.won = stringTable.GetEntry("won").GetLocalizedString();
        LangStrings.payoutChips = stringTable.GetEntry("payoutChips").GetLocalizedString();
        LangStrings.payoutDontNeedRank = stringTable.GetEntry("payoutDontNeedRank").GetLocalizedString();
        LangStrings.payoutDidntGetAnything = stringTable.GetEntry("payoutDidntGetAnything").GetLocalizedString();
        LangStrings.payoutMoreHPMoreRank = stringTable.GetEntry("payoutMoreHPMoreRank").GetLocalizedString();
        LangStrings.payoutRank = stringTable.GetEntry("payoutRank").GetLocalizedString();
        LangStrings.payoutX1Chips = stringTable.GetEntry("payoutX1Chips").GetLocalizedString();
        LangStrings.payoutX2Chips = stringTable.GetEntry("payoutX2Chips").GetLocalizedString();
        LangStrings.payoutX3Chips = stringTable.GetEntry("payoutX3Chips").GetLocalizedString();
        LangStrings.payoutYouGot = stringTable.GetEntry("payoutYouGot").GetLocalizedString();
        LangStrings.privateRoomIllegalCharacter = stringTable.GetEntry("privateRoomIllegalCharacter").GetLocalizedString();
        LangStrings.healthAlreadyFullTitle = stringTable.GetEntry("healthAlreadyFullTitle").GetLocalizedString();
        LangStrings.healthAlreadyFullMessage = stringTable.GetEntry("healthAlreadyFullMessage").GetLocalizedString();
        LangStrings.comingSoonTitle = stringTable.GetEntry("comingSoonTitle").GetLocalizedString();
        LangStrings.comingSoonMessage = stringTable.GetEntry("comingSoonMessage").GetLocalizedString();
        LangStrings.banAppealTitle = stringTable.GetEntry("banAppealTitle").GetLocalizedString();
        LangStrings.banAppealMessage = stringTable.GetEntry("banAppealMessage").GetLocalizedString();
        LangStrings.setRegionPromptTitle = stringTable.GetEntry("setRegionPromptTitle").GetLocalizedString();
        LangStrings.setRegionPromptMessage = stringTable.GetEntry("setRegionPromptMessage").GetLocalizedString();
        LangStrings.youAreNotTheOwnerMessage = stringTable.GetEntry("youAreNotTheOwnerMessage").GetLocalizedString();
        LangStrings.vehicleFullCapacityMessage = stringTable.GetEntry("vehicleFullCapacityMessage").GetLocalizedString();
        // In these three lines the key names differ from the LangStrings field names, so renaming
        // a field does not rename its key.
        LangStrings.skinAlreadyEquipped = stringTable.GetEntry("itemAlreadyEquipped").GetLocalizedString();
        LangStrings.skinApplied = stringTable.GetEntry("itemApplied").GetLocalizedString();
        LangStrings.rankSkinPrivilege = stringTable.GetEntry("rankPrivilege").GetLocalizedString();
        LangStrings.notEnoughRankTitle = stringTable.GetEntry("notEnoughRankTitle").GetLocalizedString();
        LangStrings.notEnoughRankMessage = stringTable.GetEntry("notEnoughRankMessage").GetLocalizedString();
        LangStrings.notEnoughChipsTitle = stringTable.GetEntry("notEnoughChipsTitle").GetLocalizedString();
        LangStrings.notEnoughChipsMessage = stringTable.GetEntry("notEnoughChipsMessage").GetLocalizedString();
        LangStrings.buyingPromptTitle = stringTable.GetEntry("buyingPromptTitle").GetLocalizedString();
        LangStrings.buyingPromptMessage = stringTable.GetEntry("buyingPromptMessage").GetLocalizedString();
        LangStrings.CABKnifeTitle = stringTable.GetEntry("CABKnifeTitle").GetLocalizedString();
        LangStrings.CABKnifeMessage = stringTable.GetEntry("CABKnifeMessage").GetLocalizedString();
        LangStrings.ABNKnifeTitle = stringTable.GetEntry("ABNKnifeTitle").GetLocalizedString();
        LangStrings.ABNKnifeMessage = stringTable.GetEntry("ABNKnifeMessage").GetLocalizedString();
        LangStrings.DasherKnifeTitle = stringTable.GetEntry("DasherKnifeTitle").GetLocalizedString();
        LangStrings.DasherKnifeMessage = stringTable.GetEntry("DasherKnifeMessage").GetLocalizedString();
        LangStrings.DasherNeonKnifeTitle = stringTable.GetEntry("DasherNeonKnifeTitle").GetLocalizedString();
        LangStrings.DasherNeonKnifeMessage = stringTable.GetEntry("DasherNeonKnifeMessage").GetLocalizedString();
        LangStrings.BitJailKnifeTitle = stringTable.GetEntry("BitJailKnifeTitle").GetLocalizedString();
        LangStrings.BitJailKnifeMessage = stringTable.GetEntry("BitJailKnifeMessage").GetLocalizedString();
        LangStrings.CABFlashlightTitle = stringTable.GetEntry("CABFlashlightTitle").GetLocalizedString();
        LangStrings.CABFlashlightMessage = stringTable.GetEntry("CABFlashlightMessage").GetLocalizedString();
        LangStrings.ABNFlashlightTitle = stringTable.GetEntry("ABNFlashlightTitle").GetLocalizedString();
        LangStrings.ABNFlashlightMessage = stringTable.GetEntry("ABNFlashlightMessage").GetLocalizedString();
        LangStrings.DasherFlashlightTitle = stringTable.GetEntry("DasherFlashlightTitle").GetLocalizedString();
        LangStrings.DasherFlashlightMessage = stringTable.GetEntry("DasherFlashlightMessage").GetLocalizedString();
        LangStrings.BitJailFlashlightTitle = stringTable.GetEntry("BitJailFlashlightTitle").GetLocalizedString();
        LangStrings.BitJailFlashlightMessage = stringTable.GetEntry("BitJailFlashlightMessage").GetLocalizedString();
        LangStrings.kickedByAdminTitle = stringTable.GetEntry("kickedByAdminTitle").GetLocalizedString();
        LangStrings.kickedByAdminMessage = stringTable.GetEntry("kickedByAdminMessage").GetLocalizedString();
        LangStrings.skinNotAvailableTitle = stringTable.GetEntry("skinNotAvailableTitle").GetLocalizedString();
        LangStrings.skinNotAvailableMessage = stringTable.GetEntry("skinNotAvailableMessage").GetLocalizedString();
        LangStrings.pageNumberOutOfBounds = stringTable.GetEntry("pageNumberOutOfBounds").GetLocalizedString();
        LangStrings.errorTooManyChipsCollected = stringTable.GetEntry("errorTooManyChipsCollected").GetLocalizedString();
        LangStrings.errorHaveItemMaximumReached = stringTable.GetEntry("errorHaveItemMaximumReached").GetLocalizedString();
        LangStrings.errorSlowDownVehicleBeforeExiting = stringTable.GetEntry("errorSlowDownVehicleBeforeExiting").GetLocalizedString();
        LangStrings.errorTooManyItemsDroppedInThisLevel = stringTable.GetEntry("errorTooManyItemsDroppedInThisLevel").GetLocalizedString();
        LangStrings.errorFriendlyFireIsOff = stringTable.GetEntry("errorFriendlyFireIsOff").GetLocalizedString();
        LangStrings.removeMelvarelAccountTitle = stringTable.GetEntry("removeMelvarelAccountTitle").GetLocalizedString();
        LangStrings.removeMelvarelAccountText = stringTable.GetEntry("removeMelvarelAccountText").GetLocalizedString();
        LangStrings.removeAvatarCacheTitle = stringTable.GetEntry("removeAvatarCacheTitle").GetLocalizedString();
        LangStrings.removeAvatarCacheText = stringTable.GetEntry("removeAvatarCacheText").GetLocalizedString();
        LangStrings.notifAvatarCacheRemovalSuccess = stringTable.GetEntry("notifAvatarCacheRemovalSuccess").GetLocalizedString();
        LangStrings.notifAvatarCacheRemovalFailTitle = stringTable.GetEntry("notifAvatarCacheRemovalFailTitle").GetLocalizedString();
        LangStrings.notifAvatarCacheRemovalFailText = stringTable.GetEntry("notifAvatarCacheRemovalFailText").GetLocalizedString();
        LangStrings.notifVehicleUnlocked = stringTable.GetEntry("notifVehicleUnlocked").GetLocalizedString();
        LangStrings.notifVehicleLocked = stringTable.GetEntry("notifVehicleLocked").GetLocalizedString();
        LangStrings.notifVehicleSpawned = stringTable.GetEntry("notifVehicleSpawned").GetLocalizedString();
        LangStrings.notifVehicleRemoved = stringTable.GetEntry("notifVehicleRemoved").GetLocalizedString();
        LangStrings.hintSleepInThisVehicle = stringTable.GetEntry("hintSleepInThisVehicle").GetLocalizedString();
        LangStrings.hintGetOutOfTheVehicle = stringTable.GetEntry("hintGetOutOfTheVehicle").GetLocalizedString();
        LangStrings.errorCannotSleepTitle = stringTable.GetEntry("errorCannotSleepTitle").GetLocalizedString();
        LangStrings.errorCannotSleepText = stringTable.GetEntry("errorCannotSleepText").GetLocalizedString();
        LangStrings.errorFlashlightsDontWorkOnThisLevel = stringTable.GetEntry("errorFlashlightsDontWorkOnThisLevel").GetLocalizedString();
        LangStrings.notifYouAreSinking = stringTable.GetEntry("notifYouAreSinking").GetLocalizedString();
        LangStrings.promptEnterOfflineModeTitle = stringTable.GetEntry("promptEnterOfflineModeTitle").GetLocalizedString();
        LangStrings.promptEnterOfflineModeText = stringTable.GetEntry("promptEnterOfflineModeText").GetLocalizedString();
        LangStrings.errorFeatureNotAvailableInOfflineModeTitle = stringTable.GetEntry("errorFeatureNotAvailableInOfflineModeTitle").GetLocalizedString();
        LangStrings.errorFeatureNotAvailableInOfflineModeText = stringTable.GetEntry("errorFeatureNotAvailableInOfflineModeText").GetLocalizedString();
        LangStrings.promptBadContentTitle = stringTable.GetEntry("promptBadContentTitle").GetLocalizedString();
        LangStrings.promptBadContentText = stringTable.GetEntry("promptBadContentText").GetLocalizedString();
        // These two are read by ShowCustomizationIfUserHasDoneTheStartupProcess when startup is
        // not finished.
        LangStrings.errorCustomizationUnavailableTitle = stringTable.GetEntry("errorCustomizationUnavailableTitle").GetLocalizedString();
        LangStrings.errorCustomizationUnavailableText = stringTable.GetEntry("errorCustomizationUnavailableText").GetLocalizedString();
        LangStrings.nameZoghal = stringTable.GetEntry("nameZoghal").GetLocalizedString();
        LangStrings.nameShatranj = stringTable.GetEntry("nameShatranj").GetLocalizedString();
        LangStrings.nameSmiler = stringTable.GetEntry("nameSmiler").GetLocalizedString();
        LangStrings.nameSkinStealer = stringTable.GetEntry("nameSkinStealer").GetLocalizedString();
        LangStrings.nameWretch = stringTable.GetEntry("nameWretch").GetLocalizedString();
        LangStrings.namePartygoer = stringTable.GetEntry("namePartygoer").GetLocalizedString();
        LangStrings.hintPlayer = stringTable.GetEntry("hintPlayer").GetLocalizedString();
        LangStrings.hintSafeEntity = stringTable.GetEntry("hintSafeEntity").GetLocalizedString();
        LangStrings.hintHostileEntity = stringTable.GetEntry("hintHostileEntity").GetLocalizedString();
        LangStrings.hintPick = stringTable.GetEntry("hintPick").GetLocalizedString();
        LangStrings.hintUse = stringTable.GetEntry("hintUse").GetLocalizedString();
        LangStrings.notifThisDoorIsLocked = stringTable.GetEntry("notifThisDoorIsLocked").GetLocalizedString();
        LangStrings.errorPermaBanTitle = stringTable.GetEntry("errorPermaBanTitle").GetLocalizedString();
        LangStrings.errorPermaBanText = stringTable.GetEntry("errorPermaBanText").GetLocalizedString();
        LangStrings.errorUpdateTheGameTitle = stringTable.GetEntry("errorUpdateTheGameTitle").GetLocalizedString();
        LangStrings.errorUpdateTheGameText = stringTable.GetEntry("errorUpdateTheGameText").GetLocalizedString();
        LangStrings.errorFailedNetworkOperationAfterTenTries = stringTable.GetEntry("errorFailedNetworkOperationAfterTenTries").GetLocalizedString();
        LangStrings.errorTooManyRequestsTitle = stringTable.GetEntry("errorTooManyRequestsTitle").GetLocalizedString();
        LangStrings.errorTooManyRequestsText = stringTable.GetEntry("errorTooManyRequestsText").GetLocalizedString();
        LangStrings.errorUsernameTooShort = stringTable.GetEntry("errorUsernameTooShort").GetLocalizedString();
        LangStrings.errorIllegalUsername = stringTable.GetEntry("errorIllegalUsername").GetLocalizedString();
        LangStrings.errorUsernameTaken = stringTable.GetEntry("errorUsernameTaken").GetLocalizedString();
        LangStrings.errorUsernameBanned = stringTable.GetEntry("errorUsernameBanned").GetLocalizedString();
        LangStrings.errorPasswordTooShort = stringTable.GetEntry("errorPasswordTooShort").GetLocalizedString();
        LangStrings.notifAccountCreatedSuccessfully = stringTable.GetEntry("notifAccountCreatedSuccessfully").GetLocalizedString();
        LangStrings.errorUsernameDoesntExist = stringTable.GetEntry("errorUsernameDoesntExist").GetLocalizedString();
        LangStrings.errorAccountLockedTitle = stringTable.GetEntry("errorAccountLockedTitle").GetLocalizedString();
        LangStrings.errorAccountLockedText = stringTable.GetEntry("errorAccountLockedText").GetLocalizedString();
        LangStrings.errorPasswordIsWrong = stringTable.GetEntry("errorPasswordIsWrong").GetLocalizedString();
        LangStrings.errorTryLeft = stringTable.GetEntry("errorTryLeft").GetLocalizedString();
        LangStrings.errorTriesLeft = stringTable.GetEntry("errorTriesLeft").GetLocalizedString();
        LangStrings.notifNoAutologin = stringTable.GetEntry("notifNoAutologin").GetLocalizedString();
        LangStrings.errorEmailTooShort = stringTable.GetEntry("errorEmailTooShort").GetLocalizedString();
        LangStrings.errorEmailMustContainAnAtSign = stringTable.GetEntry("errorEmailMustContainAnAtSign").GetLocalizedString();
        LangStrings.errorEmailContainsIllegalCharacters = stringTable.GetEntry("errorEmailContainsIllegalCharacters").GetLocalizedString();
        LangStrings.errorEmailDoesntMatchTitle = stringTable.GetEntry("errorEmailDoesntMatchTitle").GetLocalizedString();
        LangStrings.errorEmailDoesntMatchText = stringTable.GetEntry("errorEmailDoesntMatchText").GetLocalizedString();
        LangStrings.errorCodeAlreadySentTitle = stringTable.GetEntry("errorCodeAlreadySentTitle").GetLocalizedString();
        LangStrings.errorCodeAlreadySentText = stringTable.GetEntry("errorCodeAlreadySentText").GetLocalizedString();
        LangStrings.errorSendingEmailTitle = stringTable.GetEntry("errorSendingEmailTitle").GetLocalizedString();
        LangStrings.errorSendingEmailText = stringTable.GetEntry("errorSendingEmailText").GetLocalizedString();
        LangStrings.notifCodeSent = stringTable.GetEntry("notifCodeSent").GetLocalizedString();
        LangStrings.errorCodeMustBeSevenCharacters = stringTable.GetEntry("errorCodeMustBeSevenCharacters").GetLocalizedString();
        LangStrings.errorCodeOldTitle = stringTable.GetEntry("errorCodeOldTitle").GetLocalizedString();
        LangStrings.errorCodeOldText = stringTable.GetEntry("errorCodeOldText").GetLocalizedString();
        LangStrings.promptLogoutTitle = stringTable.GetEntry("promptLogoutTitle").GetLocalizedString();
        LangStrings.promptLogoutText = stringTable.GetEntry("promptLogoutText").GetLocalizedString();
        LangStrings.notifNothingToEdit = stringTable.GetEntry("notifNothingToEdit").GetLocalizedString();
        LangStrings.errorEmailExistsTitle = stringTable.GetEntry("errorEmailExistsTitle").GetLocalizedString();
        LangStrings.errorEmailExistsText = stringTable.GetEntry("errorEmailExistsText").GetLocalizedString();
        LangStrings.proAccountTitle = stringTable.GetEntry("proAccountTitle").GetLocalizedString();
        LangStrings.proAccountText = stringTable.GetEntry("proAccountText").GetLocalizedString();
        LangStrings.donorAccountTitle = stringTable.GetEntry("donorAccountTitle").GetLocalizedString();
        LangStrings.donorAccountText = stringTable.GetEntry("donorAccountText").GetLocalizedString();
        LangStrings.errorCooldownTitle = stringTable.GetEntry("errorCooldownTitle").GetLocalizedString();
        LangStrings.errorCooldownText = stringTable.GetEntry("errorCooldownText").GetLocalizedString();
        LangStrings.notifChangesAppliedSuccessfully = stringTable.GetEntry("notifChangesAppliedSuccessfully").GetLocalizedString();
        LangStrings.errorWrongCode = stringTable.GetEntry("errorWrongCode").GetLocalizedString();
        LangStrings.notifProgressUploadedSuccessfully = stringTable.GetEntry("notifProgressUploadedSuccessfully").GetLocalizedString();
        LangStrings.errorIllegalCharacterInMessage = stringTable.GetEntry("errorIllegalCharacterInMessage").GetLocalizedString();
        LangStrings.notifAutoExiting = stringTable.GetEntry("notifAutoExiting").GetLocalizedString();
        LangStrings.errorEnterARoomName = stringTable.GetEntry("errorEnterARoomName").GetLocalizedString();
        LangStrings.errorSelfReport = stringTable.GetEntry("errorSelfReport").GetLocalizedString();
        LangStrings.notifReportSent = stringTable.GetEntry("notifReportSent").GetLocalizedString();
        LangStrings.errorFileOperationTitle = stringTable.GetEntry("errorFileOperationTitle").GetLocalizedString();
        // Last entry; a new string needs a field in LangStrings, a key in the table and a line
        // here.
        LangStrings.errorFileOperationText = stringTable.GetEntry("errorFileOperationText").GetLocalizedString();
    }
    /// <summary>
    /// Sets the title font on the name and the message font on the amount and description before
    /// the Inventory fills them in, then passes the item name to the Inventory found on the object
    /// tagged "Player".
    /// </summary>
    public void ShowItemInfo(string itemName)
    {
        UIStuff.SetCorrectFontFor(itemInfoName, true);
        UIStuff.SetCorrectFontFor(itemInfoAmount, false);
        UIStuff.SetCorrectFontFor(itemInfoDescription, false);
        GameObject.FindGameObjectWithTag("Player").GetComponent<Inventory>().ShowItemInfo(itemName);
    }
    public void UseItem()
    {
        // The coroutine is started on the Inventory component, so it belongs to the player object
        // and keeps running even if this component is disabled.
        GameObject.FindGameObjectWithTag("Player").GetComponent<Inventory>().StartCoroutine(GameObject.FindGameObjectWithTag("Player").GetComponent<Inventory>().UseItem());
    }
    /// <summary>
    /// Empty text does nothing. Otherwise the text is parsed as a float, floored and converted back
    /// to an int; for example "3.7" becomes 3, which is dropped from the current item.
    /// </summary>
    public void DropItem()
    {
        if (!string.IsNullOrEmpty(dropAmount.text))
            GameObject.FindGameObjectWithTag("Player").GetComponent<Inventory>().DropItem(int.Parse(Mathf.Floor(float.Parse(dropAmount.text)).ToString()), "CURRENT ITEM", true);
    }
    /// <summary>
    /// Clears the field and shows NoItemAlert when the value is above maximumDropAmount or below 1;
    /// for example, with a maximum of 5, "7" and "0" are both cleared and "3" is kept.
    /// </summary>
    public void DropAmountChanged()
    {
        // The float comparison against the maximum runs first, so a value that is too large is
        // rejected before the integer check is reached.
        if (!string.IsNullOrEmpty(dropAmount.text) && (float.Parse(dropAmount.text) > maximumDropAmount || int.Parse(dropAmount.text) < 1))
        {
            dropAmount.text = "";
            UIStuff.ShowNotification(LangStrings.NoItemAlert);
        }
    }
    /// <summary>
    /// Adds one only while the current value is below the maximum; for example, with a maximum of
    /// 5, "4" becomes "5", and pressing again on "5" shows NoItemAlert.
    /// </summary>
    public void AddDropAmount()
    {
        if (float.Parse(dropAmount.text) < maximumDropAmount)
            dropAmount.text = (int.Parse(dropAmount.text) + 1).ToString();
        else
            UIStuff.ShowNotification(LangStrings.NoItemAlert);
    }
    /// <summary>
    /// Never goes below 1: "2" becomes "1", and "1" is left as it is.
    /// </summary>
    public void ReduceDropAmount()
    {
        if (int.Parse(dropAmount.text) > 1)
            dropAmount.text = (int.Parse(dropAmount.text) - 1).ToString();
    }
    /// <summary>
    /// Restores a locked, hidden cursor only when UIStuff.wasCursorLocked is set; otherwise the
    /// cursor state is left unchanged.
    /// </summary>
    public void LockCursorIfItWasLocked()
    {
        if (UIStuff.wasCursorLocked)
        {
            Cursor.lockState = CursorLockMode.Locked;
            Cursor.visible = false;
        }
    }
}
