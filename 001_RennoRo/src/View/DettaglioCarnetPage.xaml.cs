/*
 * Shows the detail of a carnet booking with the same flow as the season-ticket page, but without a
 * QR code. A JSON-round-tripped copy of the booking backs a DettaglioViaggioViewModel, and Load
 * adds to its cost the cost of any linked historical booking. The reprint button is wired only
 * while the page is visible. It fetches a reprint address and opens it in the system browser.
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
using Xamarin.Essentials;

namespace RennoRo.View
{
    [XamlCompilation(XamlCompilationOptions.Compile)]
    public partial class DettaglioCarnetPage : BasePage
    {
        DettaglioViaggioViewModel ViewModel;

        public DettaglioCarnetPage(MyPrenotazione oPreno)
        {
            InitializeComponent();

            // The serialize and deserialize round trip hands the view model a separate copy, so
            // the caller's oPreno is not changed by this page.
            BindingContext = new DettaglioViaggioViewModel
            { 
                Prenotazione = JsonConvert.DeserializeObject<MyPrenotazione>(JsonConvert.SerializeObject(oPreno))
            };
            //Creo la nuova istanza del ViewModel
            ViewModel = BindingContext as DettaglioViaggioViewModel;


            Load();
        }

        protected override void OnAppearing()
        {
            base.OnAppearing();
            // This is paired with the removal in OnDisappearing, so repeated appearances never
            // stack handlers.
            ButtonRistampaViaggio.Clicked += OnRistampaViaggioClicked;
        }

        protected override void OnDisappearing()
        {
            base.OnDisappearing();
            ButtonRistampaViaggio.Clicked -= OnRistampaViaggioClicked;
        }

        private void Load()
        {
            // For example, a cost of 15 plus a historical booking whose IdCoinc equals this Id and
            // costs 1.5 gives 16.5. Without such a booking the total is 15. Costo.Value throws if
            // Costo is empty.
            ViewModel.CostoTotale = (double)ViewModel.Prenotazione.Costo.Value;

            var prenotazioneDiritto = VariabiliGlobali.MyPrenotatoViewModelGlobal.ListaStoricoPrenotazioni.Where(p => p.IdCoinc == ViewModel.Prenotazione.Id).FirstOrDefault();
            if (prenotazioneDiritto != null)
            {
                ViewModel.CostoTotale += (double)prenotazioneDiritto.Costo.Value;
            }
        }

        private void OnItemSelected(object sender, EventArgs e)
        {
            // Resetting SelectedItem keeps the row from staying highlighted and lets the same row
            // be selected again.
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

                    Device.BeginInvokeOnMainThread(async () => {
                        // Unlike the season-ticket page, the browser is opened with its title
                        // hidden.
                        var options = new BrowserLaunchOptions
                        {
                            LaunchMode = BrowserLaunchMode.SystemPreferred,
                            TitleMode = BrowserTitleMode.Hide,
                        };

                        // The posted call runs after the catch below is left, so it shows its
                        // own alert.
                        try
                        {
                            await Browser.OpenAsync(new Uri(urlPaginaRistampaViaggio), options);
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
                await DisplayAlert("Attenzione!", ex.Message, "OK");
            }
            finally
            {
                // This runs on success and on failure alike, so the busy flag is always cleared
                // once the request is over.
                IsBusy = false;
            }
        }
    }
}
