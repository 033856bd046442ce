using System;
using System.Globalization;
using Xamarin.Forms;

namespace RennoRo.Converter
{
    /// <summary>
    /// True for an outbound run (AoR "A"), false for the return leg ("R"), whose cost is in the
    /// outbound's.
    /// </summary>
    public class TipoCorsaToBoolConverter : IValueConverter
    {
        public static TipoCorsaToBoolConverter Instance = new TipoCorsaToBoolConverter();

        public object Convert(object value, Type targetType, object parameter, CultureInfo culture)
        {
            return (value as string) != "R";
        }

        public object ConvertBack(object value, Type targetType, object parameter, CultureInfo culture)
        {
            throw new NotImplementedException();
        }
    }
}
