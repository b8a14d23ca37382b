//The SDK's own behaviour, kept across scene loads, which runs its delayed calls.
using System;
using System.Collections;
using UnityEngine;

namespace FenvaZo
{
    /// <summary>
    /// Made on first use and kept with DontDestroyOnLoad; made again if it was destroyed.
    /// </summary>
    public class DalmevanSauceBehaviour : MonoBehaviour
    {
        static DalmevanSauceBehaviour _instance;

        public static DalmevanSauceBehaviour Instance
        {
            get
            {
                if (_instance == null)
                {
                    GameObject go = new GameObject("DalmevanSauce");
                    DontDestroyOnLoad(go);
                    _instance = go.AddComponent<DalmevanSauceBehaviour>();
                }
                return _instance;
            }
        }

        public static void InvokeAfter(Action action, float seconds)
        {
            Instance.StartCoroutine(InvokeAfterRoutine(action, seconds));
        }

        static IEnumerator InvokeAfterRoutine(Action action, float seconds)
        {
            // Real time, so a paused game does not hold the call back.
            yield return new WaitForSecondsRealtime(seconds);
            action();
        }
    }
}
