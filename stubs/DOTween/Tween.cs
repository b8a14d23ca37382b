// Stand-in for DOTween (Demigiant's tweening plug-in), written from its callers in src/: the tween itself.
// A tween moves one value from its start (read at its first update after the delay) to its end over
// its duration, on DOTween.Tick, once per frame.
using System;
using UnityEngine;

namespace DG.Tweening
{
    public delegate void TweenCallback();
    public delegate T DOGetter<out T>();
    public delegate void DOSetter<in T>(T pNewValue);

    public class Tween
    {
        #region Settings

        // Multiplies this tween's time step (on top of DOTween.timeScale).
        public float timeScale = 1f;

        internal object target;
        internal float duration;
        internal float delay;
        internal int loops = 1;                 // -1 = forever
        internal LoopType loopType = LoopType.Restart;
        internal Ease ease = Ease.OutQuad;      // DOTween's default ease
        internal bool autoKill = true;
        internal TweenCallback onComplete;
        internal TweenCallback onKill;

        #endregion

        #region State

        internal bool isStarted;
        internal bool isPlaying = true;
        internal bool isComplete;
        internal bool isKilled;
        internal float elapsedDelay;
        internal float position;                // time played, over all loops

        #endregion

        #region What the tween drives (set by the maker)

        // Reads the start values; called once, at the first update after the delay (or by a jump).
        internal Action startup;
        // Sets the value for an eased progress: 0 = start values, 1 = end values.
        internal Action<float> apply;
        // For path tweens: the progress (0..1 of the duration) where the path reaches waypoints[i].
        internal Func<int, float> waypointProgress;

        #endregion

        internal Tween(object _target, float _duration)
        {
            target = _target;
            duration = _duration;
            DOTween.Add(this);
        }

        #region Running

        internal bool TargetIsDestroyed
        {
            get
            {
                UnityEngine.Object obj = target as UnityEngine.Object;
                return target is UnityEngine.Object && obj == null;
            }
        }

        // Reads the start values if not done yet. False (and the tween is dropped) when that throws.
        internal bool EnsureStarted()
        {
            if (isStarted)
                return true;

            isStarted = true;

            try
            {
                if (startup != null)
                    startup();
            }
            catch (Exception e)
            {
                // As DOTween's safe mode: a getter or setter whose target is gone only warns, and
                // the tween is killed.
                Debug.LogWarning("DOTween safe mode: " + e.Message + " - the tween is killed");
                DOTween.Drop(this);
                return false;
            }

            return true;
        }

        // One frame's step of _time seconds (already scaled).
        internal void Update(float _time)
        {
            if (!isPlaying || isComplete || isKilled)
                return;

            if (elapsedDelay < delay)
            {
                elapsedDelay += _time;

                if (elapsedDelay < delay)
                    return;

                _time = elapsedDelay - delay;
                elapsedDelay = delay;
            }

            if (!EnsureStarted())
                return;

            position += _time;
            GotoPosition();
        }

        // Applies the value for the current position, and completes the tween when it has played all its loops.
        internal void GotoPosition()
        {
            // A hair of tolerance, so that 60 steps of 1/60 s make one second.
            bool reachedEnd = loops >= 0 && position >= duration * loops - 0.00001f;

            if (reachedEnd)
                position = duration * loops;

            // Looping forever, only the place in the last two loops matters (a yoyo's direction): kept small for precision.
            if (loops < 0 && duration > 0f && position >= 2f * duration)
                position %= 2f * duration;

            if (!ApplyAt(position, reachedEnd))
                return;

            if (reachedEnd)
                Complete();
        }

        // Sets the target to its value at _position. False when the setter throws (the tween is then dropped).
        internal bool ApplyAt(float _position, bool _atEnd)
        {
            if (_atEnd || duration <= 0f)
                return ApplyLoop(_atEnd ? Math.Max(loops, 1) - 1 : 0, 1f);

            int loop = (int)(_position / duration);
            return ApplyLoop(loop, (_position - loop * duration) / duration);
        }

        // Sets the target to its value at _progress (0..1) of loop number _loop.
        internal bool ApplyLoop(int _loop, float _progress)
        {
            // A yoyo plays every second loop backwards.
            if (loopType == LoopType.Yoyo && _loop % 2 == 1)
                _progress = 1f - _progress;

            try
            {
                if (apply != null)
                    apply(EaseCurves.Evaluate(ease, _progress));
            }
            catch (Exception e)
            {
                // As DOTween's safe mode: a getter or setter whose target is gone only warns, and
                // the tween is killed.
                Debug.LogWarning("DOTween safe mode: " + e.Message + " - the tween is killed");
                DOTween.Drop(this);
                return false;
            }

            return true;
        }

        // After the last loop: OnComplete, then the kill (OnKill) when the tween kills itself.
        internal void Complete()
        {
            if (isComplete || isKilled)
                return;

            isComplete = true;
            isPlaying = false;

            Call(onComplete);

            if (autoKill)
                DoKill();
        }

        // Jumps to the end values (end of the last loop, or of the current one when looping forever) and completes.
        internal void CompleteNow()
        {
            if (isComplete || isKilled)
                return;

            if (!EnsureStarted())
                return;

            elapsedDelay = delay;

            // Looping forever, it ends the loop it is in.
            int loop = loops < 0 ? (duration > 0f ? (int)(position / duration) : 0) : Math.Max(loops, 1) - 1;
            position = duration * (loop + 1);

            if (!ApplyLoop(loop, 1f))
                return;

            isComplete = true;
            isPlaying = false;
            Call(onComplete);
        }

        // Kills the tween and raises OnKill, once.
        internal void DoKill()
        {
            if (isKilled)
                return;

            isKilled = true;
            isPlaying = false;
            DOTween.Remove(this);

            Call(onKill);
        }

        // Back to the start values, paused.
        internal void Rewind(bool _includeDelay)
        {
            if (isKilled)
                return;

            if (isStarted)
                ApplyAt(0f, false);

            position = 0f;
            if (_includeDelay)
                elapsedDelay = 0f;

            isComplete = false;
            isPlaying = false;
        }

        internal static void Call(TweenCallback _callback)
        {
            if (_callback == null)
                return;

            try
            {
                _callback();
            }
            catch (Exception e)
            {
                Debug.LogException(e);
            }
        }

        #endregion
    }
}
