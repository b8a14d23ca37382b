/*
 * Central controller for a car merging idle game: it owns the currency, pending currency,
 * experience, level and per-level purchase counts, and shows them in the UI. Purchases go through
 * SpawnNewCar, which checks funds against current plus pending currency, claims a parking spot,
 * queues the cost as a negative CurrencyToAdd and updates the purchase counters. A MEC coroutine
 * started in Start drains CurrencyToAdd into CurrCurrency a fraction at a time, so the counter
 * animates. Update refreshes the level bar, buy and sell buttons, earnings text and hypermode
 * button every frame. Level-ups from CurrExp unlock parking, raise the track limit and show a
 * popup. Data is saved on quit or focus loss.
 */
using System.Collections.Generic;
using MEC;
using UnityEngine;
using UnityEngine.UI;
using TMPro;
using DG.Tweening;
using System;
using Alrenix.CarMerger;
using Alrenix.ComboPool;
using Alrenix.ComboPool.Ads;
using UnityEngine.Events;

public partial class GameController : MonoBehaviour
{
    #region Singleton
    /// <summary>
    /// Set by the first Awake to run; later instances leave it unchanged, and other scripts reach
    /// this controller through it.
    /// </summary>
    public static   GameController          Instance;
    #endregion

    public          Sprite                  unlockArea;
    public          bool                    areaUnlocked;

    [Header("Shop V2")]
    public          List<int>               carsBought;
    /// <summary>
    /// Base shop price per car level, before the multiplier for each car already bought is applied.
    /// </summary>
    public          List<Value>             shopStartPrices;

    #region Class Variables
    #region GameObject References
    [Header("Car Settings")]
    [SerializeField]    private         GameObject          carPrefab       = null;

    [SerializeField]    private         Sprite[]            isoSprites      = null;
    [SerializeField]    private         Sprite[]            topSprites      = null;

    [SerializeField]    private         Color[]             carColors       = null;

    [SerializeField]    private         float[]             carSpeeds       = null;

    [Header("UI References")]
    [SerializeField]    private         TextMeshProUGUI     currency        = null;
    [SerializeField]    private         TextMeshProUGUI     currencyPerSec  = null;
    [SerializeField]    private         TextMeshProUGUI     carPriceText    = null;
    [SerializeField]    public          TextMeshProUGUI     levelIndicator  = null;
    /// <summary>
    /// Experience particles read this object's position every frame as the point they fly toward.
    /// </summary>
    [SerializeField]    public          GameObject          expParticleTarget = null;
    [SerializeField]    private         Slider              levelProgressBar = null;

    [SerializeField]    private         GameObject          raceStartObject = null;

    [SerializeField]    private         GameObject          shopButton      = null;
    [SerializeField]    public          GameObject          buyButton       = null;
    [SerializeField]    private         GameObject          sellButton      = null;

    [Header("Hypermode")]
    public GameObject hypermodeCanvasObject;

    public Image hypermodeButtonImg;

    public GameObject hypermodeTimeRemainingParent;
    public TextMeshProUGUI hypermodeTimeRemaining;
    public Sprite hypermodeExtensionImg;
    public Sprite defaultHypermodeImg;

    public bool uiIsOpen;
    #endregion

    #region Public Variables
    #region Class Getters/Setters
    public int              WatchedTutorial
    {
        get {   return watchedTutorial; }
        set {   watchedTutorial = value; }
    }

    public Value   LifetimeEarnings
    {
        get {   return lifetimeEarnings;    }
        set {   lifetimeEarnings = value;   }
    }

    public Value    CurrCurrency
    {
        get {   
            return currCurrency;    
        }
        set {
            currCurrency = value;
            // Every assignment also rewrites the on-screen balance, so direct edits to the backing
            // field skip the text.
            currency.text = currCurrency.ValueString;
        }
    }

    public Value    CurrencyToAdd
    {
        get {   return currencyToAdd;   }
        set {
            currencyToAdd = value;
            // Restarts the currency text's animation on every assignment, including the negative
            // amounts queued by purchases.
            currency.transform.parent.GetComponent<DOTweenAnimation>().DORestart();
        }
    }

