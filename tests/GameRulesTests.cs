/*
 * Checks game rules as invariants. A rule holds when a command is refused with the expected notice
 * and the game is unchanged afterwards, or when a saved, restored or derived value matches a
 * worked number. State builds a text snapshot of spot lines, money to two decimals, experience and
 * cars on track, and Refused compares it before a command and one second after. Private methods
 * and fields are reached through reflection, and some helpers come from CoreJobsTests.
 */
using System;
using System.IO;
using System.Linq;
using System.Reflection;
using Alrenix.CarMerger;
using Play;
using UnityEngine;
using Xunit;

public class GameRulesTests
{
    /// <summary>
    /// Spot lines are taken from the screen and joined with "|", then money from
    /// CoreJobsTests.Money to two decimals, experience and cars on track are appended. Two equal
    /// snapshots mean the board, money, experience and track are unchanged.
    /// </summary>
    private static string State(Host _host)
    {
        string spots = string.Join("|", _host.Show().Split('\n').Where(l => l.StartsWith("Spot")));
        return spots + CoreJobsTests.Money().ToString("F2") + "|" + GameController.Instance.CurrExp + "|" + RaceController.Instance.CurrCarsOnTrack;
    }

    /// <summary>
    /// Runs one more second after the notice, so a change that happens a moment later still breaks
    /// the equality.
    /// </summary>
    private static void Refused(Host _host, string _command, string _notice)
    {
        string before = State(_host);
        Assert.Contains("Notice: " + _notice, _host.Execute(_command));
        _host.Run(1f);
        Assert.Equal(before, State(_host));
    }

    // Rule: every out-of-step action in the tutorial is answered and changes nothing.
    [Fact]
    public void TutorialGates()
    {
        Host host = TestGame.Start();
        host.Execute("tap Buy");
        Refused(host, "drag Car0 Start", "Please complete the tutorial");
        Refused(host, "drag Car0 Spot2", "Please complete the tutorial");
        // The second buy moves the tutorial to its merge stage; every other action there is
        // refused.
        host.Execute("tap Buy");
        Assert.Equal(TutorialController.TutorialStage.Merge, TutorialController.Instance.tutStage);
        Refused(host, "drag Car0 Car1", "Please complete the tutorial");
        Refused(host, "drag Car1 Spot2", "Please complete the tutorial");
        Refused(host, "drag Car1 Start", "Please complete the tutorial");
        Refused(host, "drag Car1 Sell", "Can't sell cars right now");
        string before = State(host);
        // A buy called directly during the merge stage also only brings the notice, within a
        // second, and changes nothing.
        GameController.Instance.BuyButtonPressed();
        Assert.Contains("Notice: Please complete the tutorial", host.Execute("wait 1"));
        Assert.Equal(before, State(host));
        host.Execute("drag Car1 Car0");
        host.Execute("tap UnlockClose");
        Assert.Equal(TutorialController.TutorialStage.Race, TutorialController.Instance.tutStage);
        // In the race stage only a drop on Start is accepted; a recall during the lap is refused
        // and the car keeps racing.
        Refused(host, "drag Car0 Spot1", "Please complete the tutorial");
        host.Execute("drag Car0 Start");
        Refused(host, "tap Recall0", "Wait for the car to finish");
        Assert.True(host.FindCar(0).IsRacing);
        TestGame.NoExceptions();
    }

