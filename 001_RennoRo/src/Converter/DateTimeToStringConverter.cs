/*
 * Converts between a DateTime and its dd/MM/yyyy text in the invariant culture, with
 * DateTime.MinValue meaning no date in both directions.
 */
using System;
using System.Globalization;
using Xamarin.Forms;

namespace RennoRo.Converter
{
    /// <summary>
    /// A date as dd/MM/yyyy; DateTime.MinValue, the unset date, gives "" so the placeholder shows.
    /// </summary>
    public class DateTimeToStringConverter : IValueConverter
    {
        public static DateTimeToStringConverter Instance = new DateTimeToStringConverter();

        public object Convert(object value, Type targetType, object parameter, CultureInfo culture)
        {
            if (value is DateTime && (DateTime)value != DateTime.MinValue)
            {
                return ((DateTime)value).ToString("dd/MM/yyyy", CultureInfo.InvariantCulture);
            }
            return "";
        }

        public object ConvertBack(object value, Type targetType, object parameter, CultureInfo culture)
        {
            DateTime data;
            // Back, any text that isn't exactly dd/MM/yyyy, or a value that isn't a string,
            // becomes DateTime.MinValue, so an empty or half-typed entry reads as unset instead of
            // failing.
            return DateTime.TryParseExact(value as string, "dd/MM/yyyy", CultureInfo.InvariantCulture, DateTimeStyles.None, out data) ? data : DateTime.MinValue;
        }
    }
}
