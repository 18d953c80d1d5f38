// Stand-in for the Unity engine (a host program, not rebuilt): the UI module. The scripts only name the namespace.
namespace UnityEngine.UI
{
    public abstract class Graphic : MonoBehaviour { }
}
