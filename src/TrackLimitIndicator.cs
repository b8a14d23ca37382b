using DG.Tweening;
using TMPro;
using UnityEngine;
using UnityEngine.UI;

/// <summary>
/// Shows one arrow per allowed car on the track, fills one arrow per racing car, and runs the bonus
/// earnings sign with its full-track effects.
/// </summary>
public class TrackLimitIndicator : MonoBehaviour
{
    public static TrackLimitIndicator Instance;
    [SerializeField]
    private RectTransform verticalLayout;
    [SerializeField]
    private Sprite arrowFill;
    [SerializeField]
    private Sprite arrowEmpty;
    [SerializeField]
    private GameObject arrowHolder;
    [SerializeField]
    private Image[] arrows;

    [Header("Bonus Earnings Sign")]
    [SerializeField]
    private Image bonusEarningsSign;
    [SerializeField]
    private TextMeshProUGUI signText;

    [SerializeField]
    private GameObject fullTrackObject;
    [SerializeField]
    private GameObject noFullTrackObject;

    private int filledArrows = 0;
    private bool fullTrack = false;

    public bool FullTrack
    {
        get
        {
            return fullTrack;
        }
    }

    private void Awake()
    {
        if (Instance == null)
        {
            Instance = this;
        }

        // All arrows start hidden; InitArrows and EnableArrow turn them on from the end of the
        // array.
        for (int i = 0; i < arrows.Length; i++)
        {
            arrows[i].gameObject.SetActive(false);
        }
        bonusEarningsSign.gameObject.SetActive(false);
    }

    /// <summary>
    /// Sets up the bonus earnings sign based upon how many active arrows given
    /// </summary>
    public void InitArrows()
    {
        int enabledAmount = 0;
        // Turns on MaxCarsOnTrack arrows, starting from the last one. It never turns any off, so
        // lowering the limit leaves extra arrows showing.
        for (int i = arrows.Length - 1; i >= 0; i--)
        {
            if (enabledAmount > RaceController.Instance.MaxCarsOnTrack - 1)
            {
                break;
            }
            arrows[i].gameObject.SetActive(true);
            enabledAmount++;
        }

        // With six or more arrows the tall layout would stretch them out of shape, so the fixed
        // aspect ratio is turned off.
        if (GetActiveArrowLength() >= 6)
        {
            DisablePreserveAspect();
        }

        // The sign only shows once two or more cars are allowed, and it is not hidden again after
        // that.
        if (GetActiveArrowLength() >= 2)
        {
            bonusEarningsSign.gameObject.SetActive(true);
        }

        SetVerticalLayoutHeight();

        // Below level 11 the full-track state is always cleared, so the full-track effects cannot
        // start early.
        if (GameController.Instance.CurrLevel < 11)
        {
            fullTrack = false;
        }

        HandleSignChange(true);
    }

    /// <summary>
    /// Enables another arrow based upon current track limit used alongside the initialization as well
    /// </summary>
    public void EnableArrow()
    {
        // Assumes there is still a hidden arrow. With all arrows shown, the index is -1 and this
        // throws.
        arrows[GetFirstInactiveArrowIndex()].gameObject.SetActive(true);

        if (GetActiveArrowLength() >= 6)
        {
            DisablePreserveAspect();
        }

        if (GetActiveArrowLength() >= 2)
        {
            bonusEarningsSign.gameObject.SetActive(true);
        }

        fullTrack = false;
        HandleSignChange(true);
    }

    /// <summary>
    /// Sets the bonus earnings sign fitting size
    /// </summary>
    public void SetVerticalLayoutHeight()
    {
        // Height grows 30 units for each arrow past two. For example, 4 arrows give 125 + 60 =
        // 185.
        verticalLayout.sizeDelta = new Vector2(41.31f, 125f + 30f * (GetActiveArrowLength() - 2));
        // The sign moves up 0.155 for each active arrow.
        bonusEarningsSign.rectTransform.localPosition = new Vector2(-2.2f, 0.155f * GetActiveArrowLength());
    }

    /// <summary>
    /// Fills an arrow if there is one active and empty
    /// </summary>
    public void EnableFillArrowSprite()
    {
        int firstEmptyIndex = GetFirstEmptyArrow();
        if (firstEmptyIndex < 0)
        {
            return;
        }
        filledArrows++;

        arrows[firstEmptyIndex].GetComponent<DOTweenAnimation>().DORestartById("ArrowFill");
        arrows[firstEmptyIndex].sprite = arrowFill;

        // The track counts as full only when every active arrow is filled and there are at least
        // two arrows.
        fullTrack = GetFilledArrowCount() == GetActiveArrowLength() && GetActiveArrowLength() >= 2;
        HandleSignChange(true);
    }

    /// <summary>
    /// Disables a filled arrow when a vehicle has left the track
    /// </summary>
    public void DisableFillArrowSprite()
    {
        int firstFillIndex = GetFirstFillArrow();
        if (firstFillIndex < 0)
        {
            return;
        }
        filledArrows--;

        arrows[firstFillIndex].GetComponent<DOTweenAnimation>().DORestartById("ArrowFill");
        arrows[firstFillIndex].sprite = arrowEmpty;

        fullTrack = false;
        HandleSignChange(false);
    }

