// Stand-in for DOTween (Demigiant's tweening plug-in), written from its callers in src/: the shortcuts that
// make tweens on engine objects, and the calls that act on every tween of a target.
using System;
using System.Collections.Generic;
using UnityEngine;

namespace DG.Tweening
{
    public static class ShortcutExtensions
    {
        #region Transform

        public static Tween DOMove(this Transform _target, Vector3 _endValue, float _duration, bool _snapping = false)
        {
            Tween tween = new Tween(_target, _duration);
            Vector3 startValue = Vector3.zero;

            tween.startup = () => { startValue = _target.position; };
            tween.apply = (_t) => { _target.position = Snap(Lerp(startValue, _endValue, _t), _snapping); };

            return tween;
        }

        public static Tween DOScale(this Transform _target, Vector3 _endValue, float _duration)
        {
            Tween tween = new Tween(_target, _duration);
            Vector3 startValue = Vector3.zero;

            tween.startup = () => { startValue = _target.localScale; };
            tween.apply = (_t) => { _target.localScale = Lerp(startValue, _endValue, _t); };

            return tween;
        }

        // Scales all three axes to _endValue.
        public static Tween DOScale(this Transform _target, float _endValue, float _duration)
        {
            return _target.DOScale(new Vector3(_endValue, _endValue, _endValue), _duration);
        }

        public static Tween DOScaleY(this Transform _target, float _endValue, float _duration)
        {
            Tween tween = new Tween(_target, _duration);
            float startValue = 0f;

            tween.startup = () => { startValue = _target.localScale.y; };
            tween.apply = (_t) =>
            {
                Vector3 scale = _target.localScale;
                _target.localScale = new Vector3(scale.x, startValue + (_endValue - startValue) * _t, scale.z);
            };

            return tween;
        }

        // Moves along the path from where the object stands when the tween starts through every waypoint, in
        // straight segments at constant speed (a CatmullRom path is drawn straight here too). The path mode,
        // resolution and gizmo color only matter to orientation and drawing, which are not done here.
        public static Tween DOPath(this Transform _target, Vector3[] _waypoints, float _duration, PathType _pathType = PathType.Linear, PathMode _pathMode = PathMode.Full3D, int _resolution = 10, Color? _gizmoColor = null)
        {
            Tween tween = new Tween(_target, _duration);
            Vector3[] points = new Vector3[_waypoints.Length + 1];
            float[] lengths = new float[_waypoints.Length + 1];   // path length from the start to points[i]

            tween.startup = () =>
            {
                points[0] = _target.position;
                Array.Copy(_waypoints, 0, points, 1, _waypoints.Length);

                for (int i = 1; i < points.Length; i++)
                    lengths[i] = lengths[i - 1] + Vector3.Distance(points[i - 1], points[i]);
            };

            tween.apply = (_t) => { _target.position = PointOnPath(points, lengths, _t); };

            tween.waypointProgress = (_index) =>
            {
                float total = lengths[lengths.Length - 1];
                if (total <= 0f || _waypoints.Length == 0)
                    return 0f;

                int index = Math.Max(0, Math.Min(_index, _waypoints.Length - 1));
                return lengths[index + 1] / total;
            };

            return tween;
        }

        // Shakes around the position the object has when the tween starts and ends back there. The offsets lie
        // in the XY plane (the game is 2D): about _vibrato of them a second, zig-zagging, each turned up to
        // _randomness degrees off the straight reversal, and smaller towards the end when _fadeOut.
        public static Tween DOShakePosition(this Transform _target, float _duration, float _strength = 1f, int _vibrato = 10, float _randomness = 90f, bool _snapping = false, bool _fadeOut = true)
        {
            Tween tween = new Tween(_target, _duration);
            Vector3 startValue = Vector3.zero;
            int count = Math.Max(2, (int)(_vibrato * _duration));
            Vector3[] offsets = new Vector3[count + 1];

            tween.startup = () =>
            {
                startValue = _target.position;

                float angle = UnityEngine.Random.Range(0f, 360f);
                for (int i = 1; i < count; i++)
                {
                    float size = _fadeOut ? _strength * (1f - (float)i / count) : _strength;
                    float radians = angle * (float)Math.PI / 180f;

                    offsets[i] = new Vector3((float)Math.Cos(radians) * size, (float)Math.Sin(radians) * size, 0f);
                    angle += 180f + UnityEngine.Random.Range(-_randomness, _randomness);
                }
            };

            tween.apply = (_t) =>
            {
                float segment = Math.Max(0f, Math.Min(_t, 1f)) * count;
                int i = Math.Min((int)segment, count - 1);

                _target.position = Snap(startValue + Lerp(offsets[i], offsets[i + 1], segment - i), _snapping);
            };

            return tween;
        }