    public Value    CarPrice
    {
        get {
            // Recomputed on every read from the level 0 purchase count, e.g. 10 bought gives 100 *
            // 1.07^10 ≈ 196.7. The base of 100 is fixed here and does not come from
            // shopStartPrices.
            carPrice = 100 * Mathf.Pow(priceMultiplier, carsBought[0]);
            return carPrice;
        }
    }

    public int              CarsOwned
    {
        get {   return carsOwned;       }
        set {
            carsOwned = value;
            // Refreshes the buy button price so it matches CarPrice after each purchase.
            carPriceText.text = CarPrice.ValueString;
        }
    }

    public int              CarsPurchased
    {
        get {   return carsPurchased;   }
        set {
            carsPurchased = value;

            // Shows the upgrade offer at most once per purchase count, and only when a reward ad
            // is available, car level 5 is unlocked and the count is a multiple of 5. Before level
            // 5 is unlocked, prevPurchased still follows the count, so the offer can't fire later
            // for an old count.
            if(UpgradeCarPopup.Instance.prevPurchased != Instance.CarsPurchased && Ad.Instance.RewardAdIsAvailable())
            {
                if(CheckCarUnlocked(5) && CarsPurchased % 5 == 0)
                {
                    UpgradeCarPopup.Instance.ShowUpgradeCar(GetIsoSprite(LastCarLevelPurchased));
                    UpgradeCarPopup.Instance.prevPurchased = Instance.CarsPurchased;
                }
            }
            else if(UpgradeCarPopup.Instance.prevPurchased != Instance.CarsPurchased && !CheckCarUnlocked(5))
            {
                UpgradeCarPopup.Instance.prevPurchased = Instance.CarsPurchased;
            }
        }
    }

    public int              LastCarLevelPurchased
    {
        get {   return lastCarLevelPurchased;   }
        set {   lastCarLevelPurchased = value;  }
    }

    public int              LastParkingSpotId
    {
        get {   return lastParkingSpotId;   }
        set {   lastParkingSpotId = value;  }
    }

    public int      CurrExp
    {
        get {  return currExp; }
        set {
            currExp = value;
            // The threshold grows by 25% per level, e.g. level 1 needs 5, level 3 needs 5 * 1.25^2
            // = 7.8125, so 8 integer exp. Experience resets to 0, so any excess is dropped and one
            // assignment raises at most one level.
            if (currExp >= 5f * Mathf.Pow(1.25f,CurrLevel - 1))
            {
                CurrLevel++;
                currExp = 0;
            }
        }
    }

    public Value    CurrencyPerLap
    {
        get {   return currencyPerLap;  }
        set {   currencyPerLap = value; }
    }

    public int      CurrLevel
    {
        get {  return currLevel; }
        set {
            currLevel = value;
            // The indicator is always updated; the gameplay effects below are skipped only while
            // loading is unfinished and no VoodooTest instance exists, so restoring a saved level
            // doesn't unlock spots again.
            levelIndicator.text = currLevel + string.Empty;

            if (!DataController.Instance.DoneLoading && VoodooTest.Instance == null) { return; }

            // Each level-up adds one parking spot and one more car allowed on the track.
            ParkingController.Instance.UnlockParkingSpot();
            RaceController.Instance.MaxCarsOnTrack += 1;
            LevelPopupController.Instance.ShowLevelPopup();

            // Only levels 5 and 10 send a custom tracking event; other levels send nothing.
            switch(value)
            {
                case 5:
                    VoodooSauce.TrackTenjinCustomEvent("Level5");
                    break;
                case 10:
                    VoodooSauce.TrackTenjinCustomEvent("Level10");
                    break;
            }
        }
    }

    public GameObject       StartObject
    {
        get {   return raceStartObject; }
    }

    public bool             PlayerIsDragging
    {
        get {   return playerIsDragging;    }
        set {   playerIsDragging = value;   }
    }

    public Car              CurrDragCar
    {
        get {   return currDragCar;     }
        set {   currDragCar = value;    }
    }

