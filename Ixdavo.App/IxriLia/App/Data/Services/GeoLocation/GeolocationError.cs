using Newtonsoft.Json;
using Newtonsoft.Json.Linq;
using Plugin.Geolocator.Abstractions;
using IxriLia.App.Data.Helpers;

namespace IxriLia.App.Data.Services.GeoLocation
{
    /// <summary>
    /// No explicit values, so PositionUnavailable is 0 and Unauthorized is 1. Reordering changes
    /// both.
    /// </summary>
    public enum GeolocationError
    {
        /// <summary>
        /// The location service was unable to retrieve your current position.
        /// </summary>
        PositionUnavailable,

        /// <summary>
        /// The app does not have permission to access your location data.
        /// </summary>
        Unauthorized
    }

}
