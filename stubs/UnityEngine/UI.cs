// Stand-in for the Unity engine: the UI components, events and event system that the game and its
// player call. It draws nothing; it holds what each element shows and lets clicks reach the
// buttons and sliders. It is not Unity's code.
using System;
using UnityEngine.Events;
using UnityEngine.UI;

namespace UnityEngine.Events
{
    public delegate void UnityAction();
    public delegate void UnityAction<T0>(T0 arg0);
    public delegate void UnityAction<T0, T1>(T0 arg0, T1 arg1);

    public class UnityEvent
    {
        private UnityAction listeners;

        public void AddListener(UnityAction call) => listeners += call;
        internal void Invoke() => listeners?.Invoke();
    }

    public class UnityEvent<T0>
    {
        private UnityAction<T0> listeners;

        public void AddListener(UnityAction<T0> call) => listeners += call;
        internal void Invoke(T0 arg0) => listeners?.Invoke(arg0);
    }
}

namespace UnityEngine.EventSystems
{
    public sealed class EventSystem : MonoBehaviour
    {
        /// <summary>
        /// As in Unity, the event system handles the pointer in its own Update. A click goes to the
        /// topmost live graphic that catches rays and holds the point, the last such in draw order,
        /// and then to the nearest selectable on that object or above it, if it is interactable.
        /// </summary>
        private void Update()
        {
            if (!(Host.Click is Vector2 point)) return;
            Host.Click = null;
            Graphic hit = null;
            foreach (Component part in Host.Live())
            {
                if (part is Graphic graphic && graphic.raycastTarget && graphic.rectTransform.WorldRect() is Rect r &&
                    point.x >= r.x && point.x <= r.x + r.width && point.y >= r.y && point.y <= r.y + r.height) hit = graphic;
            }
            for (Transform t = hit?.transform; t != null; t = t.parent)
            {
                Selectable selectable = t.gameObject.GetComponent<Selectable>();
                if (selectable == null) continue;
                if (selectable.interactable) selectable.Press(point);
                return;
            }
        }
    }

    public sealed class StandaloneInputModule : Component
    {
    }
}

namespace UnityEngine.UI
{
    public sealed class CanvasScaler : Component
    {
        public enum ScaleMode { ScaleWithScreenSize }

        public ScaleMode uiScaleMode;
        public Vector2 referenceResolution;
        public float matchWidthOrHeight;
    }

    public sealed class GraphicRaycaster : Component
    {
    }

    public sealed class RectMask2D : Component
    {
    }

    public class Graphic : Component
    {
        public Color color = Color.white;
        public bool raycastTarget = true;
        public RectTransform rectTransform => (RectTransform)transform;
    }

    public sealed class Image : Graphic
    {
        public enum Type { Simple, Sliced, Filled }
        public enum FillMethod { Horizontal, Radial360 }

        private float fill = 1f;
        public Sprite sprite;
        public Type type;
        public FillMethod fillMethod;
        public int fillOrigin;
        public bool fillClockwise = true;

        public float fillAmount
        {
            get => fill;
            set => fill = Mathf.Clamp01(value);
        }
    }

    public enum FontStyle { Normal, Bold }
    public enum TextAnchor { MiddleLeft, MiddleCenter, MiddleRight }
    public enum HorizontalWrapMode { Wrap, Overflow }
    public enum VerticalWrapMode { Truncate, Overflow }

    public sealed class Text : Graphic
    {
        public string text;
        public Font font;
        public int fontSize = 14;
        public FontStyle fontStyle;
        public TextAnchor alignment;
        public HorizontalWrapMode horizontalOverflow;
        public VerticalWrapMode verticalOverflow;
    }

    public struct ColorBlock
    {
        public Color normalColor, highlightedColor, pressedColor, disabledColor;
    }

    public class Selectable : Component
    {
        public bool interactable = true;
        public Graphic targetGraphic;
        public ColorBlock colors;

        internal virtual void Press(Vector2 point)
        {
        }
    }

    public sealed class Button : Selectable
    {
        public UnityEvent onClick = new UnityEvent();

        internal override void Press(Vector2 point) => onClick.Invoke();
    }

    public sealed class Slider : Selectable
    {
        private float current;
        public float minValue;
        public float maxValue = 1f;
        public RectTransform fillRect, handleRect;
        public UnityEvent<float> onValueChanged = new UnityEvent<float>();

        /// <summary>
        /// Kept within minValue and maxValue; listeners hear only a change.
        /// </summary>
        public float value
        {
            get => current;
            set
            {
                float before = current;
                SetValueWithoutNotify(value);
                if (current != before) onValueChanged.Invoke(current);
            }
        }

        public void SetValueWithoutNotify(float input) => current = Math.Max(minValue, Math.Min(maxValue, input));

        /// <summary>
        /// minValue at the left edge of the slider's rectangle, maxValue at the right.
        /// </summary>
        internal override void Press(Vector2 point)
        {
            Rect r = ((RectTransform)transform).WorldRect();
            value = Mathf.Lerp(minValue, maxValue, (point.x - r.x) / r.width);
        }
    }
}
