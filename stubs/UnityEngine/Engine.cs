// Stand-in for UnityEngine (the Unity engine): the player loop. Engine is the host's handle on it (scenes, frames, pointer, focus, quit);
// the rest is what the Unity player does between the scripts: messages, coroutines, Invoke, destroys, scene loads, 2D triggers and mouse events.
using System;
using System.Collections;
using System.Collections.Generic;
using System.Reflection;
using UnityEngine.SceneManagement;

namespace UnityEngine
{
    public static class Engine
    {
        internal const string KeptSceneName = "DontDestroyOnLoad";
        /// <summary>
        /// Every frame advances unscaled time by this fixed 1/60 s. In Unity, frame time varies
        /// with the real frame rate.
        /// </summary>
        internal const float FrameTime = 1f / 60f;
        private const double Epsilon = 1e-6;

        private class Invocation
        {
            public MonoBehaviour owner;
            public MethodInfo method;
            public double due;
        }

        private class PendingDestroy
        {
            public Object target;
            public double due;
        }

        private static readonly List<GameObject> s_objects = new List<GameObject>();
        private static readonly List<GameObject> s_built = new List<GameObject>();
        private static readonly Dictionary<string, Action> s_scenes = new Dictionary<string, Action>();
        private static readonly List<Coroutine> s_coroutines = new List<Coroutine>();
        private static readonly List<Invocation> s_invokes = new List<Invocation>();
        private static readonly List<PendingDestroy> s_destroys = new List<PendingDestroy>();
        private static readonly Dictionary<(Type, string), MethodInfo> s_messages = new Dictionary<(Type, string), MethodInfo>();
        private static HashSet<(Collider2D, Collider2D)> s_contacts = new HashSet<(Collider2D, Collider2D)>();
        private static readonly List<string> s_log = new List<string>();

        private static bool s_building;
        private static string s_activeScene = string.Empty;
        private static string s_pendingScene;
        private static Vector3 s_pointer;
        private static bool s_pressed;
        private static bool s_wasPressed;
        private static GameObject s_mouseTarget;

        internal static int s_frame;
        internal static double s_time;
        internal static double s_unscaledTime;
        internal static int s_exceptionCount;

        #region Host API

        /// <summary>_build creates the scene's objects.</summary>
        public static void RegisterScene(string _name, Action _build)
        {
            s_scenes[_name] = _build;
        }

        /// <summary>Loads the scene at once, as SceneManager.LoadScene does at the end of a frame.</summary>
        public static void LoadFirstScene(string _name)
        {
            LoadScene(_name);
        }

        /// <summary>Runs one frame of 1/60 s.</summary>
        public static void Frame()
        {
            s_frame++;
            s_time += Time.deltaTime;
            s_unscaledTime += FrameTime;

            PointerMessages();

            foreach (MonoBehaviour mb in Behaviours())
            {
                if (!mb.m_started && mb.isActiveAndEnabled && !DestroyPending(mb))
                {
                    mb.m_started = true;
                    Send(mb, "Start", null);
                }
            }

            foreach (MonoBehaviour mb in Behaviours())
                if (mb.m_started && mb.isActiveAndEnabled)
                    Send(mb, "Update", null);

            RunCoroutines();
            RunInvokes();
            MEC.Timing.Tick();
            DG.Tweening.DOTween.Tick();
            // Trigger messages go out here, after Update, coroutines, Invoke and tweens. Unity
            // runs the 2D physics step and sends its trigger messages before Update in a frame.
            Triggers();
            RunDestroys();

            if (s_pendingScene != null)
            {
                string scene = s_pendingScene;
                s_pendingScene = null;
                LoadScene(scene);
            }
        }

        /// <summary>Pointer state in screen pixels; the mouse messages go out in the next Frame.</summary>
        public static void SetPointer(Vector3 _screenPosition, bool _pressed)
        {
            s_pointer = _screenPosition;
            s_pressed = _pressed;
        }

        /// <summary>OnApplicationFocus(_focus) to every active, enabled behaviour.</summary>
        public static void Focus(bool _focus)
        {
            foreach (MonoBehaviour mb in Behaviours())
                if (mb.isActiveAndEnabled)
                    Send(mb, "OnApplicationFocus", _focus);
        }

        /// <summary>OnApplicationQuit to every active, enabled behaviour, then PlayerPrefs.Save().</summary>
        public static void Quit()
        {
            foreach (MonoBehaviour mb in Behaviours())
                if (mb.isActiveAndEnabled)
                    Send(mb, "OnApplicationQuit", null);
            PlayerPrefs.Save();
        }

