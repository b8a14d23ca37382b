// The popups, the menu, the prize wheel and the tutorial of an area scene. A popup that hides itself in its
// own Awake is built active so that Awake runs.
using System.Collections.Generic;
using Alrenix.CarMerger;
using DG.Tweening;
using TMPro;
using UnityEngine;
using UnityEngine.UI;

namespace Play
{
    public sealed partial class Scenes
    {
        private LevelPopupController BuildLevelPopup(Transform _canvas)
        {
            GameObject root = Obj("LevelPopup", _canvas);
            LevelPopupController popup = root.AddComponent<LevelPopupController>();
            DOTweenAnimation bg = Anim(root, "LevelUp");
            Text("Title", root.transform, "Level up!");
            GameObject raceSpot = Obj("UnlockRaceSpot", root.transform);
            Text("RaceSpotText", raceSpot.transform, "+1 car on the track");
            GameObject parkingSpot = Obj("UnlockParkingSpot", root.transform);
            Text("ParkingSpotText", parkingSpot.transform, "+1 parking spot");
            GameObject reward = Obj("UnlockCurrencyReward", root.transform);
            Text("RewardText", reward.transform, "Bonus");
            TextMeshProUGUI value = Text("RewardValue", reward.transform, "0");
            reward.SetActive(false);
            Btn("LevelClose", root.transform, null);

            Set(popup, "bgAnim", bg);
            Set(popup, "unlockRaceSpot", raceSpot);
            Set(popup, "unlockParkingSpot", parkingSpot);
            Set(popup, "unlockCurrencyReward", reward);
            Set(popup, "currencyValue", value);
            AddPanel("Level", root, bg);
            return popup;
        }

        private UnlockPopupController BuildUnlockPopup(Transform _canvas)
        {
            GameObject root = Obj("UnlockPopup", _canvas);
            UnlockPopupController popup = root.AddComponent<UnlockPopupController>();
            DOTweenAnimation bg = Anim(root, "Unlock");
            Image car = ContentImage("UnlockedCar", root.transform);
            Text("Title", car.transform, "New car unlocked!");
            Image postcard = ContentImage("Postcard", root.transform);
            Text("PostcardText", postcard.transform, "New area unlocked!");
            Btn("UnlockClose", root.transform, null);

            Set(popup, "bgAnim", bg);
            Set(popup, "unlockedObject", car);
            Set(popup, "postCardObject", postcard.gameObject);
            AddPanel("Unlock", root, bg);
            return popup;
        }

        private UpgradeCarPopup BuildUpgradePopup(Transform _canvas)
        {
            GameObject root = Obj("UpgradePopup", _canvas);
            UpgradeCarPopup popup = root.AddComponent<UpgradeCarPopup>();
            DOTweenAnimation bg = Anim(root, "UpgradeCar");
            GameObject upgrade = Obj("Upgrade", root.transform);
            Text("Title", upgrade.transform, "Upgrade your new car?");
            Image current = ContentImage("CurrentCar", upgrade.transform);
            Image upgraded = ContentImage("UpgradedCar", upgrade.transform);
            Button watch = Btn("UpgradeWatch", upgrade.transform, null);
            GameObject complete = Obj("UpgradeComplete", root.transform);
            Text("CompleteTitle", complete.transform, "Upgraded!");
            Image completeCurrent = ContentImage("CompleteCurrentCar", complete.transform);
            Image completeUpgraded = ContentImage("CompleteUpgradedCar", complete.transform);
            Anim(complete, "UpgradeComplete");
            complete.SetActive(false);
            ParticleSystem particles = Particles("UpgradeParticles", root.transform);
            Btn("UpgradeClose", root.transform, null);

            Set(popup, "bgAnim", bg);
            Set(popup, "currentCar", current);
            Set(popup, "upgradedCar", upgraded);
            Set(popup, "rewardVidBtn", watch.gameObject);
            Set(popup, "currentUpgradeCar", completeCurrent);
            Set(popup, "currentUpgradedCar", completeUpgraded);
            Set(popup, "upgrade", upgrade);
            Set(popup, "upgradeComplete", complete);
            Set(popup, "upgradeCompleteParticles", particles);
            AddPanel("Upgrade", root, bg);
            return popup;
        }

