/*
 * Code-behind for a page that buys or renews subscriptions. Construction binds the shared
 * GestioneAbbonamentiViewModel and starts loading its base data without waiting for it. Each
 * read-only entry's Focused handler opens a PopupElenco over one of the view model's lists, and
 * the start-date entry hands off to a hidden-style date picker whose selection triggers the
 * end-date calculation. The purchase button converts the view model's data into the shared cart's
 * list, then replaces this page with CarrelloPage.
 */
using System;
using Xamarin.Forms;
using Xamarin.Forms.Xaml;
using Rg.Plugins.Popup.Services;
using RennoRo.ViewModels;
using RennoRo.Models;
using RennoRo.ViewModel;
using RennoRo.View.Popup;
using RennoRo.Base;

namespace RennoRo.View
{
    [XamlCompilation(XamlCompilationOptions.Compile)]
    public partial class AcquistaRinnovaAbbonamentiPage : BasePage
    {
        GestioneAbbonamentiViewModel ViewModel;

        public AcquistaRinnovaAbbonamentiPage()
        {
            InitializeComponent();

            VariabiliGlobali.GestioneAbbonamentiViewModelGlobal = null;
            // Handlers all use this same instance; it is also the binding context, so popup
            // choices written into it show up on the page.
            this.ViewModel = VariabiliGlobali.GestioneAbbonamentiViewModelGlobal;
            BindingContext = this.ViewModel;

            // Load is async void, so the constructor returns before the data arrives and any
            // failure surfaces only as an alert.
            Load();
        }    
        
        /// <summary>
        /// Both overrides only defer to BasePage; no reload happens when the page reappears after a
        /// popup closes.
        /// </summary>
        protected override void OnAppearing()
        {
            base.OnAppearing();
        }

        protected override void OnDisappearing()
        {
            base.OnDisappearing();
        }

        private async void Load()
        {
            try
            {
                await ViewModel.CaricaDatiDiBase(true, true);
            }
            catch (Exception ex)
            {
                await DisplayAlert("ATTENZIONE", ex.Message, "OK");
            }
        }

        private async void OnAcquistaCliccato(object sender, EventArgs e)
        {
            try
            {
                var carrelloViewModelGlobal = VariabiliGlobali.CarrelloViewModelGlobal;
                // If AcquistaRinnovoAbbonamenti throws, the cart list is left untouched and no
                // navigation happens; the catch shows the message instead.
                carrelloViewModelGlobal.ListaDatiCarrello = await ViewModel.AcquistaRinnovoAbbonamenti();

                // Pushing CarrelloPage before removing this page keeps the stack non-empty during
                // the swap, and Back from the cart then skips this form.
                await Navigation.PushAsync(new CarrelloPage());
                Navigation.RemovePage(this);

            }
            catch (Exception ex)
            {
                await DisplayAlert("ATTENZIONE", ex.Message, "OK");
            }
        }

        /// <summary>
        /// Each entry acts as a button; unfocusing it right away stops the keyboard and lets the
        /// next tap raise Focused again.
        /// </summary>
        private async void entryAbbonato_Focused(object sender, FocusEventArgs e)
        {
            try
            {
                ((Entry)sender).Unfocus();

                var elencoViewModel = new ElencoViewModel();
                // The first argument is the identifier handed to the popup's list, and the list
                // comes from DatiAcquistoRinnovo, so it is only populated after Load has finished.
                elencoViewModel.ConfiguraElenco<MyAbbonato>("Abbonati", ViewModel.DatiAcquistoRinnovo.ListaAbbonati);
                await PopupNavigation.Instance.PushAsync(new PopupElenco(elencoViewModel), true);
            }
            catch (Exception ex)
            {
                await DisplayAlert("ATTENZIONE", ex.Message, "OK");
            }
        }

