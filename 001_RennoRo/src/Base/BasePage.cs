namespace RennoRo.Base
{
    using Xamarin.Forms;

    /// <summary>
    /// Root of the app's pages.
    /// </summary>
    public class BasePage : ContentPage
    {
    }
}
