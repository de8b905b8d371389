/*
 * Runs an account-settings screen: it shows the signed-in account held in the static AccountInfo,
 * checks edits typed into input fields, and sends each change as a form POST to account endpoints
 * whose plain-text replies are matched and parsed. The public methods run local checks and start
 * coroutines. Most coroutines build a device ID, post a form and, on a reply containing
 * "Success!", copy the pipe-separated fields back into AccountInfo before refreshing
 * DisplayAccountInfo and this panel. Failed transfers retry once a second on one shared retries
 * counter, and Edit and ResetCodeCheck draw on a per-minute request budget that RequestCooldown
 * resets. Donor status is checked against itch.io download keys for three games in turn, and
 * ShowInfo starts a Pro upgrade once the raw rank crosses a threshold.
 */
using System.Collections;
using System.Collections.Generic;
using Microsoft.AspNetCore.SignalR.Client;
using UnityEngine;
using CryptSharp;
using TMPro;
using UnityEngine.UI;
using UnityEngine.Networking;
using UnityEngine.SceneManagement;

/// <summary>
/// Expects a SaveAndLoad component on the same GameObject, fetched in OnEnable. In startup mode it
/// also expects an Animator there, fetched in Start. Both are used directly by ShowInfo,
/// AutoLoginChanged and EditStart, so they must be present before those paths run.
/// </summary>
public class MelvarelAccountSettings : MonoBehaviour
{
    //Game related settings
    [SerializeField] string gameName;
    /// <summary>
    /// Selects the reduced startup mode. Start only fetches the Animator and skips the donor check
    /// and ShowInfo. Posting coroutines send the literal device ID "startup". Edit checks only the
    /// password, EditStart blanks the username, picture and email fields, and a successful edit
    /// fires the Animator trigger instead of refreshing the panel.
    /// </summary>
    [SerializeField] bool startup;
    //Displaying account info
    [Header("Showing Account Info")][SerializeField] Text displayUsername;
    /// <summary>
    /// Filled from AccountInfo.email by ShowInfo when that is non-empty, and again by
    /// ResetCodeCheckStart after a new address is confirmed.
    /// </summary>
    [SerializeField] RTLTMPro.RTLTextMeshPro displayEmail;
    /// <summary>
    /// Both dates are shown as the raw strings stored in AccountInfo. Success replies update the
    /// edit date, while this class only reads the creation date.
    /// </summary>
    [SerializeField] Text displayEditDate;
    [SerializeField] Text displayCreationDate;
    //Editing account info
    [Header("Editing Account")][SerializeField] InputField newUsername;
    [SerializeField] InputField newPassword;
    [SerializeField] InputField newEmail;
    /// <summary>
    /// ShowInfo sets it from the saved preference. AutoLoginChanged reads its state to store the
    /// preference and to choose between Logout and RememberMe.
    /// </summary>
    [SerializeField] Toggle autoLogin;
    /// <summary>
    /// Opened by an edit that carries a new email, or by an "A Code is already sent!" reply.
    /// ResetCodeCheckStart closes it once the code is accepted.
    /// </summary>
    [SerializeField] GameObject resetCodePanel;
    /// <summary>
    /// Holds the typed or pasted code. ResetCodeCheck rewrites it without spaces before it is
    /// checked and sent.
    /// </summary>
    [SerializeField] InputField resetCode;
    /// <summary>
    /// This class only ever hides the alert: ShowInfo hides it when an email is known, and
    /// ResetCodeCheckStart hides it after a confirmed change.
    /// </summary>
    [Header("Misc")][SerializeField] GameObject emailAlert;
    /// <summary>
    /// Indexed by AccountInfo.profilePicture in ShowInfo and by the chosen index in SetPFPIndexTo,
    /// so every index in use must be below the array length.
    /// </summary>
    public Sprite[] profilePics;
    [SerializeField] Image profilePictureImage;
    /// <summary>
    /// Hidden in Start when the account rank is already "$", the donor rank that CheckVIPValidity
    /// sets.
    /// </summary>
    [SerializeField] GameObject claimDonorButton;

    /// <summary>
    /// Fetched only in startup mode. EditStart fires its "Email Match" trigger after a successful
    /// startup edit.
    /// </summary>
    Animator startupAnimator;
    //How many requests were made in the past minute by one user
    byte requestNumber;
    readonly byte maximumNumberOfRequests = 20; //Max of 20 requests per minute per user
    /// <summary>
    /// Cached yield instructions, so each retry and each cooldown cycle reuses one object.
    /// oneMinWait must be assigned before RequestCooldown starts, because that coroutine yields it
    /// on its first step.
    /// </summary>
    WaitForSeconds tenSecWait, oneSecWait, oneMinWait;

    UnityWebRequest currentWebRequest; //Web request that sends/receives requests
    /// <summary>
    /// Shared by all the posting coroutines. Each one assigns a fresh WWWForm and fills it right
    /// before creating its request.
    /// </summary>
    WWWForm currentForm; //Create the form of data sent to the server
    /// <summary>
    /// LoadLoginInfo()[1] holds the auto-login flag as text, and only the exact value "True" counts
    /// as on.
    /// </summary>
    SaveAndLoad saveAndLoad; //Save the login username and password

    /// <summary>
    /// One counter shared by every network coroutine. A failure while the count is 0 through 10
    /// waits a second and restarts that coroutine; a failure at 11 gives up and zeroes it, and any
    /// completed reply also zeroes it. So one operation makes up to 12 attempts, and operations
    /// running at the same time advance the same count.
    /// </summary>
    int retries;
    /// <summary>
    /// Username whitelist, filled in OnEnable: ASCII letters, digits and the ten symbols ! @ # $ %
    /// ^ - + _ =. Edit refuses a new username that holds any other character, spaces included.
    /// </summary>
    readonly List<char> allowedEnglishCharacters = new List<char>();

