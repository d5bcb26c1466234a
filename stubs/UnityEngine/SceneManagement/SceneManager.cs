// Stand-in for the Unity engine (UnityEngine.SceneManagement): SceneManager, Scene and LoadSceneMode.
// The stand-in has no scene files besides the host's scene: a scene that isn't there loads as absent
// (Unity logs the same error), and no such scene is ever loaded.
namespace UnityEngine.SceneManagement
{
    public static class SceneManager
    {
        public static AsyncOperation LoadSceneAsync(string sceneName, LoadSceneMode mode)
        {
            Debug.LogError("Scene '" + sceneName + "' couldn't be loaded because it has not been added to the build settings");
            return new AsyncOperation(true);
        }

        public static Scene GetSceneByName(string name)
        {
            return default;
        }

        public static AsyncOperation UnloadSceneAsync(string sceneName)
        {
            return new AsyncOperation(true);
        }
    }

    public struct Scene
    {
        public bool isLoaded { get; }
    }

    public enum LoadSceneMode
    {
        Single,
        Additive
    }
}
