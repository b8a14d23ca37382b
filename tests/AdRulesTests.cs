/*
 * xUnit tests in two groups: the first checks Value, a number kept as a core and a power-of-ten
 * exponent, through its normal form, arithmetic, comparisons and display strings; the rest start
 * the game in a test Host (TestGame.Start, then Run or Execute to advance it) and check ad timing,
 * cohort choice, free car videos, shop rows and hyper mode. PlayerPrefs and the game's static
 * instances carry state across calls, so each game test starts its own host, plays the tutorial
 * before using game screens, and ends with TestGame.NoExceptions.
 */
using System;
using System.Collections.Generic;
using Alrenix.CarMerger;
using FenvaZo;
using Play;
using UnityEngine;
using Xunit;

public class AdRulesTests
{
    private static readonly Value Huge = (Value)1e300 * 1e300;

    // Value's normal form: any pair regenerates to 1 <= |core| < 10, zero to 0 x 10^0, and NaN is refused.
    [Fact]
    public void Value_NormalForm()
    {
        // 12345 x 10^2 becomes 1.2345 x 10^6: the core moves four places and the exponent grows by
        // four; rounding to 10 places absorbs float residue.
        Value v = new Value { coreValue = 12345, coreExponent = 2 };
        v.Regenerate();
        Assert.Equal((1.2345, 6L), (Math.Round(v.coreValue, 10), v.coreExponent));
        // -0.00012 x 10^5 becomes -1.2 x 10^1: the core moves up four places, the exponent drops
        // by four, and the sign stays.
        v = new Value { coreValue = -0.00012, coreExponent = 5 };
        v.Regenerate();
        Assert.Equal((-1.2, 1L), (Math.Round(v.coreValue, 10), v.coreExponent));
        // Zero has a single form, so an exponent of 40 is reset to 0.
        v = new Value { coreValue = 0, coreExponent = 40 };
        v.Regenerate();
        Assert.Equal(0L, v.coreExponent);
        v = new Value { coreValue = 2.5e-305, coreExponent = 0 };
        v.Regenerate();
        Assert.Equal((2.5, -305L), (Math.Round(v.coreValue, 10), v.coreExponent));
        Assert.Throws<ArithmeticException>(() => { Value n = new Value { coreValue = double.NaN }; n.Regenerate(); });
    }

    // Value arithmetic across exponents: a far smaller addend adds nothing, products and quotients pass double's range, x/0 throws.
    [Fact]
    public void Value_Arithmetic()
    {
        Assert.Equal(600L, Huge.coreExponent);
        // A gap of 600 orders of magnitude is far beyond double's precision, so adding 1 leaves
        // Huge unchanged in either order.
        Assert.True(Huge + 1 == Huge);
        Assert.True(1 + Huge == Huge);
        // A gap of 15 orders is still within double's precision, so here the sum grows, and it
        // comes out the same in both orders.
        Assert.True((Value)1e20 + 1e5 > 1e20);
        Assert.True((Value)1e5 + 1e20 == (Value)1e20 + 1e5);
        Assert.True(Huge + Huge == Huge * 2);
        Assert.True(Huge - Huge == 0);
        Assert.True(Huge / 1e300 == 1e300);
        // Dividing by Huge gives an exponent of -600; multiplying back must return exactly 3,
        // compared with ==.
        Assert.True((Value)3 / Huge * Huge == 3);
        Assert.Equal(-600L, ((Value)1 / Huge).coreExponent);
        Assert.Throws<DivideByZeroException>(() => Huge / 0);
    }

    // Value comparisons across exponents and signs.
    [Fact]
    public void Value_Comparisons()
    {
        Value minusHuge = (Value)0 - Huge;
        Assert.True(minusHuge < -1);
        // Huge negated and then compared with a tiny positive value: the sign decides before the
        // exponent does.
        Assert.True(minusHuge < (Value)1 / Huge);
        Assert.True((Value)(-1) < -0.5);
        // 9e9 against 5e10: exponent 9 is below 10, which settles it whatever the cores are.
        Assert.True((Value)9e9 < 5e10);
        Assert.True((Value)0 > -1e-5);
        Assert.True(Huge > 1e300);
        Assert.True((Value)2.5 >= 2.5 && (Value)2.5 <= 2.5 && (Value)2.5 != 2.4);
        Assert.True((Value)0 == new Value { coreValue = 0, coreExponent = 7 });
    }

