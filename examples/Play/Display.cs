// What the screen shows, as text: the labels the scripts write, the spots, the track, the open popups,
// the notification, the buttons that can be tapped now and the exceptions logged.
using System.Collections.Generic;
using System.Text;
using DG.Tweening;
using TMPro;
using UnityEngine;
using UnityEngine.SceneManagement;
using UnityEngine.UI;

namespace Play
{
    /// <summary>
    /// Turns the live scene into a text snapshot. It reads the references Scenes stored while
    /// building, plus the controllers' static instances. It keeps three values between renders, so
    /// notices and logged events print once, on the first render after they happen.
    /// </summary>
    public sealed class Display
    {
        private readonly Scenes scenes;
        /// <summary>
        /// The notification component that the stored play count belongs to; it changes when an
        /// area is rebuilt.
        /// </summary>
        private InformationPopupController lastNotification;
        /// <summary>
        /// The notification animation's play count seen at the last render.
        /// </summary>
        private int lastNoticeCount;
        /// <summary>
        /// The position in Engine.Log up to which lines have already been turned into Meanwhile
        /// entries.
        /// </summary>
        private int logRead;

        public Display(Scenes _scenes)
        {
            scenes = _scenes;
        }

        public string Render(Host _host)
        {
            StringBuilder sb = new StringBuilder();
            GameController gc = GameController.Instance;
            // The sections below read both controller instances, so until both exist only the
            // scene name and the exceptions are shown.
            if (gc == null || ParkingController.Instance == null)
            {
                sb.AppendLine("Loading " + SceneManager.GetActiveScene().name + "...");
                AppendExceptions(sb);
                return sb.ToString().TrimEnd();
            }

            sb.AppendLine("Area " + scenes.Area + " (" + scenes.Background.sprite?.name + ")" + Loading());
            // The bar value is shown as a rounded percentage: 0.456 becomes 45.6 and prints as
            // 46%.
            sb.AppendLine("Balance " + scenes.Currency.text + " | per second " + scenes.PerSecond.text + " | Level " + scenes.LevelText.text
                + " (bar " + Mathf.RoundToInt(scenes.LevelBar.value * 100f) + "%) | Car price " + scenes.CarPrice.text);
            AppendSpots(sb);
            AppendTrack(sb);

            if (TutorialController.Instance != null && TutorialController.Instance.gameObject.activeInHierarchy)
            {
                sb.AppendLine("Tutorial: " + TutorialController.Instance.TutStage);
            }
            // Only panels marked as listed and currently open are printed. Each uses its own
            // Describe when it has one, and otherwise the texts and pictures under its root.
            foreach (Panel p in scenes.Panels)
            {
                if (p.Listed && p.IsOpen)
                {
                    sb.AppendLine("Popup " + p.Name + ": " + string.Join(" | ", p.Describe != null ? p.Describe() : Texts(p.Root.transform)));
                }
            }
            AppendNotice(sb);
            AppendMeanwhile(sb);
            if (NPBinding.UI.OpenDialog != null)
            {
                sb.AppendLine("Dialog \"" + NPBinding.UI.OpenDialog.Title + "\": " + NPBinding.UI.OpenDialog.Message + " [" + string.Join("] [", NPBinding.UI.OpenDialog.Buttons) + "] (answer TEXT)");
            }
            AppendButtons(sb, _host);
            AppendExceptions(sb);
            return sb.ToString().TrimEnd();
        }

        private string Loading()
        {
            if (scenes.LoadingScreen != null && scenes.LoadingScreen.gameObject.activeInHierarchy)
            {
                return " | loading screen: " + scenes.LoadingText.text;
            }
            return string.Empty;
        }

        private static void AppendSpots(StringBuilder _sb)
        {
            List<ParkingSpot> spots = ParkingController.Instance.GetParkingSpots();
            // Spots print SpotsPerRow to a line. The inner bound on Count lets the last line be
            // short, so 7 spots at 3 a row print as 0-2, 3-5 and 6.
            for (int i = 0; i < spots.Count; i += Placeholders.SpotsPerRow)
            {
                List<string> row = new List<string>();
                for (int k = i; k < i + Placeholders.SpotsPerRow && k < spots.Count; k++)
                {
                    row.Add("Spot" + k + " " + SpotState(spots[k], k));
                }
                _sb.AppendLine(string.Join(" | ", row));
            }
        }