    /// <summary>
    /// Runs on every enable, and before Start on first activation. It fetches SaveAndLoad and
    /// appends the whitelist. A later enable appends the same characters again, which leaves the
    /// Contains checks in Edit unchanged.
    /// </summary>
    private void OnEnable()
    {
        //Just fetching necessary components
        saveAndLoad = GetComponent<SaveAndLoad>();
        //English characters to modify
        //Alphabet
        allowedEnglishCharacters.Add('A');
        allowedEnglishCharacters.Add('B');
        allowedEnglishCharacters.Add('C');
        allowedEnglishCharacters.Add('D');
        allowedEnglishCharacters.Add('E');
        allowedEnglishCharacters.Add('F');
        allowedEnglishCharacters.Add('G');
        allowedEnglishCharacters.Add('H');
        allowedEnglishCharacters.Add('I');
        allowedEnglishCharacters.Add('J');
        allowedEnglishCharacters.Add('K');
        allowedEnglishCharacters.Add('L');
        allowedEnglishCharacters.Add('M');
        allowedEnglishCharacters.Add('N');
        allowedEnglishCharacters.Add('O');
        allowedEnglishCharacters.Add('P');
        allowedEnglishCharacters.Add('Q');
        allowedEnglishCharacters.Add('R');
        allowedEnglishCharacters.Add('S');
        allowedEnglishCharacters.Add('T');
        allowedEnglishCharacters.Add('U');
        allowedEnglishCharacters.Add('V');
        allowedEnglishCharacters.Add('W');
        allowedEnglishCharacters.Add('X');
        allowedEnglishCharacters.Add('Y');
        allowedEnglishCharacters.Add('Z');
        allowedEnglishCharacters.Add('a');
        allowedEnglishCharacters.Add('b');
        allowedEnglishCharacters.Add('c');
        allowedEnglishCharacters.Add('d');
        allowedEnglishCharacters.Add('e');
        allowedEnglishCharacters.Add('f');
        allowedEnglishCharacters.Add('g');
        allowedEnglishCharacters.Add('h');
        allowedEnglishCharacters.Add('i');
        allowedEnglishCharacters.Add('j');
        allowedEnglishCharacters.Add('k');
        allowedEnglishCharacters.Add('l');
        allowedEnglishCharacters.Add('m');
        allowedEnglishCharacters.Add('n');
        allowedEnglishCharacters.Add('o');
        allowedEnglishCharacters.Add('p');
        allowedEnglishCharacters.Add('q');
        allowedEnglishCharacters.Add('r');
        allowedEnglishCharacters.Add('s');
        allowedEnglishCharacters.Add('t');
        allowedEnglishCharacters.Add('u');
        allowedEnglishCharacters.Add('v');
        allowedEnglishCharacters.Add('w');
        allowedEnglishCharacters.Add('x');
        allowedEnglishCharacters.Add('y');
        allowedEnglishCharacters.Add('z');
        //Numbers
        allowedEnglishCharacters.Add('1');
        allowedEnglishCharacters.Add('2');
        allowedEnglishCharacters.Add('3');
        allowedEnglishCharacters.Add('4');
        allowedEnglishCharacters.Add('5');
        allowedEnglishCharacters.Add('6');
        allowedEnglishCharacters.Add('7');
        allowedEnglishCharacters.Add('8');
        allowedEnglishCharacters.Add('9');
        allowedEnglishCharacters.Add('0');
        //Symbols
        allowedEnglishCharacters.Add('!');
        allowedEnglishCharacters.Add('@');
        allowedEnglishCharacters.Add('#');
        allowedEnglishCharacters.Add('$');
        allowedEnglishCharacters.Add('%');
        allowedEnglishCharacters.Add('^');
        allowedEnglishCharacters.Add('-');
        allowedEnglishCharacters.Add('+');
        allowedEnglishCharacters.Add('_');
        allowedEnglishCharacters.Add('=');
    }
    /// <summary>
    /// Runs once, after OnEnable. The waits are created before RequestCooldown starts, because the
    /// loop yields oneMinWait at once. Startup mode then only fetches the Animator; the normal
    /// screen re-verifies a donor and fills the panel.
    /// </summary>
    void Start()
    {
        // A donor ("$" rank) does not get the claim button.
        if (AccountInfo.rank == "$")
        {
            claimDonorButton.SetActive(false);
        }
        tenSecWait = new WaitForSeconds(10);
        oneSecWait = new WaitForSeconds(1);

        oneMinWait = new WaitForSeconds(60);
        // The cooldown loop lives as long as this GameObject stays active. Start runs only once,
        // so nothing in this class restarts the loop after a deactivation.
        StartCoroutine(RequestCooldown());
        //If on the startup page, don't show account info, and allow the account to be edited
        if (startup)
        {
            startupAnimator = GetComponent<Animator>();
        }
        //Show the account info
        else
        {
            //Refetch the VIP status from itch.io if the user is a VIP
            if (AccountInfo.rank == "$")
            {
                // An existing donor is re-verified against itch.io on each normal load. If none of
                // the three games has a key for the email, the chain downgrades the account.
                StartCoroutine(CheckVIPValidity("https://itch.io/api/1/INSERTITCHAPIKEYHERE/game/XXXXXXX/download_keys?email=" + AccountInfo.email, false));
            }
            // Suppresses the "preference applied" notification of the next successful Logout or
            // RememberMe, and that reply clears the flag again.
            dontShowNotif = true;
            ShowInfo();
        }
    }
    /// <summary>
    /// Entry point for claiming donor status: starts the same three-game chain that Start uses,
    /// beginning with the first game and bundle false.
    /// </summary>
    public void CheckForVIPValidity()
    {
        StartCoroutine(CheckVIPValidity("https://itch.io/api/1/INSERTITCHAPIKEYHERE/game/XXXXXXX/download_keys?email=" + AccountInfo.email, false));
    }
    /// <summary>
    /// Asks itch.io whether AccountInfo.email has a download key, one game per call. A reply
    /// containing a download_key object makes a non-donor a donor and starts UpgradeToDonor. On a
    /// miss, a call with bundle false moves on: from the first game's query to the second, then
    /// from the second to the third with bundle true. Only a miss in that third call counts as no
    /// donation. Example: a key under the second game ends the chain at call two and upgrades a
    /// rank "0" account.
    /// </summary>
    IEnumerator CheckVIPValidity(string link, bool bundle)
    {
        // The loading panel stays up across the whole chain. Only a hit, the final miss or giving
        // up after retries hides it.
        UIStuff.loadingState.text = "Checking for Validity...";
        UIStuff.loadingPanel.SetActive(true);
        // The using block disposes the request when this call finishes, after any retry it started
        // has already sent its own request.
        using (UnityWebRequest currentRequest = UnityWebRequest.Get(link))
        {
            yield return currentRequest.SendWebRequest();
            // A null error counts as a completed lookup. It zeroes the shared retry counter even
            // when the body then leads to the no-donation path.
            if (currentRequest.error == null)
            {
                retries = 0;
                // Matched as raw text, so the JSON must contain this exact key-and-brace sequence
                // with no whitespace inside it.
                if (currentRequest.downloadHandler.text.Contains("{\"download_key\":{"))
                {
                    // Only a change of status reaches the server: an existing donor with a key
                    // causes no request. The local rank is set before UpgradeToDonor replies.
                    if (AccountInfo.rank != "$")
                    {
                        AccountInfo.rank = "$";
                        //Upgrade to donor on server
                        StartCoroutine(UpgradeToDonor());
                    }
                    // A hit ends the chain here, and later games are not queried.
                    UIStuff.loadingPanel.SetActive(false);
                }
                else if (!bundle)
                {
                    // The link string is the only record of which step this is. Any query other
                    // than the second game's moves on to the second game.
                    if (link != "https://itch.io/api/1/INSERTITCHAPIKEYHERE/game/YYYYYYY/download_keys?email=" + AccountInfo.email)
                    {
                        StartCoroutine(CheckVIPValidity("https://itch.io/api/1/INSERTITCHAPIKEYHERE/game/YYYYYYY/download_keys?email=" + AccountInfo.email, false));
                    }
                    else if (link != "https://itch.io/api/1/INSERTITCHAPIKEYHERE/game/ZZZZZZZ/download_keys?email=" + AccountInfo.email)
                    {
                        // Reached from the second game's query. bundle true marks this as the
                        // final step, so a miss here ends the chain.
                        StartCoroutine(CheckVIPValidity("https://itch.io/api/1/INSERTITCHAPIKEYHERE/game/ZZZZZZZ/download_keys?email=" + AccountInfo.email, true));
                    }
                }
                else
                {
                    UIStuff.loadingPanel.SetActive(false);
                    // A non-donor with no key just sees the error; only a current donor is
                    // downgraded, locally first and then through DowngradeFromDonor.
                    if (AccountInfo.rank == "$")
                    {
                        AccountInfo.rank = "0";
                        //Downgrade to 0 on server
                        StartCoroutine(DowngradeFromDonor());
                    }
                    UIStuff.ShowError("No Donation Found", "There are no donations on itch.io linked to your email. Please make sure the same email address you used for payment is linked to your Melvarel account, restart the game and try again.");
                }
            }
            else
            {
                // The give-up path hides the panel but leaves the rank unchanged, so a network
                // outage here never downgrades an account.
                if (retries > 10)
                {
                    retries = 0;
                    UIStuff.loadingPanel.SetActive(false);
                    UIStuff.ShowNotification(LangStrings.errorFailedNetworkOperationAfterTenTries);
                }
                else
                {
                    // The retry reuses the same link and bundle flag, so the chain resumes at the
                    // step that failed. The new call runs up to its first yield before retries++
                    // executes.
                    yield return oneSecWait;
                    StartCoroutine(CheckVIPValidity(link, bundle));
                    retries++;
                }
            }
        }
    }
    /// <summary>
    /// Copies AccountInfo into the display widgets and the auto-login toggle. It is called from
    /// Start and after most successful server replies, so it is also where the Pro promotion check
    /// runs.
    /// </summary>
    void ShowInfo()
    {
        //Set everything for the user
        if (saveAndLoad.LoadLoginInfo()[1] == "True")
        {
            // Only the exact text "True" at index 1 turns the toggle on. "true" or an empty value
            // take the else branch.
            autoLogin.isOn = true;
        }
        else
        {
            autoLogin.isOn = false;
        }
        displayUsername.text = AccountInfo.username;
        // An empty email keeps whatever displayEmail already shows and leaves the alert visible.
        if (!string.IsNullOrEmpty(AccountInfo.email))
        {
            displayEmail.text = AccountInfo.email;
            emailAlert.SetActive(false);
        }
        displayEditDate.text = AccountInfo.edit_date;
        displayCreationDate.text = AccountInfo.creation_date;
        // The stored picture index must lie within profilePics. An out-of-range value throws here,
        // before the Pro check below.
        profilePictureImage.sprite = profilePics[AccountInfo.profilePicture];
        // Promotes once the raw rank is 10,000,000 or more: 9,999,999 stays as it is, while
        // 10,000,000 starts UpgradeToPro. The rank is set locally first, so the ShowInfo call that
        // UpgradeToPro makes on success finds "PRO" and does not start a second upgrade.
        if ((AccountInfo.rank != "PRO") && (AccountInfo.rankRaw >= 10000000))
        {
            AccountInfo.rank = "PRO";
            StartCoroutine(UpgradeToPro());
        }
    }
    /// <summary>
    /// Handler for the auto-login toggle: stores the preference with a device ID, then reports it
    /// to the server. Turning auto-login off runs Logout, whose success shuts down the network
    /// runner and quits the application. Turning it on runs RememberMe, which only refreshes the
    /// panel.
    /// </summary>
    public void AutoLoginChanged()
    {
        string loginDeviceID;
        // Both branches hash the device identifier plus a fixed suffix with a fixed salt, so the
        // same identifier always yields the same string. Unlike the coroutines, this ID ignores
        // startup mode and debug builds.
        if (Application.platform != RuntimePlatform.Android)
        {
            loginDeviceID = Crypter.Blowfish.Crypt(SystemInfo.deviceUniqueIdentifier + "DEVICE_ID_PEPPER_PLACEHOLDER", "$2a$07$REPLACEWITHDEVICESALTx");
        }
        else
        { loginDeviceID = Crypter.Blowfish.Crypt(SystemInfo.deviceUniqueIdentifier + "DEVICE_ID_PEPPER_PLACEHOLDER", "$2a$07$REPLACEWITHDEVICESALTx"); }
        // The preference is stored locally before the server is told, so it stays saved even if
        // the request below later fails.
        saveAndLoad.SaveAutoLoginInfo(autoLogin.isOn, loginDeviceID);
        if (!autoLogin.isOn)
        {
            StartCoroutine(Logout());
        }
        else
        {
            StartCoroutine(RememberMe());
        }
    }
    /// <summary>
    /// Asks for confirmation first. Only a Yes starts Logout, which quits the application on
    /// success.
    /// </summary>
    public void LogMeout()
    {
        UIStuff.ShowYesNoPanel(LangStrings.promptLogoutTitle, LangStrings.promptLogoutText, () =>
        {
            StartCoroutine(Logout());
        });
    }
    /// <summary>
    /// Posts the account id, device ID and token to the logout endpoint. On a "Success!" reply it
    /// refreshes AccountInfo from the reply. If the account is not banned, it then updates the
    /// panels, shuts down CommonVars.netRunner and quits the application. A ban reply shows the
    /// appeal or the ban message, and the game keeps running.
    /// </summary>
    IEnumerator Logout()
    {
        UIStuff.loadingPanel.SetActive(true);
        UIStuff.loadingState.text = "Saving Autologin Preference...";
        string loginDeviceID;
        // Device-ID rules shared by every posting coroutine except ResetCodeCheckStart. Startup
        // mode sends the literal "startup". Debug builds outside the Windows editor hash the
        // upper-cased username, so that ID follows the account across machines and ignores the
        // case of the name. Every other build hashes the device identifier, as AutoLoginChanged
        // does.
        if (startup)
        {
            loginDeviceID = "startup";
        }
        else
        {
            if (Debug.isDebugBuild && Application.platform != RuntimePlatform.WindowsEditor)
            {
                //In debug builds outside the Windows editor, use a username-based device id
                loginDeviceID = Crypter.Blowfish.Crypt(AccountInfo.username.ToUpper() + "DEBUG_ID_PEPPER_PLACEHOLDER", "$2a$10$REPLACEWITHACCOUNTSALT");
            }
            else if (Application.platform != RuntimePlatform.Android)
            {
                //If not on android, get device description
                loginDeviceID = Crypter.Blowfish.Crypt(SystemInfo.deviceUniqueIdentifier + "DEVICE_ID_PEPPER_PLACEHOLDER", "$2a$07$REPLACEWITHDEVICESALTx");
            }
            else
            {
                //If on android, get device description
                loginDeviceID = Crypter.Blowfish.Crypt(SystemInfo.deviceUniqueIdentifier + "DEVICE_ID_PEPPER_PLACEHOLDER", "$2a$07$REPLACEWITHDEVICESALTx");
            }

        }
        // Logout's form holds id, device ID and a fixed token. These three appear in every posting
        // form except ResetCodeCheckStart's, which keeps only the token and sends username, code
        // and email instead.
        currentForm = new WWWForm();
        currentForm.AddField("id", AccountInfo.id);
        currentForm.AddField("device_id", loginDeviceID);
        currentForm.AddField("token", "API_TOKEN_PLACEHOLDER");
        using (UnityWebRequest currentRequest = UnityWebRequest.Post("https://accounts.example/id/logout.php", currentForm))
        {
            yield return currentRequest.SendWebRequest();
            yield return new WaitUntil(() => currentRequest.isDone);
            if (currentRequest.result == UnityWebRequest.Result.Success)
            {
                // The loading panel is hidden before the body is examined, so every reply, a ban
                // included, ends with it closed. Only the successful logout path reopens it, to
                // say goodbye.
                UIStuff.loadingPanel.SetActive(false);
                retries = 0;
                if (currentRequest.downloadHandler.text == "Error 404: Page Not Found!")
                {
                    UIStuff.ShowError(LangStrings.errorUnknownTitle, LangStrings.errorUnknownMessage);
                }
                else if (currentRequest.downloadHandler.text.Contains("Success!"))
                {
                    // Reply layout: fields separated by '|', with the id at 1, username at 2,
                    // email at 3, ban reason at 4 and edit date at 5, as in
                    // "Success!|42|Name|mail|reason|stamp". A reply with fewer than six fields
                    // throws on these indexes. The rank, picture and creation date are not read
                    // from it.
                    string[] infoReceived = currentRequest.downloadHandler.text.Split('|');
                    AccountInfo.id = infoReceived[1];
                    AccountInfo.username = infoReceived[2];
                    AccountInfo.email = infoReceived[3];
                    AccountInfo.edit_date = infoReceived[5];
                    // True when field 4 holds any text, that is, a ban reason.
                    // "Success!|42|Name|mail||stamp" gives an empty field 4 and takes the else
                    // branch. An empty reason leaves any earlier AccountInfo.banned value in
                    // place.
                    if (!string.IsNullOrEmpty(infoReceived[4]) || infoReceived[4] != "")
                    {
                        AccountInfo.banned = infoReceived[4];
                        // Only a "Bad Username" ban in the Menu scene opens the appeal.
                        // FindObjectOfType with true also finds the inactive Appeal object, which
                        // is then activated. Other bans show the reason followed by a closing
                        // rich-text color tag.
                        if (SceneManager.GetActiveScene().name == "Menu" && AccountInfo.banned == "Bad Username")
                        {
                            FindObjectOfType<Appeal>(true).gameObject.SetActive(true);
                        }
                        else
                        {
                            UIStuff.ShowError(LangStrings.errorBanTitle, LangStrings.errorBanMessage + AccountInfo.banned + "</color>");
                        }
                    }
                    else
                    {
                        // DisplayAccountInfo is optional in the scene. When one is present, it is
                        // refreshed before this panel.
                        if (FindObjectOfType<DisplayAccountInfo>())
                        {
                            FindObjectOfType<DisplayAccountInfo>().UpdateInfo();
                        }
                        ShowInfo();
                        if (!dontShowNotif)
                        {
                            UIStuff.ShowNotification("Autologin preference applied successfully.");
                        }
                        else
                        {
                            dontShowNotif = false;
                        }
                        // Reached only for a successful, unbanned logout. The runner is shut down
                        // and the loading panel reopens with a farewell text while the application
                        // quits.
                        CommonVars.netRunner.Shutdown();
                        UIStuff.loadingState.text = "Goodbye...";
                        UIStuff.loadingPanel.SetActive(true);
                        Application.Quit();
                    }
                }
                else
                {
                    // Any other body, such as a server message not matched above, is shown as an
                    // unknown error and logged in full.
                    UIStuff.ShowError(LangStrings.errorUnknownTitle, LangStrings.errorUnknownMessage);
                    Debug.LogError("Error: " + currentRequest.downloadHandler.text);
                }
            }
            else
            {
                // Besides the notification, giving up also passes the failed request to
                // UIStuff.ReportUWRError.
                if (retries > 10)
                {
                    retries = 0;
                    UIStuff.loadingPanel.SetActive(false);
                    UIStuff.ShowNotification(LangStrings.errorFailedNetworkOperationAfterTenTries);
                    UIStuff.ReportUWRError(currentRequest);
                }
                else
                {
                    retries++;
                    yield return oneSecWait;
                    StartCoroutine(Logout());
                }
            }
        }
    }

