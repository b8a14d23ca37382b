// Stand-in for UnityEngine (the Unity engine): Transform and RectTransform. World position = parent's world position + localPosition; rotation and scale do not compose.
using System.Collections.Generic;

namespace UnityEngine
{
    public class Transform : Component
    {
        internal Transform m_parent;
        internal readonly List<Transform> m_children = new List<Transform>();
        internal Vector3 m_localPosition = Vector3.zero;
        internal Quaternion m_localRotation = Quaternion.identity;
        internal Vector3 m_localScale = Vector3.one;

        public Vector3 localPosition { get { return m_localPosition; } set { m_localPosition = value; } }

        public Vector3 position
        {
            get { return m_parent == null ? m_localPosition : m_parent.position + m_localPosition; }
            set { m_localPosition = m_parent == null ? value : value - m_parent.position; }
        }

        public Quaternion localRotation { get { return m_localRotation; } set { m_localRotation = value; } }
        public Quaternion rotation { get { return m_localRotation; } set { m_localRotation = value; } }
        public Vector3 localEulerAngles { get { return m_localRotation.eulerAngles; } set { m_localRotation = Quaternion.Euler(value); } }
        public Vector3 localScale { get { return m_localScale; } set { m_localScale = value; } }

        public Transform parent { get { return m_parent; } }

        public Transform root
        {
            get
            {
                Transform t = this;
                while (t.m_parent != null)
                    t = t.m_parent;
                return t;
            }
        }

        public int childCount { get { return m_children.Count; } }

        public Transform GetChild(int _index)
        {
            return m_children[_index];
        }

        public void SetParent(Transform _parent)
        {
            SetParent(_parent, true);
        }

        public void SetParent(Transform _parent, bool _worldPositionStays)
        {
            if (ReferenceEquals(_parent, m_parent))
                return;
            Vector3 world = position;
            if (m_parent != null)
            {
                // A detached object stays in the scene of the hierarchy it leaves.
                GameObject oldRoot = root.m_gameObject;
                m_gameObject.m_scene = oldRoot.m_scene;
                m_gameObject.m_prefab = oldRoot.m_prefab;
                m_parent.m_children.Remove(this);
            }
            m_parent = _parent;
            if (_parent != null)
                _parent.m_children.Add(this);
            if (_worldPositionStays)
                position = world;
            Engine.Refresh(m_gameObject);
        }

        /// <summary>Index among the parent's children, or among the scene's root objects.</summary>
        public int GetSiblingIndex()
        {
            if (m_parent != null)
                return m_parent.m_children.IndexOf(this);
            int index = 0;
            string sceneName = m_gameObject.m_scene;
            foreach (GameObject go in Engine.Objects)
            {
                if (go == m_gameObject)
                    return index;
                if (go.transform.m_parent == null && !go.m_prefab && go.m_scene == sceneName)
                    index++;
            }
            return index;
        }

        public void Rotate(float _xAngle, float _yAngle, float _zAngle)
        {
            m_localRotation = m_localRotation * Quaternion.Euler(_xAngle, _yAngle, _zAngle);
        }
    }

    public sealed class RectTransform : Transform
    {
        /// <summary>
        /// Here sizeDelta is a plain field and the class holds nothing else, whereas Unity's
        /// RectTransform makes sizeDelta a property and adds anchors, pivot and anchoredPosition.
        /// </summary>
        public Vector2 sizeDelta;
    }
}
