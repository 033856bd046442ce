using System;
using System.Globalization;
using Xamarin.Forms;

namespace RennoRo.Converter
{
    /// <summary>
    /// The server's "S"/"N" flags on a switch: "S" is on, anything else off; back, on is "S" and
    /// off "N".
    /// </summary>
    public class StringSiNoToBoolConverter : IValueConverter
    {
        public static StringSiNoToBoolConverter Instance = new StringSiNoToBoolConverter();

        public object Convert(object value, Type targetType, object parameter, CultureInfo culture)
        {
            return (value as string) == "S";
        }

        public object ConvertBack(object value, Type targetType, object parameter, CultureInfo culture)
        {
            return value is bool && (bool)value ? "S" : "N";
        }
    }
}
