// Stand-in for MEC (More Effective Coroutines): float-yielding coroutines on the engine's frame loop, tied to no object.
using System;
using System.Collections.Generic;
using UnityEngine;

namespace MEC
{
    public struct CoroutineHandle
    {
        internal readonly int m_id;

        internal CoroutineHandle(int _id)
        {
            m_id = _id;
        }

        public override string ToString()
        {
            return "CoroutineHandle " + m_id;
        }
    }

    /// <summary>
    /// A yielded value is the local time to resume at: WaitForSeconds(t) is now + t; WaitForOneFrame (or any time
    /// already past) resumes next frame. An exception ends that coroutine and is logged.
    /// </summary>
    public class Timing
    {
        private class Routine
        {
            public IEnumerator<float> body;
            public int id;
            public float resumeAt;
            public int frame;
        }

        private static readonly List<Routine> s_routines = new List<Routine>();
        private static int s_nextId;

        public const float WaitForOneFrame = float.NegativeInfinity;

        /// <summary>Scaled seconds since the run began (Time.time).</summary>
        public static float LocalTime { get { return Time.time; } }

        public static float WaitForSeconds(float _waitTime)
        {
            return LocalTime + _waitTime;
        }

        /// <summary>Runs to the first yield at once.</summary>
        public static CoroutineHandle RunCoroutine(IEnumerator<float> _coroutine)
        {
            Routine r = new Routine { body = _coroutine, id = ++s_nextId };
            if (Step(r))
                s_routines.Add(r);
            return new CoroutineHandle(r.id);
        }

        /// <summary>Ends the coroutine of this handle; returns how many were ended (0 or 1).</summary>
        public static int KillCoroutines(CoroutineHandle _handle)
        {
            return s_routines.RemoveAll(r => r.id == _handle.m_id);
        }

        private static bool Step(Routine _r)
        {
            _r.frame = Time.frameCount;
            try
            {
                if (!_r.body.MoveNext())
                    return false;
            }
            catch (Exception e)
            {
                Debug.LogException(e);
                return false;
            }
            _r.resumeAt = _r.body.Current;
            return true;
        }

        internal static void Tick()
        {
            float now = LocalTime;
            foreach (Routine r in s_routines.ToArray())
            {
                // A wait is over when now has reached it, allowing for float rounding of now + t.
                // A routine killed earlier in this tick does not run.
                if (!s_routines.Contains(r) || r.frame >= Time.frameCount || r.resumeAt - now > Math.Max(1e-4f, Math.Abs(now) * 1e-6f))
                    continue;
                if (!Step(r))
                    s_routines.Remove(r);
            }
        }

        internal static void ResetAll()
        {
            s_routines.Clear();
        }
    }
}
