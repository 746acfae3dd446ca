using Android.App;
using Android.Content;
using Android.OS;
using System;
using System.Globalization;
using System.Threading;
using Ixdavo.App.Data.Models;
using Ixdavo.App.Droid;
using IxriLia.App.Data.Helpers;
using IxriLia.App.Model.Helpers;
using Plugin.Geolocator;
using Notification = Android.App.Notification;

namespace IxriLia.App.Droid
{
    /// <summary>
    /// Carries out a push message's instructions and shows its text as a notification. Called on
    /// the thread the push client answers on.
    /// </summary>
    public static class NotificationDisplay
    {
        /// <summary>
        /// Ids of shown messages count up from here, so each message gets its own notification and
        /// none replaces the tracking notifications (10530, 10531).
        /// </summary>
        private const int FIRST_NOTIFICATION_ID = 20000;
        private static int _lastNotificationId = FIRST_NOTIFICATION_ID;

        /// <summary>
        /// An invite id is confirmed to the server, phonehome sends the device state, trackseconds
        /// and accuracy change the tracking settings. A title or text is then shown; a message
        /// carrying only background instructions goes on the silent channel, any other on the
        /// Ixdavo channel. Tapping it opens MainActivity with the message's page as the Page extra.
        /// </summary>
        public static void ReceiveNotification(NotificationData data, Context context, NotificationManager notificationManager)
        {
            if (data == null)
            {
                return;
            }

            if (!string.IsNullOrEmpty(data.inviteid))
            {
                NotificationHelper.InviteReceived(data.inviteid);
            }

            if (!string.IsNullOrEmpty(data.trackseconds) || !string.IsNullOrEmpty(data.accuracy))
            {
                SetTracking(data, context);
            }

            if (!string.IsNullOrEmpty(data.phonehome))
            {
                PhoneHome(context);
            }

            if (string.IsNullOrEmpty(data.title) && string.IsNullOrEmpty(data.msg))
            {
                return;
            }

            var background = string.IsNullOrEmpty(data.inviteid)
                && (!string.IsNullOrEmpty(data.phonehome) || !string.IsNullOrEmpty(data.trackseconds) || !string.IsNullOrEmpty(data.accuracy));

            ShowNotification(data, context, notificationManager,
                background ? NotificationChannels.IXDAVO_SILENT_CHANNEL_ID : NotificationChannels.IXDAVO_CHANNEL_ID);
        }

        private static void ShowNotification(NotificationData data, Context context, NotificationManager notificationManager, string channelId)
        {
            var notificationId = Interlocked.Increment(ref _lastNotificationId);

            // SingleTop and ClearTop bring a running MainActivity to the front and hand it the
            // intent through OnNewIntent instead of starting a second one.
            var intent = new Intent(context, typeof(MainActivity));
            intent.AddFlags(ActivityFlags.SingleTop | ActivityFlags.ClearTop);
            if (!string.IsNullOrEmpty(data.page))
            {
                intent.PutExtra("Page", data.page);
            }

            var pendingIntent = PendingIntent.GetActivity(context, notificationId, intent, PendingIntentFlags.UpdateCurrent | PendingIntentFlags.Immutable);

            var title = string.IsNullOrEmpty(data.title) ? "Ixdavo" : data.title;

            var notification = new Notification.Builder(context, channelId)
                                               .SetContentTitle(title)
                                               .SetContentText(data.msg)
                                               .SetStyle(new Notification.BigTextStyle().BigText(data.msg))
                                               .SetSmallIcon(Resource.Drawable.ixdavo)
                                               .SetContentIntent(pendingIntent)
                                               .SetAutoCancel(true)
                                               .Build();

            notificationManager?.Notify(notificationId, notification);
        }

        /// <summary>
        /// trackseconds sets how long from now the device is tracked (0 or less stops it); accuracy
        /// sets the Android accuracy in metres. Numbers that do not parse are ignored.
        /// </summary>
        private static void SetTracking(NotificationData data, Context context)
        {
            var appSettings = new AppSettings();

            decimal accuracy;
            if (decimal.TryParse(data.accuracy, NumberStyles.Number, CultureInfo.InvariantCulture, out accuracy))
            {
                appSettings.AndroidAccuracy = accuracy;
            }

            int seconds;
            if (int.TryParse(data.trackseconds, NumberStyles.Integer, CultureInfo.InvariantCulture, out seconds))
            {
                appSettings.TrackUntil = DateTime.Now.AddSeconds(seconds);
                new ServiceController(context).Geolocation(appSettings.TrackUntil > DateTime.Now);
            }
        }

        private static void PhoneHome(Context context)
        {
            var versionName = MainActivity.VersionName;
            if (string.IsNullOrEmpty(versionName))
            {
                try
                {
                    versionName = context.PackageManager.GetPackageInfo(context.PackageName, 0).VersionName;
                }
                catch (Exception)
                {
                    versionName = "";
                }
            }

            // PhoneHome swallows its own failures.
            var ignored = NotificationHelper.PhoneHome(versionName, Build.Serial, CrossGeolocator.Current);
        }
    }
}
