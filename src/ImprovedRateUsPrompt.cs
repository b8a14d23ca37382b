/*
 * Shows an in-game rate prompt, with its state kept in PlayerPrefs across sessions. RequestRateUs
 * shows the prompt when canRequest is set; otherwise it counts the request and turns canRequest
 * back on after tryCount of them. Any answer hides the prompt and resets the count. Never, and
 * Rate when a network is reachable, mark the prompt as shown, so later Awakes destroy the object.
 */
using DG.Tweening;
using I2.Loc;
using TMPro;
using UnityEngine;
using UnityEngine.UI;
using UnityEngine.Networking;

public class ImprovedRateUsPrompt : MonoBehaviour
{
    public static ImprovedRateUsPrompt Instance;

    [Header("Debug")]
    public bool clearRateUsPlayerPrefs;

    [Header("UI References")]
    public Button rateButton;
    public TextMeshProUGUI thankYouText;

    [Header("Settings")]
    [Tooltip("Amount of attempts needed to show the prompt again when the player pressed later")]
    public int tryCount = 3;

    bool canRequest = false;
    bool isActive = false;

    void Awake()
    {
        if (clearRateUsPlayerPrefs)
        {
            PlayerPrefs.DeleteKey("RateUs_Shown");
            PlayerPrefs.DeleteKey("RateUs_TryCount");
            PlayerPrefs.DeleteKey("RateUs_FeedbackSend");
            PlayerPrefs.DeleteKey("RateUs_CanRequest");
            PlayerPrefs.DeleteKey("rateUsEnabled");
        }

        // The object is removed for good once the prompt has been shown, or when the rateUsEnabled
        // key, which RateUs also writes, is 0.
        if (PlayerPrefs.GetInt("RateUs_Shown", 0) == 1 || PlayerPrefs.GetInt("rateUsEnabled", 1) == 0)
            Destroy(gameObject);

        if(Instance == null)
        {
            Instance = this;
        }

        // A missing key reads as 1, so the first request shows the prompt.
        canRequest = PlayerPrefs.GetInt("RateUs_CanRequest", 1) != 0;

        if (gameObject.activeSelf)
            gameObject.SetActive(false);
    }

    public void RequestRateUs ()
    {
        if (Instance == null)
            return;

        if(!canRequest)
        {
            // With tryCount 3, after a Later the first two requests store 1 and 2; the third
            // stores 3 and sets canRequest, and the fourth shows the prompt.
            int _tryCount = PlayerPrefs.GetInt("RateUs_TryCount", 0) + 1;

            PlayerPrefs.SetInt("RateUs_TryCount", _tryCount);
            if (PlayerPrefs.GetInt("RateUs_FeedbackSend", 0) == 0 && _tryCount >= tryCount)
            {
                PlayerPrefs.SetInt("RateUs_CanRequest", 1);
                canRequest = true;
            }
            
            PlayerPrefs.Save();

            return;
        }

        ShowRateUsPrompt();
    }

    void ShowRateUsPrompt()
    {
        isActive = true;
        gameObject.SetActive(true);
        DOTween.PlayForward("ShowRateUs");
    }

    void HideRateUsPrompt()
    {
        isActive = false;
        canRequest = false;
        PlayerPrefs.SetInt("RateUs_CanRequest", 0);
        PlayerPrefs.SetInt("RateUs_TryCount", 0);
        PlayerPrefs.Save();
        // The 1 s delay lets the thank-you text show before both animations reverse.
        Invoke("DelayedHide", 1);
    }

    void DelayedHide()
    {
        HideThankYou();
        DOTween.PlayBackwards("ShowRateUs");
    }

    public void PressedNever ()
    {
        if (!isActive)
            return;

        ShowThankYou("Thank you for your time!");

        PlayerPrefs.SetInt("RateUs_Shown", 1);
        PlayerPrefs.Save();
        // Destroyed at 1.25 s, after DelayedHide has run at 1 s.
        Destroy (gameObject, 1.25f);

        HideRateUsPrompt();
    }

    public void PressedLater()
    {
        if (!isActive)
            return;

        ShowThankYou("Thank you for your time!");
        HideRateUsPrompt();
    }

    public void PressedRateUs()
    {
        if (!isActive)
            return;

        Application.OpenURL("market://details?id=" + Application.identifier);

        // Offline, the press counts like Later, so the prompt comes back after more requests.
        if(HasInternetConnection())
        {
            PlayerPrefs.SetInt("RateUs_Shown", 1);
            PlayerPrefs.Save();
            Destroy (gameObject, 1.25f);
        }

        ShowThankYou("Thank you for rating us!");
        HideRateUsPrompt();
    }

    void ShowThankYou(string _msg)
    {
        // The message is a localization term, looked up for the current language.
        _msg = LocalizationManager.GetTermTranslation (_msg);
        thankYouText.text = _msg;
        DOTween.PlayForward("RateUsThankYou");
    }

    void HideThankYou ()
    {
        DOTween.PlayBackwards("RateUsThankYou");
    }

    bool HasInternetConnection ()
    {
        if (Application.internetReachability == NetworkReachability.NotReachable)
        {
            return false;
        }

        return true;
    }
}