    // Rule: cars at the top level, or still gift-wrapped, do not merge (they swap); one level below the top still merges.
    [Fact]
    public void MergeRefusals()
    {
        Host host = TestGame.Start();
        TestGame.PlayTutorial(host);
        host.Execute("tap Buy");
        host.Execute("tap Buy");
        // The top level is the last index of carsBought.
        int top = GameController.Instance.carsBought.Count - 1;
        Car a = host.FindCar(1), b = host.FindCar(2);
        a.CarLevel = b.CarLevel = top;
        int exp = GameController.Instance.CurrExp;
        // Two top-level cars swap spots instead of merging: both keep their level and no
        // experience is gained.
        host.Execute("drag Car2 Car1");
        Assert.Same(b, host.FindCar(1));
        Assert.Same(a, host.FindCar(2));
        Assert.Equal(top, a.CarLevel);
        Assert.Equal(top, b.CarLevel);
        Assert.Equal(exp, GameController.Instance.CurrExp);

        // One level below the top, the drag merges into Spot1 at the top level and empties Spot2.
        a.CarLevel = b.CarLevel = top - 1;
        host.Execute("drag Car2 Car1");
        Assert.Equal(top, host.FindCar(1).CarLevel);
        Assert.Null(host.FindCar(2));
        host.Execute("tap UnlockClose");

        host.Execute("tap Buy");
        // A level 0 gift and a level 0 bought car also swap instead of merging: the gift stays
        // wrapped and no experience is gained.
        Car gift = GameController.Instance.SpawnNewCar(0, false, true);
        host.Run(0.5f);
        Assert.Same(gift, host.FindCar(3));
        exp = GameController.Instance.CurrExp;
        host.Execute("drag Car2 Car3");
        Assert.Same(gift, host.FindCar(2));
        Assert.True(gift.giftWrapping.enabled);
        Assert.Equal(0, host.FindCar(3).CarLevel);
        Assert.Equal(exp, GameController.Instance.CurrExp);
        // Once the gift has opened by itself, the two level 0 cars merge into a level 1 car on
        // Spot2.
        host.Execute("wait 10");
        Assert.False(gift.giftWrapping.enabled);
        Assert.Contains("Spot2 Car2 L1", host.Execute("drag Car3 Car2"));
        Assert.Null(host.FindCar(3));
        TestGame.NoExceptions();
    }

    // Rule: a full track keeps a dropped car parked until a place frees; each level adds a place, up to 10.
    [Fact]
    public void TrackLimit()
    {
        Host host = TestGame.Start();
        TestGame.PlayTutorial(host);
        host.Execute("drag Car0 Start");
        host.Execute("tap Buy");
        Value perLap = GameController.Instance.CurrencyPerLap;
        // With one place on the track, a second car is refused and goes back to within 0.3 of
        // Spot1; cars on track and income per lap stay as they were.
        Assert.Contains("Notice: No room on the track", host.Execute("drag Car1 Start"));
        host.Run(1f);
        Car car = host.FindCar(1);
        Assert.False(car.IsRacing);
        Assert.True(Vector3.Distance(car.transform.position, ParkingController.Instance.GetParkingSpotById(1).transform.position) < 0.3f);
        Assert.Equal(1, RaceController.Instance.CurrCarsOnTrack);
        Assert.Equal(perLap, GameController.Instance.CurrencyPerLap);
        host.Execute("wait 1");
        // Recalling the racing car frees the place, and the waiting car then races.
        host.Execute("tap Recall0");
        Assert.Contains("Track 1/1: Car1 L0", host.Execute("drag Car1 Start"));

        // MaxCarsOnTrack is min(level, 10): 2 at level 2, 10 at levels 10, 11 and 12.
        for (int level = 2; level <= 12; level++)
        {
            GameController.Instance.CurrLevel = level;
            Assert.Equal(Math.Min(level, 10), RaceController.Instance.MaxCarsOnTrack);
        }
        // Closing the level popup shows the track now allowing 10.
        Assert.Contains("Track 1/10: Car1 L0", host.Execute("tap LevelClose"));
        TestGame.NoExceptions();
    }

    // Rule: idle pay = rate x 60 x 0.01 x (1 + max(0, 1 - min / 480)) / 2 x min(min, 480); under a minute pays none, in any time zone.
    [Fact]
    public void IdleEarningsFormulaAndCap()
    {
        Host host = TestGame.Start();
        TestGame.PlayTutorial(host);
        host.Execute("drag Car0 Start");
        host.Execute("wait 3");
        // Income per second is the income per lap divided by the car speed at level 1.
        double rate = CoreJobsTests.D(GameController.Instance.GetIncomePerLap(1)) / GameController.Instance.GetCarSpeedByLevel(1);
        host = CoreJobsTests.ComeBackLater(host, 1000);
        // Away 1000 min: min(1000, 480) = 480, and 1 + max(0, 1 - 1000/480) = 1, halved to 0.5.
        // Pay is rate x 60 x 0.01 x 0.5 x 480 = 144 x rate.
        Value expected = rate * 60 * 0.01 * 0.5 * 480;
        Assert.Contains("Popup IdleEarnings: While you were away | " + expected.ValueString, host.Show());
        host.Execute("tap IdleClose");
        // Half a minute away, in another time zone, shows no idle popup.
        TestGame.InZone("Asia/Tokyo", () => host = CoreJobsTests.ComeBackLater(host, 0.5));
        Assert.DoesNotContain("Popup IdleEarnings", host.Show());
        TestGame.NoExceptions();
    }

