// Stand-in for the Unity engine: UnityEngine.EventSystems (event system, pointer data, pointer handler interfaces).
// There is no renderer, so nothing is hit by a UI raycast; the host or a test calls the handlers directly.
using System.Collections.Generic;

namespace UnityEngine.EventSystems
{
    public interface IEventSystemHandler
    {
    }

    public interface IPointerDownHandler : IEventSystemHandler
    {
        void OnPointerDown(PointerEventData eventData);
    }

    public interface IPointerUpHandler : IEventSystemHandler
    {
        void OnPointerUp(PointerEventData eventData);
    }

    public interface IDragHandler : IEventSystemHandler
    {
        void OnDrag(PointerEventData eventData);
    }

    public class EventSystem : MonoBehaviour
    {
        private static readonly List<EventSystem> s_EventSystems = new List<EventSystem>();

        /// <summary>
        /// The first enabled event system.
        /// </summary>
        public static EventSystem current
        {
            get
            {
                s_EventSystems.RemoveAll(s => s == null);
                return s_EventSystems.Count > 0 ? s_EventSystems[0] : null;
            }
        }

        protected virtual void OnEnable()
        {
            s_EventSystems.Add(this);
        }

        protected virtual void OnDisable()
        {
            s_EventSystems.Remove(this);
        }

        public void RaycastAll(PointerEventData eventData, List<RaycastResult> raycastResults)
        {
            raycastResults.Clear();
        }
    }

    public class BaseEventData
    {
        protected readonly EventSystem m_EventSystem;

        public BaseEventData(EventSystem eventSystem)
        {
            m_EventSystem = eventSystem;
        }
    }

    public class PointerEventData : BaseEventData
    {
        public PointerEventData(EventSystem eventSystem) : base(eventSystem)
        {
        }

        public int pointerId { get; set; }
        public Vector2 position { get; set; }
        public Vector2 delta { get; set; }
        public Vector2 pressPosition { get; set; }
    }

    public struct RaycastResult
    {
        public GameObject gameObject { get; set; }
    }
}