    public float HypermodeTimescale
    {
        get
        {
            return hypermodeTimescale;
        }

        set
        {
            hypermodeTimescale = value;
        }
    }

    public float HypermodeTrailTime
    {
        get
        {
            return hypermodeTrailTime;
        }

        set
        {
            hypermodeTrailTime = value;
        }
    }

    public int HighestCarLevelUnlock
    {
        get
        {
            return highestCarLevelUnlock;
        }
    }

    public float FreeSpinCooldown
    {
        get
        {
            return freeSpinCooldown;
        }

        set
        {
            freeSpinCooldown = value;
        }
    }

    #endregion
    #endregion

    #region Game Settings
    [Header("Game Settings")]
    [Tooltip("Level 1 price multiplier")]
    public          float                   priceMultiplier     = 1.07f;

    [Tooltip("Multiplier for the car prices in the shop")]
    public          float                   shopMultiplier      = 1.15f;

    [Tooltip("Used to multiply with the idle earnings")]
    public          float                   idleMultiplier      = 0.01f;

    [Tooltip("Time used to cap the idle earnings")]
    public          float                   timeCapInMinutes    = 480f;

    [Tooltip("Percentage increase of earnings when track is full")]
    public          float                   earningsPercentageIncrease = 10f;

    [Header("Unlock Area")]
    [Tooltip("Starts counting at 0")]
    public          int                     unlockCarLevel      = 14;

    [SerializeField]
    public          Value                   carIncome           = 50;

    #region Non-Public Variables
    /// <summary>
    /// Unlocked car levels in the order they were unlocked. Awake seeds it with 0, so it is not
    /// empty once Awake has run.
    /// </summary>
    private         List<int>               unlockedCars        = new List<int>();
    private         Value                   carPrice            = 100;

    private         int                     watchedTutorial     = 0;

    private         Value                   lifetimeEarnings    = 0;
    private         Value                   currCurrency        = 0;
    /// <summary>
    /// Pending currency change, positive for income and negative for purchases. CurrencyUpdate
    /// moves it into currCurrency over several frames.
    /// </summary>
    private         Value                   currencyToAdd       = 0;

    private         int                     carsOwned           = 0;
    private         int                     carsPurchased       = 0;
    private         int                     lastCarLevelPurchased = 0;
    private         int                     lastParkingSpotId   = 0;

    private         int                     currLevel           = 1;
    private         int                     currExp             = 0;

    private         Value                   currencyPerLap      = 0;
    /// <summary>
    /// Last total shown, used to rewrite the per-second text only when the total changes.
    /// </summary>
    private         Value                   prevTotalCurrencyPerSec = 0;

    private         bool                    playerIsDragging    = false;
    private         Car                     currDragCar         = null;

    /// <summary>
    /// Largest level unlocked so far, unlike GetHighestCarLevel, which returns the most recently
    /// unlocked one.
    /// </summary>
    private         int                     highestCarLevelUnlock = 0;

    private         float                   hypermodeTimescale = 1f;
    private         float                   hypermodeTrailTime = 0.05f;

    private         float                   freeSpinCooldown = 0;
    #endregion
    #endregion
    #endregion

    #region Carlevel Shop Counter
    /// <summary>
    /// Discount counter per car level. SpawnNewCar turns it into a price reduction and clears it
    /// when the car is placed.
    /// </summary>
    public List<int> carDiscountCounter;
    #endregion

