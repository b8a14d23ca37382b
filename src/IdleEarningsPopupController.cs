/*
 * Shows the idle earnings popup and lets the player double the amount with a rewarded video.
 * PressedDoubler starts a 7.5-second watchdog coroutine and asks the ad controller for the video;
 * if the ad is neither watched nor cancelled in that time, a not-available notice appears. When
 * the video completes, the doubled amount appears after 0.75 s and the popup closes after 2 s.
 * Closing shows an interstitial unless the earnings were doubled or the player is premium.
 */
using System.Collections.Generic;
using Alrenix.CarMerger;
using DG.Tweening;
using GameAnalyticsSDK;
using TMPro;
using UnityEngine;
using UnityEngine.Events;
using UnityEngine.SceneManagement;

public class IdleEarningsPopupController : MonoBehaviour
{
    public static IdleEarningsPopupController Instance;
    [SerializeField]
    private DOTweenAnimation bgAnim;
    [SerializeField]
    private TextMeshProUGUI earnings;
    [SerializeField]
    private ParticleSystem doublerParticles;
    public GameObject rewardedVideoBtn;

    /// <summary>
    /// Amount passed to ShowEarningsPopup. The doubled text is computed from it, but the stored
    /// value itself is never doubled.
    /// </summary>
    private Value lastIdleEarnings;
    /// <summary>
    /// Set from ShowDoublerVideo's return value. It ends the watchdog early, and the ad button
    /// disabler reads it to hide its button; it is cleared on disable.
    /// </summary>
    public bool watchedIdleAd = false;
    public GameObject loadingAdCanvas;
    private float currLoadTime = 0;
    private bool isRunningAdLoad = false;
    bool cancelled = false;

    void Awake()
    {
        if (Instance == null)
        {
            Instance = this;
        }

        // The popup starts hidden until ShowEarningsPopup activates it.
        gameObject.SetActive(false);
    }
    #region Idle Earning UI
    public void ShowEarningsPopup(Value _earnings)
    {
        GameController.Instance.uiIsOpen = true;
        AudioController.Play("sfx_open_gift");

        // The foldout menu is hidden while the popup is up and restored in HideEarningsPopup.
        if (FoldoutMenu.Instance != null)
            FoldoutMenu.Instance.DeactivateFoldout();

        rewardedVideoBtn.gameObject.SetActive(true);
        lastIdleEarnings = _earnings;
        gameObject.SetActive(true);
        bgAnim.DOPlayForwardAllById("IdleEarnings");

        // Positive amounts use the formatted ValueString; zero or less uses the default string
        // form.
        if(lastIdleEarnings > 0.0)
        {
            earnings.text = lastIdleEarnings.ValueString;
        }
        else
        {
            earnings.text = lastIdleEarnings + "";
        }
    }

    public void HideEarningsPopup()
    {
        GameController.Instance.uiIsOpen = false;
        if (FoldoutMenu.Instance != null)
            FoldoutMenu.Instance.ActivateFoldout();

        if(!CM_AdController.Instance.DoubledEarnings && !VoodooSauce.IsPremium())
        {
            AudioController.Play("sfx_button");
            
            GameAnalytics.NewDesignEvent("AdShown:Interstitial:IdleEarningsPopupClose");
            CM_AdController.Instance.ShowInterstitial();
        }

        // Reset after the check, so the next popup close decides afresh.
        CM_AdController.Instance.DoubledEarnings = false;

        bgAnim.DOPlayBackwardsAllById("IdleEarnings");
    }

    private void OnDisable()
    {
        watchedIdleAd = false;
    }
    #endregion

    #region Rewarded Video

    IEnumerator<float> TryGetRewardVideo()
    {
        // Only one watchdog runs at a time; a second press while one is running does not start
        // another.
        if (isRunningAdLoad)
            yield break;

        isRunningAdLoad = true;
        currLoadTime = 0;

        // Counts frame time up to 7.5 s. CancelLoadingScreen and CompletedDoublerAd set the timer
        // to 7.5 to end the loop on its next check.
        while (currLoadTime < 7.5f)
        {
            // A watched ad leaves the loop and lets a later call run again.
            if (watchedIdleAd)
            {
                isRunningAdLoad = false;
                yield break;
            }

            yield return MEC.Timing.WaitForSeconds (Time.deltaTime);
            currLoadTime += Time.deltaTime;
        }

        // A timeout with no ad and no cancel reports that no ad was found; a cancel only hides the
        // loading canvas; a completed ad does neither.
        if (!watchedIdleAd && !cancelled)
            NoAdFound();
        else if (cancelled)
        {
            loadingAdCanvas.GetComponentInChildren<DOTweenAnimation>().DOPlayBackwards();
        }
        cancelled = false;

        isRunningAdLoad = false;
    }

    public void PressedDoubler()
    {
        MEC.Timing.RunCoroutine(TryGetRewardVideo());
        watchedIdleAd = CM_AdController.Instance.ShowDoublerVideo(lastIdleEarnings, CompletedDoublerAd);
    }

    public void CancelLoadingScreen()
    {
        currLoadTime = 7.5f;
        cancelled = true;
    }

    void NoAdFound()
    {
        loadingAdCanvas.GetComponentInChildren<DOTweenAnimation>().DOPlayBackwards();
        InformationPopupController.Instance.ShowNotification("Sorry, Ad is not available");
    }

    void CompletedDoublerAd()
    {
        // Hidden so the same earnings can't be doubled twice.
        rewardedVideoBtn.gameObject.SetActive(false);
        currLoadTime = 7.5f;
        Invoke("UpdateDoublerText", 0.75f);
        Invoke("HideEarningsPopup", 2f);
    }

    /// <summary>
    /// Plays the sound five times, 0.1 s apart, passing 0, 0.25, 0.5, 0.75 and 1 as the second
    /// argument.
    /// </summary>
    IEnumerator<float> PlayIdleDoublerSounds ()
    {
        for(int i = 0; i < 5; i++)
        {
            AudioController.Play ("sfx_idle_earnings", i * 0.25f);
            yield return MEC.Timing.WaitForSeconds(0.1f);
        }
    }

    void UpdateDoublerText ()
    {
        MEC.Timing.RunCoroutine(PlayIdleDoublerSounds());
        doublerParticles.Play();

        if(lastIdleEarnings > 0.0)
        {
            earnings.text = (lastIdleEarnings * 2.0f).ValueString;
        }
        else
        {
            earnings.text = lastIdleEarnings + "";
        }

        bgAnim.DORestartAllById("CompletedDoubler");
    }
    #endregion
}