        private IdleEarningsPopupController BuildIdlePopup(Transform _canvas)
        {
            GameObject root = Obj("IdlePopup", _canvas);
            IdleEarningsPopupController popup = root.AddComponent<IdleEarningsPopupController>();
            DOTweenAnimation bg = Anim(root, "IdleEarnings");
            Anim(root, "CompletedDoubler");
            Text("Title", root.transform, "While you were away");
            TextMeshProUGUI earnings = Text("Earnings", root.transform, "0");
            ParticleSystem doubler = Particles("DoublerParticles", root.transform);
            Button doubleButton = Btn("IdleDouble", root.transform, null);
            VideoAdButtonDisabler disabler = doubleButton.gameObject.AddComponent<VideoAdButtonDisabler>();
            disabler.idleEarnings = true;
            disabler.shopNotification = false;
            GameObject loading = Obj("LoadingAd", root.transform);
            Anim(Obj("LoadingAdPanel", loading.transform), "LoadingAd");
            Btn("IdleClose", root.transform, null);

            Set(popup, "bgAnim", bg);
            Set(popup, "earnings", earnings);
            Set(popup, "doublerParticles", doubler);
            popup.rewardedVideoBtn = doubleButton.gameObject;
            popup.loadingAdCanvas = loading;
            AddPanel("IdleEarnings", root, bg);
            return popup;
        }

        /// <summary>
        /// The controller sits on its own object (its Start turns it off; the rows must stay active for SetupShop);
        /// the panel holds a row a car level: 0 car image, 1 buy button (price text), 2 ad button, 3 label, 4 discount
        /// badge, 5 can't-buy cover (silhouette and level).
        /// </summary>
        private ShopPopupController BuildShop(Transform _canvas, VideoAdButtonDisabler _badgeDisabler)
        {
            ShopPopupController shop = Obj("ShopController", _canvas).AddComponent<ShopPopupController>();
            GameObject panel = Obj("ShopPopup", _canvas);
            DOTweenAnimation bg = Anim(panel, "Shop");
            Text("Title", panel.transform, "Shop");
            TextMeshProUGUI currency = Text("ShopCurrency", panel.transform, "0");
            ScrollRect scroll = Obj("ShopScroll", panel.transform).AddComponent<ScrollRect>();

            // Each car level gets one row, so with 20 levels the loop builds rows 0 to 19; the
            // four arrays after ShopRows share that same index and are handed to the controller
            // together.
            int n = Placeholders.CarLevels;
            ShopRows = new GameObject[n];
            GameObject[] adButtons = new GameObject[n], cantBuy = new GameObject[n];
            Image[] silhouettes = new Image[n];
            TextMeshProUGUI[] levels = new TextMeshProUGUI[n];
            for (int i = 0; i < n; i++)
            {
                // The chained assignment stores the row both in ShopRows, which DescribeShop reads
                // later, and in the local used below; each row sits 0.6 lower than the one before,
                // so row 3 sits at y -1.8.
                GameObject row = ShopRows[i] = Obj("ShopRow" + i, scroll.transform, 0f, -0.6f * i);
                // The row's own Image is separate from the "Car" child image that DescribeShop
                // tests for white.
                row.AddComponent<Image>();
                // Children are created in the fixed order that DescribeShop reads by GetChild
                // index, so adding or reordering a child here shifts every index that method
                // reads.
                Obj("Car", row.transform).AddComponent<Image>();
                Button buy = Btn("ShopBuy" + i, row.transform, null);
                Text("Price", buy.transform, "0");
                adButtons[i] = Btn("ShopAd" + i, row.transform, null).gameObject;
                // Each row starts with its ad button and discount badge hidden and its can't-buy
                // cover shown.
                adButtons[i].SetActive(false);
                Text("Text", Obj("Label", row.transform).transform, "FREE!");
                GameObject discount = Obj("Discount", row.transform);
                Text("Text", discount.transform, "-10%");
                discount.SetActive(false);
                cantBuy[i] = Obj("CantBuy" + i, row.transform);
                silhouettes[i] = Obj("Silhouette", cantBuy[i].transform).AddComponent<Image>();
                levels[i] = Text("NextLevel", cantBuy[i].transform, "?");
            }
            Btn("ShopClose", panel.transform, null);

            shop.rewardedInterstitialSprite = Placeholders.Sprite("RewardedInterstitialIcon");
            shop.rewardedVideoSprite = Placeholders.Sprite("RewardedVideoIcon");
            Set(shop, "carSilhouettes", silhouettes);
            Set(shop, "carLevels", levels);
            Set(shop, "cantBuyButtons", cantBuy);
            Set(shop, "rows", ShopRows);
            Set(shop, "adButtons", adButtons);
            Set(shop, "currency", currency);
            Set(shop, "bgAnim", bg);
            Set(shop, "scrollView", scroll);
            Set(shop, "notificationIcon", ShopBadge);
            Set(shop, "shopNotificationDisabler", _badgeDisabler);
            Panel p = AddPanel("Shop", panel, bg);
            // The lambda captures this panel's currency text, so each later description reads the
            // balance shown at that moment rather than the value at build time.
            p.Describe = () => DescribeShop(currency);
            return shop;
        }

