/*
 * Spins one of two concentric UI wheel rings and settles it on a 45-degree segment. A spin button
 * picks the ring and sets isSpinning. Update then turns that ring and its rewards container each
 * frame, with speed falling over spinTime, while angleRotated follows the angle. When time runs
 * out, completedSpin starts a one-time DOTween snap to the nearest segment, and the snap's kill
 * callback clears the state and allows the next spin. Between spins, the ring named by spinnerRing
 * turns slowly; after each spin that field moves to the other ring.
 */
using System.Collections.Generic;
using Alrenix.CarMerger;
using DG.Tweening;
using UnityEngine;
using UnityEngine.UI;

public class DoubleSpinnerController : MonoBehaviour
{
    /// <summary>
    /// Set by the first Awake only; a later instance leaves it pointing at the first.
    /// </summary>
    public static DoubleSpinnerController Instance;
    private enum SpinnerRing
    {
        Inner,
        Outer
    };
    /// <summary>
    /// Names the ring for the current spin. When the spin ends it moves to the other ring, so
    /// SnapRotation maps each value to the opposite ring and idle rotation turns the ring that did
    /// not just spin.
    /// </summary>
    private SpinnerRing spinnerRing;
    
    /// <summary>
    /// Multiplier sampled at the spin's elapsed fraction, from 0 at the start to 1 at spinTime,
    /// applied on top of the linear slowdown.
    /// </summary>
    public AnimationCurve spinSpeedFallofCurve;
    public List<Value> innerRingRewards;
    public List<float> outerRingRewards;

    // references
    [Header("Spinner UI References")]
    public Image innerHighlight;
    public Image outerHighlight;
    public RectTransform innerRing;
    public RectTransform innerRingRewardsContainer;
    public RectTransform outerRing;
    public RectTransform outerRingRewardsContainer;

    // settings
    [Header("Spinner Settings")]
    public bool snap = true;
    public float snapRotationTime = 1f;
    public float spinTime = 5f;
    /// <summary>
    /// Degrees per frame at the start of a spin, before the linear falloff and the curve reduce it.
    /// </summary>
    public float spinSpeed = 50f;
    /// <summary>
    /// Degrees added each frame while idle; it is not scaled by frame time.
    /// </summary>
    public float idleRotationSpeed = 2.5f;

    [Header("Segment Settings")]
    public int segmentCount = 8;

    // privates
    private bool isSpinning = false;
    public bool IsSpinning
    {
        get { return isSpinning; }
        set { isSpinning = value; }
    }
    private bool completedSpin = false;
    private bool isSnapping;
    private RectTransform ringToSpin;
    private RectTransform rewardsToSpin;

    /// <summary>
    /// Seconds into the current spin; any overshoot past spinTime is carried into the next spin.
    /// </summary>
    private float currSpinTimer;
    /// <summary>
    /// Tracked spin angle in degrees, kept between -22.5 and 337.5 by the wrap in
    /// UpdateSpinRotation; only this value decides which segment the snap picks.
    /// </summary>
    private float angleRotated;
    /// <summary>
    /// False from a button press until the snap's kill callback; both spin button handlers check
    /// it.
    /// </summary>
    private bool canSpin = true;

    void Awake()
    {
        if (Instance == null)
        {
            Instance = this;
        }
    }

    // show / hide spinner
    public void ShowSpinner()
    {
        GameController.Instance.uiIsOpen = true;
        DOTween.PlayForward("ShowSpinner");
    }

    public void HideSpinner()
    {
        if (isSpinning)
            return;

        GameController.Instance.uiIsOpen = false;
        DOTween.PlayBackwards("ShowSpinner");
    }

    public void PressedSpinButton()
    {
        // canSpin is false from the press until the snap tween is killed, so presses during a
        // spin or its snapping are ignored.
        if (!canSpin)
            return;

        spinnerRing = SpinnerRing.Inner;
        isSpinning = true;
        canSpin = false;
    }

    /// <summary>
    /// Same as PressedSpinButton, but spins the outer ring.
    /// </summary>
    public void PressedBonusSpinButton()
    {
        if (!canSpin)
            return;

        spinnerRing = SpinnerRing.Outer;
        isSpinning = true;
        canSpin = false;
    }

    public void Update()
    {
        if (isSpinning)
        {
            UpdateSpinRotation();
        }
        else if (!isSpinning)
        {
            UpdateIdleRotation();
        }

        // SnapRotation is called every frame while completedSpin is true, but its isSnapping guard
        // lets only the first call start tweens.
        if (completedSpin)
        {
            SnapRotation();
        }

        GetHighlightedSegmentIndex();
    }

