/*
 * Drives the game end to end through a text interface, one feature per test. Each test starts a
 * game with TestGame, usually plays the tutorial, sets singletons such as GameController.Instance
 * directly, then sends commands ("tap", "drag", "touch", "wait", "answer") to the Host and asserts
 * on the screen text each command returns. Singletons are read through Instance after each Start
 * or Restart, and a restarted Host replaces the old one. Every test ends with
 * TestGame.NoExceptions. Three helpers poll for a text, count engine log lines by prefix and
 * measure a ring's rotation.
 */
using System;
using System.Linq;
using Alrenix.ComboPool.Ads;
using Play;
using UnityEngine;
using UnityEngine.Purchasing;
using VoxelBusters.NativePlugins;
using Xunit;

public class FeatureJobsTests
{
    /// <summary>
    /// Product id of the remove-ads purchase, matched against store messages in the settings and
    /// premium tests.
    /// </summary>
    private const string RemoveAds = "com.miterix.tc4.noads";

    /// <summary>
    /// Advances one simulated second per try and returns the first screen that contains the text,
    /// so at most _maxSeconds seconds pass. When the text never shows, or _maxSeconds is zero or
    /// less, it fails the test with an xunit exception.
    /// </summary>
    private static string WaitFor(Host _host, string _text, int _maxSeconds)
    {
        for (int i = 0; i < _maxSeconds; i++)
        {
            string screen = _host.Execute("wait 1");
            if (screen.Contains(_text))
            {
                return screen;
            }
        }
        throw new Xunit.Sdk.XunitException("'" + _text + "' did not show within " + _maxSeconds + " s");
    }

    /// <summary>
    /// Counts every entry in the engine log that starts with the prefix, so a test compares the
    /// count before and after an action rather than reading a single line.
    /// </summary>
    private static int LogCount(string _start)
    {
        return Engine.Log.Count(l => l.StartsWith(_start));
    }

    /// <summary>
    /// Forward rotation in degrees from _from to _to, always in [0, 360). C# % keeps the sign of
    /// the dividend, so 360 is added before the second %: from 350 to 10 gives (-340 % 360 + 360) %
    /// 360 = 20. A turn of a full circle or more within one step reads as less.
    /// </summary>
    private static float Turned(float _from, float _to)
    {
        return ((_to - _from) % 360f + 360f) % 360f;
    }

    // Job 12: shop rows up to the highest level less 4, buying, unaffordable rows, a free gift car of the row's level, then a cooldown.
    [Fact]
    public void Job12_Shop()
    {
        Host host = TestGame.Start();
        TestGame.PlayTutorial(host);
        // With level 8 the highest, rows up to 8 - 4 = 4 can be bought, and row 5 shows as locked,
        // needing Car9 (5 + 4).
        TestGame.UnlockCarsUpTo(8);
        GameController.Instance.CurrCurrency = 1000;
        CM_AdController.Instance.CurrFreeCarCooldown = 900;
        // Two frames pass so the values set directly above reach the game before the shop opens.
        host.Frames(2);

        string shop = host.Execute("tap Shop");
        // Prices grow by 2.5 per row: 250, 625, about 1.56K, 3906.25 shown as 3.90K, 9765.6 shown
        // as 9.76K. With 1000 only rows 1 and 2 are affordable.
        Assert.Contains("row 1 Car1 price 250 [ShopBuy1]", shop);
        Assert.Contains("row 2 Car2 price 625 [ShopBuy2] [ShopAd2 FREE!]", shop);
        Assert.Contains("row 4 Car4 price 3.90K (cannot buy) |", shop);
        Assert.Contains("row 5 Car5 price 9.76K (cannot buy) (needs Car9)", shop);
        // Buying row 1 leaves 1000 - 250 = 750 and places a level 1 car on the first free spot.
        string bought = host.Execute("tap ShopBuy1");
        Assert.Contains("Balance 750", bought);
        Assert.Contains("Spot1 Car1 L1", bought);
        // Row 3 costs about 1.56K, more than the 750 left, so its buy button refuses the tap.
        Assert.Equal("'ShopBuy3' cannot be tapped now.", host.Execute("tap ShopBuy3"));
        // The free gift lands wrapped on Spot2 at its row's level and leaves the balance
        // unchanged.
        string gift = host.Execute("tap ShopAd2");
        Assert.Contains("Spot2 Car2 gift L2", gift);
        Assert.Contains("Balance 750", gift);
        // Reopening the shop right after the gift shows no ad button in any row.
        Assert.DoesNotContain("ShopAd", host.Execute("tap Shop"));
        TestGame.NoExceptions();
    }

