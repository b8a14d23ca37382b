/*
 * Wraps native game-services leaderboards. Start signs the player in on launches after the first.
 * TryOpenLeaderboard signs in on demand and opens the leaderboard UI once authenticated.
 * UpdateScore reports scores under leaderboardID, creating the leaderboard object first when
 * asked. Instance is set by the first object to wake, and later ones leave it as it is.
 */
using UnityEngine;
using System.Collections;
using VoxelBusters.Utility;

public class LeaderboardController : MonoBehaviour
{
    static public LeaderboardController Instance;

    public VoxelBusters.NativePlugins.Leaderboard leaderBoard;

    public VoxelBusters.NativePlugins.Score[] scores;

    public string leaderboardID;

    [HideInInspector]
    readonly string FirstStartup = "TC4LeaderboardFirstStartup";

    /// <summary>
    /// pressedLeaderboard stops TryOpenLeaderboard from repeating sign-in requests after the first
    /// press.
    /// </summary>
    bool pressedLeaderboard;
    bool createdLeaderboard;

    /// <summary>
    /// Set while one ShowLeaderboardAfterSignin is waiting, so extra presses don't queue more
    /// opens.
    /// </summary>
    bool isWaiting;

    public bool leaderboardEnabled = true;

    void Awake()
    {
        if (Instance == null)
        {
            Instance = this;
        }
    }

    void Start()
    {
        // The first launch stores 0 but still acts on the 1 it read, so sign-in at start happens
        // only from the second launch on.
        int firstStartup = PlayerPrefs.GetInt(FirstStartup, 1);
        if (firstStartup == 1)
        {
            PlayerPrefs.SetInt(FirstStartup, 0);
        }
        if (!NPBinding.GameServices.IsAvailable())
        {
            Debug.LogWarning("[Leaderboard] NativePlugin game services are not available!");
        }
        else if (!leaderboardEnabled)
        {
        }
        else if (firstStartup == 0)
        {
            NPBinding.GameServices.LocalUser.Authenticate(OnAuthenticationCompletion);
        }
    }

    void OnAuthenticationCompletion(bool _success, string _error)
    {
        if (_success)
            Debug.Log("[Leaderboard] Successfully authenticated.");
        else
            Debug.LogWarning("[Leaderboard] " + _error);
    }

    public void TryOpenLeaderboard()
    {
        // Sign-in is requested only on the first press while unauthenticated; later presses just
        // wait for it.
        if (!NPBinding.GameServices.LocalUser.IsAuthenticated && !pressedLeaderboard)
        {
            Debug.Log("[Leaderboard] Not authenticated! Authenticating...");
            NPBinding.GameServices.LocalUser.Authenticate(OnAuthenticationCompletion);
        }
        pressedLeaderboard = true;
        StartCoroutine(ShowLeaderboardAfterSignin());
    }

    IEnumerator ShowLeaderboardAfterSignin()
    {
        Debug.Log("[Leaderboard] Opening leaderboard, waiting for authentication...");
        if (isWaiting)
        {   //Another instance of this method is waiting, don't open leaderboard, just let that instance.
            Debug.Log("[Leaderboard] Already queued leaderboard open, aborting this instance...");
            yield break;
        }
        isWaiting = true;
        // Checks every frame until the user is authenticated; without a sign-in the wait keeps
        // running and the leaderboard does not open.
        yield return new WaitUntil(() => true == NPBinding.GameServices.LocalUser.IsAuthenticated);
        Debug.Log("[Leaderboard] Authenticated, opening leaderboard.");
        isWaiting = false;
        ShowLeaderboard();
    }

    public void CreateLeaderboard()
    {
        // Creates the leaderboard object on the first call, or again if the reference has become
        // null.
        if (!createdLeaderboard || leaderBoard == null)
        {
            createdLeaderboard = true;
            leaderBoard = NPBinding.GameServices.CreateLeaderboardWithGlobalID(leaderboardID);
        }
    }

    public void ShowLeaderboard()
    {
        NPBinding.GameServices.ShowLeaderboardUIWithGlobalID(string.Empty, VoxelBusters.NativePlugins.eLeaderboardTimeScope.ALL_TIME, OnShowLeaderboardCompletion);
    }

    void OnShowLeaderboardCompletion(string _error)
    {
        this.ResumeUnity();
    }

    public void UpdateScore(long score, bool enableCreate = true)
    {
        // Reporting is skipped when the leaderboard is disabled or when a VoodooTest instance
        // exists.
        if (!leaderboardEnabled || VoodooTest.Instance != null)
        {
            return;
        }
        if (leaderBoard == null && enableCreate)
        {
            CreateLeaderboard();
        }
        NPBinding.GameServices.ReportScoreWithGlobalID(leaderboardID, score, OnReportScoreCompletion);
    }

    void OnReportScoreCompletion(bool _success, string _error)
    {
        if (_success)
            Debug.Log("[Leaderboard] Progress information sent! : " + leaderboardID);
        else
            Debug.LogWarning("[Leaderboard] ReportScorecompletion: Things went wrong : " + _error + " for " + leaderboardID);
    }
}
