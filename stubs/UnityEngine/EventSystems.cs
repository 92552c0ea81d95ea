// Stand-in for the Unity engine: the UnityEngine.EventSystems namespace, which the code imports (nothing from it is called).
namespace UnityEngine.EventSystems
{
    public class EventSystem : MonoBehaviour
    {
    }
}
