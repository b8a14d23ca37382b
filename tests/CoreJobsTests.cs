/*
 * Tests drive the game through a Host's text commands (tap, drag, touch, wait, pause, resume) and
 * check both the text view that Execute and Show return and the state of the game's singleton
 * controllers. Helpers turn Value amounts into doubles, count pending currency as part of the
 * balance, and step frames until lifetime earnings change. Other helpers build a saved game, or
 * fake time away by rewriting the encrypted save's timeString and opening a new Host on the same
 * data folder. Each test starts its own game with TestGame.Start, or with Tutored, which also
 * plays the tutorial, and ends with TestGame.NoExceptions. Ad events are checked through
 * GameAnalytics.DesignEvents after each command.
 */
using System;
using System.IO;
using System.Linq;
using Alrenix.CarMerger;
using GameAnalyticsSDK;
using Play;
using UnityEngine;
using Xunit;

public class CoreJobsTests
{
    /// <summary>
    /// Converts a Value to a double as coreValue × 10^coreExponent, so a coreValue of 1.5 with
    /// exponent 3 gives 1500.
    /// </summary>
    internal static double D(Value _v)
    {
        return _v.coreValue * Math.Pow(10, _v.coreExponent);
    }

    /// <summary>
    /// Adds CurrencyToAdd, so a payout counts as soon as it is earned, even before it is moved into
    /// CurrCurrency.
    /// </summary>
    internal static double Money()
    {
        return D(GameController.Instance.CurrCurrency + GameController.Instance.CurrencyToAdd);
    }

    private static double Lifetime()
    {
        return D(GameController.Instance.LifetimeEarnings);
    }

    private static Host Tutored()
    {
        Host host = TestGame.Start();
        TestGame.PlayTutorial(host);
        return host;
    }

    private static int Free()
    {
        return ParkingController.Instance.GetFirstAvailableSpot().ParkingIndex;
    }

    /// <summary>
    /// Buys two cars and drops the second onto the first. Free is read before each tap because a
    /// bought car takes the first free spot, and the commands name a car by its spot index (in
    /// Job04, Car1 becomes Car3 on Spot3). This needs two free spots and enough money for both
    /// purchases.
    /// </summary>
    private static void BuyAndMerge(Host _host)
    {
        int a = Free();
        _host.Execute("tap Buy");
        int b = Free();
        _host.Execute("tap Buy");
        _host.Execute("drag Car" + b + " Car" + a);
    }

    /// <summary>
    /// Steps one frame at a time until lifetime earnings change, for at most _maxSeconds ×
    /// Host.FramesPerSecond frames. It returns the first change, or 0 if nothing was paid in time.
    /// If two cars are paid in the same frame, the result is their sum.
    /// </summary>
    private static double NextLap(Host _host, float _maxSeconds = 20f)
    {
        double before = Lifetime();
        for (int i = 0; i < _maxSeconds * Host.FramesPerSecond && Lifetime() == before; i++)
        {
            _host.Frames(1);
        }
        return Lifetime() - before;
    }

    // A level-2 game with a racer, three parked cars and cooldowns, saved by losing focus.
    internal static void SaveWithRacer(Host _host)
    {
        // The level is forced to 2 and the level popup is closed, so Spot4 and a second track
        // place are open, as Job09 shows for level 2.
        GameController.Instance.CurrLevel = 2;
        _host.Execute("tap LevelClose");
        _host.Execute("tap Buy");
        _host.Execute("tap Buy");
        // After Tutored, Car0 is on Spot0 and the two purchases fill Spot1 and Spot2. Moving Car2
        // gives the layout Job15 expects after the restart: Car1 on Spot1 and Car4 on Spot4.
        _host.Execute("drag Car2 Spot4");
        // Car0 is level 1 after the tutorial merge. Sending it to Start puts a racer into the
        // save.
        _host.Execute("drag Car0 Start");
        // Job15 compares these exact cooldowns after the restart.
        CM_AdController.Instance.CurrFreeCarCooldown = 900;
        GameController.Instance.FreeSpinCooldown = 500;
        // Pausing writes the save. Job15 reads the file right after this, while the game is still
        // running.
        _host.Execute("pause");
    }

