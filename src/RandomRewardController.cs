/*
 * Drops a random reward now and then. A MEC coroutine adds up frame time until it passes a random
 * target between minTime and maxTime seconds. Then, once the tutorial is watched and no UI is
 * open, ChooseRandomReward picks an enabled kind and resets the timer. Crates are always enabled
 * and the gold truck only for the GoldTruck cohort. A crate is a car spawned at the first free
 * spot and dropped from above, with its level drawn by GetCarLevel.
 */
using System.Collections;
using System.Collections.Generic;
using MEC;
using UnityEngine;

public class RandomRewardController : MonoBehaviour
{
    private enum RandomReward
    {
        CrateDrop,
        GoldTruck,
        FlyingObject
    }

    [Header("Sprite Settings")]
    [SerializeField]
    private Sprite crateSprite;

    [Header("Spawnable Rewards")]
    [SerializeField]
    private GameObject goldTruck;
    [SerializeField]
    private GameObject flyingObject;

    [Header("Crate Drop Settings")]
    [SerializeField]
    private float startPercentage = 75;
    [SerializeField]
    private int minTime = 30;
    [SerializeField]
    private int maxTime = 90;
    [SerializeField]
    private float crateSpawnWaitTime = 5;

    private bool[] possibleReward = new bool[3];

    private float currTime;
    private int randomTime;
    private bool canSpawn;

    private RandomReward randomReward;

    private void Start()
    {
        possibleReward[0] = true;

        if (VoodooSauce.IsPlayerPartOfCohort("GoldTruck"))
        {
            possibleReward[1] = true;
        }

        Timing.RunCoroutine(RandomRewardTimer());
    }

    private IEnumerator<float> RandomRewardTimer()
    {
        // The int overload excludes maxTime, so the defaults give 30 to 89.
        randomTime = Random.Range(minTime, maxTime);

        while (true)
        {
            if(currTime > randomTime)
            {
                if(GameController.Instance.WatchedTutorial != 0 && !GameController.Instance.uiIsOpen)
                {
                    ChooseRandomReward();
                }

                // When the check was skipped, currTime stays past the target, so the check repeats
                // every crateSpawnWaitTime seconds.
                yield return Timing.WaitForSeconds(crateSpawnWaitTime);
            }
            else
            {
                currTime += Time.deltaTime;
            }

            yield return Timing.WaitForSeconds(Time.deltaTime);
        }
    }

    private void ChooseRandomReward()
    {
        // Starts at a random kind and steps forward, wrapping from 2 to 0, until an enabled one is
        // found. Because the crate is always enabled, one is found within the three steps.
        int randomValue = Random.Range(0, 3);

        for (int i = 0; i < 3; i++)
        {
            if (possibleReward[randomValue])
            {
                // The timer resets before spawning, so a crate skipped for lack of a free spot
                // still waits a full new interval.
                randomTime = Random.Range(minTime, maxTime);
                currTime = 0;

                switch (randomValue)
                {
                    case 0:
                        SpawnCrateObject();
                        break;
                    case 1:
                        SpawnGoldTruck();
                        break;
                    case 2:
                        SpawnFlyingObject();
                        break;
                    default:
                        break;
                }

                break;
            }
            else if(!possibleReward[randomValue])
            {
                randomValue++;
            }

            if (randomValue > 2)
            {
                randomValue = 0;
            }
        }
    }

    private void SpawnCrateObject()
    {        
        ParkingSpot freeSpot = ParkingController.Instance.GetFirstAvailableSpot();

        if(freeSpot == null)
        {
            return;
        }

        Car crate = GameController.Instance.SpawnNewCar(GetCarLevel(), false, true);
        crate.isGiftBox = false;
        crate.giftWrapping.sprite = crateSprite;
        crate.CurrParkingSpot.occupiedSprite.sprite = crate.giftWrappingShadow;
        crate.transform.position = freeSpot.transform.position + Vector3.up * 50; //Send crate high into the air and it will drop down when spawned       
    }

    private void SpawnGoldTruck()
    {
        Instantiate(goldTruck.gameObject);
    }

    private void SpawnFlyingObject()
    {
    }

    private int GetCarLevel()
    {
        // The base level is half of (highest level minus 4), rounded up: highest level 13 gives 5.
        int baseLevel = Mathf.CeilToInt((GameController.Instance.GetHighestCarLevel() - 4) / 2f);

        int minVal = 0;
        int maxVal = 0;

        // For highest level 13 the range becomes 3 to 7. When the highest level minus 4 is under
        // 6, the range runs from 0 to the base.
        if((GameController.Instance.GetHighestCarLevel() - 4) < 6)
        {
            minVal = 0;
            maxVal = baseLevel;
        }
        else
        {
            minVal = Mathf.Clamp(baseLevel - 2, 0, 100);
            maxVal = Mathf.Clamp(baseLevel + 2, 0, GameController.Instance.GetHighestCarLevel() - 4);
        }

        float randomFloat = Random.Range(0, startPercentage);

        float dropRatio = (startPercentage * 0.9f) / (maxVal - minVal);
        int decreaseValue = maxVal - minVal;

        // The cut-off is 10% of startPercentage at maxVal and rises by dropRatio for each lower
        // level, reaching all of startPercentage at minVal. So maxVal has a 10% chance and the
        // lower levels share the rest equally: a range of 3 to 7 gives 10% for 7 and 22.5% for
        // each of 6 down to 3.
        for (int i = maxVal; i >= minVal; i--)
        {
            if (randomFloat <= (startPercentage) - (dropRatio * decreaseValue))
            {
                return i;
            }
            decreaseValue--;
        }

        return 0;
    }
}
