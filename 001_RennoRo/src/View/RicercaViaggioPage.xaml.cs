/*
 * Drives a trip-search form where the user picks departure and arrival nodes, an outbound date and
 * an optional return date, and a seat count for each purchasable ticket, then moves on to choosing
 * a run. Focusing a field opens the node-search or date-picker page instead of taking typed input.
 * Those pages hand their results back through the shared view model in VariabiliGlobali, which
 * OnAppearing rebinds on each appearance. Button, list and switch handlers are attached in
 * OnAppearing and removed in OnDisappearing, so they are active only while the page is visible.
 * ServiziBase and the view model check route inversion, dates, tickets and the return-date limit,
 * and failures appear as alerts or toasts.
 */
namespace RennoRo.View
{
    using System;
    using System.Collections.Generic;
    using System.Linq;
    using System.Threading.Tasks;
    using Acr.UserDialogs;
    using RennoRo.Base;
    using RennoRo.Models;
    using RennoRo.Services;
    using RennoRo.Utility;
    using RennoRo.View.Popup;
    using RennoRo.ViewModels;
    using Rg.Plugins.Popup.Pages;
    using Rg.Plugins.Popup.Services;
    using Xamarin.Forms;
    using Xamarin.Forms.Xaml;

    [XamlCompilation(XamlCompilationOptions.Compile)]
    public partial class RicercaViaggioPage : BasePage
    {
        /// <summary>
        /// The view model currently bound to the page. OnAppearing replaces it with the shared
        /// instance each time, so the handlers read that instance rather than the one created in
        /// the constructor.
        /// </summary>
        private RicercaViaggioViewModel ViewModel;

        public RicercaViaggioPage()
        {
            this.InitializeComponent();
            // Setting a binding context here gives the XAML bindings a context before the page
            // first appears. OnAppearing then swaps in the shared instance.
            this.BindingContext = this.ViewModel = new RicercaViaggioViewModel(null);
            this.Load();
        }

        protected override void OnAppearing()
        {
            base.OnAppearing();
            // Rebinding on every appearance picks up nodes and dates that the node and date pages
            // wrote into the shared view model while this page was hidden under them.
            this.BindingContext = this.ViewModel = VariabiliGlobali.RicercaViaggioViewModelGlobal;
            // Each appearance adds exactly one subscription per event, and OnDisappearing removes
            // it, so a page shown again does not run its handlers twice.
            this.ListViewTitoliAcquistabili.ItemSelected += this.OnTitoloSelected;
            this.btnCerca.Clicked += this.OnCercaCliccato;
            this.switchAndataERitorno.Toggled += this.OnToggledAndataRitorno;
        }

        protected override void OnDisappearing()
        {
            base.OnDisappearing();
            this.ListViewTitoliAcquistabili.ItemSelected -= this.OnTitoloSelected;
            this.btnCerca.Clicked -= this.OnCercaCliccato;
            this.switchAndataERitorno.Toggled -= this.OnToggledAndataRitorno;
        }

