/*
 * Drives the car shop popup. SetupShop rebuilds every row from GameController state: discounted
 * prices, which cars are unlocked, which rows the current plus pending currency can afford, and
 * which rewarded-ad buttons and notification icon show. Update reruns it when that currency sum
 * changes. ShowShop and HideShop play the Shop background tween, set the shared uiIsOpen flag and
 * start or stop CurrencyUpdate. Start builds the rows once and deactivates the object, so it stays
 * hidden until ShowShop.
 */
using System.Collections;
using System.Collections.Generic;
using DG.Tweening;
using MEC;
using TMPro;
using UnityEngine;
using UnityEngine.UI;
using GameAnalyticsSDK;

public class ShopPopupController : MonoBehaviour
{
    public static ShopPopupController Instance;

    [Header("RI")]
    public Sprite rewardedInterstitialSprite;
    public Sprite rewardedVideoSprite;
    [Header("Cant Buy")]
    [SerializeField]
    private Image[] carSilhouettes;
    [SerializeField]
    private TextMeshProUGUI[] carLevels;
    [SerializeField]
    private GameObject[] cantBuyButtons;
    [Header("other")]
    [SerializeField]
    private GameObject[] rows;
    [SerializeField]
    private GameObject[] adButtons;
    [SerializeField]
    private TextMeshProUGUI currency;
    [SerializeField]
    private DOTweenAnimation bgAnim;

    [SerializeField]
    private ScrollRect scrollView;

    [SerializeField]
    private GameObject notificationIcon;

    /// <summary>
    /// Holds the current plus pending currency as seen on the last frame.
    /// </summary>
    private Alrenix.CarMerger.Value prevCurrency;
    private bool watchedAd;
    /// <summary>
    /// A persisted flag; 0 means the shop was never opened, which spares the first opening its
    /// interstitial.
    /// </summary>
    private int openedShop;
    [SerializeField]
    private VideoAdButtonDisabler shopNotificationDisabler;

    /// <summary>
    /// The row offering the discount ad, set on each SetupShop run and read back when that ad
    /// completes.
    /// </summary>
    private int discountCarLevel;
    private int interstitialCar;

    private void Awake()
    {
        if(Instance == null)
        {
            Instance = this;
        }

        openedShop = PlayerPrefs.GetInt("OpenedShop");
    }

    private void Start()
    {
        SetupShop();

        bgAnim.DOPlayBackwardsAllById("Shop");
        StopCoroutine(CurrencyUpdate());
        gameObject.SetActive(false);
    }

    private void Update()
    {
        // A change to either part, such as a purchase or a reward, rebuilds the rows on the next
        // frame.
        if(prevCurrency != GameController.Instance.CurrCurrency + GameController.Instance.CurrencyToAdd)
        {
            if (gameObject.activeSelf)
            {
                SetupShop();
            }
        }

        prevCurrency = GameController.Instance.CurrCurrency + GameController.Instance.CurrencyToAdd;
    }

