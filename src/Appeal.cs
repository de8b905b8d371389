/*
 * Validates a requested new username typed into an input field, asks the player to confirm, then
 * posts a ban appeal to a web endpoint and reacts to its plain-text reply. OnEnable must run
 * first, because it fills the allowed-character list that DoAppeal checks against. DoAppeal is the
 * entry point. After confirmation, StartIt launches the StartAppeal coroutine, which hashes an
 * identifier, builds the form and sends it. On network failure StartAppeal restarts itself after a
 * one-second wait, counting attempts in the shared retries field.
 */
using System.Collections;
using System.Collections.Generic;
using UnityEngine;
using TMPro;
using UnityEngine.Networking;
using static CryptSharp.Crypter;
using System.Linq;

public class Appeal : MonoBehaviour
{
    /// <summary>
    /// Holds the requested new username; its text is both validated and sent as the username form
    /// field.
    /// </summary>
    [SerializeField] TMP_InputField appeal;
    /// <summary>
    /// Created once in OnEnable and reused before each retry.
    /// </summary>
    private WaitForSeconds oneSecWait;
    /// <summary>
    /// Counts consecutive failed attempts across coroutine restarts; it is reset to zero on success
    /// or after giving up.
    /// </summary>
    private int retries;
    private UnityWebRequest currentWebRequest;
    /// <summary>
    /// Rebuilt on each attempt, so a retry sends freshly read input and account values.
    /// </summary>
    private WWWForm currentForm;
    /// <summary>
    /// Whitelist of 72 characters: ASCII letters of both cases, the ten digits and ten symbols. Any
    /// other character, including a space, fails validation.
    /// </summary>
    private List<char> allowedEnglishCharacters = new();
    private void OnEnable()
    {
        oneSecWait = new WaitForSeconds(1f);

        //english chars list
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

    public void DoAppeal()
    {
        //Username verification algorithm
        foreach (var character in appeal.text)
        {
            // Contains scans the list linearly. The first disallowed character, such as the space
            // in "john doe", stops the check and hides the loading panel.
            if (!allowedEnglishCharacters.Contains(character))
            {
                UIStuff.ShowNotification(LangStrings.errorIllegalUsername);
                UIStuff.loadingPanel.SetActive(false);
                return;
            }
        }
        // An empty string passes the loop above because it has no characters to test, so it is
        // rejected here.
        if(appeal.text == "")
        {
            UIStuff.ShowNotification(LangStrings.errorUsernameTooShort);
            UIStuff.loadingPanel.SetActive(false);
            return;
        }
        // Names of one or two characters get the same message: "ab" fails, "abc" passes.
        if (appeal.text != "" && appeal.text.Length <= 2)
        {
            UIStuff.ShowNotification(LangStrings.errorUsernameTooShort);
            UIStuff.loadingPanel.SetActive(false);
            return;
        }
        // StartIt is passed as the confirm callback, so no request is made until the panel invokes
        // it.
        UIStuff.ShowYesNoPanel(LangStrings.banAppealTitle, LangStrings.banAppealMessage, new System.Action(StartIt));
    }

    void StartIt()
    {
        // StartAppeal yields while the request runs, so it must run as a coroutine on this
        // component.
        StartCoroutine(StartAppeal());
    }

    IEnumerator StartAppeal()
    {
        UIStuff.loadingPanel.SetActive(true);
        UIStuff.loadingState.text = "Sending Appeal...";

        var hashedDeviceID = "";
        // Debug builds outside the Windows editor hash the upper-cased stored username with a
        // fixed suffix. Every other case hashes the device's unique identifier with a fixed
        // suffix. The hashed text is sent as device_id.
        if (Debug.isDebugBuild && Application.platform != RuntimePlatform.WindowsEditor)
            hashedDeviceID = Blowfish.Crypt(AccountInfo.username.ToUpper() + "DEBUG_PEPPER_PLACEHOLDER", "$2a$10$ReplaceWithYourSalt123");
        else
        if (Application.platform != RuntimePlatform.Android)
            hashedDeviceID = Blowfish.Crypt(SystemInfo.deviceUniqueIdentifier + "DEVICE_PEPPER_PLACEHOLDER", "$2a$07$ReplaceWithOtherSalt12");
        else
            hashedDeviceID = Blowfish.Crypt(SystemInfo.deviceUniqueIdentifier + "DEVICE_PEPPER_PLACEHOLDER", "$2a$07$ReplaceWithOtherSalt12");

        currentForm = new WWWForm();
        currentForm.AddField("id", AccountInfo.id);
        currentForm.AddField("device_id", hashedDeviceID);
        currentForm.AddField("username", appeal.text);
        currentForm.AddField("old_username", AccountInfo.username);
        currentForm.AddField("token", "APPEAL_TOKEN_PLACEHOLDER");

        // The using block disposes the request when the coroutine leaves the block.
        using (currentWebRequest = UnityWebRequest.Post("https://game-api.example/id/appeal-start.php", currentForm))
        {
            yield return currentWebRequest.SendWebRequest();
            yield return new WaitUntil(() => currentWebRequest.isDone);

            //Error catcher
            if (currentWebRequest.result != UnityWebRequest.Result.Success)
            {
                // Trace: the first failure sees retries at 0 and schedules a retry. When retries
                // has reached 11, the next failure shows the error, so twelve consecutive failed
                // attempts happen in total.
                if (retries > 10)
                {
                    // Resetting here lets a later appeal start a fresh count.
                    retries = 0;
                    UIStuff.loadingPanel.SetActive(false);
                    UIStuff.ShowNotification(LangStrings.errorFailedNetworkOperationAfterTenTries);
                    UIStuff.ReportUWRError(currentWebRequest);
                }
                else
                {
                    ++retries;
                    yield return oneSecWait;
                    // The retry runs as a new coroutine; this one then ends without reading any
                    // reply.
                    StartCoroutine(StartAppeal());
                }
            }
            else
            {
                UIStuff.loadingPanel.SetActive(false);
                // The loading panel is hidden before the reply is read, and the success path turns
                // it back on before quitting.
                retries = 0;

                // Replies are matched as exact strings; any other body falls through to the
                // default branch.
                switch (currentWebRequest.downloadHandler.text)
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

                    case "Logged out!":
                        UIStuff.ShowError(LangStrings.errorLoggedOutTitle, LangStrings.errorLoggedOutMessage);
                        // Overwrites the stored password authentication parameter with a fixed
                        // value once the server reports the session logged out.
                        AccountInfo.authValues.AddAuthParameter("password", "wrong");
                        break;

                    default:
                        // Success is matched with Contains, so a reply with extra text around it
                        // still counts.
                        if (currentWebRequest.downloadHandler.text.Contains("Success!"))
                        {
                            UIStuff.ShowNotification(LangStrings.notifAutoExiting);
                            // This is a scaled-time wait, so the notice stays for five seconds of
                            // game time before the application quits.
                            yield return new WaitForSeconds(5);
                            UIStuff.loadingPanel.SetActive(true);
                            Application.Quit();
                            break;
                        }

                        //Undetermined error
                        UIStuff.ShowError(LangStrings.errorUnknownTitle, LangStrings.errorUnknownMessage);
                        // The raw reply is logged so an unexpected body can be inspected.
                        Debug.LogError("Error: " + currentWebRequest.downloadHandler.text);
                        break;
                }
            }
        }
    }
}
