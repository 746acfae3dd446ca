/*
 * Maps a bound string to a Xamarin.Forms Color: empty gives the default colour, "Transparent"
 * gives the transparent colour, and anything else is parsed as hex.
 */
using System;
using System.Globalization;
using Xamarin.Forms;

namespace IxriLia.App.Library {
    
	public class StringToColorConverter : IValueConverter {
		public object Convert(object value, Type targetType, object parameter, CultureInfo culture) {
		    
			var strValue = value.ToString();

            switch (strValue)
			{
				case "":
					return Color.Default;
				case "Transparent":
					return Color.Transparent;
				default:
                    // Any other text, including a colour name, goes through FromHex.
                    return Color.FromHex(value.ToString());
			}
        }

        public object ConvertBack(object value, Type targetType, object parameter, CultureInfo culture) => null;
    }
}
