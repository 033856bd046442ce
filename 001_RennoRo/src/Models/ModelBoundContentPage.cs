/*
 * Gives a ContentPage a typed view model: ViewModel reads BindingContext cast with 'as', so it
 * yields null when the context holds any other type.
 */
namespace RennoRo.Models
{
    using RennoRo.Base;
    using Xamarin.Forms;
    using Xamarin.Forms.Xaml;
    /* USAGE IN XAML
     * <ContentPage   x:TypeArguments="local:HomeViewModel"  base class>
     * 
     * */
    public abstract class ModelBoundContentPage<TViewModel> : ContentPage
        where TViewModel : BaseViewModel
    {
        protected TViewModel ViewModel
        {
            get { return base.BindingContext as TViewModel; }
        }

        /// <summary>
        /// Hides the base property with a typed, setter-only one, so assignments through this type
        /// accept only TViewModel.
        /// </summary>
        public new TViewModel BindingContext
        {
            set
            {
                base.BindingContext = value;
                OnPropertyChanged("BindingContext");
            }
        }
    }
}
