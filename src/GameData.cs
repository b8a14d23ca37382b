/*
 * Snapshots game state into serializable fields and restores it on load. SetAllData copies general
 * values and every parking spot from the game's singletons into these fields. LoadAllData spawns
 * the saved cars first, then pushes the general values back and adjusts timers by the time away.
 * Large currency amounts travel as a core value plus an exponent and are rebuilt by
 * GetValueByCore. LoadParkingSpotData fills DataController's racerIDs, which
 * GetTotalCurrencyPerSecond reads and then clears, and LoadOnlyTime uses that rate to pay idle
 * earnings for the time since timeString was written.
 */
using System;
using System.Collections.Generic;
using Alrenix.CarMerger;
using UnityEngine;
using MEC;

[Serializable]
public class GameData
{
    #region Data

    #region Other
    public bool areaUnlocked;

    public int carsPurchased;

    public DateTime time = DateTime.Now;
    public int watchedTutorial;

    /// <summary>
    /// Wraps DateTime as a UTC file-time long so JsonUtility, which cannot serialize DateTime, can
    /// round-trip it through timeString. It comes back as local time, the clock UnbiasedTime reads.
    /// </summary>
    [Serializable]
    private struct JsonDateTime
    {
        public long value;

        public static implicit operator DateTime(JsonDateTime jdt)
        {
            return DateTime.FromFileTime(jdt.value);
        }

        public static implicit operator JsonDateTime(DateTime dt)
        {
            JsonDateTime jdt = new JsonDateTime();
            jdt.value = dt.ToFileTimeUtc();
            return jdt;
        }
    }

    /// <summary>
    /// JSON form of a JsonDateTime holding the save moment; loading compares it with the current
    /// unbiased time to get the time away.
    /// </summary>
    public string timeString;

    #region LEGACY CURRENCY
    /// <summary>
    /// Old whole-number balance, read only when currentCurrencyVal loads as zero.
    /// </summary>
    public int currentCurrency;

    #endregion

    /// <summary>
    /// Mantissa of the balance; together with currentCurrencyExp it is rebuilt into a Value through
    /// GetValueByCore.
    /// </summary>
    public double currentCurrencyVal = 1000;

    public long currentCurrencyExp;

    public int currentExperience;
    public int currentCarsOwned;

    [Serializable]
    public struct CarData
    {
        public int carLevel;
        public bool isRacing;
    }

    [Serializable]
    public struct ParkingSpotData
    {
        public int spotId;
        public bool isActive;
        public bool hasCar;
        public Car currentCar;
        public CarData carData;
    }

    /// <summary>
    /// One entry per parking spot, rebuilt from scratch on each save and replayed in list order on
    /// load.
    /// </summary>
    public List<ParkingSpotData> parkingSpotsData = new List<ParkingSpotData>();

    public int currentLevel = 1;

    public int maxCarsOnTrack = 1;

    public int highestCarLevel;


    public float hypermodeDurationLeft;

    public int upgradesShown;

    public int lifetimeEarnings; // Legacy value - just in case stopgap

    /// <summary>
    /// Lifetime earnings as mantissa and exponent; a zero mantissa on load falls back to the legacy
    /// int above.
    /// </summary>
    public double lifetimeEarningsVal;
    public long lifetimeEarningsExp;

    public float freeCarAdCooldown;

    public float freeSpinCooldown;

    public List<int> discountCars;

    public List<int> carsBought;

    #endregion

    #endregion

    #region Private Variables

    private Value totalCurrencyPerSecond;

    /// <summary>
    /// Counts the racing cars restored in one load, so at most 10 go back onto the track; it is
    /// reset after each pass.
    /// </summary>
    private int raceCounter;

    #endregion

    #region Save Data Functions

    /// <summary>
    /// Packages all game data into the GameData struct class.
    /// </summary>
    public void SetAllData()
    {
        SetGeneralData();
        SetParkingSpotData();
    }

