/*
 * Runs one draggable car piece: it rests in a parking spot, follows the pointer while dragged, and
 * on release acts on the trigger it last overlapped. That trigger can be a parking spot (move,
 * swap, or merge with the car there), the start area (begin racing) or the sell area (destroy for
 * half the shop price). The trigger callbacks write currCollisionObject and OnMouseUp reads it, so
 * the release outcome depends on the last overlap seen while dragging. While racing, the car loops
 * along a DOTween path built from the race controller's points and pays income each time it enters
 * the finish trigger. A tap gives a short speed boost on the track, or opens the gift wrapping
 * that can hide a new car. Most game-wide state (currency, drag flags, tutorial stage, track
 * capacity) is read from and written to the controller singletons.
 */
using System.Collections;
using System.Collections.Generic;
using DG.Tweening;
using UnityEngine;
using MEC;
using TMPro;

public class Car : MonoBehaviour
{
    [Header("UI")]
    [SerializeField]
    private GameObject rewardText;

    [Header("Particles")]
    [SerializeField]
    private ParticleSystem mergeParticles;
    [SerializeField]
    private ParticleSystem speedParticles;
    [SerializeField]
    private ParticleSystem spriteChangeParticles;
    [SerializeField]
    private ParticleSystem smokeTrailParticles;
    [SerializeField]
    private ParticleSystem speedUpStars;
    [SerializeField]
    private ParticleSystem confettiParticles;
    [SerializeField]
    private ParticleSystem boxParticles;

    [Header("Various")]
    [SerializeField]
    private TrailRenderer TR;
    [SerializeField]
    public SpriteRenderer SR;
    [SerializeField]
    private GameObject highlightSprite;
    [SerializeField]
    private GameObject expParticlesPrefab;
    [SerializeField]
    public SpriteRenderer giftWrapping;
    [SerializeField]
    private DOTweenAnimation giftAnim;
    public Sprite giftWrappingShadow;

    /// <summary>
    /// Race point index a car restored through HandleRaceStart(true) starts from, instead of
    /// driving in from its spot.
    /// </summary>
    public int randomWaypoint = 0;

    /// <summary>
    /// Looping path tween that moves the car around the track; null means UpdateRacePos will build
    /// it on the next frame the car is an active racer. Its timeScale is the car's effective speed.
    /// </summary>
    public Tween raceTween;
    /// <summary>
    /// Drive from the parking spot to the last race point; the car joins the race controller's
    /// racers only when it completes.
    /// </summary>
    public Tween startTween;
    public Tween rotateTween;

    private int carLevel = -1;
    /// <summary>
    /// Setting a level refreshes the sprite and base lap duration and resets currSpeed, which also
    /// ends any tap boost. Before data loading is done it stops there, so restored cars skip the
    /// animation and particles.
    /// </summary>
    public int CarLevel
    {
        get { return carLevel; }
        set
        {
            carLevel = value;
            SR.sprite = GameController.Instance.GetIsoSprite(carLevel);
            prevSpeed = GameController.Instance.GetCarSpeedByLevel(carLevel);
            currSpeed = prevSpeed;

            if (!DataController.Instance.DoneLoading)
                return;

            GetComponent<DOTweenAnimation>().DORestartById("Merge");

            // shopBought suppresses the merge particles for exactly one level assignment and is
            // then cleared, so later level-ups from Merge do play them.
            if (!shopBought)
                mergeParticles.Play();

            shopBought = false;
        }
    }

    public bool shopBought = true;
    private Alrenix.CarMerger.Value currencyPerSec;

    /// <summary>
    /// Income per second on the track: income per lap divided by the real lap time, which is the
    /// path duration divided by the tween's timeScale. Example: income 100, duration 4, timeScale 2
    /// gives a 2 second lap, so 50 per second. Parked cars or cars without a tween report 0.
    /// </summary>
    public Alrenix.CarMerger.Value CurrencyPerSec
    {
        get
        {
            if (!isRacing)
                return 0;
            else if (raceTween == null)
                return 0;

            return GameController.Instance.GetIncomePerLap(carLevel) / (GameController.Instance.GetCarSpeedByLevel(CarLevel) / raceTween.timeScale);
        }
    }

    /// <summary>
    /// Same rate at timeScale 1 whether or not the car races: 100 per lap over a 4 second lap gives
    /// 25.
    /// </summary>
    public Alrenix.CarMerger.Value GetCurrencyIgnoreRacing
    {
        get { return GameController.Instance.GetIncomePerLap(carLevel) / GameController.Instance.GetCarSpeedByLevel(CarLevel); }
    }