        /// <summary>
        /// Metodo per gestire il caricamento della pagina
        /// </summary>
        private void Load()
        {
            // The shared view model is kept only when DatiRicercaImpostati was already set before
            // this page loaded; otherwise it is cleared.
            if (!VariabiliGlobali.DatiRicercaImpostati) {
                VariabiliGlobali.RicercaViaggioViewModelGlobal = null;
            }
            // The flag is reset in every case, so only this one load can consume it.
            VariabiliGlobali.DatiRicercaImpostati = false;
            // Aggiungo un tap gesture recognizer per cliccare sull'icona di inversione partenza/destinazione
            this.StackInvertiPartenzaDestinazione.GestureRecognizers.Add(
                new TapGestureRecognizer {
                    Command = new Command(() => {
                        this.InvertiPartenzaDestinazione();
                    })
                });
            // Each entry acts as a button: it unfocuses at once, so no keyboard stays open, and
            // then the matching picker page is pushed.
            this.entryNodoPartenza.Focused += async (s, e) => {
                this.entryNodoPartenza.Unfocus();
                await this.VaiARicercaNodi(MyNodo.TipoNodo.Partenza);
            };
            this.entryNodoArrivo.Focused += async (s, e) => {
                this.entryNodoArrivo.Unfocus();
                //controllo se ho selezionato il nodo di partenza (altrimenti non accedo a nodi di destinazione)
                if (string.IsNullOrEmpty(this.ViewModel.NodoPartenza.Descrizione)) {
                    // The arrival search stays blocked until a departure description exists. The
                    // arrival candidates are fetched per departure, as in
                    // GetNodiArrivoByPartenzaAsync below.
                    UserDialogs.Instance.Toast(new ToastConfig("Bisogna selezionare prima il nodo di partenza"));
                    return;
                }
                await this.VaiARicercaNodi(MyNodo.TipoNodo.Arrivo);
            };
            this.entryDataAndata.Focused += async (s, e) => {
                this.entryDataAndata.Unfocus();
                await this.VaiASelezionaData(SelezionaDataPage.TipoData.Andata);
            };
            this.entryDataRitorno.Focused += async (s, e) => {
                this.entryDataRitorno.Unfocus();
                await this.VaiASelezionaData(SelezionaDataPage.TipoData.Ritorno);
            };
            // The two toolbar items are added only when the user is logged in, the preferred line
            // has ID 2, and the app configuration requires a subscription for bookings. Otherwise
            // this method adds no toolbar items.
            if (VariabiliGlobali.IsLogged && VariabiliGlobali.lineaPreferita.ID == 2 && VariabiliGlobali.ConfigurazioneApp.PrenotazioniViaggiAbbonamentoObbligatorio)
            {
                ToolbarItem usaAbbonamentoToolbarItem = new ToolbarItem {
                    Priority = 0,
                    Text = "",
                };
                // The icon is bound to IconaAbbonamento, so it follows the view model rather than
                // a fixed image.
                usaAbbonamentoToolbarItem.SetBinding(MenuItem.IconImageSourceProperty, "IconaAbbonamento");
                usaAbbonamentoToolbarItem.Clicked += async (s, e) => {
                    await this.OnUsaAbbonamento(s, e);
                };
                this.ToolbarItems.Add(usaAbbonamentoToolbarItem);

                // Priority orders the items, so this one comes after the subscription item, which
                // has priority 0.
                ToolbarItem acquistaBigliettiToolbarItem = new ToolbarItem {
                    IconImageSource = "icona_biglietto.png",
                    Priority = 1,
                    Text = "Acquisto biglietti"
                };
                acquistaBigliettiToolbarItem.Clicked += async (s, e) => {
                    try
                    {
                        this.OnAcquistaBiglietti(s, e);
                    }
                    catch (Exception ex)
                    {
                        await this.DisplayAlert("Attenzione!", ex.Message, "OK");
                    }
                };
                this.ToolbarItems.Add(acquistaBigliettiToolbarItem);
            }
        }

        /// <summary>
        /// The MyTitolo comes from the button's binding context because the button sits inside a
        /// list row. Each tap adds one seat, and no upper bound is applied here.
        /// </summary>
        private void BtnPiu_Clicked(object sender, EventArgs e)
        {
            (((sender as Button).BindingContext) as MyTitolo).PostiRichiesti += 1;
        }

        private void BtnMeno_Clicked(object sender, EventArgs e)
        {
            MyTitolo titolo = ((sender as Button).BindingContext) as MyTitolo;
            // Seat counts never go below zero. At 0, a tap on minus does nothing.
            if (titolo.PostiRichiesti > 0)
            {
                titolo.PostiRichiesti -= 1;
            }
        }

        /// <summary>
        /// Clears the selection right after it happens, so a row is never left highlighted and the
        /// same row can raise the event again.
        /// </summary>
        private void OnTitoloSelected(object sender, EventArgs e)
        {
            //deseleziono immediatamente il titolo
            var device = Xamarin.Forms.Device.RuntimePlatform;
            // On Android the selection is cleared synchronously. On other platforms the reset is
            // queued on the main thread, so it runs after the current selection event has
            // finished.
            if (device.ToLower() == "android") {
                var listView = sender as ListView;
                listView.SelectedItem = null;
            } else {
                Device.BeginInvokeOnMainThread(() => {
                    var listView = sender as ListView;
                    listView.SelectedItem = null;
                });
            }
        }