        /// <summary>Marks a hierarchy as an asset: in no scene, no messages, not destroyed by scene loads.</summary>
        public static void MakePrefab(GameObject _root)
        {
            _root.m_prefab = true;
        }

        /// <summary>Exceptions logged (Debug.LogException) since the last Reset.</summary>
        public static int ExceptionCount { get { return s_exceptionCount; } }

        /// <summary>Every Debug.Log* / LogException line since the last Reset.</summary>
        public static List<string> Log { get { return s_log; } }

        /// <summary>A new run in the same process: forgets every object, scene, timer and log line.</summary>
        public static void Reset()
        {
            foreach (GameObject go in s_objects)
            {
                go.m_destroyed = true;
                foreach (Component c in go.m_components)
                    c.m_destroyed = true;
            }
            s_objects.Clear();
            s_built.Clear();
            s_scenes.Clear();
            s_coroutines.Clear();
            s_invokes.Clear();
            s_destroys.Clear();
            s_contacts.Clear();
            s_log.Clear();
            s_building = false;
            s_activeScene = string.Empty;
            s_pendingScene = null;
            s_pointer = Vector3.zero;
            s_pressed = s_wasPressed = false;
            s_mouseTarget = null;
            s_frame = 0;
            s_time = s_unscaledTime = 0;
            s_exceptionCount = 0;
            Time.timeScale = 1f;
            SceneManager.ClearSceneLoaded();
            Resources.ClearCache();
            DG.Tweening.DOTween.ResetAll();
            MEC.Timing.ResetAll();
        }

        #endregion

        #region Objects

        internal static string ActiveSceneName { get { return s_activeScene; } }
        internal static Vector3 PointerPosition { get { return s_pointer; } }
        internal static IReadOnlyList<GameObject> Objects { get { return s_objects; } }

        internal static void Register(GameObject _go)
        {
            s_objects.Add(_go);
            if (s_building)
                s_built.Add(_go);
        }

        internal static void AddLog(string _line)
        {
            s_log.Add(_line);
        }

        /// <summary>Behaviours of scene objects in creation order, as a snapshot.</summary>
        private static List<MonoBehaviour> Behaviours()
        {
            List<MonoBehaviour> list = new List<MonoBehaviour>();
            foreach (GameObject go in s_objects)
                foreach (Component c in go.m_components)
                    if (c is MonoBehaviour mb)
                        list.Add(mb);
            return list;
        }

        /// <summary>Destroy (with no delay) was called on it or on an object above it: it gets no Start.</summary>
        private static bool DestroyPending(MonoBehaviour _mb)
        {
            if (_mb.m_destroyPending)
                return true;
            for (Transform t = _mb.transform; t != null; t = t.m_parent)
                if (t.m_gameObject.m_destroyPending)
                    return true;
            return false;
        }

        internal static void ScheduleDestroy(Object _obj, float _delay)
        {
            if (Object.IsNull(_obj))
                return;
            if (_delay <= 0f)
                _obj.m_destroyPending = true;
            s_destroys.Add(new PendingDestroy { target = _obj, due = s_time + _delay });
        }

        private static void RunDestroys()
        {
            foreach (PendingDestroy d in s_destroys.ToArray())
            {
                if (d.due > s_time + Epsilon)
                    continue;
                s_destroys.Remove(d);
                DestroyNow(d.target);
            }
        }

        /// <summary>
        /// No OnDestroy message is sent here when a behaviour or its object is destroyed. Unity
        /// calls OnDestroy on destroyed behaviours whose object had been active.
        /// </summary>
        internal static void DestroyNow(Object _obj)
        {
            if (Object.IsNull(_obj))
                return;
            if (_obj is GameObject go)
            {
                SendDisable(go);
                Transform parent = go.transform.m_parent;
                if (parent != null)
                    parent.m_children.Remove(go.transform);
                MarkDestroyed(go);
            }
            else if (_obj is Transform)
            {
                Debug.LogError("Destroying the transform component is not permitted. Destroy the game object instead.");
            }
            else if (_obj is Component c)
            {
                if (c is MonoBehaviour mb && mb.m_enabledSent)
                {
                    mb.m_enabledSent = false;
                    Send(mb, "OnDisable", null);
                }
                c.m_destroyed = true;
                c.m_gameObject.m_components.Remove(c);
            }
            else
            {
                _obj.m_destroyed = true;
            }
        }