    // Rule: the last car cannot be sold: the balance stays and the car goes back to its spot.
    [Fact]
    public void SellLastCarRefused()
    {
        Host host = TestGame.Start();
        TestGame.PlayTutorial(host);
        Car car = host.FindCar(0);
        // Refused also checks that money is unchanged; the same car object is back within 0.3 of
        // Spot0.
        Refused(host, "drag Car0 Sell", "Can't sell your last car");
        Assert.Same(car, host.FindCar(0));
        Assert.True(Vector3.Distance(car.transform.position, ParkingController.Instance.GetParkingSpotById(0).transform.position) < 0.3f);
        TestGame.NoExceptions();
    }

    // Rule: the save file is encrypted, and what a load brings back saves again as it was (racers racing).
    [Fact]
    public void SaveRoundTripAndEncryption()
    {
        Host host = TestGame.Start();
        TestGame.PlayTutorial(host);
        CoreJobsTests.SaveWithRacer(host);
        string text = File.ReadAllText(CoreJobsTests.SaveFile(host));
        // The file holds no "{", so the saved object is not stored as plain text. Decrypting and
        // encrypting again gives the same text.
        Assert.DoesNotContain("{", text);
        Assert.Equal(text, EncryptionHelper.Encrypt(EncryptionHelper.Decrypt(text)));
        GameData saved = CoreJobsTests.ReadSave(host);

        host = TestGame.Restart(host);
        // Pausing saves again, so the file now holds what the load restored.
        host.Execute("pause");
        GameData again = CoreJobsTests.ReadSave(host);
        Func<GameData, string> spots = d => string.Join(";", d.parkingSpotsData.Select(p => p.spotId + "," + p.isActive + "," + p.hasCar + "," + p.carData.carLevel + "," + p.carData.isRacing));
        Func<GameData, string> general = d => string.Join(";", d.watchedTutorial, d.carsPurchased, d.currentLevel, d.currentExperience, d.currentCarsOwned,
            d.maxCarsOnTrack, d.highestCarLevel, d.upgradesShown, d.areaUnlocked, string.Join(",", d.carsBought), string.Join(",", d.discountCars));
        Assert.Equal(spots(saved), spots(again));
        // Spot 0 is saved active with a level 1 car that is still racing.
        Assert.Contains("0,True,True,1,True", spots(again));
        Assert.Equal(general(saved), general(again));
        // Currency minus lifetime earnings is compared as value x 10^exp, to two decimals, so
        // money earned into both between the two saves cancels out.
        Assert.Equal(saved.currentCurrencyVal * Math.Pow(10, saved.currentCurrencyExp) - saved.lifetimeEarningsVal * Math.Pow(10, saved.lifetimeEarningsExp),
            again.currentCurrencyVal * Math.Pow(10, again.currentCurrencyExp) - again.lifetimeEarningsVal * Math.Pow(10, again.lifetimeEarningsExp), 2);
        Assert.Equal(saved.freeCarAdCooldown, again.freeCarAdCooldown, 0);
        Assert.Equal(saved.freeSpinCooldown, again.freeSpinCooldown, 0);
        TestGame.NoExceptions();
    }

