/*
 * Static helpers for local notifications. Initialize registers alert, badge and sound types.
 * ScheduleNotification and RepeatNotification build a cross-platform notification with body, fire
 * date and Android title, then schedule it.
 */
using System; // This is for access to datetime objects.
using UnityEngine;

public static class NotificationManager
{
    public static void Initialize()
    {
        // Registering notification type.
        NPBinding.NotificationService.RegisterNotificationTypes(VoxelBusters.NativePlugins.NotificationType.Alert | VoxelBusters.NativePlugins.NotificationType.Badge | VoxelBusters.NativePlugins.NotificationType.Sound);
    }
    public static void ScheduleNotification(string title, string message, DateTime time)
    {
        // Constructing notification object.
        VoxelBusters.NativePlugins.CrossPlatformNotification _notificationObj = new VoxelBusters.NativePlugins.CrossPlatformNotification();
        _notificationObj.AlertBody  = message;
        _notificationObj.FireDate = time;
        // The title goes only into the Android properties; no other title field is set.
        _notificationObj.AndroidProperties.ContentTitle = title;

        // Scheduling local notification.
        NPBinding.NotificationService.ScheduleLocalNotification(_notificationObj);
    }

    public static void RepeatNotification(string title, string message, DateTime time, VoxelBusters.NativePlugins.eNotificationRepeatInterval interval)
    {
        VoxelBusters.NativePlugins.CrossPlatformNotification _notificationObj = new VoxelBusters.NativePlugins.CrossPlatformNotification();
        _notificationObj.AlertBody = message;
        _notificationObj.FireDate = time;
        // Same as ScheduleNotification, except that RepeatInterval is also set from the given
        // interval.
        _notificationObj.RepeatInterval = interval;
        _notificationObj.AndroidProperties.ContentTitle = title;

        NPBinding.NotificationService.ScheduleLocalNotification(_notificationObj);
    }


}
