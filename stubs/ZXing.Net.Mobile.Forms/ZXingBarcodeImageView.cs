// Stand-in for ZXing.Net.Mobile.Forms: ZXingBarcodeImageView encodes its value with ZXing.Net and
// keeps the code's module matrix, which the device shows in place of the image.
using Xamarin.Forms;
using ZXing;
using ZXing.Common;

namespace ZXing.Net.Mobile.Forms
{
    public class ZXingBarcodeImageView : Image
    {
        public static readonly BindableProperty BarcodeFormatProperty =
            BindableProperty.Create(nameof(BarcodeFormat), typeof(BarcodeFormat), typeof(ZXingBarcodeImageView), BarcodeFormat.QR_CODE);

        public static readonly BindableProperty BarcodeOptionsProperty =
            BindableProperty.Create(nameof(BarcodeOptions), typeof(EncodingOptions), typeof(ZXingBarcodeImageView),
                defaultValueCreator: b => new EncodingOptions());

        public static readonly BindableProperty BarcodeValueProperty =
            BindableProperty.Create(nameof(BarcodeValue), typeof(string), typeof(ZXingBarcodeImageView), string.Empty);

        public BarcodeFormat BarcodeFormat
        {
            get => (BarcodeFormat)GetValue(BarcodeFormatProperty);
            set => SetValue(BarcodeFormatProperty, value);
        }

        public EncodingOptions BarcodeOptions
        {
            get => (EncodingOptions)GetValue(BarcodeOptionsProperty);
            set => SetValue(BarcodeOptionsProperty, value);
        }

        public string BarcodeValue
        {
            get => (string)GetValue(BarcodeValueProperty);
            set => SetValue(BarcodeValueProperty, value);
        }

        /// <summary>The value encoded with the current options, null while there is no value.</summary>
        public BitMatrix Matrice => string.IsNullOrEmpty(BarcodeValue)
            ? null
            : new MultiFormatWriter().encode(BarcodeValue, BarcodeFormat, BarcodeOptions.Width, BarcodeOptions.Height, BarcodeOptions.Hints);
    }
}
