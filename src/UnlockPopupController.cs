/*
 * Shows a popup for a newly unlocked item, or an area postcard when _area is true. Awake hides the
 * popup at start. Awake shows the area postcard at once when the area is still locked, the highest
 * car level has reached unlockCarLevel and the player is in the PrestigeMode cohort. When an
 * ordinary unlock lands exactly on unlockCarLevel, newArea is set, so a later ShowAreaUnlock call
 * can follow it with the area postcard.
 */
using UnityEngine;
using DG.Tweening;
using UnityEngine.UI;
using Alrenix;

public class UnlockPopupController : MonoBehaviour
{
    public static UnlockPopupController Instance;

    [SerializeField]
    private DOTweenAnimation bgAnim;
    [SerializeField]
    private Image unlockedObject;
    [SerializeField]
    private GameObject postCardObject;

    bool newArea = false;

    private void Awake()
    {
        if (Instance == null)
        {
            Instance = this;
        }
        // Starts hidden; ShowUnlockObject activates it again.
        gameObject.SetActive(false);
        postCardObject.SetActive(false);
        if (!GameController.Instance.areaUnlocked && GameController.Instance.GetHighestCarLevel() >= GameController.Instance.unlockCarLevel)
        {
            // Players outside the PrestigeMode cohort never get the area popup from here.
            if(!VoodooSauce.IsPlayerPartOfCohort("PrestigeMode"))
            {
                return;
            }
            // Passing true for _showAfterUnlockCar keeps ShowUnlockObject from queuing a second
            // area popup.
            ShowUnlockObject(GameController.Instance.unlockArea, true, true);
            LevelManager.Instance.UpdateUnlockRequirements();
        }
    }

    public void ShowUnlockObject(Sprite _objectToUnlock, bool _showAfterUnlockCar = false, bool _area = false)
    {
        if (FoldoutMenu.Instance != null)
        {
            FoldoutMenu.Instance.DeactivateFoldout();
        }
        if (!_area)
        {
            postCardObject.SetActive(false);
            unlockedObject.gameObject.SetActive(true);
        }
        else
        {
            // Setting areaUnlocked also stops Awake from reshowing the postcard and skips the
            // newArea branch below.
            GameController.Instance.areaUnlocked = true;
            postCardObject.SetActive(true);
            unlockedObject.gameObject.SetActive(false);
        }

        GameController.Instance.uiIsOpen = true;
        AudioController.Play("sfx_unlock");
        gameObject.SetActive(true);
        bgAnim.DOPlayForwardAllById("Unlock");

        if (!_area)
        {
            unlockedObject.sprite = _objectToUnlock;
        }
        else
        {
            postCardObject.GetComponent<Image>().sprite = _objectToUnlock;
        }
        LevelManager.Instance.UpdateUnlockRequirements();
        // Only an unlock at exactly unlockCarLevel queues the area. For example, with
        // unlockCarLevel 5, a highest level of 5 sets newArea, while 6 does not.
        if(GameController.Instance.GetHighestCarLevel () == GameController.Instance.unlockCarLevel && !_showAfterUnlockCar && !GameController.Instance.areaUnlocked)
        {
            if(!VoodooSauce.IsPlayerPartOfCohort("PrestigeMode"))
            {
                return;
            }
            newArea = true;
        }
    }

    public void HideUnlockPopup()
    {
        GameController.Instance.uiIsOpen = false;
        AudioController.Play("sfx_button");
        if (FoldoutMenu.Instance != null)
        {
            FoldoutMenu.Instance.ActivateFoldout();
        }
        // Only plays the animation backwards; the object itself is not disabled here.
        bgAnim.DOPlayBackwardsAllById("Unlock");
    }

    public void ShowAreaUnlock()
    {
        if(!VoodooSauce.IsPlayerPartOfCohort("PrestigeMode"))
        {
            return;
        }
        if(!newArea)
        {
            return;
        }
        Sprite toUnlock = GameController.Instance.unlockArea;
        // The flag is cleared before the null check, so a missing sprite drops the queued popup
        // instead of retrying it.
        newArea = false;
        if (toUnlock == null)
        {
            return;
        }
        postCardObject.SetActive(true);
        unlockedObject.gameObject.SetActive(false);
        LevelManager.Instance.UpdateUnlockRequirements();
        ShowUnlockObject(toUnlock, false, true);
    }
}
