/*
 * Maps a boolean to the file name of a checked or unchecked radio-button image, and shares one
 * static instance for bindings.
 */
using System;
using System.Globalization;
using Xamarin.Forms;

namespace RennoRo.Converter
{
    public class BoolToRadioButtonImage : IValueConverter
    {
        public static BoolToRadioButtonImage Instance = new BoolToRadioButtonImage();

        public object Convert(object value, Type targetType, object parameter, CultureInfo culture)
        {
            if ((bool)value)
                return "radioBtnChecked.png";
            else
                return "radioBtnUnchecked.png";
        }

        public object ConvertBack(object value, Type targetType, object parameter, CultureInfo culture)
        {
            // Returns true only when the ImageSource's string form contains the checked file name;
            // a null value throws here.
            if (((ImageSource)value).ToString().Contains("radioBtnChecked.png"))
                return true;
            else
                return false;
        }
    }
}
