/*
 * Reduces a bound collection to its first element, or null when it is empty, in both binding
 * directions. Strings and non-collection values pass through unchanged.
 */
using System;
using System.Collections;
using System.Collections.Generic;
using System.Globalization;
using System.Linq;
using DriverService;
using Xamarin.Forms;

namespace IxriLia.App.Library
{
    public class FirstOrDefaultConverter : IValueConverter{
        public object Convert(object value, Type targetType, object parameter, CultureInfo culture){
            // Strings are excluded because they enumerate as characters, so "abc" stays "abc"
            // rather than becoming 'a'. For example, the list ["x","y"] gives "x".
            return value is IEnumerable && !(value is string) ? (from object c in (IEnumerable)value select c).FirstOrDefault() : value;
        }

        public object ConvertBack(object value, Type targetType, object parameter, CultureInfo culture) {
            return value is IEnumerable && !(value is string) ? (from object c in (IEnumerable)value select c).FirstOrDefault() : value;
        }
    }
}
