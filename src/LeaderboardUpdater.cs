/*
 * Reports lifetime earnings as a leaderboard score right away, then every updatePeriod seconds
 * while updateEnabled stays true, and once more on quit.
 */
using System.Collections;
using UnityEngine;

public class LeaderboardUpdater : MonoBehaviour
{
    WaitForSeconds waitForSeconds;

    public bool updateEnabled = true;

    public float updatePeriod = 120f;

    bool enableCreate = true;

    void Start()
    {
        // The wait object is built once here, so later changes to updatePeriod don't change the
        // interval.
        waitForSeconds = new WaitForSeconds(updatePeriod);
        LateStart();
    }

    void LateStart()
    {
        StartCoroutine(PeriodicUpdateScore());
    }

    void OnApplicationQuit()
    {
        // The quit report passes false, so no leaderboard object is created while quitting.
        enableCreate = false;

        UpdateScore();
    }

    IEnumerator PeriodicUpdateScore()
    {
        while (updateEnabled)
        {
            UpdateScore();
            yield return waitForSeconds;
        }
    }

    void UpdateScore()
    {
        if (updateEnabled && VoodooTest.Instance == null)
        {
            long score = GameController.Instance.LifetimeEarnings.ToLong();

            LeaderboardController.Instance.UpdateScore(score, enableCreate);
        }
    }

}