    /// <summary>
    /// Set by Start on the normal screen. Logout and RememberMe check it on success to skip one
    /// "preference applied" notification, then clear it.
    /// </summary>
    bool dontShowNotif;

    /// <summary>
    /// Same request and reply handling as Logout, but against the remember-me endpoint. A
    /// successful, unbanned reply only refreshes the panels and notifies, and the game keeps
    /// running.
    /// </summary>
    IEnumerator RememberMe()
    {
        UIStuff.loadingPanel.SetActive(true);
        UIStuff.loadingState.text = "Saving Autologin Preference...";
        string loginDeviceID;
        // Built by the same rules as in Logout, so for one build and device the server sees the
        // same ID at remember-me as at logout.
        if (startup)
        {
            loginDeviceID = "startup";
        }
        else
        {
            if (Debug.isDebugBuild && Application.platform != RuntimePlatform.WindowsEditor)
            {
                //In debug builds outside the Windows editor, use a username-based device id
                loginDeviceID = Crypter.Blowfish.Crypt(AccountInfo.username.ToUpper() + "DEBUG_ID_PEPPER_PLACEHOLDER", "$2a$10$REPLACEWITHACCOUNTSALT");
            }
            else if (Application.platform != RuntimePlatform.Android)
            {
                //If not on android, get device description
                loginDeviceID = Crypter.Blowfish.Crypt(SystemInfo.deviceUniqueIdentifier + "DEVICE_ID_PEPPER_PLACEHOLDER", "$2a$07$REPLACEWITHDEVICESALTx");
            }
            else
            {
                //If on android, get device description
                loginDeviceID = Crypter.Blowfish.Crypt(SystemInfo.deviceUniqueIdentifier + "DEVICE_ID_PEPPER_PLACEHOLDER", "$2a$07$REPLACEWITHDEVICESALTx");
            }
        }
        currentForm = new WWWForm();
        currentForm.AddField("id", AccountInfo.id);
        currentForm.AddField("device_id", loginDeviceID);
        currentForm.AddField("token", "API_TOKEN_PLACEHOLDER");
        using (UnityWebRequest currentRequest = UnityWebRequest.Post("https://accounts.example/id/rememberme.php", currentForm))
        {
            yield return currentRequest.SendWebRequest();
            yield return new WaitUntil(() => currentRequest.isDone);
            if (currentRequest.result == UnityWebRequest.Result.Success)
            {
                UIStuff.loadingPanel.SetActive(false);
                retries = 0;
                if (currentRequest.downloadHandler.text == "Error 404: Page Not Found!")
                {
                    UIStuff.ShowError(LangStrings.errorUnknownTitle, LangStrings.errorUnknownMessage);
                }
                else if (currentRequest.downloadHandler.text.Contains("Success!"))
                {
                    string[] infoReceived = currentRequest.downloadHandler.text.Split('|');
                    AccountInfo.id = infoReceived[1];
                    AccountInfo.username = infoReceived[2];
                    AccountInfo.email = infoReceived[3];
                    AccountInfo.edit_date = infoReceived[5];
                    if (!string.IsNullOrEmpty(infoReceived[4]) || infoReceived[4] != "")
                    {
                        AccountInfo.banned = infoReceived[4];
                        if (SceneManager.GetActiveScene().name == "Menu" && AccountInfo.banned == "Bad Username")
                        {
                            FindObjectOfType<Appeal>(true).gameObject.SetActive(true);
                        }
                        else
                        {
                            UIStuff.ShowError(LangStrings.errorBanTitle, LangStrings.errorBanMessage + AccountInfo.banned + "</color>");
                        }
                    }
                    else
                    {
                        if (FindObjectOfType<DisplayAccountInfo>())
                        {
                            FindObjectOfType<DisplayAccountInfo>().UpdateInfo();
                        }
                        ShowInfo();
                        if (!dontShowNotif)
                        {
                            UIStuff.ShowNotification("Autologin preference applied successfully.");
                        }
                        else
                        {
                            dontShowNotif = false;
                        }
                    }
                }
                else
                {
                    UIStuff.ShowError(LangStrings.errorUnknownTitle, LangStrings.errorUnknownMessage);
                    Debug.LogError("Error: " + currentRequest.downloadHandler.text);
                }
            }
            else
            {
                if (retries > 10)
                {
                    retries = 0;
                    UIStuff.loadingPanel.SetActive(false);
                    UIStuff.ShowNotification(LangStrings.errorFailedNetworkOperationAfterTenTries);
                    UIStuff.ReportUWRError(currentRequest);
                }
                else
                {
                    retries++;
                    yield return oneSecWait;
                    StartCoroutine(RememberMe());
                }
            }
        }
    }