    internal static string SaveFile(Host _host)
    {
        return Path.Combine(_host.DataDir, "data.txt");
    }

    internal static GameData ReadSave(Host _host)
    {
        // The save file holds GameData as JSON, encrypted. Decrypt gives back the JSON that
        // JsonUtility reads.
        return JsonUtility.FromJson<GameData>(EncryptionHelper.Decrypt(File.ReadAllText(SaveFile(_host))));
    }

    private static void AssertPaid(double _money, double _lifetime, double _paid)
    {
        // Checks that lifetime earnings since _lifetime equal _paid plus a whole, non-negative
        // number of 100-unit laps (a level-1 car pays 100 per lap, see Job05), within 0.01 of a
        // lap. This leaves room for laps the racer finishes after coming back. For example, with
        // _paid 40, earning 240 gives 2.0 laps and passes, while earning 290 gives 2.5 and fails.
        // The balance must also have grown by exactly as much as lifetime earnings.
        double laps = (Lifetime() - _lifetime - _paid) / 100;
        Assert.True(Math.Abs(laps - Math.Round(laps)) < 0.01 && laps > -0.01, "earned " + (Lifetime() - _lifetime));
        Assert.Equal(Money() - _money, Lifetime() - _lifetime, 2);
    }

    internal static Host ComeBackLater(Host _host, double _minutes)
    {
        // Quitting writes a fresh save. Its timeString is then set _minutes plus 5 seconds in the
        // past, as a UTC file time inside a small JSON object. The data is re-encrypted, and a new
        // Host is opened on the same folder.
        _host.Quit();
        GameData data = ReadSave(_host);
        data.timeString = "{\"value\":" + DateTime.UtcNow.AddMinutes(-_minutes).AddSeconds(-5).ToFileTimeUtc() + "}";
        File.WriteAllText(SaveFile(_host), EncryptionHelper.Encrypt(JsonUtility.ToJson(data, true)));
        return new Host(_host.DataDir, 1);
    }

    // Job 1: a fresh start shows the starting values, open and locked spots, an empty track and the Buy step.
    [Fact]
    public void Job01_Start()
    {
        Host host = TestGame.Start();
        string s = host.Show();
        Assert.Contains("Balance 1.00K | per second 0 | Level 1 (bar 0%) | Car price 100", s);
        // Carriage returns are stripped so that the expected "\n" matches on any line ending.
        Assert.Contains("Spot0 empty | Spot1 empty | Spot2 empty\nSpot3 empty | Spot4 locked | Spot5 locked", s.Replace("\r", ""));
        // Splitting gives one more piece than there are matches, so this asserts exactly 14
        // "locked" entries in the view.
        Assert.Equal(14, s.Split("locked").Length - 1);
        Assert.Contains("Track 0/1: no cars", s);
        Assert.Contains("Tutorial: Buy", s);
        TestGame.NoExceptions();
    }

