/*
 * Runs as a started Android service that tracks the device position until AppSettings.TrackUntil
 * passes. Each position update goes to LocationTracking and then triggers a check that either
 * stops the service or picks the desired accuracy again from battery state, restarting the
 * listener when the accuracy changes. OnStartCommand starts listening on a background task and, on
 * Android 8.0 and later, puts the service in the foreground with an ongoing notification.
 * OnDestroy undoes the subscription, the listening and the foreground state.
 */
using System;
using System.Threading.Tasks;
using Android.App;
using Android.Content;
using Android.OS;
using Microsoft.AppCenter.Crashes;
using Plugin.Geolocator;
using Plugin.Geolocator.Abstractions;
using IxriLia.App.Data.Services.GeoLocation;
using IxriLia.App.Model.Helpers;
using PositionEventArgs = Plugin.Geolocator.Abstractions.PositionEventArgs;

namespace IxriLia.App.Droid.Services
{
    [Service]
    public class GeolocationService : Service
    {
        readonly LocationTracking _locationTracking;
        readonly AppSettings _appSettings;
        private IGeolocator _geoLocator;
        /// <summary>
        /// Holds the exact delegate added in the constructor so OnDestroy can remove that same
        /// handler from the shared CrossGeolocator instance.
        /// </summary>
        private EventHandler<PositionEventArgs> _positionChanged;

        public GeolocationService()
        {
            _geoLocator = CrossGeolocator.Current;
            _appSettings = new AppSettings();
            _locationTracking = new LocationTracking(_appSettings, new LocationSender());

            _geoLocator.PositionChanged += _positionChanged = (sender, e) =>
                                                           {
                                                               // Longitude is passed before latitude.
                                                               _locationTracking.OnPositionChanged(e.Position.Longitude, e.Position.Latitude, e.Position.Accuracy, e.Position.Heading);
                                                               CheckKeepTracking(sender, e);
                                                           };
        }
        
        private void CheckKeepTracking(object sender, PositionEventArgs e)
        {
            // StopSelf leads to OnDestroy, which unsubscribes the handler and stops the listener.
            if (DateTime.Now >= _appSettings.TrackUntil)
            {
                StopSelf();
            }
            else
            {
                SetDesiredAccuracy();
            }

        }

        /// <summary>
        /// Picks the accuracy in this order: AccuracyOnCharge while charging; 1000 when the charge
        /// percent is below MinimumBatteryLevelForThisAccuracy; otherwise the DesiredAccuracy
        /// property. Any difference from the previous value restarts listening. For example,
        /// plugging in with AccuracyOnCharge at 10 after running at 1000 restarts the listener,
        /// while an unchanged value leaves it alone.
        /// </summary>
        private void SetDesiredAccuracy()
        {
            var existingDesiredAccuracy = _geoLocator.DesiredAccuracy;
            if (Plugin.Battery.CrossBattery.Current.Status == Plugin.Battery.Abstractions.BatteryStatus.Charging)
            {
                _geoLocator.DesiredAccuracy = (double)_appSettings.AccuracyOnCharge;
            }
            else if(Plugin.Battery.CrossBattery.Current.RemainingChargePercent < _appSettings.MinimumBatteryLevelForThisAccuracy)
            {
                _geoLocator.DesiredAccuracy = 1000;
            }
            else
            {
                _geoLocator.DesiredAccuracy = DesiredAccuracy;
            }

            if (Math.Abs(existingDesiredAccuracy-_geoLocator.DesiredAccuracy)>0)
            {
                ResetGeolocation();
            }
                
        }

        /// <summary>
        /// async void, so the caller does not wait for the stop and restart to finish.
        /// </summary>
        private async void ResetGeolocation()
        {
            await _geoLocator.StopListeningAsync();
            StartListening();
        }

        /// <summary>
        /// ID of the foreground notification; StopForeground in OnDestroy removes it.
        /// </summary>
        public const int SERVICE_RUNNING_NOTIFICATION_ID = 10530;
        public override StartCommandResult OnStartCommand(Intent intent, StartCommandFlags flags, int startId)
        {
            // Runs on a separate task. The guard returns early when the geolocator is already
            // listening or geolocation is unavailable, so repeated start commands do not start a
            // second listener.
            new Task(() => 
                     {
                         if (_geoLocator.IsListening || !_geoLocator.IsGeolocationAvailable)
                             return;
                         SetDesiredAccuracy();
                         StartListening();
                     }).Start();
            if (global::Android.OS.Build.VERSION.SdkInt >= BuildVersionCodes.O)
            {
                var notificationIntent = new Intent(this, typeof(Ixdavo.App.Droid.MainActivity));
                // SingleTop lets a tap on the notification reuse a MainActivity already at the top
                // of the stack, which then receives OnNewIntent.
                notificationIntent.AddFlags(ActivityFlags.SingleTop);
                const int pendingIntentId = 0;
                PendingIntent pendingIntent =
                    PendingIntent.GetActivity(this, pendingIntentId, notificationIntent, PendingIntentFlags.Immutable);
                var notification = new Notification.Builder(this, Ixdavo.App.Droid.NotificationChannels.FOREGROUND_SERVICE_CHANNEL_ID)
                                                   .SetContentTitle("Ixdavo Driver")
                                                   .SetContentText("You have an active Ixdavo order.")
                                                   .SetStyle(new Notification.BigTextStyle().BigText("You have an active Ixdavo order. Providing order tracking to the customer and Ixdavo."))
                                                   .SetSmallIcon(Resource.Drawable.ixdavo)
                                                   .SetContentIntent(pendingIntent)
                                                   .SetOngoing(true)
                                                   .Build();
                StartForeground(SERVICE_RUNNING_NOTIFICATION_ID, notification);
            }

            // Sticky asks Android to recreate the service after it is killed, calling
            // OnStartCommand again with a null intent.
            return StartCommandResult.Sticky;
        }

        private async void StartListening()
        {
            try
            {
                // Listens for updates at most every 10 seconds and after at least 50 metres of
                // movement, without heading; any exception is reported to App Center.
                await _geoLocator.StartListeningAsync(TimeSpan.FromSeconds(10), 50, false, null);
            }
            catch (Exception e)
            {
                Crashes.TrackError(e);
            }
        }

        /// <summary>
        /// A non-positive AndroidAccuracy falls back to 1000; for example, 0 gives 1000 and 25
        /// gives 25.
        /// </summary>
        private double DesiredAccuracy{get { return _appSettings.AndroidAccuracy > 0 ? (double)_appSettings.AndroidAccuracy : 1000;}}

        /// <summary>
        /// Returns null, so clients cannot bind; the service is only started and stopped.
        /// </summary>
        public override IBinder OnBind(Intent intent)
        {
            return null;
        }

        /// <summary>
        /// Unsubscribes the position handler before stopping the listener, then removes the
        /// foreground notification on Android 8.0 and later.
        /// </summary>
        public override void OnDestroy()
        {
            _geoLocator.PositionChanged -= _positionChanged;
            _geoLocator.StopListeningAsync();
            if (global::Android.OS.Build.VERSION.SdkInt >= BuildVersionCodes.O)
            {
                StopForeground(true);
            }
            base.OnDestroy();
        }
    }
}