        /// <summary>
        /// Metodo per scambare partenza e destinazione
        /// </summary>
        public async void InvertiPartenzaDestinazione()
        {
            // Both lists start empty, so the later assignments still have a value when the return
            // branch is skipped.
            var listaDateAndata = new List<DateTime>();
            var listaDateRitorno = new List<DateTime>();
            try {
                var oService = new ServiziBase(VariabiliGlobali.Username, VariabiliGlobali.Password);
                MyNodo nodoP, nodoA;
                // This runs when at least one of the two nodes has a description. When both are
                // blank, nothing happens.
                if (!string.IsNullOrWhiteSpace(ViewModel.NodoPartenza.Descrizione) || !string.IsNullOrWhiteSpace(ViewModel.NodoArrivo.Descrizione)) {
                    nodoP = ViewModel.NodoArrivo;
                    nodoA = ViewModel.NodoPartenza;
                    // The dates are cleared before any check runs. A failed inversion therefore
                    // still leaves both legs without a date, and the user has to pick them again.
                    this.ViewModel.CorsaAndata.DataViaggio = DateTime.MinValue;
                    this.ViewModel.CorsaRitorno.DataViaggio = DateTime.MinValue;
                    using (UserDialogs.Instance.Loading("Recupero info in corso...")) {
                        //1) controllo se con i nuovi nodi di partenza/destinazione torno ancora un viaggio (per il controllo logout utente)
                        var nodiPartenza = await oService.GetNodiPartenzaAsync();
                        // The new departure must be in the list of departure nodes that the
                        // service returns. A null or empty list, or an id that is not found,
                        // aborts with the same message.
                        if (nodiPartenza != null && nodiPartenza.Count > 0) {
                            var nodo = nodiPartenza.FirstOrDefault(n => n.Id == nodoP.Id);
                            if (nodo == null) {  //se non torna il viaggio, il nuovo nodo di partenza non esiste perché l'utente è slogggato, lo segnalo all'utente
                                throw new Exception("Impossibile invertire il viaggio!");
                            }
                        } else {
                            throw new Exception("Impossibile invertire il viaggio!");
                        }
                        // Arrival candidates are fetched for the new departure, and the old
                        // departure must be among them.
                        var nodiArrivo = await oService.GetNodiArrivoByPartenzaAsync(nodoP.Id);
                        if (nodiArrivo != null && nodiArrivo.Count >= 0) {
                            var nodo = nodiArrivo.FirstOrDefault(n => n.Id == nodoA.Id);
                            if (nodo == null) {  //se non torna il viaggio, il nuovo nodo di partenza non esiste perché l'utente è slogggato, lo segnalo all'utente
                                throw new Exception("Impossibile invertire il viaggio!");
                            }
                        } else {
                            throw new Exception("Impossibile invertire il viaggio!");
                        }
                        //2) controllo se per il nuovo nodo di partenza riesco a tornare la data di andata
                        listaDateAndata = await oService.RecuperaListaDatePrenotabiliAndataAsync(nodoP.Id, nodoA.Id);
                        // The reversed route needs at least one bookable outbound date.
                        if (listaDateAndata == null || listaDateAndata.Count == 0) {
                            throw new Exception("Impossibile invertire il viaggio!");
                        }
                        if (this.ViewModel.AndataERitorno) {
                            //2) controllo se per il nuovo nodo di partenza riesco a tornare la data di ritorno
                            listaDateRitorno = await oService.RecuperaListaDatePrenotabiliRitornoAsync(nodoP.Id, nodoA.Id, DateTime.Now);
                            // Return dates are requested from the current time onwards, and they
                            // are checked only for a round trip.
                            if (listaDateRitorno == null || listaDateRitorno.Count == 0) {
                                throw new Exception("Impossibile invertire il viaggio!");
                            }
                        }
                        // The nodes are swapped and the date lists replaced only after every check
                        // has passed. A failure therefore leaves the nodes as they were.
                        var nodoTemp = ViewModel.NodoPartenza;
                        ViewModel.NodoPartenza = ViewModel.NodoArrivo;
                        ViewModel.NodoArrivo = nodoTemp;
                        ViewModel.ListaDatePrenotabiliAndata = listaDateAndata;
                        if (this.ViewModel.AndataERitorno) {
                            ViewModel.ListaDatePrenotabiliRitorno = listaDateRitorno;
                        }
                        // The ticket list is reloaded for the swapped route while the loading
                        // dialog is still showing.
                        await this.ViewModel.RecuperaListaTitoliAcquistabili();
                    }
                }
            } catch (Exception ex) {
                // Any failure, whether from a check or from the service, ends in one alert that
                // shows the exception message.
                await DisplayAlert("ATTENZIONE", ex.Message, "OK");
            }
        }

