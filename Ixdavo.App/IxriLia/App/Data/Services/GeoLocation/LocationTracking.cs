/*
 * Keeps the latest device position and pushes it to the server through ILocationSender.
 * OnPositionChanged stores the fix and starts a send loop only when none is running. The loop
 * reads the shared position properties on every attempt, so a newer fix that arrives during a
 * retry is the one sent next.
 */
using System;
using System.Threading.Tasks;
using IxriLia.App.Interfaces;
using IxriLia.App.Model.Helpers;

namespace IxriLia.App.Data.Services.GeoLocation
{
    public class LocationTracking
    {
        private readonly IAppSettings _appSettings;
        private readonly ILocationSender _locationSender;

        public LocationTracking(IAppSettings appSettings, ILocationSender locationSender)
        {
            _appSettings = appSettings;
            _locationSender = locationSender;
        }

        public double Longitude { get; set; }

        public double Latitude { get; set; }

        public double? Accuracy { get; set; }

        public double? Heading { get; set; }

        public bool SendingLocation { get; set; }

        public void OnPositionChanged(double longitude, double latitude, double accuracy, double heading)
        {
            Longitude = longitude;
            Latitude = latitude;
            Accuracy = accuracy;
            Heading = heading;

            if (!SendingLocation)
            {
                // The task is not awaited: the call returns at the first await inside
                // SendLocation, and the flag set there blocks a second loop.
                SendLocation();
            }
        }

        private async Task SendLocation()
        {
            SendingLocation = true;
            // At most six attempts, stopping as soon as a send succeeds; with the 10-second wait
            // after each failure, six failures take about 60 seconds.
            for (var count = 0; SendingLocation && count < 6; count++)
            {
                try
                {
                    // The last argument is the time left to track in seconds; for example,
                    // TrackUntil 90 seconds ahead gives 90, and a past TrackUntil gives a negative
                    // number.
                    SendingLocation = !_locationSender.SendLocationSync(_appSettings.PreviousToken, Latitude, Longitude, Accuracy, Heading, (int)_appSettings.TrackUntil.Subtract(DateTime.Now).TotalSeconds, false);
                }
                catch (Exception)
                {
                    // An exception counts as a failed send, so the loop waits and retries.
                    SendingLocation = true;
                }

                if (SendingLocation)
                {
                    await Task.Delay(10000);
                }
            }
            // Cleared whatever the outcome, so the next position change can start a new loop.
            SendingLocation = false;
        }
    }
}