        private List<string> DescribeShop(TextMeshProUGUI _currency)
        {
            // The first line is always the balance; row lines follow in row order, and the count
            // of hidden rows comes last.
            List<string> lines = new List<string> { "balance " + _currency.text };
            int locked = 0;
            for (int i = 0; i < ShopRows.Length; i++)
            {
                Transform row = ShopRows[i].transform;
                Button buy = row.GetChild(1).GetComponent<Button>();
                // A row counts as unlocked only when its car image colour equals Color.white
                // exactly, so any tint, even a slight one, reads as not unlocked here.
                bool unlocked = row.GetChild(0).GetComponent<Image>().color == Color.white;
                bool ad = row.GetChild(2).gameObject.activeSelf;
                // A row is folded into the locked count only when all three tests fail; an
                // unaffordable but unlocked row still gets its own line, marked "(cannot buy)".
                if (!unlocked && !buy.interactable && !ad)
                {
                    locked++;
                    continue;
                }
                // The sprite name goes through ?. and string concatenation, so a row with no
                // sprite prints an empty name instead of throwing; a buyable row reads like "row 0
                // <sprite> price <text> [ShopBuy0]", the bracket naming the button built for it.
                string line = "row " + i + " " + row.GetChild(0).GetComponent<Image>().sprite?.name
                    + " price " + row.GetChild(1).GetChild(0).GetComponent<TextMeshProUGUI>().text
                    + (buy.interactable ? " [ShopBuy" + i + "]" : " (cannot buy)");
                if (ad)
                {
                    // The Label's text is only reported next to the ad button, since the ad button
                    // is the only case here where the label is printed.
                    line += " [ShopAd" + i + " " + row.GetChild(3).GetComponentInChildren<TextMeshProUGUI>().text + "]";
                }
                if (row.GetChild(4).gameObject.activeSelf)
                {
                    line += " discount " + row.GetChild(4).GetComponentInChildren<TextMeshProUGUI>().text;
                }
                if (row.GetChild(5).gameObject.activeSelf)
                {
                    // The first Image found under the can't-buy cover supplies the name of the car
                    // it waits for.
                    line += " (needs " + row.GetChild(5).GetComponentInChildren<Image>().sprite?.name + ")";
                }
                lines.Add(line);
            }
            if (locked > 0)
            {
                // With 20 rows of which 3 are listed, this adds "17 rows of cars not unlocked yet"
                // as a single summary line instead of 17 separate lines.
                lines.Add(locked + " rows of cars not unlocked yet");
            }
            return lines;
        }

