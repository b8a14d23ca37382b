// Starts the game the way a player does, through Play's host (its scene builders and the engine's
// frame loop), on a fresh data folder, and plays the steps that many tests need first.
using System;
using System.IO;
using GameAnalyticsSDK;
using Play;
using UnityEngine;
using UnityEngine.Purchasing;
using Xunit;

// The engine stand-in is one process-wide world, so the tests run one at a time.
[assembly: CollectionBehavior(DisableTestParallelization = true)]

internal static class TestGame
{
    /// <summary>
    /// A fresh start in the given A/B cohort (kept in PlayerPrefs as a returning player's drawn
    /// cohort); the outside stand-ins forget what earlier tests left in them.
    /// </summary>
    public static Host Start(string _cohort = "Control")
    {
        string dir = Path.Combine(Path.GetTempPath(), "carmerger-tests", Guid.NewGuid().ToString("N"));
        Directory.CreateDirectory(dir);
        Application.persistentDataPath = dir;
        PlayerPrefs.SetString("VoodooSauce_Cohort", _cohort);
        PlayerPrefs.Save();

        AudioController.Played.Clear();
        AudioController.Muted = false;
        GameAnalytics.DesignEvents.Clear();
        BillingStore.ClearPaid();
        return new Host(dir, 1);
    }

    /// <summary>Quits (the game saves) and starts again on the same data folder.</summary>
    public static Host Restart(Host _host)
    {
        _host.Quit();
        return new Host(_host.DataDir, 1);
    }

    /// <summary>Buy two cars, merge them, race the level-1 car for a lap and recall it.</summary>
    public static void PlayTutorial(Host _host)
    {
        _host.Execute("tap Buy");
        _host.Execute("tap Buy");
        _host.Execute("drag Car1 Car0");
        _host.Execute("tap UnlockClose");
        _host.Execute("drag Car0 Start");
        _host.Execute("wait 12");
        _host.Execute("tap Recall0");
        _host.Execute("wait 1");
        Assert.Equal(TutorialController.TutorialStage.Free, TutorialController.Instance.tutStage);
    }

    /// <summary>Unlocks car levels 2 to _highest without their popups, as merges up to it would.</summary>
    public static void UnlockCarsUpTo(int _highest)
    {
        for (int i = 2; i <= _highest; i++)
        {
            GameController.Instance.UnlockCar(i, false);
        }
    }

    /// <summary>Runs the steps with the machine's local time zone set to _zone, then puts it back.</summary>
    public static void InZone(string _zone, Action _steps)
    {
        string zone = Environment.GetEnvironmentVariable("TZ");
        Environment.SetEnvironmentVariable("TZ", _zone);
        TimeZoneInfo.ClearCachedData();
        try
        {
            _steps();
        }
        finally
        {
            Environment.SetEnvironmentVariable("TZ", zone);
            TimeZoneInfo.ClearCachedData();
        }
    }

    public static void NoExceptions()
    {
        Assert.Equal(0, Engine.ExceptionCount);
    }
}
