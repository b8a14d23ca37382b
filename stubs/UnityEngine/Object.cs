// Stand-in for UnityEngine (the Unity engine): Object, GameObject, Component, Behaviour, MonoBehaviour, ScriptableObject and the inspector attributes.
using System;
using System.Collections;
using System.Collections.Generic;

namespace UnityEngine
{
    [AttributeUsage(AttributeTargets.Field)]
    public class SerializeField : Attribute
    {
    }

    [AttributeUsage(AttributeTargets.Field)]
    public class HideInInspector : Attribute
    {
    }

    [AttributeUsage(AttributeTargets.Field, AllowMultiple = true)]
    public class HeaderAttribute : Attribute
    {
        public readonly string header;

        public HeaderAttribute(string _header)
        {
            header = _header;
        }
    }

    [AttributeUsage(AttributeTargets.Field)]
    public class TooltipAttribute : Attribute
    {
        public readonly string tooltip;

        public TooltipAttribute(string _tooltip)
        {
            tooltip = _tooltip;
        }
    }

    /// <summary>
    /// Base of every engine object. Once destroyed it compares equal to null and is false as a bool.
    /// </summary>
    public class Object
    {
        private static int s_nextId;

        internal readonly int m_id = ++s_nextId;
        internal string m_name = string.Empty;
        internal bool m_destroyed;
        internal bool m_destroyPending;

        public string name
        {
            get { return this is Component c && !ReferenceEquals(c.m_gameObject, null) ? c.m_gameObject.m_name : m_name; }
            set
            {
                if (this is Component c && !ReferenceEquals(c.m_gameObject, null))
                    c.m_gameObject.m_name = value;
                else
                    m_name = value;
            }
        }

        public int GetInstanceID()
        {
            return m_id;
        }

        internal static bool IsNull(Object _o)
        {
            return ReferenceEquals(_o, null) || _o.m_destroyed;
        }

        public static bool operator ==(Object a, Object b)
        {
            bool an = IsNull(a), bn = IsNull(b);
            if (an || bn)
                return an && bn;
            return ReferenceEquals(a, b);
        }

        public static bool operator !=(Object a, Object b)
        {
            return !(a == b);
        }

        public static implicit operator bool(Object _o)
        {
            return !IsNull(_o);
        }

        public override string ToString()
        {
            return name + " (" + GetType().FullName + ")";
        }

        #region Static helpers

        /// <summary>
        /// Destroys at the end of the frame, or once the delay (scaled seconds) has passed.
        /// </summary>
        public static void Destroy(Object _obj, float _delay = 0f)
        {
            Engine.ScheduleDestroy(_obj, _delay);
        }

        public static void DestroyImmediate(Object _obj)
        {
            Engine.DestroyNow(_obj);
        }

        /// <summary>
        /// Keeps the root object of a GameObject or component across scene loads.
        /// </summary>
        public static void DontDestroyOnLoad(Object _target)
        {
            // Unity applies DontDestroyOnLoad only to root objects and logs a warning when it is
            // called on a child. This stub instead walks up to the root and keeps that root, so
            // calling it on a child keeps the whole hierarchy.
            GameObject go = _target as GameObject ?? (_target as Component)?.gameObject;
            if (IsNull(go))
                return;
            go.transform.root.gameObject.m_scene = Engine.KeptSceneName;
        }

        public static T Instantiate<T>(T _original) where T : Object
        {
            return (T)Engine.Instantiate(_original, null, null);
        }

        public static T Instantiate<T>(T _original, Vector3 _position, Quaternion _rotation) where T : Object
        {
            return (T)Engine.Instantiate(_original, _position, _rotation);
        }

        #endregion
    }

    public class ScriptableObject : Object
    {
        public static ScriptableObject CreateInstance(Type _type)
        {
            // Unity calls Awake and then OnEnable on a ScriptableObject it creates. This stub only
            // constructs the object and clears its name, so neither message runs.
            ScriptableObject so = (ScriptableObject)Activator.CreateInstance(_type, true);
            so.m_name = string.Empty;
            return so;
        }
    }

