using System;
using System.Globalization;
using Xamarin.Forms;

namespace RennoRo.Converter
{
    /// <summary>
    /// True for a count of zero or null, so a "no results" message shows while a list is empty. A
    /// bool is inverted.
    /// </summary>
    public class InverseIntToBoolConverter : IValueConverter
    {
        public static InverseIntToBoolConverter Instance = new InverseIntToBoolConverter();

        public object Convert(object value, Type targetType, object parameter, CultureInfo culture)
        {
            if (value is bool)
            {
                return !(bool)value;
            }
            return !(value is int && (int)value > 0);
        }

        public object ConvertBack(object value, Type targetType, object parameter, CultureInfo culture)
        {
            throw new NotImplementedException();
        }
    }
}