    // Job 12, cohort DiscountRV: the ad button takes 10 % off its row.
    [Fact]
    public void Job12_ShopDiscountCohort()
    {
        Host host = TestGame.Start("DiscountRV");
        TestGame.PlayTutorial(host);
        TestGame.UnlockCarsUpTo(8);
        GameController.Instance.CurrCurrency = 1e6;
        host.Frames(2);

        // With 1e6 every row up to 4 is affordable; in this cohort row 4 carries the discount ad
        // button.
        Assert.Contains("row 4 Car4 price 3.90K [ShopBuy4] [ShopAd4 -10%!]", host.Execute("tap Shop"));
        string discounted = host.Execute("tap ShopAd4");
        Assert.Contains("Meanwhile: rewarded video ad", discounted);
        // 3906.25 x 0.9 = 3515.6, shown as 3.51K; the row now shows its discount and no longer its
        // ad button.
        Assert.Contains("row 4 Car4 price 3.51K [ShopBuy4] discount -10%", discounted);
        Assert.DoesNotContain("ShopAd4", discounted);
        // 1,000,000 - 3515.6 = 996,484.4, shown as 996.48K.
        Assert.Contains("Balance 996.48K", host.Execute("tap ShopBuy4"));
        TestGame.NoExceptions();
    }

    // Job 13: hyper mode doubles lap speed for 60 s with a countdown, then back to normal.
    [Fact]
    public void Job13_HyperMode()
    {
        Host host = TestGame.Start();
        TestGame.PlayTutorial(host);
        host.Execute("drag Car0 Start");
        // Thirty seconds of racing gives the rate to compare against; hyper mode must double it,
        // 12.925 x 2 shown as 25.85.
        Assert.Contains("per second 12.92", host.Execute("wait 30"));

        string hyper = host.Execute("tap Hyper");
        Assert.Contains("per second 25.85", hyper);
        Assert.Contains("hyper mode 0:59", hyper);
        // Time left is above 59 s right after the tap, while the countdown already reads 0:59.
        Assert.True(CM_AdController.Instance.HypermodeTimeLeft > 59f);
        // Thirty seconds later the countdown reads 0:29, and after another thirty the mode has
        // ended.
        Assert.Contains("hyper mode 0:29", host.Execute("wait 30"));
        string after = host.Execute("wait 30");
        Assert.DoesNotContain("hyper mode", after);
        Assert.Contains("per second 12.92", after);
        // The spaces match the Hyper button as a standalone token in the screen text.
        Assert.Contains(" Hyper ", after);
        bool called = false;
        // The hypermode video call returns true and runs its callback before it returns.
        Assert.True(CM_AdController.Instance.ShowHypermodeVideo(() => called = true));
        Assert.True(called);
        TestGame.NoExceptions();
    }

    // Job 13, cohort HypermodeExtensionRV: the button then extends hyper mode by 150 s, and not again past 150 s left.
    [Fact]
    public void Job13_HyperModeExtensionCohort()
    {
        Host host = TestGame.Start("HypermodeExtensionRV");
        TestGame.PlayTutorial(host);
        host.Execute("wait 30");
        // The first tap starts hyper mode and the Hyper button stays on screen in this cohort.
        Assert.Contains(" Hyper ", host.Execute("tap Hyper"));

        // The second tap plays a rewarded video and adds 150 s: about 59 + 150 = 209 s, shown as
        // 3:29. With more than 150 s left the button is hidden.
        string extended = host.Execute("tap Hyper");
        Assert.Contains("Meanwhile: rewarded video ad", extended);
        Assert.Contains("hyper mode 3:29", extended);
        Assert.DoesNotContain(" Hyper ", extended);
        // 209 - 120 = 89 s, shown as 1:29.
        Assert.Contains("hyper mode 1:29", host.Execute("wait 120"));
        TestGame.NoExceptions();
    }

    // Job 16: after the tutorial and with no popup open, a crate of a lower level drops onto a free spot.
    [Fact]
    public void Job16_CrateDrop()
    {
        Host host = TestGame.Start();
        TestGame.PlayTutorial(host);
        // With the wheel popup open for 95 s, no crate drops and Spot1 stays empty.
        host.Execute("tap Wheel");
        Assert.Contains("Spot1 empty", host.Execute("wait 95"));
        host.Execute("tap WheelClose");

        // Once the popup closes, a crate shows within 10 s on the first free spot, at level 0.
        string crate = WaitFor(host, "crate", 10);
        Assert.Contains("Spot1 Car1 crate L0", crate);
        Assert.DoesNotContain("GoldTruck", crate);
        TestGame.NoExceptions();
    }

