// Stand-in for the engine's UI package (namespace UnityEngine.UI): only the members that the scripts
// call. Nothing is drawn; the host types into fields and clicks buttons.
using System;
using System.Collections.Generic;

namespace UnityEngine.UI
{
    public class Text : Component
    {
        public string text = string.Empty;
        public int fontSize;
        public TextAnchor alignment;
        public bool raycastTarget;
        public Font font;
        public Color color;
    }

    public struct ColorBlock
    {
        public Color normalColor;
        public Color highlightedColor;
    }

    public class InputField : Component
    {
        public string text = string.Empty;
        public bool readOnly;
        public ColorBlock colors;
    }

    public class Button : Component
    {
        public ButtonClickedEvent onClick = new ButtonClickedEvent();

        public class ButtonClickedEvent
        {
            private readonly List<Action> listeners = new List<Action>();

            public void AddListener(Action call)
            {
                listeners.Add(call);
            }

            public void Invoke()
            {
                foreach (Action call in listeners.ToArray()) Engine.Run(call);
            }
        }

        // A clone gets its own empty onClick, or every clone would share every listener.
        internal override Component CloneTo(GameObject owner)
        {
            Button clone = (Button)base.CloneTo(owner);
            clone.onClick = new ButtonClickedEvent();
            return clone;
        }
    }
}