    private void Awake()
    {
        #region Singleton
        if (Instance == null) { Instance = this; }
        #endregion

        #region Set Target Framerate & Disable Sleep Timer
        // Caps rendering at 60 fps and keeps the screen from dimming while the idle game runs.
        Application.targetFrameRate = 60;
        Screen.sleepTimeout         = SleepTimeout.NeverSleep;
        #endregion

        #region Hide Shop Button
        shopButton.SetActive(false);
        #endregion

        #region Variables For Playtesting
        // Goes through the property so the balance text shows 1000 at start; level 0 is unlocked
        // for every session.
        CurrCurrency        = 1000;
        CurrencyPerLap      = 0;
        unlockedCars.Add(0);

        // PlayerPrefs flag so the first car-level design event is sent only once per install.
        if (PlayerPrefs.GetInt("SetInitialUnlock") != 1)
        {
            // With a VoodooTest instance present, the flag is not written, so the check runs again
            // on every launch.
            if (VoodooTest.Instance != null) { return; }

            // Set first car unlocked in Design for first player
            GameAnalyticsSDK.GameAnalytics.NewDesignEvent("CarLevel:1");
            // Set initial value to 1 in order to avoid the small first segment
            PlayerPrefs.SetInt("SetInitialUnlock", 1);
            PlayerPrefs.Save();
        }
        #endregion
    }

    // Use this for initialization
    void Start()
    {
        // Initial price text; after this, CarsOwned refreshes it on each purchase.
        carPriceText.text = CarPrice.ValueString;

        // Runs for the whole session and is the only code here that drains CurrencyToAdd.
        Timing.RunCoroutine(CurrencyUpdate());
        DataController.Instance.LoadOnlyTime();
    }

    // Update is called once per frame
    void Update()
    {
        #region Update Level Progress
        // Eases toward the share of experience earned at this level, e.g. 3 exp at level 2 gives 3
        // / 6.25 = 0.48, and clamps it to the slider's 0 to 1 range.
        levelProgressBar.value = Mathf.Lerp(levelProgressBar.value, currExp / (5f * Mathf.Pow(1.25f, CurrLevel - 1)), Time.deltaTime * 2.5f);
        levelProgressBar.value = Mathf.Clamp(levelProgressBar.value, 0f, 1f);
        #endregion

        #region Update Button State
        // Pending currency counts toward affordability. Because both checks use strict
        // comparisons, funds exactly equal to the price leave the button in its previous state.
        if (currCurrency + currencyToAdd < CarPrice && buyButton.GetComponent<Button>().interactable == true)
        {
            buyButton.GetComponent<Button>().interactable = false;
        }
        else if (currCurrency + currencyToAdd > CarPrice && buyButton.GetComponent<Button>().interactable == false)
        {
            buyButton.GetComponent<Button>().interactable = true;
        }

        // The sell button is at full opacity only while a car is dragged and dimmed to 0.25
        // otherwise. The fade-in starts only once alpha sits at exactly 0.25.
        if(playerIsDragging == true && sellButton.GetComponent<CanvasGroup>().alpha == 0.25f)
        {
            sellButton.GetComponent<CanvasGroup>().DOFade(1f, 0.125f).SetAutoKill(true);
        }
        else if(playerIsDragging == false && sellButton.GetComponent<CanvasGroup>().alpha != 0.25f)
        {
            sellButton.GetComponent<CanvasGroup>().DOFade(0.25f, 0.125f).SetAutoKill(true);
        }
        #endregion

        #region Update Earnings
        // Queried every frame, but the text is rebuilt only when the total differs from the last
        // value shown.
        Value totalCurrencyPerSecond = ParkingController.Instance.GetCurrentTotalCurrencyPerSecond();
        if (prevTotalCurrencyPerSec != totalCurrencyPerSecond)
        {
            prevTotalCurrencyPerSec = totalCurrencyPerSecond;
            currencyPerSec.text = totalCurrencyPerSecond.ValueStringDecimal;
        }
        #endregion

        #region Update Hypermode Button State

        UpdateHypermodeButtonState();

        #endregion
    }

    public void BuyButtonPressed()
    {
        // While the tutorial is showing, buying is allowed only at its Buy stage.
        if(TutorialController.Instance.gameObject.activeSelf && TutorialController.Instance.tutStage != TutorialController.TutorialStage.Buy)
        {
            InformationPopupController.Instance.ShowNotification("Please complete the tutorial");
            return;
        }

        // Uses the defaults: a level 0 car, paid, placed from the buy button.
        SpawnNewCar();
    }

