// Stand-in for the Unity engine's UI: texts, buttons with listeners, input fields, images and
// scrollbars.
using System;
using System.Collections.Generic;

namespace UnityEngine.UI
{
    public class Graphic : Behaviour { public Color color = Color.white; }
    public class Text : Graphic { public string text = string.Empty; }
    public class Image : Graphic { public Sprite sprite; }

    public class UnityEvent
    {
        readonly List<Action> listeners = new List<Action>();
        public void AddListener(Action a) { listeners.Add(a); }
        public void Invoke() { foreach (var a in listeners.ToArray()) a(); }
    }

    public class Button : Behaviour
    {
        public bool interactable = true;
        public UnityEvent onClick = new UnityEvent();
    }

    /// <summary>Its text is shown on its text component (a child named "Text").</summary>
    public class InputField : Behaviour
    {
        string value = string.Empty;
        public Text textComponent;
        public Graphic placeholder;
        public string text
        {
            get { return value; }
            set { this.value = value; if (textComponent != null) textComponent.text = value; }
        }
    }

    /// <summary>Its value stays between 0 and 1.</summary>
    public class Scrollbar : Behaviour
    {
        float current;
        public UnityEvent onValueChanged = new UnityEvent();
        public float value
        {
            get { return current; }
            set { current = Math.Clamp(value, 0f, 1f); onValueChanged.Invoke(); }
        }
    }
}
