/*
 * Holds the ordered list of parking spots that cars sit on and answers queries about them.
 * Inactive spot objects count as locked. Every query skips them except GetFirstInactiveSpot, which
 * UnlockParkingSpot uses to open the next spot in list order. Awake numbers the spots by list
 * position, so a spot's ParkingIndex is also its index for GetParkingSpotById. The class also
 * highlights merge targets while a car is dragged, checks whether two cars can merge, totals cars
 * and income, and pushes hypermode to each parked car.
 */
using System.Collections.Generic;
using UnityEngine;
using Alrenix.CarMerger;
using UnityEngine.UI;
using DG.Tweening;

public class ParkingController : MonoBehaviour
{
    /// <summary>
    /// Set by the first controller to wake. A later one leaves it unchanged but is not destroyed.
    /// </summary>
    public static ParkingController Instance;
    [Header("TEMPORARY STUFF DELETE SOON")]
    public GameObject carPrefab;
    [SerializeField]
    private List<ParkingSpot> parkingSpots = new List<ParkingSpot>();

    [Header("Hypermode Handling")]
    [SerializeField]
    private ParticleSystem hypermodeParticles;
    [SerializeField]
    private DOTweenAnimation hypermodeAnimation;


    public ParkingSpot LastUnlockedSpot
    {
        get
        {
            return lastUnlockedSpot;
        }
    }


    /// <summary>
    /// Spot opened by the latest UnlockParkingSpot call. It stays null until a spot is unlocked.
    /// </summary>
    private ParkingSpot lastUnlockedSpot;

    private void Awake()
    {
        if (Instance == null)
        {
            Instance = this;
        }

        HideAvailableSpots();

        int index = 0;

        // Gives each spot its list position as ParkingIndex, so
        // GetParkingSpotById(spot.ParkingIndex) returns that same spot.
        foreach (ParkingSpot spot in parkingSpots)
        {
            spot.ParkingIndex = index;
            index++;
        }
    }

    /// <summary>
    /// Returns the first unlocked, empty spot in list order, or null when all unlocked spots are
    /// full.
    /// </summary>
    public ParkingSpot GetFirstAvailableSpot()
    {
        for (int i = 0; i < parkingSpots.Count; i++)
        {
            if (!parkingSpots[i].gameObject.activeSelf)
            {
                continue;
            }

            if (parkingSpots[i].IsTaken)
            {
                continue;
            }

            if (!parkingSpots[i].IsTaken)
            {
                return GetParkingSpotById(parkingSpots[i].ParkingIndex);
            }
        }

        return null;
    }

    public List<ParkingSpot> GetParkingSpots()
    {
        return parkingSpots;
    }

    public ParkingSpot GetFirstInactiveSpot()
    {
        for (int i = 0; i < parkingSpots.Count; i++)
        {
            if (parkingSpots[i].gameObject.activeSelf)
            {
                continue;
            }

            return parkingSpots[i];
        }
        return null;
    }

    /// <summary>
    /// Returns the first unlocked spot with IsTaken set. It does not check that CurrCar is
    /// non-null.
    /// </summary>
    public ParkingSpot GetFirstSpotWithCar()
    {
        for (int i = 0; i < parkingSpots.Count; i++)
        {
            if(parkingSpots[i].gameObject.activeSelf && parkingSpots[i].IsTaken)
            {
                return parkingSpots[i];
            }
            continue;
        }

        return null;
    }

    /// <summary>
    /// Highlights, through the animation on child 1, every unlocked spot whose car has the dragged
    /// car's level and is not racing. The dragged car's own spot is skipped unless that car was
    /// racing.
    /// </summary>
    public void ShowAvailableSpots(Car _car, int _carLevel)
    {
        for (int i = 0; i < parkingSpots.Count; i++)
        {
            if (!parkingSpots[i].gameObject.activeSelf)
            {
                continue;
            }

            if (parkingSpots[i].IsTaken)
            {
                if (parkingSpots[i].CurrCar == _car && !parkingSpots[i].CurrCar.WasRacing)
                {
                    continue;
                }
                else
                {
                    if (parkingSpots[i].CurrCar.CarLevel == _car.CarLevel)
                    {
                        if (!parkingSpots[i].CurrCar.IsRacing)
                        {
                            parkingSpots[i].transform.GetChild(1).GetComponent<DOTweenAnimation>().DOPlayForward();
                            continue;
                        }
                        else
                        {
                            continue;
                        }
                    }
                    else
                    {
                        continue;
                    }
                }
            }
        }
    }

