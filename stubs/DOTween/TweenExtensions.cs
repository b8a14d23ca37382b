// Stand-in for DOTween (Demigiant's tweening plug-in), written from its callers in src/: the chained settings
// of a tween (each returns the same tween) and the calls on one tween (a null tween is taken quietly).
using System;

namespace DG.Tweening
{
    public static class TweenSettingsExtensions
    {
        public static T SetEase<T>(this T _tween, Ease _ease) where T : Tween
        {
            if (_tween != null)
                _tween.ease = _ease;

            return _tween;
        }

        // -1 loops forever; 0 counts as 1.
        public static T SetLoops<T>(this T _tween, int _loops) where T : Tween
        {
            if (_tween != null && !_tween.isStarted)
                _tween.loops = _loops < 0 ? -1 : Math.Max(_loops, 1);

            return _tween;
        }

        public static T SetLoops<T>(this T _tween, int _loops, LoopType _loopType) where T : Tween
        {
            if (_tween != null && !_tween.isStarted)
            {
                _tween.loops = _loops < 0 ? -1 : Math.Max(_loops, 1);
                _tween.loopType = _loopType;
            }

            return _tween;
        }

        public static T SetDelay<T>(this T _tween, float _delay) where T : Tween
        {
            if (_tween != null && !_tween.isStarted)
                _tween.delay = _delay;

            return _tween;
        }

        public static T SetAutoKill<T>(this T _tween, bool _autoKillOnCompletion = true) where T : Tween
        {
            if (_tween != null)
                _tween.autoKill = _autoKillOnCompletion;

            return _tween;
        }

        public static T OnComplete<T>(this T _tween, TweenCallback _action) where T : Tween
        {
            if (_tween != null)
                _tween.onComplete = _action;

            return _tween;
        }

        public static T OnKill<T>(this T _tween, TweenCallback _action) where T : Tween
        {
            if (_tween != null)
                _tween.onKill = _action;

            return _tween;
        }
    }

    public static class TweenExtensions
    {
        // Kills the tween: when _complete it first jumps to its end values and raises OnComplete; OnKill always,
        // once. A null or already killed tween is left alone.
        public static void Kill(this Tween _tween, bool _complete = false)
        {
            if (_tween == null || _tween.isKilled)
                return;

            if (_complete)
                _tween.CompleteNow();

            _tween.DoKill();
        }

        // Jumps a path tween to where its path reaches waypoints[_waypointIndex] (of the array it was given),
        // skipping any delay; it stays paused there unless _andPlay. Other tweens and null are left alone.
        public static void GotoWaypoint(this Tween _tween, int _waypointIndex, bool _andPlay = false)
        {
            if (_tween == null || _tween.isKilled || _tween.waypointProgress == null)
                return;

            if (!_tween.EnsureStarted())
                return;

            _tween.elapsedDelay = _tween.delay;

            int loop = 0;
            if (_tween.duration > 0f)
            {
                loop = (int)(_tween.position / _tween.duration);
                if (_tween.loops >= 0)
                    loop = Math.Min(loop, _tween.loops - 1);
            }

            float progress = _tween.waypointProgress(_waypointIndex);
            _tween.position = (loop + progress) * _tween.duration;

            if (!_tween.ApplyLoop(loop, progress))
                return;

            if (!_tween.isComplete)
                _tween.isPlaying = _andPlay;
        }
    }
}