        // Fast turns each axis the short way (at most 180 degrees).
        public static Tween DOLocalRotate(this Transform _target, Vector3 _endValue, float _duration, RotateMode _mode = RotateMode.Fast)
        {
            Tween tween = new Tween(_target, _duration);
            Vector3 startValue = Vector3.zero;
            Vector3 endValue = _endValue;

            tween.startup = () =>
            {
                startValue = _target.localEulerAngles;

                switch (_mode)
                {
                    case RotateMode.Fast:
                        endValue = new Vector3(startValue.x + ShortAngle(_endValue.x - startValue.x), startValue.y + ShortAngle(_endValue.y - startValue.y), startValue.z + ShortAngle(_endValue.z - startValue.z));
                        break;
                }
            };

            tween.apply = (_t) => { _target.localEulerAngles = Lerp(startValue, endValue, _t); };

            return tween;
        }

        #endregion

        #region CanvasGroup and SpriteRenderer

        public static Tween DOFade(this CanvasGroup _target, float _endValue, float _duration)
        {
            Tween tween = new Tween(_target, _duration);
            float startValue = 0f;

            tween.startup = () => { startValue = _target.alpha; };
            tween.apply = (_t) => { _target.alpha = startValue + (_endValue - startValue) * _t; };

            return tween;
        }

        public static Tween DOColor(this SpriteRenderer _target, Color _endValue, float _duration)
        {
            Tween tween = new Tween(_target, _duration);
            Color startValue = new Color(0f, 0f, 0f, 0f);

            tween.startup = () => { startValue = _target.color; };
            tween.apply = (_t) =>
            {
                _target.color = new Color(
                    startValue.r + (_endValue.r - startValue.r) * _t,
                    startValue.g + (_endValue.g - startValue.g) * _t,
                    startValue.b + (_endValue.b - startValue.b) * _t,
                    startValue.a + (_endValue.a - startValue.a) * _t);
            };

            return tween;
        }

        #endregion

        #region Every tween of a target

        // Kills the tweens on this target (OnComplete first when _complete, OnKill always). Returns how many.
        public static int DOKill(this Component _target, bool _complete = false)
        {
            List<Tween> found = DOTween.TweensOf(_target);

            foreach (Tween tween in found)
                tween.Kill(_complete);

            return found.Count;
        }

        // Sets the target back to the start values of its tweens and pauses them. Returns how many.
        public static int DORewind(this Component _target, bool _includeDelay = true)
        {
            List<Tween> found = DOTween.TweensOf(_target);

            foreach (Tween tween in found)
                tween.Rewind(_includeDelay);

            return found.Count;
        }

        // Pauses the playing tweens on this target and plays the paused ones. Returns how many.
        public static int DOTogglePause(this Component _target)
        {
            int count = 0;

            foreach (Tween tween in DOTween.TweensOf(_target))
            {
                if (tween.isComplete)
                    continue;

                tween.isPlaying = !tween.isPlaying;
                count++;
            }

            return count;
        }

        #endregion

        #region Helpers

        private static Vector3 Lerp(Vector3 _from, Vector3 _to, float _t)
        {
            return new Vector3(_from.x + (_to.x - _from.x) * _t, _from.y + (_to.y - _from.y) * _t, _from.z + (_to.z - _from.z) * _t);
        }

        private static Vector3 Snap(Vector3 _value, bool _snapping)
        {
            if (!_snapping)
                return _value;

            return new Vector3((float)Math.Round(_value.x), (float)Math.Round(_value.y), (float)Math.Round(_value.z));
        }

        // _angle brought into -180..180.
        private static float ShortAngle(float _angle)
        {
            _angle %= 360f;

            if (_angle > 180f)
                _angle -= 360f;
            else if (_angle < -180f)
                _angle += 360f;

            return _angle;
        }

        // The point at _t (0..1) of the path's length.
        private static Vector3 PointOnPath(Vector3[] _points, float[] _lengths, float _t)
        {
            float total = _lengths[_lengths.Length - 1];

            if (total <= 0f || _t <= 0f)
                return _points[0];

            if (_t >= 1f)
                return _points[_points.Length - 1];

            float distance = _t * total;

            for (int i = 1; i < _points.Length; i++)
            {
                if (distance <= _lengths[i])
                {
                    float segment = _lengths[i] - _lengths[i - 1];
                    float along = segment > 0f ? (distance - _lengths[i - 1]) / segment : 1f;

                    return Lerp(_points[i - 1], _points[i], along);
                }
            }

            return _points[_points.Length - 1];
        }

        #endregion
    }
}
