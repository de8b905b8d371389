/*
 * Drives a moderator panel for one player. When enabled it shows its controls to moderators or
 * admins and reads the target's name from the surrounding UI; its public handlers then ban,
 * promote, teleport to or kick that player. Ban and promotion post a form to a web endpoint from a
 * coroutine, read the plain-text reply, and retry after a one-second wait when the connection
 * fails; both share one retry counter, form field and request field. Teleport and kick act
 * directly on matching Player objects in the scene and are limited to rank "A". A ban needs
 * BanForWhat to have stored the reason text first.
 */
using UnityEngine;
using UnityEngine.UI;
using CryptSharp.Utility;
using System.Collections;
using UnityEngine.Networking;

public class Moderation : MonoBehaviour
{
    /// <summary>
    /// When true, the panel sits on a chat message and takes the name from its Author label;
    /// otherwise it reads a sibling label of its parent.
    /// </summary>
    [SerializeField] private bool chatModPanel;
    [SerializeField] private string gameName;
    [SerializeField] private GameObject modPanel;
    [SerializeField] private InputField banReason;
    [SerializeField] private GameObject adminLock;
    [SerializeField] private LayerMask onlyDefaultLayer;

    private string banForWhat;

    private UnityEngine.Networking.UnityWebRequest currentWebRequest;
    private WWWForm currentForm;

    /// <summary>
    /// Failure count shared by the ban and promotion coroutines; it is reset to zero when a request
    /// succeeds.
    /// </summary>
    private int retries;

    /// <summary>
    /// Created once in Start so every retry reuses the same wait object.
    /// </summary>
    private WaitForSeconds oneSecWait;

    /// <summary>
    /// Name of the player the panel acts on. It is set only in OnEnable and only for moderators or
    /// admins, so it stays unset for anyone else.
    /// </summary>
    string concerningUsername;
    /// <summary>
    /// Rank "A" opens the panel even when isMod is false, and it also hides the admin lock. For any
    /// other user this method changes nothing.
    /// </summary>
    void OnEnable()
    {
        if (AccountInfo.isMod == true || AccountInfo.rank == "A")
        {
            modPanel.SetActive(true);
            if (AccountInfo.rank == "A")
            {
                adminLock.SetActive(false);
            }

            if (chatModPanel == true)
            {
                // The name comes from the Author text under the first child.
                concerningUsername = transform.GetChild(0).Find("Author").GetComponent<TMPro.TextMeshProUGUI>().text;
            }
            else
            {
                // GetChild(2) is the parent's third child, read as a legacy UI Text.
                concerningUsername = transform.parent.GetChild(2).GetComponent<Text>().text;
            }
        }
    }

    void Start()
    {
        oneSecWait = new WaitForSeconds(1f);
    }
    /// <summary>
    /// Copies the current reason text. SendPlayerBan checks this copy, not the input field, so this
    /// must run before a ban is sent.
    /// </summary>
    public void BanForWhat()
    {
        banForWhat = banReason.text;
    }
    public void SendPlayerBan()
    {
        // A self-ban disables the parent's Report Button and stops before any request is made.
        if (concerningUsername == AccountInfo.username)
        {
            transform.parent.Find("Report Button").GetComponent<Button>().interactable = false;
            UIStuff.ShowNotification("<color=red>ERROR</color>: You can't ban yourself!");
            return;
        }

        // A null or empty reason blocks the request.
        if (string.IsNullOrEmpty(banForWhat))
        {
            UIStuff.ShowNotification("<color=red>ERROR</color>: Please enter a reason!");
            return;
        }

        StartCoroutine(StartPlayerBan());
    }