    private int currParkingSpotId = -1;

    public int CurrParkingSpotId { get { return currParkingSpotId; } set { currParkingSpotId = value; } }


    private ParkingSpot currParkingSpot;

    public ParkingSpot CurrParkingSpot { get { return currParkingSpot; } set { currParkingSpot = value; } }

    private bool isRacing = false;

    /// <summary>
    /// Switching on swaps the isometric sprite for the top-down sprite and enables a trail coloured
    /// by level. Switching off restores the sprite and upright rotation. Both directions blink the
    /// scale to 0 and back over two 0.05 s yoyo loops.
    /// </summary>
    public bool IsRacing
    {
        get { return isRacing; }
        set
        {
            isRacing = value;

            if (value)
            {
                SR.transform.localScale = Vector3.one;

                TR.enabled = true;
                Color color = GameController.Instance.GetCarColorByLevel(carLevel);
                TR.endColor = color;
                TR.startColor = color;

                spriteChangeParticles.Play();

                transform.DOScale(0f, 0.05f).SetLoops(2, LoopType.Yoyo);
                SR.sprite = GameController.Instance.GetTopSprite(carLevel);

                // Unity's null check on the component; without a smoke trail, confetti does not
                // play either.
                if (smokeTrailParticles)
                {
                    confettiParticles.Play();
                    smokeTrailParticles.Play();
                    smokeTrailParticles.transform.GetChild(0).GetComponent<ParticleSystem>().Play();
                }
            }
            else if (!value)
            {
                TR.enabled = false;

                transform.DOScale(0f, 0.05f).SetLoops(2, LoopType.Yoyo);

                SR.sprite = GameController.Instance.GetIsoSprite(carLevel);

                transform.rotation = Quaternion.identity;

                if (smokeTrailParticles)
                {
                    smokeTrailParticles.Stop();
                    smokeTrailParticles.transform.GetChild(0).GetComponent<ParticleSystem>().Stop();
                }
            }
        }
    }

    /// <summary>
    /// When true at mouse release, OnMouseUp puts the car back on the track at currRacePos;
    /// dropping on an empty spot instead clears it and kills the race tweens.
    /// </summary>
    private bool wasRacing = false;

    public bool WasRacing
    {
        get { return wasRacing; }
        set { wasRacing = value; }
    }

    /// <summary>
    /// Index of the race point the car currently steers toward; wraps back to 0 after the last
    /// point.
    /// </summary>
    private int currRacePoint = 0;

    public int CurrRacePoint
    {
        get { return currRacePoint; }
        set { currRacePoint = value; }
    }

    /// <summary>
    /// Set only while dragging by OnTriggerStay2D and cleared by any trigger exit; OnMouseUp uses
    /// it to decide what the drop means.
    /// </summary>
    private GameObject currCollisionObject;
    private Vector3 currDragPos;
    public Vector3 targetPos;
    private Vector3 currRacePos;

    private bool isDragging = false;
    private bool validPlacesShown = false;

    public bool IsDragging
    {
        get { return isDragging; }
    }

    /// <summary>
    /// prevSpeed is the base lap duration. currSpeed is raised to 1.5 times it by a tap boost and
    /// decays back. Equal values mean no boost is running, which gates new boosts and hypermode
    /// updates.
    /// </summary>
    private float prevSpeed;
    private float currSpeed;

    private bool isMerging = false;

    public bool IsMerging
    {
        get { return isMerging; }
        set { isMerging = value; }
    }

    private bool pressedGiftBox = false;
    private bool detonateFromClick = false;
    public bool isGiftBox = true;

    public bool CanDrag { get { return canDrag; } set { canDrag = value; } }
    private bool canDrag = true;

    private float tweenTimeScale = 1f;

    /// <summary>
    /// Needs currParkingSpot assigned before Start runs, or building targetPos throws. The target
    /// sits 0.1 up and 0.1 toward negative z from the spot.
    /// </summary>
    void Start()
    {
        TR.enabled = false;
        Color color = GameController.Instance.GetCarColorByLevel(carLevel);
        TR.endColor = color;
        TR.startColor = color;

        targetPos = currParkingSpot.transform.position + (Vector3.forward * -0.1f) + (Vector3.up * 0.1f);

        prevSpeed = currSpeed;
    }

