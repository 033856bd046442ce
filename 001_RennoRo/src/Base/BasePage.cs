namespace RennoRo.Base
{
    using Xamarin.Forms;

    /// <summary>
    /// Root of the app's pages.
    /// </summary>
    public class BasePage : ContentPage
    {
        /// <summary>
        /// The page's busy state is also its view model's, which the pages' buttons bind to.
        /// </summary>
        public new bool IsBusy
        {
            get { return base.IsBusy; }
            set
            {
                base.IsBusy = value;
                if (BindingContext is BaseViewModel viewModel)
                {
                    viewModel.IsBusy = value;
                }
            }
        }
    }
}