        /// <summary>
        /// Metodo per gestire la ricerta di un nodo in base al TipoNodo
        /// </summary>
        /// <param name="tipoNodo">Tipo nodo</param>
        /// <returns></returns>
        public async Task<bool> VaiARicercaNodi(MyNodo.TipoNodo tipoNodo)
        {
            // While a subscription is selected, the node fields are locked and no page is pushed.
            // The method returns true whether or not it navigated.
            if (this.ViewModel.AbbonamentoSelezionato == null)
            {
                RicercaNodiViaggioPage ricercaNodiViaggioPage = new RicercaNodiViaggioPage(tipoNodo);
                await this.Navigation.PushAsync(ricercaNodiViaggioPage);
            }
            return true;
        }

        /// <summary>
        /// Metodo per gestire la selezione di una data in base al TipoData
        /// </summary>
        /// <param name="tipoDataDaImpostare">Tipo data (andata/ritorno) da impostare</param>
        /// <returns></returns>
        public async Task<bool> VaiASelezionaData(SelezionaDataPage.TipoData tipoDataDaImpostare)
        {
            // The checks run in order: both nodes must be set, then dates of the requested kind
            // must exist. The first check that fails shows a toast, and no page opens.
            if (string.IsNullOrEmpty(this.ViewModel.NodoPartenza.Descrizione) || string.IsNullOrEmpty(this.ViewModel.NodoArrivo.Descrizione)) {
                UserDialogs.Instance.Toast(new ToastConfig("Bisogna selezionare prima i nodi di partenza e destinazione!!"));
            } else if (tipoDataDaImpostare == SelezionaDataPage.TipoData.Andata && this.ViewModel.ListaDatePrenotabiliAndata.Count == 0) {
                UserDialogs.Instance.Toast(new ToastConfig("Non ci sono date disponibili per questo viaggio!!"));
            } else if (tipoDataDaImpostare == SelezionaDataPage.TipoData.Ritorno && this.ViewModel.ListaDatePrenotabiliRitorno.Count == 0) {
                UserDialogs.Instance.Toast(new ToastConfig("Non ci sono date disponibili per questo viaggio!!"));
            } else {
                if (tipoDataDaImpostare == SelezionaDataPage.TipoData.Andata) {
                    await this.Navigation.PushAsync(new SelezionaDataPage(this.ViewModel.ListaDatePrenotabiliAndata, tipoDataDaImpostare));
                } else {
                    // A return date needs an outbound date first. DateTime.MinValue marks a date
                    // that has not been chosen.
                    if (this.ViewModel.CorsaAndata.DataViaggio == DateTime.MinValue) {
                        UserDialogs.Instance.Toast(new ToastConfig("Bisogna selezionare prima la data di partenza!!"));
                    } else {
                        // Only return dates on or after the outbound date are offered. For
                        // example, an outbound on day 10 with bookable returns on days 8, 10 and
                        // 12 passes days 10 and 12 to the picker.
                        await this.Navigation.PushAsync(new SelezionaDataPage(this.ViewModel.ListaDatePrenotabiliRitorno.Where(d => d >= this.ViewModel.CorsaAndata.DataViaggio).ToList(), tipoDataDaImpostare));
                    }
                }
            }
            return true;
        }

        /// <summary>
        /// Metodo che viene richiamato al click del bottone 'OnCercaCliccato'
        /// </summary>
        private async void OnCercaCliccato(object sender, EventArgs e)
        {
            bool valido = false;
            // The loading dialog is disposed before navigation, so it does not cover the
            // run-selection page.
            using (UserDialogs.Instance.Loading("Controllo in corso...")) {
                valido = await this.ControlloValiditaForm();
            }
            if (valido) {
                this.ViewModel.ModificaData = false;
                // Run selection always starts with the outbound leg.
                await this.Navigation.PushAsync(new SelezionaCorsaPage(SelezionaCorsaPage.TipoViaggio.Andata, 0));
            }
        }