    /// <summary>
    /// The pointer is converted first so a drag in this frame uses the current position.
    /// </summary>
    void Update()
    {
        GetMousePosition();
        MoveToTargetPos();
        UpdateRacePos();
    }

    /// <summary>
    /// Invoke calls DetonateGift by name after 5 to 7.5 seconds, opening the gift even if it is
    /// never tapped.
    /// </summary>
    public void EnableGiftWrapping()
    {
        giftWrapping.enabled = true;
        Invoke("DetonateGift", UnityEngine.Random.Range(5f, 7.5f));
    }

    public void DetonateGift()
    {
        // Once the wrapping is gone, a late timer call does nothing. A call during the 1.125 s
        // reveal finds pressedGiftBox already set, so its loop never runs.
        if (!giftWrapping.enabled)
            return;

        Timing.RunCoroutine(DetonateGiftIterator());
    }

    /// <summary>
    /// While UI is open it polls every frame without progressing. Otherwise an untapped gift waits
    /// a random 0.25 to 2 s, plays the gift animation and reveals the car 1.125 s later. Setting
    /// pressedGiftBox makes the loop body run at most once. isGiftBox picks confetti or box
    /// particles.
    /// </summary>
    IEnumerator<float> DetonateGiftIterator()
    {
        while (!pressedGiftBox)
        {
            if (GameController.Instance.uiIsOpen)
            {
                yield return Timing.WaitForSeconds(Time.deltaTime);
                continue;
            }

            if (!detonateFromClick)
                yield return Timing.WaitForSeconds(UnityEngine.Random.Range(0.25f, 2f));
            // A tap during the wait has opened the gift already.
            if (pressedGiftBox)
                yield break;

            giftAnim.DORestartById("GiftAnimation");

            pressedGiftBox = true;

            yield return Timing.WaitForSeconds(1.125f);

            giftWrapping.enabled = false;
            // The spot's occupied sprite mirrors the car's current sprite, replacing the wrapped
            // look.
            CurrParkingSpot.occupiedSprite.sprite = GetCarSprite();

            CanDrag = true;

            if (isGiftBox)
            {
                AudioController.Play("sfx_open_gift");
                mergeParticles.Play();
                confettiParticles.Play();
            }
            else
            {
                AudioController.Play("sfx_open_gift");
                boxParticles.Play();
            }
        }
    }

    void GetMousePosition()
    {
        Vector3 mousePos = Input.mousePosition;
        mousePos.z = 10; // distance from the camera

        // Computed every frame, dragging or not; only OnMouseDrag uses it.
        currDragPos = Camera.main.ScreenToWorldPoint(mousePos);
    }

    /// <summary>
    /// Eases toward targetPos by 7.5 times deltaTime per frame, closing most of the gap within a
    /// fraction of a second. Dragging, racing and merging each move the transform themselves, so
    /// this yields to them.
    /// </summary>
    void MoveToTargetPos()
    {
        if (isDragging || isRacing || IsMerging)
            return;

        transform.position = Vector3.Lerp(transform.position, targetPos, Time.deltaTime * 7.5f);
    }

    /// <summary>
    /// Runs only for cars the race controller lists as active. The path duration is the level's
    /// speed value, so that value is seconds per lap, and SetLoops(-1) repeats it. The race point
    /// index only steers the rotation; it advances when the car is within 0.5 units of that point.
    /// </summary>
    void UpdateRacePos()
    {
        if (!RaceController.Instance.CheckIfActiveRacer(this))
            return;

        if (raceTween == null)
            raceTween = transform.DOPath(RaceController.Instance.GetRacePointPositions(), GameController.Instance.GetCarSpeedByLevel(carLevel), PathType.CatmullRom, PathMode.TopDown2D, 10).SetEase(Ease.Linear).SetLoops(-1);

        if (transform.localScale != Vector3.one)
            transform.localScale = Vector3.one;

        LookAtTarget(RaceController.Instance.GetRacePoint(currRacePoint));

        if (Vector3.Distance(transform.position, RaceController.Instance.GetRacePoint(currRacePoint)) <= 0.5f)
        {
            CurrRacePoint++;

            if (CurrRacePoint >= RaceController.Instance.GetRacePointCount())
                CurrRacePoint = 0;
        }

        // Hypermode is on while the ad controller reports CanUseHyperMode and HypermodeFinished
        // both false, and off otherwise. It is reapplied every frame, but only when no boost runs,
        // so a boost's timeScale is not overwritten.
        if (!CM_AdController.Instance.CanUseHyperMode && !CM_AdController.Instance.HypermodeFinished)
        {
            if (currSpeed <= prevSpeed)
                SetHypermode(true);
        }
        else
        {
            if (currSpeed <= prevSpeed)
                SetHypermode(false);
        }
    }