    // Job 2: a bought car drives to the first free spot, the price is paid and rises 7 %; no spot or no money refuse.
    [Fact]
    public void Job02_BuyCar()
    {
        Host host = TestGame.Start();
        GameController.Instance.CurrCurrency = 50;
        host.Frames(1);
        // 50 is less than the starting car price of 100, so Buy refuses and no car is placed.
        Assert.Contains("cannot be tapped", host.Execute("tap Buy"));
        Assert.Null(host.FindCar(0));
        GameController.Instance.CurrCurrency = 1000;
        host.Frames(1);
        // Paying 100 out of 1000 leaves 900, and the next price becomes 100 × 1.07 = 107. The
        // second purchase leaves 793, and the price rounds to 114.
        Assert.Contains("Balance 900 | per second 0 | Level 1 (bar 0%) | Car price 107", host.Execute("tap Buy"));
        host.Execute("tap Buy");
        host.Run(1f);
        Car car = host.FindCar(1);
        Assert.Equal(0, car.CarLevel);
        Assert.True(Vector3.Distance(car.transform.position, ParkingController.Instance.GetParkingSpotById(1).transform.position) < 0.3f);
        Assert.Contains("Balance 793 | per second 0 | Level 1 (bar 0%) | Car price 114", host.Show());

        // This finishes the tutorial (merge, race, recall), leaving one car, then buys three more.
        // Only Spot0 to Spot3 are open at level 1 (Job01), so four cars fill them and the next Buy
        // is refused.
        foreach (string c in new[] { "drag Car1 Car0", "tap UnlockClose", "drag Car0 Start", "wait 12", "tap Recall0", "wait 1", "tap Buy", "tap Buy", "tap Buy" })
        {
            host.Execute(c);
        }
        Assert.Contains("Notice: No more space", host.Execute("tap Buy"));
        Assert.Equal(4, ParkingController.Instance.GetCarCount());
        TestGame.NoExceptions();
    }

    // Job 3: two cars of a level merge into one of the next level, experience rises, the unlock popup and the shop show.
    [Fact]
    public void Job03_Merge()
    {
        Host host = Tutored();
        host.Execute("tap Buy");
        host.Execute("tap Buy");
        // Car1 and Car2 are the two cars just bought. Both are forced to level 4 so that merging
        // them makes a level-5 car, shown as L5, and the unlock popup names Car5.
        host.FindCar(1).CarLevel = 4;
        host.FindCar(2).CarLevel = 4;
        GameController.Instance.UnlockCar(4, false);
        int exp = GameController.Instance.CurrExp;
        string s = host.Execute("drag Car2 Car1");
        Assert.Contains("Spot0 Car0 L1 | Spot1 Car1 L5 | Spot2 empty", s);
        Assert.Equal(2, ParkingController.Instance.GetCarCount());
        Assert.Equal(exp + 1, GameController.Instance.CurrExp);
        Assert.Contains("Popup Unlock: [Car5] | New car unlocked!", s);
        Assert.Contains(" Shop ", host.Execute("tap UnlockClose"));
        TestGame.NoExceptions();
    }

    // Job 4: a car dropped on an empty spot parks there; on a car of another level the two swap.
    [Fact]
    public void Job04_MoveAndSwap()
    {
        Host host = Tutored();
        host.Execute("tap Buy");
        // Car1 is dropped on the empty Spot3, parks there and is from then on named Car3.
        Assert.Contains("Spot0 Car0 L1 | Spot1 empty | Spot2 empty\nSpot3 Car3 L0", host.Execute("drag Car1 Spot3").Replace("\r", ""));
        int exp = GameController.Instance.CurrExp;
        // Car3 (level 0) is dropped on Car0 (level 1). Their levels differ, so they swap places
        // without merging, and experience stays the same.
        Assert.Contains("Spot0 Car0 L0 | Spot1 empty | Spot2 empty\nSpot3 Car3 L1", host.Execute("drag Car3 Car0").Replace("\r", ""));
        host.Run(1f);
        Assert.True(Vector3.Distance(host.FindCar(3).transform.position, ParkingController.Instance.GetParkingSpotById(3).transform.position) < 0.3f);
        Assert.Equal(exp, GameController.Instance.CurrExp);
        TestGame.NoExceptions();
    }

