using Plugin.Geolocator.Abstractions;

namespace Ixdavo.App.Data.Services.GeoLocation
{
    /// <summary>
    /// The app's geolocator, bound to IxdavoGeolocator.
    /// </summary>
    public interface IIxdavoGeolocator : IGeolocator
    {
    }
}