    private void LookAtTarget(Vector3 _target)
    {
        Vector3 vectorToTarget = _target - transform.position;
        // Atan2 gives the direction to the target; adding 90 and then -180 rotates the sprite so
        // its local up axis faces the target. Example: a target straight to the right gives 0
        // degrees, so a rotation of -90.
        float angle = 90f + Mathf.Atan2(vectorToTarget.y, vectorToTarget.x) * Mathf.Rad2Deg;
        // The lerp rate is deltaTime times (11 minus the lap duration): a 2 second lap turns at
        // rate 9, a 10 second lap at rate 1. A lap duration under 2 snaps straight to the angle.
        transform.localRotation = Quaternion.Lerp(transform.localRotation, Quaternion.AngleAxis(angle + -180, Vector3.forward), Time.deltaTime * (11f - GameController.Instance.GetCarSpeedByLevel(CarLevel)));

        // Slow cars may go past their waypoint, as this slerping will not complete.
        if (GameController.Instance.GetCarSpeedByLevel(CarLevel) < 2f)
            transform.localRotation = Quaternion.AngleAxis(angle + -180, Vector3.forward);
    }

    private void OnMouseDown()
    {
        if (GameController.Instance.uiIsOpen)
            return;

        // A boost starts only when none is running. The sound's pitch offset drops by 0.05 per
        // level.
        if (isRacing && currSpeed == prevSpeed)
        {
            AudioController.Play("sfx_speed_up", -carLevel * 0.05f);

            Timing.RunCoroutine(SpeedModifier());

            HighlightCar();
        }

        // detonateFromClick skips the random delay in DetonateGiftIterator.
        if (giftWrapping.enabled && !pressedGiftBox)
        {
            detonateFromClick = true;
            DetonateGift();

            pressedGiftBox = true;
        }
    }

    /// <summary>
    /// The visible speed-up comes from raceTween.timeScale (hypermode timescale plus 0.3).
    /// currSpeed only times the boost: it decays by deltaTime times (1 plus the excess), clamped so
    /// the loop ends exactly at prevSpeed. Example: prevSpeed 4 gives 6, and the first frame at 60
    /// fps removes about 0.05. Afterwards timeScale eases back to the hypermode value; the next
    /// UpdateRacePos frame reapplies the correct mode.
    /// </summary>
    IEnumerator<float> SpeedModifier()
    {
        if (raceTween == null)
            yield break;

        speedParticles.Play();

        var trails = speedParticles.trails;
        trails.colorOverLifetime = new ParticleSystem.MinMaxGradient(GameController.Instance.GetCarColorByLevel(carLevel), GameController.Instance.GetCarColorByLevel(carLevel));

        currSpeed = prevSpeed * 1.5f;

        raceTween.timeScale = GameController.Instance.HypermodeTimescale + 0.3f;

        DOTween.To(() => { return TR.time; }, x => TR.time = x, GameController.Instance.HypermodeTrailTime + 0.75f, 0.125f);

        yield return Timing.WaitForSeconds(0.25f);

        speedUpStars.Play();

        while (currSpeed > prevSpeed)
        {
            currSpeed -= (Time.deltaTime) * (1f + (currSpeed - prevSpeed));
            currSpeed = Mathf.Clamp(currSpeed, prevSpeed, prevSpeed * 1.5f);

            yield return Timing.WaitForOneFrame;
        }

        speedUpStars.Stop();

        DOTween.To(() => { return raceTween.timeScale; }, x => raceTween.timeScale = x, GameController.Instance.HypermodeTimescale, 0.125f);
        DOTween.To(() => { return TR.time; }, x => TR.time = x, GameController.Instance.HypermodeTrailTime, 0.2f);

        speedParticles.Stop();
    }

    /// <summary>
    /// Called every frame from UpdateRacePos. Hypermode uses the controller's trail time and
    /// timescale and stops the smoke. Normal mode uses timeScale 1 and a 0.05 s trail. The
    /// isPlaying checks keep particles from restarting every frame.
    /// </summary>
    public void SetHypermode(bool _val = false)
    {
        if (raceTween == null)
            return;

        if (_val)
        {
            TR.time = GameController.Instance.HypermodeTrailTime;
            raceTween.timeScale = GameController.Instance.HypermodeTimescale;

            if (smokeTrailParticles.isPlaying)
                smokeTrailParticles.Stop();
        }
        else
        {
            TR.time = 0.05f;
            raceTween.timeScale = 1f;

            if (!smokeTrailParticles.isPlaying)
                smokeTrailParticles.Play();
        }
    }

