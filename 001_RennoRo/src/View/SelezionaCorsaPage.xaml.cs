/*
 * Lets the user pick a run for the outbound or the return leg of a trip, using the global
 * RicercaViaggioViewModel as both binding context and shared state. OnAppearing sets the bookable
 * dates and list bindings for the current leg. On the return leg it first asks the view model for
 * the latest allowed return date, then loads the runs through CaricaListaCorse, which fills the
 * oDatiRicerca field. Tapping a run either adds the chosen runs to the cart through
 * CarrelloViewModel or replaces the run of an existing booking through ServiziBase. The previous
 * and next day buttons change the leg's DataViaggio and call OnAppearing again to reload.
 * oDatiRicerca and oElencoCorse persist between these calls, so the cart step relies on a prior
 * load and, for a round trip, on the outbound run already chosen.
 */
using Acr.UserDialogs;
using RennoRo.Base;
using RennoRo.Converter;
using RennoRo.Models;
using RennoRo.Services;
using RennoRo.View.Popup;
using RennoRo.ViewModels;
using Rg.Plugins.Popup.Services;
using System;
using System.Collections.Generic;
using System.Linq; 
using System.Threading.Tasks;
using System.Web;
using Xamarin.Forms;
using Xamarin.Forms.Xaml;
using static Xamarin.Forms.Button.ButtonContentLayout;

namespace RennoRo.View
{
    [XamlCompilation(XamlCompilationOptions.Compile)]
    public partial class SelezionaCorsaPage : BasePage
    {
        #region Enums

        /// <summary>
        /// Which leg the page is choosing; every handler branches on it to pick the outbound or
        /// return lists, dates and bindings.
        /// </summary>
        public enum TipoViaggio
        {
            Andata = 0,
            Ritorno = 1,
        }

        #endregion

        /// <summary>
        /// Search parameters written by CaricaListaCorse and reused, after being refreshed, by the
        /// run check and the cart call in OnAggiungiAlCarrello.
        /// </summary>
        DatiRicerca oDatiRicerca = null;
        /// <summary>
        /// Bookable dates for the current leg, rebuilt on each OnAppearing and handed to
        /// SelezionaDataPage by VaiASelezionaData.
        /// </summary>
        List<DateTime> listaDatePerSelezionaDate = null;
        /// <summary>
        /// Id passed to AggiornaPrenotazione when an existing booking's run is changed; 0 unless
        /// the constructor is given one.
        /// </summary>
        int idPrenoPerCambioCorsa = 0;

        // ----- ViewModel di questa pagina
        RicercaViaggioViewModel ViewModel;

        // ----- Lista delle corse da far aggiungere al carrello
        List<MyCorsa> oElencoCorse = null;

        // ----- Tipo di viaggio da selezionare
        TipoViaggio TipoViaggioDaScegliere;

        #region Costruttori

        /// <summary>
        /// The defaults open the page on the outbound leg with no booking change. The binding
        /// context is the instance held in VariabiliGlobali, so the chosen runs, dates and ticket
        /// counts live there rather than on this page.
        /// </summary>
        public SelezionaCorsaPage(TipoViaggio TipoViaggio = TipoViaggio.Andata, int idPrenotazionePerCambioCorsa = 0)
        {
            // --- Initialize ViewModel
            BindingContext = ViewModel = VariabiliGlobali.RicercaViaggioViewModelGlobal;

            InitializeComponent();

            oDatiRicerca = new DatiRicerca();

            oElencoCorse = new List<MyCorsa>();

            // Only OnAggiungiAlCarrello changes the leg afterwards, switching from outbound to
            // return on a round trip.
            TipoViaggioDaScegliere = TipoViaggio;
            idPrenoPerCambioCorsa = idPrenotazionePerCambioCorsa;
        }

        #endregion

        #region Methods