    private void SetupShop()
    {
        SetPrices();

        int highestCarLevel = 0;

        for (int i = 0; i < rows.Length; i++)
        {
            // Every row first resets to locked: black icon, disabled button and hidden discount
            // badge.
            rows[i].transform.GetChild(0).GetComponent<Image>().color = Color.black;
            rows[i].GetComponentInChildren<Button>().interactable = false;
            rows[i].transform.GetChild(4).gameObject.SetActive(false);

            if (GameController.Instance.CheckCarUnlocked(i))
            {
                rows[i].transform.GetChild(0).GetComponent<Image>().color = Color.white;
                cantBuyButtons[i].gameObject.SetActive(true);

                // A row becomes buyable through a car four levels higher, so unlocking car 7 makes
                // row 3 buyable, and below 4 this clamps to row 0. Row i − 4 was reset earlier in
                // the loop, so these settings stand, and highestCarLevel ends as the last buyable
                // row.
                int index = i;
                index -= 4;
                index = Mathf.Clamp(index, 0, rows.Length);
                highestCarLevel = index;

                cantBuyButtons[index].gameObject.SetActive(false);

                if(GameController.Instance.carDiscountCounter[index] > 0)
                {
                    rows[index].transform.GetChild(4).gameObject.SetActive(true);
                    // The badge shows counter × 10 percent, capped at 10, so a counter of 1 gives
                    // -10% and 3 still gives -10%. Rounding to two places drops the float noise
                    // from 0.1f × 100.
                    rows[index].transform.GetChild(4).GetComponentInChildren<TextMeshProUGUI>().text = "-" + Mathf.Clamp((float)System.Math.Round(GameController.Instance.carDiscountCounter[index] * 0.1f * 100f, 2), 0, 10) + "%";
                }
                else if(GameController.Instance.carDiscountCounter[index] == 0)
                {
                    rows[index].transform.GetChild(4).gameObject.SetActive(false);
                    // A negative counter matches neither branch and leaves the row's labels as
                    // they are.
                    rows[index].transform.GetChild(3).GetComponentInChildren<TextMeshProUGUI>().text = "FREE!";
                }

                // The price check uses the row's own discount; the multiplier is clamped between
                // 0.9 and 1.
                if (GameController.Instance.CurrCurrency + GameController.Instance.CurrencyToAdd < GameController.Instance.GetShopCarPrice(index) * Mathf.Clamp(1f - GameController.Instance.carDiscountCounter[index] * 0.1f, 0.9f, 1f))
                {
                    rows[index].GetComponentInChildren<Button>().interactable = false;
                }
                else
                {
                    rows[index].GetComponentInChildren<Button>().interactable = true;
                }

                if (adButtons[index].activeSelf)
                {
                    adButtons[index].SetActive(false);
                }
            }
        }

        // The free-car ad sits two rows below the last buyable row, so last buyable row 5 gives
        // row 3.
        highestCarLevel = Mathf.Clamp(highestCarLevel - 2, 0, 1000);
        // This is the highest car level minus 4, at least 1, so highest level 10 gives row 6.
        discountCarLevel = Mathf.Clamp(GameController.Instance.GetHighestCarLevel() - 4, 1, GameController.Instance.GetHighestCarLevel() - 4);

        if (adButtons.Length > 0 && VoodooSauce.IsPlayerPartOfCohort("DiscountRV"))
        {
            // The discount is offered only while the row has no discount yet and a rewarded ad is
            // ready. Child 3's label then reads -10%! instead of FREE!.
            if (GameController.Instance.carDiscountCounter[discountCarLevel] < 1 && Alrenix.ComboPool.Ads.Ad.Instance.RewardAdIsAvailable())
            {
                rows[discountCarLevel].transform.GetChild(3).GetComponentInChildren<TextMeshProUGUI>().text = "-10%!";
                adButtons[discountCarLevel].SetActive(true);
            }
            else
            {
                rows[discountCarLevel].transform.GetChild(3).GetComponentInChildren<TextMeshProUGUI>().text = "FREE!";
                adButtons[discountCarLevel].SetActive(false);
            }
        }

        if (adButtons.Length > 0 && Alrenix.ComboPool.Ads.Ad.Instance.RewardAdIsAvailable())
        {

            // This block runs after the discount one, so when highestCarLevel equals
            // discountCarLevel, these SetActive calls decide that button.
            if (CM_AdController.Instance.CanGetFreeCar)
            {
                notificationIcon.SetActive(true);
                adButtons[highestCarLevel].SetActive(true);
            }
            else
            {
                notificationIcon.SetActive(false);

                // Without a free car, the icon still shows if the discount button is visible.
                if (VoodooSauce.IsPlayerPartOfCohort("DiscountRV") && adButtons[discountCarLevel].activeSelf)
                {
                    if (Alrenix.ComboPool.Ads.Ad.Instance.RewardAdIsAvailable())
                    {
                        notificationIcon.SetActive(true);
                    }
                }

                adButtons[highestCarLevel].SetActive(false);
            }
        }
        else if (adButtons.Length > 0)
        {
            notificationIcon.SetActive(false);
            adButtons[highestCarLevel].SetActive(false);
        }
    }

    private void SetPrices()
    {
        for (int i = 0; i < rows.Length; i++)
        {
            // The price is multiplied by clamp(round(1 − counter × 0.1, 2), 0.9, 1): a counter of
            // 0 gives full price, and 1 or more gives 90%.
            rows[i].GetComponentInChildren<TextMeshProUGUI>().text = (GameController.Instance.GetShopCarPrice(i) * Mathf.Clamp((float)System.Math.Round(1f - GameController.Instance.carDiscountCounter[i] * 0.1f, 2), 0.9f, 1f)).ValueString;
            rows[i].transform.GetChild(0).GetComponent<Image>().sprite = GameController.Instance.GetIsoSprite(i);

            // Each locked row names the car that unlocks it, four levels up in 1-based terms, so
            // row 0 shows level 5 with sprite 4. Past carsBought.Count, the last car's sprite and
            // a question mark are shown instead.
            int index = i + 5;

            if (index <= GameController.Instance.carsBought.Count)
            {
                carSilhouettes[i].sprite = GameController.Instance.GetIsoSprite(index - 1);
                carLevels[i].text = index + "";
            }
            else
            {
                carSilhouettes[i].sprite = GameController.Instance.GetIsoSprite(GameController.Instance.carsBought.Count - 1);
                carLevels[i].text = "?";
            }
        }
    }