    IEnumerator StartPlayerBan()
    {
        UIStuff.loadingPanel.SetActive(true);
        UIStuff.loadingState.text = "Sending Report...";


        // The device_id value depends on the build. Debug builds running anywhere except the
        // Windows editor hash the upper-cased username plus a fixed suffix with one salt. Every
        // other case hashes the device identifier with a different suffix and salt, the same way
        // on Android and elsewhere.
        string hashedUsername;
        if (Debug.isDebugBuild == true && Application.platform != RuntimePlatform.WindowsEditor)
        {
            hashedUsername = CryptSharp.Crypter.Blowfish.Crypt(AccountInfo.username.ToUpper() + "DEBUG_PEPPER_PLACEHOLDER", "$2a$10$DEBUGSALTPLACEHOLDER00");
        }
        else if (Application.platform != RuntimePlatform.Android)
        {
            hashedUsername = CryptSharp.Crypter.Blowfish.Crypt(SystemInfo.deviceUniqueIdentifier + "DEVICE_PEPPER_PLACEHOLDER", "$2a$07$DEVICESALTPLACEHOLDER0");
        }
        else
        {
            hashedUsername = CryptSharp.Crypter.Blowfish.Crypt(SystemInfo.deviceUniqueIdentifier + "DEVICE_PEPPER_PLACEHOLDER", "$2a$07$DEVICESALTPLACEHOLDER0");
        }
        currentForm = new WWWForm();
        currentForm.AddField("device_id", hashedUsername);
        currentForm.AddField("moderator_username", AccountInfo.username);
        currentForm.AddField("suspect_username", concerningUsername);
        currentForm.AddField("for_what", banForWhat);
        currentForm.AddField("game_name", gameName);
        currentForm.AddField("token", "API_TOKEN_PLACEHOLDER");

        // The using block disposes this request when the coroutine leaves it, including after a
        // retry has been started.
        using (currentWebRequest = UnityWebRequest.Post("https://game-backend.example/id/ban-player.php", currentForm))
        {
            UIStuff.loadingPanel.SetActive(false);
            UIStuff.ShowNotification("Check the Discord server to see if it happened.");

            yield return currentWebRequest.SendWebRequest();

            yield return new WaitUntil(() => currentWebRequest.isDone);

            if (currentWebRequest.result == UnityWebRequest.Result.Success)
            {
                UIStuff.loadingPanel.SetActive(false);
                retries = 0;
                Debug.LogError(currentWebRequest.downloadHandler.text);


                // Exact reply bodies are matched first. Any other body counts as success only if
                // it contains "Success!". For example, a reply of "Success! banned" shows the
                // banned notification, while an empty body falls through to Unknown Error.
                switch (currentWebRequest.downloadHandler.text)
                {
                    case "Error 404: Page Not Found!":
                        UIStuff.ShowError("Unexpected Error", "An unexpected error has occured! Please update your game or contact the developer at support@studio.example");
                        break;
                    case "Failed to send report!":
                        UIStuff.ShowError("Failed to Send Ban!", "Ban delivery failed! Note that you can't ban admins and only moderators can ban players!");
                        break;
                    default:
                        if (currentWebRequest.downloadHandler.text.Contains("Success!"))
                        {
                            UIStuff.ShowNotification("<b>" + concerningUsername + "</b> is banned successfully!");
                        }
                        else
                        {
                            UIStuff.ShowError("Unknown Error", "Failed to send your report due to an unknown error! Please contact the developer at support@studio.example");
                            Debug.LogError("Error: " + currentWebRequest.downloadHandler.text);
                        }
                        break;
                }

            }
            else
            {
                // Each failure increments retries and restarts the coroutine after one second. The
                // give-up branch runs only once retries exceeds 10, so starting from zero the
                // request is sent up to 12 times.
                if (retries > 10)
                {
                    UIStuff.loadingPanel.SetActive(false);
                    UIStuff.ShowNotification("<color=red>ERROR</color>: Failed to ban player after 10 tries!");
                    UIStuff.ReportUWRError(currentWebRequest);
                    
                }
                else
                {
                    retries++;
                    UIStuff.loadingPanel.SetActive(true);
                    UIStuff.loadingState.text = "Failed to connect. Retrying...";
                    yield return oneSecWait;
                    // A new coroutine takes over the retry; this one then runs to the end of the
                    // using block and finishes.
                    StartCoroutine(StartPlayerBan());
                }
            }
        }
    }
    /// <summary>
    /// toAWhat is sent unchanged as the to_what field and also appears in the broadcast
    /// notification.
    /// </summary>
    public void PromotePlayerTo(string toAWhat)
    {
        if (concerningUsername == AccountInfo.username)
        {
            // A self-promotion disables the button at child index 6 of the parent and sends
            // nothing.
            transform.parent.GetChild(6).GetComponent<Button>().interactable = false;
            UIStuff.ShowNotification("<color=red>ERROR</color>: You can't promote yourself!");
            return;
        }
        StartCoroutine(StartPromotionTo(toAWhat));
    }