    /// <summary>
    /// Sets all of the information that isn't related to a specific parking spot (or car).
    /// </summary>
    private void SetGeneralData()
    {
        // The save stamp comes from UnbiasedTime, the same clock that LoadGeneralData and
        // LoadOnlyTime subtract it from.
        time = UnbiasedTime.Instance.Now();
        timeString = JsonUtility.ToJson((JsonDateTime)time);
        watchedTutorial = GameController.Instance.WatchedTutorial;
        carsPurchased = GameController.Instance.CarsPurchased;
        // The saved balance folds in CurrencyToAdd, so amounts still pending in GameController are
        // counted in it.
        currentCurrencyVal = (GameController.Instance.CurrCurrency + GameController.Instance.CurrencyToAdd).coreValue;
        currentCurrencyExp = (GameController.Instance.CurrCurrency + GameController.Instance.CurrencyToAdd).coreExponent;
        currentLevel = GameController.Instance.CurrLevel;
        currentExperience = GameController.Instance.CurrExp;
        currentCarsOwned = GameController.Instance.CarsOwned;
        maxCarsOnTrack = RaceController.Instance.MaxCarsOnTrack;
        highestCarLevel = GameController.Instance.GetHighestCarLevel();
        lifetimeEarningsVal = GameController.Instance.LifetimeEarnings.coreValue;
        lifetimeEarningsExp = GameController.Instance.LifetimeEarnings.coreExponent;
        carsBought = GameController.Instance.carsBought;
        upgradesShown = UpgradeCarPopup.Instance.UpgradesShown;
        hypermodeDurationLeft = CM_AdController.Instance.currHypermodeDuration;
        freeCarAdCooldown = CM_AdController.Instance.CurrFreeCarCooldown;
        freeSpinCooldown = GameController.Instance.FreeSpinCooldown;
        discountCars = GameController.Instance.carDiscountCounter;
        areaUnlocked = GameController.Instance.areaUnlocked;
    }

    /// <summary>
    /// Sets information relating to all parking spots and their car contents.
    /// </summary>
    private void SetParkingSpotData()
    {
        // Clearing first keeps each spot to one entry, however often saving runs.
        parkingSpotsData.Clear();
        foreach (ParkingSpot item in ParkingController.Instance.GetParkingSpots())
        {
            ParkingSpotData parkingSpot = new ParkingSpotData();
            parkingSpot.spotId = item.ParkingIndex;
            // Inactive spots are saved as inactive and empty; only active spots holding a car get
            // carData and a car reference.
            if (item.gameObject.activeSelf)
            {
                parkingSpot.isActive = true;
                parkingSpot.hasCar = false;
                if (item.CurrCar)
                {
                    parkingSpot.hasCar = true;
                    parkingSpot.carData = SetCarData(item.CurrCar);
                    parkingSpot.currentCar = item.CurrCar;
                }
            }
            else
            {
                parkingSpot.hasCar = false;
                parkingSpot.isActive = false;
            }

            parkingSpotsData.Add(parkingSpot);
        }

        raceCounter = 0;
    }

    /// <summary>
    /// Sets necessary information for specific car.
    /// </summary>
    /// <param name="_car">Target car from seen from parkingspot.</param>
    /// <returns>Returns the car data of target car.</returns>
    private CarData SetCarData(Car _car)
    {
        CarData _carData = new CarData();
        _carData.carLevel = _car.CarLevel;
        _carData.isRacing = _car.IsRacing;
        return _carData;
    }

    /// <summary>
    /// Loads data from GameData class struct.
    /// </summary>
    public void LoadAllData()
    {
        // Cars are spawned into their spots before the general values, the unlock loop and the
        // timers are applied.
        LoadParkingSpotData();
        LoadGeneralData();
    }

    /// <summary>
    /// Creates a list of cars bought from CarsBought count if that count has changed.
    /// </summary>
    private void CreateListIfNull()
    {
        // Pads carsBought with zeros up to GameController's length. For example, 5 saved entries
        // against 8 in the game adds three zeros at indexes 5 to 7. The start index is clamped to
        // 0..100.
        for (int i = Mathf.Clamp(carsBought.Count, 0, 100); i < GameController.Instance.carsBought.Count; i++)
        {
            carsBought.Add(0);
        }
    }

