// Stand-in for Unity's UnityEngine.EventSystems (pointer handler interfaces, PointerEventData, EventSystem; engine; not the real Unity code).
using UnityEngine;

namespace UnityEngine.EventSystems
{
    public interface IPointerDownHandler
    {
        void OnPointerDown(PointerEventData eventData);
    }

    public interface IPointerUpHandler
    {
        void OnPointerUp(PointerEventData eventData);
    }

    public interface IPointerExitHandler
    {
        void OnPointerExit(PointerEventData eventData);
    }

    public class PointerEventData
    {
        public bool dragging { get; set; }
    }

    public class EventSystem : MonoBehaviour
    {
        private static EventSystem s_Current;

        // Unity scenes carry one EventSystem; here it is made on first use and kept across scene loads.
        public static EventSystem current
        {
            get
            {
                if (s_Current == null)
                {
                    GameObject go = new GameObject("EventSystem");
                    DontDestroyOnLoad(go);
                    s_Current = go.AddComponent<EventSystem>();
                }
                return s_Current;
            }
        }

        // Stand-in: the simulated pointer is never over a UI object.
        public bool IsPointerOverGameObject()
        {
            return false;
        }
    }
}
