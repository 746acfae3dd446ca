// Stand-in for Plugin.Geolocator (CrossGeolocator.Current / IGeolocator): the position is the phone's
// (Ixdavo.Stubs.PhoneDevice.Latitude/Longitude, set by its `location LAT LNG` command). While listening,
// each move of the phone raises PositionChanged; starting and stopping are reported ("[device] location on/off"). No position yet: GetLastKnownLocationAsync gives null
// and GetPositionAsync throws GeolocationException(PositionUnavailable). No addresses are found.
using System;
using System.Collections.Generic;
using System.Threading;
using System.Threading.Tasks;
using Ixdavo.Stubs;
using Plugin.Geolocator.Abstractions;

namespace Plugin.Geolocator.Abstractions
{
    public class Position
    {
        public Position()
        {
        }

        public Position(double latitude, double longitude)
        {
            Latitude = latitude;
            Longitude = longitude;
        }

        public DateTimeOffset Timestamp { get; set; }
        public double Latitude { get; set; }
        public double Longitude { get; set; }
        /// <summary>Metres.</summary>
        public double Accuracy { get; set; }
        /// <summary>Degrees from north.</summary>
        public double Heading { get; set; }
    }

    /// <summary>A place found for a position; the phone finds none.</summary>
    public class Address
    {
    }

    public class ListenerSettings
    {
        public bool AllowBackgroundUpdates { get; set; }
        public bool ListenForSignificantChanges { get; set; }
    }

    public enum GeolocationError
    {
        PositionUnavailable,
        Unauthorized
    }

    public class GeolocationException : Exception
    {
        public GeolocationException(GeolocationError error) : base("A geolocation error occured: " + error)
        {
            Error = error;
        }

        public GeolocationError Error { get; }
    }

    public class PositionEventArgs : EventArgs
    {
        public PositionEventArgs(Position position)
        {
            Position = position ?? throw new ArgumentNullException(nameof(position));
        }

        public Position Position { get; }
    }

    public class PositionErrorEventArgs : EventArgs
    {
        public PositionErrorEventArgs(GeolocationError error)
        {
            Error = error;
        }

        public GeolocationError Error { get; }
    }

    public interface IGeolocator
    {
        double DesiredAccuracy { get; set; }
        bool IsListening { get; }
        bool SupportsHeading { get; }
        bool IsGeolocationAvailable { get; }
        bool IsGeolocationEnabled { get; }

        event EventHandler<PositionErrorEventArgs> PositionError;
        event EventHandler<PositionEventArgs> PositionChanged;

        Task<Position> GetLastKnownLocationAsync();
        Task<Position> GetPositionAsync(TimeSpan? timeout = null, CancellationToken? token = null, bool includeHeading = false);
        Task<IEnumerable<Address>> GetAddressesForPositionAsync(Position position, string mapKey = null);
        Task<IEnumerable<Position>> GetPositionsForAddressAsync(string address, string mapKey = null);
        Task<bool> StartListeningAsync(TimeSpan minimumTime, double minimumDistance, bool includeHeading = false, ListenerSettings listenerSettings = null);
        Task<bool> StopListeningAsync();
    }

    public static class GeolocatorUtils
    {
        public enum DistanceUnits
        {
            Kilometers,
            Miles
        }

        private const double EarthRadiusKm = 6371.0;
        private const double KmPerMile = 1.609344;

        /// <summary>Great-circle distance between two positions.</summary>
        public static double CalculateDistance(Position from, Position to, DistanceUnits units = DistanceUnits.Kilometers)
        {
            if (from == null) throw new ArgumentNullException(nameof(from));
            if (to == null) throw new ArgumentNullException(nameof(to));

            double Rad(double degrees) => degrees * Math.PI / 180.0;
            var dLat = Rad(to.Latitude - from.Latitude);
            var dLng = Rad(to.Longitude - from.Longitude);
            var a = Math.Sin(dLat / 2) * Math.Sin(dLat / 2) +
                    Math.Cos(Rad(from.Latitude)) * Math.Cos(Rad(to.Latitude)) * Math.Sin(dLng / 2) * Math.Sin(dLng / 2);
            var km = EarthRadiusKm * 2 * Math.Atan2(Math.Sqrt(a), Math.Sqrt(1 - a));
            return units == DistanceUnits.Miles ? km / KmPerMile : km;
        }
    }
}