    // Job 5: a car on Start laps and each lap pays 50 x 2^level; labels show the rate and the track; a full track refuses.
    [Fact]
    public void Job05_RaceAndEarn()
    {
        Host host = Tutored();
        string s = host.Execute("drag Car0 Start");
        Assert.Contains("Track 1/1: Car0 L1", s);
        double money = Money();
        // Car0 is level 1, so one lap pays 50 × 2^1 = 100.
        Assert.Equal(100, NextLap(host), 3);
        Assert.Equal(money + 100, Money(), 2);
        // The expected rate is income per lap for level 1 divided by what GetCarSpeedByLevel
        // returns for level 1, formatted by ValueStringDecimal.
        Value rate = GameController.Instance.GetIncomePerLap(1) / (Value)GameController.Instance.GetCarSpeedByLevel(1);
        Assert.Contains("per second " + rate.ValueStringDecimal + " |", host.Show());
        host.Execute("tap Buy");
        s = host.Execute("drag Car1 Start");
        // At level 1 the track holds one car (Track 0/1), so a second racer is refused and stays
        // parked.
        Assert.Contains("Notice: No room on the track", s);
        Assert.False(host.FindCar(1).IsRacing);
        TestGame.NoExceptions();
    }

    // Job 6: the recall button takes a racing car off the track back to its spot.
    [Fact]
    public void Job06_Recall()
    {
        Host host = Tutored();
        host.Execute("drag Car0 Start");
        host.Execute("wait 3");
        string s = host.Execute("tap Recall0");
        Assert.Contains("Track 0/1: no cars", s);
        // The track count drops as soon as the recall is tapped. The car then needs up to two more
        // seconds to be back on its spot.
        Assert.Equal(0, RaceController.Instance.CurrCarsOnTrack);
        host.Run(2f);
        Car car = host.FindCar(0);
        Assert.False(car.IsRacing);
        Assert.True(Vector3.Distance(car.transform.position, ParkingController.Instance.GetParkingSpotById(0).transform.position) < 0.3f);
        TestGame.NoExceptions();
    }

    // Job 7: touching a racing car speeds its lap up for a moment, then it eases back.
    [Fact]
    public void Job07_SpeedBoost()
    {
        Host host = Tutored();
        host.Execute("drag Car0 Start");
        host.Execute("wait 3");
        Car car = host.FindCar(0);
        Assert.Equal(1f, car.raceTween.timeScale);
        host.Execute("touch Car0");
        // Touching the car raises its race tween's timeScale above 1.2. Three seconds later it is
        // back to exactly 1.
        Assert.True(car.raceTween.timeScale > 1.2f);
        host.Execute("wait 3");
        Assert.Equal(1f, car.raceTween.timeScale);
        TestGame.NoExceptions();
    }

    // Job 8: a car dropped on Sell is gone and half its shop price is paid; the last car is refused.
    [Fact]
    public void Job08_Sell()
    {
        Host host = Tutored();
        host.Execute("tap Buy");
        host.Run(1f);
        double money = Money();
        double half = D(GameController.Instance.GetShopCarPrice(0)) / 2;
        host.Execute("drag Car1 Sell");
        Assert.Null(host.FindCar(1));
        Assert.Equal(1, ParkingController.Instance.GetCarCount());
        // Selling pays half of GetShopCarPrice(0), the price the test reads just before the sale.
        Assert.Equal(money + half, Money(), 2);
        Assert.Contains("Notice: Can't sell your last car", host.Execute("drag Car0 Sell"));
        Assert.NotNull(host.FindCar(0));
        TestGame.NoExceptions();
    }

