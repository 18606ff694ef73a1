/*
 * Negates a bool in both directions, so a binding can show the opposite of its source flag.
 */
using System;
using System.Globalization;
using Xamarin.Forms;

namespace obroza.Converters
{
    /// <summary>
    /// Binds a bool to its opposite, both ways.
    /// </summary>
    public class InverseBoolConverter : IValueConverter
    {
        public object Convert(object value, Type targetType, object parameter, CultureInfo culture)
        {
            // The value must be a boxed bool; null or any other type makes the cast throw.
            return !(bool)value;
        }

        public object ConvertBack(object value, Type targetType, object parameter, CultureInfo culture)
        {
            // Negation undoes itself, so a two-way binding round-trips: true shows as false and
            // writes back as true.
            return !(bool)value;
        }
    }
}