    /// <summary>
    /// Each guard leaves the car untouched. Once a drag passes them, the car registers as the
    /// dragged car, starts the start object's pulsing tweens if none run, and shows valid spots
    /// once per drag through validPlacesShown. It then snaps to the pointer.
    /// </summary>
    private void OnMouseDrag()
    {
        if (GameController.Instance.uiIsOpen)
            return;

        if (isRacing)
            return;

        if (Time.timeScale == 0f)
            return;

        if (isMerging)
            return;

        if (!canDrag)
            return;

        GameController.Instance.CurrDragCar = this;
        GameController.Instance.PlayerIsDragging = true;

        if (!DOTween.IsTweening(GameController.Instance.StartObject.transform))
        {
            GameController.Instance.StartObject.transform.DOScaleY(1.1f, 0.5f).SetLoops(-1, LoopType.Yoyo);
            GameController.Instance.StartObject.GetComponent<SpriteRenderer>().DOColor(Color.white, 0.5f).SetLoops(-1, LoopType.Yoyo);
        }

        SR.sortingLayerName = "Drag";

        if (!validPlacesShown)
        {
            ParkingController.Instance.ShowAvailableSpots(this, carLevel);
            validPlacesShown = true;
        }

        isDragging = true;

        transform.position = currDragPos;
    }

    /// <summary>
    /// Order matters: selling is checked first, then the drag visuals and start-object tweens are
    /// reset, then targetPos returns to the spot. Only after that is the drop handled as a spot or
    /// start action and a former racer resumed.
    /// </summary>
    private void OnMouseUp()
    {
        if (!isDragging)
            return;

        if (isRacing)
            return;

        if (isMerging)
            return;

        GameController.Instance.CurrDragCar = null;
        GameController.Instance.PlayerIsDragging = false;

        if (currCollisionObject != null)
        {
            if (currCollisionObject.CompareTag("SellButton"))

            {
                // Selling needs at least two cars and an inactive tutorial. The refund is half the
                // shop price, e.g. 1000 gives 500, added once the 0.05 s shrink completes and just
                // before the object is destroyed.
                if ((ParkingController.Instance.GetCarCount() > 1) && !TutorialController.Instance.gameObject.activeSelf)
                {
                    currCollisionObject.GetComponent<DOTweenAnimation>().DOPlayBackwards();
                    currParkingSpot.HideHoverSprite();

                    currParkingSpot.IsTaken = false;
                    // With currParkingSpot null, the later spot checks in this method skip the
                    // sold car.
                    currParkingSpot = null;
                    currCollisionObject.GetComponentInChildren<ParticleSystem>().Play();

                    transform.DOScale(0f, 0.05f).OnComplete(() =>
                    {
                        GameController.Instance.CurrencyToAdd += GameController.Instance.GetShopCarPrice(carLevel) / 2;
                        Destroy(gameObject);
                    });

                    AudioController.Play("sfx_button");
                    AudioController.Play("sfx_finish", 0.75f, 0.25f, 0f);
                }
                else
                {
                    if (currParkingSpot)
                        targetPos = currParkingSpot.transform.position + (Vector3.up * 0.1f);

                    if (TutorialController.Instance.gameObject.activeSelf)
                    {
                        InformationPopupController.Instance.ShowNotification("Can't sell cars right now");
                    }
                    else
                    {
                        InformationPopupController.Instance.ShowNotification("Can't sell your last car");
                    }
                }
            }
        }
        else
        {
            AudioController.Play("sfx_button");
        }

        SR.sortingLayerName = "Foreground";
        isDragging = false;
        validPlacesShown = false;

        GameController.Instance.StartObject.transform.DORewind(true);
        GameController.Instance.StartObject.transform.DOKill(false);
        GameController.Instance.StartObject.GetComponent<SpriteRenderer>().DORewind(true);
        GameController.Instance.StartObject.GetComponent<SpriteRenderer>().DOKill(false);

        ParkingController.Instance.HideAvailableSpots();

        if (currParkingSpot)
            targetPos = currParkingSpot.transform.position + (Vector3.up * 0.1f);

        if (currCollisionObject != null)
        {
            if (currCollisionObject.gameObject.CompareTag("ParkingSpot"))
            {
                HandleParkingSpotEnter();
            }
            else if (currCollisionObject.gameObject.CompareTag("Start") && !wasRacing && !isRacing && RaceController.Instance.CanRace)
            {
                HandleRaceStart(false);
            }
            else if (currCollisionObject.gameObject.CompareTag("Start") && !wasRacing && !isRacing && !RaceController.Instance.CanRace)
            {
                if (TrackLimitIndicator.Instance != null)
                    TrackLimitIndicator.Instance.TrackLimitReached();

                InformationPopupController.Instance.ShowNotification("No room on the track");
            }
        }

        // The car rejoins the race controller at currRacePos; when the move completes,
        // DOTogglePause toggles the pause state of the transform's tweens.
        if (wasRacing)
        {
            wasRacing = false;

            IsRacing = true;

            RaceController.Instance.AddRacer(this);

            transform.DOMove(currRacePos, 0.25f).OnComplete(() => { transform.DOTogglePause(); });
        }

        if (currParkingSpot)
        {
            currParkingSpot.HideHoverSprite();
        }
    }

