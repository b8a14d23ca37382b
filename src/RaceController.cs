using System.Collections.Generic;
using DG.Tweening;
using TMPro;
using UnityEngine;
using Alrenix.CarMerger;

/// <summary>
/// Holds the track's car limit and the cars racing now, keeps the "current / max" label in step,
/// and gives the race points cars drive through.
/// </summary>
public class RaceController : MonoBehaviour
{
    public static RaceController Instance;

    public List<Transform> racePoints;

    [SerializeField]
    private TextMeshProUGUI trackLimit;
    [SerializeField]
    private GameObject trackLimitUI;

    private List<Car> activeRacers = new List<Car>();

    private int maxCarsOnTrack = 1;
    private int currCarsOnTrack = 0;
    private bool canRace;

    public int MaxCarsOnTrack
    {
        get
        {
            return maxCarsOnTrack;
        }
        set
        {
            maxCarsOnTrack = value;
            // The limit is kept within 0 to 10, so a larger value set here shows as 10 in the
            // label and in the arrows.
            maxCarsOnTrack = Mathf.Clamp(maxCarsOnTrack, 0, 10);
            trackLimit.text = currCarsOnTrack + "\n" + maxCarsOnTrack;

            if (TrackLimitIndicator.Instance != null)
            {
                // Arrows are rebuilt on every change so the indicator always shows the new limit.
                TrackLimitIndicator.Instance.InitArrows();
            }
        }
    }

    public int CurrCarsOnTrack
    {
        get
        {
            return currCarsOnTrack;
        }
        set
        {
            currCarsOnTrack = value;
            trackLimit.text = currCarsOnTrack + "\n" + maxCarsOnTrack;
        }
    }

    /// <summary>
    /// Reading this has a side effect: when the track is full it plays the "TrackLimit" shake
    /// before returning false.
    /// </summary>
    public bool CanRace
    {
        get
        {
            if (currCarsOnTrack >= maxCarsOnTrack)
            {
                if (trackLimitUI)
                {
                    trackLimitUI.GetComponent<DOTweenAnimation>().DORestartAllById("TrackLimit");
                }
            }

            return currCarsOnTrack < maxCarsOnTrack;
        }
    }

    private void Awake()
    {
        // Only the first instance is kept as Instance; a later one still runs the rest of Awake.
        if (Instance == null)
        {
            Instance = this;
        }

        trackLimit.text = currCarsOnTrack + "\n" + maxCarsOnTrack;
        // TrackLimitIndicator may not have run its Awake yet, so its arrows may be set up later,
        // when MaxCarsOnTrack is next set.
        if (TrackLimitIndicator.Instance != null)
        {
            TrackLimitIndicator.Instance.InitArrows();
        }
    }

    /// <summary>
    /// Gets a specified race point within the race points List
    /// </summary>
    /// <param name="_index">Index within the List</param>
    /// <returns>Returns the Vector3 position of the given index</returns>
    public Vector3 GetRacePoint(int _index)
    {
        //Check if out of bounds
        if (_index >= racePoints.Count)
        {
            // An index past the end wraps to the first point, so a car reaching the end of the
            // list goes back to the start. Negative indexes are not handled.
            _index = 0;
        }

        return racePoints[_index].position;
    }

    /// <summary>
    /// Returns the race points list count
    /// </summary>
    /// <returns>The count of the races points List</returns>
    public int GetRacePointCount()
    {
        return racePoints.Count;
    }

    /// <summary>
    /// Gets all race points position
    /// </summary>
    /// <returns>Returns a Vector3 array filled with all race point positions</returns>
    public Vector3[] GetRacePointPositions()
    {
        Vector3[] positions = new Vector3[racePoints.Count];
        for (int i = 0; i < racePoints.Count; i++)
        {
            positions[i] = racePoints[i].position;
        }
        return positions;
    }

    /// <summary>
    /// Adds a racer to the active racers list
    /// </summary>
    public void AddRacer(Car _car)
    {
        activeRacers.Add(_car);
    }

    /// <summary>
    /// Removes a racer to the active racers list
    /// </summary>
    public void RemoveRacer(Car _car)
    {
        // The count drops even when the car was not in activeRacers, so calling this twice for one
        // car makes the count too low.
        CurrCarsOnTrack = CurrCarsOnTrack - 1;
        if (TrackLimitIndicator.Instance != null)
        {
            TrackLimitIndicator.Instance.DisableFillArrowSprite();
        }
        activeRacers.Remove(_car);
    }

    /// <summary>
    /// Checks if a given car is one of the active racers by checking list
    /// </summary>
    public bool CheckIfActiveRacer(Car _car)
    {
        return activeRacers.Contains(_car);
    }

    /// <summary>
    /// Gets the first active Car racer within the active racer list
    /// </summary>
    public Car GetFirstActiveRacer()
    {
        // Returns null when no car is racing.
        if (activeRacers.Count > 0)
        {
            return activeRacers[0];
        }
        else
        {
            return null;
        }
    }

    /// <summary>
    /// Gets the currency per second based upon current cars on track, speed and earn rate
    /// </summary>
    public Value GetCurrencyPerSecond()
    {
        // Adds up, for each racer, income per lap divided by its car speed. For example, 100 per
        // lap at speed 4 adds 25.
        Value totalCurrency = 0;
        for (int i = 0; i < activeRacers.Count; i++)
        {
            totalCurrency += GameController.Instance.GetIncomePerLap(activeRacers[i].CarLevel) / GameController.Instance.GetCarSpeedByLevel(activeRacers[i].CarLevel);
        }
        return totalCurrency;
    }
}