    // Job 16, cohort GoldTruck: each touch pays a share of a shop price, three end it, and it leaves by itself after 10 s.
    [Fact]
    public void Job16_GoldTruckCohort()
    {
        Host host = TestGame.Start("GoldTruck");
        TestGame.PlayTutorial(host);
        WaitFor(host, "GoldTruck", 90);
        GameController gc = GameController.Instance;
        // Money is read as balance plus CurrencyToAdd, so a payout still waiting to be credited
        // counts too. The reference price is the first shop row.
        Alrenix.CarMerger.Value price = gc.GetShopCarPrice(0), before = gc.CurrCurrency + gc.CurrencyToAdd;
        host.Execute("touch GoldTruck");
        Alrenix.CarMerger.Value share = gc.CurrCurrency + gc.CurrencyToAdd - before;
        // One touch must pay between 10 % and 50 % of the row price, divided by 3.
        Assert.True(share >= price * 0.1 / 3 && share <= price * 0.5 / 3);
        host.Execute("touch GoldTruck");
        // The third touch removes the truck from the screen.
        Assert.DoesNotContain("GoldTruck", host.Execute("touch GoldTruck"));
        Alrenix.CarMerger.Value paid = gc.CurrCurrency + gc.CurrencyToAdd - before;
        // Three touches pay three times the first share within 1 %, so every touch pays the same
        // amount.
        Assert.True(paid > share * 2.99 && paid < share * 3.01);

        // Waits up to 180 s for the next truck, then leaves it untouched.
        WaitFor(host, "GoldTruck", 180);
        before = gc.CurrCurrency + gc.CurrencyToAdd;
        // It is still there after 9 s and gone by 11 s, without paying anything.
        Assert.Contains("GoldTruck", host.Execute("wait 9"));
        Assert.DoesNotContain("GoldTruck", host.Execute("wait 2"));
        Assert.True(gc.CurrCurrency + gc.CurrencyToAdd == before);
        TestGame.NoExceptions();
    }

    // Job 17: a wrapped car cannot be dragged, opens at once when touched or by itself after a few seconds.
    [Fact]
    public void Job17_Gifts()
    {
        Host host = TestGame.Start();
        TestGame.PlayTutorial(host);
        // Third argument true spawns the car gift-wrapped; both land on the first free spots at
        // level 2.
        GameController.Instance.SpawnNewCar(2, false, true);
        GameController.Instance.SpawnNewCar(2, false, true);
        host.Run(1);

        // Dragging a wrapped car is refused: it stays on Spot1 and Spot3 stays empty.
        string stuck = host.Execute("drag Car1 Spot3");
        Assert.Contains("Spot1 Car1 gift L2 | Spot2 Car2 gift L2", stuck);
        Assert.Contains("Spot3 empty", stuck);
        host.Execute("touch Car1");
        // A touch opens the gift within a second; the other stays wrapped.
        Assert.Contains("Spot1 Car1 L2 | Spot2 Car2 gift L2", host.Execute("wait 1"));
        // Car names follow their spot, so the moved car shows as Car3 on Spot3.
        Assert.Contains("Spot3 Car3 L2", host.Execute("drag Car1 Spot3"));
        // The untouched gift opens by itself within 10 s.
        Assert.Contains("Spot2 Car2 L2", host.Execute("wait 10"));
        TestGame.NoExceptions();
    }