    /// <summary>
    /// Applies the picture locally first, then sends it. The sprite and AccountInfo.profilePicture
    /// stay changed even if the server refuses or the retries run out. The index must be within
    /// profilePics.
    /// </summary>
    public void SetPFPIndexTo(int index)
    {
        AccountInfo.profilePicture = index;
        profilePictureImage.sprite = profilePics[index];
        StartCoroutine(ApplyProfilePicture());
    }

    /// <summary>
    /// Gates an account edit in a fixed order: the ban check, then the admin or moderator check,
    /// then the per-minute budget, then the field checks, and finally EditStart. After the loading
    /// panel is shown, each refusal hides it and returns without posting.
    /// </summary>
    public void Edit()
    {
        // A stored ban reason blocks editing. "Bad Username" in the Menu scene opens the appeal
        // instead of the error.
        if (!string.IsNullOrEmpty(AccountInfo.banned))
        {
            if (SceneManager.GetActiveScene().name == "Menu" && AccountInfo.banned == "Bad Username")
            {
                FindObjectOfType<Appeal>(true).gameObject.SetActive(true);
            }
            else
            {
                UIStuff.ShowError(LangStrings.errorBanTitle, LangStrings.errorBanMessage + AccountInfo.banned + "</color>");
            }
        }
        else if (AccountInfo.rank == "A" || AccountInfo.isMod)
        {
            // Rank "A" or the moderator flag blocks every edit, startup mode included, because
            // this test comes before the startup branch.
            UIStuff.ShowError("Admin or Moderator Restriction", "Admins and moderators cannot edit their account. Please contact Tobin on Discord to change your account information.");
        }
        else
        {
            // The loading panel opens before the budget and field checks, so each refusal below
            // must hide it again.
            UIStuff.loadingPanel.SetActive(true);
            UIStuff.loadingState.text = "Editing Account...";
            if (requestNumber > maximumNumberOfRequests)
            {
                UIStuff.ShowError(LangStrings.errorTooManyRequestsTitle, LangStrings.errorTooManyRequestsText);
                UIStuff.loadingPanel.SetActive(false);
            }
            else
            {
                // The slot is taken before the field checks, so an edit that is refused locally
                // still uses one of the 21 requests in the window.
                requestNumber++;
                if (!startup)
                {
                    // Every character of the new username must be in the whitelist. An empty
                    // username passes this loop and is left to the emptiness checks below.
                    string filteredUsername = newUsername.text;
                    for (int x = 0; x < filteredUsername.Length; x++)
                    {
                        char indivChar = filteredUsername[x];
                        if (!allowedEnglishCharacters.Contains(indivChar))
                        {
                            UIStuff.ShowNotification(LangStrings.errorIllegalUsername);
                            UIStuff.loadingPanel.SetActive(false);
                            return;
                        }
                    }
                    // There is nothing to send when all three fields are empty.
                    if (newUsername.text == "" && newPassword.text == "" && newEmail.text == "")
                    {
                        UIStuff.ShowNotification(LangStrings.notifNothingToEdit);
                        UIStuff.loadingPanel.SetActive(false);
                        return;
                    }
                    else
                    {
                        //Check if username is too short
                        if (newUsername.text != "" && newUsername.text.Length <= 2)
                        {
                            // A username of one or two characters is refused: "ab" stops here,
                            // "abc" goes on.
                            UIStuff.ShowNotification(LangStrings.errorUsernameTooShort);
                            UIStuff.loadingPanel.SetActive(false);
                            return;
                        }
                        if (newPassword.text != "" && newPassword.text.Length < 8)
                        {
                            UIStuff.ShowNotification(LangStrings.errorPasswordTooShort);
                            UIStuff.loadingPanel.SetActive(false);
                            return;
                        }
                        if (newEmail.text != "" && newEmail.text.Length <= 6)
                        {
                            UIStuff.ShowNotification(LangStrings.errorEmailTooShort);
                            UIStuff.loadingPanel.SetActive(false);
                            return;
                        }
                        if (newEmail.text.Contains("#") || newEmail.text.Contains("\"") || newEmail.text.Contains("'") || newEmail.text.Contains("\\") || newEmail.text.Contains("&") || newEmail.text.Contains("|"))
                        {
                            UIStuff.ShowNotification(LangStrings.errorEmailContainsIllegalCharacters);
                            UIStuff.loadingPanel.SetActive(false);
                            return;
                        }
                    }
                    // Every check has passed, and requestNumber already counts this edit.
                    StartCoroutine(EditStart());
                }
                else
                {
                    // Startup mode checks only the password and requires one: an empty field has
                    // length 0, which is under 8, so it is refused.
                    if (newPassword.text.Length < 8)
                    {
                        UIStuff.ShowNotification(LangStrings.errorPasswordTooShort);
                        UIStuff.loadingPanel.SetActive(false);
                    }
                    else
                    {
                        StartCoroutine(EditStart());
                    }
                }
            }
        }
    }

    /// <summary>
    /// Appends the clipboard text to what the field already holds, dropping spaces only. Pasting
    /// "AB1 2C3" into an empty field gives "AB12C3". Existing text is kept, and tabs or newlines
    /// are not removed.
    /// </summary>
    public void PasteIntoResetCode()
    {
        //Get copied text
        string copiedText = GUIUtility.systemCopyBuffer;
        //Filter out the spaces
        for (int x = 0; x < copiedText.Length; x++)
        {
            char indivChar = copiedText[x];
            if (indivChar != ' ')
            {
                resetCode.text += indivChar;
            }
        }
    }

    /// <summary>
    /// Upper-cases the code in place, using the current culture's casing rules.
    /// </summary>
    public void MakeResetCodeAllCaps()
    {
        resetCode.text = resetCode.text.ToUpper();
    }

