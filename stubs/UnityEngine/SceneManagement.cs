// Stand-in for the Unity engine: scenes are builders that the host registers by name.
using UnityEngine.Events;

namespace UnityEngine.SceneManagement
{
    public enum LoadSceneMode { Single, Additive }

    public struct Scene
    {
        public string name { get; internal set; }
    }

    public static class SceneManager
    {
        public static event UnityAction<Scene, LoadSceneMode> sceneLoaded;

        public static Scene GetActiveScene() { return new Scene { name = EngineLoop.ActiveScene }; }

        /// <summary>Takes effect at the end of the frame: the old scene's objects are destroyed, then the builder runs.</summary>
        public static void LoadScene(string sceneName) { EngineLoop.LoadScene(sceneName); }
        public static void LoadScene(string sceneName, LoadSceneMode mode) { EngineLoop.LoadScene(sceneName); }

        internal static void FireLoaded(string name)
        {
            sceneLoaded?.Invoke(new Scene { name = name }, LoadSceneMode.Single);
        }

        internal static void Reset() { sceneLoaded = null; }
    }
}