        /// <summary>
        /// Runs on every appearance and is also called directly by the cart and day handlers to
        /// rebuild the page for a new leg or date. Those callers do not await it, because it is
        /// async void.
        /// </summary>
        protected override async void OnAppearing()
        {
            base.OnAppearing();

            // ----- Aggancio l'evento per la selezione dell'elemento della listview, in modo da poter deselezionare l'elemento della listbox
            //       dopo la selezione (altrimenti warning ODS code 3179!)
            ListViewCorse.ItemSelected += OnItemSelected;

            // nascondo  il messaggio
            MessaggioCorseNonPresenti.IsVisible = false;

            // ----- Imposto il titolo e mostro le corse a seconda di cosa sto scegliendo
            ViewModel.ResetCorseAndata();
            // Both leg lists are emptied whichever leg is shown, so no runs from an earlier leg or
            // date remain bound while the new load is running.
            ViewModel.ResetCorseRitorno();

            // Azzero le date di selezione
            if (listaDatePerSelezionaDate != null)
            {
                // Cancello la lista delle date di selezione
                listaDatePerSelezionaDate.Clear();
            }

            // Each branch builds its date list with ToList, so the field gets a fresh list rather
            // than the one cleared above.
            if (TipoViaggioDaScegliere == TipoViaggio.Andata)
            {
                // Recupero la lista delle date di selezione
                listaDatePerSelezionaDate = this.ViewModel.ListaDatePrenotabiliAndata.Where(date => date >= DateTime.Now.Date).ToList();

                // Bindings are set again on every call because the same ListView shows either the
                // outbound or the return list, depending on the leg.
                ListViewCorse.SetBinding(ItemsView<Cell>.ItemsSourceProperty, "ListaCorseAndata");
                // The list's visibility follows the count of the bound list through
                // IntToBoolConverter.
                ListViewCorse.SetBinding(IsVisibleProperty, new Binding("ListaCorseAndata.Count", converter: new IntToBoolConverter()));

                // When ModificaData is set, the title is "Modifica data" on either leg.
                if (this.ViewModel.ModificaData == false)
                {
                    ViewModel.Title = "Viaggio di andata";
                }
                else // ----- ModificaData == true
                {
                    ViewModel.Title = "Modifica data";
                }

                // The header label shows the date of the leg being chosen, formatted by
                // DateTimeToStringConverter.
                lblDataCorse.SetBinding(Label.TextProperty, "CorsaAndata.DataViaggio", converter: new DateTimeToStringConverter());
            }
            else
            {
                // recupero la data massima
                DatiRicerca oDatiRicerca = new DatiRicerca
                {
                    dataP = ViewModel.CorsaAndata.DataViaggio,
                    dataR = ViewModel.CorsaRitorno.DataViaggio,
                    AR = ViewModel.AndataERitorno,
                };
                // The local oDatiRicerca declared above shadows the field, so the max-date request
                // does not touch the search parameters kept for the run list.
                List<TitoloObj> lTitoliObj = new List<TitoloObj>();
                // Only ticket types with at least one requested seat are sent for the max-date
                // check. CaricaListaCorse, by contrast, sends every type, including those with
                // zero seats.
                foreach (var item in this.ViewModel.ListaTitoliAcquistabili.Where(t => t.PostiRichiesti > 0))
                {
                    lTitoliObj.Add(new TitoloObj() { id = item.Id, value = item.PostiRichiesti });
                }
                oDatiRicerca.Titoli = lTitoliObj;
                try
                {
                    // Disposing the loading dialog closes it, even when the check throws.
                    using (UserDialogs.Instance.Loading("Controllo in corso..."))
                    {
                        List<string> oTuplaMaxDate;

                        oTuplaMaxDate = await ViewModel.CheckMaxDataRitornoAsync(oDatiRicerca);
                        // The second element of the returned list is parsed as the latest return
                        // date. A list with fewer than two items, or text that DateTime.Parse
                        // cannot read in the current culture, throws into the catch below.
                        ViewModel.MaxDataRitorno = DateTime.Parse(oTuplaMaxDate[1]);
                    }
                }
                catch (Exception ex)
                {
                    await DisplayAlert("Attenzione!", ex.Message, "OK");
                    // The page closes when the max-date check fails, and no runs are loaded.
                    await Navigation.PopAsync();
                    return;
                }

                // An outbound date after the return date moves the return to the first bookable
                // return day in [outbound date, MaxDataRitorno]. For example, outbound on the
                // 10th, return on the 8th, bookable returns 9, 11 and 12, max the 11th: the return
                // becomes the 11th. With no match the return takes the outbound date, not
                // FirstOrDefault's DateTime.MinValue.
                if (ViewModel.CorsaAndata.DataViaggio > ViewModel.CorsaRitorno.DataViaggio)
                {
                    DateTime oData = ViewModel.ListaDatePrenotabiliRitorno.FirstOrDefault(date => date >= ViewModel.CorsaAndata.DataViaggio && date <= ViewModel.MaxDataRitorno);

                    ViewModel.CorsaRitorno.DataViaggio = oData == DateTime.MinValue ? ViewModel.CorsaAndata.DataViaggio : oData;
                }

                // Recupero la lista delle date di selezione
                listaDatePerSelezionaDate = this.ViewModel.ListaDatePrenotabiliRitorno.Where(date => date >= this.ViewModel.CorsaAndata.DataViaggio && date <= this.ViewModel.MaxDataRitorno).ToList();

                // Bound only after the return date may have been moved above, so the label and the
                // search both use the adjusted date.
                ListViewCorse.SetBinding(ItemsView<Cell>.ItemsSourceProperty, "ListaCorseRitorno");
                ListViewCorse.SetBinding(IsVisibleProperty, new Binding("ListaCorseRitorno.Count", converter: new IntToBoolConverter()));

                // metto il testo sulla label
                if (ViewModel.ModificaData == false)
                {
                     ViewModel.Title = "Viaggio di ritorno";
                }
                else // ----- ModificaData == true
                {
                    ViewModel.Title = "Modifica data";
                }

                lblDataCorse.SetBinding(Label.TextProperty, "CorsaRitorno.DataViaggio", converter: new DateTimeToStringConverter());
            }

            // ----- Carico la lista delle corse
            await CaricaListaCorse();
        }

