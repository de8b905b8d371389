/*
 * Sends a player report to a web endpoint as a form post, showing a loading panel while it runs.
 * The reason is set first through ForWhat. SendPlayerReport reads the suspect's name from a
 * sibling UI element, refuses self-reports and banned accounts, and starts the coroutine. On a
 * network failure the coroutine waits a second and restarts itself, counting attempts in retries.
 * After success, or after the final failure, it hides this object.
 */
using UnityEngine;
using TMPro;
using UnityEngine.UI;
using System.Collections;
using UnityEngine.Networking;

public class ReportPlayer : MonoBehaviour
{
    [SerializeField] private string gameName;
    private string reportForWhat;
    private string suspectUsername;
    private UnityWebRequest currentWebRequest;
    private WWWForm currentForm;
    private int retries;
    private WaitForSeconds oneSecWait;

    void Start()
    {
        oneSecWait = new WaitForSeconds(1);
    }

    public void ForWhat(string forWhat)
    {
        reportForWhat = forWhat;
    }

    public void SendPlayerReport()
    {
        // Depends on the parent's layout: sibling 2 holds the suspect's name and sibling 6 the
        // report button.
        suspectUsername = transform.parent.GetChild(2).GetComponent<Text>().text;

        if (suspectUsername == AccountInfo.username)
        {
            transform.parent.GetChild(6).GetComponent<Button>().interactable = false;
            UIStuff.ShowNotification(LangStrings.errorSelfReport);
        }
        else
        {
            if(!string.IsNullOrEmpty(AccountInfo.banned))
            {
                UIStuff.ShowError(LangStrings.errorBanTitle, LangStrings.errorBanMessage + AccountInfo.banned + "</color>");
                return;
            }

            StartCoroutine(StartPlayerReport());
        }
    }

    /// <summary>
    /// Each pass builds a new form, so a retry re-sends the current field values.
    /// </summary>
    private IEnumerator StartPlayerReport()
    {
        UIStuff.loadingPanel.SetActive(true);
        UIStuff.loadingState.text = "Sending Report...";

        currentForm = new WWWForm();

        currentForm.AddField("reporter_username", AccountInfo.username);
        currentForm.AddField("suspect_username", suspectUsername);
        currentForm.AddField("for_what", reportForWhat);
        currentForm.AddField("game_name", gameName);
        currentForm.AddField("token", "YOUR_REPORT_TOKEN");

        // The using block disposes the request when the coroutine leaves it, including through
        // yield break on a retry.
        using (currentWebRequest = UnityWebRequest.Post("https://game.example/id/player-report.php", currentForm))
        {
            yield return currentWebRequest.SendWebRequest();

            yield return new WaitUntil(() => currentWebRequest.isDone);

            if (currentWebRequest.result == UnityWebRequest.Result.Success)
            {
                UIStuff.loadingPanel.SetActive(false);
                retries = 0;

                // Only a body containing "Success!" counts as a sent report; the two known error
                // bodies and any other text show the generic error. The last case also logs the
                // body.
                switch (currentWebRequest.downloadHandler.text)
                {
                    case "Error 404: Page Not Found!":
                        UIStuff.ShowError(LangStrings.errorUnknownTitle, LangStrings.errorUnknownMessage);
                        break;
                    case "Failed to send report!":
                        UIStuff.ShowError(LangStrings.errorUnknownTitle, LangStrings.errorUnknownMessage);
                        break;
                    default:
                        if (currentWebRequest.downloadHandler.text.Contains("Success!"))
                        {
                            UIStuff.ShowNotification(LangStrings.notifReportSent);
                        }
                        else
                        {
                            UIStuff.ShowError(LangStrings.errorUnknownTitle, LangStrings.errorUnknownMessage);
                            Debug.LogError("Error: " + currentWebRequest.downloadHandler.text);
                        }
                        break;
                }
            }
            else
            {
                Debug.LogError("Request was not successful!");

                // retries goes 0, 1, … 11 across failures, so it gives up on the twelfth failed
                // attempt and resets the counter for the next report.
                if (retries > 10)
                {
                    UIStuff.loadingPanel.SetActive(false);
                    retries = 0;

                    UIStuff.ShowNotification(LangStrings.errorFailedNetworkOperationAfterTenTries);
                    UIStuff.ReportUWRError(currentWebRequest);
                }
                else
                {
                    retries++;

                    UIStuff.loadingPanel.SetActive(true);
                    UIStuff.loadingState.text = "Failed to connect. Retrying...";

                    yield return oneSecWait;

                    // A fresh coroutine takes over and this one ends at once, so the
                    // SetActive(false) below runs only after success or the final failure.
                    StartCoroutine(StartPlayerReport());
                    yield break;
                }
            }
        }

        gameObject.SetActive(false);
    }
}