    // Rule: a bought car counts toward the upgrade offer when its level is at least half of (highest level less 4).
    [Fact]
    public void CountedPurchases()
    {
        Host host = TestGame.Start();
        TestGame.PlayTutorial(host);
        GameController gc = GameController.Instance;
        // Highest level 10: half of 10 - 4 is 3. The level 2 car does not count; the level 3 car
        // does.
        TestGame.UnlockCarsUpTo(10);
        gc.CurrCurrency = 1e6;
        host.Execute("tap Shop");
        host.Execute("tap ShopBuy2");
        Assert.Equal(0, gc.CarsPurchased);
        host.Execute("tap ShopBuy3");
        Assert.Equal(1, gc.CarsPurchased);
        TestGame.NoExceptions();
    }

    // Rule: a crate's level lies within two of half of (highest level less 4), rounded up: 3 to 7 at highest level 13.
    [Fact]
    public void CrateLevelRange()
    {
        TestGame.Start();
        // Highest level 13: (13 - 4) / 2 = 4.5, rounded up to 5; plus or minus 2 gives 3 to 7.
        GameController.Instance.UnlockCar(13, false);
        RandomRewardController crates = Resources.FindObjectsOfTypeAll(typeof(RandomRewardController)).Cast<RandomRewardController>().Single();
        MethodInfo getCarLevel = typeof(RandomRewardController).GetMethod("GetCarLevel", BindingFlags.NonPublic | BindingFlags.Instance);
        // Calls the private GetCarLevel through reflection 200 times; both ends must turn up among
        // the samples.
        int[] levels = Enumerable.Range(0, 200).Select(_ => (int)getCarLevel.Invoke(crates, null)).ToArray();
        Assert.Equal((3, 7), (levels.Min(), levels.Max()));
    }

    // Rule: an experience particle goes back to its pool once, so the pool hands out distinct particles.
    [Fact]
    public void ExpParticleReturnsToPoolOnce()
    {
        Host host = TestGame.Start();
        host.Execute("tap Buy");
        host.Execute("tap Buy");
        host.Execute("drag Car1 Car0");
        // After the merge and three seconds, the launched particle is back in its pool.
        host.Run(3);
        GameObject prefab = (GameObject)typeof(Car).GetField("expParticlesPrefab", BindingFlags.NonPublic | BindingFlags.Instance).GetValue(host.FindCar(0));
        // Reads the private prefab field by reflection. Six spawns must give six different
        // objects, which fails if a particle was returned twice.
        Assert.Equal(6, Enumerable.Range(0, 6).Select(_ => ObjectPoolManager.Instance.SpawnObject(prefab)).Distinct().Count());
        TestGame.NoExceptions();
    }

    // Rule: the upgrade offer opens and closes alone: an unlock popup open beside it stays open.
    [Fact]
    public void UpgradeOfferClosesAlone()
    {
        Host host = TestGame.Start();
        TestGame.PlayTutorial(host);
        GameController.Instance.CurrCurrency = 1e6;
        GameController.Instance.CarsPurchased = 4;
        // UnlockCar opens the unlock popup. The buy is the fifth counted purchase, so the upgrade
        // offer opens beside it.
        GameController.Instance.UnlockCar(5);
        host.Execute("tap Shop");
        Assert.Contains("Popup Upgrade", host.Execute("tap ShopBuy1"));
        // Closing the offer leaves the unlock popup on screen.
        string closed = host.Execute("tap UpgradeClose");
        Assert.DoesNotContain("Popup Upgrade", closed);
        Assert.Contains("Popup Unlock: [Car5]", closed);
        TestGame.NoExceptions();
    }

    // Rule, cohort PrestigeMode: a visited area's badge stays gone after a restart.
    [Fact]
    public void VisitedAreaBadgeIsSaved()
    {
        Host host = TestGame.Start("PrestigeMode");
        GameController.Instance.UnlockCar(14, false);
        LevelManager.Instance.UpdateUnlockRequirements();
        // Visiting the unlocked area clears its badge; after a restart Area1 shows without (!)
        // while Area0 keeps it.
        host.Execute("tap Area1");
        Assert.Contains("Area Area2", host.Execute("wait 2"));
        host = TestGame.Restart(host);
        Assert.Contains("Area0(!) Area1 ", host.Show());
        TestGame.NoExceptions();
    }
}