        protected override void OnDisappearing()
        {
            base.OnDisappearing();

            ListViewCorse.ItemSelected -= OnItemSelected;
        }

        /// <summary>
        /// Carico la lista delle corse che soddisfano i filtri impostati
        /// </summary>
        /// <returns></returns>
        private async Task<Boolean> CaricaListaCorse()
        {
            try
            {
                // IsBusy is cleared in finally, so it is reset on success and on error alike.
                ViewModel.IsBusy = true;
                MessaggioCorseNonPresenti.IsVisible = false;

                // Imposto i dati di ricerca
                oDatiRicerca.idNodoDa = ViewModel.NodoPartenza.Id;
                oDatiRicerca.idNodoA = ViewModel.NodoArrivo.Id;
                oDatiRicerca.DescNodoDa = ViewModel.NodoPartenza.Descrizione;
                oDatiRicerca.DescNodoA = ViewModel.NodoArrivo.Descrizione;
                oDatiRicerca.dataP = ViewModel.CorsaAndata.DataViaggio;
                oDatiRicerca.OraP = ViewModel.CorsaAndata.OraP;
                oDatiRicerca.DurataAndata = ViewModel.CorsaAndata.Durata;
                oDatiRicerca.dataR = ViewModel.CorsaRitorno.DataViaggio;
                oDatiRicerca.OraR = ViewModel.CorsaRitorno.OraP;
                oDatiRicerca.DurataRitorno = ViewModel.CorsaRitorno.Durata;
                oDatiRicerca.AR = ViewModel.AndataERitorno;
                oDatiRicerca.IsRitorno = TipoViaggioDaScegliere == TipoViaggio.Ritorno;
                oDatiRicerca.ARLibero = false;
                // 0 when no subscription is selected.
                oDatiRicerca.IdPrenotazioneAbbonamento = ViewModel.AbbonamentoSelezionato?.IdPrenotazione.Value ?? 0;

                // Every purchasable ticket type is sent, including those with zero requested
                // seats.
                List<TitoloObj> lTitoliObj = new List<TitoloObj>();
                foreach (var item in ViewModel.ListaTitoliAcquistabili)
                {
                    lTitoliObj.Add(new TitoloObj() { id = item.Id, value = item.PostiRichiesti });
                }
                oDatiRicerca.Titoli = lTitoliObj;

                // Carico la lista delle corse di andata
                if (TipoViaggioDaScegliere == TipoViaggio.Andata)
                {
                	// The outbound search passes no earlier run; the return search below also
                	// passes CorsaAndata.
                	MyDatiCorse tuplaDatiCorse = await ViewModel.RecuperaListaCorse(oDatiRicerca);

                    ViewModel.ListaCorseAndata = tuplaDatiCorse.Corse;
                    ViewModel.ListaCorseCoincidenzeAndata = tuplaDatiCorse.CorseCoinc;
					
					int numeroRigheCorseCoincidenze = 0;
                    int numeroRigheCorseAvvisi = 0;
                    foreach (var corsa in tuplaDatiCorse.Corse)
                    {
                        // Runs marked "A" with no origin take the departure node's description;
                        // all other runs with no destination take the arrival node's description.
                        if (corsa.AoR == "A")
                        {
                            if (String.IsNullOrEmpty(corsa.DescNodoOrigine))
                                corsa.DescNodoOrigine = oDatiRicerca.DescNodoDa;
                        }
                        else
                        {
                            if (String.IsNullOrEmpty(corsa.DescNodoDestinazione))
                                corsa.DescNodoDestinazione = oDatiRicerca.DescNodoA;
                        }

                        if (corsa.HasCoinc)
                        {
                            // First throws when no connection has the run's MyId; the outer catch
                            // turns that into an alert.
                            var myCoincidenza = tuplaDatiCorse.CorseCoinc.First(p => p.id == corsa.MyId);
															   
                            // A run with a connection shows its first segment's departure, its
                            // second segment's arrival and destination, and the connection's total
                            // cost. Seats read "NO" if either segment says "NO": for example,
                            // CorsaA "SI" and CorsaB "NO" give "NO"; otherwise they read "SI".
                            corsa.OraP = myCoincidenza.CorsaA.OraP;
                            corsa.DescNodoOrigine = oDatiRicerca.DescNodoDa;
                            corsa.OraA = myCoincidenza.CorsaB.OraA;
                            corsa.DescNodoDestinazione = myCoincidenza.CorsaB.DescNodoDestinazione;
                            corsa.CostoTotale = myCoincidenza.Costo;
                            if (myCoincidenza.CorsaA.PostiRimasti == "NO" || myCoincidenza.CorsaB.PostiRimasti == "NO")
                            {
                                corsa.PostiRimasti = "NO";
                            }
                            else
                            {
                                corsa.PostiRimasti = "SI";
                            }

                            numeroRigheCorseCoincidenze++;
                        }

                        if (!String.IsNullOrEmpty(corsa.DescTesto))
                            numeroRigheCorseAvvisi++;
                    }

                    // With an empty result the "no runs" message is shown, while the list's own
                    // visibility binding hides the list.
                    if (tuplaDatiCorse.Corse.Count == 0)
                    {
                        MessaggioCorseNonPresenti.IsVisible = true;
                    }
					
					// Extra list height is added to the current AltezzaListViewCorse value: 50 per
					// run with a connection and 20 per run with a notice text. For example, two
					// connections and one notice add 120.
					ViewModel.AltezzaListViewCorse += 50 * numeroRigheCorseCoincidenze;
					ViewModel.AltezzaListViewCorse += 20 * numeroRigheCorseAvvisi;
                }
                else // ----- Carico la lista delle corse di ritorno
                {
                    MyDatiCorse tuplaDatiCorse = await ViewModel.RecuperaListaCorse(oDatiRicerca, ViewModel.CorsaAndata);

                    ViewModel.ListaCorseRitorno = tuplaDatiCorse.Corse;
                    ViewModel.ListaCorseCoincidenzeRitorno = tuplaDatiCorse.CorseCoinc;
					
					int numeroRigheCorseCoincidenze = 0;
                    int numeroRigheCorseAvvisi = 0;
                    foreach (var corsa in tuplaDatiCorse.Corse)
                    {
                        // On the return list, any run with an empty origin takes the arrival
                        // node's description, whether or not AoR is "A".
                        if (corsa.AoR == "A")
                        {
                            if (String.IsNullOrEmpty(corsa.DescNodoOrigine))
                                corsa.DescNodoOrigine = oDatiRicerca.DescNodoA;
                        }
                        else
                        {
                            if (String.IsNullOrEmpty(corsa.DescNodoOrigine))
                                corsa.DescNodoOrigine = oDatiRicerca.DescNodoA;
                        }

                        if (corsa.HasCoinc)
                        {
                            var myCoincidenza = tuplaDatiCorse.CorseCoinc.First(p => p.id == corsa.MyId);

                            corsa.OraP = myCoincidenza.CorsaA.OraP;
                            // The origin comes from the arrival node because the return search
                            // runs from there.
                            corsa.DescNodoOrigine = oDatiRicerca.DescNodoA;
                            corsa.OraA = myCoincidenza.CorsaB.OraA;
                            corsa.DescNodoDestinazione = myCoincidenza.CorsaB.DescNodoDestinazione;
                            corsa.CostoTotale = myCoincidenza.Costo;
                            if (myCoincidenza.CorsaA.PostiRimasti == "NO" || myCoincidenza.CorsaB.PostiRimasti == "NO")
                            {
                                corsa.PostiRimasti = "NO";
                            }
                            else
                            {
                                corsa.PostiRimasti = "SI";
                            }

                            numeroRigheCorseCoincidenze++;
                        }

                        if (!String.IsNullOrEmpty(corsa.DescTesto))
                            numeroRigheCorseAvvisi++;
                    }

                    if (tuplaDatiCorse.Corse.Count == 0)
                    {
                        MessaggioCorseNonPresenti.IsVisible = true;
                    }

                    ViewModel.AltezzaListViewCorse += 50 * numeroRigheCorseCoincidenze;
                    ViewModel.AltezzaListViewCorse += 20 * numeroRigheCorseAvvisi;
                }
            }
            catch (Exception ex)
            {
                await DisplayAlert("Attenzione!", ex.Message, "OK");
            }
            finally
            {
                ViewModel.IsBusy = false;
            }

            return true;
        }