    public sealed class GameObject : Object
    {
        internal readonly List<Component> m_components = new List<Component>();
        internal bool m_activeSelf = true;
        internal string m_scene;   // meaningful on roots; children take their root's
        internal bool m_prefab;    // meaningful on roots
        private string m_tag = "Untagged";

        public int layer;

        public GameObject() : this("New Game Object")
        {
        }

        public GameObject(string _name)
        {
            m_name = _name;
            // Unity gives a new GameObject a plain Transform, and a RectTransform only on UI
            // objects. This stub gives every object a RectTransform, so
            // GetComponent<RectTransform>() finds one on any GameObject.
            RectTransform t = new RectTransform();
            t.m_gameObject = this;
            m_components.Add(t);
            m_scene = Engine.ActiveSceneName;
            Engine.Register(this);
        }

        public Transform transform { get { return (Transform)m_components[0]; } }
        public GameObject gameObject { get { return this; } }

        /// <summary>
        /// Unity throws when a tag that is not defined is assigned, and logs an error when
        /// CompareTag is given one. This stub accepts any string in both places and simply compares
        /// the text.
        /// </summary>
        public string tag { get { return m_tag; } set { m_tag = value; } }

        public bool CompareTag(string _tag)
        {
            return m_tag == _tag;
        }

        public bool activeSelf { get { return m_activeSelf; } }

        public bool activeInHierarchy
        {
            get { return m_activeSelf && (transform.m_parent == null || transform.m_parent.m_gameObject.activeInHierarchy); }
        }

        internal bool IsPrefab { get { return transform.root.m_gameObject.m_prefab; } }

        /// <summary>Active, in a scene (not a prefab) and not destroyed: gets messages.</summary>
        internal bool IsLive { get { return !m_destroyed && activeInHierarchy && !IsPrefab; } }

        public SceneManagement.Scene scene
        {
            get
            {
                GameObject root = transform.root.m_gameObject;
                return new SceneManagement.Scene(root.m_prefab ? null : root.m_scene);
            }
        }

        public void SetActive(bool _value)
        {
            if (m_activeSelf == _value)
                return;
            m_activeSelf = _value;
            Engine.Refresh(this);
        }

        #region Components

        public T GetComponent<T>()
        {
            foreach (Component c in m_components)
                if (c is T t)
                    return t;
            return default(T);
        }

        public T[] GetComponents<T>()
        {
            List<T> list = new List<T>();
            foreach (Component c in m_components)
                if (c is T t)
                    list.Add(t);
            return list.ToArray();
        }

        /// <summary>This object first, then its children depth first; only active objects unless asked.</summary>
        public T GetComponentInChildren<T>(bool _includeInactive = false)
        {
            T[] all = GetComponentsInChildren<T>(_includeInactive);
            return all.Length > 0 ? all[0] : default(T);
        }

        public T[] GetComponentsInChildren<T>(bool _includeInactive = false)
        {
            List<T> list = new List<T>();
            Collect(this, _includeInactive, list);
            return list.ToArray();
        }

        private static void Collect<T>(GameObject _go, bool _includeInactive, List<T> _list)
        {
            if (!_includeInactive && !_go.activeInHierarchy)
                return;
            foreach (Component c in _go.m_components)
                if (c is T t)
                    _list.Add(t);
            foreach (Transform child in _go.transform.m_children)
                Collect(child.m_gameObject, _includeInactive, _list);
        }

        public T AddComponent<T>() where T : Component
        {
            return (T)AddComponent(typeof(T));
        }

        /// <summary>Awake and OnEnable run at once on an active object (not while a scene builder runs).</summary>
        public Component AddComponent(Type _type)
        {
            Component c = (Component)Activator.CreateInstance(_type, true);
            c.m_gameObject = this;
            m_components.Add(c);
            if (c is MonoBehaviour mb)
                Engine.RefreshBehaviour(mb);
            return c;
        }

        #endregion

