/*
 * Rewrites an image URL so it requests a width equal to the larger of the app's screen width and
 * height, replacing any existing query string.
 */
using System;
using System.Globalization;
using System.Text.RegularExpressions;
using Xamarin.Forms;

namespace IxriLia.App.Library {
	public class ScreenWidthConverter : IValueConverter {
        public object Convert(object value, Type targetType, object parameter, CultureInfo culture) {
		    var url = value.ToString();
		    var width = Ixdavo.App.App.ScreenWidth;
		    var height = Ixdavo.App.App.ScreenHeight;
		    // Everything from the first '?' onward is dropped. For example, "a.jpg?w=300&q=1" on a
		    // 375 by 812 screen becomes "a.jpg?w=812".
		    var urlToken = Regex.Replace(url, @"\?.*", "");
		    return urlToken + "?w=" + Math.Max(width, height);
        }

        public object ConvertBack(object value, Type targetType, object parameter, CultureInfo culture) => null;
    }
}