        /// <summary>
        /// Handles a tap on a run. The sender is the row's StackLayout, and its BindingContext is
        /// the MyCorsa. The handler checks seats, runs the run check, and records the run for the
        /// current leg. It adds to the cart once the last needed leg is chosen; on a round trip
        /// with the outbound just chosen, it reloads the page for the return instead.
        /// </summary>
        private async void OnAggiungiAlCarrello(object sender, EventArgs args)
        {
            bool aggiungiAlCarrello = false;
            StackLayout laSenderCast = sender as StackLayout;
            // ----- Recupero l'oggetto corsa
            var corsaBindata = laSenderCast.BindingContext as MyCorsa;

            // ----- Recupero il CarrelloViewModelGlobal dalle variabili globali
            CarrelloViewModel viewModelCarrello = VariabiliGlobali.CarrelloViewModelGlobal;

            try
            {
                // ----- Se non ho posti liberi non posso proseguire
                if (corsaBindata.PostiRimasti.ToUpper() == "NO" ||
                    corsaBindata.PostiRimasti.ToUpper().Contains("DISPONIBILI"))
                {
                    await DisplayAlert("Attenzione!", "Impossibile prenotare, non ci sono posti disponibili a sufficienza.", "OK");
                    return;
                }

                IProgressDialog laDialog;

                // ----- Se sto scegliendo l'andata
                if (TipoViaggioDaScegliere == TipoViaggio.Andata)
                {
                    laDialog = UserDialogs.Instance.Loading("Attendere...");

                    using (laDialog)
                    {
                        // ----- Recupero l'id Veicolo corsa (se presente)
                        var res = await viewModelCarrello.ControlloCorseBIS(corsaBindata, oDatiRicerca);

                        // Only a positive result is stored as IdVeicoloCorsa; 0 or a negative
                        // value leaves the run's existing id in place.
                        if (res > 0)
                        {
                            corsaBindata.IdVeicoloCorsa = res;
                        }
                    }

                    // ----- Indico che ho scelto la corsa di Andata
                    this.ViewModel.CorsaAndata = corsaBindata;

                    // ----- Aggiungo la corsa ad andata nella lista delle corse
                    oElencoCorse.Add(this.ViewModel.CorsaAndata);

                    // ----- Se l'andata non è a parte devo anche prendere il ritorno
                    if (this.ViewModel.AndataERitorno == true)
                    {
                        // On a round trip the page switches to the return leg and rebuilds itself;
                        // the handler then ends without adding anything to the cart.
                        TipoViaggioDaScegliere = TipoViaggio.Ritorno;

                        // OnAppearing is not awaited here, so the return list loads after this
                        // handler has returned.
                        OnAppearing();
                    }
                    else // ----- Altrimenti posso aggiungere al carrello
                    {
                        aggiungiAlCarrello = true;
                    }
                }
                else // ----- Se sto scegliendo il ritorno
                {
                    laDialog = UserDialogs.Instance.Loading("Attendere...");

                    using (laDialog)
                    {
                        // ----- Eseguo il metodo di controllo corse del CarrelloViewModel
                        var res = await viewModelCarrello.ControlloCorseBIS(corsaBindata, oDatiRicerca);

                        if (res > 0)
                        {
                            corsaBindata.IdVeicoloCorsa = res;
                        }
                    }

                    // ----- Indico che ho scelto la corsa di Ritorno
                    this.ViewModel.CorsaRitorno = corsaBindata;

                    // ----- Aggiungo la corsa a ritorno nella lista delle corse
                    oElencoCorse.Add(this.ViewModel.CorsaRitorno);

                    // ---- Posso aggiungere al carrello
                    aggiungiAlCarrello = true;
                }

                // The search data is refreshed from the view model before the cart call. Titoli
                // and IdPrenotazioneAbbonamento keep the values last written by CaricaListaCorse.
                if (aggiungiAlCarrello)
                {
                    laDialog = UserDialogs.Instance.Loading("Sto aggiungendo al carrello...");

                    using (laDialog)
                    {
                        // ----- Creo il DatiRicerca
                        oDatiRicerca.idNodoDa = this.ViewModel.NodoPartenza.Id;
                        oDatiRicerca.idNodoA = this.ViewModel.NodoArrivo.Id;
                        oDatiRicerca.DescNodoDa = this.ViewModel.NodoPartenza.Descrizione;
                        oDatiRicerca.DescNodoA = this.ViewModel.NodoArrivo.Descrizione;
                        oDatiRicerca.dataP = this.ViewModel.CorsaAndata.DataViaggio;
                        oDatiRicerca.OraP = this.ViewModel.CorsaAndata.OraP;
                        oDatiRicerca.DurataAndata = this.ViewModel.CorsaAndata.Durata;
                        oDatiRicerca.dataR = this.ViewModel.CorsaRitorno.DataViaggio;
                        oDatiRicerca.OraR = this.ViewModel.CorsaRitorno.OraP;
                        oDatiRicerca.DurataRitorno = this.ViewModel.CorsaRitorno.Durata;
                        oDatiRicerca.AR = this.ViewModel.AndataERitorno;
                        // True only when the return run was the last one chosen.
                        oDatiRicerca.IsRitorno = TipoViaggioDaScegliere == TipoViaggio.Ritorno;
                        oDatiRicerca.ARLibero = false;

                        // If adding to the cart fails, the run added for the current leg is
                        // removed, so a retry does not add it twice. The exception is then
                        // rethrown to the outer catch for the alert.
                        try
                        {
                            // ----- Eseguo il metodo di add carrello del CarrelloViewModel
                            await viewModelCarrello.AddCarrello(oDatiRicerca, oElencoCorse);
                        }
                        catch
                        {
                            if (TipoViaggioDaScegliere == TipoViaggio.Ritorno)
                                oElencoCorse.Remove(this.ViewModel.CorsaRitorno);
                            else
                                oElencoCorse.Remove(this.ViewModel.CorsaAndata);
                            throw;
                        }

                        // The cart page is pushed first and this page is then removed from the
                        // stack, so going back from the cart skips run selection.
                        await Navigation.PushAsync(new CarrelloPage());
                        Navigation.RemovePage(this);
                    }
                }
            }
            catch (Exception ex)
            {
                await DisplayAlert("Attenzione!", ex.Message, "OK");
            }
        }