    public void HandleBuy(int _rowId)
    {
        GameController.Instance.SpawnNewCar(_rowId, true, false);
        // Rebuilds the rows at once rather than waiting for Update to notice a currency change.
        SetupShop();
    }

    public void PressedAdButton(int _rowId)
    {
        // The discount row offers the discount in the DiscountRV cohort; every other ad button
        // gives a free car of its row's level.
        if (_rowId == discountCarLevel && VoodooSauce.IsPlayerPartOfCohort("DiscountRV"))
        {
            // ShowRewardAd reports success as a bool, and the discount is applied only on success.
            Alrenix.ComboPool.Ads.Ad.Instance.ShowRewardAd(CompletedRewardedVideoDiscount);
            return;
        }

        CM_AdController.Instance.ShowFreeCarVideo(_rowId, CompletedAd);
    }

    private void CompletedRewardedVideoDiscount(bool _success)
    {
        if (_success)
        {
            if (VoodooTest.Instance == null)
            {
                GameAnalytics.NewDesignEvent("VideoReward:ShopDiscount:Complete");
            }

            // One increment reaches the clamped 10% cut. SetupShop then hides this row's discount
            // ad, since the counter is no longer below 1.
            GameController.Instance.carDiscountCounter[discountCarLevel]++;
            SetupShop();
        }
    }

    private void CompletedAd()
    {
        notificationIcon.SetActive(false);
        watchedAd = true;
        // Watching the free-car ad closes the shop, and watchedAd then keeps HideShop from
        // stopping the shop notification tween.
        HideShop(false);
    }    

    public void ShowShop()
    {
        GameController.Instance.uiIsOpen = true;
        AudioController.Play("sfx_button");

        // From the second opening on, non-premium players see an interstitial; the first opening
        // only saves the flag to PlayerPrefs.
        if (openedShop != 0 && !VoodooSauce.IsPremium())
        {
            CM_AdController.Instance.ShowShopInterstitial();
        }
        else
        {
            openedShop = 1;
            PlayerPrefs.SetInt("OpenedShop", 1);
            PlayerPrefs.Save();
        }

        bgAnim.DOPlayForwardAllById("Shop");
        // Shows the balance without pending currency; CurrencyUpdate then counts it up.
        currency.text = GameController.Instance.CurrCurrency.ValueString;
        SetupShop();

        // Activation must come before StartCoroutine, which cannot start a coroutine on an
        // inactive object.
        gameObject.SetActive(true);
        StartCoroutine(CurrencyUpdate());
    }

    public void HideShop(bool _withoutAd = false)
    {
        GameController.Instance.uiIsOpen = false;
        AudioController.Play("sfx_button");

        if (!watchedAd)
        {
            shopNotificationDisabler.StopTween();
        }

        bgAnim.DOPlayBackwardsAllById("Shop");
        StopCoroutine(CurrencyUpdate());
    }

    private IEnumerator CurrencyUpdate()
    {
        while (true)
        {
            // Positive pending currency moves a tenth of what remains on each step: 1000 pending
            // adds 100 and leaves 900, then 90 more moves, and so on.
            if (GameController.Instance.CurrencyToAdd > 0)
            {
                Alrenix.CarMerger.Value remainingToAdd = GameController.Instance.CurrencyToAdd;
                while (remainingToAdd >= 0)
                {
                    // In a Unity coroutine, the float from Timing.WaitForSeconds only delays one
                    // frame.
                    yield return Timing.WaitForSeconds(Time.deltaTime);
                    GameController.Instance.CurrCurrency += (GameController.Instance.CurrencyToAdd / 10);
                    GameController.Instance.CurrencyToAdd -= (GameController.Instance.CurrencyToAdd / 10);
                    currency.text = GameController.Instance.CurrCurrency.ValueString;
                    remainingToAdd -= (GameController.Instance.CurrencyToAdd / 10);
                }
            }
            else if (GameController.Instance.CurrencyToAdd < 0)
            {
                // Negative pending currency is paid off at 20% of what remains per step: −500
                // takes 100 from the balance and leaves −400.
                Alrenix.CarMerger.Value remainingToRemove = GameController.Instance.CurrencyToAdd;
                while (remainingToRemove <= 0)
                {
                    // Realtime waits keep this running when the time scale is zero.
                    yield return new WaitForSecondsRealtime(Time.unscaledDeltaTime);
                    GameController.Instance.CurrCurrency -= (GameController.Instance.CurrencyToAdd * -0.2F);
                    GameController.Instance.CurrencyToAdd += (GameController.Instance.CurrencyToAdd * -0.2F);
                    currency.text = GameController.Instance.CurrCurrency.ValueString;
                    remainingToRemove += (GameController.Instance.CurrencyToAdd * -0.2F);
                }
            }

            yield return new WaitForSecondsRealtime(Time.unscaledDeltaTime);
        }
    }
}