    // Value display: whole numbers under 1000, two decimals and a suffix above, K..T then aa, ab ... ba; the decimal form; ToLong's cap.
    [Fact]
    public void Value_Display()
    {
        // Digits are cut off, not rounded: 999.9 shows 999, and 999999 shows 999.99K instead of
        // 1000.00K.
        Assert.Equal("999", ((Value)999.9).ValueString);
        Assert.Equal("1.00K", ((Value)1000).ValueString);
        Assert.Equal("999.99K", ((Value)999999).ValueString);
        Assert.Equal("1.52K", ((Value)1520).ValueString);
        Assert.Equal("999.99T", ((Value)999.999e12).ValueString);
        // Two-letter suffixes begin at 10^15 with aa, one step per factor of 1000: 10^90 is aa
        // plus 25 steps (az), so 10^91 reads 10.00az, and 10^93 moves on to ba.
        Assert.Equal("1.00aa", ((Value)1e15).ValueString);
        Assert.Equal("10.00az", ((Value)1e91).ValueString);
        Assert.Equal("1.00ba", ((Value)1e93).ValueString);
        Assert.Equal("-1.50K", ((Value)(-1500)).ValueString);
        // The decimal form also cuts off at two places (12.345 gives 12.34), drops trailing zeros
        // (12.5, 12) and keeps an inner zero (12.05).
        Assert.Equal("12.5", ((Value)12.5).ValueStringDecimal);
        Assert.Equal("12.34", ((Value)12.345).ValueStringDecimal);
        Assert.Equal("12.05", ((Value)12.05).ValueStringDecimal);
        Assert.Equal("12", ((Value)12).ValueStringDecimal);
        Assert.Equal("1.23K", ((Value)1234.5).ValueStringDecimal);
        // ToLong cuts toward zero (-2.5 gives -2) and caps values outside long's range at
        // long.MaxValue or long.MinValue.
        Assert.Equal(123L, ((Value)123.999).ToLong());
        Assert.Equal(-2L, ((Value)(-2.5)).ToLong());
        Assert.Equal(long.MaxValue, ((Value)9.3e18).ToLong());
        Assert.Equal(long.MaxValue, Huge.ToLong());
        Assert.Equal(long.MinValue, ((Value)0 - Huge).ToLong());
    }

    // Interstitial display conditions: none before the first delay, the first at once after it, then after the delay between or the max games.
    [Fact]
    public void InterstitialDisplayConditions_Rules()
    {
        Host host = TestGame.Start();
        // Read from the asserts below: 60 s before the first ad, 30 s between ads, or 3 games
        // played.
        InterstitialAdDisplayConditions conditions = new InterstitialAdDisplayConditions(60, 30, 3);
        Assert.False(conditions.AreConditionsMet());
        host.Run(59);
        Assert.False(conditions.AreConditionsMet());
        host.Run(1);
        Assert.True(conditions.AreConditionsMet());

        conditions.InterstitialDisplayed();
        Assert.False(conditions.AreConditionsMet());
        // 29 s is under the 30 s gap, so only the third GamePlayed makes the conditions true.
        host.Run(29);
        conditions.GamePlayed();
        conditions.GamePlayed();
        Assert.False(conditions.AreConditionsMet());
        conditions.GamePlayed();
        Assert.True(conditions.AreConditionsMet());

        // After a display both the game count and the timer count again, so a full 30 s is needed.
        conditions.InterstitialDisplayed();
        Assert.False(conditions.AreConditionsMet());
        host.Run(30);
        Assert.True(conditions.AreConditionsMet());
        TestGame.NoExceptions();
    }

    // Cohort choice: a player without one is drawn once into "Control" or a running test, and keeps it (PlayerPrefs) across draws and restarts.
    [Fact]
    public void Cohort_DrawnOnceAndKept()
    {
        string[] cohorts = { "Control", "HypermodeExtensionRV", "PrestigeMode", "GoldTruck", "DiscountRV" };
        HashSet<string> drawn = new HashSet<string>();
        Host host = TestGame.Start();
        // The key is deleted before each seed, so every call draws again; across 60 seeds all five
        // cohorts must appear.
        for (int seed = 0; seed < 60; seed++)
        {
            PlayerPrefs.DeleteKey("VoodooSauce_Cohort");
            UnityEngine.Random.InitState(seed);
            VoodooSauce.IsPlayerPartOfCohort("Control");
            drawn.Add(PlayerPrefs.GetString("VoodooSauce_Cohort"));
        }
        Assert.Equal(new HashSet<string>(cohorts), drawn);

        PlayerPrefs.DeleteKey("VoodooSauce_Cohort");
        UnityEngine.Random.InitState(7);
        VoodooSauce.IsPlayerPartOfCohort("Control");
        string cohort = PlayerPrefs.GetString("VoodooSauce_Cohort");
        // Once the key holds a cohort, reseeding the random state does not change the answer.
        for (int seed = 0; seed < 20; seed++)
        {
            UnityEngine.Random.InitState(seed);
            Assert.True(VoodooSauce.IsPlayerPartOfCohort(cohort));
        }
        // The restart keeps PlayerPrefs, so the drawn cohort is still there.
        host = TestGame.Restart(host);
        Assert.True(VoodooSauce.IsPlayerPartOfCohort(cohort));
        Assert.Equal(cohort, PlayerPrefs.GetString("VoodooSauce_Cohort"));
        TestGame.NoExceptions();
    }

