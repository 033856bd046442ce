/*
 * Loads the signed-in user's booking history into a shared view model and shows it as a list of
 * parent bookings. A parent booking carries its linked connection, its return and the return's
 * connection. On each appearance the page reloads the history, filtered by guidWeb when a purchase
 * identifier was passed in. It also subscribes to row taps, and the subscription is removed again
 * on disappearing. A tapped row opens a detail page chosen by its title flag, and a button opens
 * the filter popup.
 */
using Acr.UserDialogs;
using RennoRo.ViewModels;
using Newtonsoft.Json;
using System;
using System.Collections.Generic;
using System.Linq;
using Xamarin.Essentials;
using Xamarin.Forms;
using Xamarin.Forms.Xaml;


namespace RennoRo.View
{
    [XamlCompilation(XamlCompilationOptions.Compile)]
    public partial class RiepilogoViaggiPage : Base.BasePage
    {
        /// <summary>
        /// Points at the global view model instance, so list data and date filters outlast this
        /// page and are shared with any other code using that instance.
        /// </summary>
        MyPrenotatoViewModel ViewModel;

        /// <summary>
        /// Makes the date reset below run only on the first appearance, so later appearances keep
        /// the dates the view model already holds.
        /// </summary>
        bool isPrimaVisita = true;
        string guidWeb = "";

        public RiepilogoViaggiPage(string guidWebUltimoAcquisto)
        {
            // Clears the previous history on the shared view model before this page shows
            // anything.
            VariabiliGlobali.MyPrenotatoViewModelGlobal.ListaStoricoPrenotazioni = null;

            if (!String.IsNullOrEmpty(guidWebUltimoAcquisto))
            {
                guidWeb = guidWebUltimoAcquisto;
            }

            InitializeComponent();

            BindingContext = this.ViewModel = VariabiliGlobali.MyPrenotatoViewModelGlobal;
        }

        protected async override void OnAppearing()
        {
            base.OnAppearing();

            // Paired with the removal in OnDisappearing, so repeated appearances never stack
            // duplicate handlers.
            ListViewStoricoViaggi.ItemSelected += OnItemSelected;

            try
            {
                // The loading dialog closes when the using block ends, before the catch block runs
                // its alert.
                using (var oUserDialogsLoading = Acr.UserDialogs.UserDialogs.Instance.Loading("Sto caricando..."))
                {

                    if (isPrimaVisita == true)
                    {
                        isPrimaVisita = false;

                        this.ViewModel.DataRicercaViaggiDa = DateTime.MinValue;
                        this.ViewModel.DataRicercaViaggiA = DateTime.MinValue;
                    }

                    await this.ViewModel.RecuperaStoricoPrenotazioniUtente(guidWeb);

                    var oListaPrenoParsificata = JsonConvert.DeserializeObject<List<Models.MyPrenotazione>>(JsonConvert.SerializeObject(this.ViewModel.ListaStoricoPrenotazioni, new JsonSerializerSettings { ReferenceLoopHandling = ReferenceLoopHandling.Ignore }));

                    // The JSON round trip above gives parent objects separate from the stored
                    // list, and linked bookings are then looked up in the stored list. Parents
                    // have IdCoinc null or 0 and IdColl 0. For parent Id 5, a row with IdCoinc 5
                    // and IdColl 0 becomes its connection. A row with IdColl 5 and IdCoinc null or
                    // 0 becomes its return. FirstOrDefault keeps only the first match.
                    if (this.ViewModel.ListaStoricoPrenotazioni != null && this.ViewModel.ListaStoricoPrenotazioni.Count > 0)
                    {
                        // CERCA SOLO LE PRENO PADRE
                        // QUELLE CHE HANNO ANCHE QUELLE COLLEGATE (x// COINCIDENZE O RITORNI) VERRANNO POI POPOLATE DENTRO DELLA PRENO PADRE
                        var oListaPreno = oListaPrenoParsificata.Where(p => (p.IdCoinc == null || p.IdCoinc == 0) && p.IdColl == 0).ToList();

                        //se preno selezio è la preno di andata, gli associo la eventuale PrenotazioneCoincidenza di ANDATA ( che in pratica non esiste ...)xo devo solo trovarla per COMPLETEZZA e
                        //gli associo la eventuale PrenotazioneCollegata  (che in pratica è il ritorno) o PrenotazioneCollegataCoincidenza (che non esiste, ma se esistesse x )

                        // SELEZIONE PADRE DI ANDATA
                        foreach (Models.MyPrenotazione oPreno in oListaPreno)
                        {
                            //SELEZIONE PADRI DI ANDATA ( a questo padre è legato un figlio ANDATA Coincidenza)
                            oPreno.PrenotazioneAndataCoincidenza = this.ViewModel.ListaStoricoPrenotazioni.Where(p => p.IdCoinc == oPreno.Id && p.IdColl == 0).FirstOrDefault();
                            // if PADRE HA UNA COINCIDENZA PER ANDATA
                            if (oPreno.PrenotazioneAndataCoincidenza != null)
                            {
                                oPreno.HasCoincidenza = true;
                            }

                            //SELEZIONE PADRI DI RITORNO (padri che hanno un padre direzione ANDATA)
                            oPreno.PrenotazioneCollegata = this.ViewModel.ListaStoricoPrenotazioni.Where(p => (p.IdColl == oPreno.Id) && (p.IdCoinc == null || p.IdCoinc == 0)).FirstOrDefault();
                            // if PADRE(andata) HA UN RITORNO
                            if (oPreno.PrenotazioneCollegata != null)
                            {
                                // The return's connection is matched on IdCoinc alone, with no
                                // IdColl condition, so any row pointing at the return's Id
                                // qualifies.
                                oPreno.HasRitorno = true;
                                // SELEZIONE FIGLI DI RITORNO (di quei padri di RITORNO)
                                oPreno.PrenotazioneCollegataCoincidenza = this.ViewModel.ListaStoricoPrenotazioni.Where(p => (p.IdCoinc == oPreno.PrenotazioneCollegata.Id)).FirstOrDefault();
                                // if FIGLIO DI RITORNO (prevedo di avere ritorni coincidenza ...)
                                if (oPreno.PrenotazioneCollegataCoincidenza != null)
                                {
                                    oPreno.HasCoincidenzaR = true;
                                }
                            }


                        }

                        this.ViewModel.IsVisibleListStoricoPrenotazioni = true;
                        // Only parent bookings are displayed; linked ones are reachable through
                        // their parent.
                        this.ViewModel.ListaStoricoPrenotazioniDaVisualizzare = oListaPreno;

                        if (String.IsNullOrEmpty(guidWeb))
                            this.Title = "I miei biglietti";
                        else
                            this.Title = "Il tuo ordine";
                    }
                    else
                    {
                        // A null or empty history hides the list and turns the page into a search
                        // prompt.
                        this.ViewModel.IsVisibleListStoricoPrenotazioni = false;
                        this.Title = "Ricerca viaggi";
                    }
                }
            }
            catch (Exception ex)
            {
                await DisplayAlert("Attenzione!", ex.Message, "OK");

                // Clearing matters because the failure may come after the view model has filled
                // the list.
                if (this.ViewModel.ListaStoricoPrenotazioni != null)
                {
                    this.ViewModel.ListaStoricoPrenotazioni.Clear();
                }
            }
        }