    /// <summary>
    /// Posts the picture index chosen in SetPFPIndexTo, with the usual device ID, to the picture
    /// endpoint. Success refreshes both panels and shows the "changes applied" notification.
    /// </summary>
    private IEnumerator ApplyProfilePicture()
    {
        UIStuff.loadingPanel.SetActive(true);
        UIStuff.loadingState.text = "Submitting profile picture...";
        string loginDeviceID;
        if (startup)
        {
            loginDeviceID = "startup";
        }
        else
        {
            if (Debug.isDebugBuild && Application.platform != RuntimePlatform.WindowsEditor)
            {
                //In debug builds outside the Windows editor, use a username-based device id
                loginDeviceID = Crypter.Blowfish.Crypt(AccountInfo.username.ToUpper() + "DEBUG_ID_PEPPER_PLACEHOLDER", "$2a$10$REPLACEWITHACCOUNTSALT");
            }
            else if (Application.platform != RuntimePlatform.Android)
            {
                //If not on android, get device description
                loginDeviceID = Crypter.Blowfish.Crypt(SystemInfo.deviceUniqueIdentifier + "DEVICE_ID_PEPPER_PLACEHOLDER", "$2a$07$REPLACEWITHDEVICESALTx");
            }
            else
            {
                //If on android, get device description
                loginDeviceID = Crypter.Blowfish.Crypt(SystemInfo.deviceUniqueIdentifier + "DEVICE_ID_PEPPER_PLACEHOLDER", "$2a$07$REPLACEWITHDEVICESALTx");
            }
        }
        currentForm = new WWWForm();
        currentForm.AddField("id", AccountInfo.id);
        currentForm.AddField("device_id", loginDeviceID);
        // In startup mode the picture field is sent empty instead of the index.
        currentForm.AddField("profile_picture", startup ? "" : AccountInfo.profilePicture.ToString());
        currentForm.AddField("token", "API_TOKEN_PLACEHOLDER");
        using (UnityWebRequest currentRequest = UnityWebRequest.Post("https://accounts.example/id/edit-pfp.php", currentForm))
        {
            yield return currentRequest.SendWebRequest();
            yield return new WaitUntil(() => currentRequest.isDone);
            if (currentRequest.result == UnityWebRequest.Result.Success)
            {
                UIStuff.loadingPanel.SetActive(false);
                retries = 0;
                // The whole body is compared exactly, and anything unlisted falls to default.
                // There, a body containing "Success!" anywhere counts as success, and the rest is
                // logged as an unknown error. ApplyProfilePicture, UpgradeToPro, UpgradeToDonor,
                // DowngradeFromDonor and EditStart each carry their own copy of this switch, so
                // changing how one reply is handled means repeating the change in each.
                switch (currentRequest.downloadHandler.text)
                {
                    case "Error 404: Page Not Found!":
                        UIStuff.ShowError(LangStrings.errorUnknownTitle, LangStrings.errorUnknownMessage);
                        break;
                    case "Username already exists!":
                        UIStuff.ShowNotification(LangStrings.errorUsernameTaken);
                        break;
                    case "Username was banned!":
                        UIStuff.ShowNotification(LangStrings.errorUsernameBanned);
                        break;
                    case "Email already exists!":
                        UIStuff.ShowError(LangStrings.errorEmailExistsTitle, LangStrings.errorEmailExistsText);
                        break;
                    case "A Code is already sent!":
                        UIStuff.ShowError(LangStrings.errorCodeAlreadySentTitle, LangStrings.errorCodeAlreadySentText);
                        // This reply also opens the code panel, so the code that was already sent
                        // can be entered there.
                        resetCodePanel.SetActive(true);
                        break;
                    case "Failed to send email!":
                        UIStuff.ShowError(LangStrings.errorSendingEmailTitle, LangStrings.errorSendingEmailText);
                        break;
                    case "Logged out!":
                        UIStuff.ShowError(LangStrings.errorLoggedOutTitle, LangStrings.errorLoggedOutMessage);
                        // After a "Logged out!" reply, the shared auth values get a "password"
                        // parameter with a fixed value.
                        AccountInfo.authValues.AddAuthParameter("password", "wrong");
                        break;
                    default:
                        if (currentRequest.downloadHandler.text.Contains("Success!"))
                        {
                            // Same reply layout as in Logout. An unbanned success refreshes both
                            // panels and confirms the change.
                            string[] infoReceived = currentRequest.downloadHandler.text.Split('|');
                            AccountInfo.id = infoReceived[1];
                            AccountInfo.username = infoReceived[2];
                            AccountInfo.email = infoReceived[3];
                            AccountInfo.edit_date = infoReceived[5];
                            if (!string.IsNullOrEmpty(infoReceived[4]) || infoReceived[4] != "")
                            {
                                AccountInfo.banned = infoReceived[4];
                                if (SceneManager.GetActiveScene().name == "Menu" && AccountInfo.banned == "Bad Username")
                                {
                                    FindObjectOfType<Appeal>(true).gameObject.SetActive(true);
                                }
                                else
                                {
                                    UIStuff.ShowError(LangStrings.errorBanTitle, LangStrings.errorBanMessage + AccountInfo.banned + "</color>");
                                }
                            }
                            else
                            {
                                if (FindObjectOfType<DisplayAccountInfo>())
                                {
                                    FindObjectOfType<DisplayAccountInfo>().UpdateInfo();
                                }
                                ShowInfo();
                                UIStuff.ShowNotification(LangStrings.notifChangesAppliedSuccessfully);
                            }
                        }
                        else
                        {
                            UIStuff.ShowError(LangStrings.errorUnknownTitle, LangStrings.errorUnknownMessage);
                            Debug.LogError("Error: " + currentRequest.downloadHandler.text);
                        }
                        break;
                }
            }
            else
            {
                if (retries > 10)
                {
                    retries = 0;
                    UIStuff.loadingPanel.SetActive(false);
                    UIStuff.ShowNotification(LangStrings.errorFailedNetworkOperationAfterTenTries);
                    UIStuff.ReportUWRError(currentRequest);
                }
                else
                {
                    retries++;
                    yield return oneSecWait;
                    StartCoroutine(ApplyProfilePicture());
                }
            }
        }
    }