    // Job 18: the 5th counted purchase offers an upgrade; accepting raises that car a level; the first close asks for a rating.
    [Fact]
    public void Job18_UpgradeOffer()
    {
        Host host = TestGame.Start();
        TestGame.PlayTutorial(host);
        // Highest level 5 makes only row 1 buyable (5 - 4 = 1).
        GameController.Instance.UnlockCar(5, false);
        GameController.Instance.CurrCurrency = 1e6;
        // Four counted purchases already made, so buying row 1 is the fifth and opens the offer
        // with the bought car and its next level.
        GameController.Instance.CarsPurchased = 4;
        host.Execute("tap Shop");

        string offer = host.Execute("tap ShopBuy1");
        Assert.Contains("Popup Upgrade: Upgrade your new car? | [Car1] | [Car2]", offer);
        Assert.Contains("Spot1 Car1 L1", offer);
        host.Execute("tap UpgradeWatch");
        // After watching, the car on Spot1 is one level higher, the offer is gone and the rate-us
        // prompt is open.
        string upgraded = host.Execute("wait 3");
        Assert.Contains("Spot1 Car1 L2", upgraded);
        Assert.DoesNotContain("Popup Upgrade", upgraded);
        Assert.Contains("Popup RateUs", upgraded);
        host.Execute("tap RateLater");

        // 9 + 1 = 10, the next multiple of five, so the offer opens again.
        GameController.Instance.CarsPurchased = 9;
        host.Execute("tap Shop");
        Assert.Contains("Popup Upgrade", host.Execute("tap ShopBuy1"));
        host.Execute("tap UpgradeClose");
        // Closing this offer leaves the stored rate-us try count at 0.
        Assert.Equal(0, PlayerPrefs.GetInt("RateUs_TryCount", 0));
        // With UpgradesShown forced to 5, closing the offer on the 15th purchase raises the try
        // count to 1.
        UpgradeCarPopup.Instance.UpgradesShown = 5;
        GameController.Instance.CarsPurchased = 14;
        Assert.Contains("Popup Upgrade", host.Execute("tap ShopBuy1"));
        host.Execute("tap UpgradeClose");
        Assert.Equal(1, PlayerPrefs.GetInt("RateUs_TryCount", 0));
        TestGame.NoExceptions();
    }

    // Job 19: a spin slows down, snaps to a segment, the other ring turns next; no closing while spinning.
    [Fact]
    public void Job19_PrizeWheel()
    {
        Host host = TestGame.Start();
        DoubleSpinnerController wheel = host.Scenes.Spinner;
        Assert.Contains("Popup Wheel", host.Execute("tap Wheel"));
        // While the spin runs, the close button answers "spinning" and the popup stays open.
        host.Execute("tap Spin");
        Assert.Contains("spinning", host.Execute("tap WheelClose"));
        host.Execute("tap BonusSpin");

        // Rotation per frame is measured right after the bonus spin starts and again 3 s later;
        // the later one must be under a quarter of the first.
        float a = wheel.innerRing.localEulerAngles.z;
        host.Frames(1);
        float fast = Turned(a, wheel.innerRing.localEulerAngles.z);
        host.Run(3f);
        a = wheel.innerRing.localEulerAngles.z;
        host.Frames(1);
        Assert.True(Turned(a, wheel.innerRing.localEulerAngles.z) < fast / 4);

        // Runs frame by frame until the wheel reports it stopped, then keeps the angle it stopped
        // at.
        while (wheel.IsSpinning)
        {
            host.Frames(1);
        }
        float end = wheel.innerRing.localEulerAngles.z;
        host.Run(2);
        float inner = wheel.innerRing.localEulerAngles.z, outer = wheel.outerRing.localEulerAngles.z;
        // Two seconds later the inner ring sits on a multiple of 45 degrees, checked to a
        // thousandth of a degree.
        Assert.Equal(0, Mathf.RoundToInt(inner * 1000) % 45000);
        // The snap moves at most half a segment. (end - inner + 540) % 360 - 180 folds the
        // difference into [-180, 180): end 350, inner 0 gives 890 % 360 - 180 = -10, within 22.5.
        Assert.True(Math.Abs((end - inner + 540) % 360 - 180) <= 22.5f, end + " snapped to " + inner);
        host.Run(1);
        // The inner ring stays still for another second while the outer ring has kept turning.
        Assert.Equal(inner, wheel.innerRing.localEulerAngles.z);
        Assert.NotEqual(outer, wheel.outerRing.localEulerAngles.z);

        host.Execute("tap BonusSpin");
        host.Run(7);
        // After the second bonus spin and 7 s, the outer ring has also snapped to a multiple of 45
        // degrees, and the popup can close.
        Assert.Equal(0, Mathf.RoundToInt(wheel.outerRing.localEulerAngles.z * 1000) % 45000);
        Assert.DoesNotContain("Popup Wheel", host.Execute("tap WheelClose"));
        TestGame.NoExceptions();
    }