    // Job 9: a level up opens a spot, a track place and its popup; closing from level 4 asks an ad (not premium); 13 pays a bonus.
    [Fact]
    public void Job09_LevelUp()
    {
        Host host = Tutored();
        GameController.Instance.CurrCurrency = 1e6;
        // Job03 shows that a merge gives one experience point, so merging from 4 takes the game to
        // level 2.
        GameController.Instance.CurrExp = 4;
        BuyAndMerge(host);
        string s = host.Show();
        Assert.Equal(2, GameController.Instance.CurrLevel);
        Assert.Contains("Spot4 empty", s);
        Assert.Contains("Track 0/2", s);
        Assert.Contains("Popup Level: Level up!", s);
        host.Execute("tap LevelClose");
        // Closing the level popup at level 2 logs no interstitial.
        Assert.DoesNotContain("AdShown:Interstitial:LevelPopupClose", GameAnalytics.DesignEvents);

        GameController.Instance.CurrLevel = 3;
        host.Execute("tap LevelClose");
        // From level 3 with experience 7, one merge reaches level 4. Closing that popup logs
        // exactly one interstitial event.
        GameController.Instance.CurrExp = 7;
        BuyAndMerge(host);
        Assert.Equal(4, GameController.Instance.CurrLevel);
        host.Execute("tap LevelClose");
        Assert.Single(GameAnalytics.DesignEvents, e => e == "AdShown:Interstitial:LevelPopupClose");

        // With premium on, closing the level-12 popup adds no second event.
        VoodooSauce.EnablePremium();
        GameController.Instance.CurrLevel = 12;
        host.Execute("tap LevelClose");
        Assert.Single(GameAnalytics.DesignEvents, e => e == "AdShown:Interstitial:LevelPopupClose");

        GameController.Instance.UnlockCar(8, false);
        GameController.Instance.CurrExp = 58;
        // The two purchases cost CarPrice and then CarPrice × 1.07, hence the factor 2.07. What is
        // left, plus the level-13 bonus of twice GetShopCarPrice(4), must be the final balance.
        double money = Money() - D(GameController.Instance.CarPrice) * 2.07;
        BuyAndMerge(host);
        Assert.Equal(13, GameController.Instance.CurrLevel);
        Value bonus = 2 * GameController.Instance.GetShopCarPrice(4);
        Assert.Contains("Popup Level: Level up!", s = host.Show());
        Assert.Contains("Bonus | " + bonus.ValueString, s);
        Assert.Equal(money + D(bonus), Money(), 2);
        TestGame.NoExceptions();
    }

    // Job 10: with every track place racing the sign shows the count and each lap pays 10 % more.
    [Fact]
    public void Job10_FullTrackBonus()
    {
        Host host = Tutored();
        RaceController.Instance.MaxCarsOnTrack = 2;
        host.Execute("tap Buy");
        host.Execute("drag Car0 Start");
        string s = host.Execute("drag Car1 Start");
        Assert.Contains("sign 2/2 full track +10%", s);
        double lap = NextLap(host);
        // Car0 is level 1 and Car1 level 0. With the +10 % bonus their laps pay 110 and 55, or 165
        // when both are paid in the same frame, which NextLap reports as one change.
        Assert.True(new[] { 55.0, 110, 165 }.Any(x => Math.Abs(lap - x) < 1e-3), "lap paid " + lap);
        TestGame.NoExceptions();
    }

    // Job 11: the tutorial walks Buy, Merge, Race, Recall; out-of-step actions are refused; done is saved.
    [Fact]
    public void Job11_Tutorial()
    {
        Host host = TestGame.Start();
        host.Execute("tap Buy");
        string s = host.Execute("tap Buy");
        Assert.Contains("Tutorial: Merge", s);
        // The Buy button is hidden during the Merge step.
        Assert.DoesNotContain(" Buy ", s);
        Assert.Contains("Notice: Please complete the tutorial", host.Execute("drag Car1 Start"));
        host.Execute("drag Car1 Car0");
        Assert.Contains("Tutorial: Race", host.Execute("tap UnlockClose"));
        host.Execute("drag Car0 Start");
        Assert.Contains("Tutorial: Recall", host.Execute("wait 12"));
        host.Execute("tap Recall0");
        s = host.Execute("wait 1");
        Assert.DoesNotContain("Tutorial", s);
        Assert.Contains("Buttons: Buy ", s);
        // The restart loads from the save, so the Free stage afterwards shows that the finished
        // tutorial was stored.
        host = TestGame.Restart(host);
        Assert.Equal(TutorialController.TutorialStage.Free, TutorialController.Instance.tutStage);
        Assert.DoesNotContain("Tutorial", host.Show());
        TestGame.NoExceptions();
    }

