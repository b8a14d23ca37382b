/*
 * Runs a bonus truck that laps the race track and pays currency each time it is tapped, until it
 * is destroyed or times out. Start picks a random waypoint, places the truck there and starts a
 * one-shot path tween from that waypoint. When that tween completes, Update replaces it with a
 * looping one. Update also steers toward the current waypoint and counts down to Dissapear.
 * OnMouseDown pays earningsPerTap per tap, and the tap that brings health to zero runs the death
 * sequence. Both endings set a flag that makes Update and OnMouseDown return early, hide the truck
 * and destroy it two seconds later.
 */
using DG.Tweening;
using System;
using TMPro;
using UnityEngine;
using UnityEngine.UI;
using Alrenix.CarMerger;


public class GoldTruck : MonoBehaviour
{
    [Header("Settings")]
    [SerializeField]
    private int health = 3;

    [SerializeField]
    private GameObject rewardTextObject;

    [SerializeField]
    private GameObject[] gameobjectsToDisable;

    [SerializeField]
    private float earnPercentageMin = 10;

    [SerializeField]
    private float earnPercentageMax = 50;

    /// <summary>
    /// Seconds the truck stays alive before Dissapear runs.
    /// </summary>
    [SerializeField]
    private float dissapearTimer = 10;

    /// <summary>
    /// Duration in seconds of one full lap tween. LookAtTarget also uses it, so a longer lap makes
    /// the truck turn more slowly.
    /// </summary>
    [SerializeField]
    private float moveSpeedInSeconds = 3;

    [Header("Particles")]
    [SerializeField]
    private ParticleSystem leftCoinDust;

    [SerializeField]
    private ParticleSystem rightCoinDust;

    [SerializeField]
    private ParticleSystem spawnParticles;

    [SerializeField]
    private ParticleSystem hitParticles;

    [SerializeField]
    private ParticleSystem dissapearParticles;

    [SerializeField]
    private ParticleSystem deathParticles;

    private Value earningsPerTap;

    private Tween raceTween;

    private float currDissapearTimer;
    private bool isDissapeared;
    private bool isDead;

    /// <summary>
    /// Index of the waypoint the truck is heading to. It is used for steering and for placing the
    /// reward text.
    /// </summary>
    private int currRacePoint;

    void Start()
    {
        leftCoinDust.Play();
        rightCoinDust.Play();

        if (spawnParticles)
        {
            spawnParticles.Play();
        }

        CalculateEarningsPerTap();

        // The int overload of Random.Range excludes its upper bound, so the start waypoint is 0 to
        // 14. The track therefore needs at least 15 points.
        int point = currRacePoint = UnityEngine.Random.Range(0, 15);
        transform.position = RaceController.Instance.GetRacePoint(point);

        DOTween.Restart("GoldTruckSpawn");

        // SetAutoKill removes the tween once it completes. OnKill then clears raceTween, and
        // Update sees the null and starts a looping tween.
        raceTween = transform.DOPath(RaceController.Instance.GetRacePointPositions(), moveSpeedInSeconds, PathType.CatmullRom, PathMode.TopDown2D).SetEase(Ease.Linear).SetAutoKill()
            .OnKill(() =>
            {
                raceTween = null;
            });

        // Jumps the tween to the chosen waypoint so the lap starts where the truck was placed
        // instead of at waypoint 0.
        raceTween.GotoWaypoint(point, true);
    }

