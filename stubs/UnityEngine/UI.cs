// Stand-in for Unity's UI assembly (uGUI) as plain components without drawing: UnityEngine.Events (UnityAction,
// UnityEvent), UnityEngine.EventSystems (UIBehaviour), UnityEngine.UI (Slider, Button, Text), and
// UnityEngine.SceneManagement (imported, nothing called).
using System.Collections.Generic;

namespace UnityEngine.Events
{
    public delegate void UnityAction();
    public delegate void UnityAction<T0>(T0 arg0);

    public class UnityEvent
    {
        private readonly List<UnityAction> listeners = new List<UnityAction>();
        public void AddListener(UnityAction call) { listeners.Add(call); }
        public void Invoke() { foreach (UnityAction a in listeners.ToArray()) a(); }
    }

    public abstract class UnityEvent<T0>
    {
        private readonly List<UnityAction<T0>> listeners = new List<UnityAction<T0>>();
        public void AddListener(UnityAction<T0> call) { listeners.Add(call); }
        public void Invoke(T0 arg0) { foreach (UnityAction<T0> a in listeners.ToArray()) a(arg0); }
    }
}

namespace UnityEngine.EventSystems
{
    /// <summary>Base of the UI components; a GameObject holding one gets a RectTransform.</summary>
    public abstract class UIBehaviour : MonoBehaviour
    {
        public virtual bool IsActive() { return isActiveAndEnabled; }
    }
}

namespace UnityEngine.UI
{
    using UnityEngine.Events;
    using UnityEngine.EventSystems;

    public class Selectable : UIBehaviour { }

    public class Slider : Selectable
    {
        public class SliderEvent : UnityEvent<float> { }

        private float sliderValue;

        public SliderEvent onValueChanged { get; set; } = new SliderEvent();

        /// <summary>Clamped to [0, 1] (Unity's default range); a change calls the onValueChanged listeners.</summary>
        public float value
        {
            get { return sliderValue; }
            set
            {
                float v = Mathf.Clamp(value, 0f, 1f);
                if (v == sliderValue) return;
                sliderValue = v;
                onValueChanged.Invoke(v);
            }
        }
    }

    public class Button : Selectable
    {
        public class ButtonClickedEvent : UnityEvent { }

        public ButtonClickedEvent onClick { get; set; } = new ButtonClickedEvent();
    }

    public class Text : UIBehaviour
    {
        public string text { get; set; } = "";
    }
}

namespace UnityEngine.SceneManagement
{
    /// <summary>The game only imports this namespace; no member is called.</summary>
    public static class SceneManager { }
}