    // Job 14: racers earn while away: popup and balance have it, the doubler adds it again, a plain close asks an ad.
    [Fact]
    public void Job14_IdleEarnings()
    {
        Host host = Tutored();
        host.Execute("drag Car0 Start");
        host.Execute("wait 3");
        double rate = D(GameController.Instance.GetIncomePerLap(1)) / GameController.Instance.GetCarSpeedByLevel(1);
        // With the per-second rate r, this works out to r × 0.6 × (1 + 0.97917) / 2 × 10 ≈ 5.9375
        // r, the amount expected for ten minutes away.
        double earned = rate * 60 * 0.01 * (1 + (1 - 10 / 480.0)) / 2 * 10;
        double money = Money(), life = Lifetime();
        host = ComeBackLater(host, 10);
        string s = host.Show();
        Assert.Contains("Popup IdleEarnings: While you were away | " + ((Value)earned).ValueString, s);
        AssertPaid(money, life, earned);
        // Doubling pays the same amount again, so lifetime earnings then include the away amount
        // twice, plus whole laps.
        host.Execute("tap IdleDouble");
        host.Run(3f);
        AssertPaid(money, life, 2 * earned);
        Assert.DoesNotContain("AdShown:Interstitial:IdleEarningsPopupClose", GameAnalytics.DesignEvents);

        // This second absence is closed without doubling, and only that close logs the idle
        // interstitial.
        host = ComeBackLater(host, 10);
        Assert.Contains("Popup IdleEarnings", host.Show());
        host.Execute("tap IdleClose");
        Assert.Contains("AdShown:Interstitial:IdleEarningsPopupClose", GameAnalytics.DesignEvents);
        TestGame.NoExceptions();
    }

    // Job 15: a restart restores cars, racers, balance, level, exp, purchases, track, tutorial, cooldowns; encrypted; pause saves.
    [Fact]
    public void Job15_SaveAndLoad()
    {
        Host host = Tutored();
        SaveWithRacer(host);
        string text = File.ReadAllText(SaveFile(host));
        // A field name of GameData is not found in the raw file, because the file is stored
        // encrypted.
        Assert.DoesNotContain("parkingSpotsData", text);
        Assert.True(ReadSave(host).parkingSpotsData[0].carData.isRacing);
        host.Execute("resume");

        // Laps add the same amount to the balance and to lifetime earnings, so their difference
        // can be compared across the restart even if laps are paid meanwhile.
        double money = Money() - Lifetime();
        int exp = GameController.Instance.CurrExp;
        int[] bought = GameController.Instance.carsBought.ToArray();
        // Away time is worked out on the device's local clock, here not in UTC.
        TestGame.InZone("Asia/Tokyo", () => host = TestGame.Restart(host));
        host.Run(1f);
        string s = host.Show();
        Assert.Contains("Spot0 Car0 L1 racing | Spot1 Car1 L0 | Spot2 empty", s);
        Assert.Contains("Spot3 empty | Spot4 Car4 L0 | Spot5 locked", s);
        Assert.Contains("Track 1/2: Car0 L1", s);
        Assert.Equal(money, Money() - Lifetime(), 2);
        Assert.Equal(2, GameController.Instance.CurrLevel);
        Assert.Equal(exp, GameController.Instance.CurrExp);
        Assert.Equal(bought, GameController.Instance.carsBought);
        Assert.Equal(2, RaceController.Instance.MaxCarsOnTrack);
        Assert.Equal(TutorialController.TutorialStage.Free, TutorialController.Instance.tutStage);
        // The cooldowns are compared rounded to whole units, so small changes during the one
        // second run after the restart still pass.
        Assert.Equal(900, CM_AdController.Instance.CurrFreeCarCooldown, 0);
        Assert.Equal(500, GameController.Instance.FreeSpinCooldown, 0);
        Assert.True(NextLap(host) > 0);
        TestGame.NoExceptions();
    }
}