        protected override void OnDisappearing()
        {
            base.OnDisappearing();

            // Detaches the handler added in OnAppearing.
            ListViewStoricoViaggi.ItemSelected -= OnItemSelected; 
        }

        async void OnItemSelected(object sender, EventArgs e)
        {
            var oSelectedItemListView = (ListView)sender;

            if (oSelectedItemListView.SelectedItem != null)
            {
                var oMyPrenotazioneSelezionata = (Models.MyPrenotazione)oSelectedItemListView.SelectedItem;

                // Resetting the selection lets the same row be tapped again. That reset raises
                // ItemSelected with a null item, which the check above ignores.
                oSelectedItemListView.SelectedItem = null;

                // Flag "B" opens the carnet or single-trip detail page depending on IsCarnet, and
                // flag "A" opens the subscription page.
                if (oMyPrenotazioneSelezionata.titolo.Flg_Titolo == "B")
                {
                    if (oMyPrenotazioneSelezionata.IsCarnet == true)
                    {
                        await Navigation.PushAsync(new DettaglioCarnetPage(oMyPrenotazioneSelezionata));
                    }
                    else
                    {
                        await Navigation.PushAsync(new DettaglioViaggioPage(oMyPrenotazioneSelezionata));
                    }
                }
                else if (oMyPrenotazioneSelezionata.titolo.Flg_Titolo == "A")
                {
                    await Navigation.PushAsync(new DettaglioAbbonamentoPage(oMyPrenotazioneSelezionata));
                }
                else
                {
                    // Any other flag value only shows an alert, and no page is pushed.
                    await UserDialogs.Instance.AlertAsync("Titolo di viaggio non riconosciuto", "ATTENZIONE");
                }
            }
        }

        async void OnEffettuaRicerca(object sender, EventArgs e)
        {
            var oPopupFiltriRiepilogoViaggi = new View.Popup.PopupFiltriRiepilogoViaggi();

            // The popup is pushed with animation and no result is read here; reopening the page
            // calls OnAppearing again and reloads the list.
            await Rg.Plugins.Popup.Services.PopupNavigation.Instance.PushAsync(oPopupFiltriRiepilogoViaggi, true);
        }
    }
}
