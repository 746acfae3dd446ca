/*
 * Defines the geolocation data types: a position fix, event arguments carrying either a fix or an
 * error, and an exception that wraps a GeolocationError. The copy constructor of Position
 * duplicates every field of another instance. The nullable fields may hold no value in a given
 * fix.
 */
using System;

namespace IxriLia.App.Data.Services.GeoLocation
{
    public class Position
    {
        public Position()
        {
        }

        /// <summary>
        /// Copies field by field, so later changes to the source do not affect the copy; a null
        /// source is rejected with ArgumentNullException.
        /// </summary>
        public Position(Position position)
        {
            if (position == null)
            {
                throw new ArgumentNullException("position");
            }

            Timestamp = position.Timestamp;

            Latitude = position.Latitude;
            Longitude = position.Longitude;
            Altitude = position.Altitude;
            AltitudeAccuracy = position.AltitudeAccuracy;
            Accuracy = position.Accuracy;
            Heading = position.Heading;
            Speed = position.Speed;
        }

        public DateTimeOffset Timestamp { get; set; }

        public double Latitude { get; set; }

        public double Longitude { get; set; }

        public double? Altitude { get; set; }

        public double? Accuracy { get; set; }

        public double? AltitudeAccuracy { get; set; }

        public double? Heading { get; set; }

        public double? Speed { get; set; }
    }

    public class PositionEventArgs : EventArgs
    {
        /// <summary>
        /// Null is rejected here, so Position on these arguments is never null.
        /// </summary>
        public PositionEventArgs(Position position)
        {
            if (position == null)
            {
                throw new ArgumentNullException("position");
            }

            Position = position;
        }

        public Position Position { get; private set; }
    }    
    
    public class GeolocationException : Exception
    {
        /// <summary>
        /// The message is built from the enum value's name. An integer cast to GeolocationError
        /// that matches no defined member is rejected with ArgumentException.
        /// </summary>
        public GeolocationException(GeolocationError error) : base("A geolocation error occured: " + error)
        {
            if (!Enum.IsDefined(typeof(GeolocationError), error))
                throw new ArgumentException("error is not a valid GelocationError member", "error");
            Error = error;
        }

        /// <summary>
        /// Same validation as the other constructor, with the inner exception kept as the cause.
        /// </summary>
        public GeolocationException(GeolocationError error, Exception innerException) : base("A geolocation error occured: " + error, innerException)
        {
            if (!Enum.IsDefined(typeof(GeolocationError), error))
                throw new ArgumentException("error is not a valid GelocationError member", "error");
            Error = error;
        }

        public GeolocationError Error { get; private set; }
    }

    public class PositionErrorEventArgs : EventArgs
    {
        /// <summary>
        /// Unlike GeolocationException, this does not check that the error is a defined enum
        /// member.
        /// </summary>
        public PositionErrorEventArgs(GeolocationError error) 
        {
            Error = error;
        }

        public GeolocationError Error { get; private set; }
    }
}
