// Stand-in for the VoxelBusters native plug-in (NPBinding and its VoxelBusters namespaces): a plain
// stand-in written from its callers in src/. Game services are a sign-in service stand-in: sign-in
// always succeeds, reported scores are kept under their leaderboard ids while signed in, and the
// shown leaderboard is logged with its scores for the host to print; scheduled local notifications
// are kept; the open alert dialog is kept for the host to answer; the store link goes to
// Application.OpenURL.
using System;
using System.Collections.Generic;
using UnityEngine;
using VoxelBusters.NativePlugins;
using VoxelBusters.NativePlugins.UI;

public static class NPBinding
{
    public static class UI
    {
        /// <summary>
        /// The alert dialog on screen, or null. A new dialog takes the place of an open one.
        /// </summary>
        public static AlertDialog OpenDialog { get; private set; }

        public static void ShowAlertDialogWithMultipleButtons(string _title, string _message, string[] _buttons, Action<string> _onButtonPressed)
        {
            Debug.Log("NPBinding: alert dialog \"" + _title + "\": " + _message + " [" + string.Join(", ", _buttons) + "]");
            OpenDialog = new AlertDialog(_title, _message, _buttons, _onButtonPressed);
        }

        /// <summary>
        /// For the host: the player presses the open dialog's button with this text. The dialog
        /// closes, then its callback gets the text. False when no open dialog has that button.
        /// </summary>
        public static bool PressButton(string _buttonText)
        {
            AlertDialog _dialog = OpenDialog;
            if (_dialog == null || Array.IndexOf(_dialog.Buttons, _buttonText) < 0)
                return false;

            OpenDialog = null;
            if (_dialog.OnButtonPressed != null)
                _dialog.OnButtonPressed(_buttonText);
            return true;
        }
    }

    public static class Utility
    {
        public static void OpenStoreLink(string _applicationID)
        {
            Application.OpenURL("market://details?id=" + _applicationID);
        }

        public static string GetBundleIdentifier()
        {
            return Application.identifier;
        }
    }

    public static class GameServices
    {
        private const string NotSignedIn = "The local user is not signed in";

        /// <summary>
        /// The scores kept by the service, under their leaderboards' global ids.
        /// </summary>
        private static readonly Dictionary<string, long> Scores = new Dictionary<string, long>();

        public static class LocalUser
        {
            public static bool IsAuthenticated { get; private set; }

            /// <summary>
            /// Signs the local user in and calls back with success.
            /// </summary>
            public static void Authenticate(Action<bool, string> _onCompletion)
            {
                IsAuthenticated = true;
                if (_onCompletion != null)
                    _onCompletion(true, null);
            }
        }

        public static bool IsAvailable()
        {
            return true;
        }

        public static Leaderboard CreateLeaderboardWithGlobalID(string _globalID)
        {
            return new Leaderboard();
        }

        /// <summary>
        /// Puts the leaderboard with this id, or every leaderboard for an empty id, on screen with
        /// its kept scores.
        /// </summary>
        public static void ShowLeaderboardUIWithGlobalID(string _globalID, eLeaderboardTimeScope _timeScope, Action<string> _onCompletion)
        {
            List<string> _shown = new List<string>();
            foreach (KeyValuePair<string, long> _score in Scores)
            {
                if (string.IsNullOrEmpty(_globalID) || _score.Key == _globalID)
                    _shown.Add(_score.Key + " " + _score.Value);
            }
            Debug.Log("NPBinding: leaderboard shown: " + (_shown.Count > 0 ? string.Join(", ", _shown) : "no scores"));
            if (_onCompletion != null)
                _onCompletion(null);
        }

        /// <summary>
        /// Keeps the score under its id when the local user is signed in.
        /// </summary>
        public static void ReportScoreWithGlobalID(string _globalID, long _score, Action<bool, string> _onCompletion)
        {
            if (LocalUser.IsAuthenticated)
                Scores[_globalID] = _score;
            if (_onCompletion != null)
                _onCompletion(LocalUser.IsAuthenticated, LocalUser.IsAuthenticated ? null : NotSignedIn);
        }
    }

    public static class NotificationService
    {
        /// <summary>
        /// The notifications handed to the device, in order.
        /// </summary>
        public static readonly List<CrossPlatformNotification> Scheduled = new List<CrossPlatformNotification>();

        public static NotificationType RegisteredTypes { get; private set; }

        public static void RegisterNotificationTypes(NotificationType _types)
        {
            RegisteredTypes = _types;
        }

        /// <summary>
        /// Keeps the notification and returns its id.
        /// </summary>
        public static string ScheduleLocalNotification(CrossPlatformNotification _notification)
        {
            Scheduled.Add(_notification);
            string _id = "notification-" + Scheduled.Count;
            Debug.Log("NPBinding: notification " + _id + " scheduled for " + _notification.FireDate);
            return _id;
        }
    }
}

namespace VoxelBusters.NativePlugins
{
    public class Leaderboard
    {
    }

    public class Score
    {
    }

    public enum eLeaderboardTimeScope
    {
        ALL_TIME
    }

    [Flags]
    public enum NotificationType
    {
        Alert = 1,
        Badge = 2,
        Sound = 4
    }

    public enum eNotificationRepeatInterval
    {
        NONE,
        DAY
    }

    public class CrossPlatformNotification
    {
        public class AndroidSpecificProperties
        {
            public string ContentTitle;
        }

        public string AlertBody;
        public DateTime FireDate;
        public eNotificationRepeatInterval RepeatInterval;
        public AndroidSpecificProperties AndroidProperties = new AndroidSpecificProperties();
    }
}

namespace VoxelBusters.NativePlugins.UI
{
    /// <summary>
    /// A native alert dialog: its title, message, button texts and the callback that gets the
    /// pressed button's text.
    /// </summary>
    public class AlertDialog
    {
        public readonly string Title;
        public readonly string Message;
        public readonly string[] Buttons;
        public readonly Action<string> OnButtonPressed;

        public AlertDialog(string _title, string _message, string[] _buttons, Action<string> _onButtonPressed)
        {
            Title = _title;
            Message = _message;
            Buttons = _buttons;
            OnButtonPressed = _onButtonPressed;
        }
    }
}

namespace VoxelBusters.Utility
{
    public static class MonoBehaviourExtensions
    {
        /// <summary>
        /// Resumes the game after a native view paused it; no native view pauses it here.
        /// </summary>
        public static void ResumeUnity(this MonoBehaviour _behaviour)
        {
        }
    }
}
