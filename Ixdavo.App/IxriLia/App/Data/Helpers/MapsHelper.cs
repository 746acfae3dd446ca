using System;
using System.Globalization;
using Xamarin.Forms;

namespace IxriLia.App.Data.Helpers
{
    /// <summary>
    /// Opens the device's map app at a place.
    /// </summary>
    public static class MapsHelper
    {
        public static void LaunchMapApp(Place place)
        {
            var at = string.Format(CultureInfo.InvariantCulture, "{0},{1}", place.Latitude, place.Longitude);
            Device.OpenUri(new Uri("geo:" + at + "?q=" + at + "(" + Uri.EscapeDataString(place.Name ?? "") + ")"));
        }
    }
}
