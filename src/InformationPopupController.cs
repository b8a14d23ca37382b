/*
 * Shows a localized notice and hides it again. Awake parks the object off-screen at x = 10.
 * ShowNotification moves it to the origin, looks up the text as a localization term and restarts
 * the ShowNotification tween. HideNotification plays that tween backwards and clears IsActive one
 * second later through DisableObject.
 */
using DG.Tweening;
using I2.Loc;
using TMPro;
using UnityEngine;

public class InformationPopupController : MonoBehaviour
{
    /// <summary>
    /// Only the first instance to wake is registered.
    /// </summary>
    public static InformationPopupController Instance;

    [SerializeField]
    private TextMeshProUGUI notificationText;
    private bool isActive;
    public bool IsActive
    {
        get { return isActive; }
        set { isActive = value; }
    }

    private bool calledDelay;

    private void Awake()
    {
        if(Instance == null)
        {
            Instance = this;
        }

        transform.position = Vector3.right * 10;
    }

    public void ShowNotification(string _text)
    {
        transform.position = Vector3.zero;
        AudioController.Play("sfx_cancel");
        // A hide still pending from the last notice must not close this one.
        CancelInvoke("DisableObject");
        isActive = true;
        notificationText.text = LocalizationManager.GetTermTranslation(_text);
        GetComponent<DOTweenAnimation>().DORestartAllById("ShowNotification");
    }

    public void HideNotification()
    {
        GetComponent<DOTweenAnimation>().DOPlayBackwardsById("ShowNotification");

        Invoke("DisableObject", 1);
    }

    private void DisableObject()
    {
        isActive = false;
    }

}