        private DoubleSpinnerController BuildSpinner(Transform _canvas)
        {
            GameObject root = Obj("WheelPopup", _canvas);
            DoubleSpinnerController spinner = root.AddComponent<DoubleSpinnerController>();
            DOTweenAnimation bg = Anim(root, "ShowSpinner");
            Text("Title", root.transform, "Prize wheel");
            // Each ring and reward container is cast to RectTransform, which throws
            // InvalidCastException if the object Obj builds carries a plain Transform.
            spinner.innerRing = (RectTransform)Obj("InnerRing", root.transform).transform;
            spinner.innerRing.gameObject.AddComponent<Image>().sprite = Placeholders.Sprite("InnerRing");
            spinner.innerRingRewardsContainer = (RectTransform)Obj("InnerRewards", root.transform).transform;
            spinner.outerRing = (RectTransform)Obj("OuterRing", root.transform).transform;
            spinner.outerRing.gameObject.AddComponent<Image>().sprite = Placeholders.Sprite("OuterRing");
            spinner.outerRingRewardsContainer = (RectTransform)Obj("OuterRewards", root.transform).transform;
            spinner.innerHighlight = Obj("InnerHighlight", root.transform).AddComponent<Image>();
            spinner.outerHighlight = Obj("OuterHighlight", root.transform).AddComponent<Image>();
            // Full speed at first, slowing to a stop at the end of the spin.
            spinner.spinSpeedFallofCurve = new AnimationCurve(new Keyframe(0f, 1f), new Keyframe(1f, 0.2f));
            // The inner ring list is typed Value, so each double from Placeholders goes through
            // Value's conversion from double as it is added; the outer multipliers are copied as
            // plain floats.
            spinner.innerRingRewards = new List<Value>();
            foreach (double reward in Placeholders.InnerRingRewards)
            {
                spinner.innerRingRewards.Add(reward);
            }
            spinner.outerRingRewards = new List<float>(Placeholders.OuterRingRewards);
            // The three buttons are bound straight to the spinner's handlers, unlike the popups
            // above, whose close buttons get null.
            Btn("Spin", root.transform, spinner.PressedSpinButton);
            Btn("BonusSpin", root.transform, spinner.PressedBonusSpinButton);
            Btn("WheelClose", root.transform, spinner.HideSpinner);
            Panel p = AddPanel("Wheel", root, bg);
            // The angles come from localEulerAngles.z and are rounded to whole degrees, so 359.6
            // reads as 360; ", spinning" is appended only while IsSpinning is true.
            p.Describe = () => new List<string>
            {
                "inner ring " + Mathf.RoundToInt(spinner.innerRing.localEulerAngles.z) + " deg, outer ring " + Mathf.RoundToInt(spinner.outerRing.localEulerAngles.z) + " deg"
                    + (spinner.IsSpinning ? ", spinning" : string.Empty)
            };
            return spinner;
        }

