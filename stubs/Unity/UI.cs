// Stand-in for UnityEngine.UI, UnityEngine.EventSystems and UnityEngine.Events: the canvas
// parts hold their settings only (nothing is drawn); Button, Slider and the events do their work.
using System;
using System.Collections.Generic;

namespace UnityEngine
{
    public enum RenderMode { ScreenSpaceOverlay, ScreenSpaceCamera, WorldSpace }

    public class Canvas : Behaviour
    {
        public RenderMode renderMode { get; set; }
        public int sortingOrder { get; set; }
    }

    public class CanvasRenderer : Component
    {
        public Color color { get; private set; }
        public void SetColor(Color c) => color = c;
    }
}

namespace UnityEngine.Events
{
    public delegate void UnityAction();
    public delegate void UnityAction<T0>(T0 arg0);

    public abstract class UnityEventBase
    {
    }

    public class UnityEvent : UnityEventBase
    {
        private readonly List<UnityAction> _listeners = new List<UnityAction>();
        public void AddListener(UnityAction call) => _listeners.Add(call);
        public void Invoke() { foreach (UnityAction a in _listeners.ToArray()) a(); }
    }

    public class UnityEvent<T0> : UnityEventBase
    {
        private readonly List<UnityAction<T0>> _listeners = new List<UnityAction<T0>>();
        public void AddListener(UnityAction<T0> call) => _listeners.Add(call);
        public void Invoke(T0 arg0) { foreach (UnityAction<T0> a in _listeners.ToArray()) a(arg0); }
    }
}

namespace UnityEngine.EventSystems
{
    public class UIBehaviour : MonoBehaviour
    {
    }

    public class EventSystem : UIBehaviour
    {
        public static EventSystem current { get; private set; }
        private void Awake() { if (!current) current = this; }
    }

    public class StandaloneInputModule : UIBehaviour
    {
    }

    public class BaseEventData
    {
    }

    public enum EventTriggerType { PointerEnter, PointerExit, PointerDown, PointerUp, PointerClick }

    public class EventTrigger : MonoBehaviour
    {
        public class TriggerEvent : Events.UnityEvent<BaseEventData> { }

        public class Entry
        {
            public EventTriggerType eventID;
            public TriggerEvent callback = new TriggerEvent();
        }

        /// <summary>
        /// Nothing in this stub ever fires these entries. In Unity, the event system calls them on
        /// pointer events.
        /// </summary>
        public List<Entry> triggers { get; } = new List<Entry>();
    }
}

namespace UnityEngine.UI
{
    using UnityEngine.EventSystems;
    using UnityEngine.Events;

    public class Graphic : UIBehaviour
    {
        public virtual Color color { get; set; } = Color.white;
        public bool raycastTarget { get; set; } = true;
        public RectTransform rectTransform => transform as RectTransform;
        public CanvasRenderer canvasRenderer => GetComponent<CanvasRenderer>() ?? gameObject.AddComponent<CanvasRenderer>();
    }

    public class MaskableGraphic : Graphic
    {
    }

    public class Image : MaskableGraphic
    {
        public enum Type { Simple, Sliced, Tiled, Filled }
        public Sprite sprite { get; set; }
        public Type type { get; set; }
        public bool preserveAspect { get; set; }
        public float pixelsPerUnitMultiplier { get; set; } = 1f;
    }

    public class RectMask2D : UIBehaviour
    {
    }

    public class Outline : UIBehaviour
    {
        public Color effectColor { get; set; }
        public Vector2 effectDistance { get; set; }
    }

    public class CanvasScaler : UIBehaviour
    {
        public enum ScaleMode { ConstantPixelSize, ScaleWithScreenSize, ConstantPhysicalSize }
        public ScaleMode uiScaleMode { get; set; }
        public Vector2 referenceResolution { get; set; }
        public float matchWidthOrHeight { get; set; }
    }

    public class GraphicRaycaster : UIBehaviour
    {
    }

    public struct ColorBlock
    {
        public Color normalColor, highlightedColor, pressedColor, selectedColor, disabledColor;
        public float fadeDuration;
    }

    public class Selectable : UIBehaviour
    {
        public Graphic targetGraphic { get; set; }
        public ColorBlock colors { get; set; }
        public bool interactable { get; set; } = true;
    }

    public class Button : Selectable
    {
        public class ButtonClickedEvent : UnityEvent { }
        public ButtonClickedEvent onClick { get; set; } = new ButtonClickedEvent();

        // The host's click: a button that is not interactable, or not live, does nothing.
        public void Click()
        {
            if (this && interactable && gameObject.activeInHierarchy)
                onClick.Invoke();
        }
    }

    public class Slider : Selectable
    {
        public enum Direction { LeftToRight, RightToLeft, BottomToTop, TopToBottom }
        public class SliderEvent : UnityEvent<float> { }

        private float _value;
        public RectTransform fillRect { get; set; }
        public RectTransform handleRect { get; set; }
        public Direction direction { get; set; }
        /// <summary>
        /// Changing minValue or maxValue here leaves the current value unclamped until the next
        /// set. In Unity, these setters clamp the value again at once.
        /// </summary>
        public float minValue { get; set; }
        public float maxValue { get; set; } = 1f;
        public bool wholeNumbers { get; set; }
        public SliderEvent onValueChanged { get; set; } = new SliderEvent();

        public float value
        {
            get => _value;
            set
            {
                float old = _value;
                SetValueWithoutNotify(value);
                if (_value != old)
                    onValueChanged.Invoke(_value);
            }
        }

        public void SetValueWithoutNotify(float input)
        {
            float v = Mathf.Clamp(input, minValue, maxValue);
            _value = wholeNumbers ? (float)Math.Round(v) : v;
        }
    }
}