        private async void entryNodoPartenza_Focused(object sender, FocusEventArgs e)
        {
            try
            {
                ((Entry)sender).Unfocus();

                var elencoViewModel = new ElencoViewModel();
                elencoViewModel.ConfiguraElenco<MyNodoTPL>("NodiPartenza", ViewModel.DatiAcquistoRinnovo.ListaNodiPartenza);
                await PopupNavigation.Instance.PushAsync(new PopupElenco(elencoViewModel), true);
            }
            catch (Exception ex)
            {
                await DisplayAlert("ATTENZIONE", ex.Message, "OK");
            }
        }

        private async void entryNodoDestinazione_Focused(object sender, FocusEventArgs e)
        {
            try
            {
                ((Entry)sender).Unfocus();

                var elencoViewModel = new ElencoViewModel();
                elencoViewModel.ConfiguraElenco<MyNodoTPL>("NodiDestinazione", ViewModel.DatiAcquistoRinnovo.ListaNodiDestinazione);
                await PopupNavigation.Instance.PushAsync(new PopupElenco(elencoViewModel), true);
            }
            catch (Exception ex)
            {
                await DisplayAlert("ATTENZIONE", ex.Message, "OK");
            }
        }

        private async void entryLinea_Focused(object sender, FocusEventArgs e)
        {
            try
            {
                ((Entry)sender).Unfocus();

                var elencoViewModel = new ElencoViewModel();
                elencoViewModel.ConfiguraElenco<MyLineaTPL>("Linee", ViewModel.DatiAcquistoRinnovo.ListaLinee);
                await PopupNavigation.Instance.PushAsync(new PopupElenco(elencoViewModel), true);
            }
            catch (Exception ex)
            {
                await DisplayAlert("ATTENZIONE", ex.Message, "OK");
            }
        }

        private async void entryTitolo_Focused(object sender, FocusEventArgs e)
        {
            try
            {
                ((Entry)sender).Unfocus();

                var elencoViewModel = new ElencoViewModel();
                elencoViewModel.ConfiguraElenco<MyTitoloTPL>("Titoli", ViewModel.DatiAcquistoRinnovo.ListaTitoli);
                await PopupNavigation.Instance.PushAsync(new PopupElenco(elencoViewModel), true);
            }
            catch (Exception ex)
            {
                await DisplayAlert("ATTENZIONE", ex.Message, "OK");
            }
        }

        private async void entryDataInizioValidita_Focused(object sender, FocusEventArgs e)
        {
            try
            {
                ((Entry)sender).Unfocus();

                // Today is the fallback only for the local variable; when the entry is empty or
                // unparseable the picker keeps whatever date it already had.
                DateTime dataInizioValiditaSelezionata = DateTime.Today;

                // TryParseExact reads back the dd/MM/yyyy text set in the DateSelected handler,
                // with '/' whatever the culture. If the text is null or unparseable, the picker
                // keeps its previous date.
                if (entryDataInizioValidita.Text != null && DateTime.TryParseExact(entryDataInizioValidita.Text, "dd/MM/yyyy", System.Globalization.CultureInfo.InvariantCulture, System.Globalization.DateTimeStyles.None, out dataInizioValiditaSelezionata))
                {
                    pickerDataInizioValidita.Date = dataInizioValiditaSelezionata;
                }

                // Focusing the picker opens its date dialog, so the entry is only a display for
                // the chosen date.
                pickerDataInizioValidita.Focus();
            }
            catch (Exception ex)
            {
                await DisplayAlert("ATTENZIONE", ex.Message, "OK");
            }
        }

        private async void pickerDataInizioValidita_DateSelected(object sender, DateChangedEventArgs e)
        {
            try
            {
                // Keep this format in step with the TryParseExact above, which reads the value
                // back when the entry is focused again.
                ViewModel.DatiAcquistoRinnovo.DataInizioValidita = e.NewDate.ToString("dd/MM/yyyy", System.Globalization.CultureInfo.InvariantCulture);
                // The end of validity is recomputed from the stored start date, so the string must
                // be set first; a failure here leaves the start date already updated.
                await ViewModel.CalcolaFineValidita();
            }
            catch (Exception ex)
            {
                await DisplayAlert("ATTENZIONE", ex.Message, "OK");
            }
        }
    }
}
