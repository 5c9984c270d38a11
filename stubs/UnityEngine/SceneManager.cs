// Stand-in for Unity's UnityEngine.SceneManagement.SceneManager (engine; not the real Unity code).
namespace UnityEngine.SceneManagement
{
    public static class SceneManager
    {
        // Inside a frame the load happens at the end of that frame (as in Unity); outside a frame, at once.
        public static void LoadScene(string sceneName) => EngineLoop.LoadScene(sceneName);
    }
}