        /// <summary>
        /// Replaces the run of an existing booking with the tapped run. The seat check runs only
        /// after the user confirms, and answering "No" does nothing.
        /// </summary>
        private async void OnCambiaCorsa(object sender, EventArgs args)
        {
            StackLayout laSenderCast = sender as StackLayout;
            // ----- Recupero l'oggetto corsa
            var corsaBindata = laSenderCast.BindingContext as MyCorsa;

            try
            {
                // ----- Chiedo conferma di voler selezionare quella corsa
                var result = await UserDialogs.Instance.ConfirmAsync("Confermi la selezione?", "CAMBIO CORSA", "Sì", "No");
                if (result)
                {
                    // ----- Se non ho posti liberi non posso proseguire
                    if (corsaBindata.PostiRimasti.ToUpper() == "NO" ||
                        corsaBindata.PostiRimasti.ToUpper().Contains("DISPONIBILI"))
                    {
                        await DisplayAlert("Attenzione!", "Impossibile prenotare per questa corsa: non ci sono posti disponibili a sufficienza.", "OK");
                        return;
                    }

                    // The service is created with the global username and password for this single
                    // update.
                    var services = new ServiziBase(VariabiliGlobali.Username, VariabiliGlobali.Password);

                    // ----- Aggiorno la prenotazione effettata
                    using (UserDialogs.Instance.Loading("Sto modificando la prenotazione..."))
                    {
                        // The outbound date is sent whichever leg is being changed, as dd/MM/yyyy
                        // with '/' whatever the culture.
                        var dataViaggio = this.ViewModel.CorsaAndata.DataViaggio.ToString("dd/MM/yyyy", System.Globalization.CultureInfo.InvariantCulture);

                        // The booking id comes from the global MyPrenotatoViewModel;
                        // idPrenoPerCambioCorsa is the value given to the constructor.
                        await services.AggiornaPrenotazione(
                                VariabiliGlobali.MyPrenotatoViewModelGlobal.MyPrenotato.Id,
                                corsaBindata,
                                dataViaggio,
                                idPrenoPerCambioCorsa
                            ); 
                    }
                    await UserDialogs.Instance.AlertAsync("Prenotazione modificata con successo!", "INFO", "OK");

                    // ----- Torno alla pagina di riepilogo
                    await App.root.NavigateAsync(PageType.RiepilogoViaggi);

                }
            }
            catch (Exception ex)
            {
                await DisplayAlert("Attenzione!", ex.Message, "OK");
            }
        }

