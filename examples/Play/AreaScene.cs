// An area scene (Main, and the second area reskinned), built in the order the scripts' Awakes need:
// GameController and the controllers, then the popups that read them, then DataController (its load
// touches them all), then the unlock popup (its Awake reads the loaded save).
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
        /// <summary>
        /// Builds one area into the scene that is loading. _name is kept as Area for the display,
        /// _saveSuffix becomes the DataController's filename suffix, and _reskinned both drops the
        /// unlock postcard from GameController and is passed on to BuildSceneGraphics. Buttons are
        /// made with no action and only get their listeners at the end, once every controller and
        /// popup they call exists.
        /// </summary>
        private void BuildArea(string _name, string _saveSuffix, bool _reskinned)
        {
            Area = _name;
            // Runs first so the Buttons, Panels and ContentImages collections hold no entries left
            // over from the unloaded area before this area's objects are registered.
            ForgetDestroyed();
            // Cars share one layer, so ignoring that layer's collisions with itself means cars
            // never collide with each other in 2D physics.
            Physics2D.IgnoreLayerCollision(Placeholders.CarLayer, Placeholders.CarLayer);

            // Assets
            GameObject lapReward = MakeLapRewardPrefab();
            // The lap reward and experience particles come first because the car prefab takes both
            // and the gold truck takes the lap reward. The same two objects are handed to the pool
            // preloader further down.
            GameObject expParticles = MakeExpParticlesPrefab();
            GameObject carPrefab = MakeCarPrefab(lapReward, expParticles);
            GameObject goldTruck = MakeGoldTruckPrefab(lapReward);

            // Camera
            GameObject camera = Obj("Main Camera", null);
            // The MainCamera tag is what Camera.main looks up, and the host turns world positions
            // into screen points through Camera.main for touches and drags.
            camera.tag = "MainCamera";
            // At z -10, looking along +z, objects at z 0 lie in front of the camera.
            camera.transform.position = new Vector3(0f, 0f, -10f);
            Camera cam = camera.AddComponent<Camera>();
            cam.orthographic = true;
            // An orthographic size of 5 makes the view 10 world units tall, from y -5 to 5 around
            // the camera's position.
            cam.orthographicSize = 5f;
            camera.AddComponent<CameraController>();

            // HUD
            GameObject canvas = Obj("Canvas", null);
            // Background is kept on Scenes. The display prints its sprite name, and
            // BuildSceneGraphics receives it at the end.
            Background = Obj("Background", canvas.transform).AddComponent<Image>();
            Background.sprite = Placeholders.Sprite("MainBackground");

            GameObject currencyLayout = Obj("CurrencyLayout", canvas.transform, 0f, 5.1f);
            currencyLayout.tag = "CurrencyLayout";
            currencyLayout.AddComponent<Image>().sprite = Placeholders.Sprite("CurrencyLayout");
            Anim(currencyLayout, "CurrencyPulse");
            // Balance and per-second texts are stored on Scenes so that SetGameController can hand
            // them to GameController and the display can read the same labels.
            Currency = Text("Balance", currencyLayout.transform, "0");
            PerSecond = Text("PerSecond", currencyLayout.transform, "0", 0f, -0.4f);

            // The level icon, a child of the bar, later becomes GameController's
            // expParticleTarget. The display prints the slider value as a rounded percentage.
            LevelBar = Obj("LevelBar", canvas.transform, -1.6f, 5.3f).AddComponent<Slider>();
            GameObject levelIcon = Obj("LevelIcon", LevelBar.transform, -0.6f, 0f);
            LevelText = Text("Level", levelIcon.transform, "1");

            // Made with no click action; GameController.BuyButtonPressed is added as its listener
            // once the controller exists.
            Button buy = Btn("Buy", canvas.transform, null, 0f, -4.9f);
            Particles("BuyParticles", buy.transform);
            CarPrice = Text("CarPrice", buy.transform, "100");

            Button shop = Btn("Shop", canvas.transform, null, -1.9f, -4.9f);
            // The badge must stay a direct child of the shop button, because Display.HasBadge
            // finds the shop button through the badge's parent. Its disabler is handed to
            // BuildShop.
            ShopBadge = Obj("ShopBadge", shop.transform, 0.3f, 0.3f);
            ShopBadge.AddComponent<Image>().sprite = Placeholders.Sprite("NotificationIcon");
            VideoAdButtonDisabler shopBadgeDisabler = ShopBadge.AddComponent<VideoAdButtonDisabler>();

            // Sell is a world object with a sprite and a collider rather than a UI button, so it
            // is reached by touching it or dragging onto it by name, never by tap.
            Sell = Obj("Sell", canvas.transform, 1.9f, -4.9f);
            Sell.tag = "SellButton";
            Sell.AddComponent<SpriteRenderer>().sprite = Placeholders.Sprite("SellButton");
            Collider(Sell, 0.9f, 0.9f);
            Sell.AddComponent<CanvasGroup>().alpha = 0.25f;
            Anim(Sell, "SellHover");
            Particles("SellParticles", Sell.transform);

            // Its disabler is flagged for hyper mode and not for the shop notification. The
            // default sprite is also handed to GameController as defaultHypermodeImg.
            Button hyper = Btn("Hyper", canvas.transform, null, 1.9f, 4.4f);
            Image hyperImage = hyper.GetComponent<Image>();
            Sprite defaultHyper = Placeholders.Sprite("HypermodeButton");
            hyperImage.sprite = defaultHyper;
            Anim(hyper.gameObject, "HyperAnimate");
            VideoAdButtonDisabler hyperDisabler = hyper.gameObject.AddComponent<VideoAdButtonDisabler>();
            hyperDisabler.hyperMode = true;
            hyperDisabler.shopNotification = false;
            GameObject hyperCanvas = Obj("HyperCanvas", canvas.transform);
            Anim(hyperCanvas, "HyperModeCanvas");
            // The hyper canvas and the remaining-time label start hidden. The display reports
            // hyper mode only while HyperTime is active in the hierarchy.
            hyperCanvas.SetActive(false);
            HyperTime = Obj("HyperTime", canvas.transform, 1.9f, 3.9f);
            HyperTimeText = Text("HyperTimeText", HyperTime.transform, "1:00");
            HyperTime.SetActive(false);

            Button wheel = Btn("Wheel", canvas.transform, null, -1.9f, 4.4f);

            GameObject trackLimitUI = Obj("TrackLimitUI", canvas.transform, 2.2f, 2.2f);
            Anim(trackLimitUI, "TrackLimit");
            // The track limit text holds two numbers on two lines. The display turns the line
            // break into a slash, so this initial text prints as 0/1.
            TrackLimit = Text("TrackLimitText", trackLimitUI.transform, "0\n1");

            // GameController
            GameObject gcObject = Obj("GameController", null);
            GameController gc = gcObject.AddComponent<GameController>();
            // The per-level data and HUD references are filled in by SetGameController. The race
            // start object is set on it later, once the track exists.
            SetGameController(gc, carPrefab, _reskinned, levelIcon, buy, shop, hyperImage, defaultHyper, hyperCanvas);

            // Parking
            GameObject parking = Obj("ParkingController", null);
            ParkingController pc = parking.AddComponent<ParkingController>();
            pc.carPrefab = carPrefab;
            // Set takes field names as strings, so these must match the controller's field names
            // exactly.
            Set(pc, "hypermodeParticles", Particles("HypermodeParticles", parking.transform));
            Set(pc, "hypermodeAnimation", Anim(parking, "Hypermode"));
            // The spot list comes back in spot index order, the same index that the Spot and Car
            // names use.
            Set(pc, "parkingSpots", BuildSpots());

            // Track
            GameObject race = Obj("RaceController", null);
            RaceController rc = race.AddComponent<RaceController>();
            // Race points are created in index order around an ellipse, so consecutive points
            // trace the loop counterclockwise from its bottom.
            rc.racePoints = new List<Transform>();
            for (int i = 0; i < Placeholders.RacePoints; i++)
            {
                rc.racePoints.Add(Obj("RacePoint" + i, race.transform).transform);
                rc.racePoints[i].position = RacePoint(i);
            }
            Set(rc, "trackLimit", TrackLimit);
            Set(rc, "trackLimitUI", trackLimitUI);

            GameObject finish = Obj("Finish", race.transform);
            // The finish line sits on the race point numbered FinishPoint, so it lies on the same
            // ellipse as the race points.
            finish.transform.position = RacePoint(Placeholders.FinishPoint);
            finish.tag = "Finish";
            finish.AddComponent<SpriteRenderer>().sprite = Placeholders.Sprite("FinishLine");
            Collider(finish, 0.9f, 0.2f);
            finish.AddComponent<ParticleSystem>();
            Anim(finish, "FinishLap");

            GameObject start = Obj("Start", race.transform);
            // The start object sits at the middle of the loop and is given to GameController as
            // raceStartObject. The host looks up the Start name through
            // GameController.Instance.StartObject.
            start.transform.position = Placeholders.TrackCenter;
            start.tag = "Start";
            start.AddComponent<SpriteRenderer>().sprite = Placeholders.Sprite("StartObject");
            Collider(start, 1.6f, 1f);
            Anim(start, "StartHover");
            Set(gc, "raceStartObject", start);

            // Also stores SignObject, SignText and FullTrack on Scenes, which the display's track
            // line reads.
            BuildTrackLimitIndicator(canvas.transform);

            // Menu and popups
            FoldoutMenu menu = BuildMenu(canvas.transform);
            LevelPopupController levelPopup = BuildLevelPopup(canvas.transform);
            UpgradeCarPopup upgradePopup = BuildUpgradePopup(canvas.transform);
            IdleEarningsPopupController idlePopup = BuildIdlePopup(canvas.transform);
            ShopPopupController shopPopup = BuildShop(canvas.transform, shopBadgeDisabler);
            // Spinner is kept on Scenes for the wheel button's listener below.
            Spinner = BuildSpinner(canvas.transform);
            BuildRatePrompt(canvas.transform);
            GameObject notification = Obj("Notification", canvas.transform);
            Notification = notification.AddComponent<InformationPopupController>();
            // The notification's animation is kept as NotificationAnim because the display counts
            // its plays to print each notice once.
            NotificationAnim = Anim(notification, "ShowNotification");
            NotificationText = Text("NotificationText", notification.transform, string.Empty);
            Set(Notification, "notificationText", NotificationText);
            BuildTutorial(canvas.transform);

            // Services
            Obj("CM_AdController", null).AddComponent<CM_AdController>();
            Obj("Ad", null).AddComponent<Alrenix.ComboPool.Ads.Ad>();
            Obj("IAPController", null).AddComponent<IAPController>();
            Obj("InterstitialTimingFix", null).AddComponent<InterstitialTimingFix>();
            Obj("RateUs", null).AddComponent<RateUs>();
            Obj("ObjectPoolManager", null).AddComponent<ObjectPoolManager>();
            PoolPreloader preloader = Obj("PoolPreloader", null).AddComponent<PoolPreloader>();
            // The two arrays pair up by index: each of the two prefabs is preloaded PreloadCount
            // times.
            preloader.objectsToPreload = new GameObject[] { lapReward, expParticles };
            preloader.objectPreloadCounts = new int[] { Placeholders.PreloadCount, Placeholders.PreloadCount };
            RandomRewardController rewards = Obj("RandomRewardController", null).AddComponent<RandomRewardController>();
            Set(rewards, "crateSprite", Placeholders.Sprite("Crate"));
            Set(rewards, "goldTruck", goldTruck);
            Obj("LeaderboardController", null).AddComponent<LeaderboardController>().leaderboardID = "LifetimeEarnings";
            Obj("LeaderboardUpdater", null).AddComponent<LeaderboardUpdater>();

            // The save
            DataController data = Obj("DataController", null).AddComponent<DataController>();
            data.filenameSuffix = _saveSuffix;

            UnlockPopupController unlockPopup = BuildUnlockPopup(canvas.transform);

            BuildSceneGraphics(_reskinned, Background, lapReward);

            // The inspector's button listeners
            buy.onClick.AddListener(gc.BuyButtonPressed);
            shop.onClick.AddListener(shopPopup.ShowShop);
            hyper.onClick.AddListener(gc.HypermodePressed);
            wheel.onClick.AddListener(Spinner.ShowSpinner);
            Buttons["LevelClose"].onClick.AddListener(levelPopup.HideLevelPopup);
            // UnlockClose gets two listeners, which run in the order they were added: the popup is
            // hidden first, then ShowAreaUnlock is called.
            Buttons["UnlockClose"].onClick.AddListener(unlockPopup.HideUnlockPopup);
            Buttons["UnlockClose"].onClick.AddListener(unlockPopup.ShowAreaUnlock);
            Buttons["UpgradeWatch"].onClick.AddListener(upgradePopup.PressedWatchAd);
            Buttons["UpgradeClose"].onClick.AddListener(upgradePopup.HideUpgradeCar);
            Buttons["IdleDouble"].onClick.AddListener(idlePopup.PressedDoubler);
            Buttons["IdleClose"].onClick.AddListener(idlePopup.HideEarningsPopup);
            Buttons["ShopClose"].onClick.AddListener(() => shopPopup.HideShop());
            for (int i = 0; i < Placeholders.CarLevels; i++)
            {
                // The lambdas capture a variable, and the loop's i is shared by every iteration.
                // Without this copy, every buy and ad listener would receive CarLevels.
                int row = i;
                Buttons["ShopBuy" + i].onClick.AddListener(() => shopPopup.HandleBuy(row));
                Buttons["ShopAd" + i].onClick.AddListener(() => shopPopup.PressedAdButton(row));
            }
            Buttons["MenuButton"].onClick.AddListener(menu.PressedShowFoldout);
        }

        /// <summary>Drops what the previous area's scene load destroyed; Boot's objects stay.</summary>
        private void ForgetDestroyed()
        {
            // Names are gathered first and removed afterwards, because removing from a Dictionary
            // while enumerating it throws InvalidOperationException.
            List<string> gone = new List<string>();
            foreach (KeyValuePair<string, Button> pair in Buttons)
            {
                // Unity's overloaded == reports a destroyed Button as null, even though the
                // dictionary still holds the reference.
                if (pair.Value == null)
                {
                    gone.Add(pair.Key);
                }
            }
            foreach (string name in gone)
            {
                Buttons.Remove(name);
            }
            // Panels whose root object was destroyed, and destroyed content images, are dropped by
            // the same null test.
            Panels.RemoveAll(p => p.Root == null);
            ContentImages.RemoveWhere(i => i == null);
        }

        /// <summary>
        /// Point _index of RacePoints evenly spaced angles on an ellipse around TrackCenter. Index
        /// 0 gives the angle -π/2, so cos is 0 and sin is -1: the bottom point, TrackRadiusY below
        /// the centre. A quarter of the way round, the angle is 0: the right-hand point,
        /// TrackRadiusX to the right.
        /// </summary>
        private static Vector3 RacePoint(int _index)
        {
            // From the bottom of the loop, counterclockwise.
            float angle = -Mathf.PI / 2f + 2f * Mathf.PI * _index / Placeholders.RacePoints;
            return Placeholders.TrackCenter + new Vector3(Placeholders.TrackRadiusX * Mathf.Cos(angle), Placeholders.TrackRadiusY * Mathf.Sin(angle), 0f);
        }

        /// <summary>World position of a parking spot: rows from y 0.9 downwards, 0.9 apart; columns 1.3 apart.</summary>
        public static Vector3 SpotPosition(int _index)
        {
            // Example with 3 spots a row: index 4 gives row 1 and column 1, so x = -1.3 + 1.3 = 0
            // and y = 0.9 - 0.9 = 0. Column 0 is at x -1.3, so three columns centre on x 0.
            int row = _index / Placeholders.SpotsPerRow, column = _index % Placeholders.SpotsPerRow;
            return new Vector3(-1.3f + 1.3f * column, 0.9f - 0.9f * row, 0f);
        }

        #region GameController

        /// <summary>
        /// Fills every array and list with one entry per car level, index i for level i: sprites,
        /// colours, lap times and start prices, plus bought and discount counters that start at 0.
        /// </summary>
        private void SetGameController(GameController _gc, GameObject _carPrefab, bool _reskinned, GameObject _levelIcon, Button _buy, Button _shop, Image _hyperImage, Sprite _defaultHyper, GameObject _hyperCanvas)
        {
            int n = Placeholders.CarLevels;
            Sprite[] iso = new Sprite[n], top = new Sprite[n];
            Color[] colors = new Color[n];
            float[] speeds = new float[n];
            _gc.carsBought = new List<int>();
            _gc.carDiscountCounter = new List<int>();
            _gc.shopStartPrices = new List<Value>();
            for (int i = 0; i < n; i++)
            {
                iso[i] = Placeholders.Sprite("Car" + i);
                top[i] = Placeholders.Sprite("Car" + i + "Top");
                colors[i] = Placeholders.CarColor(i);
                speeds[i] = Placeholders.LapTime(i);
                _gc.carsBought.Add(0);
                _gc.carDiscountCounter.Add(0);
                _gc.shopStartPrices.Add(Placeholders.ShopStartPrice(i));
            }
            Set(_gc, "carPrefab", _carPrefab);
            Set(_gc, "isoSprites", iso);
            Set(_gc, "topSprites", top);
            Set(_gc, "carColors", colors);
            Set(_gc, "carSpeeds", speeds);
            Set(_gc, "currency", Currency);
            Set(_gc, "currencyPerSec", PerSecond);
            Set(_gc, "carPriceText", CarPrice);
            _gc.levelIndicator = LevelText;
            _gc.expParticleTarget = _levelIcon;
            Set(_gc, "levelProgressBar", LevelBar);
            Set(_gc, "shopButton", _shop.gameObject);
            _gc.buyButton = _buy.gameObject;
            Set(_gc, "sellButton", Sell);
            // The reskinned area gets no unlock postcard; only the other area gets the second
            // area's postcard sprite.
            _gc.unlockArea = _reskinned ? null : Placeholders.Sprite(Placeholders.SecondArea + "Postcard");
            _gc.hypermodeCanvasObject = _hyperCanvas;
            _gc.hypermodeButtonImg = _hyperImage;
            _gc.hypermodeTimeRemainingParent = HyperTime;
            _gc.hypermodeTimeRemaining = HyperTimeText;
            _gc.hypermodeExtensionImg = Placeholders.Sprite("HypermodeExtensionButton");
            _gc.defaultHypermodeImg = _defaultHyper;
        }

        #endregion

        #region Parking spots

        /// <summary>ParkingSpotsGrid with 6 rows of 3 spots; rows 0 and 1 and the first 4 spots active.</summary>
        private List<ParkingSpot> BuildSpots()
        {
            // Each row is placed at the y of its first spot, and its spots at their own x. A row
            // is active when its first spot index is below OpenSpots, and BuildSpot deactivates
            // single spots from OpenSpots on. So, with 3 spots a row and OpenSpots 4, row 1 shows
            // with only spot 3 active.
            GameObject gridObject = Obj("ParkingSpotsGrid", null);
            ParkingSpotsGrid grid = gridObject.AddComponent<ParkingSpotsGrid>();
            grid.parkingSpotRows = new GameObject[Placeholders.Rows];
            List<ParkingSpot> spots = new List<ParkingSpot>();
            for (int r = 0; r < Placeholders.Rows; r++)
            {
                GameObject row = Obj("Row" + r, gridObject.transform, 0f, SpotPosition(r * Placeholders.SpotsPerRow).y);
                row.AddComponent<HorizontalLayoutGroup>();
                grid.parkingSpotRows[r] = row;
                for (int c = 0; c < Placeholders.SpotsPerRow; c++)
                {
                    // The list position is r times SpotsPerRow plus c, the inverse of
                    // SpotPosition's split of an index into row and column.
                    int index = r * Placeholders.SpotsPerRow + c;
                    spots.Add(BuildSpot(index, row.transform));
                }
                row.SetActive(r * Placeholders.SpotsPerRow < Placeholders.OpenSpots);
            }
            return spots;
        }

        private ParkingSpot BuildSpot(int _index, Transform _row)
        {
            // Only x comes from SpotPosition; y is 0 because the row object already carries the
            // row's y.
            GameObject go = Obj("Spot" + _index, _row, SpotPosition(_index).x, 0f);
            go.tag = "ParkingSpot";
            go.AddComponent<SpriteRenderer>().sprite = Placeholders.Sprite("ParkingSpot");
            Collider(go, 1.1f, 0.8f);
            ParkingSpot spot = go.AddComponent<ParkingSpot>();
            Anim(go, "HighlightAfterLevelup");

            GameObject hover = Obj("Hover", go.transform);
            SpriteRenderer hoverSprite = hover.AddComponent<SpriteRenderer>();
            hoverSprite.sprite = Placeholders.Sprite("SpotHover");
            Anim(hover, "Hover");
            GameObject highlight = Obj("Highlight", go.transform);
            highlight.AddComponent<SpriteRenderer>().sprite = Placeholders.Sprite("SpotMergeHighlight");
            Anim(highlight, "Highlight");
            SpriteRenderer occupied = Obj("Occupied", go.transform).AddComponent<SpriteRenderer>();
            GameObject recall = Obj("RecallCanvas", go.transform, 0f, -0.3f);
            CanvasGroup recallCanvas = recall.AddComponent<CanvasGroup>();
            DOTweenAnimation recallAnim = Anim(recall, "Recall");
            // The recall button is bound directly to this spot's RecallCar, named with the spot
            // index, and placed inside a panel registered as not open. The host refuses taps on
            // buttons inside a panel that is not open.
            Btn("Recall" + _index, recall.transform, spot.RecallCar);
            recall.SetActive(false);
            AddPanel("Recall" + _index, recall, recallAnim, false);
            GameObject sign = Obj("ParkingSign", go.transform);
            sign.AddComponent<SpriteRenderer>().sprite = Placeholders.Sprite("ParkingSign");

            Set(spot, "hoverSprite", hoverSprite);
            spot.occupiedSprite = occupied;
            Set(spot, "recallCanvas", recallCanvas);
            Set(spot, "hoverColor", new Color(0.8f, 1f, 0.8f));
            spot.parkingSign = Anim(sign, "ParkingSign");

            // Spots at or past OpenSpots start inactive, which the display prints as locked.
            go.SetActive(_index < Placeholders.OpenSpots);
            return spot;
        }

        #endregion

        #region Track limit indicator

        /// <summary>
        /// Builds the arrow column and the bonus sign. Arrows start with the empty sprite and stack
        /// 0.15 apart upwards, and the sign objects are stored on Scenes for the display.
        /// </summary>
        private void BuildTrackLimitIndicator(Transform _canvas)
        {
            GameObject root = Obj("TrackLimitIndicator", _canvas, -2.3f, 2.2f);
            TrackLimitIndicator tli = root.AddComponent<TrackLimitIndicator>();
            GameObject holder = Obj("Arrows", root.transform);
            Sprite empty = Placeholders.Sprite("ArrowEmpty");
            Image[] arrows = new Image[Placeholders.Arrows];
            for (int i = 0; i < arrows.Length; i++)
            {
                GameObject arrow = Obj("Arrow" + i, holder.transform, 0f, 0.15f * i);
                arrows[i] = arrow.AddComponent<Image>();
                arrows[i].sprite = empty;
                arrows[i].preserveAspect = true;
                Anim(arrow, "ArrowFill");
                Anim(arrow, "ArrowWrong");
            }

            SignObject = Obj("Sign", root.transform);
            Image sign = SignObject.AddComponent<Image>();
            sign.sprite = Placeholders.Sprite("BonusEarningsSign");
            Anim(SignObject, "AddedCarToTrack");
            Anim(SignObject, "RemovedCarFromTrack");
            Anim(SignObject, "FullTrackColor");
            Particles("SignParticles", SignObject.transform);
            SignText = Text("SignText", SignObject.transform, "0/1");
            // FullTrack and NoFullTrack are siblings under the sign. The display reports a full
            // track from FullTrack's own active flag.
            FullTrack = Obj("FullTrack", SignObject.transform);
            Text("FullTrackText", FullTrack.transform, "+10% a lap");
            Anim(FullTrack, "FullTrackText");
            GameObject noFullTrack = Obj("NoFullTrack", SignObject.transform);
            Text("NoFullTrackText", noFullTrack.transform, "Fill the track: +10% a lap");

            Set(tli, "verticalLayout", (RectTransform)holder.transform);
            Set(tli, "arrowFill", Placeholders.Sprite("ArrowFill"));
            Set(tli, "arrowEmpty", empty);
            Set(tli, "arrowHolder", holder);
            Set(tli, "arrows", arrows);
            Set(tli, "bonusEarningsSign", sign);
            Set(tli, "signText", SignText);
            Set(tli, "fullTrackObject", FullTrack);
            Set(tli, "noFullTrackObject", noFullTrack);
        }

        #endregion
    }
}
