/*
 * Stand-in for Unity's UI, events and event system (UnityEngine.UI, UnityEngine.Events,
 * UnityEngine.EventSystems): the widgets' state and change events, the selected object, drags.
 * Only the members the game calls.
 */
using System;
using System.Collections.Generic;
using System.Linq;

namespace UnityEngine.Events
{
    public delegate void UnityAction();
    public delegate void UnityAction<T0>(T0 arg0);

    public abstract class UnityEventBase
    {
    }

    public class UnityEvent : UnityEventBase
    {
        readonly List<UnityAction> calls = new List<UnityAction>();

        public void AddListener(UnityAction call) { calls.Add(call); }

        public void Invoke()
        {
            foreach (var c in calls.ToList())
                c();
        }
    }

    public class UnityEvent<T0> : UnityEventBase
    {
        readonly List<UnityAction<T0>> calls = new List<UnityAction<T0>>();

        public void AddListener(UnityAction<T0> call) { calls.Add(call); }

        public void Invoke(T0 arg0)
        {
            foreach (var c in calls.ToList())
                c(arg0);
        }
    }
}

namespace UnityEngine.UI
{
    using UnityEngine.Events;

    public class Text : MonoBehaviour
    {
        public string text = string.Empty;
        public Color color = new Color(0, 0, 0, 1);
    }

    public class Image : MonoBehaviour
    {
        public Color color = new Color(1, 1, 1, 1);
    }

    public class Selectable : MonoBehaviour
    {
        public bool interactable = true;

        /// <summary>The next active, interactable selectable below this one among its siblings.</summary>
        public Selectable FindSelectableOnDown()
        {
            // Sibling order alone decides here; Unity's Selectable follows its navigation setting
            // and picks by position on screen.
            var parent = transform.parent;
            if (parent == null)
                return null;
            for (int i = parent.children.IndexOf(transform) + 1; i < parent.childCount; i++)
            {
                var s = parent.GetChild(i).GetComponent<Selectable>();
                if (s != null && s.interactable && s.gameObject.activeInHierarchy)
                    return s;
            }
            return null;
        }
    }

    public class Button : Selectable
    {
        public class ButtonClickedEvent : UnityEvent { }

        public ButtonClickedEvent onClick = new ButtonClickedEvent();
    }

    public class Toggle : Selectable
    {
        public class ToggleEvent : UnityEvent<bool> { }

        public ToggleEvent onValueChanged = new ToggleEvent();
        bool on;

        public bool isOn
        {
            get { return on; }
            set
            {
                if (on == value)
                    return;
                on = value;
                onValueChanged.Invoke(value);
            }
        }
    }

    public class Dropdown : Selectable
    {
        public class OptionData
        {
            public string text;

            public OptionData(string text) { this.text = text; }
        }

        public class DropdownEvent : UnityEvent<int> { }

        public DropdownEvent onValueChanged = new DropdownEvent();
        public List<OptionData> options = new List<OptionData>();
        int selected;

        public int value
        {
            get { return selected; }
            set
            {
                value = Math.Max(0, Math.Min(value, options.Count - 1));
                if (selected == value)
                    return;
                selected = value;
                onValueChanged.Invoke(value);
            }
        }

        /// <summary>
        /// Empty here; Unity's Dropdown rewrites its caption text and image to match the selected
        /// option.
        /// </summary>
        public void RefreshShownValue() { }
    }

    public class Slider : Selectable
    {
        public class SliderEvent : UnityEvent<float> { }

        public SliderEvent onValueChanged = new SliderEvent();
        public float minValue, maxValue = 1;
        float current;

        public float value
        {
            get { return current; }
            set
            {
                value = Mathf.Clamp(value, minValue, maxValue);
                if (current == value)
                    return;
                current = value;
                onValueChanged.Invoke(value);
            }
        }
    }

    public class Scrollbar : Selectable
    {
        /// <summary>
        /// A plain field here, while Unity's Scrollbar.value is a property clamped to 0–1 that
        /// raises onValueChanged.
        /// </summary>
        public float value;
    }

    public class InputField : Selectable
    {
        public string text = string.Empty;
    }
}

namespace UnityEngine.EventSystems
{
    public class EventSystem : MonoBehaviour
    {
        public static EventSystem current { get; set; }
        public GameObject currentSelectedGameObject { get; private set; }
        /// <summary>Set by the console: whether the last click was on a UI object.</summary>
        public static bool lastClickOnUI;

        void Awake()
        {
            current = this;
        }

        public void SetSelectedGameObject(GameObject selected)
        {
            currentSelectedGameObject = selected;
        }

        public bool IsPointerOverGameObject()
        {
            // Returns the console's flag for the last click; Unity checks whether the pointer is
            // over a UI object.
            return lastClickOnUI;
        }

        public bool IsPointerOverGameObject(int pointerId)
        {
            // The pointerId is ignored here; Unity asks about that pointer or touch.
            return lastClickOnUI;
        }
    }

    public class PointerEventData
    {
        public Vector2 delta;
    }

    public interface IDragHandler
    {
        void OnDrag(PointerEventData eventData);
    }
}
