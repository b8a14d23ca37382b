/*
 * Runs a first-time tutorial as a stage machine that Update polls every frame: buy cars, merge,
 * send a car racing, then recall it. Start begins the buy step only for players who have not
 * finished it, in the "Main" scene, when no VoodooTest instance exists. Otherwise it disables the
 * object at once. Each Hide method plays its pointer animation backwards, logs a GameAnalytics
 * funnel event and usually shows the next step, which sets tutStage. The recall step ends the
 * tutorial by marking WatchedTutorial as 1 and disabling the object.
 */
using UnityEngine;
using DG.Tweening;
using GameAnalyticsSDK;

public class TutorialController : MonoBehaviour
{
    /// <summary>
    /// Set by the first instance to reach Awake; any later instance leaves it unchanged.
    /// </summary>
    public static TutorialController Instance;

    [SerializeField]
    private DOTweenAnimation buyTutorial;
    [SerializeField]
    private DOTweenAnimation mergeTutorial;
    [SerializeField]
    private DOTweenAnimation raceTutorial;
    [SerializeField]
    private DOTweenAnimation recallTutorial;

    /// <summary>
    /// Drives the switch in Update and defaults to Buy, the enum's first member, unless set in the
    /// Inspector.
    /// </summary>
    public TutorialStage tutStage;
    public TutorialStage TutStage { get { return tutStage; } }

    /// <summary>
    /// shownRecall is true while the recall pointer is visible. shownRace starts true and is
    /// cleared by HideRaceTutorial, so that hide runs once even though the stage stays Race.
    /// </summary>
    bool shownRecall = false;
    bool shownRace = true;

    string TutorialSceneName = "Main";

    private void Awake()
    {
        if (Instance == null)
        {
            Instance = this;
        }
    }

    private void Start()
    {
        // Every path other than the buy step goes through DeactivateTutorial, which also stores
        // WatchedTutorial as 1.
        if (GameController.Instance.WatchedTutorial == 0 && VoodooTest.Instance == null)
        {
            if (gameObject.scene.name == TutorialSceneName)
            {
                ShowBuyTutorial();
            }
            else
            {
                DeactivateTutorial();
            }
        }
        else
        {
            DeactivateTutorial();
        }
    }

    private void Update()
    {
        switch (tutStage)
        {
            case TutorialStage.Buy:
                if (GameController.Instance.CarsOwned >= 2)
                {
                    HideBuyTutorial();
                }
                break;

            case TutorialStage.Merge:
                // Hides the buy button on every frame of the merge step. HideRecallTutorial turns
                // it back on.
                if(GameController.Instance.buyButton.activeSelf)
                    GameController.Instance.buyButton.SetActive(false);
                if (GameController.Instance.CheckCarUnlocked(1))
                {
                    HideMergeTutorial();
                }
                break;

            // Both checks run each frame. Once currency is pending, the stage switches to Recall,
            // even if the race pointer has not yet been hidden.
            case TutorialStage.Race:
                if (RaceController.Instance.CurrCarsOnTrack >= 1 && shownRace)
                {
                    HideRaceTutorial();
                }
                if (GameController.Instance.CurrencyToAdd > 0 && !shownRecall)
                {
                    ShowRecallTutorial();
                }  
                break;

            case TutorialStage.Recall:
                // The recall step finishes only when no cars remain on the track.
                if (RaceController.Instance.CurrCarsOnTrack == 0 && shownRecall)
                {
                    HideRecallTutorial();
                }
                break;
        }
    }

    private void ShowBuyTutorial()
    {
        buyTutorial.DOPlayForward();
    }

    private void HideBuyTutorial()
    {
        GameAnalytics.NewDesignEvent("FTUE:Funnel:BuyCarsCompleted");
        buyTutorial.DOPlayBackwards();
        ShowMergeTutorial();
    }
    
    private void ShowMergeTutorial()
    {
        tutStage = TutorialStage.Merge;
        mergeTutorial.DOPlayForward();
    }

    public void RestartMergeTutorial()
    {
        // Public so other code can replay the tweens tagged "ShowMerge".
        mergeTutorial.DORestartAllById("ShowMerge");
    }

    private void HideMergeTutorial()
    {
        GameAnalytics.NewDesignEvent("FTUE:Funnel:MergeCarCompleted");
        mergeTutorial.DOPlayBackwards();
        ShowRaceTutorial();
    }

    private void ShowRaceTutorial()
    {
        tutStage = TutorialStage.Race;
        // Moves the race pointer over the first parking spot holding a car. GetFirstSpotWithCar
        // must return a spot here.
        raceTutorial.transform.position = ParkingController.Instance.GetFirstSpotWithCar().transform.position;
        raceTutorial.DOPlayForward();
    }

    public void RestartRaceTutorial()
    {
        raceTutorial.DORestartAllById("ShowRace");
    }

    private void HideRaceTutorial()
    {
        shownRace = false;
        GameAnalytics.NewDesignEvent("FTUE:Funnel:RaceCarCompleted");
        raceTutorial.DOPlayBackwards();
    }

    private void ShowRecallTutorial()
    {
        shownRecall = true;
        tutStage = TutorialStage.Recall;
        // Places the recall pointer on the parking spot of the first active racer.
        recallTutorial.transform.position = RaceController.Instance.GetFirstActiveRacer().CurrParkingSpot.gameObject.transform.position;
        recallTutorial.DOPlayForward();
    }

    private void HideRecallTutorial()
    {
        GameController.Instance.buyButton.SetActive(true);
        shownRecall = false;
        GameAnalytics.NewDesignEvent("FTUE:Funnel:RecallCarCompleted");
        recallTutorial.DOPlayBackwards();
        // The 0.5 second delay lets the backwards animation play before the object is disabled.
        Invoke("DeactivateTutorial", 0.5f);
        GameController.Instance.WatchedTutorial = 1;
        GameAnalytics.NewDesignEvent("FTUE:Funnel:CompletedTutorial");
    }

    private void DeactivateTutorial()
    {
        tutStage = TutorialStage.Free;
        // Disabling the object stops Update, so the Free stage is never handled in the switch.
        gameObject.SetActive(false);
        GameController.Instance.WatchedTutorial = 1;
    }

    public enum TutorialStage
    {
        Buy,
        Merge,
        Race,
        Recall,
        Free
    }
}