        /// <summary>Active scene objects with the tag.</summary>
        public static GameObject[] FindGameObjectsWithTag(string _tag)
        {
            List<GameObject> list = new List<GameObject>();
            foreach (GameObject go in Engine.Objects)
                if (go.IsLive && go.m_tag == _tag)
                    list.Add(go);
            return list.ToArray();
        }
    }

    public class Component : Object
    {
        internal GameObject m_gameObject;

        public GameObject gameObject { get { return m_gameObject; } }
        public Transform transform { get { return m_gameObject.transform; } }

        public T GetComponent<T>() { return m_gameObject.GetComponent<T>(); }
        public T[] GetComponents<T>() { return m_gameObject.GetComponents<T>(); }
        public T GetComponentInChildren<T>(bool _includeInactive = false) { return m_gameObject.GetComponentInChildren<T>(_includeInactive); }
        public T[] GetComponentsInChildren<T>(bool _includeInactive = false) { return m_gameObject.GetComponentsInChildren<T>(_includeInactive); }
    }

    public class Behaviour : Component
    {
        private bool m_enabled = true;

        public bool enabled
        {
            get { return m_enabled; }
            set
            {
                if (m_enabled == value)
                    return;
                m_enabled = value;
                if (this is MonoBehaviour mb)
                    Engine.RefreshBehaviour(mb);
            }
        }

        public bool isActiveAndEnabled { get { return m_enabled && m_gameObject != null && m_gameObject.IsLive; } }
    }

    public class MonoBehaviour : Behaviour
    {
        // Message state; never copied by Instantiate.
        internal bool m_awoken;
        internal bool m_started;
        internal bool m_enabledSent;

        /// <summary>Runs to the first yield at once. On an inactive object it logs an error and does nothing.</summary>
        public Coroutine StartCoroutine(IEnumerator _routine)
        {
            if (!m_gameObject.IsLive)
            {
                Debug.LogError("Coroutine couldn't be started because the the game object '" + name + "' is inactive!");
                return null;
            }
            return Engine.StartCoroutine(this, _routine);
        }

        /// <summary>Stops the coroutine that was started with this same IEnumerator instance.</summary>
        public void StopCoroutine(IEnumerator _routine)
        {
            Engine.StopCoroutines(this, _routine);
        }

        /// <summary>Calls the named method (private too) after the delay in scaled seconds.</summary>
        public void Invoke(string _methodName, float _time)
        {
            Engine.Invoke(this, _methodName, _time);
        }

        /// <summary>Drops the pending Invoke calls of the named method on this behaviour.</summary>
        public void CancelInvoke(string _methodName)
        {
            Engine.CancelInvoke(this, _methodName);
        }
    }

    #region Coroutines

    public class YieldInstruction
    {
    }

    public sealed class Coroutine : YieldInstruction
    {
        internal MonoBehaviour m_owner;
        internal IEnumerator m_routine;
        internal int m_frame;
        internal bool m_done;
        internal double m_resumeAt;
    }

    public sealed class WaitForSeconds : YieldInstruction
    {
        internal readonly float m_seconds;

        public WaitForSeconds(float _seconds)
        {
            m_seconds = _seconds;
        }
    }

    public class CustomYieldInstruction : IEnumerator
    {
        public virtual bool keepWaiting { get { return false; } }
        public object Current { get { return null; } }
        public bool MoveNext() { return keepWaiting; }
        public void Reset() { }
    }

    /// <summary>
    /// Unity's WaitForSecondsRealtime overrides keepWaiting and waits until the given unscaled
    /// seconds have passed. This class does not override it, so on its own keepWaiting is false and
    /// MoveNext returns false at the first call.
    /// </summary>
    public class WaitForSecondsRealtime : CustomYieldInstruction
    {
        internal readonly float m_seconds;

        public WaitForSecondsRealtime(float _time)
        {
            m_seconds = _time;
        }
    }

    public sealed class WaitUntil : CustomYieldInstruction
    {
        internal readonly Func<bool> m_predicate;

        public WaitUntil(Func<bool> _predicate)
        {
            m_predicate = _predicate;
        }

        public override bool keepWaiting { get { return !m_predicate(); } }
    }

    #endregion
}
