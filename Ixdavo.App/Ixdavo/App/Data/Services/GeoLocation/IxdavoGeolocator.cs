/*
 * Implements both the app's geolocator interface and the plugin's IGeolocator by forwarding every
 * member to CrossGeolocator.Current. The class holds no state of its own. Accuracy, listening
 * status and event handlers all live on that shared plugin instance. Separate IxdavoGeolocator
 * objects, and code that uses CrossGeolocator directly, therefore read and change the same
 * settings. Subscribing, starting and stopping can be done through different wrappers and still
 * act on one listener.
 */
using System;
using System.Threading.Tasks;
using Plugin.Geolocator;
using Plugin.Geolocator.Abstractions;
using Ixdavo.App.Data.Services.GeoLocation;

namespace Ixdavo.App.Data.Services.GeoLocation
{
    public class IxdavoGeolocator : IIxdavoGeolocator, IGeolocator
    {
        public async Task<Position> GetLastKnownLocationAsync()
        { 
            return await CrossGeolocator.Current.GetLastKnownLocationAsync();
        }

        public async Task<Position> GetPositionAsync(TimeSpan? timeout = null, System.Threading.CancellationToken? token = null, bool includeHeading = false)
        { 
            return await CrossGeolocator.Current.GetPositionAsync(timeout,token,includeHeading);
        }

        public async Task<System.Collections.Generic.IEnumerable<Address>> GetAddressesForPositionAsync(Position position, string mapKey = null)
        { 
            return await CrossGeolocator.Current.GetAddressesForPositionAsync(position, mapKey);
        }

        public async Task<System.Collections.Generic.IEnumerable<Position>> GetPositionsForAddressAsync(string address, string mapKey = null)
        { 

            return await CrossGeolocator.Current.GetPositionsForAddressAsync(address, mapKey);
        }

        /// <summary>
        /// Starts the shared listener. Because that state is shared, any caller's
        /// StopListeningAsync stops updates for every subscriber, whichever wrapper they used.
        /// </summary>
        public async Task<bool> StartListeningAsync(TimeSpan minimumTime, double minimumDistance, bool includeHeading = false, ListenerSettings listenerSettings = null)
        { 

            return await CrossGeolocator.Current.StartListeningAsync(minimumTime, minimumDistance,includeHeading, listenerSettings);

        }

        public async Task<bool> StopListeningAsync()
        { 
            return await CrossGeolocator.Current.StopListeningAsync();
        }

        public double DesiredAccuracy
        {
            get{ return CrossGeolocator.Current.DesiredAccuracy; }
            // Setting this changes the accuracy used by every user of the plugin instance, not
            // just by this object.
            set{ CrossGeolocator.Current.DesiredAccuracy = value; }
        }

        public bool IsListening
        {
            get { return CrossGeolocator.Current.IsListening; }
        }

        public bool SupportsHeading
        {
            get { return CrossGeolocator.Current.SupportsHeading; }
        }

        public bool IsGeolocationAvailable
        {
            get { return CrossGeolocator.Current.IsGeolocationAvailable; }
        }

        public bool IsGeolocationEnabled
        {
            get { return CrossGeolocator.Current.IsGeolocationEnabled; }
        }

        /// <summary>
        /// Handlers are attached to the plugin's own event. Removing one needs the same delegate,
        /// either through this wrapper or on the plugin directly.
        /// </summary>
        public event EventHandler<PositionErrorEventArgs> PositionError
        {
            add { CrossGeolocator.Current.PositionError += value; }
            remove { CrossGeolocator.Current.PositionError -= value; }
        }

        public event EventHandler<PositionEventArgs> PositionChanged
        {
            add { CrossGeolocator.Current.PositionChanged += value; }
            remove { CrossGeolocator.Current.PositionChanged -= value; }
        }
    }
}
