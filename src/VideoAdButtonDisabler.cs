/*
 * Shows or hides a rewarded-ad button by polling every checkTime seconds. The flags pick the
 * rules. Plain buttons follow ad availability and the tutorial flag. Hyper mode also restarts a
 * button animation every 2.5 s. Shop notification pulses the button's scale and shows it only when
 * a free car can be claimed with an ad. Idle earnings hides the button once the idle ad has been
 * watched.
 */
using Alrenix.ComboPool.Ads;
using DG.Tweening;
using MEC;
using System.Collections.Generic;
using UnityEngine;
using UnityEngine.UI;
using static VoodooSauce;

public class VideoAdButtonDisabler : MonoBehaviour
{
    public float checkTime = 30f;
    public bool hyperMode = false;
    public bool idleEarnings;
    public bool shopNotification = true;
    private Tween shopNotAnim;
    private CoroutineHandle hyperBtnAnim;
    private CoroutineHandle availableAdCheck;

    // Use this for initialization
    private void Start()
    {
        if(hyperMode){
            hyperBtnAnim = Timing.RunCoroutine(HyperBtnAnim());
        }

        if(shopNotification)
        {
            // Endless yoyo pulse between the current scale and 1.1, taking 0.25 s each way.
            shopNotAnim = transform.DOScale(1.1f, 0.25f).SetEase(Ease.InOutQuad).SetLoops(-1, LoopType.Yoyo).SetAutoKill();
        }

        availableAdCheck = Timing.RunCoroutine(AvailableAdCheck());

        // Starts hidden unless an ad is ready and the tutorial has been watched. A shop
        // notification always starts hidden, and the poll started above shows it again once the
        // rules allow.
        if(!Ad.Instance.RewardAdIsAvailable() || GameController.Instance.WatchedTutorial == 0 || shopNotification)
        {
            gameObject.SetActive(false);
        }
    }

    public void StopTween()
    {
        // Kill(false) stops the pulse where it is, without jumping to its end scale.
        shopNotAnim.Kill(false);
    }

    // The endless checks would outlive the button, so they end with it.
    private void OnDestroy()
    {
        Timing.KillCoroutines(hyperBtnAnim);
        Timing.KillCoroutines(availableAdCheck);
    }

    private IEnumerator<float> AvailableAdCheck()
    {
        while (true)
        {
            // The first check comes a full checkTime after Start.
            yield return Timing.WaitForSeconds(checkTime);

            if(!shopNotification)
            {
                if (Ad.Instance.RewardAdIsAvailable() == false || GameController.Instance.WatchedTutorial == 0)
                {
                    gameObject.SetActive(false);
                }
                else if(Ad.Instance.RewardAdIsAvailable())
                {
                    gameObject.SetActive(true);
                }

                // Applied after the availability check, so when hyper mode can't be used the
                // button is shown even with no ad.
                if(hyperMode)
                {
                    if(!CM_AdController.Instance.CanUseHyperMode)
                    {
                        gameObject.SetActive(true);
                    }
                }
            }
            
            if(shopNotification)
            {
                if(CM_AdController.Instance.CanGetFreeCar && Ad.Instance.RewardAdIsAvailable())
                {
                    // The pulse tween is rebuilt only on the hidden-to-shown step, so a button
                    // already visible gets no second loop; the old loop is stopped first.
                    if(!gameObject.activeSelf)
                    {
                        StopTween();
                        shopNotAnim = transform.DOScale(1.1f, 0.25f).SetEase(Ease.InOutQuad).SetLoops(-1, LoopType.Yoyo).SetAutoKill();
                        gameObject.SetActive(true);
                    }
                }
                else
                {
                    gameObject.SetActive(false);
                }
            }

            // Checked last, so a watched idle ad hides the button whatever the earlier steps set.
            if(idleEarnings)
            {
                if(IdleEarningsPopupController.Instance.watchedIdleAd)
                {
                    gameObject.SetActive(false);
                }
            }
        }
    }

    private IEnumerator<float> HyperBtnAnim()
    {
        while(true)
        {
            yield return Timing.WaitForSeconds(2.5f);
        
            foreach(var c in GetComponents<DOTweenAnimation>())
            {
                // Stops restarting as soon as hyper mode is unavailable; the loop keeps waiting
                // and tries again every 2.5 s.
                if(!CM_AdController.Instance.CanUseHyperMode) break;

                c.DORestartAllById("HyperAnimate");
            }
        }
    }

}
