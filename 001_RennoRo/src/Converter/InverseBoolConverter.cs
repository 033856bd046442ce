/*
 * Negates a bool in both directions; anything that isn't a bool, null included, counts as false
 * and so converts to true.
 */
using System;
using System.Globalization;
using Xamarin.Forms;

namespace RennoRo.Converter
{
    public class InverseBoolConverter : IValueConverter
    {
        public static InverseBoolConverter Instance = new InverseBoolConverter();

        public object Convert(object value, Type targetType, object parameter, CultureInfo culture)
        {
            return !(value is bool && (bool)value);
        }

        public object ConvertBack(object value, Type targetType, object parameter, CultureInfo culture)
        {
            return !(value is bool && (bool)value);
        }
    }
}