    /// <summary>
    /// Started by ShowInfo once rankRaw reaches the threshold. Posts id, device ID and game name to
    /// the Pro endpoint. Success refreshes the panels, where ShowInfo now sees rank "PRO", and
    /// shows the Pro message in the error dialog. The rank itself is not taken from the reply.
    /// </summary>
    IEnumerator UpgradeToPro()
    {
        UIStuff.loadingPanel.SetActive(true);
        UIStuff.loadingState.text = "Upgrading account to Pro...";
        string loginDeviceID;
        if (startup)
        {
            loginDeviceID = "startup";
        }
        else
        {
            if (Debug.isDebugBuild && Application.platform != RuntimePlatform.WindowsEditor)
            {
                //In debug builds outside the Windows editor, use a username-based device id
                loginDeviceID = Crypter.Blowfish.Crypt(AccountInfo.username.ToUpper() + "DEBUG_ID_PEPPER_PLACEHOLDER", "$2a$10$REPLACEWITHACCOUNTSALT");
            }
            else if (Application.platform != RuntimePlatform.Android)
            {
                //If not on android, get device description
                loginDeviceID = Crypter.Blowfish.Crypt(SystemInfo.deviceUniqueIdentifier + "DEVICE_ID_PEPPER_PLACEHOLDER", "$2a$07$REPLACEWITHDEVICESALTx");
            }
            else
            {
                //If on android, get device description
                loginDeviceID = Crypter.Blowfish.Crypt(SystemInfo.deviceUniqueIdentifier + "DEVICE_ID_PEPPER_PLACEHOLDER", "$2a$07$REPLACEWITHDEVICESALTx");
            }
        }
        currentForm = new WWWForm();
        currentForm.AddField("id", AccountInfo.id);
        currentForm.AddField("device_id", loginDeviceID);
        currentForm.AddField("game_name", gameName);
        currentForm.AddField("token", "API_TOKEN_PLACEHOLDER");
        using (UnityWebRequest currentRequest = UnityWebRequest.Post("https://accounts.example/id/upgrade-to-pro.php", currentForm))
        {
            yield return currentRequest.SendWebRequest();
            yield return new WaitUntil(() => currentRequest.isDone);
            if (currentRequest.result == UnityWebRequest.Result.Success)
            {
                UIStuff.loadingPanel.SetActive(false);
                retries = 0;
                switch (currentRequest.downloadHandler.text)
                {
                    case "Error 404: Page Not Found!":
                        UIStuff.ShowError(LangStrings.errorUnknownTitle, LangStrings.errorUnknownMessage);
                        break;
                    case "Username already exists!":
                        UIStuff.ShowNotification(LangStrings.errorUsernameTaken);
                        break;
                    case "Username was banned!":
                        UIStuff.ShowNotification(LangStrings.errorUsernameBanned);
                        break;
                    case "Email already exists!":
                        UIStuff.ShowError(LangStrings.errorEmailExistsTitle, LangStrings.errorEmailExistsText);
                        break;
                    case "A Code is already sent!":
                        UIStuff.ShowError(LangStrings.errorCodeAlreadySentTitle, LangStrings.errorCodeAlreadySentText);
                        resetCodePanel.SetActive(true);
                        break;
                    case "Failed to send email!":
                        UIStuff.ShowError(LangStrings.errorSendingEmailTitle, LangStrings.errorSendingEmailText);
                        break;
                    case "Logged out!":
                        UIStuff.ShowError(LangStrings.errorLoggedOutTitle, LangStrings.errorLoggedOutMessage);
                        AccountInfo.authValues.AddAuthParameter("password", "wrong");
                        break;
                    default:
                        if (currentRequest.downloadHandler.text.Contains("Success!"))
                        {
                            string[] infoReceived = currentRequest.downloadHandler.text.Split('|');
                            AccountInfo.id = infoReceived[1];
                            AccountInfo.username = infoReceived[2];
                            AccountInfo.email = infoReceived[3];
                            AccountInfo.edit_date = infoReceived[5];
                            if (!string.IsNullOrEmpty(infoReceived[4]) || infoReceived[4] != "")
                            {
                                AccountInfo.banned = infoReceived[4];
                                if (SceneManager.GetActiveScene().name == "Menu" && AccountInfo.banned == "Bad Username")
                                {
                                    FindObjectOfType<Appeal>(true).gameObject.SetActive(true);
                                }
                                else
                                {
                                    UIStuff.ShowError(LangStrings.errorBanTitle, LangStrings.errorBanMessage + AccountInfo.banned + "</color>");
                                }
                            }
                            else
                            {
                                if (FindObjectOfType<DisplayAccountInfo>())
                                {
                                    FindObjectOfType<DisplayAccountInfo>().UpdateInfo();
                                }
                                ShowInfo();
                                UIStuff.ShowError(LangStrings.proAccountTitle, LangStrings.proAccountText);
                            }
                        }
                        else
                        {
                            UIStuff.ShowError(LangStrings.errorUnknownTitle, LangStrings.errorUnknownMessage);
                            Debug.LogError("Error: " + currentRequest.downloadHandler.text);
                        }
                        break;
                }
            }
            else
            {
                if (retries > 10)
                {
                    retries = 0;
                    UIStuff.loadingPanel.SetActive(false);
                    UIStuff.ShowNotification(LangStrings.errorFailedNetworkOperationAfterTenTries);
                    UIStuff.ReportUWRError(currentRequest);
                }
                else
                {
                    retries++;
                    yield return oneSecWait;
                    StartCoroutine(UpgradeToPro());
                }
            }
        }
    }

    /// <summary>
    /// Started by CheckVIPValidity when a key is found for a non-donor, and it adds the email to
    /// the usual id, device ID and game name. The local rank is already "$" when this runs, and a
    /// failed request leaves it that way.
    /// </summary>
    IEnumerator UpgradeToDonor()
    {
        UIStuff.loadingPanel.SetActive(true);
        UIStuff.loadingState.text = "Upgrading account to Donor...";
        string loginDeviceID;
        if (startup)
        {
            loginDeviceID = "startup";
        }
        else
        {
            if (Debug.isDebugBuild && Application.platform != RuntimePlatform.WindowsEditor)
            {
                //In debug builds outside the Windows editor, use a username-based device id
                loginDeviceID = Crypter.Blowfish.Crypt(AccountInfo.username.ToUpper() + "DEBUG_ID_PEPPER_PLACEHOLDER", "$2a$10$REPLACEWITHACCOUNTSALT");
            }
            else if (Application.platform != RuntimePlatform.Android)
            {
                //If not on android, get device description
                loginDeviceID = Crypter.Blowfish.Crypt(SystemInfo.deviceUniqueIdentifier + "DEVICE_ID_PEPPER_PLACEHOLDER", "$2a$07$REPLACEWITHDEVICESALTx");
            }
            else
            {
                //If on android, get device description
                loginDeviceID = Crypter.Blowfish.Crypt(SystemInfo.deviceUniqueIdentifier + "DEVICE_ID_PEPPER_PLACEHOLDER", "$2a$07$REPLACEWITHDEVICESALTx");
            }
        }
        currentForm = new WWWForm();
        currentForm.AddField("id", AccountInfo.id);
        currentForm.AddField("device_id", loginDeviceID);
        currentForm.AddField("game_name", gameName);
        // The address sent is the AccountInfo.email value that the itch.io query used.
        currentForm.AddField("email", AccountInfo.email);
        currentForm.AddField("token", "API_TOKEN_PLACEHOLDER");
        using (UnityWebRequest currentRequest = UnityWebRequest.Post("https://accounts.example/id/upgrade-to-donor.php", currentForm))
        {
            yield return currentRequest.SendWebRequest();
            yield return new WaitUntil(() => currentRequest.isDone);
            if (currentRequest.result == UnityWebRequest.Result.Success)
            {
                UIStuff.loadingPanel.SetActive(false);
                retries = 0;
                switch (currentRequest.downloadHandler.text)
                {
                    case "Error 404: Page Not Found!":
                        UIStuff.ShowError(LangStrings.errorUnknownTitle, LangStrings.errorUnknownMessage);
                        break;
                    case "Username already exists!":
                        UIStuff.ShowNotification(LangStrings.errorUsernameTaken);
                        break;
                    case "Username was banned!":
                        UIStuff.ShowNotification(LangStrings.errorUsernameBanned);
                        break;
                    case "Email already exists!":
                        UIStuff.ShowError(LangStrings.errorEmailExistsTitle, LangStrings.errorEmailExistsText);
                        break;
                    case "A Code is already sent!":
                        UIStuff.ShowError(LangStrings.errorCodeAlreadySentTitle, LangStrings.errorCodeAlreadySentText);
                        resetCodePanel.SetActive(true);
                        break;
                    case "Failed to send email!":
                        UIStuff.ShowError(LangStrings.errorSendingEmailTitle, LangStrings.errorSendingEmailText);
                        break;
                    case "Logged out!":
                        UIStuff.ShowError(LangStrings.errorLoggedOutTitle, LangStrings.errorLoggedOutMessage);
                        AccountInfo.authValues.AddAuthParameter("password", "wrong");
                        break;
                    default:
                        if (currentRequest.downloadHandler.text.Contains("Success!"))
                        {
                            string[] infoReceived = currentRequest.downloadHandler.text.Split('|');
                            AccountInfo.id = infoReceived[1];
                            AccountInfo.username = infoReceived[2];
                            AccountInfo.email = infoReceived[3];
                            AccountInfo.edit_date = infoReceived[5];
                            if (!string.IsNullOrEmpty(infoReceived[4]) || infoReceived[4] != "")
                            {
                                AccountInfo.banned = infoReceived[4];
                                if (SceneManager.GetActiveScene().name == "Menu" && AccountInfo.banned == "Bad Username")
                                {
                                    FindObjectOfType<Appeal>(true).gameObject.SetActive(true);
                                }
                                else
                                {
                                    UIStuff.ShowError(LangStrings.errorBanTitle, LangStrings.errorBanMessage + AccountInfo.banned + "</color>");
                                }
                            }
                            else
                            {
                                if (FindObjectOfType<DisplayAccountInfo>())
                                {
                                    FindObjectOfType<DisplayAccountInfo>().UpdateInfo();
                                }
                                ShowInfo();
                                UIStuff.ShowError(LangStrings.donorAccountTitle, LangStrings.donorAccountText);
                            }
                        }
                        else
                        {
                            UIStuff.ShowError(LangStrings.errorUnknownTitle, LangStrings.errorUnknownMessage);
                            Debug.LogError("Error: " + currentRequest.downloadHandler.text);
                        }
                        break;
                }
            }
            else
            {
                if (retries > 10)
                {
                    retries = 0;
                    UIStuff.loadingPanel.SetActive(false);
                    UIStuff.ShowNotification(LangStrings.errorFailedNetworkOperationAfterTenTries);
                    UIStuff.ReportUWRError(currentRequest);
                }
                else
                {
                    retries++;
                    yield return oneSecWait;
                    StartCoroutine(UpgradeToDonor());
                }
            }
        }
    }

