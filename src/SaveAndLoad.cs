using UnityEngine;

/// <summary>
/// Keeps the auto-login choice on this machine: the hashed login device id and whether to log in
/// by it on the next start.
/// </summary>
public class SaveAndLoad : MonoBehaviour
{
    /// <summary>
    /// [0] the saved login device id, [1] "True" or "False" for auto login.
    /// </summary>
    public string[] LoadLoginInfo()
    {
        return new string[]
        {
            PlayerPrefs.GetString("LoginDeviceID", ""),
            PlayerPrefs.GetString("AutoLogin", false.ToString())
        };
    }

    public void SaveAutoLoginInfo(bool autoLogin, string loginDeviceID)
    {
        PlayerPrefs.SetString("AutoLogin", autoLogin.ToString());
        PlayerPrefs.SetString("LoginDeviceID", loginDeviceID);
        PlayerPrefs.Save();
    }
}