        private static void SendDisable(GameObject _go)
        {
            foreach (Component c in _go.m_components.ToArray())
            {
                if (c is MonoBehaviour mb && mb.m_enabledSent)
                {
                    mb.m_enabledSent = false;
                    Send(mb, "OnDisable", null);
                }
            }
            foreach (Transform child in _go.transform.m_children.ToArray())
                SendDisable(child.m_gameObject);
        }

        private static void MarkDestroyed(GameObject _go)
        {
            _go.m_destroyed = true;
            foreach (Component c in _go.m_components)
                c.m_destroyed = true;
            s_objects.Remove(_go);
            foreach (Transform child in _go.transform.m_children)
                MarkDestroyed(child.m_gameObject);
        }

        #endregion

        #region Messages

        /// <summary>Sends Awake / OnEnable / OnDisable as the object's active state asks, through its hierarchy.</summary>
        internal static void Refresh(GameObject _go)
        {
            if (s_building)
                return;
            foreach (Component c in _go.m_components.ToArray())
                if (c is MonoBehaviour mb)
                    RefreshBehaviour(mb);
            foreach (Transform child in _go.transform.m_children.ToArray())
                Refresh(child.m_gameObject);
        }

        internal static void RefreshBehaviour(MonoBehaviour _mb)
        {
            if (s_building || _mb.m_destroyed)
                return;
            if (!_mb.m_awoken && _mb.m_gameObject.IsLive)
            {
                _mb.m_awoken = true;
                Send(_mb, "Awake", null);
            }
            bool enabled = _mb.m_awoken && _mb.isActiveAndEnabled && !_mb.m_destroyed;
            if (enabled && !_mb.m_enabledSent)
            {
                _mb.m_enabledSent = true;
                Send(_mb, "OnEnable", null);
            }
            else if (!enabled && _mb.m_enabledSent)
            {
                _mb.m_enabledSent = false;
                Send(_mb, "OnDisable", null);
            }
            // As Unity: deactivating the object (not disabling the behaviour) stops its coroutines.
            if (!_mb.m_gameObject.IsLive)
                StopCoroutines(_mb, null);
        }

        private static MethodInfo FindMethod(Type _type, string _name)
        {
            if (s_messages.TryGetValue((_type, _name), out MethodInfo found))
                return found;
            for (Type t = _type; t != null && t != typeof(MonoBehaviour); t = t.BaseType)
            {
                foreach (MethodInfo m in t.GetMethods(BindingFlags.DeclaredOnly | BindingFlags.Instance | BindingFlags.Public | BindingFlags.NonPublic))
                {
                    if (m.Name == _name && m.GetParameters().Length <= 1 && !m.IsGenericMethodDefinition)
                    {
                        found = m;
                        break;
                    }
                }
                if (found != null)
                    break;
            }
            s_messages[(_type, _name)] = found;
            return found;
        }

        /// <summary>Calls a message on one behaviour; an exception is logged and the frame goes on.</summary>
        private static void Send(MonoBehaviour _mb, string _message, object _arg)
        {
            MethodInfo m = FindMethod(_mb.GetType(), _message);
            if (m == null)
                return;
            object result = Call(_mb, m, m.GetParameters().Length == 0 ? null : new object[] { _arg });
            if (result is IEnumerator routine && _mb.m_gameObject.IsLive)
                StartCoroutine(_mb, routine);
        }

        private static object Call(object _target, MethodInfo _method, object[] _args)
        {
            try
            {
                return _method.Invoke(_target, _args);
            }
            catch (TargetInvocationException e)
            {
                Debug.LogException(e.InnerException ?? e);
            }
            catch (Exception e)
            {
                Debug.LogException(e);
            }
            return null;
        }

        private static void SendToObject(GameObject _go, string _message, object _arg)
        {
            foreach (Component c in _go.m_components.ToArray())
                if (c is MonoBehaviour mb && mb.isActiveAndEnabled)
                    Send(mb, _message, _arg);
        }

        #endregion

        #region Coroutines and Invoke

        internal static Coroutine StartCoroutine(MonoBehaviour _owner, IEnumerator _routine)
        {
            Coroutine c = new Coroutine { m_owner = _owner, m_routine = _routine };
            s_coroutines.Add(c);
            Step(c);
            return c;
        }

