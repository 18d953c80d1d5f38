// Stand-in for the Unity engine (a host program, not rebuilt): scene management.
namespace UnityEngine.SceneManagement
{
    public static class SceneManager
    {
        // A scene has no content here: loading one only unloads the objects of the current scene, as the engine does.
        public static void LoadScene(string sceneName) { EngineLoop.UnloadScene(); }
    }
}