    #region Spawn Car
    /// <summary>
    /// Returns a game object that represents the created car
    /// </summary>
    public Car SpawnNewCar(int _carLevel = 0, bool _viaShop = false, bool _freeCar = false)
    {
        // A shop discount takes its 10 % off the price, as the shop shows it.
        Value carCost = GetShopCarPrice(_carLevel) * Mathf.Clamp(1f - carDiscountCounter[_carLevel] * 0.1f, 0.9f, 1f);

        // The cost is the shop price times a factor clamped to 0.9 to 1, so counter 1 gives 0.9,
        // counter 3 still gives 0.9 and counter 0 gives full price. Free cars skip the funds
        // check, and the check includes pending currency.
        if (!_freeCar && CurrCurrency + currencyToAdd < carCost)
        {
            //  Cannot afford car
            return null;
        }

        #region Attempt To Get Parking Spot
        // Runs after the funds check, so a car that can't be afforded shows no space message.
        ParkingSpot destinationParkingSpot = ParkingController.Instance.GetFirstAvailableSpot();
        if (destinationParkingSpot == null)
        {
            //  No parking available
            InformationPopupController.Instance.ShowNotification("No more space");
            return null;
        }
        #endregion

        // The discount is used up once a spot is found, even for a free car.
        carDiscountCounter[_carLevel] = 0;

        #region Sub Currency, Set Spawn Position & Create Car
        if (!_freeCar)
        {
            // The cost is queued as negative pending currency rather than taken at once, and
            // CurrencyUpdate animates the deduction.
            CurrencyToAdd -= carCost;
            AudioController.Play("sfx_purchase");
        }

        GameObject go = Instantiate(carPrefab.gameObject);
        Car newCarScript = go.GetComponent<Car>();
        newCarScript.shopBought = true;

        newCarScript.CarLevel = _carLevel;

        // Gift-wrapped free cars can't be dragged until unwrapped and play a highlight animation.
        if(_freeCar)
        {
            newCarScript.GetComponent<DOTweenAnimation>().DORestartById("HighlightAfterFreeCarAd");
            newCarScript.EnableGiftWrapping();
            newCarScript.CanDrag = false;
        }

        // The car appears at whichever button bought it and travels to targetPos.
        if(!_viaShop)
        {
            go.transform.position = buyButton.transform.position;
        }
        else
        {
            go.transform.position = shopButton.transform.position;
        }

        newCarScript.targetPos = destinationParkingSpot.transform.position;

        // Claimed right away so the next GetFirstAvailableSpot call returns a different spot while
        // this car is still moving.
        destinationParkingSpot.Claim(newCarScript);

        // The spot shows the gift wrap sprite instead of its usual occupied sprite while the car
        // is wrapped.
        if(newCarScript.giftWrapping.enabled)
        {
            destinationParkingSpot.occupiedSprite.sprite = newCarScript.giftWrapping.sprite;
        }

        newCarScript.CurrParkingSpot = destinationParkingSpot;

        if(!_freeCar)
        {
            buyButton.GetComponentInChildren<ParticleSystem>().Play();
        }

        // Records the last spot and level for other scripts; the upgrade popup uses
        // LastCarLevelPurchased.
        lastParkingSpotId = destinationParkingSpot.ParkingIndex;
        lastCarLevelPurchased = _carLevel;

        if (!_freeCar)
        {
            // Only paid cars raise the price counters, the owned count and CarsPurchased.
            carsBought[_carLevel] += 1;
            CarsOwned += 1;

            // Reference for the weighting below: the most recently unlocked level.
            int refLevel = GetHighestCarLevel();

            // if current level is higher that the reference level by 5 - then count 1/2 of the purchases
            if((float)_carLevel / Mathf.Clamp(refLevel - 4, 1, 100) >= 0.5f)
            {
                // The divisor is the reference level minus 4, clamped to at least 1. With
                // reference 10 the divisor is 6, so level 3 counts (0.5) and level 2 doesn't
                // (0.33). With reference 5 or lower the divisor is 1, so every level except 0
                // counts. Level 0 never counts.
                CarsPurchased += 1;
            }
        }
        #endregion

        return newCarScript;
    }
    #endregion

