// Stand-in for the Unity engine (a host program, not rebuilt): scene management. The scripts only name the namespace.
namespace UnityEngine.SceneManagement
{
    public static class SceneManager { }
}
