// Stand-in for Unity's UI package (UnityEngine.UI and UnityEngine.Events): text, images, buttons
// and input fields as plain components, with only the members the game and the example host use.
using System.Collections.Generic;

namespace UnityEngine.Events
{
    public delegate void UnityAction();

    public class UnityEvent
    {
        readonly List<UnityAction> calls = new List<UnityAction>();
        public void AddListener(UnityAction call) => calls.Add(call);
        public void Invoke() => calls.ForEach(call => call());
    }
}

namespace UnityEngine.UI
{
    public class Graphic : Behaviour
    {
        public Color color = Color.white;
    }

    public class Text : Graphic
    {
        public string text = "";
    }

    public class Image : Graphic { }

    public class Button : Behaviour
    {
        public class ButtonClickedEvent : Events.UnityEvent { }

        public bool interactable = true;
        public ButtonClickedEvent onClick = new ButtonClickedEvent();

        // Listeners added in code stay with the original, as in the engine.
        internal override Component Clone()
        {
            Button copy = (Button)base.Clone();
            copy.onClick = new ButtonClickedEvent();
            return copy;
        }
    }

    public class InputField : Behaviour
    {
        /// <summary>The child Text that shows what was typed.</summary>
        public Text textComponent;
        string value = "";

        public string text
        {
            get => value;
            set
            {
                this.value = value;
                if (textComponent != null)
                    textComponent.text = value;
            }
        }
    }
}