    // Job 20: the settings menu opens and closes; sound and language survive a restart; the store is asked; the leaderboard shows the score the updater reported.
    [Fact]
    public void Job20_SettingsMenu()
    {
        Host host = TestGame.Start();
        Assert.Contains("Popup Menu", host.Execute("tap MenuButton"));
        Assert.Contains("[SoundOff]", host.Execute("tap Sound"));
        host.Execute("tap Language");
        host.Execute("tap Lang3");
        // No purchase has been marked paid, so restore finds none and the premium purchase is
        // declined.
        Assert.Contains("store: restoring 0 purchase(s)", host.Execute("tap Restore"));
        Assert.Contains("store: purchase of " + RemoveAds + " declined", host.Execute("tap Premium"));
        Assert.False(VoodooSauce.IsPremium());
        Assert.DoesNotContain("Popup Menu", host.Execute("tap MenuClose"));

        // Muted is reset before the restart, so the muted state checked after it must come from
        // the saved setting.
        AudioController.Muted = false;
        host = TestGame.Restart(host);
        string menu = host.Execute("tap MenuButton");
        // The sound and language choices survive the restart, and the Premium button is still
        // offered.
        Assert.Contains("[SoundOff] | Français", menu);
        Assert.True(AudioController.Muted);
        Assert.Contains(" Premium ", menu);
        Assert.Contains("Meanwhile: leaderboard: ", host.Execute("tap Leaderboard"));

        host.Execute("tap MenuClose");
        TestGame.PlayTutorial(host);
        // After the tutorial and 121 s, the leaderboard must show the current lifetime earnings as
        // a long.
        host.Execute("wait 121");
        host.Execute("tap MenuButton");
        Assert.Contains("Meanwhile: leaderboard: LifetimeEarnings " + GameController.Instance.LifetimeEarnings.ToLong(), host.Execute("tap Leaderboard"));
        TestGame.NoExceptions();
    }

    // Job 21: the rate-us prompt shows on request; Later brings it back after 3 more requests, every time; Rate and Never end it for good.
    [Fact]
    public void Job21_RateUsPrompt()
    {
        Host host = TestGame.Start();
        // Twice over: a request shows the prompt, Later dismisses it, the next three requests show
        // nothing, and the request after that shows it again.
        for (int later = 0; later < 2; later++)
        {
            ImprovedRateUsPrompt.Instance.RequestRateUs();
            Assert.Contains("Popup RateUs", host.Show());
            host.Execute("tap RateLater");
            for (int i = 0; i < 3; i++)
            {
                ImprovedRateUsPrompt.Instance.RequestRateUs();
                Assert.DoesNotContain("Popup RateUs", host.Execute("wait 1"));
            }
        }
        ImprovedRateUsPrompt.Instance.RequestRateUs();
        Assert.Contains("Popup RateUs", host.Show());
        // Rate opens the store page and closes the prompt; after a restart a request still shows
        // nothing.
        Assert.Contains("opened market://details?id=", host.Execute("tap RateRate"));
        Assert.DoesNotContain("Popup RateUs", host.Execute("wait 2"));
        host = TestGame.Restart(host);
        ImprovedRateUsPrompt.Instance.RequestRateUs();
        Assert.DoesNotContain("Popup RateUs", host.Execute("wait 1"));

        // A fresh start, then Never; after a restart a request again shows nothing.
        host = TestGame.Start();
        ImprovedRateUsPrompt.Instance.RequestRateUs();
        host.Execute("tap RateNever");
        host = TestGame.Restart(host);
        ImprovedRateUsPrompt.Instance.RequestRateUs();
        Assert.DoesNotContain("Popup RateUs", host.Execute("wait 1"));
        TestGame.NoExceptions();
    }

    // Job 22: the native rate dialog: Later keeps asking, Yes opens the store page and stops, No stops; a stopped one answers false.
    [Fact]
    public void Job22_NativeRateDialog()
    {
        Host host = TestGame.Start();
        // RateRequest returns true while the dialog may still be asked, and the dialog shows with
        // its three answers.
        Assert.True(RateUs.Instance.RateRequest());
        Assert.Contains("Dialog \"Having fun?\": Do you want to rate us? [Yes] [No] [Later]", host.Show());
        host.Execute("answer Later");
        Assert.True(RateUs.Instance.RateRequest());
        // After Later it can be asked again; Yes opens the store page.
        Assert.Contains("opened market://details?id=", host.Execute("answer Yes"));
        // After Yes, requests return false and no dialog stays open.
        Assert.False(RateUs.Instance.RateRequest());
        Assert.Null(NPBinding.UI.OpenDialog);

        host = TestGame.Start();
        // The same holds when the first answer is No.
        RateUs.Instance.RateRequest();
        host.Execute("answer No");
        Assert.False(RateUs.Instance.RateRequest());
        Assert.Null(NPBinding.UI.OpenDialog);
        TestGame.NoExceptions();
    }

