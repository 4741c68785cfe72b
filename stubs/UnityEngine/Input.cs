// Stand-in for the Unity engine: input and the event system, written from the game's calls. The
// host sets touches, keys and scroll for the next frame (they last one frame) and the mouse
// position; a click reaches a button's listeners and the object's IPointerClickHandlers. The UI
// under a screen point is found only where a rect is known (a RectTransform with a size), else nothing.
using System.Collections.Generic;
using System.Linq;
using UnityEngine.UI;

namespace UnityEngine
{
    public enum TouchPhase
    {
        Began,
        Moved,
        Ended
    }

    public enum KeyCode
    {
        None,
        Escape
    }

    public struct Touch
    {
        public int fingerId { get; set; }
        public Vector2 position { get; set; }
        public Vector2 deltaPosition { get; set; }
        public TouchPhase phase { get; set; }
    }

    public static class Input
    {
        private static List<Touch> _nextTouches = new List<Touch>();
        private static List<KeyCode> _nextKeys = new List<KeyCode>();
        private static Vector2 _nextScroll;
        private static List<KeyCode> _keys = new List<KeyCode>();

        public static Vector3 mousePosition { get; set; }
        public static Vector2 mouseScrollDelta { get; private set; }
        public static Touch[] touches { get; private set; } = new Touch[0];

        public static int touchCount
        {
            get { return touches.Length; }
        }

        public static bool GetKeyDown(KeyCode key)
        {
            return _keys.Contains(key);
        }

        /// <summary>For the host: a touch in the next frame.</summary>
        public static void QueueTouch(Touch touch)
        {
            _nextTouches.Add(touch);
        }

        /// <summary>For the host: a key pressed in the next frame.</summary>
        public static void QueueKeyDown(KeyCode key)
        {
            _nextKeys.Add(key);
        }

        /// <summary>For the host: the scroll wheel in the next frame.</summary>
        public static void QueueScroll(Vector2 delta)
        {
            _nextScroll = delta;
        }

        internal static void NextFrame()
        {
            touches = _nextTouches.ToArray();
            _keys = _nextKeys;
            mouseScrollDelta = _nextScroll;
            _nextTouches = new List<Touch>();
            _nextKeys = new List<KeyCode>();
            _nextScroll = Vector2.zero;
        }
    }
}

namespace UnityEngine.EventSystems
{
    public interface IEventSystemHandler
    {
    }

    public interface IPointerClickHandler : IEventSystemHandler
    {
        void OnPointerClick(PointerEventData eventData);
    }

    public class BaseEventData
    {
        public BaseEventData(EventSystem eventSystem)
        {
        }
    }

    public class PointerEventData : BaseEventData
    {
        public PointerEventData(EventSystem eventSystem) : base(eventSystem)
        {
        }

        public Vector2 position { get; set; }
    }

    public struct RaycastResult
    {
    }

    public class EventSystem : Behaviour
    {
        /// <summary>The enabled event system in the scene.</summary>
        public static EventSystem current
        {
            get
            {
                return PlayerLoop.SceneObjects(false).Select(go => go.GetComponent<EventSystem>()).FirstOrDefault(e => e != null && e.enabled);
            }
        }

        /// <summary>The UI graphics under a screen point, topmost first (UI positions are screen pixels).</summary>
        public void RaycastAll(PointerEventData eventData, List<RaycastResult> raycastResults)
        {
            var hits = PlayerLoop.SceneObjects(false)
                .Where(go => go.GetComponentInParent<Canvas>() != null && go.transform is RectTransform)
                .Where(go => go.GetComponents<Graphic>().Any(g => g.enabled))
                .Where(go =>
                {
                    var rt = (RectTransform)go.transform;
                    var r = rt.rect;
                    return r.width > 0 && r.height > 0 && new Rect(r.x + rt.position.x, r.y + rt.position.y, r.width, r.height).Contains(eventData.position);
                })
                .Reverse();
            raycastResults.AddRange(hits.Select(go => new RaycastResult()));
        }

        /// <summary>
        /// For the host: a click on an object, as a pointer makes it: pointer down and up, then the
        /// click, which reaches its button, its pointer-click handlers and its event trigger. A
        /// handler that throws is logged and the others still run.
        /// </summary>
        public static bool Click(GameObject target)
        {
            if (target == null || !target.activeInHierarchy)
            {
                return false;
            }
            // Only an enabled graphic catches the pointer: a button whose graphics are all disabled can't be clicked.
            var graphics = target.GetComponentsInChildren<Graphic>();
            if (graphics.Length > 0 && !graphics.Any(g => g.enabled))
            {
                return false;
            }
            var handled = EventTrigger.Raise(target, EventTriggerType.PointerDown);
            handled |= EventTrigger.Raise(target, EventTriggerType.PointerUp);
            var button = target.GetComponent<Button>();
            if (button != null && button.enabled)
            {
                PlayerLoop.Guard(button.onClick.Invoke);
                handled = true;
            }
            foreach (var handler in target.GetComponents<IPointerClickHandler>())
            {
                PlayerLoop.Guard(() => handler.OnPointerClick(new PointerEventData(current)));
                handled = true;
            }
            return EventTrigger.Raise(target, EventTriggerType.PointerClick) || handled;
        }
    }

    public enum EventTriggerType
    {
        PointerDown,
        PointerUp,
        PointerClick
    }

    /// <summary>Entries with persistent listeners, as the view file gives them.</summary>
    public class EventTrigger : Behaviour
    {
        public List<Entry> triggers = new List<Entry>();

        [System.Serializable]
        public class Entry
        {
            public EventTriggerType eventID;
            public Events.UnityEvent callback = new Events.UnityEvent();
        }

        /// <summary>For the host: runs the entries of one event type, as a pointer would; false when there are none.</summary>
        public static bool Raise(GameObject target, EventTriggerType type)
        {
            var trigger = target.GetComponent<EventTrigger>();
            if (trigger == null || !trigger.enabled || !target.activeInHierarchy)
            {
                return false;
            }
            var entries = trigger.triggers.Where(e => e.eventID == type).ToList();
            foreach (var entry in entries)
            {
                PlayerLoop.Guard(entry.callback.Invoke);
            }
            return entries.Count > 0;
        }
    }
}