    IEnumerator StartPromotionTo(string toWhat)
    {
        UIStuff.loadingPanel.SetActive(true);
        UIStuff.loadingState.text = "Sending Promotion...";


        // Same device_id hashing as the ban request.
        string hashedUsername;
        if (Debug.isDebugBuild == true && Application.platform != RuntimePlatform.WindowsEditor)
        {
            hashedUsername = CryptSharp.Crypter.Blowfish.Crypt(AccountInfo.username.ToUpper() + "DEBUG_PEPPER_PLACEHOLDER", "$2a$10$DEBUGSALTPLACEHOLDER00");
        }
        else if (Application.platform != RuntimePlatform.Android)
        {
            hashedUsername = CryptSharp.Crypter.Blowfish.Crypt(SystemInfo.deviceUniqueIdentifier + "DEVICE_PEPPER_PLACEHOLDER", "$2a$07$DEVICESALTPLACEHOLDER0");
        }
        else
        {
            hashedUsername = CryptSharp.Crypter.Blowfish.Crypt(SystemInfo.deviceUniqueIdentifier + "DEVICE_PEPPER_PLACEHOLDER", "$2a$07$DEVICESALTPLACEHOLDER0");
        }
        currentForm = new WWWForm();
        currentForm.AddField("device_id", hashedUsername);
        currentForm.AddField("admin_username", AccountInfo.username);
        currentForm.AddField("promoted_username", concerningUsername);
        currentForm.AddField("to_what", toWhat);
        currentForm.AddField("token", "API_TOKEN_PLACEHOLDER");

        using (currentWebRequest = UnityWebRequest.Post("https://game-backend.example/lore/promote-player.php", currentForm))
        {
            Debug.LogError("1");
            yield return currentWebRequest.SendWebRequest();
            Debug.Log(currentWebRequest.error);
            yield return new WaitUntil(() => currentWebRequest.isDone);
            Debug.LogError("3");

            if (currentWebRequest.result == UnityWebRequest.Result.Success)
            {
                UIStuff.loadingPanel.SetActive(false);
                retries = 0;

                // Same reply matching as the ban path. On success the announcement goes out
                // through the local player's RPC instead of a local notification.
                switch (currentWebRequest.downloadHandler.text)
                {
                    case "Error 404: Page Not Found!":
                        UIStuff.ShowError("Unexpected Error", "An unexpected error has occured! Please update your game or contact the developer at support@studio.example");
                        break;
                    case "Failed to send report!":
                        UIStuff.ShowError("Failed to Send Promotion!", "Promotion delivery failed! Please try again later or contact the developer at support@studio.example");
                        break;
                    default:
                        if (currentWebRequest.downloadHandler.text.Contains("Success!"))
                        {
                            CommonVars.ourPlayer.RPC_ShowNotification("Admin <color=red>" + CommonVars.ourPlayer.username + "</color> promoted <color=yellow>" + concerningUsername + "</color> to a <color=orange>" + toWhat + "</color> member!", false, false);
                            
                            UIStuff.loadingPanel.SetActive(false);
                        }
                        else
                        {
                            UIStuff.ShowError("Unknown Error", "Failed to send your promotion due to an unknown error! Please contact the developer at support@studio.example");
                            Debug.LogError("Error: " + currentWebRequest.downloadHandler.text);
                        }
                        break;
                }

            }
            else
            {
                Debug.LogError("Request was not successful!");
                if (retries > 10)
                {
                    UIStuff.loadingPanel.SetActive(false);
                    UIStuff.ShowNotification("<color=red>ERROR</color>: Failed to promote player after 10 tries!");
                    UIStuff.ReportUWRError(currentWebRequest);
                }
                else
                {
                    retries++;
                    UIStuff.loadingPanel.SetActive(true);
                    UIStuff.loadingState.text = "Failed to connect. Retrying...";
                    yield return oneSecWait;
                    StartCoroutine(StartPromotionTo(toWhat));
                    // yield break skips the SetActive(false) below, so the panel stays up while
                    // the retry runs.
                    yield break;
                }
            }
        }
        // Reached after a success, a handled error reply, or giving up; it hides this panel.
        gameObject.SetActive(false);
    }