        /// <summary>The settings foldout: its button, and a panel with sound, language, premium, restore and leaderboard.</summary>
        private FoldoutMenu BuildMenu(Transform _canvas)
        {
            // The menu root stays visible to hold MenuButton, while its child panel starts hidden,
            // one unit below it.
            GameObject root = Obj("Menu", _canvas, 2.2f, 5.3f);
            FoldoutMenu menu = root.AddComponent<FoldoutMenu>();
            Btn("MenuButton", root.transform, null);
            GameObject panel = Obj("MenuPanel", root.transform, 0f, -1f);
            menu.bgAnim = Anim(panel, "ShowFoldoutMenu");
            Btn("MenuClose", panel.transform, menu.PressedCloseFoldout);

            Button sound = Btn("Sound", panel.transform, menu.PressedToggleSFX);
            menu.activeSFX = Placeholders.Sprite("SoundOn");
            menu.inactiveSFX = Placeholders.Sprite("SoundOff");
            Image soundImage = sound.GetComponent<Image>();
            // The sound button starts on the "on" sprite, and sfxButtons holds this one image for
            // the menu to swap between activeSFX and inactiveSFX.
            soundImage.sprite = menu.activeSFX;
            ContentImages.Add(soundImage);
            menu.sfxButtons = new Image[] { soundImage };

            Button language = Btn("Language", panel.transform, menu.PressedLanguageFoldout);
            // The single language label starts as "English", the same text as LanguageTexts[0].
            menu.languageButton = new TextMeshProUGUI[] { Text("LanguageText", panel.transform, "English") };
            menu.languageTexts = Placeholders.LanguageTexts;
            menu.activeLanguageButton = Placeholders.Sprite("LanguageActive");
            menu.inactiveLanguageButton = Placeholders.Sprite("LanguageInactive");
            GameObject languages = Obj("Languages", panel.transform);
            DOTweenAnimation languagesAnim = Anim(languages, "ShowLanguageFoldout");
            menu.languageFoldoutParent = languages;
            // The button array is sized from LanguageTexts, so button i and language name i always
            // share an index, which the Describe lambda below depends on.
            menu.languageButtons = new Image[Placeholders.LanguageTexts.Length];
            for (int i = 0; i < menu.languageButtons.Length; i++)
            {
                // Copying i into a fresh local gives each lambda its own id; capturing the loop
                // variable directly would leave every button calling PressedLanguage(10) once the
                // loop ended.
                int id = i;
                menu.languageButtons[i] = Btn("Lang" + i, languages.transform, () => menu.PressedLanguage(id)).GetComponent<Image>();
                // Every language button starts on the inactive sprite.
                menu.languageButtons[i].sprite = menu.inactiveLanguageButton;
            }

            Button premium = Btn("Premium", panel.transform, menu.PressedGetPremium);
            Image check = ContentImage("PremiumCheck", premium.transform, Placeholders.Sprite("CheckMark"));
            // The premium check mark starts hidden.
            check.enabled = false;
            menu.premiumButtons = new Button[] { premium };
            menu.checkMarks = new Image[] { check };
            Btn("Restore", panel.transform, menu.PressedRestorePurchases);

            // Both the Android and iOS containers are built, and their two buttons call the same
            // PressedLeaderboard handler.
            menu.androidUI = Obj("AndroidUI", panel.transform);
            Btn("Leaderboard", menu.androidUI.transform, menu.PressedLeaderboard);
            menu.iosUI = Obj("IosUI", panel.transform);
            Btn("GameCenter", menu.iosUI.transform, menu.PressedLeaderboard);
            // The panel is switched off only after all its children are built, then registered as
            // "Menu" with the foldout's animation.
            panel.SetActive(false);

            AddPanel("Menu", panel, menu.bgAnim);
            // The language foldout is registered as its own panel, separate from "Menu".
            Panel p = AddPanel("Languages", languages, languagesAnim);
            p.Describe = () =>
            {
                List<string> lines = new List<string>();
                for (int i = 0; i < Placeholders.LanguageTexts.Length; i++)
                {
                    // A language is marked "(current)" when its button's sprite is the same object
                    // as activeLanguageButton, so the marker follows whichever button the menu
                    // last set to that sprite.
                    lines.Add("Lang" + i + " " + Placeholders.LanguageTexts[i] + (menu.languageButtons[i].sprite == menu.activeLanguageButton ? " (current)" : string.Empty));
                }
                return lines;
            };
            return menu;
        }