    /// <summary>
    /// Called on the car already in the target spot, with the dragged car as argument. Both cars
    /// split 0.75 units sideways (0.125 s), shake (0.25 s) and meet again (0.125 s). Each step
    /// starts from the previous tween's OnKill, which fires when the auto-killed tween completes.
    /// isMerging blocks drags, re-merges and target easing meanwhile. At the end the argument car
    /// is destroyed, experience rises by 1 and this car's level goes up, which plays merge
    /// particles because shopBought was cleared.
    /// </summary>
    public void Merge(Car _carToMerge)
    {
        if (IsRacing)
            return;

        if (isMerging)
            return;

        shopBought = false;
        _carToMerge.shopBought = false;

        isMerging = _carToMerge.IsMerging = true;

        _carToMerge.SR.sortingLayerName = SR.sortingLayerName = "Drag";

        transform.position = currParkingSpot.transform.position;
        _carToMerge.transform.position = currParkingSpot.transform.position;

        transform.DOMove(currParkingSpot.transform.position - (Vector3.right * 0.75f), 0.125f).SetEase(Ease.OutQuad).SetAutoKill(true);
        AudioController.Play("sfx_merge");

        _carToMerge.transform.DOMove(currParkingSpot.transform.position + (Vector3.right * 0.75f), 0.125f).SetEase(Ease.OutQuad).SetAutoKill(true).OnKill(() =>
        {
            transform.DOShakePosition(0.25f, 0.1f, 100).SetAutoKill(true);
            _carToMerge.transform.DOShakePosition(0.25f, 0.1f, 100).SetAutoKill(true).OnKill(() =>
            {
                transform.DOMove(currParkingSpot.transform.position, 0.125f).SetEase(Ease.InQuad).SetAutoKill(true);
                _carToMerge.transform.DOMove(currParkingSpot.transform.position, 0.125f).SetEase(Ease.InQuad).SetAutoKill(true).OnKill(() =>
                {
                    _carToMerge.SR.sortingLayerName = SR.sortingLayerName = "Foreground";

                    _carToMerge.isMerging = false;
                    isMerging = false;

                    GameController.Instance.CurrExp++;

                    GameObject expParticle = ObjectPoolManager.Instance.SpawnObject(expParticlesPrefab.gameObject);
                    expParticle.transform.position = transform.position;

                    _carToMerge.wasRacing = false;
                    Destroy(_carToMerge.gameObject);
                    currParkingSpot.HideHoverSprite();

                    CarLevel++;
                    currParkingSpot.IsTaken = true;
                    GameController.Instance.UnlockCar(carLevel, true);
                });
            });
        });
    }

    /// <summary>
    /// Both spots are released before either is claimed, and temp keeps this car's original spot
    /// for the other car. Both cars then ease to their new spots.
    /// </summary>
    public void SwitchSpot(Car _carToSwitch)
    {
        if (_carToSwitch.isRacing)
            return;

        if (isRacing)
            return;

        AudioController.Play("sfx_button");

        ParkingSpot temp = currParkingSpot;

        currParkingSpot.Release(this);
        currParkingSpot = _carToSwitch.currParkingSpot;

        _carToSwitch.currParkingSpot.Release(_carToSwitch);
        _carToSwitch.CurrParkingSpot = temp;

        currParkingSpot.Claim(this);
        _carToSwitch.CurrParkingSpot.Claim(_carToSwitch);

        _carToSwitch.targetPos = _carToSwitch.currParkingSpot.transform.position + (Vector3.forward * -0.1f) + (Vector3.up * 0.1f);
        targetPos = currParkingSpot.transform.position + (Vector3.forward * -0.1f) + (Vector3.up * 0.1f);

        _carToSwitch.GetComponent<DOTweenAnimation>().DORestartById("SwitchSpot");
        GetComponent<DOTweenAnimation>().DORestartById("SwitchSpot");
    }