    #region Spawn Car From Load
    /// <summary>
    /// Creates a car in the assigned spot with no additional code
    /// </summary>
    public void SpawnNewCarFromLoad(ParkingSpot _spot, int _carLevel)
    {
        // Used when restoring saved cars: no cost, counters, discount reset, gift wrap or travel;
        // the car is placed directly on its spot.
        GameObject go = Instantiate(carPrefab.gameObject);
        Car newCarScript = go.GetComponent<Car>();
        newCarScript.CarLevel = _carLevel;
        go.transform.position = _spot.transform.position;

        _spot.Claim(newCarScript);
        newCarScript.CurrParkingSpot = _spot;

        newCarScript.shopBought = true;
    }
    #endregion

    #region Unlock Car
    /// <summary>
    /// Determines whether a new car may be unlocked
    /// </summary>
    public void UnlockCar(int _carLevel, bool _showPopUp = true)
    {
        // A duplicate unlock returns here, so popups, analytics and the shop button are not
        // triggered twice.
        if(unlockedCars.Contains(_carLevel) == true) { return; }

        // The shop button is hidden in Awake and revealed by the first unlock at level 5 or above.
        if(_carLevel >= 5)
        {
            shopButton.SetActive(true);
        }

        unlockedCars.Add(_carLevel);

        if(_showPopUp)
        {
            // Analytics uses 1-based levels, so level 4 is reported as CarLevel:5, with a
            // level-name prefix when LevelManager supplies one.
            if (VoodooTest.Instance == null && LevelManager.Instance.GetAnalyticsName() == string.Empty)
            {
                GameAnalyticsSDK.GameAnalytics.NewDesignEvent("CarLevel:" + (_carLevel + 1));
            }
            else if (VoodooTest.Instance == null)
            {
                GameAnalyticsSDK.GameAnalytics.NewDesignEvent(LevelManager.Instance.GetAnalyticsName() + ":CarLevel:" + (_carLevel + 1));
            }

            UnlockPopupController.Instance.ShowUnlockObject(GetIsoSprite(_carLevel));
        }

        // Kept as a maximum so unlocking a lower level later can't reduce it.
        if(_carLevel > highestCarLevelUnlock)
        {
            highestCarLevelUnlock = _carLevel;
        }
    }
    #endregion

    #region Check Car Unlocked
    /// <summary>
    /// Determines whether the given car id is in the list of unlocked cars
    /// </summary>
    public bool CheckCarUnlocked(int _id)
    {
        if(unlockedCars.Contains(_id)) { return true; }

        return false;
    }
    #endregion

    #region Get Total Cars Bought
    /// <summary>
    /// Determines the amount of cars bought and returns a value based on it
    /// </summary>
    public int GetTotalCarsBought()
    {
        // Sum of purchases over all levels, e.g. counts 3, 2 and 0 give 5.
        int addedValue = 0;
        for (int i = 0; i < carsBought.Count; i++)
            addedValue += carsBought[i];

        return addedValue;
    }
    #endregion

    #region Get Car Price
    /// <summary>
    /// Returns the car's price after getting a value from the base multiplier depending on the amount of cars bought
    /// </summary>
    public Value GetShopCarPrice(int i)
    {
        Value val;
        // Level 0 grows by priceMultiplier and the other levels by shopMultiplier, e.g. a start
        // price of 1000 with 2 bought gives 1000 * 1.15^2 = 1322.5. The clamp keeps the exponent
        // from going below 0.
        if (i > 0)
            val = shopStartPrices[i] * Mathf.Pow(shopMultiplier, Mathf.Clamp(carsBought[i], 0, Mathf.Infinity));
        else
            val = shopStartPrices[i] * Mathf.Pow(priceMultiplier, Mathf.Clamp(carsBought[i], 0, Mathf.Infinity));
        return val;
    }
    #endregion

    #region Get Highest Car Level
    /// <summary>
    /// Returns the level of the car that was unlocked last
    /// </summary>
    public int GetHighestCarLevel()
    {
        // Returns the last element, which UnlockCar appends, so this is the most recent unlock and
        // not necessarily the largest level.
        return unlockedCars[unlockedCars.Count - 1];
    }
    #endregion

