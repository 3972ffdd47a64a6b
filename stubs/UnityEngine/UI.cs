// Stand-in for the Unity engine's UI and events: a text label and a toggle whose change event the
// scene wires. Own code, written from the game's callers; nothing is drawn.
using System;
using System.Collections.Generic;

namespace UnityEngine.Events
{
    public delegate void UnityAction<T0>(T0 arg0);

    public class UnityEvent<T0>
    {
        readonly List<UnityAction<T0>> listeners = new List<UnityAction<T0>>();
        public void AddListener(UnityAction<T0> call) { listeners.Add(call); }
        public void Invoke(T0 arg0) { foreach (UnityAction<T0> call in listeners.ToArray()) call(arg0); }
    }
}

namespace UnityEngine.UI
{
    public class Text : MonoBehaviour
    {
        public string text = "";
    }

    /// <summary>onValueChanged fires whenever isOn changes.</summary>
    public class Toggle : MonoBehaviour
    {
        [NonSerialized] public Events.UnityEvent<bool> onValueChanged = new Events.UnityEvent<bool>();
        bool isOnValue;

        public bool isOn
        {
            get { return isOnValue; }
            set
            {
                if (value == isOnValue) return;
                isOnValue = value;
                onValueChanged.Invoke(value);
            }
        }
    }
}