        internal static void StopCoroutines(MonoBehaviour _owner, IEnumerator _routine)
        {
            foreach (Coroutine c in s_coroutines)
                if (ReferenceEquals(c.m_owner, _owner) && (_routine == null || ReferenceEquals(c.m_routine, _routine)))
                    c.m_done = true;
        }

        private static void Step(Coroutine _c)
        {
            _c.m_frame = s_frame;
            bool more;
            try
            {
                more = _c.m_routine.MoveNext();
            }
            catch (Exception e)
            {
                Debug.LogException(e);
                more = false;
            }
            if (!more)
            {
                _c.m_done = true;
                return;
            }
            object y = _c.m_routine.Current;
            if (y is WaitForSeconds w)
                _c.m_resumeAt = s_time + w.m_seconds;
            else if (y is WaitForSecondsRealtime r)
                _c.m_resumeAt = s_unscaledTime + r.m_seconds;
        }

        private static void RunCoroutines()
        {
            foreach (Coroutine c in s_coroutines.ToArray())
            {
                if (c.m_done || c.m_frame >= s_frame)
                    continue;
                if (!c.m_owner.m_gameObject.IsLive || c.m_owner.m_destroyed)
                {
                    c.m_done = true;
                    continue;
                }
                // Only WaitForSeconds, WaitForSecondsRealtime and CustomYieldInstruction yields
                // are waited on. Any other yielded value, including a nested iterator, resumes the
                // coroutine next frame. Unity would first run a yielded IEnumerator to its end.
                object y = c.m_routine.Current;
                bool ready;
                if (y is WaitForSeconds)
                    ready = s_time + Epsilon >= c.m_resumeAt;
                else if (y is WaitForSecondsRealtime)
                    ready = s_unscaledTime + Epsilon >= c.m_resumeAt;
                else if (y is CustomYieldInstruction custom)
                {
                    try
                    {
                        ready = !custom.keepWaiting;
                    }
                    catch (Exception e)
                    {
                        Debug.LogException(e);
                        c.m_done = true;
                        continue;
                    }
                }
                else
                    ready = true;
                if (ready)
                    Step(c);
            }
            s_coroutines.RemoveAll(c => c.m_done);
        }

        internal static void Invoke(MonoBehaviour _owner, string _methodName, float _time)
        {
            MethodInfo method = null;
            for (Type t = _owner.GetType(); t != null && method == null; t = t.BaseType)
                method = t.GetMethod(_methodName, BindingFlags.DeclaredOnly | BindingFlags.Instance | BindingFlags.Public | BindingFlags.NonPublic, null, Type.EmptyTypes, null);
            if (method == null)
            {
                Debug.LogError("Trying to Invoke method: " + _owner.GetType().Name + "." + _methodName + " couldn't be called.");
                return;
            }
            s_invokes.Add(new Invocation { owner = _owner, method = method, due = s_time + _time });
        }

        internal static void CancelInvoke(MonoBehaviour _owner, string _methodName)
        {
            s_invokes.RemoveAll(i => i.owner == _owner && i.method.Name == _methodName);
        }

        private static void RunInvokes()
        {
            foreach (Invocation i in s_invokes.ToArray())
            {
                if (i.due > s_time + Epsilon)
                    continue;
                s_invokes.Remove(i);
                if (!i.owner.m_destroyed)
                    Call(i.owner, i.method, null);
            }
        }

        #endregion

        #region Scenes

        internal static void RequestScene(string _name)
        {
            s_pendingScene = _name;
        }

        private static void LoadScene(string _name)
        {
            if (!s_scenes.TryGetValue(_name, out Action build))
            {
                Debug.LogError("Scene '" + _name + "' couldn't be loaded because it has not been added to the build settings.");
                return;
            }

            foreach (GameObject go in s_objects.ToArray())
                if (!go.m_destroyed && go.transform.m_parent == null && !go.m_prefab && go.m_scene != KeptSceneName)
                    DestroyNow(go);

            s_activeScene = _name;
            s_built.Clear();
            s_building = true;
            try
            {
                build();
            }
            finally
            {
                s_building = false;
            }

            // Awake then OnEnable, object by object in creation order, component by component.
            foreach (GameObject go in s_built.ToArray())
                if (!go.m_destroyed)
                    foreach (Component c in go.m_components.ToArray())
                        if (c is MonoBehaviour mb)
                            RefreshBehaviour(mb);
            s_built.Clear();

            SceneManager.RaiseSceneLoaded(new Scene(_name));
        }