    // Job 23, cohort PrestigeMode: car level 14 shows the postcard and unlocks the next area, which loads reskinned with its own save.
    [Fact]
    public void Job23_Areas()
    {
        Host host = TestGame.Start("PrestigeMode");
        TestGame.PlayTutorial(host);
        ParkingController pc = ParkingController.Instance;
        // Two level 13 cars on Spots 1 and 2; merging them reaches level 14, which unlocks the
        // next area. Until then no Area1 button shows.
        GameController.Instance.SpawnNewCarFromLoad(pc.GetParkingSpotById(1), 13);
        GameController.Instance.SpawnNewCarFromLoad(pc.GetParkingSpotById(2), 13);
        host.Run(1);
        Assert.DoesNotContain("Area1", host.Show());

        string unlocked = host.Execute("drag Car2 Car1");
        Assert.Contains("Popup Unlock: [Car14] | New car unlocked!", unlocked);
        string postcard = host.Execute("tap UnlockClose");
        // Closing the car unlock popup shows the area postcard, and both area buttons carry a (!)
        // badge.
        Assert.Contains("Popup Unlock: [Area2Postcard] | New area unlocked!", postcard);
        Assert.Contains("Area0(!) Area1(!)", postcard);
        host.Execute("tap UnlockClose");

        // Tapping Area1 shows the desert loading screen; two seconds later the reskinned area is
        // loaded.
        Assert.Contains("loading screen: Welcome to the desert", host.Execute("tap Area1"));
        string desert = host.Execute("wait 2");
        Assert.Contains("Area Area2 (Area2Background)", desert);
        // The new area starts on its own balance of 1.00K, and the save file exists in the data
        // directory.
        Assert.Contains("Balance 1.00K", desert);
        Assert.True(System.IO.File.Exists(host.DataDir + "/data.txt"));
        host.Execute("tap Area0");
        string city = host.Execute("wait 2");
        Assert.Contains("Area Main (MainBackground)", city);
        // Returning to the main area brings back its own state, with the merged level 14 car on
        // Spot1.
        Assert.Contains("Spot1 Car1 L14", city);
        TestGame.NoExceptions();
    }

    // Job 24: banner at start until it has a size; interstitials only under the display conditions; rewarded videos and the rewarded interstitial call back.
    [Fact]
    public void Job24_Ads()
    {
        Host host = TestGame.Start();
        // One banner is created at start.
        Assert.Equal(1, LogCount("MoPub: banner created"));
        GameController.Instance.UnlockCar(5, false);
        host.Execute("tap Shop");
        host.Execute("tap ShopClose");
        // Shortly after start, opening the shop shows no interstitial.
        Assert.DoesNotContain("interstitial", host.Execute("tap Shop"));
        int called = 0;
        // When no interstitial is shown, the rewarded-interstitial callback runs at once.
        CM_AdController.Instance.ShowRewardedInterstitial(() => called++);
        Assert.Equal(1, called);

        host.Execute("tap ShopClose");
        // After 60 s the banner has not been created again, and the next shop opening shows an
        // interstitial.
        host.Run(60);
        Assert.Equal(1, LogCount("MoPub: banner created"));
        Assert.Contains("Meanwhile: interstitial ad", host.Execute("tap Shop"));
        host.Execute("tap ShopClose");
        // Reopening the shop right after shows none.
        Assert.DoesNotContain("interstitial", host.Execute("tap Shop"));

        host.Run(30);
        // Thirty seconds later the callback does not run at once but two frames later, together
        // with a second interstitial in the log.
        CM_AdController.Instance.ShowRewardedInterstitial(() => called++);
        Assert.Equal(1, called);
        host.Frames(2);
        Assert.Equal(2, called);
        Assert.Equal(2, LogCount("MoPub: interstitial shown"));
        // Completing the rewarded interstitial again does not run the callback a second time.
        CM_AdController.Instance.OnCompletedRewardedInterstitial();
        Assert.Equal(2, called);

        bool? rewarded = null;
        // The rewarded video reports true to its callback two frames later and logs one video
        // shown.
        Ad.Instance.ShowRewardAd(b => rewarded = b);
        host.Frames(2);
        Assert.True(rewarded);
        Assert.Equal(1, LogCount("MoPub: rewarded video shown"));
        TestGame.NoExceptions();
    }

