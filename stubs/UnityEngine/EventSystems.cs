// Stand-in for the Unity engine: UnityEngine.EventSystems.EventSystem (holds its settings)
namespace UnityEngine.EventSystems
{
    public class EventSystem : Behaviour
    {
        public int pixelDragThreshold = 10;
    }
}
