// Stand-in for the Unity engine: the UI (UnityEngine.UI, UnityEngine.Events, RectTransform, Canvas),
// written from the game's calls. Nothing is drawn; texts, images, buttons and sliders keep their
// state, and a button's click reaches its listeners (persistent ones come from the view file).
using System;
using System.Collections.Generic;
using System.Linq;
using UnityEngine.Events;

namespace UnityEngine
{
    public class RectTransform : Transform
    {
        public Vector2 sizeDelta;
        public Vector2 pivot = new Vector2(0.5f, 0.5f);
        public Vector2 anchorMin = new Vector2(0.5f, 0.5f);
        public Vector2 anchorMax = new Vector2(0.5f, 0.5f);

        public Rect rect
        {
            get { return new Rect(-pivot.x * sizeDelta.x, -pivot.y * sizeDelta.y, sizeDelta.x, sizeDelta.y); }
        }

        /// <summary>
        /// The anchors are never read here, so anchoredPosition is just the local position and rect
        /// and the offsets come from sizeDelta alone, whereas Unity measures anchoredPosition from
        /// the point the anchors give in the parent and adds the anchors' spread to the size.
        /// </summary>
        public Vector2 anchoredPosition
        {
            get { return localPosition; }
            set { localPosition = new Vector3(value.x, value.y, localPosition.z); }
        }

        public Vector2 offsetMax
        {
            get { return anchoredPosition + new Vector2(sizeDelta.x * (1 - pivot.x), sizeDelta.y * (1 - pivot.y)); }
            set
            {
                var min = offsetMin;
                sizeDelta = value - min;
                anchoredPosition = min + new Vector2(sizeDelta.x * pivot.x, sizeDelta.y * pivot.y);
            }
        }

        public Vector2 offsetMin
        {
            get { return anchoredPosition - new Vector2(sizeDelta.x * pivot.x, sizeDelta.y * pivot.y); }
        }
    }

    public sealed class Canvas : Behaviour
    {
    }
}

namespace UnityEngine.Events
{
    public delegate void UnityAction();

    /// <summary>Persistent listeners come from the view file: a method called on the target's behaviours.</summary>
    [Serializable]
    public class PersistentCall
    {
        public GameObject target;
        public string method;
        public object argument;

        internal void Invoke()
        {
            if (target == null)
            {
                return;
            }
            foreach (var behaviour in target.GetComponents<MonoBehaviour>())
            {
                var m = behaviour.GetType().GetMethods().FirstOrDefault(x => x.Name == method && x.GetParameters().Length == (argument == null ? 0 : 1));
                if (m == null)
                {
                    continue;
                }
                m.Invoke(behaviour, argument == null ? null : new[] { Convert.ChangeType(argument, m.GetParameters()[0].ParameterType) });
                return;
            }
            Debug.LogError("Persistent listener " + method + " not found on " + target.name);
        }
    }

    [Serializable]
    public class UnityEvent
    {
        [NonSerialized] private readonly List<UnityAction> _listeners = new List<UnityAction>();
        private List<PersistentCall> _persistent = new List<PersistentCall>();

        internal List<PersistentCall> persistent
        {
            set { _persistent = value; }
        }

        public void AddListener(UnityAction call)
        {
            _listeners.Add(call);
        }

        public void Invoke()
        {
            foreach (var call in _persistent.ToList())
            {
                call.Invoke();
            }
            foreach (var listener in _listeners.ToList())
            {
                listener();
            }
        }
    }
}

namespace UnityEngine.UI
{
    public class Graphic : Behaviour
    {
        public Color color = Color.white;

        public RectTransform rectTransform
        {
            get { return transform as RectTransform; }
        }
    }

    public class Image : Graphic
    {
        public Sprite sprite;
        public float fillAmount = 1f;

        public void SetNativeSize()
        {
            if (sprite != null && rectTransform != null)
            {
                rectTransform.sizeDelta = sprite.rect.size;
            }
        }
    }

    public class Text : Graphic
    {
        public string text = string.Empty;
    }

    public class Selectable : Behaviour
    {
    }

    public class Button : Selectable
    {
        public ButtonClickedEvent onClick = new ButtonClickedEvent();

        [Serializable]
        public class ButtonClickedEvent : UnityEvent
        {
        }
    }

    /// <summary>A value kept between 0 and maxValue; onValueChanged runs when it changes.</summary>
    public class Slider : Selectable
    {
        public float maxValue = 1f;
        public UnityEvent onValueChanged = new UnityEvent();
        private float _value;

        public float value
        {
            get { return _value; }
            set
            {
                // The lower bound is always 0 here, whereas Unity's Slider clamps between minValue
                // and maxValue, can round to whole numbers, and passes the new value to
                // onValueChanged's listeners.
                var clamped = Mathf.Clamp(value, 0f, maxValue);
                if (clamped == _value)
                {
                    return;
                }
                _value = clamped;
                onValueChanged.Invoke();
            }
        }
    }

    public class ScrollRect : Behaviour
    {
        public RectTransform content;
    }

    public class LayoutElement : Behaviour
    {
        public float minWidth;
        public float minHeight;
    }

    /// <summary>Cells of cellSize, spacing apart, in rows of constraintCount from the upper left, centred on the grid.</summary>
    public class GridLayoutGroup : Behaviour
    {
        public Vector2 cellSize;
        public Vector2 spacing;
        public int constraintCount = 1;
    }

    /// <summary>Lays out a grid's active children at once; those being destroyed at the end of the frame are left out.</summary>
    public static class LayoutRebuilder
    {
        public static void ForceRebuildLayoutImmediate(RectTransform layoutRoot)
        {
            // Only a GridLayoutGroup on layoutRoot itself is laid out here and nested layout
            // groups are left alone, whereas Unity's rebuild also goes through the layout
            // components under the root.
            var grid = layoutRoot.GetComponent<GridLayoutGroup>();
            if (grid == null)
            {
                return;
            }
            var cells = layoutRoot.Cast<Transform>().Where(t => t.gameObject.activeSelf && !PlayerLoop.DestroyPending(t.gameObject)).ToList();
            var columns = Math.Min(grid.constraintCount, cells.Count);
            var rows = (cells.Count + grid.constraintCount - 1) / grid.constraintCount;
            var step = grid.cellSize + grid.spacing;
            var first = new Vector2(-(columns - 1) * step.x / 2, (rows - 1) * step.y / 2);
            for (var i = 0; i < cells.Count; i++)
            {
                cells[i].localPosition = new Vector3(first.x + i % grid.constraintCount * step.x, first.y - i / grid.constraintCount * step.y, 0);
            }
        }
    }
}