    /// <summary>
    /// Loads all general data (i.e - (Currency,etc).
    /// </summary>
    private void LoadGeneralData()
    {
        // When the mantissa is zero, the legacy int balance is taken instead; a true zero balance
        // takes the same path.
        if (currentCurrencyVal == 0)
        {
            currentCurrencyVal = currentCurrency;
        }

        if (lifetimeEarningsVal == 0)
        {
            lifetimeEarningsVal = lifetimeEarnings;
        }

        GameController.Instance.WatchedTutorial = watchedTutorial;
        GameController.Instance.CurrCurrency = GetValueByCore(currentCurrencyVal, currentCurrencyExp);
        GameController.Instance.CurrLevel = currentLevel;
        GameController.Instance.CurrExp = currentExperience;
        GameController.Instance.CarsOwned = currentCarsOwned;
        RaceController.Instance.MaxCarsOnTrack = maxCarsOnTrack;
        GameController.Instance.CarsPurchased = carsPurchased;
        GameController.Instance.LifetimeEarnings = GetValueByCore(lifetimeEarningsVal, lifetimeEarningsExp);


        // Both lists are padded with zeros to the game's current lengths before being handed to
        // GameController, so every index the game expects exists.
        if (carsBought.Count != GameController.Instance.carsBought.Count || carsBought == null)
        {
            CreateListIfNull();
        }
        if (discountCars.Count != GameController.Instance.carDiscountCounter.Count || discountCars == null)
        {
            for (int i = Mathf.Clamp(discountCars.Count, 0, 100); i < GameController.Instance.carDiscountCounter.Count; i++)
            {
                discountCars.Add(0);
            }
        }
        GameController.Instance.carDiscountCounter = discountCars;
        GameController.Instance.carsBought = carsBought;
        // When the first entry is zero, owned cars are spread evenly over the first
        // highestCarLevel - 3 entries. For example, highestCarLevel 6 with 10 cars owned gives 10
        // / 3 = 3 at indexes 0 to 2, and integer division drops the remainder. At level 3 or
        // below, all owned cars go to index 0.
        if(carsBought[0] == 0)
        {
            if(highestCarLevel + 1 - 4 > 0)
            {
                int divided = Mathf.FloorToInt(currentCarsOwned / (highestCarLevel + 1 - 4));
                for (int i = 0; i < highestCarLevel + 1 - 4; i++)
                {
                    carsBought[i] = divided;
                }
            }
            else
            {
                carsBought[0] = currentCarsOwned;
            }
        }
        UpgradeCarPopup.Instance.UpgradesShown = upgradesShown;
        // The arrows are initialised only when a TrackLimitIndicator exists in the scene.
        if (TrackLimitIndicator.Instance != null)
        {
            TrackLimitIndicator.Instance.InitArrows();
        }

        // Unless timeString is empty, the saved stamp replaces this value, so the elapsed time
        // below is the time away; otherwise it is about zero.
        DateTime timeBeforeQuit = UnbiasedTime.Instance.Now();
        if (timeString != string.Empty)
        {
            timeBeforeQuit = JsonUtility.FromJson<JsonDateTime>(timeString);
        }
        time = UnbiasedTime.Instance.Now();
        // Hypermode shrinks by the seconds away and stays within 0..300. For example, 120 s left
        // and 50 s away leaves 70 s, while 200 s away leaves 0.
        CM_AdController.Instance.currHypermodeDuration = Mathf.Clamp(hypermodeDurationLeft - (float)time.Subtract(timeBeforeQuit).TotalSeconds,0,300);
        // Free-car cooldown grows with away time, capped at 10000; the assignment after the unlock loop
        // then replaces it with the raw saved value.
        CM_AdController.Instance.CurrFreeCarCooldown = Mathf.Clamp(freeCarAdCooldown + Mathf.Abs((float)time.Subtract(timeBeforeQuit).TotalSeconds),0,10000);
        // The free-spin cooldown likewise counts down by the time away and is kept within 0..14400
        // seconds.
        GameController.Instance.FreeSpinCooldown = Mathf.Clamp(freeSpinCooldown - (float)time.Subtract(timeBeforeQuit).TotalSeconds, 0, 14400);

        // Unlocks every car level from 0 through highestCarLevel, inclusive.
        for (int i = 0; i <= highestCarLevel; i++)
        {
            GameController.Instance.UnlockCar(i, false);
        }

        CM_AdController.Instance.CurrFreeCarCooldown = freeCarAdCooldown;

        GameController.Instance.areaUnlocked = areaUnlocked;
    }

    /// <summary>
    /// Creates Value using set parameters.
    /// </summary>
    /// <param name="_coreValue"></param>
    /// <param name="_coreExponent"></param>
    /// <returns></returns>
    private Value GetValueByCore(double _coreValue, long _coreExponent)
    {
        Value _valueRet = new Value();
        _valueRet.coreValue = _coreValue;
        _valueRet.coreExponent = _coreExponent;
        _valueRet.Regenerate();
        return _valueRet;
    }

