/*
 * Fetches donor text from a web endpoint once when the object starts and shows it in the attached
 * Text. Update moves that Text leftward as a looping marquee. On any request failure, the error is
 * logged and the text stays unchanged.
 */
using System.Collections;
using TMPro;
using UnityEngine;
using UnityEngine.Networking;
using UnityEngine.UI;

public class DonorsScroll : MonoBehaviour
{
    Text myText;
    RectTransform myRect;
    IEnumerator Start()
    {
        myText = GetComponent<Text>();
        myRect = GetComponent<RectTransform>();

        // using disposes the request once the switch has handled its result.
        using (UnityWebRequest req = UnityWebRequest.Get("https://melvarel.com/donors.php"))
        {
            yield return req.SendWebRequest();
            switch (req.result)
            {
                case UnityWebRequest.Result.InProgress:
                    Debug.LogError("In Progress: " + req.error);
                    break;

                case UnityWebRequest.Result.Success:
                    myText.text = req.downloadHandler.text;
                    break;

                case UnityWebRequest.Result.ConnectionError:
                    Debug.LogError("Connection Error: " + req.error);
                    break;

                case UnityWebRequest.Result.ProtocolError:
                    Debug.LogError("Protocol Error: " + req.error);
                    break;
                case UnityWebRequest.Result.DataProcessingError:
                    Debug.LogError("Data Processing Error: " + req.error);
                    break;
            }
        }
    }

    void Update()
    {
        // Moves left 100 units per second until x passes -(width + 90); for example, a width of
        // 500 wraps at -590.
        if (myRect.localPosition.x > -myRect.rect.width-90)
        {
            myRect.Translate(-Time.deltaTime * 100, 0, 0);
        }
        else
        {
            // Wraps by resetting to the local origin and then shifting 180 units along its own x
            // axis, so the text re-enters from the right.
            myRect.localPosition = Vector3.zero;
            myRect.Translate(180, 0, 0);
        }
    }
}