    /// <summary>
    /// Counterpart started after the final itch.io miss for a donor, when the local rank is already
    /// "0". Success only refreshes the panels with no dialog, because CheckVIPValidity has just
    /// shown its no-donation error.
    /// </summary>
    IEnumerator DowngradeFromDonor()
    {
        UIStuff.loadingPanel.SetActive(true);
        UIStuff.loadingState.text = "Downgrading account...";
        string loginDeviceID;
        if (startup)
        {
            loginDeviceID = "startup";
        }
        else
        {
            if (Debug.isDebugBuild && Application.platform != RuntimePlatform.WindowsEditor)
            {
                //In debug builds outside the Windows editor, use a username-based device id
                loginDeviceID = Crypter.Blowfish.Crypt(AccountInfo.username.ToUpper() + "DEBUG_ID_PEPPER_PLACEHOLDER", "$2a$10$REPLACEWITHACCOUNTSALT");
            }
            else if (Application.platform != RuntimePlatform.Android)
            {
                //If not on android, get device description
                loginDeviceID = Crypter.Blowfish.Crypt(SystemInfo.deviceUniqueIdentifier + "DEVICE_ID_PEPPER_PLACEHOLDER", "$2a$07$REPLACEWITHDEVICESALTx");
            }
            else
            {
                //If on android, get device description
                loginDeviceID = Crypter.Blowfish.Crypt(SystemInfo.deviceUniqueIdentifier + "DEVICE_ID_PEPPER_PLACEHOLDER", "$2a$07$REPLACEWITHDEVICESALTx");
            }
        }
        currentForm = new WWWForm();
        currentForm.AddField("id", AccountInfo.id);
        currentForm.AddField("device_id", loginDeviceID);
        currentForm.AddField("game_name", gameName);
        currentForm.AddField("email", AccountInfo.email);
        currentForm.AddField("token", "API_TOKEN_PLACEHOLDER");
        using (UnityWebRequest currentRequest = UnityWebRequest.Post("https://accounts.example/id/downgrade-from-donor.php", currentForm))
        {
            yield return currentRequest.SendWebRequest();
            yield return new WaitUntil(() => currentRequest.isDone);
            if (currentRequest.result == UnityWebRequest.Result.Success)
            {
                UIStuff.loadingPanel.SetActive(false);
                retries = 0;
                switch (currentRequest.downloadHandler.text)
                {
                    case "Error 404: Page Not Found!":
                        UIStuff.ShowError(LangStrings.errorUnknownTitle, LangStrings.errorUnknownMessage);
                        break;
                    case "Username already exists!":
                        UIStuff.ShowNotification(LangStrings.errorUsernameTaken);
                        break;
                    case "Username was banned!":
                        UIStuff.ShowNotification(LangStrings.errorUsernameBanned);
                        break;
                    case "Email already exists!":
                        UIStuff.ShowError(LangStrings.errorEmailExistsTitle, LangStrings.errorEmailExistsText);
                        break;
                    case "A Code is already sent!":
                        UIStuff.ShowError(LangStrings.errorCodeAlreadySentTitle, LangStrings.errorCodeAlreadySentText);
                        resetCodePanel.SetActive(true);
                        break;
                    case "Failed to send email!":
                        UIStuff.ShowError(LangStrings.errorSendingEmailTitle, LangStrings.errorSendingEmailText);
                        break;
                    case "Logged out!":
                        UIStuff.ShowError(LangStrings.errorLoggedOutTitle, LangStrings.errorLoggedOutMessage);
                        AccountInfo.authValues.AddAuthParameter("password", "wrong");
                        break;
                    default:
                        if (currentRequest.downloadHandler.text.Contains("Success!"))
                        {
                            string[] infoReceived = currentRequest.downloadHandler.text.Split('|');
                            AccountInfo.id = infoReceived[1];
                            AccountInfo.username = infoReceived[2];
                            AccountInfo.email = infoReceived[3];
                            AccountInfo.edit_date = infoReceived[5];
                            if (!string.IsNullOrEmpty(infoReceived[4]) || infoReceived[4] != "")
                            {
                                AccountInfo.banned = infoReceived[4];
                                if (SceneManager.GetActiveScene().name == "Menu" && AccountInfo.banned == "Bad Username")
                                {
                                    FindObjectOfType<Appeal>(true).gameObject.SetActive(true);
                                }
                                else
                                {
                                    UIStuff.ShowError(LangStrings.errorBanTitle, LangStrings.errorBanMessage + AccountInfo.banned + "</color>");
                                }
                            }
                            else
                            {
                                if (FindObjectOfType<DisplayAccountInfo>())
                                {
                                    FindObjectOfType<DisplayAccountInfo>().UpdateInfo();
                                }
                                ShowInfo();
                            }
                        }
                        else
                        {
                            UIStuff.ShowError(LangStrings.errorUnknownTitle, LangStrings.errorUnknownMessage);
                            Debug.LogError("Error: " + currentRequest.downloadHandler.text);
                        }
                        break;
                }
            }
            else
            {
                if (retries > 10)
                {
                    retries = 0;
                    UIStuff.loadingPanel.SetActive(false);
                    UIStuff.ShowNotification(LangStrings.errorFailedNetworkOperationAfterTenTries);
                    UIStuff.ReportUWRError(currentRequest);
                }
                else
                {
                    retries++;
                    yield return oneSecWait;
                    StartCoroutine(DowngradeFromDonor());
                }
            }
        }
    }

    /// <summary>
    /// Uploads the edit that Edit approved. It hashes a non-empty new password, then posts
    /// username, picture, password hash, email and game name, and handles the reply with the shared
    /// switch plus a cooldown case. On success, a startup edit fires the Animator trigger;
    /// otherwise the panel is refreshed and a new email opens the code panel.
    /// </summary>
    IEnumerator EditStart()
    {
        UIStuff.loadingPanel.SetActive(true);

        UIStuff.loadingState.text = "Submitting account changes...";
        // Stays empty when no new password was typed, so the form then carries an empty password
        // field instead of a hash.
        string newPass = "";

        string loginDeviceID;
        if (startup)
        {
            loginDeviceID = "startup";
        }
        else
        {
            if (Debug.isDebugBuild && Application.platform != RuntimePlatform.WindowsEditor)
            {
                //In debug builds outside the Windows editor, use a username-based device id
                loginDeviceID = Crypter.Blowfish.Crypt(AccountInfo.username.ToUpper() + "DEBUG_ID_PEPPER_PLACEHOLDER", "$2a$10$REPLACEWITHACCOUNTSALT");
            }
            else if (Application.platform != RuntimePlatform.Android)
            {
                //If not on android, get device description
                loginDeviceID = Crypter.Blowfish.Crypt(SystemInfo.deviceUniqueIdentifier + "DEVICE_ID_PEPPER_PLACEHOLDER", "$2a$07$REPLACEWITHDEVICESALTx");
            }
            else
            {
                //If on android, get device description
                loginDeviceID = Crypter.Blowfish.Crypt(SystemInfo.deviceUniqueIdentifier + "DEVICE_ID_PEPPER_PLACEHOLDER", "$2a$07$REPLACEWITHDEVICESALTx");
            }
        }
        if (newPassword.text != "")
        {
            // The password is hashed on the device with a fixed salt, so a given password always
            // produces the same string. Only the hash is put in the form, never the typed text.
            newPass = Crypter.Blowfish.Crypt(newPassword.text, "$2a$10$REPLACEWITHACCOUNTSALT");
        }
        currentForm = new WWWForm();
        currentForm.AddField("id", AccountInfo.id);
        currentForm.AddField("device_id", loginDeviceID);
        // Startup mode blanks username, picture and email, so of the editable fields only the
        // password hash carries a value.
        currentForm.AddField("username", startup ? "" : newUsername.text);
        currentForm.AddField("profile_picture", startup ? "" : AccountInfo.profilePicture.ToString());
        currentForm.AddField("password", newPass);
        currentForm.AddField("email", startup ? "" : newEmail.text);
        currentForm.AddField("game_name", gameName);
        currentForm.AddField("token", "API_TOKEN_PLACEHOLDER");
        using (UnityWebRequest currentRequest = UnityWebRequest.Post("https://accounts.example/id/edit.php", currentForm))
        {
            yield return currentRequest.SendWebRequest();
            yield return new WaitUntil(() => currentRequest.isDone);
            if (currentRequest.result == UnityWebRequest.Result.Success)
            {
                UIStuff.loadingPanel.SetActive(false);
                retries = 0;
                switch (currentRequest.downloadHandler.text)
                {
                    case "Error 404: Page Not Found!":
                        UIStuff.ShowError(LangStrings.errorUnknownTitle, LangStrings.errorUnknownMessage);
                        break;
                    case "Username already exists!":
                        UIStuff.ShowNotification(LangStrings.errorUsernameTaken);
                        break;
                    case "Username was banned!":
                        UIStuff.ShowNotification(LangStrings.errorUsernameBanned);
                        break;
                    case "Email already exists!":
                        UIStuff.ShowError(LangStrings.errorEmailExistsTitle, LangStrings.errorEmailExistsText);
                        break;
                    case "A Code is already sent!":
                        UIStuff.ShowError(LangStrings.errorCodeAlreadySentTitle, LangStrings.errorCodeAlreadySentText);
                        resetCodePanel.SetActive(true);
                        break;
                    case "Failed to send email!":
                        UIStuff.ShowError(LangStrings.errorSendingEmailTitle, LangStrings.errorSendingEmailText);
                        break;
                    case "Logged out!":
                        UIStuff.ShowError(LangStrings.errorLoggedOutTitle, LangStrings.errorLoggedOutMessage);
                        AccountInfo.authValues.AddAuthParameter("password", "wrong");
                        break;
                    // Only the edit coroutine handles this cooldown reply. In the other coroutines
                    // the same text would fall to default and be logged as an unknown error.
                    case "Account edit cooldown!":
                        UIStuff.ShowError(LangStrings.errorCooldownTitle, LangStrings.errorCooldownText);
                        break;
                    default:
                        if (currentRequest.downloadHandler.text.Contains("Success!"))
                        {
                            string[] infoReceived = currentRequest.downloadHandler.text.Split('|');
                            AccountInfo.id = infoReceived[1];
                            AccountInfo.username = infoReceived[2];
                            AccountInfo.email = infoReceived[3];
                            AccountInfo.edit_date = infoReceived[5];
                            if (!string.IsNullOrEmpty(infoReceived[4]) || infoReceived[4] != "")
                            {
                                AccountInfo.banned = infoReceived[4];
                                if (SceneManager.GetActiveScene().name == "Menu" && AccountInfo.banned == "Bad Username")
                                {
                                    FindObjectOfType<Appeal>(true).gameObject.SetActive(true);
                                }
                                else
                                {
                                    UIStuff.ShowError(LangStrings.errorBanTitle, LangStrings.errorBanMessage + AccountInfo.banned + "</color>");
                                }
                            }
                            else
                            {
                                // Shown for every successful, unbanned edit, before the
                                // mode-specific steps below.
                                UIStuff.ShowNotification(LangStrings.notifChangesAppliedSuccessfully);
                                if (FindObjectOfType<DisplayAccountInfo>())
                                {
                                    FindObjectOfType<DisplayAccountInfo>().UpdateInfo();
                                }
                                // startupAnimator exists only in startup mode, and only startup
                                // mode reaches this trigger.
                                if (startup)
                                {
                                    startupAnimator.SetTrigger("Email Match");
                                }
                                else
                                {                                
                                    ShowInfo();
                                    // A new email is not final yet. The code panel opens, and
                                    // ResetCodeCheckStart later confirms the address with the
                                    // reset code.
                                    if (newEmail.text != "")
                                    {
                                        resetCodePanel.SetActive(true);
                                    }
                                    else
                                    {
                                        UIStuff.ShowNotification(LangStrings.notifChangesAppliedSuccessfully);
                                    }
                                }
                            }
                        }
                        else
                        {
                            UIStuff.ShowError(LangStrings.errorUnknownTitle, LangStrings.errorUnknownMessage);
                            Debug.LogError("Error: " + currentRequest.downloadHandler.text);
                        }
                        break;
                }
            }
            else
            {
                if (retries > 10)
                {
                    retries = 0;
                    UIStuff.loadingPanel.SetActive(false);
                    UIStuff.ShowNotification(LangStrings.errorFailedNetworkOperationAfterTenTries);
                    UIStuff.ReportUWRError(currentRequest);
                }
                else
                {
                    retries++;
                    yield return oneSecWait;
                    StartCoroutine(EditStart());
                }
            }
        }
    }

