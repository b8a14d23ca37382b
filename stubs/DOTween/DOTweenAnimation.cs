// Stand-in for DOTween (Demigiant's tweening plug-in), written from its callers in src/: DOTweenAnimation, the
// animation made in the inspector. Its tween was set up in Unity's editor and is not known here, so it does no
// tweening: it keeps its id and whether it last played forward (a restart counts as forward) or backwards.
using UnityEngine;

namespace DG.Tweening
{
    public class DOTweenAnimation : MonoBehaviour
    {
        public string id = "";

        // True when the last play was forward (or a restart), false when it was backwards or it never played.
        public bool LastPlayedForward { get; private set; }

        // How many times it was played (forward, backwards or restarted).
        public int PlayCount { get; private set; }

        #region This animation

        public void DORestart()
        {
            Play(true);
        }

        public void DORestart(bool _fromHere)
        {
            Play(true);
        }

        public void DOPlayForward()
        {
            Play(true);
        }

        public void DOPlayBackwards()
        {
            Play(false);
        }

        #endregion

        #region The animations of this GameObject with an id

        public void DORestartById(string _id)
        {
            PlayById(_id, true);
        }

        public void DOPlayForwardById(string _id)
        {
            PlayById(_id, true);
        }

        public void DOPlayBackwardsById(string _id)
        {
            PlayById(_id, false);
        }

        #endregion

        #region Every animation with an id

        public void DORestartAllById(string _id)
        {
            PlayAllById(_id, true);
        }

        public void DOPlayForwardAllById(string _id)
        {
            PlayAllById(_id, true);
        }

        public void DOPlayBackwardsAllById(string _id)
        {
            PlayAllById(_id, false);
        }

        #endregion

        private void Play(bool _forward)
        {
            LastPlayedForward = _forward;
            PlayCount++;
        }

        private void PlayById(string _id, bool _forward)
        {
            foreach (DOTweenAnimation animation in GetComponents<DOTweenAnimation>())
            {
                if (animation.id == _id)
                    animation.Play(_forward);
            }
        }

        // Plays every DOTweenAnimation with this id in the loaded objects (not in prefabs). Returns how many.
        internal static int PlayAllById(object _id, bool _forward)
        {
            int count = 0;

            foreach (Object obj in Resources.FindObjectsOfTypeAll(typeof(DOTweenAnimation)))
            {
                DOTweenAnimation animation = obj as DOTweenAnimation;

                if (animation == null || !object.Equals(animation.id, _id))
                    continue;

                animation.Play(_forward);
                count++;
            }

            return count;
        }
    }
}
