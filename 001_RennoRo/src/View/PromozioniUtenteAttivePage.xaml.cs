/*
 * Shows the user's active promotions, bound to the shared prenotato view model, and shows a
 * no-results label unless there is at least one real promotion. Tapping a promotion opens a popup
 * listing its linked bookings, or shows a toast when it has none.
 */
using Acr.UserDialogs;
using RennoRo.Models;
using RennoRo.View.Popup;
using Rg.Plugins.Popup.Services;
using System;
using Xamarin.Forms;
using Xamarin.Forms.Xaml;

namespace RennoRo.View
{
	[XamlCompilation(XamlCompilationOptions.Compile)]
	public partial class PromozioniUtenteAttivePage : Base.BasePage
	{
		public PromozioniUtenteAttivePage ()
		{
			InitializeComponent ();
			// The context is the global view model, so this page shows whatever state other code
			// has already loaded into it.
			this.BindingContext = VariabiliGlobali.MyPrenotatoViewModelGlobal;

            LabelNoResult.IsVisible = true;

            // The label is hidden only when the list is non-null, non-empty and its first item has
            // a non-zero IdPromozione; a list holding one item with IdPromozione 0 still shows it.
            if (VariabiliGlobali.MyPrenotatoViewModelGlobal.MyPrenotato.ListaPromozioniUtenteAttive != null && VariabiliGlobali.MyPrenotatoViewModelGlobal.MyPrenotato.ListaPromozioniUtenteAttive.Count > 0 && VariabiliGlobali.MyPrenotatoViewModelGlobal.MyPrenotato.ListaPromozioniUtenteAttive[0].IdPromozione != 0)
            {
                LabelNoResult.IsVisible = false;
            }
		}
        protected override void OnAppearing()
        {
            base.OnAppearing();
        }
        protected override void OnDisappearing()
        {
            base.OnDisappearing();
        }
        async void OnItemSelected(object sender, EventArgs e)
        {
            try
            {
                var listView = (ListView)sender;
                if (listView.SelectedItem != null)
                {
                    var plp = (jprenotatopromozione)listView.SelectedItem;
                    // Clearing the selection raises this handler again with a null item, which the
                    // check above ignores, and lets the same row be tapped again.
                    listView.SelectedItem = null;


                    if(plp.prenotaziones!=null && plp.prenotaziones.Count>0)
                    {

                        PopupListaPrenotazioniPromozione pop = new PopupListaPrenotazioniPromozione();
                        pop.BindingContext = plp;
                        // The popup receives this page's navigation object.
                        pop.NavigationStack = this.Navigation;
                        await PopupNavigation.Instance.PushAsync(pop, true);
                    }
                    else
                    {
                        UserDialogs.Instance.Toast(new ToastConfig("Attenzione!\nNessuna prenotazione collegata a questa promozione!!"));
                    }
                }
            }
            catch(Exception ex)
            {
                // Any failure while opening the popup is shown as an alert on the main thread.
                Device.BeginInvokeOnMainThread(async () =>
                {
                    await DisplayAlert("Attenzione!", ex.Message, "OK");
                });
            }
        } 
    }
}
