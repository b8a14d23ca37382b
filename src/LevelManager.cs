/*
 * Manages the switch between game scenes through a list of level buttons, with a fading loading
 * screen and saved unlock state. Start enables the feature only for one player cohort. Otherwise
 * it destroys every level button and does nothing more. A button press hides that level's
 * notification icon, swaps the button animations, fades the loading screen in and loads the scene
 * after a delay. The one-shot SceneLoaded handler fades the screen out again. Unlock and clicked
 * flags are written to PlayerPrefs under keys indexed by list position. They are saved on quit and
 * when focus is lost, and loaded in Start only if a save exists.
 */
using DG.Tweening;
using System.Collections;
using System.Collections.Generic;
using TMPro;
using UnityEngine;
using UnityEngine.SceneManagement;
using UnityEngine.UI;

//Saved between sessions in PlayerPrefs
[System.Serializable]
public class LevelSetting
{
    /// <summary>
    /// Scene loaded by this entry's button. It is also how UpdateUnlockRequirements finds the
    /// currently loaded level.
    /// </summary>
    public string sceneName;
    /// <summary>
    /// Saved by its list index, and only when true.
    /// </summary>
    public bool unlocked;
    public Button button;
    public Color loadingScreenColor;
    public Sprite loadingScreenIcon;
    public GameObject NotificationIcon;
    public string loadingScreenText;
    public string analyticsName;
    /// <summary>
    /// Once a level is pressed, its notification icon stays hidden.
    /// </summary>
    public bool hasBeenClicked;
}

public class LevelManager : MonoBehaviour
{
    public List<LevelSetting> levelSettings;

    /// <summary>
    /// Index into levelSettings of the level in use. It starts at 0, so the first entry counts as
    /// the loaded level until a button switches levels.
    /// </summary>
    private int currentLevel;

    public bool ExtraLevelsEnabled = false;

    string levelUnlockedPrefix = "UnlockedLevel_";
    string hasBeenClickedPrefix = "hasBeenClicked_";

    /// <summary>
    /// Marker key that Save writes and Start checks before calling Load. Without it, the inspector
    /// values for unlocked are kept.
    /// </summary>
    string saveExistsKey = "LevelManagerSaveExistsKey";

    public CanvasGroup loadingScreenGroup;
    public Image LoadingScreenBackground;
    public Image LoadingScreenIcon;
    public TextMeshProUGUI loadingText;

    /// <summary>
    /// Wait before fading out when the ad controller reports hypermode time left, used instead of
    /// fadeDelay.
    /// </summary>
    public float fadeDelayHypermode = 0.6f;
    public float fadeDelay = 0.15f;
    public float fadeTime = 0.5f;

    public static LevelManager Instance;

    public bool DebugActivateAllAreas;

    private void Awake()
    {
        if (Instance != null)
        {
            // A duplicate manager removes itself at once, so Instance keeps pointing at the first
            // one.
            DestroyImmediate(gameObject);
        }
        else
        {
            Instance = this;
        }
    }

    void Start()
    {
        if (VoodooSauce.IsPlayerPartOfCohort("PrestigeMode"))
        {
            ExtraLevelsEnabled = true;
        }
        else
        {
            ExtraLevelsEnabled = false;
        }

        LoadingScreenBackground.gameObject.SetActive(false);
        if (!ExtraLevelsEnabled)
        {
            DisableExtraLevels();
            // Returning here skips loading saved state, refreshing the buttons and hooking the
            // first scene load.
            return;
        }

        if (PlayerPrefs.HasKey(saveExistsKey))
        {
            Load();
        }
        UpdateButtons();

        // Hooked only once here. FirstSceneLoad unhooks itself, so it runs on the next scene load
        // only.
        SceneManager.sceneLoaded += FirstSceneLoad;
    }

    public string GetAnalyticsName()
    {
        return levelSettings[currentLevel].analyticsName;
    }

    IEnumerator FadeScreen(bool FadeIn, float time, float delay, float hypermodeDelay, bool disableOnEnd)
    {
        float t = 0;

        // Sets the starting alpha before any wait: 0 for a fade-in and 1 for a fade-out.
        if (FadeIn)
            loadingScreenGroup.alpha = t / time;
        else
            loadingScreenGroup.alpha = 1 - t / time;

        // Only fade-outs wait first, so the delay arguments have no effect on ShowLoadingScreen.
        if(!FadeIn && CM_AdController.Instance.currHypermodeDuration > 0)
        {
            yield return new WaitForSeconds(hypermodeDelay);
        }
        else if(!FadeIn)
        {
            yield return new WaitForSeconds(delay);
        }

        // Alpha follows t/time linearly. With fadeTime 0.5, a fade-in is at 0.5 after 0.25
        // seconds.
        while (t < time)
        {
            t += Time.deltaTime;

            if (FadeIn)
                loadingScreenGroup.alpha = t / time;
            else
                loadingScreenGroup.alpha = 1 - t / time;

            yield return null;
        }

        if(disableOnEnd)
        {
            LoadingScreenBackground.gameObject.SetActive(false);
        }
    }

    void DisableExtraLevels()
    {
        foreach (LevelSetting level in levelSettings)
        {
            Destroy(level.button.gameObject);
        }
    }

    void Save()
    {
        int i = 0;
        foreach (LevelSetting level in levelSettings)
        {
            if (level.unlocked)
            {
                // A false flag writes nothing. Load tests only whether the key exists, so a level
                // saved as unlocked stays unlocked.
                PlayerPrefs.SetInt(levelUnlockedPrefix + i, 1);
            }
            PlayerPrefs.SetInt(hasBeenClickedPrefix + i, level.hasBeenClicked ? 1 : 0);
            i++;
        }
        PlayerPrefs.SetInt(saveExistsKey, 1);
    }

