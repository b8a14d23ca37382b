/*
 * Drives a settings foldout menu. It opens and closes the menu with DOTween animations by id,
 * enables purchase buttons by premium state, toggles sound effects stored under the PlayerPrefs
 * key SFX, and chooses the interface language through LocalizationManager. A language is picked by
 * index 0–9, which GetLanguageId and PressedLanguage map to and from codes; the same index selects
 * a button sprite and a label text. Most button handlers do nothing while the menu is hidden, and
 * the language submenu closes whenever the menu closes. Awake applies the saved language through
 * PressedLanguage, using fromAwake to get past its guards.
 */
using DG.Tweening;
using GameAnalyticsSDK;
using I2.Loc;
using TMPro;
using UnityEngine;
using UnityEngine.SceneManagement;
using UnityEngine.UI;

public class FoldoutMenu : MonoBehaviour
{
    public static FoldoutMenu Instance;
    public DOTweenAnimation bgAnim;
    public Image[] checkMarks;
    public Button[] premiumButtons;
    /// <summary>
    /// Whether the menu is open; the menu button handlers check it.
    /// </summary>
    bool isVisible = false;
    /// <summary>
    /// True only during Awake, so PressedLanguage runs with the language submenu closed and without
    /// a click sound.
    /// </summary>
    bool fromAwake = true;
    public GameObject iosUI;
    public GameObject androidUI;

    [Header("Language Foldout")]
    public Sprite activeLanguageButton;
    public Sprite inactiveLanguageButton;
    public GameObject languageFoldoutParent;
    public Image[] languageButtons;
    public TextMeshProUGUI[] languageButton;
    public string[] languageTexts;
    bool languageFoldoutVisible = false;
    /// <summary>
    /// Index of the language button drawn as active; it is reset to the inactive sprite on the next
    /// choice.
    /// </summary>
    int prevIndex = 0;

    [Header("SFX Buttons")]
    public Image[] sfxButtons;
    public Sprite inactiveSFX;
    public Sprite activeSFX;

    void Awake()
    {
        if (Instance == null)
        {
            Instance = this;
        }

        // The Android layout is shown and the iOS one hidden on every platform.
        iosUI.gameObject.SetActive(false);
        androidUI.gameObject.SetActive(true);

        // Maps the current code to an index and applies it, which marks that language's button and
        // sets the labels; unknown codes fall back to English.
        PressedLanguage(GetLanguageId(LocalizationManager.CurrentLanguageCode));
        fromAwake = false;

        // Mute state is reapplied on each scene load; OnDestroy removes the handler.
        SceneManager.sceneLoaded += OnSceneLoaded;
    }

    void OnDestroy()
    {
        SceneManager.sceneLoaded -= OnSceneLoaded;
    }

    public void OnSceneLoaded (Scene scene, LoadSceneMode mode)
    {
        // Only the muted state is reapplied. A missing key reads as 1 (sound on) and leaves the
        // buttons and audio as they are.
        if (PlayerPrefs.GetInt("SFX", 1) == 0)
        {
            for (int i = 0; i < sfxButtons.Length; i++)
            {
                sfxButtons[i].sprite = inactiveSFX;
            }
            AudioController.MuteSound(true);
        }
    }
    
    #region Show / Hide Foldout
    void ShowFoldout()
    {
        GameController.Instance.uiIsOpen = true;
        AudioController.Play("sfx_button");
        bgAnim.gameObject.SetActive(true);
        isVisible = true;
        bgAnim.DOPlayForwardAllById("ShowFoldoutMenu");

        // Premium players see the purchase buttons disabled and ticked. checkMarks is indexed
        // alongside premiumButtons, so it needs at least as many entries.
        if (VoodooSauce.IsPremium())
        {
            for (int i = 0; i < premiumButtons.Length; i++)
            {
                premiumButtons[i].interactable = false;
                checkMarks[i].enabled = true;
            }
        }
        else
        {
            for (int i = 0; i < premiumButtons.Length; i++)
            {
                premiumButtons[i].interactable = true;
                checkMarks[i].enabled = false;
            }
        }
    }

    void HideFoldout()
    {
        GameController.Instance.uiIsOpen = false;
        AudioController.Play("sfx_button");
        isVisible = false;
        bgAnim.DOPlayBackwardsAllById("ShowFoldoutMenu");

        // Closing the menu also closes the language submenu, so it is not left open for the next
        // show.
        HideLanguageFoldout();
    }

    public void ActivateFoldout ()
    {
        gameObject.SetActive(true);
    }

    public void DeactivateFoldout()
    {
        gameObject.SetActive(false);
    }

    public void PressedShowFoldout()
    {
        AudioController.Play("sfx_button");

        if (isVisible)
            HideFoldout();
        else if (!isVisible)
            ShowFoldout();
    }

    public void PressedCloseFoldout()
    {
        AudioController.Play("sfx_button");
        HideFoldout();
    }
    #endregion

    #region Foldout Buttons

    /// <summary>
    /// The toggle happens before the click sound plays. Unlike the other handlers, this one also
    /// works while the menu is hidden.
    /// </summary>
    public void PressedToggleSFX()
    {
        ToggleSFX();
        AudioController.Play("sfx_button");
    }

