/*
 * Runs a single parking slot on the merge board: it tracks its car, pulls that car back into
 * place, and handles hover tint and recall. Claim stores the car, marks the spot taken and layers
 * the car's sprites by the slot's row. Release clears both the spot and the car's link back to it.
 * While the car is parked, Update resets its target to this slot whenever it has drifted.
 * RecallCar takes a racing car off the track, but only after ShowRecallCanvas has enabled recall.
 */
using UnityEngine;
using DG.Tweening;

public class ParkingSpot : MonoBehaviour
{
    [SerializeField]
    private SpriteRenderer hoverSprite;
    [SerializeField]
    public SpriteRenderer occupiedSprite;
    [SerializeField]
    private CanvasGroup recallCanvas;
    [SerializeField]
    private Color hoverColor;

    /// <summary>
    /// Set by ShowRecallCanvas and cleared by HideRecallCanvas. RecallCar does nothing while it is
    /// false.
    /// </summary>
    private bool canRecall = false;

    [SerializeField]
    public DOTweenAnimation parkingSign;
    private int parkingIndex = 0;

    private bool isTaken = false;

    private Car currCar;

    void Awake()
    {
        HideHoverSprite();
    }

    // Update is called once per frame
    void Update()
    {
        // Only a parked car that is neither dragged nor racing and is more than 0.05 units away is
        // given a new target. Its sprite scale is also reset to the slot scale plus 0.3.
        if (currCar != null && Vector3.Distance(CurrCar.gameObject.transform.position, transform.position) > 0.05f && !currCar.IsDragging && !currCar.IsRacing)
        {
            // The target sits 0.1 above the slot and 0.1 toward the camera on z.
            currCar.targetPos = transform.position + (Vector3.forward * -0.1f + Vector3.up * 0.1f);
            CurrCar.SR.transform.localScale = new Vector3(transform.localScale.x + 0.3f, transform.localScale.y + 0.3f);
        }
    }

    public int ParkingIndex
    {
        get
        {
            return parkingIndex;
        }

        set
        {
            parkingIndex = value;
        }
    }

    public bool IsTaken
    {
        get
        {
            return isTaken;
        }

        // Setting true shows the isometric sprite for currCar's level, so currCar must be assigned
        // first, as Claim does. Setting false only clears the sprite.
        set
        {
            isTaken = value;
            if (value)
            {
                occupiedSprite.sprite = GameController.Instance.GetIsoSprite(currCar.CarLevel);
            }
            else
            {
                occupiedSprite.sprite = null;
            }
        }
    }

    public Car CurrCar
    {
        get
        {
            return currCar;
        }

        set
        {
            currCar = value;
        }
    }

    public void Claim(Car _car)
    {
        currCar = _car;
        IsTaken = true;
        HideHoverSprite();

        // Slots scaled to exactly 0.75 raise the car sprite by 0.07. All other slots use 0.105.
        if (transform.localScale == Vector3.one * 0.75f)
        {
            _car.SR.transform.localPosition = new Vector3(_car.SR.transform.localPosition.x, 0.07f);
        }
        else
        {
            _car.SR.transform.localPosition = new Vector3(_car.SR.transform.localPosition.x, 0.105f);
        }
        _car.SR.transform.DOScale(transform.localScale.x + 0.3f, 0.125f).SetAutoKill(true);
        // Sorting follows the row order. A row at sibling index 2 gives the car 7, the gift wrap 8
        // and the occupied sprite 6.
        _car.SR.sortingOrder = 4 + transform.parent.GetSiblingIndex() + 1;
        _car.giftWrapping.sortingOrder = _car.SR.sortingOrder + 1;
        occupiedSprite.sortingOrder = _car.SR.sortingOrder - 1;
    }

    public void Release(Car _car)
    {
        // A null car returns before anything changes, so the spot keeps its state.
        if (!_car)
            return;

        currCar = null;
        IsTaken = false;
        _car.CurrParkingSpot = null;
        HideHoverSprite();
    }

    public void RecallCar()
    {
        if(!canRecall)
        {
            return;
        }

        // While the tutorial is active, recall is refused except at its Recall stage.
        if(TutorialController.Instance.gameObject.activeSelf && TutorialController.Instance.tutStage != TutorialController.TutorialStage.Recall)
        {
            InformationPopupController.Instance.ShowNotification("Wait for the car to finish");
            return;
        }

        HideRecallCanvas();

        // Removes this car's income per lap from the lap total, using the car's level before any
        // of its state is reset.
        GameController.Instance.CurrencyPerLap -= GameController.Instance.GetIncomePerLap(currCar.CarLevel);

        currCar.IsRacing = false;
        currCar.WasRacing = false;

        // Resets the car to race point 0 and removes it from the race. Both tweens are then
        // killed, and raceTween is cleared.
        currCar.CurrRacePoint = 0;

        RaceController.Instance.RemoveRacer(currCar);

        CurrCar.startTween.Kill();
        currCar.raceTween.Kill();
        currCar.raceTween = null;
    }

    public void ShowHoverSprite()
    {
        // Plays the hover animation on child 0 and tints the car, unless it is being dragged.
        transform.GetChild(0).GetComponent<DOTweenAnimation>().DOPlayForward();
        if (currCar && !currCar.IsDragging)
        {
            currCar.GetComponentInChildren<SpriteRenderer>().color = hoverColor;
        }
    }

    public void HideHoverSprite()
    {
        transform.GetChild(0).GetComponent<DOTweenAnimation>().DOPlayBackwards();
        if (currCar && !currCar.IsDragging)
        {
            currCar.GetComponentInChildren<SpriteRenderer>().color = Color.white;
        }
    }

    public void ShowRecallCanvas()
    {
        canRecall = true;
        recallCanvas.gameObject.SetActive(true);
        recallCanvas.GetComponent<DOTweenAnimation>().DOPlayForward();
    }
    
    public void HideRecallCanvas()
    {
        canRecall = false;
        recallCanvas.GetComponent<DOTweenAnimation>().DOPlayBackwards();
    }

    public void HighlightCurrentCar()
    {
        currCar.GetComponent<DOTweenAnimation>().DORestartById("Highlight");
        currCar.HighlightCar();
    }
}
