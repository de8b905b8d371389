using System;
using System.Collections;
using System.IO;
using UnityEngine;
using UnityEngine.Networking;

/// <summary>
/// Loads the avatar model at avatarUrl, from the avatar cache (Application.persistentDataPath +
/// "/Avatars", which Settings can delete) or else through a web request that fills the cache.
/// A new avatar of the player's own (not a showcase preview) is then saved to the account through
/// MenuSkin.AvatarValid.
/// </summary>
public class SkinLoader : MonoBehaviour
{
    public bool settingNewAvatar;
    public bool avatarShowcaseAvatar;
    public bool doneDownloading;
    // Set when a random idle animation ends; the avatar is put back where it started.
    public bool straightMeUp;
    public string avatarUrl;

    [SerializeField] private Transform avatarRoot;
    private Vector3 avatarStartPosition;
    private Quaternion avatarStartRotation;
    private byte[] avatarData;

    void Start()
    {
        if (!avatarRoot)
        {
            Animator animator = GetComponentInChildren<Animator>(true);
            if (animator)
            {
                avatarRoot = animator.transform;
            }
        }
        if (avatarRoot)
        {
            avatarStartPosition = avatarRoot.localPosition;
            avatarStartRotation = avatarRoot.localRotation;
        }
    }

    void LateUpdate()
    {
        if (straightMeUp)
        {
            straightMeUp = false;
            if (avatarRoot)
            {
                avatarRoot.localPosition = avatarStartPosition;
                avatarRoot.localRotation = avatarStartRotation;
            }
        }
    }

    public void LoadMyFuckingAvatar()
    {
        doneDownloading = false;
        StartCoroutine(DownloadAvatar(avatarUrl));
    }

    private IEnumerator DownloadAvatar(string url)
    {
        string cacheFolder = Application.persistentDataPath + "/Avatars";
        string cachePath = cacheFolder + "/" + Path.GetFileName(new Uri(url).AbsolutePath);

        if (File.Exists(cachePath))
        {
            avatarData = File.ReadAllBytes(cachePath);
        }
        else
        {
            using (UnityWebRequest request = UnityWebRequest.Get(url))
            {
                yield return request.SendWebRequest();

                if (request.result != UnityWebRequest.Result.Success)
                {
                    settingNewAvatar = false;
                    doneDownloading = true;
                    UIStuff.ReportUWRError(request);
                    yield break;
                }

                avatarData = request.downloadHandler.data;
                Directory.CreateDirectory(cacheFolder);
                File.WriteAllBytes(cachePath, avatarData);
            }
        }

        straightMeUp = true;
        doneDownloading = true;

        if (settingNewAvatar)
        {
            settingNewAvatar = false;
            // A showcase preview is only shown; the player's own new avatar is saved.
            if (!avatarShowcaseAvatar)
            {
                GetComponent<MenuSkin>().AvatarValid();
            }
        }
    }
}
