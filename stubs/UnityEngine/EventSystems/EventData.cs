// Stand-in for UnityEngine.EventSystems BaseEventData, PointerEventData and RaycastResult (UI).
namespace UnityEngine.EventSystems
{
    public class BaseEventData
    {
        private readonly EventSystem m_eventSystem;

        public BaseEventData(EventSystem eventSystem)
        {
            m_eventSystem = eventSystem;
        }
    }

    /// <summary>Pointer event: position in screen pixels (origin bottom-left), like Input.mousePosition.</summary>
    public class PointerEventData : BaseEventData
    {
        public PointerEventData(EventSystem eventSystem) : base(eventSystem)
        {
        }

        public Vector2 position { get; set; }
        public int clickCount { get; set; }
        /// <summary>The object the pointer is over.</summary>
        public GameObject pointerEnter { get; set; }
        /// <summary>The object that received the pointer down (or that will get the click).</summary>
        public GameObject pointerPress { get; set; }
    }

    /// <summary>One hit of EventSystem.RaycastAll.</summary>
    public struct RaycastResult
    {
        public GameObject gameObject { get; set; }
        public int index;
    }
}