namespace Plugin.Geolocator
{
    public static class CrossGeolocator
    {
        public static IGeolocator Current { get; } = new PhoneGeolocator();
    }

    /// <summary>The phone's location service.</summary>
    public class PhoneGeolocator : IGeolocator
    {
        /// <summary>The accuracy (metres) the phone reports with each position.</summary>
        public const double ReportedAccuracy = 10;

        private readonly object _lock = new object();
        private bool _listening;

        public double DesiredAccuracy { get; set; } = 100;
        public bool IsListening { get { lock (_lock) return _listening; } }
        public bool SupportsHeading => false;
        /// <summary>
        /// Availability and enabling are fixed at true in this stub, whereas the plugin reports the
        /// device's actual location service state.
        /// </summary>
        public bool IsGeolocationAvailable => true;
        public bool IsGeolocationEnabled => true;

        /// <summary>Never raised: the phone's location service does not fail.</summary>
        public event EventHandler<PositionErrorEventArgs> PositionError { add { } remove { } }
        public event EventHandler<PositionEventArgs> PositionChanged;

        private static Position Current()
        {
            var latitude = PhoneDevice.Latitude;
            var longitude = PhoneDevice.Longitude;
            if (!latitude.HasValue || !longitude.HasValue) return null;
            return new Position(latitude.Value, longitude.Value)
            {
                Accuracy = ReportedAccuracy,
                Timestamp = DateTimeOffset.Now
            };
        }

        public Task<Position> GetLastKnownLocationAsync() => Task.FromResult(Current());

        /// <summary>
        /// The timeout and includeHeading are ignored in this stub, and the answer comes at once
        /// from the phone's last set coordinates. The plugin waits for a fix within the timeout.
        /// </summary>
        public Task<Position> GetPositionAsync(TimeSpan? timeout = null, CancellationToken? token = null, bool includeHeading = false)
        {
            token?.ThrowIfCancellationRequested();
            var position = Current();
            if (position == null) throw new GeolocationException(GeolocationError.PositionUnavailable);
            return Task.FromResult(position);
        }

        public Task<IEnumerable<Address>> GetAddressesForPositionAsync(Position position, string mapKey = null) =>
            Task.FromResult<IEnumerable<Address>>(Array.Empty<Address>());

        /// <summary>
        /// Geocoding in both directions gives an empty list in this stub, while the plugin looks
        /// places up through the platform geocoder.
        /// </summary>
        public Task<IEnumerable<Position>> GetPositionsForAddressAsync(string address, string mapKey = null) =>
            Task.FromResult<IEnumerable<Position>>(Array.Empty<Position>());

        /// <summary>
        /// Every move of the phone raises PositionChanged whatever minimumTime and minimumDistance
        /// say. The plugin uses them to space out updates, and listenerSettings is ignored here
        /// too.
        /// </summary>
        public Task<bool> StartListeningAsync(TimeSpan minimumTime, double minimumDistance, bool includeHeading = false, ListenerSettings listenerSettings = null)
        {
            lock (_lock)
            {
                if (_listening) return Task.FromResult(true);
                _listening = true;
                PhoneDevice.PositionChanged += OnPhoneMoved;
            }
            PhoneDevice.Report($"location on, accuracy {DesiredAccuracy} m");
            return Task.FromResult(true);
        }

        public Task<bool> StopListeningAsync()
        {
            lock (_lock)
            {
                if (!_listening) return Task.FromResult(true);
                _listening = false;
                PhoneDevice.PositionChanged -= OnPhoneMoved;
            }
            PhoneDevice.Report("location off");
            return Task.FromResult(true);
        }

        private void OnPhoneMoved(double latitude, double longitude)
        {
            var position = new Position(latitude, longitude) { Accuracy = ReportedAccuracy, Timestamp = DateTimeOffset.Now };
            PositionChanged?.Invoke(this, new PositionEventArgs(position));
        }
    }
}