    /// <summary>
    /// Dropping into the spot with ParkingIndex 1 is always allowed. Other drops are refused during
    /// the tutorial's Merge stage.
    /// </summary>
    void HandleParkingSpotEnter()
    {
        if (currParkingSpot.ParkingIndex != 1)
        {
            if (TutorialController.Instance.gameObject.activeSelf)
            {
                if (TutorialController.Instance.TutStage == TutorialController.TutorialStage.Merge)
                {
                    InformationPopupController.Instance.ShowNotification("Please complete the tutorial");
                    return;
                }
            }
        }

        AudioController.Play("sfx_button", UnityEngine.Random.Range(0.5f, 1f));

        ParkingSpot temp = currCollisionObject.GetComponent<ParkingSpot>();

        // For a taken spot, targetPos is reset first so the dragged car drifts home if no merge or
        // swap happens.
        if (temp.IsTaken)
        {
            if (currParkingSpot)
            {
                targetPos = currParkingSpot.transform.position + (Vector3.forward * -0.1f) + (Vector3.up * 0.1f);
            }

            HandleTakenSpot(temp);
        }
        else
        {
            HandleEmptySpot(temp);
        }
    }

    /// <summary>
    /// Nothing happens when either car races, the occupant is merging, or the drop is on the car's
    /// own spot. Otherwise the parking controller decides between merging into the occupant (after
    /// this car gives up its spot) and swapping spots.
    /// </summary>
    void HandleTakenSpot(ParkingSpot _temp)
    {
        if (_temp.CurrCar.isRacing)
            return;

        if (isRacing)
            return;

        if (_temp.CurrCar.IsMerging)
        {
            return;
        }

        if (currCollisionObject.GetComponent<ParkingSpot>() != currParkingSpot)
        {
            if (ParkingController.Instance.CheckIfMergeable(currCollisionObject.GetComponent<ParkingSpot>(), this))
            {
                if (currParkingSpot)
                    currParkingSpot.Release(this);

                currCollisionObject.GetComponent<ParkingSpot>().CurrCar.Merge(this);
            }
            else if (!isRacing && !wasRacing)
            {
                currCollisionObject.GetComponent<ParkingSpot>().CurrCar.SwitchSpot(this);
            }
        }
    }

    /// <summary>
    /// During the tutorial only the Free stage allows moving to an empty spot.
    /// </summary>
    void HandleEmptySpot(ParkingSpot _temp)
    {
        if (TutorialController.Instance.gameObject.activeSelf)
        {
            if (TutorialController.Instance.tutStage != TutorialController.TutorialStage.Free)
            {
                InformationPopupController.Instance.ShowNotification("Please complete the tutorial");
                return;
            }
        }

        // A car pulled off the track stops racing here: killing the transform tweens and raceTween
        // stops the path movement.
        if (wasRacing)
        {
            isRacing = false;
            wasRacing = false;

            transform.DOKill(false);
            raceTween.Kill(false);
            raceTween = null;
        }

        if (currParkingSpot)
            currParkingSpot.Release(this);

        _temp.Claim(this);
        currParkingSpot = _temp;

        targetPos = _temp.transform.position + (Vector3.forward * -0.1f) + (Vector3.up * 0.1f);
    }