    /// <summary>
    /// Loads all data relating to parking spots and their cars.
    /// </summary>
    private void LoadParkingSpotData()
    {
        // Spots are handled in saved order; each active spot past index 3 unlocks one more parking
        // spot before its car is spawned.
        foreach (ParkingSpotData item in parkingSpotsData)
        {
            if (item.isActive)
            {
                if (item.spotId > 3)
                {
                    ParkingController.Instance.UnlockParkingSpot();
                }

                if (item.hasCar)
                {
                    GameController.Instance.SpawnNewCarFromLoad(ParkingController.Instance.GetParkingSpotById(item.spotId), item.carData.carLevel);

                    if (item.carData.isRacing)
                    {
                        // At most 10 racing cars are restored. Their spot ids go into racerIDs for
                        // GetTotalCurrencyPerSecond, and DelayRacing sends each car racing.
                        if (raceCounter < 10)
                        {
                            DataController.Instance.racerIDs.Add(item.spotId);
                            raceCounter++;
                            Timing.RunCoroutine(DelayRacing(item));
                        }
                    }
                }
            }

        }

        raceCounter = 0;
    }
    /// <summary>
    /// Applies only the time-away effects: timers from the saved stamp and, unless an ad was just
    /// shown, idle earnings for the gap.
    /// </summary>
    public void LoadOnlyTime()
    {
        DateTime timeBeforeQuit = UnbiasedTime.Instance.Now();

        if (timeString != string.Empty)
        {
            timeBeforeQuit = JsonUtility.FromJson<JsonDateTime>(timeString);
        }
        time = UnbiasedTime.Instance.Now();
        // Unlike LoadGeneralData, this takes the absolute value of the elapsed seconds, so a clock
        // that moved backwards still shortens hypermode.
        CM_AdController.Instance.currHypermodeDuration = Mathf.Clamp(hypermodeDurationLeft - Mathf.Abs((float)time.Subtract(timeBeforeQuit).TotalSeconds), 0, 300);
        CM_AdController.Instance.CurrFreeCarCooldown = Mathf.Clamp(freeCarAdCooldown + Mathf.Abs((float)time.Subtract(timeBeforeQuit).TotalSeconds), 0, 10000);
        
        // A gap of 3 minutes or more clears JustShownAd, so idle earnings are paid. A shorter gap
        // right after an ad only clears the flag and pays nothing this time.
        if (time.Subtract(timeBeforeQuit).TotalMinutes >= 3)
        {
            CM_AdController.Instance.JustShownAd = false;
        }
        if (CM_AdController.Instance.JustShownAd)
        {
            CM_AdController.Instance.JustShownAd = false;
        }
        else
        {
            CalculateIdleEarnings(timeBeforeQuit);
        }
    }

    private void CalculateIdleEarnings(DateTime prevDateTime)
    {
        // The multiplier falls from 1 toward 0.5 as the whole minutes away approach
        // timeCapInMinutes. For example, with a cap of 120 and 60 minutes away, 1 - 60/120 = 0.5,
        // then (1 + 0.5) / 2 = 0.75; past the cap it stays at 0.5.
        float delayMultiplier = Mathf.Clamp(
            1f - Mathf.Floor((float) time.Subtract(prevDateTime).TotalMinutes) /
            GameController.Instance.timeCapInMinutes, 0f, 1f);

        delayMultiplier = (1f + delayMultiplier)/2;
        
        // Earnings are the rate per second × 60 × idleMultiplier × that multiplier × whole minutes
        // away, with minutes capped at timeCapInMinutes. For example, a rate of 2, idleMultiplier
        // 1 and 60 minutes at 0.75 gives 2 × 60 × 0.75 × 60 = 5400.
        Value idleEarnings = GetTotalCurrencyPerSecond() * 60 * (GameController.Instance.idleMultiplier * delayMultiplier) *
                             Mathf.Clamp(
                                 Mathf.Floor((float) time.Subtract(prevDateTime).TotalMinutes),
                                 0,
                                 GameController.Instance.timeCapInMinutes);
        // Only positive earnings credit the balance and the lifetime total and open the popup.
        if (idleEarnings > 0)
        {
            GameController.Instance.CurrCurrency += idleEarnings;
            GameController.Instance.LifetimeEarnings += idleEarnings;
            IdleEarningsPopupController.Instance.ShowEarningsPopup(idleEarnings);
        }
    }

    private IEnumerator<float> DelayRacing(ParkingSpotData PSD)
    {
        // Random.Range with int arguments excludes the upper bound, so the waypoint lies in
        // 0..count-2.
        int randomWP = UnityEngine.Random.Range(0, RaceController.Instance.GetRacePointCount() - 1);
        ParkingController.Instance.GetParkingSpotById(PSD.spotId).CurrCar.randomWaypoint = randomWP;
        yield return Timing.WaitForSeconds(.125f);
        ParkingController.Instance.GetParkingSpotById(PSD.spotId).CurrCar.HandleRaceStart(true);
    }

    #endregion

    public Value GetTotalCurrencyPerSecond()
    {
        // Right after a load, racerIDs lists the restored racers and their rates are summed; the
        // list is then cleared, so later calls use ParkingController's total.
        if (DataController.Instance.racerIDs.Count > 0)
        {
            for (int i = 0; i < DataController.Instance.racerIDs.Count; i++)
            {
                totalCurrencyPerSecond +=
                    ParkingController.Instance.GetParkingSpotById(DataController.Instance.racerIDs[i])
                        .CurrCar.GetCurrencyIgnoreRacing;
            }

            DataController.Instance.racerIDs.Clear();
        }
        else
            totalCurrencyPerSecond = ParkingController.Instance.GetCurrentTotalCurrencyPerSecond();

        return totalCurrencyPerSecond;
    }
}
