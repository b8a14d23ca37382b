/*
 * Runs the level-up popup. ShowLevelPopup folds the menu away, sets the shared uiIsOpen flag,
 * plays the LevelUp background tween and picks which unlock entry to show for the current level.
 * HideLevelPopup undoes these steps, may show an interstitial ad and highlights the newest parking
 * spot. Awake registers Instance before deactivating the object, so callers can reach it while it
 * is hidden.
 */
using DG.Tweening;
using GameAnalyticsSDK;
using UnityEngine;
using UnityEngine.UI;
using TMPro;

public class LevelPopupController : MonoBehaviour
{
    public static LevelPopupController Instance;
    
    [SerializeField]
    private DOTweenAnimation bgAnim;
    [Header("Unlockables")]
    [SerializeField]
    private GameObject unlockRaceSpot;
    [SerializeField]
    private GameObject unlockParkingSpot;
    [SerializeField]
    private GameObject unlockCurrencyReward;
    [SerializeField]
    private TextMeshProUGUI currencyValue;

    private bool isActive;
    public bool IsActive
    {
        get { return isActive; }
    }

    private void Awake()
    {
        if (Instance == null)
        {
            Instance = this;
        }

        gameObject.SetActive(false);
    }

    public void ShowLevelPopup()
    {
        if(FoldoutMenu.Instance != null)
        {
            FoldoutMenu.Instance.DeactivateFoldout();
        }

        isActive = true;
        gameObject.SetActive(true);
        bgAnim.DOPlayForwardAllById("LevelUp");
        GameController.Instance.uiIsOpen = true;
        AudioController.Play("sfx_unlock");

        // Past level 10 the race-spot entry is hidden, and the activeSelf check makes this happen
        // once.
        if(GameController.Instance.CurrLevel > 10 && unlockRaceSpot.activeSelf)
        {
            unlockRaceSpot.gameObject.SetActive(false);
        }

        // Past level 12 the parking-spot entry gives way to the currency reward, which then stays
        // shown on every later level-up.
        if (GameController.Instance.CurrLevel > 12 && unlockParkingSpot.activeSelf)
        {
            unlockParkingSpot.gameObject.SetActive(false);
            unlockCurrencyReward.gameObject.SetActive(true);
        }

        if (unlockCurrencyReward.gameObject.activeSelf)
        {
            // The bonus is twice the shop price of the car four levels below the highest unlocked
            // one, so a highest unlock of 10 prices level 6. It is added as pending currency in
            // CurrencyToAdd, not to the balance directly.
            Alrenix.CarMerger.Value currencyBonus = 2 * GameController.Instance.GetShopCarPrice(GameController.Instance.HighestCarLevelUnlock - 4);
            currencyValue.text = currencyBonus.ValueString;
            GameController.Instance.CurrencyToAdd += currencyBonus;            
        }
    }

    public void HideLevelPopup()
    {
        GameController.Instance.uiIsOpen = false;
        AudioController.Play("sfx_button");

        if (FoldoutMenu.Instance != null)
        {
            FoldoutMenu.Instance.ActivateFoldout();
        }

        // The interstitial shows only after level 3 and never for premium players.
        if (GameController.Instance.CurrLevel > 3 && !VoodooSauce.IsPremium())
        {
            GameAnalytics.NewDesignEvent("AdShown:Interstitial:LevelPopupClose");
            CM_AdController.Instance.ShowInterstitial();
        }

        isActive = false;
        bgAnim.DOPlayBackwardsAllById("LevelUp");

        // Up to level 15, the last unlocked spot is highlighted as the popup closes.
        if (GameController.Instance.CurrLevel <= 15)
        {
            ParkingController.Instance.LastUnlockedSpot.GetComponent<DOTweenAnimation>().DORestartById("HighlightAfterLevelup");
            ParkingController.Instance.LastUnlockedSpot.parkingSign.DOPlayForward();
        }
    }
}
