/*
 * Inverts a bound boolean in both directions. The cast requires a bool, so a null or non-bool
 * value cannot be converted.
 */
using System;
using System.Globalization;
using Xamarin.Forms;

namespace IxriLia.App.Library {
    public class NegateBooleanConverter : IValueConverter {
        public object Convert(object value, Type targetType, object parameter, CultureInfo culture) => !((bool)value);

        public object ConvertBack(object value, Type targetType, object parameter, CultureInfo culture) => !((bool)value);
    }

}