    // Job 25: only a paid purchase makes the player premium: no banner or interstitial, premium buttons checked, kept after a restart.
    [Fact]
    public void Job25_Premium()
    {
        Host host = TestGame.Start();
        host.Execute("tap MenuButton");
        // Marking the product paid makes the store accept the purchase, unlike the declined one in
        // the settings test.
        BillingStore.MarkPaid(RemoveAds);
        Assert.Contains("store: purchase of " + RemoveAds + " paid", host.Execute("tap Premium"));
        host.Execute("tap MenuClose");
        string menu = host.Execute("tap MenuButton");
        Assert.Contains("[CheckMark]", menu);
        Assert.DoesNotContain(" Premium ", menu);

        host = TestGame.Restart(host);
        // After the restart premium is still set: no banner is created and the menu still shows
        // the check mark.
        Assert.Equal(0, LogCount("MoPub: banner created"));
        Assert.Contains("[CheckMark]", host.Execute("tap MenuButton"));
        host.Execute("tap MenuClose");
        GameController.Instance.UnlockCar(5, false);
        // The 61 s wait and two shop openings would show an interstitial without premium, as in
        // the ads test; here none is shown.
        host.Run(61);
        host.Execute("tap Shop");
        host.Execute("tap ShopClose");
        host.Execute("tap Shop");
        Assert.Equal(0, LogCount("MoPub: interstitial shown"));
        TestGame.NoExceptions();
    }

    // Job 26: local notifications reach the device with title, text, date and repeat.
    [Fact]
    public void Job26_LocalNotifications()
    {
        TestGame.Start();
        // Initialization registers alert, badge and sound notifications with the device service.
        NotificationManager.Initialize();
        Assert.Equal(NotificationType.Alert | NotificationType.Badge | NotificationType.Sound, NPBinding.NotificationService.RegisteredTypes);
        DateTime date = new DateTime(2030, 1, 2, 3, 4, 5);
        NotificationManager.ScheduleNotification("Cars", "Your cars earned money", date);
        NotificationManager.RepeatNotification("Race", "Come back", date.AddDays(1), eNotificationRepeatInterval.DAY);

        // The one-off notification is the second last scheduled and the daily one the last; each
        // tuple is compared field by field in one assertion.
        CrossPlatformNotification once = NPBinding.NotificationService.Scheduled[NPBinding.NotificationService.Scheduled.Count - 2];
        CrossPlatformNotification daily = NPBinding.NotificationService.Scheduled.Last();
        Assert.Equal(("Cars", "Your cars earned money", date), (once.AndroidProperties.ContentTitle, once.AlertBody, once.FireDate));
        Assert.Equal(("Race", "Come back", date.AddDays(1), eNotificationRepeatInterval.DAY),
            (daily.AndroidProperties.ContentTitle, daily.AlertBody, daily.FireDate, daily.RepeatInterval));
        TestGame.NoExceptions();
    }

    // Job 27: the pool preloads, hands out pooled or new copies, takes them back now or later; lap texts and exp particles use it.
    [Fact]
    public void Job27_ObjectPool()
    {
        Host host = TestGame.Start();
        // Five reward texts exist right after start, and the tutorial adds none. Five experience
        // particles exist, and every reward text is inactive.
        Assert.Equal(5, Resources.FindObjectsOfTypeAll(typeof(RewardText)).Length);
        TestGame.PlayTutorial(host);
        Assert.Equal(5, Resources.FindObjectsOfTypeAll(typeof(RewardText)).Length);
        Assert.Equal(5, Resources.FindObjectsOfTypeAll(typeof(ExperienceParticles)).Length);
        Assert.DoesNotContain(Resources.FindObjectsOfTypeAll(typeof(RewardText)), o => ((Component)o).gameObject.activeSelf);

        // A new object made into a prefab tests the pool apart from game objects.
        GameObject prefab = new GameObject("Token");
        Engine.MakePrefab(prefab);
        ObjectPoolManager pool = ObjectPoolManager.Instance;
        // Two copies are preloaded; two frames pass before spawning.
        pool.PreloadObject(prefab, 2);
        host.Frames(2);
        GameObject pooled = pool.SpawnObject(prefab), fresh = pool.SpawnObject(prefab);
        Assert.True(pooled.activeSelf && pooled.transform.parent == null);
        // The two spawned copies sit at x 0 and x 100, and the first is active and unparented.
        Assert.Equal((0f, 100f), (pooled.transform.position.x, fresh.transform.position.x));
        Assert.True(pool.RemoveObject(pooled));
        Assert.False(pooled.activeSelf);
        // Removal with a delay keeps the object active until the delay ends: active at 0.5 s,
        // inactive at 1.5 s.
        pool.RemoveObject(fresh, 1f);
        host.Run(0.5f);
        Assert.True(fresh.activeSelf);
        host.Run(1f);
        Assert.False(fresh.activeSelf);
        // Both returned objects end under the same parent.
        Assert.Equal(pooled.transform.parent, fresh.transform.parent);

        GameObject other = new GameObject("Mark");
        Engine.MakePrefab(other);
        Quaternion turned = Quaternion.Euler(0f, 0f, 90f);
        // The spawn overload sets position, local scale and rotation on the copy.
        GameObject placed = pool.SpawnObject(other, Vector3.one, Vector3.one * 2f, turned);
        Assert.Equal((Vector3.one, Vector3.one * 2f, turned), (placed.transform.position, placed.transform.localScale, placed.transform.rotation));
        TestGame.NoExceptions();
    }

