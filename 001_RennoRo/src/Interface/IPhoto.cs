/*
 * ReturnImage returns nothing, so the image reaches callers only through ImageSelected.
 */
using System;

namespace RennoRo.Interface
{
    public interface IPhoto
    {
        void ReturnImage();
        event EventHandler<ImageSourceEventArgs> ImageSelected;
    }

}