    /// <summary>
    /// Handler for the code panel: removes spaces from the typed code, applies the shared request
    /// budget, and requires exactly 7 characters before starting ResetCodeCheckStart. "AB1 2C3D"
    /// becomes "AB12C3D", which has 7 characters and is sent; "AB1 2C3" becomes 6 characters and is
    /// refused.
    /// </summary>
    public void ResetCodeCheck()
    {
        string originalResetCode = resetCode.text; //Get the code that you typed
        resetCode.text = ""; //Reset the code so that it can be force-fed text filtered for spaces
        //Filter out the spaces
        for (int x = 0; x < originalResetCode.Length; x++)
        {
            char indivChar = originalResetCode[x];
            if (indivChar != ' ')
            {
                resetCode.text += indivChar;
            }
        }
        //Check if the typed code is the right length
        UIStuff.loadingPanel.SetActive(true);
        UIStuff.loadingState.text = "Checking code...";
        // Draws on the same per-minute budget as Edit, and the slot is taken even when the length
        // check below fails.
        if (requestNumber > maximumNumberOfRequests)
        {
            UIStuff.ShowError(LangStrings.errorTooManyRequestsTitle, LangStrings.errorTooManyRequestsText);
            UIStuff.loadingPanel.SetActive(false);
        }
        else
        {
            requestNumber++;
            //actual checking of stuff starts here
            if (resetCode.text.Length != 7)
            {
                // The length is counted after the spaces are removed, so spaces never count toward
                // the 7.
                UIStuff.ShowNotification(LangStrings.errorCodeMustBeSevenCharacters);
                UIStuff.loadingPanel.SetActive(false);
            }
            else
            {
                StartCoroutine(ResetCodeCheckStart());
            }
        }
    }

    /// <summary>
    /// Posts the username, code, new address and token to the code-check endpoint, with no device
    /// ID. On "Success!" the new address becomes AccountInfo.email and is shown, and the alert and
    /// the code panel close. A wrong, unknown or expired code only shows a message and leaves the
    /// panel open.
    /// </summary>
    private IEnumerator ResetCodeCheckStart()
    {
        UIStuff.loadingPanel.SetActive(true);
        currentForm = new WWWForm();
        // Uses the username already held in AccountInfo, which the edit reply refreshed.
        currentForm.AddField("username", AccountInfo.username);
        currentForm.AddField("code", resetCode.text);
        // Read when the request is sent, so the field must still hold the address from the edit
        // that asked for the code; clearing it first sends an empty email.
        currentForm.AddField("email", newEmail.text);
        currentForm.AddField("token", "API_TOKEN_PLACEHOLDER");
        using (UnityWebRequest currentRequest = UnityWebRequest.Post("https://accounts.example/id/check-reset-code.php", currentForm))
        {
            yield return currentRequest.SendWebRequest();
            yield return new WaitUntil(() => currentRequest.isDone);
            if (currentRequest.result == UnityWebRequest.Result.Success)
            {
                UIStuff.loadingPanel.SetActive(false);
                retries = 0;
                switch (currentRequest.downloadHandler.text)
                {
                    case "Error 404: Page Not Found!":
                        UIStuff.ShowError(LangStrings.errorUnknownTitle, LangStrings.errorUnknownMessage);
                        break;
                    case "Username does not exist!":
                        UIStuff.ShowNotification(LangStrings.errorUsernameDoesntExist);
                        break;
                    case "Code does not match!":
                        UIStuff.ShowNotification(LangStrings.errorWrongCode);
                        break;
                    case "Code is more than 5 minutes old!":
                        UIStuff.ShowError(LangStrings.errorCodeOldTitle, LangStrings.errorCodeOldText);
                        break;
                    case "Failed to send email!":
                        UIStuff.ShowError(LangStrings.errorSendingEmailTitle, LangStrings.errorSendingEmailText);
                        break;
                    default:
                        // Success is a substring match, as elsewhere. This reply is not split or
                        // parsed.
                        if (currentRequest.downloadHandler.text.Contains("Success!"))
                        {
                            // The confirmed address comes from the input field, not from the
                            // reply.
                            AccountInfo.email = newEmail.text;
                            if (FindObjectOfType<DisplayAccountInfo>())
                            {
                                FindObjectOfType<DisplayAccountInfo>().UpdateInfo();
                            }
                            displayEmail.text = AccountInfo.email;
                            emailAlert.SetActive(false);
                            resetCodePanel.SetActive(false);
                        }
                        else
                        {
                            UIStuff.ShowError(LangStrings.errorUnknownTitle, LangStrings.errorUnknownMessage);
                            Debug.LogError("Error: " + currentRequest.downloadHandler.text);
                        }
                        break;
                }
            }
            else
            {
                if (retries > 10)
                {
                    retries = 0;
                    UIStuff.loadingPanel.SetActive(false);
                    UIStuff.ShowNotification(LangStrings.errorFailedNetworkOperationAfterTenTries);
                    UIStuff.ReportUWRError(currentRequest);
                }
                else
                {
                    // Unlike the other coroutines, a retry here also shows a retry status on the
                    // loading panel.
                    retries++;
                    UIStuff.loadingPanel.SetActive(true);
                    UIStuff.loadingState.text = "Failed to connect. Retrying...";
                    yield return oneSecWait;
                    StartCoroutine(ResetCodeCheckStart());
                }
            }
        }
    }
    bool firstCheck = true;
    /// <summary>
    /// Zeroes requestNumber, waits a minute and restarts itself, so the budget resets on a fixed
    /// 60-second cycle counted from Start, not from each request. For example, 21 requests in the
    /// first ten seconds block further edits and code checks until the cycle ends.
    /// </summary>
    IEnumerator RequestCooldown()
    {
        requestNumber = 0; //Allow 20 requests per minute per user (I'm not saying I expect this to ever happen, but I do expect it to be abused.)
        yield return oneMinWait;
        StartCoroutine(RequestCooldown());
    }
}
