// Stand-in for the engine's UI: texts, images, sliders, input fields and buttons, kept as plain values.
using System;
using System.Collections.Generic;

namespace UnityEngine.UI
{
    public class Text : Behaviour
    {
        public string text = string.Empty;
        public Color color;
    }

    public class Image : Behaviour
    {
        public Color color;
        public float fillAmount = 1;
    }

    public class Slider : Behaviour
    {
        public float value;
    }

    public class InputField : Behaviour
    {
        public string text = string.Empty;
    }

    public class Button : Behaviour
    {
        public class ButtonClickedEvent
        {
            readonly List<Action> listeners = new List<Action>();

            public void AddListener(Action call) { listeners.Add(call); }

            public void Invoke() { listeners.ForEach(l => l()); }
        }

        /// <summary>Listeners added while playing are not copied with the object.</summary>
        [NonSerialized] public ButtonClickedEvent onClick = new ButtonClickedEvent();
    }
}