    #region Get Car Color
    /// <summary>
    /// Returns the color stored that's corresponding the car level
    /// </summary>
    public Color GetCarColorByLevel(int _carLevel)
    {
        return carColors[_carLevel];
    }
    #endregion

    #region Get Car Scale
    /// <summary>
    /// Returns the scale of the car based on the level stored
    /// </summary>
    public float GetCarScaleByLevel(int _carLevel)
    {
        // Ignores the level and returns 1 for every car.
        return 1f;
    }
    #endregion

    #region Get Car Speed
    /// <summary>
    /// Returns the speed of the car based on the car level
    /// </summary>
    public float GetCarSpeedByLevel(int _carLevel)
    {
        return carSpeeds[_carLevel];
    }
    #endregion

    #region Get Income
    /// <summary>
    /// Returns the amount of income given untill the car makes a lap
    /// </summary>
    public Value GetIncomePerLap(int _carLevel)
    {
        // Doubles with each level, e.g. level 3 gives 50 * 2^3 = 400.
        Value income = carIncome * Mathf.Pow(2, _carLevel);
        // On a full track the income gets the percentage bonus, e.g. with 10 the 400 becomes 440.
        if (TrackLimitIndicator.Instance != null && TrackLimitIndicator.Instance.FullTrack)
        {
            income *= 1 + earningsPercentageIncrease / 100;
        }
        return income;
    }
    #endregion

    #region Get Sprite
    /// <summary>
    /// Returns the sprite of the car based on the car level
    /// </summary>
    public Sprite GetIsoSprite(int _carLevel)
    {
        return isoSprites[_carLevel];
    }

    /// <summary>
    /// Returns the sprite of the car based on the car level
    /// </summary>
    public Sprite GetTopSprite(int _carLevel)
    {
        return topSprites[_carLevel];
    }
    #endregion

    private IEnumerator<float>  CurrencyUpdate()
    {
        // Runs once per frame for the whole session and only does work when currency is pending.
        while(true)
        {
            if (currencyToAdd > 0)
            {
                Value dif = currencyToAdd;
                while (dif >= 0)
                {
                    yield return Timing.WaitForSeconds(Time.deltaTime);
                    // Each step moves a tenth of what remains into the balance, so the counter
                    // slows as it nears the target.
                    currCurrency += (currencyToAdd / 10);
                    currencyToAdd -= (currencyToAdd / 10);
                    currency.text = currCurrency.ValueString;
                    dif -= (currencyToAdd / 10f);
                }
            }
            else if(currencyToAdd < 0)
            {
                Value dif = currencyToAdd;
                while (dif <= 0)
                {
                    yield return Timing.WaitForSeconds(Time.deltaTime);
                    // Each step takes 20% of the remaining debt off the balance and reduces the
                    // debt by the same amount.
                    currCurrency -= (currencyToAdd * -0.2f);
                    currencyToAdd += (currencyToAdd * -0.2f);
                    currency.text = currCurrency.ValueString;
                    dif += (currencyToAdd * -0.2f);
                }
            }
            
            // Waits a frame between checks so the loop doesn't block when nothing is pending.
            yield return Timing.WaitForOneFrame;
        }
    }

    public void OnApplicationQuit()
    {
        // Saves on quit as well as on focus loss below.
        DataController.Instance.Save();
    }

    public void OnApplicationFocus(bool focus)
    {
        // Saves when the app loses focus.
        if(!focus)
        {
            DataController.Instance.Save();
        }

        // On regaining focus, only the stored time is reloaded, not the full save.
        if(focus)
        {
            DataController.Instance.LoadOnlyTime();
        }
    }

