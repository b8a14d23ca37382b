// Stand-in for the VoxelBusters native plug-in (NPBinding and its VoxelBusters namespaces): a plain
// stand-in written from its callers in src/. Game services (sign-in, leaderboards) are not
// available; scheduled local notifications are kept; the open alert dialog is kept for the host to
// answer; the store link goes to Application.OpenURL.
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
        private const string Unavailable = "Game services are not available";

        public static class LocalUser
        {
            public static bool IsAuthenticated
            {
                get { return false; }
            }

            public static void Authenticate(Action<bool, string> _onCompletion)
            {
                if (_onCompletion != null)
                    _onCompletion(false, Unavailable);
            }
        }

        public static bool IsAvailable()
        {
            return false;
        }

        /// <summary>
        /// No leaderboard can be made: null.
        /// </summary>
        public static Leaderboard CreateLeaderboardWithGlobalID(string _globalID)
        {
            return null;
        }

        public static void ShowLeaderboardUIWithGlobalID(string _globalID, eLeaderboardTimeScope _timeScope, Action<string> _onCompletion)
        {
            if (_onCompletion != null)
                _onCompletion(Unavailable);
        }

        public static void ReportScoreWithGlobalID(string _globalID, long _score, Action<bool, string> _onCompletion)
        {
            if (_onCompletion != null)
                _onCompletion(false, Unavailable);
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
