/*
 * Checks the typed room name and, if valid, asks the NetManager to start or join a Fusion
 * Shared-mode session under that name in scene index 2. An empty name or one containing "#" shows
 * a notification and goes no further.
 */
using UnityEngine;
using UnityEngine.UI;
using Fusion;
using FiveMinuteChat.UI;
using UnityEngine.SocialPlatforms;
using UnityEngine.Networking;

public class PrivateGame : MonoBehaviour
{
    [SerializeField] private InputField roomName;

    public void JoinOrCreatePrivateGame()
    {
        if(roomName.text.Length == 0)
        {
            UIStuff.ShowNotification(LangStrings.errorEnterARoomName);
        }
        else
        {
            if(roomName.text.Contains("#"))
            {
                UIStuff.ShowNotification(LangStrings.privateRoomIllegalCharacter);
            }
            else
            {
                // The coroutine runs on the NetManager rather than on this component, so it keeps
                // running under that object's lifetime. The same session name, lobby name and app
                // settings send every player who types a given room name to the same session.
                FindObjectOfType<NetManager>().StartCoroutine(FindObjectOfType<NetManager>().CheckUserInfoThenLoadLevel(2, new StartGameArgs
                {
                    GameMode = GameMode.Shared,
                    SessionName = roomName.text,
                    SceneManager = GameObject.FindWithTag("NetManager").GetComponent<NetworkSceneManagerDefault>(),
                    Scene = SceneRef.FromIndex(2),
                    CustomLobbyName = "TheLobby",
                    CustomPhotonAppSettings = CommonVars.appSettings,
                    AuthValues = AccountInfo.authValues
                }, false, false));
            }
        }
    }
}
