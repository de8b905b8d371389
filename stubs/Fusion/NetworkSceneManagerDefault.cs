// Stand-in for Photon Fusion NetworkSceneManagerDefault/INetworkSceneManager: loads the runner's scene through SceneManager (build index, else path).
using System;
using UnityEngine;
using UnityEngine.SceneManagement;

namespace Fusion
{
    public interface INetworkSceneManager
    {
        bool IsBusy { get; }
        void LoadScene(NetworkRunner runner, SceneRef scene);
    }

    public class NetworkSceneManagerDefault : MonoBehaviour, INetworkSceneManager
    {
        AsyncOperation loading;

        public bool IsBusy => loading != null && !loading.isDone;

        /// <summary>
        /// Loads only in single mode; Fusion's LoadScene also takes load parameters (single or
        /// additive) and returns an async operation to await.
        /// </summary>
        public void LoadScene(NetworkRunner runner, SceneRef scene)
        {
            loading = null;
            try
            {
                int index = scene.IsIndex ? scene.AsIndex : SceneUtility.GetBuildIndexByScenePath(scene.AsPath);
                loading = index >= 0 ? SceneManager.LoadSceneAsync(index) : SceneManager.LoadSceneAsync(scene.AsPath);
            }
            catch (Exception e)
            {
                Debug.LogError($"Fusion: cannot load {scene}: {e.Message}");
            }
        }
    }
}
