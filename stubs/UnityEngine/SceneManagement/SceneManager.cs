// Stand-in for UnityEngine.SceneManagement.SceneManager (engine): LoadScene clears the scene
// (EngineLoop.ClearScene) and hands the name to the host's loader, which builds the new scene.
using System;

namespace UnityEngine.SceneManagement
{
    public static class SceneManager
    {
        /// <summary>Stand-in API: set by the host; builds the scene of the given name.</summary>
        public static Action<string> SceneLoader;

        public static void LoadScene(string sceneName)
        {
            EngineLoop.ClearScene();
            if (SceneLoader != null)
            {
                SceneLoader(sceneName);
            }
            else
            {
                Debug.LogWarning("SceneManager.LoadScene(" + sceneName + "): no SceneLoader set.");
            }
        }
    }
}
