// Stand-in for UnityEngine (the Unity engine): the camera, 2D colliders, and rendering components that keep their state only (nothing is drawn).
using System;
using System.Collections.Generic;

namespace UnityEngine
{
    /// <summary>Orthographic, on a Screen.width x Screen.height screen.</summary>
    public sealed class Camera : Behaviour
    {
        /// <summary>
        /// A camera added in Unity starts in perspective mode, and its point conversions then use
        /// perspective projection. Here a new camera starts orthographic, and both conversions
        /// below always use the orthographic mapping. They also ignore the camera's rotation,
        /// whatever this flag holds.
        /// </summary>
        public bool orthographic = true;
        public float orthographicSize = 5f;

        public float aspect { get { return (float)Screen.width / Screen.height; } }

        /// <summary>The first active, enabled camera tagged "MainCamera".</summary>
        public static Camera main
        {
            get
            {
                foreach (GameObject go in Engine.Objects)
                    if (go.IsLive && go.CompareTag("MainCamera"))
                        foreach (Component c in go.m_components)
                            if (c is Camera cam && cam.enabled)
                                return cam;
                return null;
            }
        }

        public Vector3 ScreenToWorldPoint(Vector3 _position)
        {
            Vector3 p = transform.position;
            return new Vector3(
                p.x + (_position.x / Screen.width - 0.5f) * 2f * orthographicSize * aspect,
                p.y + (_position.y / Screen.height - 0.5f) * 2f * orthographicSize,
                p.z + _position.z);
        }

        public Vector3 WorldToScreenPoint(Vector3 _position)
        {
            Vector3 p = transform.position;
            return new Vector3(
                ((_position.x - p.x) / (2f * orthographicSize * aspect) + 0.5f) * Screen.width,
                ((_position.y - p.y) / (2f * orthographicSize) + 0.5f) * Screen.height,
                _position.z - p.z);
        }
    }

    public class Collider2D : Behaviour
    {
        /// <summary>Centre and half extents in world units (x, y).</summary>
        internal virtual void GetBounds(out Vector2 _center, out Vector2 _extents)
        {
            _center = transform.position;
            _extents = Vector2.zero;
        }

        internal bool Contains(Vector2 _point)
        {
            GetBounds(out Vector2 c, out Vector2 e);
            return Math.Abs(_point.x - c.x) <= e.x && Math.Abs(_point.y - c.y) <= e.y;
        }
    }

    /// <summary>Bounds = world position ± size / 2 x |localScale|.</summary>
    public sealed class BoxCollider2D : Collider2D
    {
        public Vector2 size = Vector2.one;

        internal override void GetBounds(out Vector2 _center, out Vector2 _extents)
        {
            Vector3 scale = transform.localScale;
            _center = transform.position;
            _extents = new Vector2(size.x * 0.5f * Math.Abs(scale.x), size.y * 0.5f * Math.Abs(scale.y));
        }
    }

    public class Sprite : Object
    {
        /// <summary>A blank sprite with a name (the stand-in's way to make placeholder art).</summary>
        public static Sprite Create(string _name)
        {
            return new Sprite { name = _name };
        }
    }

    public class Texture : Object
    {
    }

    public class Material : Object
    {
        public Texture mainTexture;
    }

    public class Renderer : Component
    {
        public bool enabled = true;
        public int sortingOrder;
        public string sortingLayerName = "Default";
    }

    public sealed class SpriteRenderer : Renderer
    {
        public Sprite sprite;
        public Color color = Color.white;
    }

    public sealed class TrailRenderer : Renderer
    {
        public float time = 5f;
        public Color startColor = Color.white;
        public Color endColor = Color.white;
    }

    /// <summary>Keeps whether it plays; Play and Stop reach the child systems too, as Unity's defaults do.</summary>
    public sealed class ParticleSystem : Component
    {
        private bool m_playing;
        private MinMaxGradient m_trailColor;

        public bool isPlaying { get { return m_playing; } }

        public void Play(bool _withChildren = true)
        {
            SetPlaying(true, _withChildren);
        }

        public void Stop(bool _withChildren = true)
        {
            SetPlaying(false, _withChildren);
        }

        private void SetPlaying(bool _playing, bool _withChildren)
        {
            if (!_withChildren)
            {
                m_playing = _playing;
                return;
            }
            foreach (ParticleSystem ps in GetComponentsInChildren<ParticleSystem>(true))
                ps.m_playing = _playing;
        }

        public TrailModule trails { get { return new TrailModule(this); } }

        public struct TrailModule
        {
            private readonly ParticleSystem m_system;

            internal TrailModule(ParticleSystem _system)
            {
                m_system = _system;
            }

            public MinMaxGradient colorOverLifetime
            {
                get { return m_system.m_trailColor; }
                set { m_system.m_trailColor = value; }
            }
        }

        [Serializable]
        public struct MinMaxGradient
        {
            public Color colorMin;
            public Color colorMax;

            public MinMaxGradient(Color _min, Color _max)
            {
                colorMin = _min;
                colorMax = _max;
            }
        }
    }

    [Serializable]
    public struct Keyframe
    {
        public float time;
        public float value;

        public Keyframe(float _time, float _value)
        {
            time = _time;
            value = _value;
        }
    }

    /// <summary>Straight lines between its keys; flat before the first and after the last.</summary>
    [Serializable]
    public class AnimationCurve
    {
        public Keyframe[] keys;

        public AnimationCurve(params Keyframe[] _keys)
        {
            keys = _keys ?? new Keyframe[0];
            Array.Sort(keys, (a, b) => a.time.CompareTo(b.time));
        }

        /// <summary>
        /// Unity blends between keys with Hermite curves that follow each key's tangents. Keys
        /// built from time and value alone have flat tangents, so Unity gives an eased curve
        /// between them. This stub draws a straight line instead, so values between keys differ
        /// from Unity's.
        /// </summary>
        public float Evaluate(float _time)
        {
            if (keys.Length == 0)
                return 0f;
            if (_time <= keys[0].time)
                return keys[0].value;
            for (int i = 1; i < keys.Length; i++)
            {
                if (_time <= keys[i].time)
                {
                    Keyframe a = keys[i - 1], b = keys[i];
                    return b.time > a.time ? a.value + (b.value - a.value) * (_time - a.time) / (b.time - a.time) : b.value;
                }
            }
            return keys[keys.Length - 1].value;
        }
    }

    public sealed class CanvasGroup : Behaviour
    {
        public float alpha = 1f;
    }
}