        /// <summary>
        /// Opens the detail popup for a run with a connection. The sender is read as any
        /// BindableObject, and its BindingContext is the MyCorsa.
        /// </summary>
        private async void OnVediDettaglioCorsa(object sender, EventArgs args)
        {
            BindableObject laSenderCast = sender as BindableObject;
            var corsaBindata = laSenderCast.BindingContext as MyCorsa;
            MyCorsaCoincidenza myCorsaCoincidenza = null;

            // ----- Recupero la corsa dalla lista corsa coincidenza
            if (TipoViaggioDaScegliere == TipoViaggio.Andata)
            {
                // The first segment's origin is set to the departure node, and the second
                // segment's origin to the first segment's destination, which is the change point.
                myCorsaCoincidenza = ViewModel.ListaCorseCoincidenzeAndata.First(p => p.id == corsaBindata.MyId);
                myCorsaCoincidenza.CorsaA.DescNodoOrigine = ViewModel.NodoPartenza.Descrizione;
                myCorsaCoincidenza.CorsaB.DescNodoOrigine = myCorsaCoincidenza.CorsaA.DescNodoDestinazione;
            }
            else
            {
                // On the return leg the first segment starts from the arrival node instead.
                myCorsaCoincidenza = ViewModel.ListaCorseCoincidenzeRitorno.First(p => p.id == corsaBindata.MyId);
                myCorsaCoincidenza.CorsaA.DescNodoOrigine = ViewModel.NodoArrivo.Descrizione;
                myCorsaCoincidenza.CorsaB.DescNodoOrigine = myCorsaCoincidenza.CorsaA.DescNodoDestinazione;
            }

            // The popup takes a list, so the single connection is wrapped in one.
            List<MyCorsaCoincidenza> lCorse = new List<MyCorsaCoincidenza> { myCorsaCoincidenza };
            await PopupNavigation.Instance.PushAsync(new PopupDettaglioCorsaCoincidenza(lCorse));
        }

