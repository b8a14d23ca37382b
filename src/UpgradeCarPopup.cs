/*
 * Shows the upgrade popup, which offers a rewarded video that raises the level of the car on the
 * last-used parking spot by one. ShowUpgradeCar fills in the current and next-level sprites.
 * PressedWatchAd hands CompletedAd to the ad controller as its callback. CompletedAd locks
 * dragging on that car and shows the completion view. It then schedules HideUpgradeCar after 2
 * seconds and HighlightUpgradedCar after 3 seconds. The fields watchedAd, closed and carToUpgrade
 * carry state between these delayed calls.
 */
using UnityEngine;
using DG.Tweening;
using UnityEngine.UI;

public class UpgradeCarPopup : MonoBehaviour
{
    public static UpgradeCarPopup Instance;
    [SerializeField]
    private DOTweenAnimation bgAnim;
    [SerializeField]
    private Image currentCar;
    [SerializeField]
    private Image upgradedCar;
    [SerializeField]
    private GameObject rewardVidBtn;

    [Header("Completed Upgrade")]
    [SerializeField]
    private Image currentUpgradeCar;
    [SerializeField]
    private Image currentUpgradedCar;
    [SerializeField]
    private GameObject upgrade;
    [SerializeField]
    private GameObject upgradeComplete;
    [SerializeField]
    private ParticleSystem upgradeCompleteParticles;

    /// <summary>
    /// Set to false only by CompletedAd, so HideUpgradeCar also closes the shop after an ad
    /// upgrade.
    /// </summary>
    bool closed = true;
    public int prevPurchased;
    bool watchedAd = false;

    /// <summary>
    /// Counts how many times the popup has closed; this drives the rate prompt.
    /// </summary>
    int upgradesShown = 0;
    public int UpgradesShown { get { return upgradesShown; } set { upgradesShown = value; } }

    Car carToUpgrade;

    private void Awake()
    {
        if (Instance == null)
        {
            Instance = this;
        }
        prevPurchased = GameController.Instance.CarsPurchased;
        gameObject.SetActive(false);
    }

    public void ShowUpgradeCar(Sprite _carSprite)
    {
        GameController.Instance.uiIsOpen = true;
        AudioController.Play("sfx_open_gift");
        if (FoldoutMenu.Instance != null)
        {
            FoldoutMenu.Instance.DeactivateFoldout();
        }
        upgradeComplete.SetActive(false);
        upgrade.SetActive(true);
        rewardVidBtn.SetActive(true);
        gameObject.SetActive(true);
        bgAnim.DOPlayForwardAllById("UpgradeCar");
        //get cars sprite
        currentCar.sprite = _carSprite;
        currentUpgradeCar.sprite = _carSprite;

        //get upgraded car level + 1 sprite
        upgradedCar.sprite = GameController.Instance.GetIsoSprite(Mathf.Clamp(GameController.Instance.LastCarLevelPurchased + 1, 0, GameController.Instance.carsBought.Count - 1));
        currentUpgradedCar.sprite = GameController.Instance.GetIsoSprite(Mathf.Clamp(GameController.Instance.LastCarLevelPurchased + 1, 0, GameController.Instance.carsBought.Count - 1));
    }

    public void HideUpgradeCar()
    {
        GameController.Instance.uiIsOpen = false;
        AudioController.Play("sfx_button");
        if (FoldoutMenu.Instance != null)
        {
            FoldoutMenu.Instance.ActivateFoldout();
        }
        // Checked before the increment, so the prompt is requested on the 1st, 6th, 11th and later
        // closes, every fifth after the first.
        if (upgradesShown == 0 || upgradesShown % 5 == 0)
        {
            if (ImprovedRateUsPrompt.Instance != null)
            {
                ImprovedRateUsPrompt.Instance.RequestRateUs();
            }
        }
        upgradesShown++;

        bgAnim.DOPlayBackwardsAllById("UpgradeCar");
        if (!closed)
        {
            ShopPopupController.Instance.HideShop(true);
            closed = true;
        }
    }


    public void HighlightUpgradedCar()
    {
        // Runs only after CompletedAd, and resets the flag so a repeated call does nothing.
        if (watchedAd)
        {
            watchedAd = false;
            // carToUpgrade was taken from the LastParkingSpotId spot in CompletedAd.
            carToUpgrade.CarLevel += 1;
            ParkingController.Instance.GetParkingSpotById(GameController.Instance.LastParkingSpotId).IsTaken = true;
            //allow the car to be draggable again
            carToUpgrade.CanDrag = true;
            AudioController.Play("sfx_open_gift");
        }
    }

    public void PressedWatchAd()
    {
        // The upgrade happens only if the ad controller invokes CompletedAd.
        CM_AdController.Instance.ShowUpgradeCarVideo(CompletedAd);
    }

    void CompletedAd()
    {
        carToUpgrade = ParkingController.Instance.GetParkingSpotById(GameController.Instance.LastParkingSpotId).CurrCar;
        //prevent the player from dragging the car when the animation is running
        carToUpgrade.CanDrag = false;
        upgradeComplete.SetActive(true);
        DOTween.Restart("UpgradeComplete");
        upgrade.SetActive(false);
        upgradeCompleteParticles.Play();
        AudioController.Play("sfx_open_gift", 1, 1.1f);
        rewardVidBtn.SetActive(false);
        watchedAd = true;
        closed = false;
        // The popup closes at 2 seconds, then the level rises at 3 seconds, once the popup is
        // gone.
        Invoke("HideUpgradeCar", 2f);
        Invoke("HighlightUpgradedCar", 3f);
        //highlight the car location when the upgrade has been removed
        ParkingController.Instance.GetParkingSpotById(GameController.Instance.LastParkingSpotId).CurrCar.GetComponent<DOTweenAnimation>().DORestartById("HighlightAfterUpgradeAd");
    }
}