    void Load()
    {
        int i = 0;
        foreach (LevelSetting level in levelSettings)
        {
            // Keys use the list position, so reordering levelSettings moves saved state onto other
            // levels.
            level.unlocked = PlayerPrefs.HasKey(levelUnlockedPrefix + i);
            level.hasBeenClicked = PlayerPrefs.GetInt(hasBeenClickedPrefix + i, 0) == 1;
            i++;
        }
    }

    void Debug()
    {
        foreach (LevelSetting level in levelSettings)
        {
            level.unlocked = true;
        }

        UpdateButtons();
    }

    /// <summary>
    /// Plays the previous button's animation backwards and restarts the new one, marking which
    /// level is selected.
    /// </summary>
    public void AnimateButtons(int oldButton, int newButton)
    {
        if (!ExtraLevelsEnabled)
        {
            return;
        }

        levelSettings[oldButton].button.GetComponent<DOTweenAnimation>().DOPlayBackwards();
        levelSettings[newButton].button.GetComponent<DOTweenAnimation>().DORestart();
    }

    public void LevelButtonPressed(int level)
    {
        if (!ExtraLevelsEnabled)
        {
            return;
        }

        if (!levelSettings[level].hasBeenClicked)
        {
            levelSettings[level].hasBeenClicked = true;
            levelSettings[level].NotificationIcon.SetActive(false);
        }

        // Pressing the level already in use only clears its notification.
        if (level != currentLevel)
        {
            AnimateButtons(currentLevel, level);
            // The scene loads 0.7 seconds later. With the default fadeTime of 0.5, the fade-in has
            // finished by then.
            StartCoroutine(DelayedSceneLoad(level, 0.7f));
            currentLevel = level;
            ShowLoadingScreen(levelSettings[level]);
        }
    }

    void FirstSceneLoad(Scene scene, LoadSceneMode mode)
    {
        SceneManager.sceneLoaded -= FirstSceneLoad;
        GameController.Instance.OnApplicationFocus(true);
    }

    IEnumerator DelayedSceneLoad(int level, float delay)
    {
        yield return new WaitForSeconds(delay);
        // SceneLoaded is hooked just before loading and unhooks itself, so each switch fades out
        // exactly once.
        SceneManager.sceneLoaded += SceneLoaded;
        // Game data is saved before LoadScene replaces the current scene.
        DataController.Instance.Save();
        SceneManager.LoadScene(levelSettings[level].sceneName);
    }
    
    void SceneLoaded(Scene scene, LoadSceneMode mode)
    {
        SceneManager.sceneLoaded -= SceneLoaded;
        HideLoadingScreen();
        GameController.Instance.OnApplicationFocus(true);
    }

    void ShowLoadingScreen(LevelSetting levelSetting)
    {
        LoadingScreenBackground.color = levelSetting.loadingScreenColor;
        LoadingScreenIcon.sprite = levelSetting.loadingScreenIcon;
        loadingText.text = levelSetting.loadingScreenText;
        LoadingScreenBackground.gameObject.SetActive(true);
        StartCoroutine(FadeScreen(true, fadeTime, fadeDelay, fadeDelayHypermode, false));
    }

    void HideLoadingScreen()
    {
        StartCoroutine(FadeScreen(false, fadeTime, fadeDelay, fadeDelayHypermode, true));
    }

    public void UpdateUnlockRequirements()
    {
        if (!ExtraLevelsEnabled)
        {
            return;
        }

        LevelSetting loadedLevelSetting = GetLevelSettingByName(GameController.Instance.gameObject.scene.name);
        // Looks at the entry after the loaded scene. If the scene is not in the list, IndexOf
        // returns -1 and entry 0 is checked.
        int levelIndex = levelSettings.IndexOf(loadedLevelSetting) + 1;

        if (levelIndex < levelSettings.Count)
        {
            loadedLevelSetting = levelSettings[levelIndex];
            // The next level unlocks once the highest unlocked car level reaches GameController's
            // unlockCarLevel.
            if (GameController.Instance.HighestCarLevelUnlock >= GameController.Instance.unlockCarLevel && !loadedLevelSetting.unlocked)
            {                
                loadedLevelSetting.unlocked = true;
            }
        }

        UpdateButtons();
    }

    void UpdateButtons()
    {
        DisableAllButtons();

        int unlockedCount = 0;

        foreach (LevelSetting level in levelSettings)
        {
            if (level.unlocked)
            {
                unlockedCount++;
            }
        }

        // Buttons appear only when at least two levels are unlocked, so a single level shows no
        // selector.
        if (unlockedCount > 1)
        {            
            foreach (LevelSetting level in levelSettings)
            {
                level.button.gameObject.SetActive(level.unlocked);
                if(!level.hasBeenClicked)
                {
                    level.NotificationIcon.SetActive(true);
                }
            }
        }
    }

    void DisableAllButtons()
    {
        foreach (LevelSetting level in levelSettings)
        {
            level.button.gameObject.SetActive(false);
            level.NotificationIcon.SetActive(false);
        }
    }

    LevelSetting GetLevelSettingByName(string name)
    {
        foreach (LevelSetting level in levelSettings)
        {
            if (level.sceneName == name)
            {
                return level;
            }
        }

        return null;
    }

    public void OnApplicationQuit()
    {
        Save();
    }

    /// <summary>
    /// Saves when the app loses focus, which also covers being sent to the background.
    /// </summary>
    public void OnApplicationFocus(bool focus)
    {
        if (focus == false)
        {
            Save();
        }
    }
}
