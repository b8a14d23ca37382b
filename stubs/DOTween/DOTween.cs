// Stand-in for DOTween (Demigiant's tweening plug-in), written from its callers in src/: the tween manager.
// The engine's frame loop calls Tick once a frame (after MEC, before the 2D triggers); every live tween then
// advances by Time.deltaTime x its timeScale x DOTween.timeScale.
using System.Collections.Generic;
using UnityEngine;

namespace DG.Tweening
{
    public static class DOTween
    {
        // Multiplies the time step of every tween.
        public static float timeScale = 1f;

        // Live tweens, in creation order.
        private static readonly List<Tween> tweens = new List<Tween>();

        #region Engine hooks

        // Advances every tween by one frame. Tweens made during the tick (by callbacks) start at the next tick.
        internal static void Tick()
        {
            if (tweens.Count == 0)
                return;

            Tween[] current = tweens.ToArray();

            for (int i = 0; i < current.Length; i++)
            {
                Tween tween = current[i];

                if (tween.isKilled)
                    continue;

                // A tween on a destroyed engine object goes away quietly.
                if (tween.TargetIsDestroyed)
                {
                    Drop(tween);
                    continue;
                }

                tween.Update(Time.deltaTime * tween.timeScale * timeScale);
            }
        }

        // Forgets every tween, with no callbacks (a new run in the same process).
        internal static void ResetAll()
        {
            foreach (Tween tween in tweens)
            {
                tween.isKilled = true;
                tween.isPlaying = false;
            }

            tweens.Clear();
            timeScale = 1f;
        }

        internal static void Add(Tween _tween)
        {
            tweens.Add(_tween);
        }

        internal static void Remove(Tween _tween)
        {
            tweens.Remove(_tween);
        }

        // Kills a tween with no callbacks.
        internal static void Drop(Tween _tween)
        {
            _tween.isKilled = true;
            _tween.isPlaying = false;
            tweens.Remove(_tween);
        }

        // The live tweens whose target is _target (a copy, so callbacks may change the list).
        internal static List<Tween> TweensOf(object _target)
        {
            List<Tween> found = new List<Tween>();

            if (_target == null)
                return found;

            foreach (Tween tween in tweens)
            {
                if (!tween.isKilled && ReferenceEquals(tween.target, _target))
                    found.Add(tween);
            }

            return found;
        }

        #endregion

        #region Tweens and targets

        // Tweens a value through a getter and a setter; the start value is read at the tween's first update.
        public static Tween To(DOGetter<float> _getter, DOSetter<float> _setter, float _endValue, float _duration)
        {
            Tween tween = new Tween(null, _duration);
            float startValue = 0f;

            tween.startup = () => { startValue = _getter(); };
            tween.apply = (_t) => { _setter(startValue + (_endValue - startValue) * _t); };

            return tween;
        }

        // True when a tween on _target is alive (and, if asked, playing: not paused nor complete).
        public static bool IsTweening(object _target, bool _alsoCheckIfIsPlaying = false)
        {
            foreach (Tween tween in TweensOf(_target))
            {
                if (!_alsoCheckIfIsPlaying || tween.isPlaying)
                    return true;
            }

            return false;
        }

        #endregion

        #region Inspector-made animations (DOTweenAnimation) by id

        // Restarts every DOTweenAnimation with this id.
        public static int Restart(object _id)
        {
            return DOTweenAnimation.PlayAllById(_id, true);
        }

        // Plays forward every DOTweenAnimation with this id.
        public static int PlayForward(object _id)
        {
            return DOTweenAnimation.PlayAllById(_id, true);
        }

        // Plays backwards every DOTweenAnimation with this id.
        public static int PlayBackwards(object _id)
        {
            return DOTweenAnimation.PlayAllById(_id, false);
        }

        #endregion
    }

    public enum Ease
    {
        Linear,
        InQuad,
        OutQuad,
        InOutQuad,
        OutBounce
    }

    public enum LoopType
    {
        Restart,
        Yoyo
    }

    public enum PathType
    {
        Linear,
        CatmullRom
    }

    public enum PathMode
    {
        Full3D,
        TopDown2D
    }

    public enum RotateMode
    {
        Fast
    }

    // The ease curves: progress 0..1 in, eased progress out (0 at 0, 1 at 1).
    internal static class EaseCurves
    {
        internal static float Evaluate(Ease _ease, float _t)
        {
            switch (_ease)
            {
                case Ease.Linear:
                    return _t;
                case Ease.InQuad:
                    return _t * _t;
                case Ease.OutQuad:
                    return 1f - (1f - _t) * (1f - _t);
                case Ease.InOutQuad:
                    return _t < 0.5f ? 2f * _t * _t : 1f - 2f * (1f - _t) * (1f - _t);
                case Ease.OutBounce:
                    return OutBounce(_t);
                default:
                    return _t;
            }
        }

        private static float OutBounce(float _t)
        {
            const float n = 7.5625f;
            const float d = 2.75f;

            if (_t < 1f / d)
                return n * _t * _t;

            if (_t < 2f / d)
            {
                _t -= 1.5f / d;
                return n * _t * _t + 0.75f;
            }

            if (_t < 2.5f / d)
            {
                _t -= 2.25f / d;
                return n * _t * _t + 0.9375f;
            }

            _t -= 2.625f / d;
            return n * _t * _t + 0.984375f;
        }
    }
}