        /// <summary>
        /// Shows the promotions applied to the tapped run in a popup; the sender is the row's
        /// StackLayout.
        /// </summary>
        private async void OnVediPromoApplicateCorsa(object sender, EventArgs args)
        {
            StackLayout laSenderCast = sender as StackLayout;
            // ----- Recupero l'oggetto corsa
            var corsaBindata = laSenderCast.BindingContext as MyCorsa;
            await PopupNavigation.Instance.PushAsync(new PopupDettaglioPromoApplicate(corsaBindata));
        }

        /// <summary>
        /// Clears the selection so a tapped row does not stay highlighted. On Android this is done
        /// immediately; on other platforms it is posted to the main thread.
        /// </summary>
        void OnItemSelected(object sender, EventArgs e)
        {
            // deseleziono l'oggetto della listbox alla selezione (evitare warning ODS 3179)
            if (Device.RuntimePlatform.ToLower() == "android")
            {
                ((ListView)sender).SelectedItem = null;
            }
            else
            {
                Device.BeginInvokeOnMainThread(() =>
                {
                    ((ListView)sender).SelectedItem = null;
                });
            }
        }

        /// <summary>
        /// Moves the current leg to the previous bookable date and reloads the page; a toast is
        /// shown when there is none.
        /// </summary>
        private async void OnCorseGiornoPrecedente(object sender, EventArgs e)
        {

            try
            {
                // ----- Se sto cercando un viaggio di Andata allora cerco la data precedente in base all'andata
                if (TipoViaggioDaScegliere == TipoViaggio.Andata)
                {
                    // Picks the latest bookable date strictly before the current one. For example,
                    // bookable 3, 5 and 8 with the current date on the 8th gives the 5th. Past
                    // days are skipped. DateTime.MinValue means there is none.
                    var dataDaSelezionare = ViewModel.ListaDatePrenotabiliAndata.OrderByDescending(d => d).Where(d => d < ViewModel.CorsaAndata.DataViaggio && d >= DateTime.Today).FirstOrDefault();
                    if (dataDaSelezionare != DateTime.MinValue)
                    {
                        ViewModel.CorsaAndata.DataViaggio = dataDaSelezionare;
                        OnAppearing();
                    }
                    else
                        UserDialogs.Instance.Toast("Nessuna data precedente è disponibile!!");
                }
                else 
                {
                    if (TipoViaggioDaScegliere == TipoViaggio.Ritorno)
                    {
                        // Only dates strictly before the current return date count here. For
                        // example, with outbound on the 10th, return on the 11th and bookable
                        // returns on the 8th and 11th, this gives the 8th. OnAppearing then sees
                        // the outbound after the return and moves the return to the first bookable
                        // date from the 10th up to MaxDataRitorno, which is the 11th.
                        var dataDaSelezionare = ViewModel.ListaDatePrenotabiliRitorno.OrderByDescending(d => d).Where(d => d < ViewModel.CorsaRitorno.DataViaggio).FirstOrDefault();
                        if (dataDaSelezionare != DateTime.MinValue)
                        {
                            ViewModel.CorsaRitorno.DataViaggio = dataDaSelezionare;
                            OnAppearing();
                        }
                        else
                            UserDialogs.Instance.Toast("Nessuna data precedente è disponibile!!");
                    }
                }

            }
            catch (Exception ex)
            {
                await DisplayAlert("Attenzione!", ex.Message, "OK");
            }
        }
        #endregion

