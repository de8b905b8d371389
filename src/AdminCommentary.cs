/*
 * Lets an account whose rank is "A" write a comment about another player's avatar and post it to a
 * commentary endpoint. OnEnable creates the one-second retry wait and fills a whitelist of
 * characters. UpdateCharacterCount mirrors the input length, and SendComment checks the text and
 * rank before starting the StartSendComment coroutine. The coroutine posts the comment along with
 * commentee, commenteeID and avatarURL, which are public fields not set anywhere in this class. On
 * a success reply it copies the comment into the AvatarShowcase in the scene and hides this panel;
 * on a transport failure it tries again after one second.
 */
using System.Collections;
using System.Collections.Generic;
using UnityEngine;
using UnityEngine.Networking;
using TMPro;
using UnityEngine.EventSystems;

public class AdminCommentary : MonoBehaviour
{
    [SerializeField] TMP_InputField comment;
    [SerializeField] TMP_Text characterCount;
    /// <summary>
    /// Consecutive failed send attempts, reset to 0 when a request completes.
    /// </summary>
    int retries = 0;
    WaitForSeconds oneSecWait;
    /// <summary>
    /// These three identify the player and avatar being commented on and are sent unchanged in the
    /// form.
    /// </summary>
    [HideInInspector] public string commentee;
    [HideInInspector] public string commenteeID;
    [HideInInspector] public string avatarURL;
    UnityWebRequest currentWebRequest;
    WWWForm currentForm;

    void OnEnable()
    {
        // Every character SendComment accepts must be added here: ASCII letters, digits, space and
        // the punctuation listed. Anything else, including line breaks, accented letters and
        // non-Latin scripts, is rejected.
        oneSecWait = new WaitForSeconds(1);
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
        allowedEnglishCharacters.Add('(');
        allowedEnglishCharacters.Add(')');
        allowedEnglishCharacters.Add('[');
        allowedEnglishCharacters.Add(']');
        allowedEnglishCharacters.Add('/');
        allowedEnglishCharacters.Add(':');
        allowedEnglishCharacters.Add(';');
        allowedEnglishCharacters.Add(',');
        allowedEnglishCharacters.Add('.');
        allowedEnglishCharacters.Add('\'');
        allowedEnglishCharacters.Add(' ');
        allowedEnglishCharacters.Add('?');
    }

    public void UpdateCharacterCount()
    {
        // Shows the length against 500, for example "42/500"; this method does not shorten the
        // text.
        characterCount.text = comment.text.Length.ToString() + "/500";
    }

    /// <summary>
    /// Stays empty until OnEnable runs, and while empty any non-empty comment fails the character
    /// check.
    /// </summary>
    List<char> allowedEnglishCharacters = new List<char>();

    public void SendComment()
    {

        string text = comment.text;
        // Checks run in this order: characters first, so an illegal character is reported even in
        // a short comment, then empty text, then length.
        for (int i = 0; i < text.Length; i++)
        {
            char character = text[i];
            // A linear search of the list for each character; the first character not found stops
            // the send and is named in the message.
            if (!allowedEnglishCharacters.Contains(character))
            {
                UIStuff.ShowNotification("<color=red>ERROR</color>: Comment contains illegal character: <color=yellow>" + character.ToString() + "</color>");
                UIStuff.loadingPanel.SetActive(false);
                return;
            }
        }

        if (comment.text == "")
        {
            UIStuff.ShowNotification("Enter a comment first!");
            UIStuff.loadingPanel.SetActive(false);
            return;
        }

        if (comment.text != "")
        {
            // Lengths 1 and 2 are rejected, so 3 is the shortest comment accepted.
            if (comment.text.Length <= 2)
            {
                UIStuff.ShowNotification("<color=red>ERROR</color>: Comment is too short! Must be greater than 2 characters.");
                UIStuff.loadingPanel.SetActive(false);
                return;
            }
        }


        // Only rank "A" may send; any other rank gets a generic fatal error and the coroutine is
        // not started.
        if (AccountInfo.rank != "A")
        {
            UIStuff.ShowError("Catastrophic Error", "Unknown fatal error occured. Please restart the game.");
            return;
        }
        
        StartCoroutine(StartSendComment());
    }

    /// <summary>
    /// Posts the admin id, the commentee fields, the commentary and the token, then handles the
    /// text reply or retries.
    /// </summary>
    IEnumerator StartSendComment()
    {
        // Create a new WWWForm object
        UIStuff.loadingPanel.SetActive(true);
        UIStuff.loadingState.text = "Sending Comment...";
		currentForm = new WWWForm();

        // Add form fields
        currentForm.AddField("admin_id", AccountInfo.id);
        currentForm.AddField("commentee", commentee);
        currentForm.AddField("commentee_id", commenteeID);
        currentForm.AddField("avatar_url", avatarURL);
        // The commentary is a header and the comment text joined by '&'; the header uses today's
        // date in the current culture's short date pattern ("d").
        currentForm.AddField("commentary", "Written by " + AccountInfo.username + " on " + System.DateTime.Today.ToString("d") + "&" + comment.text);
        currentForm.AddField("token", "YOUR_API_TOKEN");

        // Send the request
        using (currentWebRequest = UnityWebRequest.Post("https://melvarel.example/lore/avatar-commentary.php", currentForm))
        {
            yield return currentWebRequest.SendWebRequest();
            yield return new WaitUntil(() => currentWebRequest.isDone);

			if (currentWebRequest.result == UnityWebRequest.Result.Success)
            {
                UIStuff.loadingPanel.SetActive(false);
                retries = 0;
				if (currentWebRequest.downloadHandler.text == "Error 404: Page Not Found!")
                {
                    // Show "Unexpected Error" Dialog
                    UIStuff.ShowError("Unexpected Error", "An unexpected error has occured! Please update your game or contact the developer at contact@melvarel.example");
                }
                else if (currentWebRequest.downloadHandler.text.Contains("Success!"))
                {
                    UIStuff.ShowNotification("Success! Check the Discord Server for confirmation.");
                    // Passing true lets FindObjectOfType also search inactive objects, so the
                    // showcase is updated even while it is hidden.
                    FindObjectOfType<AvatarShowcase>(true).commentaryTitleShowcase.text = "Written by " + AccountInfo.username + " on " + System.DateTime.Today.ToString("d");
                    FindObjectOfType<AvatarShowcase>(true).commentaryShowcase.text = comment.text;
                    // Deactivating the panel means OnEnable runs again the next time it is shown.
                    gameObject.SetActive(false);
                }
                else
                {
                    UIStuff.ShowError("Unknown Error", "Failed to send the comment due to an unknown error! Please contact the developer at contact@melvarel.example");
                    Debug.LogError("Error: " + currentWebRequest.downloadHandler.text);
                }

            }
            else
            {
                // Failures with retries 0 through 10 each schedule another try, so the twelfth
                // consecutive failure gives up here.
                if (retries > 10)
                {
                    UIStuff.loadingPanel.SetActive(false);
                    UIStuff.ShowNotification("<color=red>ERROR</color>: Failed to send comment after 10 tries!");
                    UIStuff.ReportUWRError(currentWebRequest);

                } else
                {
                    ++retries;
                    yield return oneSecWait;
                    // The new coroutine rebuilds the form from the current input text.
                    StartCoroutine(StartSendComment());
                }
            }



        }



    }
    
}