    /// <summary>
    /// Handles the bonus earning sign change based upon animation and extra effects that play
    /// </summary>
    private void HandleSignChange(bool _addCar = true)
    {
        //Enable appropriate animation
        if (bonusEarningsSign.GetComponent<DOTweenAnimation>())
        {
            if (_addCar)
            {
                bonusEarningsSign.GetComponent<DOTweenAnimation>().DORestartById("AddedCarToTrack");
            }
            else if (!_addCar)
            {
                bonusEarningsSign.GetComponent<DOTweenAnimation>().DORestartById("RemovedCarFromTrack");
            }
        }

        //Activate extra effects
        if (FullTrack)
        {
            AudioController.Play("sfx_open_gift");
            // Needs a ParticleSystem under the sign, or this throws.
            bonusEarningsSign.GetComponentInChildren<ParticleSystem>(true).Play();
            fullTrackObject.GetComponentInChildren<DOTweenAnimation>(true).DORestartById("FullTrackText");
            bonusEarningsSign.GetComponent<DOTweenAnimation>().DOPlayForwardById("FullTrackColor");
            // Only one of the full-track and normal objects is shown at a time.
            fullTrackObject.SetActive(true);
            noFullTrackObject.SetActive(false);
        }
        else
        {
            bonusEarningsSign.GetComponentInChildren<ParticleSystem>(true).Stop();
            fullTrackObject.SetActive(false);
            noFullTrackObject.SetActive(true);
            bonusEarningsSign.GetComponent<DOTweenAnimation>().DOPlayBackwardsById("FullTrackColor");
        }
        signText.text = GetFilledArrowCount() + "/" + GetActiveArrowLength();
    }

    /// <summary>
    /// Called when the car limit is reached
    /// Passes an animation to this sign
    /// </summary>
    public void TrackLimitReached()
    {
        for (int i = 0; i < arrows.Length; i++)
        {
            arrows[i].GetComponent<DOTweenAnimation>().DORestartById("ArrowWrong");
        }
    }

    /// <summary>
    /// Disables preserve aspect on all currently active arrows
    /// </summary>
    private void DisablePreserveAspect()
    {
        for (int i = 0; i < arrows.Length; i++)
        {
            if (arrows[i].gameObject.activeSelf)
            {
                arrows[i].preserveAspect = false;
            }
        }
    }

    #region Helper Methods

    /// <summary>
    /// Gets the amount of currently active arrows
    /// </summary>
    private int GetActiveArrowLength()
    {
        int number = 0;
        for (int i = arrows.Length - 1; i >= 0; i--)
        {
            if (arrows[i].gameObject.activeSelf)
            {
                number++;
            }
        }
        return number;
    }

    /// <summary>
    /// Gets the first active arrows index
    /// </summary>
    private int GetFirstActiveArrowIndex()
    {
        for (int i = arrows.Length - 1; i >= 0; i--)
        {
            if (arrows[i].gameObject.activeSelf)
            {
                return i;
            }
        }
        return -1;
    }

    /// <summary>
    /// Gets the index of the arrow that is currently not active
    /// </summary>
    private int GetFirstInactiveArrowIndex()
    {
        for (int i = arrows.Length - 1; i >= 0; i--)
        {
            if (!arrows[i].gameObject.activeSelf)
            {
                return i;
            }
        }
        return -1;
    }

    /// <summary>
    /// Gets the index of the arrow that is empty and active
    /// </summary>
    private int GetFirstEmptyArrow()
    {
        // Searches from the end so arrows fill in the same order they were turned on.
        for (int i = arrows.Length - 1; i >= 0; i--)
        {
            if (!arrows[i].gameObject.activeSelf)
            {
                continue;
            }

            //Check if empty sprite
            if (arrows[i].sprite != arrowFill)
            {
                return i;
            }
        }
        return -1;
    }

    /// <summary>
    /// Gets the index of the first filled and active arrow
    /// </summary>
    private int GetFirstFillArrow()
    {
        // Searches from the start, so arrows empty from the opposite end to the one they filled
        // from.
        for (int i = 0; i < arrows.Length; i++)
        {
            if (!arrows[i].gameObject.activeSelf)
            {
                continue;
            }

            //Check if full sprite
            if (arrows[i].sprite == arrowFill)
            {
                return i;
            }
        }
        return -1;
    }

    /// <summary>
    /// Gets the amount of currently active and filled arrows
    /// </summary>
    private int GetFilledArrowCount()
    {
        int count = 0;
        for (int i = 0; i < arrows.Length; i++)
        {
            if (!arrows[i].gameObject.activeSelf)
            {
                continue;
            }

            //Check if full sprite
            if (arrows[i].sprite == arrowFill)
            {
                count++;
            }
        }

        return count;
    }

    #endregion
}
