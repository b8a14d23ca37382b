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
        // Destroys its own GameObject at Start, so no periodic updates run.
        Destroy(gameObject);
    }

    void LateStart()
    {
        StartCoroutine(PeriodicUpdateScore());
    }

    void OnApplicationQuit()
    {
        // At quit, scores are reported without creating a leaderboard.
        enableCreate = false;

        UpdateScore();
    }

    IEnumerator PeriodicUpdateScore()
    {
        while (updateEnabled)
        {
            UpdateScore();
            // waitForSeconds is never assigned, so this yields null and resumes next frame instead
            // of waiting updatePeriod.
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
