/*
 * Maps a serialized integer choice to an A/B test cohort: 0 means nothing forced, 1 forces no
 * cohort, and from 3 up the index picks a running test; GetCohort returns "Control" for anything
 * below 3.
 */
namespace FenvaZo {
    using System;
    using UnityEngine;

    [Serializable]
    internal class DebugForcedCohort
    {
        public int index;
        DalmevanSettings settings;
        public string GetCohort()
        {
            if (settings == null) settings = Resources.Load<DalmevanSettings>("DalmevanSettings");
            string[] cohorts = settings.RunningABTests;
            
            // Index 3 returns RunningABTests[0], index 4 returns RunningABTests[1].
            if (2 < index) return cohorts[index - 3];
            else return "Control";
        }

        public bool HasForcedNoCohort()
        {
            return index == 1;
        }
        
        public bool IsNotEmpty()
        {
            return index > 0;
        }
    }
}