        #endregion

        #region Instantiate

        internal static Object Instantiate(Object _original, Vector3? _position, Quaternion? _rotation)
        {
            if (Object.IsNull(_original))
                throw new ArgumentException("The Object you want to instantiate is null.");
            GameObject source = _original as GameObject ?? (_original as Component)?.m_gameObject;
            // Only game objects and components are cloned here; anything else throws. Unity's
            // Instantiate also clones other objects, such as ScriptableObjects.
            if (source == null)
                throw new ArgumentException("Instantiate supports game objects and components here: " + _original.GetType().Name);

            Dictionary<Object, Object> map = new Dictionary<Object, Object>();
            GameObject root = CloneTree(source, null, map);
            root.m_name = source.m_name + "(Clone)";
            root.transform.m_localPosition = _position ?? source.transform.position;
            root.transform.m_localRotation = _rotation ?? source.transform.rotation;
            foreach (KeyValuePair<Object, Object> pair in map)
                if (pair.Key is Component && !(pair.Key is Transform))
                    CopyFields(pair.Key, pair.Value, typeof(Component), map, 0);

            Refresh(root);
            return map[_original];
        }

        private static GameObject CloneTree(GameObject _source, Transform _parent, Dictionary<Object, Object> _map)
        {
            GameObject go = new GameObject(_source.m_name);
            go.m_activeSelf = _source.m_activeSelf;
            go.tag = _source.tag;
            go.layer = _source.layer;
            Transform st = _source.transform, t = go.transform;
            t.m_localPosition = st.m_localPosition;
            t.m_localRotation = st.m_localRotation;
            t.m_localScale = st.m_localScale;
            ((RectTransform)t).sizeDelta = ((RectTransform)st).sizeDelta;
            if (_parent != null)
            {
                t.m_parent = _parent;
                _parent.m_children.Add(t);
            }
            _map[_source] = go;
            _map[st] = t;
            foreach (Component c in _source.m_components)
            {
                if (c is Transform)
                    continue;
                Component copy = (Component)Activator.CreateInstance(c.GetType(), true);
                copy.m_gameObject = go;
                go.m_components.Add(copy);
                _map[c] = copy;
            }
            foreach (Transform child in st.m_children)
                CloneTree(child.m_gameObject, t, _map);
            return go;
        }

        private static readonly object Keep = new object();

        /// <summary>
        /// Copies every instance field declared below _stop (MonoBehaviour's own state is skipped). Objects inside
        /// the cloned hierarchy are replaced by their clones; arrays, lists and [Serializable] classes are copied.
        /// Other references (delegates, dictionaries, tweens) are not serialized by Unity, so the copy keeps its own.
        /// </summary>
        private static void CopyFields(object _from, object _to, Type _stop, Dictionary<Object, Object> _map, int _depth)
        {
            for (Type t = _from.GetType(); t != null && t != _stop; t = t.BaseType)
            {
                if (t == typeof(MonoBehaviour))
                    continue;
                foreach (FieldInfo f in t.GetFields(BindingFlags.DeclaredOnly | BindingFlags.Instance | BindingFlags.Public | BindingFlags.NonPublic))
                {
                    object value = MapValue(f.GetValue(_from), _map, _depth);
                    if (value != Keep)
                        f.SetValue(_to, value);
                }
            }
        }

        private static object MapValue(object _value, Dictionary<Object, Object> _map, int _depth)
        {
            if (_value == null || _value is string || _value.GetType().IsValueType)
                return _value;
            if (_value is Object o)
                return _map.TryGetValue(o, out Object clone) ? clone : o;
            Type type = _value.GetType();
            if (_value is Array array)
            {
                Array copy = Array.CreateInstance(type.GetElementType(), array.Length);
                for (int i = 0; i < array.Length; i++)
                    copy.SetValue(MapItem(array.GetValue(i), _map, _depth), i);
                return copy;
            }
            if (type.IsGenericType && type.GetGenericTypeDefinition() == typeof(List<>))
            {
                IList copy = (IList)Activator.CreateInstance(type);
                foreach (object item in (IList)_value)
                    copy.Add(MapItem(item, _map, _depth));
                return copy;
            }
            if (_depth < 8 && JsonUtility.IsSerializableType(type))
            {
                object copy = JsonUtility.NewInstance(type);
                CopyFields(_value, copy, typeof(object), _map, _depth + 1);
                return copy;
            }
            return Keep;
        }