        private void BuildRatePrompt(Transform _canvas)
        {
            GameObject root = Obj("RatePrompt", _canvas);
            ImprovedRateUsPrompt prompt = root.AddComponent<ImprovedRateUsPrompt>();
            DOTweenAnimation bg = Anim(root, "ShowRateUs");
            Text("Title", root.transform, "Enjoying the game? Rate us!");
            // The thank-you text starts empty, and the Describe lambda below treats an empty
            // string as nothing to show.
            prompt.thankYouText = Text("ThankYou", root.transform, string.Empty);
            DOTweenAnimation thanks = Anim(prompt.thankYouText.gameObject, "RateUsThankYou");
            prompt.rateButton = Btn("RateRate", root.transform, prompt.PressedRateUs);
            Btn("RateLater", root.transform, prompt.PressedLater);
            Btn("RateNever", root.transform, prompt.PressedNever);
            Panel p = AddPanel("RateUs", root, bg);
            p.Describe = () =>
            {
                List<string> lines = new List<string> { "Enjoying the game? Rate us!" };
                // The thank-you line is added only when its animation exists, last played forward
                // and the text is non-empty, so a hidden or blank message is left out of the
                // description.
                if (thanks != null && thanks.LastPlayedForward && prompt.thankYouText.text != string.Empty)
                {
                    lines.Add(prompt.thankYouText.text);
                }
                return lines;
            };
        }

        private void BuildTutorial(Transform _canvas)
        {
            GameObject root = Obj("Tutorial", _canvas);
            TutorialController tutorial = root.AddComponent<TutorialController>();
            // The three arrays are read by the same index and must stay the same length and order;
            // at i = 1 the loop builds "MergeHint" with the text "Drag a car onto the same car",
            // an animation id "ShowMerge", and stores that animation under "mergeTutorial".
            string[] names = { "Buy", "Merge", "Race", "Recall" };
            string[] texts = { "Tap Buy to buy a car", "Drag a car onto the same car", "Drag a car onto the track", "Tap Recall to bring the car back" };
            string[] fields = { "buyTutorial", "mergeTutorial", "raceTutorial", "recallTutorial" };
            for (int i = 0; i < names.Length; i++)
            {
                GameObject hint = Obj(names[i] + "Hint", root.transform);
                Text("Text", hint.transform, texts[i]);
                Set(tutorial, fields[i], Anim(hint, "Show" + names[i]));
            }
        }

        /// <summary>Active in the second area: placeholder reskin of the background, currency layout, track, lap reward and spots.</summary>
        private void BuildSceneGraphics(bool _active, Image _background, GameObject _lapReward)
        {
            // The object is built with a null parent, so it sits at the top of the scene rather
            // than under the canvas.
            SceneDependentGraphics graphics = Obj("SceneDependentGraphics", null).AddComponent<SceneDependentGraphics>();
            graphics.active = _active;
            // All three lists are created before the early return, so in the first area the
            // component holds empty lists rather than null ones.
            graphics.MaterialChanges = new List<MaterialChange>();
            graphics.UIChanges = new List<UIChange>();
            graphics.PrefabChanges = new List<PrefabChange>();
            // With _active false nothing is added, so the first area keeps the scene's own art.
            if (!_active)
            {
                return;
            }
            // Every replacement asset is named from the SecondArea constant, such as "Area2Track"
            // for the track texture and "Area2Coin" for the lap reward sprite.
            string area = Placeholders.SecondArea;
            Material track = new Material();
            track.name = "TrackMaterial";
            Texture texture = new Texture();
            texture.name = area + "Track";
            // The track material is paired with the replacement texture, the background Image with
            // the new sprite, and the lap reward object with the coin sprite.
            graphics.MaterialChanges.Add(new MaterialChange { material = track, texture = texture });
            graphics.UIChanges.Add(new UIChange { image = _background, sprite = Placeholders.Sprite(area + "Background") });
            graphics.PrefabChanges.Add(new PrefabChange { prefab = _lapReward, sprite = Placeholders.Sprite(area + "Coin") });
            graphics.currencyLayoutSprite = Placeholders.Sprite(area + "CurrencyLayout");
            // Recolouring the spots is switched on, with a pale tan as the colour they take.
            graphics.recolorParkingSpots = true;
            graphics.parkingSpotColor = new Color(0.9f, 0.8f, 0.5f);
        }
    }
}