    // Job 28: camera view, kept objects, the scene loader, the ad button disabler, the badge pulse, exp particles and notifications.
    [Fact]
    public void Job28_ScreenHelpers()
    {
        Host host = TestGame.Start("PrestigeMode");
        // PrestigeMode start: orthographic size 5.8, active scene Main, and a level manager
        // present.
        Assert.Equal(5.8f, Camera.main.orthographicSize);
        Assert.Equal(Scenes.Main, UnityEngine.SceneManagement.SceneManager.GetActiveScene().name);
        Assert.True(host.Scenes.LevelManager != null);

        // Two buys and a merge launch an experience particle; exactly one is active. Within 0.5 s
        // it covers over nine tenths of its distance to the experience bar.
        host.Execute("tap Buy");
        host.Execute("tap Buy");
        host.Execute("drag Car1 Car0");
        Vector3 bar = GameController.Instance.expParticleTarget.transform.position;
        ExperienceParticles particles = Resources.FindObjectsOfTypeAll(typeof(ExperienceParticles)).Cast<ExperienceParticles>().Single(p => p.gameObject.activeSelf);
        float far = Vector3.Distance(particles.transform.position, bar);
        host.Run(0.5f);
        Assert.True(Vector3.Distance(particles.transform.position, bar) < far / 10);

        host.Execute("tap UnlockClose");
        host.Execute("drag Car0 Start");
        host.Execute("wait 12");
        host.Execute("tap Recall0");
        // Right after the recall the Hyper button is absent.
        Assert.DoesNotContain("Hyper", host.Execute("wait 1"));
        // Selling the last car shows a notice; once hidden, the popup is inactive 1.5 s later.
        Assert.Contains("Notice: Can't sell your last car", host.Execute("drag Car0 Sell"));
        Assert.True(InformationPopupController.Instance.IsActive);
        InformationPopupController.Instance.HideNotification();
        host.Run(1.5f);
        Assert.False(InformationPopupController.Instance.IsActive);
        // Thirty seconds later the Hyper button is back.
        Assert.Contains(" Hyper ", host.Execute("wait 30"));
        TestGame.UnlockCarsUpTo(5);
        CM_AdController.Instance.CanGetFreeCar = true;
        host.Execute("tap Shop");
        host.Execute("tap ShopClose");
        // Twice over, the shop badge follows CanGetFreeCar within 30 s: inactive when false,
        // active when true.
        for (int i = 0; i < 2; i++)
        {
            CM_AdController.Instance.CanGetFreeCar = false;
            host.Execute("wait 30");
            Assert.False(host.Scenes.ShopBadge.activeSelf);
            CM_AdController.Instance.CanGetFreeCar = true;
            host.Execute("wait 30");
            Assert.True(host.Scenes.ShopBadge.activeSelf);
        }
        host.Execute("tap Shop");
        host.Execute("tap ShopClose");
        // After the shop is opened and closed, the badge has no running tween.
        Assert.False(DG.Tweening.DOTween.IsTweening(host.Scenes.ShopBadge.transform));

        // Unlocking level 14 and updating the requirements makes the second area's badge pulse, so
        // its scale changes within 0.1 s.
        GameController.Instance.UnlockCar(14, false);
        LevelManager.Instance.UpdateUnlockRequirements();
        host.Frames(1);
        Transform badge = LevelManager.Instance.levelSettings[1].NotificationIcon.transform;
        Vector3 scale = badge.localScale;
        host.Run(0.1f);
        Assert.NotEqual(scale, badge.localScale);
        TestGame.NoExceptions();
    }
}