    // Cohort choice: the settings file's forced index wins over a drawn cohort (5: GoldTruck), and index 1 forces none.
    [Fact]
    public void Cohort_ForcedBySettings()
    {
        // The test edits the shipped settings file in the output folder and restores it in
        // finally, so later tests read it unchanged; if the text "index": 0 is missing, Replace
        // changes nothing.
        string file = System.IO.Path.Combine(AppContext.BaseDirectory, "Resources", "DalmevanSettings.json");
        string shipped = System.IO.File.ReadAllText(file);
        try
        {
            System.IO.File.WriteAllText(file, shipped.Replace("\"index\": 0", "\"index\": 5"));
            TestGame.Start("Control");
            Assert.True(VoodooSauce.IsPlayerPartOfCohort("GoldTruck"));
            Assert.False(VoodooSauce.IsPlayerPartOfCohort("Control"));

            // Index 1 puts the player in no cohort at all, not even Control.
            System.IO.File.WriteAllText(file, shipped.Replace("\"index\": 0", "\"index\": 1"));
            TestGame.Start("Control");
            Assert.False(VoodooSauce.IsPlayerPartOfCohort("Control"));
            Assert.False(VoodooSauce.IsPlayerPartOfCohort("GoldTruck"));
        }
        finally
        {
            System.IO.File.WriteAllText(file, shipped);
        }
        TestGame.NoExceptions();
    }

    // CM_AdController.ShowFreeCarVideo gives the car of the level asked in this request, and nothing during the cooldown.
    [Fact]
    public void FreeCarVideo_GivesTheLevelOfThisRequest()
    {
        Host host = TestGame.Start();
        TestGame.PlayTutorial(host);
        int calls = 0;
        CM_AdController.Instance.CanGetFreeCar = true;
        CM_AdController.Instance.ShowFreeCarVideo(3, () => calls++);
        // The flag is set again before the second request only; the third request, made without
        // it, gives no car and no callback, so Spot3 stays empty and calls stays at 2.
        CM_AdController.Instance.CanGetFreeCar = true;
        CM_AdController.Instance.ShowFreeCarVideo(1, () => calls++);
        CM_AdController.Instance.ShowFreeCarVideo(2, () => calls++);
        string screen = host.Execute("wait 1");
        Assert.Contains("Spot1 Car1 gift L3 | Spot2 Car2 gift L1", screen);
        Assert.Contains("Spot3 empty", screen);
        Assert.Equal(2, calls);
        TestGame.NoExceptions();
    }

    // ShopPopupController.SetupShop decides a row's buyability with that row's own discount, not another row's.
    [Fact]
    public void SetupShop_UsesTheRowsOwnDiscount()
    {
        Host host = TestGame.Start();
        TestGame.PlayTutorial(host);
        GameController gc = GameController.Instance;
        TestGame.UnlockCarsUpTo(8);
        // With 3600 coins, row 4 can be bought only while row 4 itself has the discount; moving
        // the discount to row 3 makes row 4 untappable.
        gc.CurrCurrency = 3600;
        gc.carDiscountCounter[4] = 1;
        host.Execute("tap Shop");
        Assert.True(host.CanTap(host.FindButton("ShopBuy4")));

        host.Execute("tap ShopClose");
        gc.carDiscountCounter[4] = 0;
        gc.carDiscountCounter[3] = 1;
        host.Execute("tap Shop");
        Assert.False(host.CanTap(host.FindButton("ShopBuy4")));
        Assert.True(host.CanTap(host.FindButton("ShopBuy3")));
        TestGame.NoExceptions();
    }

    // CM_AdController: a finished hyper mode is not saved as time left, so a restart starts none.
    [Fact]
    public void FinishedHyperModeIsNotResumed()
    {
        Host host = TestGame.Start();
        TestGame.PlayTutorial(host);
        host.Execute("wait 30");
        host.Execute("tap Hyper");
        // 61 s runs past the end of the hyper mode started by the tap, so neither this output nor
        // the wait after the restart may mention it.
        Assert.DoesNotContain("hyper mode", host.Execute("wait 61"));
        host = TestGame.Restart(host);
        Assert.DoesNotContain("hyper mode", host.Execute("wait 1"));
        TestGame.NoExceptions();
    }
}
