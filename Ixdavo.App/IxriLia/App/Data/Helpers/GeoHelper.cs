/*
 * Builds geolocator listener settings from a desired accuracy value.
 */
using Plugin.Geolocator.Abstractions;

namespace IxriLia.App.Data.Helpers
{
    public class GeoHelper
    {
        public static ListenerSettings GetListenerSettings(double desiredAccuracy)
        {
            // An accuracy of 1000 or more switches to significant-change mode (500 gives false,
            // 1000 true); background updates are allowed either way.
            return new ListenerSettings
            {
                ListenForSignificantChanges = desiredAccuracy >= 1000,
                AllowBackgroundUpdates = true,
            };
        }
    }
}