    void UpdateHypermodeButtonState()
    {
        // Players outside this cohort keep the button as other code sets it.
        if (!VoodooSauce.IsPlayerPartOfCohort("HypermodeExtensionRV")) { return; }

        // Offers an extension when hypermode can't be used and a reward ad is ready with under 150
        // duration left; otherwise the button is disabled.
        if (!CM_AdController.Instance.CanUseHyperMode)
        {
            if (Ad.Instance.RewardAdIsAvailable() && CM_AdController.Instance.currHypermodeDuration < 150f)
            {
                hypermodeButtonImg.GetComponent<Button>().interactable = true;
                // Listeners are cleared before each rebind because this runs every frame;
                // otherwise they would pile up.
                hypermodeButtonImg.GetComponent<Button>().onClick.RemoveAllListeners();
                hypermodeButtonImg.GetComponent<Button>().onClick.AddListener(delegate
                {
                    HypermodeExtensionPressed();
                });

                hypermodeButtonImg.sprite = hypermodeExtensionImg;
            }
            else
            {
                hypermodeButtonImg.GetComponent<Button>().interactable = false;
                hypermodeButtonImg.GetComponent<Button>().onClick.RemoveAllListeners();
                hypermodeButtonImg.GetComponent<Button>().onClick.AddListener(delegate
                {
                    HypermodePressed();
                });

                hypermodeButtonImg.sprite = defaultHypermodeImg;
            }
        }
        else
        {
            // Checks the sprite so the reset to the default button runs once, on the frame
            // hypermode becomes usable again.
            if (hypermodeButtonImg.sprite == hypermodeExtensionImg)
            {
                hypermodeButtonImg.GetComponent<Button>().interactable = true;
                hypermodeButtonImg.GetComponent<Button>().onClick.RemoveAllListeners();
                hypermodeButtonImg.GetComponent<Button>().onClick.AddListener(delegate
                {
                    HypermodePressed();
                });

                hypermodeButtonImg.sprite = defaultHypermodeImg;
            }
        }
    }

    public void HypermodePressed()
    {
        // Hypermode starts only when the controller reports that the video was shown.
        if (CM_AdController.Instance.ShowHypermodeVideo())
        {
            CompletedHypermodeAdWatch();
        }
    }

    public void HypermodeExtensionPressed()
    {
        if (!VoodooSauce.IsPlayerPartOfCohort("HypermodeExtensionRV")) { return; }

        // Without an ad, the button is hidden as well as the notice being shown.
        if (!Ad.Instance.RewardAdIsAvailable())
        {
            InformationPopupController.Instance.ShowNotification("Sorry, Ad is not available");
            hypermodeButtonImg.gameObject.SetActive(false);
            return;
        }

        if (VoodooTest.Instance == null)
        {
            // The event is sent before the ad plays, whatever the ad's result.
            GameAnalyticsSDK.GameAnalytics.NewDesignEvent("VideoReward:" + "HypermodeExtension:Complete");
        }

        Ad.Instance.ShowRewardAd(CompletedHypermodeExtension);
    }

    void CompletedHypermodeExtension(bool _success)
    {
        if (_success && VoodooSauce.IsPlayerPartOfCohort("HypermodeExtensionRV"))
        {
            // Adds 150 and caps at 300, e.g. 100 becomes 250. Because the offer needs a duration
            // under 150, a second extension can't follow right away.
            CM_AdController.Instance.currHypermodeDuration = Mathf.Clamp(CM_AdController.Instance.currHypermodeDuration + 150, 0, 300);
        }
    }

    public void CompletedHypermodeAdWatch()
    {
        // The canvas is turned on even when the animation setting is off.
        hypermodeCanvasObject.gameObject.SetActive(true);

        if(!CM_AdController.Instance.withHypermodeAnimation) { return; }

        // The sound and the tween tagged HyperModeCanvas run only when the animation setting is
        // on.
        Timing.RunCoroutine(PlayHypermodeActivationSound());

        DOTween.Restart("HyperModeCanvas");
    }

    IEnumerator<float> PlayHypermodeActivationSound()
    {
        AudioController.Play("sfx_hyper");

        // The hyper sound plays twice, 2.5 seconds apart.
        yield return Timing.WaitForSeconds(2.5f);

        AudioController.Play("sfx_hyper");
    }
}
