using System;
using System.Globalization;
using Xamarin.Forms;

namespace RennoRo.Converter
{
    /// <summary>
    /// A run's duration as hours and minutes, e.g. "2h 05m"; under an hour only the minutes.
    /// </summary>
    public class DurataToStringConverter : IValueConverter
    {
        public static DurataToStringConverter Instance = new DurataToStringConverter();

        public object Convert(object value, Type targetType, object parameter, CultureInfo culture)
        {
            if (!(value is TimeSpan))
            {
                return "";
            }
            TimeSpan durata = (TimeSpan)value;
            int ore = (int)durata.TotalHours;
            return ore > 0 ? string.Format("{0}h {1:00}m", ore, durata.Minutes) : string.Format("{0}m", durata.Minutes);
        }

        public object ConvertBack(object value, Type targetType, object parameter, CultureInfo culture)
        {
            throw new NotImplementedException();
        }
    }
}