        /// <summary>
        /// Checks run in order, so an inactive spot is locked before its car is looked at. A car is
        /// named by its spot index, the same CarN the host resolves, and a wrapped car shows gift
        /// or crate before its level.
        /// </summary>
        private static string SpotState(ParkingSpot _spot, int _index)
        {
            if (!_spot.gameObject.activeSelf)
            {
                return "locked";
            }
            Car car = _spot.CurrCar;
            if (car == null)
            {
                return "empty";
            }
            string state = "Car" + _index + " ";
            if (car.giftWrapping.enabled)
            {
                state += (car.isGiftBox ? "gift" : "crate") + " ";
            }
            state += "L" + car.CarLevel;
            if (car.IsRacing)
            {
                state += " racing";
            }
            if (car.IsMerging)
            {
                state += " merging";
            }
            return state;
        }

        private void AppendTrack(StringBuilder _sb)
        {
            // A racing car is still found through its spot, so racers are listed by spot index. A
            // live gold truck is added after them.
            List<string> racers = new List<string>();
            List<ParkingSpot> spots = ParkingController.Instance.GetParkingSpots();
            for (int i = 0; i < spots.Count; i++)
            {
                Car car = spots[i].CurrCar;
                if (car != null && car.IsRacing)
                {
                    racers.Add("Car" + i + " L" + car.CarLevel);
                }
            }
            if (LiveGoldTruck() != null)
            {
                racers.Add("GoldTruck");
            }
            string line = "Track " + scenes.TrackLimit.text.Replace("\n", "/") + ": " + (racers.Count > 0 ? string.Join(", ", racers) : "no cars");
            if (scenes.SignObject.activeInHierarchy)
            {
                line += " | sign " + scenes.SignText.text + (scenes.FullTrack.activeSelf ? " full track +10%" : string.Empty);
            }
            if (scenes.HyperTime.activeInHierarchy)
            {
                line += " | hyper mode " + scenes.HyperTimeText.text;
            }
            List<string> rewards = new List<string>();
            // FindObjectsOfTypeAll also returns inactive objects and assets, so only reward texts
            // active in the hierarchy are counted.
            foreach (Object o in Resources.FindObjectsOfTypeAll(typeof(RewardText)))
            {
                RewardText reward = (RewardText)o;
                if (reward.gameObject.activeInHierarchy)
                {
                    rewards.Add("+" + reward.GetComponentInChildren<TextMeshProUGUI>().text);
                }
            }
            if (rewards.Count > 0)
            {
                line += " | rewards " + string.Join(" ", rewards);
            }
            _sb.AppendLine(line);
        }

        /// <summary>The notification, when it was shown since the screen was last printed.</summary>
        private void AppendNotice(StringBuilder _sb)
        {
            // A new notification component, as after an area is rebuilt, restarts the play count
            // from 0.
            if (scenes.Notification != lastNotification)
            {
                lastNotification = scenes.Notification;
                lastNoticeCount = 0;
            }
            int count = scenes.NotificationAnim.PlayCount;
            // A notice prints only when the animation has played since the last render and its
            // latest play ran forward. A play run backwards prints nothing.
            if (count != lastNoticeCount && scenes.NotificationAnim.LastPlayedForward)
            {
                _sb.AppendLine("Notice: " + scenes.NotificationText.text);
            }
            lastNoticeCount = count;
        }

        /// <summary>What passed over the screen since it was last printed: ads, the store, pages and the leaderboard opened.</summary>
        private void AppendMeanwhile(StringBuilder _sb)
        {
            List<string> log = Engine.Log;
            // A read position beyond the log's length is reset, so reading starts again from the
            // top.
            if (logRead > log.Count)
            {
                logRead = 0;
            }
            List<string> seen = new List<string>();
            // Every new line is consumed, whether it matches or not. Each Substring offset is the
            // length of its prefix, so only the text after BillingStore:, the leaderboard prefix
            // or OpenURL: is kept.
            for (; logRead < log.Count; logRead++)
            {
                string line = log[logRead];
                if (line.StartsWith("MoPub: interstitial shown"))
                {
                    seen.Add("interstitial ad");
                }
                else if (line.StartsWith("MoPub: rewarded video shown"))
                {
                    seen.Add("rewarded video ad");
                }
                else if (line.StartsWith("MoPub: banner created"))
                {
                    seen.Add("banner ad");
                }
                else if (line.StartsWith("BillingStore: "))
                {
                    seen.Add("store: " + line.Substring(14));
                }
                else if (line.StartsWith("NPBinding: leaderboard shown: "))
                {
                    seen.Add("leaderboard: " + line.Substring(30));
                }
                else if (line.StartsWith("OpenURL: "))
                {
                    seen.Add("opened " + line.Substring(9));
                }
            }
            if (seen.Count > 0)
            {
                _sb.AppendLine("Meanwhile: " + string.Join("; ", seen));
            }
        }