        /// <summary>
        /// Moves the current leg to the next bookable date and reloads the page. The toast shows
        /// for AppVar.TimeOutDialog seconds when no later date fits.
        /// </summary>
        private async void OnCorseGiornoSuccessivo(object sender, EventArgs e)
        {
            try
            {


                if (TipoViaggioDaScegliere == TipoViaggio.Andata)
                {
                    // Takes the earliest bookable outbound date strictly after the current one.
                    // For example, bookable dates on the 3rd, 5th and 8th with the current date on
                    // the 5th give the 8th.
                    var primaData = ViewModel.ListaDatePrenotabiliAndata.OrderBy(d => d).Where(d => d > ViewModel.CorsaAndata.DataViaggio).FirstOrDefault();

                    if (primaData != DateTime.MinValue)
                    {


                        ViewModel.CorsaAndata.DataViaggio = primaData;
                        OnAppearing();
                    }
                    else
                    {
                        UserDialogs.Instance.Toast("Nessuna data successiva è disponibile!!", TimeSpan.FromSeconds(AppVar.TimeOutDialog));
                    }

                }
                else if (TipoViaggioDaScegliere == TipoViaggio.Ritorno)
                {
                    var primaData = ViewModel.ListaDatePrenotabiliRitorno.OrderBy(d => d).Where(d => d > ViewModel.CorsaRitorno.DataViaggio).FirstOrDefault();
                    // The next return date must also not exceed MaxDataRitorno. For example,
                    // bookable dates on the 11th and 14th, with the current date on the 11th and a
                    // maximum of the 12th, give the 14th, which is rejected, so the toast shows.
                    if (primaData != DateTime.MinValue  && primaData <= ViewModel.MaxDataRitorno)
                    {


                        ViewModel.CorsaRitorno.DataViaggio = primaData;
                        OnAppearing();
                    }
                    else
                    {
                        UserDialogs.Instance.Toast("Nessuna data successiva è disponibile!!", TimeSpan.FromSeconds(AppVar.TimeOutDialog));
                    }

                   
                }


            }
            catch (Exception ex)
            {
                await DisplayAlert("Attenzione!", ex.Message, "OK");

            }

        }

        /// <summary>
        /// Event handler that opens the date page and shows any error in an alert.
        /// </summary>
        async void SelezionaData(object sender, EventArgs e)
        {
            try
            {

                await VaiASelezionaData();

            }
            catch (Exception ex)
            {
                await DisplayAlert("Attenzione!", ex.Message, "OK");

            }
        }

        /// <summary>
        /// Pushes SelezionaDataPage with the date list built by the last OnAppearing and the
        /// current leg's date type. It returns true once the page has been pushed.
        /// </summary>
        public async System.Threading.Tasks.Task<bool> VaiASelezionaData()
        {
            if (TipoViaggioDaScegliere == TipoViaggio.Andata)
            {
                await Navigation.PushAsync(new SelezionaDataPage(listaDatePerSelezionaDate, SelezionaDataPage.TipoData.Andata));
            }
            else
            {
                await Navigation.PushAsync(new SelezionaDataPage(listaDatePerSelezionaDate, SelezionaDataPage.TipoData.Ritorno));
            }

            return true;
        }
    }
}
