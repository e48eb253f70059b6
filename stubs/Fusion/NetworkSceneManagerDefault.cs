// Stand-in for Photon Fusion's NetworkSceneManagerDefault: the runner's scene loads go through the engine's SceneManager.
using UnityEngine;
using UnityEngine.SceneManagement;

namespace Fusion
{
    public class NetworkSceneManagerDefault : MonoBehaviour
    {
        internal void LoadEngineScene(string sceneName)
        {
            SceneManager.LoadScene(sceneName);
        }
    }
}