    /// <summary>
    /// Adds this car's lap income to the per-lap total and counts it on the track. A normal start
    /// drives to the last race point over 0.5 s per unit of distance, e.g. 6 units takes 3 s, then
    /// joins the racers. A load start (_fromLoad) places the car at randomWaypoint, builds the path
    /// tween there and joins at once.
    /// </summary>
    public void HandleRaceStart(bool _fromLoad = false)
    {
        if (TutorialController.Instance.gameObject.activeSelf)
        {
            if (TutorialController.Instance.tutStage != TutorialController.TutorialStage.Race)
            {
                InformationPopupController.Instance.ShowNotification("Please complete the tutorial");
                return;
            }
        }

        GameController.Instance.CurrencyPerLap += GameController.Instance.GetIncomePerLap(CarLevel);
        IsRacing = true;

        currParkingSpot.ShowRecallCanvas();

        if (!_fromLoad)
        {
            if (currCollisionObject.GetComponent<DOTweenAnimation>())
                currCollisionObject.GetComponent<DOTweenAnimation>().DOPlayBackwards();
        }

        RaceController.Instance.CurrCarsOnTrack++;

        if (TrackLimitIndicator.Instance != null)
            TrackLimitIndicator.Instance.EnableFillArrowSprite();

        // IMPORTANT
        transform.rotation = Quaternion.Euler(new Vector3(0f, 0f, 180f));

        if (!_fromLoad)
        {
            AudioController.Play("sfx_race_start", -carLevel * 0.05f);

            startTween = transform.DOMove(RaceController.Instance.GetRacePoint(RaceController.Instance.racePoints.Count - 1), 0.5f * Vector3.Distance(transform.position, RaceController.Instance.GetRacePoint(RaceController.Instance.racePoints.Count - 1))).OnComplete(() =>
            {
                RaceController.Instance.AddRacer(this);
            }).SetEase(Ease.InQuad);
        }
        else
        {
            SR.transform.DOKill(false);
            SR.transform.localScale = Vector3.one;

            currRacePoint = randomWaypoint;

            transform.position = RaceController.Instance.GetRacePoint(currRacePoint);

            raceTween = transform.DOPath(RaceController.Instance.GetRacePointPositions(), GameController.Instance.GetCarSpeedByLevel(carLevel), PathType.CatmullRom, PathMode.TopDown2D, 10).SetEase(Ease.Linear).SetAutoKill(true).OnKill(() =>
            {
                raceTween = null;
            });

            raceTween.GotoWaypoint(CurrRacePoint, true);

            RaceController.Instance.AddRacer(this);
        }
    }

    public void HighlightCar()
    {
    }

    public Sprite GetCarSprite()
    {
        return SR.sprite;
    }

    void OnTriggerEnter2D(Collider2D collision)
    {
        if (collision.gameObject.CompareTag("Finish") && isRacing)
        {
            collision.GetComponent<ParticleSystem>().Play();
            collision.GetComponent<DOTweenAnimation>().DORestart();

            // Each finish crossing while racing pays one lap's income. The pooled reward text
            // shows that amount and is returned to the pool after 2 seconds.
            GameController.Instance.CurrencyToAdd += GameController.Instance.GetIncomePerLap(carLevel);

            GameObject reward = ObjectPoolManager.Instance.SpawnObject(rewardText);

            reward.transform.position = transform.position;
            reward.GetComponentInChildren<TextMeshProUGUI>().text = GameController.Instance.GetIncomePerLap(carLevel).ValueString;

            ObjectPoolManager.Instance.RemoveObject(reward, 2f);

            GameController.Instance.LifetimeEarnings += GameController.Instance.GetIncomePerLap(carLevel);

            AudioController.Play("sfx_finish");
        }

        // Entering the sell area during a drag plays its highlight forward; OnTriggerExit2D plays
        // it backwards.
        if (collision.gameObject.CompareTag("SellButton"))
        {
            if (isDragging)
                collision.gameObject.GetComponent<DOTweenAnimation>().DOPlayForward();
        }
    }

    /// <summary>
    /// Updates the drop target every physics step during a drag, so the most recently reported
    /// overlap wins.
    /// </summary>
    void OnTriggerStay2D(Collider2D collision)
    {
        if (!isDragging)
            return;

        currCollisionObject = collision.gameObject;

        if (collision.gameObject.CompareTag("ParkingSpot"))
        {
            ParkingSpot currSpot = collision.GetComponent<ParkingSpot>();

            currSpot.ShowHoverSprite();
        }
    }

    void OnTriggerExit2D(Collider2D collision)
    {
        if (collision.gameObject.CompareTag("ParkingSpot"))
        {
            collision.GetComponent<ParkingSpot>().HideHoverSprite();
        }

        if (collision.gameObject.CompareTag("SellButton"))
        {
            if (isDragging)
                collision.gameObject.GetComponent<DOTweenAnimation>().DOPlayBackwards();
        }

        // Cleared on any exit, even while another trigger still overlaps; OnTriggerStay2D sets it
        // again on the next step if the drag continues.
        currCollisionObject = null;
    }
}