    void SnapRotation()
    {
        if (isSnapping)
            return;

        isSnapping = true;

        // spinnerRing was already advanced past the ring that spun, so each case snaps the
        // opposite ring: Inner here means the outer ring has just finished.
        switch (spinnerRing)
        {
            #region Snap Outer Ring
            case SpinnerRing.Inner:
                // The ring and its rewards get the same target, and RotateMode.Fast takes the
                // shortest way there.
                outerRingRewardsContainer.DOLocalRotate(new Vector3(0, 0, GetRoundedRotation()), snapRotationTime, RotateMode.Fast).SetAutoKill();
                // SetAutoKill kills the tween when it completes, so this OnKill resets the spin
                // state once the snap finishes.
                outerRing.DOLocalRotate(new Vector3(0, 0, GetRoundedRotation()), snapRotationTime, RotateMode.Fast).SetAutoKill().OnKill(() =>
                {
                    angleRotated = 0;
                    canSpin = true;
                    completedSpin = false;
                    isSnapping = false;
                });
                break;
            #endregion
            #region Snap Inner Ring
            case SpinnerRing.Outer:
                innerRingRewardsContainer.DOLocalRotate(new Vector3(0, 0, GetRoundedRotation()), snapRotationTime, RotateMode.Fast).SetAutoKill();
                innerRing.DOLocalRotate(new Vector3(0, 0, GetRoundedRotation()), snapRotationTime, RotateMode.Fast).SetAutoKill().OnKill(() =>
                {
                    angleRotated = 0;
                    canSpin = true;
                    completedSpin = false;
                    isSnapping = false;
                });
                break;
            #endregion
        };
    }

    private void UpdateIdleRotation()
    {
        switch (spinnerRing)
        {
            case SpinnerRing.Inner:
                innerRing.Rotate(0, 0, idleRotationSpeed);
                innerRingRewardsContainer.Rotate(0, 0, idleRotationSpeed);
                break;
            case SpinnerRing.Outer:
                outerRing.Rotate(0, 0, idleRotationSpeed);
                outerRingRewardsContainer.Rotate(0, 0, idleRotationSpeed);
                break;
        }
    }

    private void UpdateSpinRotation()
    {
        if (currSpinTimer < spinTime)
        {
            // The ring is chosen on the first frame of a spin and held until the spin ends, when
            // it is set back to null.
            if (ringToSpin == null)
            {
                switch (spinnerRing)
                {
                    case SpinnerRing.Inner:
                        ringToSpin = innerRing;
                        rewardsToSpin = innerRingRewardsContainer;
                        break;
                    case SpinnerRing.Outer:
                        ringToSpin = outerRing;
                        rewardsToSpin = outerRingRewardsContainer;
                        break;
                }
                // The spin counts on from the ring's own angle, so the snap goes to the segment shown.
                angleRotated = ringToSpin.localEulerAngles.z;
            }

            // Speed falls linearly from spinSpeed to 0 over spinTime and is then scaled by the
            // curve. With spinSpeed 50 and spinTime 5, at 2 s the linear part is 50 - 2 × 10 = 30
            // degrees, times the curve's value at 0.4.
            float rotAmount = Mathf.Clamp(spinSpeed - (currSpinTimer * (spinSpeed / spinTime)), 0, spinSpeed) * spinSpeedFallofCurve.Evaluate(currSpinTimer / spinTime);
            angleRotated += rotAmount;
            // 22.5 is half a 45-degree segment. An angle above 337.5 rounds to the segment at 0,
            // so it is wrapped to just below 0; for example, 350 becomes -10.
            if (angleRotated + 22.5f > 360)
                angleRotated -= 360;

            ringToSpin.Rotate(0, 0, rotAmount);
            rewardsToSpin.Rotate(0, 0, rotAmount);

            currSpinTimer += Time.deltaTime;
        }
        else
        {
            completedSpin = true;
            ringToSpin = null;
            isSpinning = false;
            canSpin = false;
            // Carries the overshoot forward: a spin ending at 5.02 s with spinTime 5 starts the
            // next spin at 0.02 s.
            currSpinTimer -= spinTime;
            // Advances to the other ring. From Outer it steps past the enum's last value, and the
            // check below wraps it back to Inner.
            spinnerRing++;

            if (spinnerRing > SpinnerRing.Outer)
            {
                spinnerRing = SpinnerRing.Inner;
            }
        }
    }

    int GetHighlightedSegmentIndex()
    {
        // Rounds the angle to the nearest of eight 45-degree segments. For example, 100 → 145/45 =
        // 3.22 → 3, minus 1 = index 2; -10 → 0.78 → 1 → 0; 337 → 8.49 → 8 → 7.
        return Mathf.Clamp(Mathf.RoundToInt((angleRotated + 45) / 45) - 1, 0, 7);
    }

    float GetRoundedRotation()
    {
        // Converts the segment index to degrees, and angles above 180 become negative, keeping the
        // result within -180..180; for example, index 5 → 225 → -135.
        float rotation = GetHighlightedSegmentIndex() * 45;
        if (rotation < 0)
        {
            rotation += 360;
        }
        if (rotation > 180)
        {
            rotation -= 360;
        }
        return rotation;
    }

    public void SetInnerRingRewards()
    {
    }

    public void SetOuterRingRewards()
    {
    }
}