        /// <summary>
        /// Metodo per controllare i valori del form prima di procedere
        /// </summary>
        private async Task<bool> ControlloValiditaForm()
        {   
            // The checks stop at the first failure and show a toast. The order is nodes, then
            // dates, then return not before outbound, then at least one seat.
            bool ret = true;
            if (string.IsNullOrWhiteSpace(this.ViewModel.NodoPartenza.Descrizione) || string.IsNullOrWhiteSpace(this.ViewModel.NodoArrivo.Descrizione)) {
                UserDialogs.Instance.Toast(new ToastConfig("Bisogna selezionare i nodi di partenza e/o destinazione!!"));
                return false;
            }
            //Controllo se sono state impostate le date
            if (this.ViewModel.CorsaAndata.DataViaggio == DateTime.MinValue || (this.ViewModel.AndataERitorno && this.ViewModel.CorsaRitorno.DataViaggio == DateTime.MinValue)) {
                UserDialogs.Instance.Toast(new ToastConfig("Bisogna selezionare prima le date!!"));
                return false;
            }
            if (this.ViewModel.AndataERitorno && (this.ViewModel.CorsaRitorno.DataViaggio < this.ViewModel.CorsaAndata.DataViaggio)) {
                UserDialogs.Instance.Toast(new ToastConfig("La data di ritorno non può essere antecedente alla data di andata!!"));
                return false;
            }
            // Seats are summed over all tickets. Two tickets at 0 and 0 give 0 and block the
            // search, while one ticket at 2 passes.
            if (this.ViewModel.ListaTitoliAcquistabili.Sum(p => p.PostiRichiesti) == 0) {
                UserDialogs.Instance.Toast(new ToastConfig("Bisogna selezionare almeno un titolo!!"));
                return false;
            }
            // For a round trip, the server must also confirm that the chosen tickets are valid for
            // both legs.
            if (this.ViewModel.AndataERitorno) {
                //12/01/2018 - in caso di A/R i titoli scelti vanno validi per l'andata e il ritorno
                DatiRicerca oDatiRicerca = new DatiRicerca();
                oDatiRicerca.dataP = this.ViewModel.CorsaAndata.DataViaggio;
                oDatiRicerca.dataR = this.ViewModel.CorsaRitorno.DataViaggio;
                oDatiRicerca.AR = this.ViewModel.AndataERitorno;
                List<TitoloObj> Titoli = new List<TitoloObj>();
                // Only tickets with seats requested are sent, each as its id and seat count.
                foreach (MyTitolo item in this.ViewModel.ListaTitoliAcquistabili.Where(t => t.PostiRichiesti > 0)) {
                    Titoli.Add(new TitoloObj() { id = item.Id, value = item.PostiRichiesti });
                }
                oDatiRicerca.Titoli = Titoli;
                try {
                    var resultMetodo = await this.ViewModel.CheckMaxDataRitornoAsync(oDatiRicerca);
                    // Element 1 of the result is parsed as the latest allowed return date, and
                    // element 0 is the message shown when the chosen return is later. A parse
                    // error or a shorter result is caught and shown as an alert.
                    this.ViewModel.MaxDataRitorno = DateTime.Parse(resultMetodo[1]);
                    // A return date exactly on the limit is accepted. Only a later date is
                    // rejected.
                    if (oDatiRicerca.dataR > this.ViewModel.MaxDataRitorno) {
                        await base.DisplayAlert("ATTENZIONE", resultMetodo[0], "OK");
                        return false;
                    }
                    return true;
                } catch (Exception ex) {
                    await base.DisplayAlert("Attenzione!", ex.Message, "OK");
                    return false;
                }
            }
            // One-way trips that passed every check reach this line, where ret is still true.
            return ret;
        }

