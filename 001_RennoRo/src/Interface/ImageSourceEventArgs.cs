using System;
using Xamarin.Forms;

namespace RennoRo.Interface
{
    /// <summary>
    /// Carries the image IPhoto.ImageSelected hands on.
    /// </summary>
    public class ImageSourceEventArgs : EventArgs
    {
        public ImageSource Image { get; set; }
    }
}