    void ToggleSFX()
    {
        // A stored 0 means muted and 1 means on; any other value matches neither branch and
        // changes nothing.
        if (PlayerPrefs.GetInt("SFX", 1) == 0)
        {
            for (int i = 0; i < sfxButtons.Length; i++)
            {
                sfxButtons[i].sprite = activeSFX;
            }
            AudioController.MuteSound(false);
            PlayerPrefs.SetInt("SFX", 1);
        }
        else if (PlayerPrefs.GetInt("SFX", 1) == 1)
        {
            for (int i = 0; i < sfxButtons.Length; i++)
            {
                sfxButtons[i].sprite = inactiveSFX;
            }
            AudioController.MuteSound(true);
            PlayerPrefs.SetInt("SFX", 0);
        }
    }

    public void PressedToggleMusic()
    {
        // Menu buttons ignore presses while the menu is hidden.
        if (!isVisible)
            return;

        AudioController.Play("sfx_button");
    }

    public void PressedLeaderboard()
    {
        if (!isVisible)
            return;

        AudioController.Play("sfx_button");
        LeaderboardController.Instance.TryOpenLeaderboard();
    }

    public void PressedGetPremium()
    {
        if (!isVisible)
            return;

        AudioController.Play("sfx_button");
        IAPController.Instance.PurchaseRemoveAds();
    }

    public void PressedRestorePurchases()
    {
        if (!isVisible)
            return;

        AudioController.Play("sfx_button");
        IAPController.Instance.Restore();
    }

    public void PressedLanguageFoldout()
    {
        if (!isVisible)
            return;

        AudioController.Play("sfx_button");

        if (languageFoldoutVisible)
        {
            languageFoldoutVisible = false;
            HideLanguageFoldout();
        }
        else if (!languageFoldoutVisible)
        {
            languageFoldoutVisible = true;
            ShowLanguageFoldout();
        }
    }

    public void PressedLanguage(int _langId)
    {
        // Outside Awake, a choice is accepted only while the language submenu is open.
        if (!languageFoldoutVisible && !fromAwake)
            return;

        if (!fromAwake)
            AudioController.Play("sfx_button");

        string _language = LocalizationManager.CurrentLanguage;
        string _langCode = LocalizationManager.CurrentLanguageCode;

        // Clears the previous choice's sprite before the new one is set.
        languageButtons[prevIndex].sprite = inactiveLanguageButton;

        // Maps the index to a language name and code, the reverse of GetLanguageId. The default
        // case picks English, but the index is still used as given below, so _langId must be a
        // valid index into languageButtons and languageTexts.
        switch (_langId)
        {
            //English
            case 0: _language = "English"; _langCode = "en"; break;
            case 1: _language = "Chinese Simplified"; _langCode = "zh-CH"; break;
            case 2: _language = "Chinese Traditional"; _langCode = "zh-TW"; break;
            case 3: _language = "French"; _langCode = "fr"; break;
            case 4: _language = "German"; _langCode = "de"; break;
            case 5: _language = "Italian"; _langCode = "it"; break;
            case 6: _language = "Japanese"; _langCode = "ja"; break;
            case 7: _language = "Portuguese (Portugal)"; _langCode = "pt-PT"; break;
            case 8: _language = "Russian"; _langCode = "ru"; break;
            case 9: _language = "Spanish"; _langCode = "es"; break;
            default: _language = "English"; _langCode = "en"; break;

        }

        prevIndex = _langId;
        languageButtons[_langId].sprite = activeLanguageButton;
        LocalizationManager.SetLanguageAndCode(_language, _langCode, true, true);

        // Every language label shows the text for the chosen index.
        for (int i = 0; i < languageButton.Length; i++)
            languageButton[i].text = languageTexts[_langId];

        // A choice closes the submenu, which also clears languageFoldoutVisible.
        HideLanguageFoldout();
    }

    /// <summary>
    /// Maps a code back to its index, for example fr → 3; any code not listed gives 0, English.
    /// </summary>
    int GetLanguageId(string _langCode)
    {
        switch(_langCode)
        {
            //English
            case "en": return 0;
            case "zh-CH": return 1;
            case "zh-TW": return 2;
            case "fr": return 3;
            case "de": return 4;
            case "it": return 5;
            case "ja": return 6;
            case "pt-PT": return 7;
            case "ru": return 8;
            case "es": return 9;
        }

        return 0;
    }

   
    /// <summary>
    /// Opens the submenu only while the menu is open. HideLanguageFoldout has no such check, so
    /// HideFoldout can call it at any time.
    /// </summary>
    public void ShowLanguageFoldout ()
    {
        if (!isVisible)
            return;

        AudioController.Play("sfx_button");
        languageFoldoutVisible = true;
        DOTween.PlayForward("ShowLanguageFoldout");
    }

    public void HideLanguageFoldout()
    {
        languageFoldoutVisible = false;
        DOTween.PlayBackwards("ShowLanguageFoldout");
    }

    #endregion
}
