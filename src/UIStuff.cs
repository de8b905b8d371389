/*
 * Holds static references to shared UI elements and fonts, and offers helpers that show error,
 * yes/no and notification popups and turn web request errors into localized messages. The
 * reference fields start null and must be assigned before a helper uses them, or that helper
 * throws. Each popup helper first calls SetCorrectFontFor so its text gets the title or message
 * font of the selected locale, then sets the text and activates the panel or animation.
 * ReportUWRError routes into ShowError, which also unlocks and shows the cursor.
 */
using System;
using TMPro;
using UnityEngine;
using UnityEngine.UI;
using RTLTMPro;
using UnityEngine.Localization.Settings;
using UnityEngine.Networking;

public static class UIStuff
{
    public static UIStuffSetter code = null;

    public static RTLTextMeshPro loadingState = null;

    public static GameObject loadingPanel = null;
    public static GameObject losePanel = null;
    public static GameObject winPanel = null;

    public static GameObject gameReadyText = null;

    public static Transform sessionsListForModerators;

    public static RTLTextMeshPro errorText;
    public static RTLTextMeshPro errorTitle;
    public static GameObject errorPanel = null;

    public static RTLTextMeshPro notificationText = null;
    public static Animation notification = null;

    public static RTLTextMeshPro pingText = null;
    public static RTLTextMeshPro playersListText = null;

    public static Text autoKickText = null;

    /// <summary>
    /// Title and message fonts come in pairs per language; SetCorrectFontFor chooses a pair by
    /// locale name and uses the English pair for any unmatched locale.
    /// </summary>
    public static TMP_FontAsset titleFontENG;
    public static TMP_FontAsset messageFontENG;
      
    public static TMP_FontAsset titleFontFA;
    public static TMP_FontAsset messageFontFA;
      
    public static TMP_FontAsset titleFontRU;
    public static TMP_FontAsset messageFontRU;
    
    public static TMP_FontAsset titleFontTH;
    public static TMP_FontAsset messageFontTH;

    public static RTLTextMeshPro actionText;
    public static RTLTextMeshPro itemInfoAmount;
    public static RTLTextMeshPro itemInfoName;
    public static RTLTextMeshPro itemInfoDescription;
    public static Animator eyeAnimator;
    public static Text almondWaterAmountText;
    public static Text marshmallowAmountText;
    public static Text realityFreshnerAmountText;
    public static Text healthKitAmountText;
    public static Text flashlightChargeText;
    public static Text squirtGunChargeText;
    public static Text totalChipsText;
    public static Image backpackCapacityBar;
    public static Image useOrAttackIcon;

    public static GameObject chat = null;
    public static GameObject chatNotif = null;

    public static GameObject cursorAlert = null;

    public static Text speedometer = null;

    public static Transform leaderboard = null;

    public static Image healthBar = null;
    public static Text healthPercentage = null;
    public static Image energyBar = null;
    public static Text energyPercentage = null;
    public static Image batteryBar = null;
    public static Text batteryPercentage = null;

    public static RTLTextMeshPro yesNoTitle;
    public static RTLTextMeshPro yesNoText;
    public static GameObject yesNoPanel;

    public static GameObject backpackPanel = null;
    public static GameObject emotePanel = null;

    /// <summary>
    /// Holds the action passed to ShowYesNoPanel; each call replaces the previous one.
    /// </summary>
    public static Action todoWhenYes = null;
    
    /// <summary>
    /// Assigns the title or message font that matches the selected locale to the given text, so
    /// glyphs for the current language can render.
    /// </summary>
    public static void SetCorrectFontFor(RTLTextMeshPro whatText, bool isTitle)
    {
        if(isTitle)
        {
            // The match is on the exact locale name string, so "Persian (fa)" gives titleFontFA
            // here, while any name not listed, or spelled differently, falls to the English title
            // font.
            switch(LocalizationSettings.SelectedLocale.LocaleName)
            {
                case "English (en)":
                    whatText.font = titleFontENG;
                    break;
                case "Persian (fa)":
                    whatText.font = titleFontFA;
                    break;
                case "Russian (ru)":
                    whatText.font = titleFontRU;
                    break;
                case "Thai (th)":
                    whatText.font = titleFontTH;
                    break;
                default:
                    whatText.font = titleFontENG;
                    break;
            }
        }
        else
        {
            switch(LocalizationSettings.SelectedLocale.LocaleName)
            {
                case "English (en)":
                    whatText.font = messageFontENG;
                    break;
                case "Persian (fa)":
                    whatText.font = messageFontFA;
                    break;
                case "Russian (ru)":
                    whatText.font = messageFontRU;
                    break;
                case "Thai (th)":
                    whatText.font = messageFontTH;
                    break;
                default:
                    whatText.font = messageFontENG;
                    break;
            }            
            
        }
    }
    

    /// <summary>
    /// Only ShowError writes this flag in this class; it records the lock state that was in force
    /// before the error panel unlocked the cursor.
    /// </summary>
    public static bool wasCursorLocked = false;

    public static void ShowError(string title, string message)
    {
        // Capture the lock state before changing it, since after the next line it would always
        // read as unlocked.
        wasCursorLocked = Cursor.lockState == CursorLockMode.Locked;
        Cursor.lockState = CursorLockMode.None;
        Cursor.visible = true;

        // Fonts are set before the text is assigned, so the new strings display in the locale's
        // font.
        SetCorrectFontFor(errorTitle, true);
        SetCorrectFontFor(errorText, false);
        
        errorTitle.text = title;
        errorText.text = message;
        
        errorPanel.SetActive(true);
    }
    
    public static void ShowYesNoPanel(string title, string message, Action yesAction)
    {
        Cursor.lockState = CursorLockMode.None;
        Cursor.visible = true;
        
        SetCorrectFontFor(yesNoTitle, true);
        SetCorrectFontFor(yesNoText, false);
        
        yesNoTitle.text = title;
        yesNoText.text = message;
        
        yesNoPanel.SetActive(true);
        
        // The callback is stored only after the panel is shown; nothing runs it here.
        todoWhenYes = yesAction;
    }

    public static void ShowNotification(string message)
    {
        SetCorrectFontFor(notificationText, false);
        // The object is activated before Stop and Play, because an Animation on an inactive object
        // does not play.
        UIStuff.notification.gameObject.SetActive(true);
        // Stopping first makes a notification that arrives while another is animating restart the
        // clip from the beginning with the new message.
        UIStuff.notification.Stop();
        notificationText.text = message;
        UIStuff.notification.Play();
    }
    
    public static void ReportUWRError(UnityWebRequest currentWebRequest)
    {
        // Matches the exact error text; both host-connection messages map to the same network
        // title and message, so "Cannot resolve destination host" shows errorNetworkTitle and
        // errorNetworkMessage.
        switch (currentWebRequest.error)
        {
            case "HTTP/1.1 500 Internal Server Error":
                ShowError(LangStrings.error500Title, LangStrings.error500Message);
                break;
            case "Cannot connect to destination host":
                ShowError(LangStrings.errorNetworkTitle, LangStrings.errorNetworkMessage);
                break;
            case "Cannot resolve destination host":
                ShowError(LangStrings.errorNetworkTitle, LangStrings.errorNetworkMessage);
                break;
            default:
                ShowError(LangStrings.errorUnknownTitle, LangStrings.errorUnknownMessage);
                // Only unrecognized errors are logged, keeping the raw text for diagnosis while
                // the player sees the generic message.
                Debug.LogError("Error: " + currentWebRequest.error);
                break;
        }
    }
}
