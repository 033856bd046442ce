/*
 * Shows the detail of a season-ticket booking. The constructor wraps a JSON-round-tripped copy of
 * the given booking in a DettaglioViaggioViewModel. Load then sets the total cost and, when today
 * falls inside the booking's validity window, adds a QR code built from its IdCriptato. The
 * reprint button handler is attached only while the page is visible. On click it asks the view
 * model for a reprint page address, opens it in the system browser and reports any failure in an
 * alert.
 */
using System;
using Xamarin.Forms;
using Xamarin.Forms.Xaml;
using RennoRo.Base;
using Plugin.Connectivity;
using RennoRo.Models;
using Newtonsoft.Json;
using Acr.UserDialogs;
using RennoRo.ViewModels;
using System.Linq;
using ZXing.Net.Mobile.Forms;
using ZXing;
using Xamarin.Essentials;

namespace RennoRo.View
{
    [XamlCompilation(XamlCompilationOptions.Compile)]
    public partial class DettaglioAbbonamentoPage : BasePage
    {
        DettaglioViaggioViewModel ViewModel;

        public DettaglioAbbonamentoPage(MyPrenotazione oPreno)
        {
            InitializeComponent();

            // Serializing and then deserializing gives the view model its own copy, so edits to
            // Prenotazione on this page do not reach the caller's oPreno instance.
            BindingContext = new DettaglioViaggioViewModel
            { 
                Prenotazione = JsonConvert.DeserializeObject<MyPrenotazione>(JsonConvert.SerializeObject(oPreno))
            };
            //Creo la nuova istanza del ViewModel
            ViewModel = BindingContext as DettaglioViaggioViewModel;


            // Load reads ViewModel, so it must run after the assignment above.
            Load();
        }

        protected override void OnAppearing()
        {
            base.OnAppearing();
            // Subscribing here and unsubscribing in OnDisappearing keeps a single handler attached
            // however often the page reappears.
            ButtonRistampaViaggio.Clicked += OnRistampaViaggioClicked;
        }

        protected override void OnDisappearing()
        {
            base.OnDisappearing();
            ButtonRistampaViaggio.Clicked -= OnRistampaViaggioClicked;
        }

        private void Load()
        {
            // The total is the booking's own cost plus the cost of the first historical booking
            // whose IdCoinc points at this one: 30 plus a linked 2 gives 32, and with no match it
            // stays 30. Costo must hold a value or the cast throws.
            ViewModel.CostoTotale = (double)ViewModel.Prenotazione.Costo.Value;

            var prenotazioneDiritto = VariabiliGlobali.MyPrenotatoViewModelGlobal.ListaStoricoPrenotazioni.Where(p => p.IdCoinc == ViewModel.Prenotazione.Id).FirstOrDefault();
            if (prenotazioneDiritto != null)
            {
                ViewModel.CostoTotale += (double)prenotazioneDiritto.Costo.Value;
            }

            GeneraVisualizzaQRCode();
        }

        private void GeneraVisualizzaQRCode()
        {
            var dataAttuale = DateTime.Now;
            // Both bounds compare only the date part and are inclusive, so a pass valid from the
            // 1st to the 31st still shows its code on the 31st. Outside that window stackQRCode is
            // left untouched.
            if (dataAttuale.Date >= ViewModel.Prenotazione.DataInizioVal.Date)
                if (dataAttuale.Date <= ViewModel.Prenotazione.DataFineVal.Value.Date)
                {
                    var criptedString = ViewModel.Prenotazione.IdCriptato;

                    var barcode = new ZXingBarcodeImageView();
                    barcode.HorizontalOptions = LayoutOptions.CenterAndExpand;
                    barcode.VerticalOptions = LayoutOptions.CenterAndExpand;
                    barcode.HeightRequest = 120;
                    barcode.WidthRequest = 120;
                    barcode.AutomationId = "zxingBarcodeImageView";
                    barcode.BarcodeFormat = ZXing.BarcodeFormat.QR_CODE;
                    barcode.BarcodeOptions.Width = 120;
                    barcode.BarcodeOptions.Height = 120;
                    barcode.BarcodeOptions.Margin = 1;
                    barcode.BarcodeValue = criptedString;

                    // Inserting at index 0 puts the code ahead of whatever stackQRCode already
                    // contains.
                    stackQRCode.Children.Insert(0, barcode);
                    stackQRCode.IsVisible = true;
                }
        }

        private void OnItemSelected(object sender, EventArgs e)
        {
            // Clearing SelectedItem removes the highlight, so tapping the same row later raises
            // selection again.
            Device.BeginInvokeOnMainThread(() => {
                (sender as ListView).SelectedItem = null;
            });
        }

        private async void OnRistampaViaggioClicked(object sender, EventArgs e)
        {
            var urlPaginaRistampaViaggio = "";
            try
            {
                using (UserDialogs.Instance.Loading("Recupero info in corso...", null, null, true))
                {
                    IsBusy = true;

                    urlPaginaRistampaViaggio = await ViewModel.RecuperaPaginaRistampaViaggio();

                    // The posted call runs after this catch is left, so it shows its own alert.
                    Device.BeginInvokeOnMainThread(async () => {
                        try
                        {
                            await Browser.OpenAsync(new Uri(urlPaginaRistampaViaggio), BrowserLaunchMode.SystemPreferred);
                        }
                        catch (Exception ex)
                        {
                            await DisplayAlert("Attenzione!", ex.Message, "OK");
                        }
                    });
                }
            }
            catch (Exception ex)
            {
                // Failures of the address request end up here, after the using block has already
                // closed the loading dialog.
                await DisplayAlert("Attenzione!", ex.Message, "OK");
            }
            finally
            {
                // Resetting in finally means the page does not stay busy after a failed request.
                IsBusy = false;
            }
        }
    }
}