        private static object MapItem(object _item, Dictionary<Object, Object> _map, int _depth)
        {
            object value = MapValue(_item, _map, _depth);
            return value == Keep ? _item : value;
        }

        #endregion

        #region 2D triggers and the pointer

        private static List<Collider2D> LiveColliders()
        {
            List<Collider2D> list = new List<Collider2D>();
            foreach (GameObject go in s_objects)
                if (go.IsLive)
                    foreach (Component c in go.m_components)
                        if (c is Collider2D col && col.enabled)
                            list.Add(col);
            return list;
        }

        /// <summary>Enter when two colliders start to overlap, Stay while they do, Exit when they part or one goes away.</summary>
        private static void Triggers()
        {
            // Overlap is tested on the colliders' bounds extents. Any two enabled colliders on
            // different objects count, with no Rigidbody2D or isTrigger checked. Unity sends
            // trigger messages only when one of the pair is a trigger and one side has a
            // Rigidbody2D.
            List<Collider2D> colliders = LiveColliders();
            int count = colliders.Count;
            Vector2[] centers = new Vector2[count], extents = new Vector2[count];
            for (int i = 0; i < count; i++)
                colliders[i].GetBounds(out centers[i], out extents[i]);
            HashSet<(Collider2D, Collider2D)> now = new HashSet<(Collider2D, Collider2D)>();
            for (int i = 0; i < count; i++)
            {
                for (int j = i + 1; j < count; j++)
                {
                    Collider2D a = colliders[i], b = colliders[j];
                    if (Math.Abs(centers[i].x - centers[j].x) >= extents[i].x + extents[j].x || Math.Abs(centers[i].y - centers[j].y) >= extents[i].y + extents[j].y)
                        continue;
                    if (ReferenceEquals(a.m_gameObject, b.m_gameObject) || Physics2D.GetIgnoreLayerCollision(a.m_gameObject.layer, b.m_gameObject.layer))
                        continue;
                    now.Add((a, b));
                }
            }

            foreach ((Collider2D a, Collider2D b) in s_contacts)
            {
                if (!now.Contains((a, b)))
                {
                    Contact(a, b, "OnTriggerExit2D");
                }
            }
            foreach ((Collider2D a, Collider2D b) in now)
            {
                Contact(a, b, s_contacts.Contains((a, b)) ? "OnTriggerStay2D" : "OnTriggerEnter2D");
            }
            s_contacts = now;
        }

        private static void Contact(Collider2D _a, Collider2D _b, string _message)
        {
            // SendToObject reaches only active, enabled behaviours. Unity also delivers trigger
            // messages to disabled behaviours on the object.
            if (_a.m_gameObject.IsLive)
                SendToObject(_a.m_gameObject, _message, _b);
            if (_b.m_gameObject.IsLive)
                SendToObject(_b.m_gameObject, _message, _a);
        }

        /// <summary>OnMouseDown to the collider under the pointer nearest the camera, OnMouseDrag while held, OnMouseUp on release.</summary>
        private static void PointerMessages()
        {
            // Only OnMouseDown, OnMouseDrag and OnMouseUp are sent here. Unity also sends
            // OnMouseEnter, OnMouseOver, OnMouseExit and OnMouseUpAsButton.
            bool pressed = s_pressed, was = s_wasPressed;
            s_wasPressed = pressed;
            if (pressed && !was)
            {
                s_mouseTarget = null;
                Camera cam = Camera.main;
                if (cam == null)
                    return;
                Vector3 world = cam.ScreenToWorldPoint(s_pointer);
                Collider2D best = null;
                foreach (Collider2D c in LiveColliders())
                    if (c.Contains(world) && (best == null || c.transform.position.z <= best.transform.position.z))
                        best = c;
                if (best != null)
                {
                    s_mouseTarget = best.m_gameObject;
                    SendToObject(s_mouseTarget, "OnMouseDown", null);
                }
            }
            else if (pressed && was)
            {
                if (s_mouseTarget != null && s_mouseTarget.IsLive)
                    SendToObject(s_mouseTarget, "OnMouseDrag", null);
            }
            else if (!pressed && was)
            {
                if (s_mouseTarget != null && s_mouseTarget.IsLive)
                    SendToObject(s_mouseTarget, "OnMouseUp", null);
                s_mouseTarget = null;
            }
        }

        #endregion
    }
}
