// Stand-in for TK.CustomMap: the TKCustomMap view, TKCustomMapPin and its own Position, MapSpan and
// Distance, as plain Forms code. The map keeps its pins and region; moving it sets MapRegion, which
// raises PropertyChanged("MapRegion") as a real map does after the user pans. Nothing is drawn.
using System;
using System.Collections.Generic;
using Xamarin.Forms;

namespace TK.CustomMap
{
    public struct Position
    {
        public Position(double latitude, double longitude)
        {
            Latitude = latitude;
            Longitude = longitude;
        }

        public double Latitude { get; }
        public double Longitude { get; }

        public override string ToString() => Latitude + "," + Longitude;
    }

    public struct Distance
    {
        private const double MetresPerMile = 1609.344;

        public Distance(double meters)
        {
            Meters = meters;
        }

        public double Meters { get; }
        public double Kilometers => Meters / 1000;
        public double Miles => Meters / MetresPerMile;

        public static Distance FromMiles(double miles) => new Distance(miles * MetresPerMile);
        public static Distance FromKilometers(double kilometers) => new Distance(kilometers * 1000);
        public static Distance FromMeters(double meters) => new Distance(meters);
    }

    public sealed class MapSpan
    {
        public MapSpan(Position center, Distance radius)
        {
            Center = center;
            Radius = radius;
        }

        public Position Center { get; }
        public Distance Radius { get; }

        public static MapSpan FromCenterAndRadius(Position center, Distance radius) => new MapSpan(center, radius);
    }

    public enum MapType
    {
        Street,
        Satellite,
        Hybrid
    }

    public class TKCustomMapPin
    {
        public Position Position { get; set; }
        public ImageSource Image { get; set; }
        public string Title { get; set; }
    }

    public class TKCustomMap : View
    {
        public static readonly BindableProperty MapTypeProperty =
            BindableProperty.Create(nameof(MapType), typeof(MapType), typeof(TKCustomMap), MapType.Street);
        public static readonly BindableProperty IsShowingUserProperty =
            BindableProperty.Create(nameof(IsShowingUser), typeof(bool), typeof(TKCustomMap), false);
        public static readonly BindableProperty IsClusteringEnabledProperty =
            BindableProperty.Create(nameof(IsClusteringEnabled), typeof(bool), typeof(TKCustomMap), false);
        public static readonly BindableProperty MapRegionProperty =
            BindableProperty.Create(nameof(MapRegion), typeof(MapSpan), typeof(TKCustomMap));
        public static readonly BindableProperty PinsProperty =
            BindableProperty.Create(nameof(Pins), typeof(IEnumerable<TKCustomMapPin>), typeof(TKCustomMap));

        public MapType MapType
        {
            get => (MapType)GetValue(MapTypeProperty);
            set => SetValue(MapTypeProperty, value);
        }

        public bool IsShowingUser
        {
            get => (bool)GetValue(IsShowingUserProperty);
            set => SetValue(IsShowingUserProperty, value);
        }

        public bool IsClusteringEnabled
        {
            get => (bool)GetValue(IsClusteringEnabledProperty);
            set => SetValue(IsClusteringEnabledProperty, value);
        }

        /// <summary>The region shown; null until the map is moved.</summary>
        public MapSpan MapRegion
        {
            get => (MapSpan)GetValue(MapRegionProperty);
            set => SetValue(MapRegionProperty, value);
        }

        public IEnumerable<TKCustomMapPin> Pins
        {
            get => (IEnumerable<TKCustomMapPin>)GetValue(PinsProperty);
            set => SetValue(PinsProperty, value);
        }

        public void MoveToMapRegion(MapSpan region, bool animate = false)
        {
            // The animate argument has no effect in this stub, which sets MapRegion at once,
            // whereas in TK.CustomMap the renderer performs the move and can animate it.
            MapRegion = region ?? throw new ArgumentNullException(nameof(region));
        }
    }
}
