// Stand-in for UnityEngine.UI, UnityEngine.Events and UnityEngine.Networking (the Unity engine's UI, events and web requests): UI components keep their state only.
using System;
using System.Collections.Generic;

namespace UnityEngine.Events
{
    public delegate void UnityAction();

    public delegate void UnityAction<T0, T1>(T0 _arg0, T1 _arg1);

    /// <summary>Runtime listeners; an exception in one is logged and the next still runs.</summary>
    [Serializable]
    public class UnityEvent
    {
        private List<UnityAction> m_listeners = new List<UnityAction>();

        public void AddListener(UnityAction _call)
        {
            m_listeners.Add(_call);
        }

        public void RemoveAllListeners()
        {
            m_listeners.Clear();
        }

        public void Invoke()
        {
            foreach (UnityAction call in m_listeners.ToArray())
            {
                try
                {
                    call();
                }
                catch (Exception e)
                {
                    Debug.LogException(e);
                }
            }
        }
    }
}

namespace UnityEngine.UI
{
    public class Graphic : Behaviour
    {
        public Color color = Color.white;

        public RectTransform rectTransform { get { return (RectTransform)transform; } }
    }

    public class Image : Graphic
    {
        public Sprite sprite;
        public bool preserveAspect;
    }

    public class Selectable : Behaviour
    {
        public bool interactable = true;
    }

    public class Button : Selectable
    {
        [Serializable]
        public class ButtonClickedEvent : Events.UnityEvent
        {
        }

        public ButtonClickedEvent onClick = new ButtonClickedEvent();
    }

    public class Slider : Selectable
    {
        private float m_value;

        public float minValue = 0f;
        public float maxValue = 1f;

        /// <summary>
        /// Setting the value here only clamps it, whereas Unity's Slider also rounds it when
        /// wholeNumbers is on and raises onValueChanged.
        /// </summary>
        public float value { get { return m_value; } set { m_value = Mathf.Clamp(value, minValue, maxValue); } }
    }

    public class ScrollRect : Behaviour
    {
    }

    public class HorizontalLayoutGroup : Behaviour
    {
        public bool childControlWidth = true;
    }
}

namespace UnityEngine.Networking
{
    public class UnityWebRequest
    {
    }
}