    /// <summary>
    /// Reverses the child 1 animation on every unlocked spot, clearing all merge highlights.
    /// </summary>
    public void HideAvailableSpots()
    {
        for (int i = 0; i < parkingSpots.Count; i++)
        {
            if (!parkingSpots[i].gameObject.activeSelf)
            {
                continue;
            }

            parkingSpots[i].transform.GetChild(1).GetComponent<DOTweenAnimation>().DOPlayBackwards();
        }
    }

    public bool CheckIfMergeable(ParkingSpot _spot, Car _car)
    {
        if (_spot.CurrCar != null)
        {
            // A car at the top level cannot merge. With carsBought.Count 20, a car at level 19 on
            // either side returns false.
            if (_car.CarLevel >= GameController.Instance.carsBought.Count -1 || _spot.CurrCar.CarLevel >= GameController.Instance.carsBought.Count - 1)
            {
                return false;
            }

            // A gift-wrapped car on either side blocks the merge.
            if(_spot.CurrCar.giftWrapping.enabled || _car.giftWrapping.enabled)
            {
                return false;
            }

            if (_car.CarLevel == _spot.CurrCar.CarLevel)
            {
                return true;
            }
        }

        // An empty spot, or cars of different levels, also return false.
        return false;
    }

    public ParkingSpot GetParkingSpotById(int _index)
    {
        return parkingSpots[_index];
    }

    public void UnlockParkingSpot()
    {
        if(GetFirstInactiveSpot())
        {
            // Locked spots may sit in an inactive parent row. That row is turned on first and the
            // grid's vertical tile count is rechecked.
            if(!GetFirstInactiveSpot().gameObject.transform.parent.gameObject.activeSelf)
            {
                GetFirstInactiveSpot().gameObject.transform.parent.gameObject.SetActive(true);
                ParkingSpotsGrid.Instance.CheckVerticalTileCount();
            }
            lastUnlockedSpot = GetFirstInactiveSpot();
            GetFirstInactiveSpot().gameObject.SetActive(true);
        }

        // Runs even when there is no spot left to unlock.
        ParkingSpotsGrid.Instance.CheckHorizontalTileCount();
    }

    public int GetCarCount()
    {
        int carCount = 0;

        for (int i = 0; i < parkingSpots.Count; i++)
        {
            if (!parkingSpots[i].gameObject.activeSelf)
            {
                continue;
            }

            if (parkingSpots[i].IsTaken && parkingSpots[i].CurrCar)
            {
                carCount++;
            }
        }

        return carCount;
    }

    /// <summary>
    /// Sums CurrencyPerSec only for cars that are racing. Parked cars add nothing.
    /// </summary>
    public Value GetCurrentTotalCurrencyPerSecond()
    {
        Value currencyPerSecond = 0;

        for (int i = 0; i < parkingSpots.Count; i++)
        {
            if (!parkingSpots[i].gameObject.activeSelf)
            {
                continue;
            }

            if (parkingSpots[i].IsTaken && parkingSpots[i].CurrCar.IsRacing)
            {
                currencyPerSecond += parkingSpots[i].CurrCar.CurrencyPerSec;
            }
        }

        return currencyPerSecond;
    }

    /// <summary>
    /// Starts or stops the particles and the "Hypermode" animations, then passes the flag to each
    /// car on an unlocked spot.
    /// </summary>
    public void SetHypermode(bool _val = false)
    {
        if (_val)
        {
            hypermodeParticles.Play();
            hypermodeAnimation.DOPlayForwardAllById("Hypermode");
        }
        else
        {
            hypermodeParticles.Stop();
            hypermodeAnimation.DOPlayBackwardsAllById("Hypermode");
        }

        for (int i = 0; i < parkingSpots.Count; i++)
        {
            if (!parkingSpots[i].gameObject.activeSelf)
            {
                continue;
            }

            if (parkingSpots[i].IsTaken && parkingSpots[i].CurrCar)
            {
                parkingSpots[i].CurrCar.SetHypermode(_val);
            }
        }
    }
}
