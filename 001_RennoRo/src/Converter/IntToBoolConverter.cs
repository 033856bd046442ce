using System;
using System.Globalization;
using Xamarin.Forms;

namespace RennoRo.Converter
{
    /// <summary>
    /// True for a count above zero, so a view bound to a list's Count shows only when it has rows.
    /// </summary>
    public class IntToBoolConverter : IValueConverter
    {
        public static IntToBoolConverter Instance = new IntToBoolConverter();

        public object Convert(object value, Type targetType, object parameter, CultureInfo culture)
        {
            return value is int && (int)value > 0;
        }

        public object ConvertBack(object value, Type targetType, object parameter, CultureInfo culture)
        {
            throw new NotImplementedException();
        }
    }
}