    void OnMouseDown()
    {
        if(isDissapeared || isDead)
        {
            return;
        }

        // Each tap lowers health by one before the zero check. With health 3, the taps go 3→2, 2→1
        // and 1→0, and the third tap both pays and kills the truck.
        if (health >= 0)
        {
            if (hitParticles)
            {
                hitParticles.Play();
            }
            DOTween.Restart("GoldTruckHit");
            health--;

            GameObject rewardText = ObjectPoolManager.Instance.SpawnObject(rewardTextObject);

            // Places the reward text one unit from the truck, in the direction of the waypoint it
            // is heading to.
            rewardText.transform.position = transform.position + ((RaceController.Instance.GetRacePoint(currRacePoint) - transform.position).normalized);
            rewardText.GetComponentInChildren<TextMeshProUGUI>().text = earningsPerTap.ValueString;

            ObjectPoolManager.Instance.RemoveObject(rewardText, 2);

            GameController.Instance.CurrencyToAdd += earningsPerTap;

            if (health <= 0)
            {
                isDead = true;
                if (deathParticles)
                {
                    deathParticles.Play();
                }
                DOTween.Restart("GoldTruckDeath");
                DisableObjects();
                GetComponentInChildren<SpriteRenderer>().enabled = false;
                // Turning off the collider stops any further OnMouseDown calls during the two
                // seconds before the object is destroyed.
                GetComponent<Collider2D>().enabled = false;
                raceTween.Kill();
                Destroy(gameObject, 2);
            }
        }
    }

    void LookAtTarget(Vector3 _target)
    {
        Vector3 relativePos = _target - transform.position;
        // Atan2 gives the angle from the +x axis. Subtracting 90 turns the truck's local up axis
        // toward the target.
        float angle = (-90 + (Mathf.Atan2(relativePos.y, relativePos.x) * Mathf.Rad2Deg));
        // Slerp moves a fraction of the way each frame. With moveSpeedInSeconds 3 that fraction is
        // 8×deltaTime. Slerp clamps its factor, so a value of 11 or more stops the turning.
        transform.localRotation = Quaternion.Slerp(transform.localRotation, Quaternion.AngleAxis(angle, Vector3.forward), Time.deltaTime * (11 - moveSpeedInSeconds));
    }

    void DisableObjects()
    {
        for (int i = 0; i < gameobjectsToDisable.Length; i++)
        {
            gameobjectsToDisable[i].SetActive(false);
        }
    }

    // Update is called once per frame
    void Update()
    {
        if(isDissapeared || isDead)
        {
            return;
        }

        LookAtTarget(RaceController.Instance.GetRacePoint(currRacePoint));

        // Within 0.5 units of the target, the truck aims at the next waypoint, wrapping back to 0
        // after the last one.
        if (Vector3.Distance(transform.position, RaceController.Instance.GetRacePoint(currRacePoint)) <= 0.5f)
        {
            currRacePoint++;
            if (currRacePoint >= RaceController.Instance.GetRacePointCount())
            {
                currRacePoint = 0;
            }
        }

        if (raceTween == null)
        {
            raceTween = transform.DOPath(RaceController.Instance.GetRacePointPositions(), moveSpeedInSeconds, PathType.CatmullRom, PathMode.TopDown2D).SetEase(Ease.Linear).SetLoops(-1);
        }

        // The timer only advances while the truck is alive and visible, and it triggers once it
        // passes dissapearTimer.
        if(currDissapearTimer > dissapearTimer)
        {
            Dissapear();
        }
        else
        {
            currDissapearTimer += Time.deltaTime;
        }
    }

    void CalculateEarningsPerTap()
    {
        float earnPercentage = UnityEngine.Random.Range(earnPercentageMin, earnPercentageMax);

        // The price base is the shop car four levels below the highest owned, clamped to 0 to 100.
        // For example, highest level 10 prices car 6, and a 30% roll gives 30% of that price.
        earningsPerTap = GameController.Instance.GetShopCarPrice(Mathf.Clamp(GameController.Instance.GetHighestCarLevel() - 4, 0, 100)) * (earnPercentage / 100);
        // Divides the total by the tap count. With health 3 and a 30% roll, each tap pays 10% of
        // the car price.
        earningsPerTap /= health;
    }

    void Dissapear()
    {
        // The guard keeps the sequence from running twice, or from running after the death
        // sequence.
        if(isDissapeared || isDead)
        {
            return;
        }
        isDissapeared = true;
        raceTween.Kill();
        if (dissapearParticles)
        {
            dissapearParticles.Play();
        }
        DisableObjects();
        DOTween.Restart("GoldTruckDissapear");
        GetComponent<Collider2D>().enabled = false;
        GetComponentInChildren<SpriteRenderer>().enabled = false;
        Destroy(gameObject, 2);
    }
}