    /// <summary>
    /// Only rank "A" may teleport; any other rank quits the application. The self-check compares
    /// against the in-game player's name, not the account name that ban and promotion use.
    /// </summary>
    public void TeleportToPlayer()
    {
        if(concerningUsername == CommonVars.ourPlayer.username)
        {
            UIStuff.ShowNotification("You're already near yourself :|");
        }
        else
        {
            if (AccountInfo.rank == "A")
            {
                foreach (var teleportTo in FindObjectsOfType<Player>())
                {
                    if (teleportTo.username == concerningUsername)
                    {
                        Vector3 telepoTo;
                        // Casts 1 unit ahead of the target against onlyDefaultLayer. If something
                        // is hit, the destination is 1 unit behind the target; otherwise it is 1
                        // unit in front. For example, a target at (0,0,0) facing +z with a wall
                        // 0.5 ahead gives (0,0,-1).
                        if (Physics.Raycast(teleportTo.transform.position, teleportTo.transform.forward, 1f, onlyDefaultLayer))
                        {
                            telepoTo = teleportTo.transform.position - teleportTo.transform.forward;
                        }
                        else
                        {
                            telepoTo = teleportTo.transform.position + teleportTo.transform.forward;
                        }

                        // The rotation is reset to identity. Every Player whose name matches
                        // triggers a teleport and a broadcast, so with duplicate names the last
                        // match decides the final position.
                        CommonVars.ourPlayer.TeleportTo(telepoTo, Quaternion.identity);
                        CommonVars.ourPlayer.RPC_ShowNotification("Admin <color=red>" + CommonVars.ourPlayer.username + "</color> teleported to <color=yellow>" + concerningUsername + "</color>",false,false);
                    }
                }
                
            }
            else
            {
                Application.Quit();
            }
        }
        
    }

    /// <summary>
    /// Same rank and self-check rules as TeleportToPlayer; each matching Player gets RPC_Kick and
    /// one broadcast notice.
    /// </summary>
    public void KickPlayer()
    {
        if(concerningUsername == CommonVars.ourPlayer.username)
        {
            UIStuff.ShowNotification("You can't kick yourself :|");
        }
        else
        {
            if(AccountInfo.rank == "A")
            {
                foreach (var playerr in FindObjectsOfType<Player>())
                {
                    if (playerr.username == concerningUsername)
                    {
                        playerr.RPC_Kick();
                        CommonVars.ourPlayer.RPC_ShowNotification("Admin <color=red>" + CommonVars.ourPlayer.username + "</color> kicked <color=yellow>" + concerningUsername + "</color> out.",false,false);
                    }
                }
            }
            else
            {
                Application.Quit();
            }
        }
        
    }
}
