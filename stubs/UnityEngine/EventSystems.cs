// Stand-in for the Unity engine: UnityEngine.EventSystems.EventSystem (holds its settings)
namespace UnityEngine.EventSystems
{
    public class EventSystem : Behaviour
    {
        private static EventSystem found;
        public int pixelDragThreshold = 10;

        public static EventSystem current
        {
            get
            {
                if (found == null)
                {
                    found = Object.FindObjectOfType<EventSystem>();
                }
                return found;
            }
        }
    }
}