        /// <summary>
        /// Metodo per gestire il TOGGLE tra andata e andata-ritorno
        /// </summary>
        private async void OnToggledAndataRitorno(object sender, ToggledEventArgs e)
        {   //Devo gestire i titoli acquistabili per A/R, per cui quando switcho devo ricaricare i titoli, perchè se il titolo è valido ne li A/R lo metto in lista altrimenti no
            // e.Value is the new switch state. It is kept so the catch block can restore the
            // opposite state.
            bool valueSwitch = e.Value;
            try {
                // Without both nodes, nothing is reloaded, but the switch keeps its new state.
                if (!string.IsNullOrWhiteSpace(ViewModel.NodoPartenza.Descrizione) && !string.IsNullOrWhiteSpace(ViewModel.NodoArrivo.Descrizione)) {
                    using (UserDialogs.Instance.Loading("Recupero info in corso...")) {
                        if (valueSwitch) {
                            base.IsBusy = true;
                            // Return dates are fetched only when none are loaded yet.
                            if (this.ViewModel.ListaDatePrenotabiliRitorno.Count == 0) {
                                await this.ViewModel.RecuperaListaDatePrenotabiliRitorno();
                            }
                            // The ticket list is reloaded in both directions because the available
                            // tickets depend on whether the trip is a round trip.
                            await this.ViewModel.RecuperaListaTitoliAcquistabili();
                        } else {
                            await this.ViewModel.RecuperaListaTitoliAcquistabili();
                            // When switching back to one-way, the return trip and its dates are
                            // reset, so switching on again loads the dates of the route shown.
                            this.ViewModel.CorsaRitorno.Init();
                            this.ViewModel.ListaDatePrenotabiliRitorno = null;
                        }
                    }
                }
            } catch (Exception ex) {
                // The handler is off while the switch is set back, so a reload that fails again
                // cannot flip it once more; the titles of the restored state were never replaced.
                this.switchAndataERitorno.Toggled -= this.OnToggledAndataRitorno;
                // Setting IsToggled raises Toggled, which is why the handler is detached around
                // this assignment.
                this.switchAndataERitorno.IsToggled = !valueSwitch;
                this.switchAndataERitorno.Toggled += this.OnToggledAndataRitorno;
                await base.DisplayAlert("Attenzione!", ex.Message, "OK");
            } finally {
                // IsBusy is cleared on every exit, including the path where nothing was loaded.
                base.IsBusy = false;
            }
        }

        /// <summary>
        /// Loads the user's subscriptions into the shared view model, the same instance OnAppearing
        /// bound as this.ViewModel, and then shows the chooser popup. The loading dialog closes
        /// before the popup opens.
        /// </summary>
        private async Task OnUsaAbbonamento(object sender, EventArgs e)
        {
            try {
                using (UserDialogs.Instance.Loading("Recupero info in corso...")) {
                    base.IsBusy = true;
                    //recupero gli abbonamenti dell'utente
                    await VariabiliGlobali.RicercaViaggioViewModelGlobal.RecuperaListaAbbonamentiUtente();
                }
                //mostro il popup con la lista degli abbonamenti
                await PopupNavigation.Instance.PushAsync(new PopupScegliAbbonamento(), true);
            } catch (Exception ex) {
                await base.DisplayAlert("Attenzione!", ex.Message, "OK");
            } finally {
                base.IsBusy = false;
            }
        }

        private async void OnAcquistaBiglietti(object sender, EventArgs e)
        {
            try
            {
                // The shared view model and its flag are cleared before the push because the new
                // page's constructor runs Load immediately.
                VariabiliGlobali.RicercaViaggioViewModelGlobal = null;
                VariabiliGlobali.DatiRicercaImpostati = false;
                await this.Navigation.PushAsync(new RicercaViaggioPage());
                // This page is removed after the fresh page is pushed, so going back skips the old
                // search.
                this.Navigation.RemovePage(this);
            }
            catch (Exception ex)
            {
                await base.DisplayAlert("Attenzione!", ex.Message, "OK");
            }
        }

        /// <summary>
        /// A radio button change asks the view model to apply the "tipolinea" change. Any exception
        /// is shown as an alert.
        /// </summary>
        private async void OnChangedTipoLinea(RadioButton sender, EventArgs e)
        {
            try {
                this.ViewModel.ApplicaModifiche("tipolinea");
            } catch (Exception ex) {
                await base.DisplayAlert("Attenzione!", ex.Message, "OK");
            }
        }

        /// <summary>
        /// A list selection applies the same "tipolinea" change as the radio buttons, with the same
        /// alert on failure.
        /// </summary>
        private async void ListView_ItemSelected(object sender, SelectedItemChangedEventArgs e)
        {
            try {
                this.ViewModel.ApplicaModifiche("tipolinea");
            } catch (Exception ex) {
                await base.DisplayAlert("Attenzione!", ex.Message, "OK");
            }
        }
    }
}