        private void AppendButtons(StringBuilder _sb, Host _host)
        {
            List<string> names = new List<string>();
            foreach (KeyValuePair<string, Button> pair in scenes.Buttons)
            {
                // Lists only the buttons the host would accept a tap on, with (!) after any that
                // shows a badge.
                if (_host.CanTap(pair.Value))
                {
                    names.Add(pair.Key + (HasBadge(pair.Value) ? "(!)" : string.Empty));
                }
            }
            _sb.AppendLine("Buttons: " + (names.Count > 0 ? string.Join(" ", names) : "none"));
        }

        /// <summary>A notification icon is showing on the button.</summary>
        private bool HasBadge(Button _button)
        {
            // The shop button is recognised as the badge's parent. Any other button is matched
            // against the level settings' buttons and their notification icons, and a button with
            // no match has no badge.
            if (scenes.ShopBadge != null && _button.gameObject == scenes.ShopBadge.transform.parent.gameObject)
            {
                return scenes.ShopBadge.activeSelf;
            }
            foreach (LevelSetting level in scenes.LevelManager.levelSettings)
            {
                if (level.button == _button && level.NotificationIcon != null)
                {
                    return level.NotificationIcon.activeSelf;
                }
            }
            return false;
        }

        private static void AppendExceptions(StringBuilder _sb)
        {
            // Scans the whole log and keeps the last exception line. The count comes separately
            // from Engine.ExceptionCount, and Substring(11) drops the Exception: prefix.
            string last = null;
            foreach (string line in Engine.Log)
            {
                if (line.StartsWith("Exception: "))
                {
                    last = line;
                }
            }
            _sb.AppendLine("Exceptions: " + Engine.ExceptionCount + (last != null ? " (last: " + last.Substring(11) + ")" : string.Empty));
        }

        /// <summary>A popup's texts and pictures, in hierarchy order: active texts outside buttons, and its content images.</summary>
        public List<string> Texts(Transform _root)
        {
            List<string> items = new List<string>();
            Collect(_root, items);
            return items;
        }

        /// <summary>
        /// Walks the hierarchy depth first. An inactive object hides its whole subtree, and once an
        /// object with a Button is met, _inButton stays true for all its descendants: their labels
        /// are skipped, but their content images are still listed.
        /// </summary>
        private void Collect(Transform _t, List<string> _items, bool _inButton = false)
        {
            if (!_t.gameObject.activeInHierarchy)
            {
                return;
            }
            // A button's own label is not listed (show lists the button by name); pictures inside it are.
            _inButton = _inButton || _t.GetComponent<Button>() != null;
            TextMeshProUGUI text = _t.GetComponent<TextMeshProUGUI>();
            if (!_inButton && text != null && text.enabled && text.text != string.Empty)
            {
                _items.Add(text.text);
            }
            // Only images registered in ContentImages count, and only when enabled and with a
            // sprite; the sprite name is printed in brackets.
            if (IsContent(_t))
            {
                Image image = _t.GetComponent<Image>();
                if (image.enabled && image.sprite != null)
                {
                    _items.Add("[" + image.sprite.name + "]");
                }
            }
            for (int i = 0; i < _t.childCount; i++)
            {
                Collect(_t.GetChild(i), _items, _inButton);
            }
        }

        private bool IsContent(Transform _t)
        {
            Image image = _t.GetComponent<Image>();
            return image != null && scenes.ContentImages.Contains(image);
        }

        /// <summary>The gold truck on the track, if one is there and can be touched.</summary>
        public static GoldTruck LiveGoldTruck()
        {
            // Returns the first truck found that is active in the hierarchy and has an enabled 2D
            // collider. A truck without a collider, or with it disabled, is treated as not there,
            // both here and in the host's GoldTruck name.
            foreach (Object o in Resources.FindObjectsOfTypeAll(typeof(GoldTruck)))
            {
                GoldTruck truck = (GoldTruck)o;
                Collider2D collider = truck.GetComponent<Collider2D>();
                if (truck.gameObject.activeInHierarchy && collider != null && collider.enabled)
                {
                    return truck;
                }
            }
            return null;
        }
    }
}
