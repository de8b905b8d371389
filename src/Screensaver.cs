/*
 * Shows a screensaver object after a period with no key press and no mouse movement, and hides it
 * again on any input. The wait is in seconds: 120 by default, or the "ScreensaverTime" PlayerPrefs
 * value. A stored 0 turns the feature off.
 */
using UnityEngine;

public class Screensaver : MonoBehaviour
{
    [SerializeField] private GameObject screensaver;
    private float timer, waitTime = 120;
    private bool screensaverEnabled;

    public void Start()
    {
        screensaver.SetActive(false);

        if(PlayerPrefs.HasKey("ScreensaverTime"))
        {
            waitTime = PlayerPrefs.GetInt("ScreensaverTime");
        }

        if (waitTime == 0)
        {
            screensaverEnabled = false;
        } 
        else
        {
            screensaverEnabled = true;
        }

        timer = waitTime;
    }

    void Update()
    {
        if(screensaverEnabled)
        {
            // Any key press or any non-zero mouse axis in either direction counts as activity and
            // resets the timer.
            if (!Input.anyKeyDown && !(Input.GetAxis("Mouse X") > 0) && !(Input.GetAxis("Mouse Y") > 0) && !(Input.GetAxis("Mouse X") < 0) && !(Input.GetAxis("Mouse Y") < 0))
            {
                // The timer stops at zero or just below, and the screensaver stays up until
                // activity resets it.
                if (timer > 0)
                {
                    timer -= Time.deltaTime;
                }
                else
                {
                    if (!screensaver.activeInHierarchy)
                    {
                        screensaver.SetActive(true);
                    }
                }
            }
            else
            {
                timer = waitTime;
                screensaver.SetActive(false);
            }
        } 
    }
}
