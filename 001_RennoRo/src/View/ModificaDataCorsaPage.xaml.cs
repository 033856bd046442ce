/*
 * Shows the bookable runs for one travel day and lets the user pick the outbound run and then, for
 * a round trip, the return run, before the choice goes to the cart. All search state lives in the
 * shared RicercaViaggioViewModelGlobal: dates, chosen runs, run lists and the page binds to it
 * directly. OnAppearing sets up bindings for the leg being chosen and calls CaricaListaCorse,
 * which builds a search request, fetches runs and merges connection legs into each row. Day swipes
 * and the outbound choice change a date or the leg, set isPrimaVisita back to true and call
 * OnAppearing again to reload. OnAggiungiAlCarrello collects the chosen runs in oElencoCorse,
 * sends them to the cart and replaces this page with the cart page.
 */
using Acr.UserDialogs;
using RennoRo.Base;
using RennoRo.Models;
using RennoRo.View.Popup;
using Rg.Plugins.Popup.Services;
using System;
using System.Collections.Generic;
using System.Linq;
using System.Threading.Tasks;
using Xamarin.Forms;
using Xamarin.Forms.Xaml;

namespace RennoRo.View
{
    [XamlCompilation(XamlCompilationOptions.Compile)]
    public partial class ModificaDataCorsaPage : BasePage
    {
        /// <summary>
        /// Which leg of the trip the page is currently choosing a run for.
        /// </summary>
        public enum TipoViaggio { Andata, Ritorno }

        /// <summary>
        /// Search request reused by every list load and by the cart add. Fields not rebuilt in
        /// OnAggiungiAlCarrello, such as Titoli, keep the values from the last load.
        /// </summary>
        DatiRicerca oDatiRicerca;

        /// <summary>
        /// Runs chosen so far, outbound first and then return, passed as a whole to AddCarrello.
        /// </summary>
        List<MyCorsa> oElencoCorse;

        /// <summary>
        /// Starts as the constructor argument and switches from Andata to Ritorno once the outbound
        /// run of a round trip is chosen.
        /// </summary>
        TipoViaggio TipoViaggioDaScegliere;

        /// <summary>
        /// Gates the setup and load in OnAppearing. When it is false, an appearance only reattaches
        /// the selection handler and keeps the loaded list. Swipes and the outbound choice set it
        /// to true before calling OnAppearing to force a reload.
        /// </summary>
        bool isPrimaVisita = true;

        /// <summary>
        /// Defaults to choosing the outbound leg when no leg is given.
        /// </summary>
        public ModificaDataCorsaPage(TipoViaggio TipoViaggio = TipoViaggio.Andata)
        {
            // Set before InitializeComponent so the XAML bindings resolve against the shared
            // search view model from the start.
            BindingContext = VariabiliGlobali.RicercaViaggioViewModelGlobal;

            InitializeComponent();
            oDatiRicerca = new DatiRicerca();
            oElencoCorse = new List<MyCorsa>();
            TipoViaggioDaScegliere = TipoViaggio;
        }


        /// <summary>
        /// Also called directly, without being awaited, by the swipe handlers and by the outbound
        /// choice. The reload then runs on its own while those handlers return.
        /// </summary>
        protected async override void OnAppearing()
        {
            base.OnAppearing();
            // Paired with the removal in OnDisappearing. Day swipes and the outbound choice call
            // this again, so any earlier subscription is removed first.
            ListViewCorse.ItemSelected -= OnItemSelected;
            ListViewCorse.ItemSelected += OnItemSelected;

            if (isPrimaVisita)
            {
                // Cleared before any await, so another appearance during the load does not start a
                // second setup.
                isPrimaVisita = false;

                MessaggioCorseNonPresenti.IsVisible = false;

                if (TipoViaggioDaScegliere == TipoViaggio.Andata)
                {
                    VariabiliGlobali.RicercaViaggioViewModelGlobal.ResetCorseAndata();
                    var datepicker = VariabiliGlobali.RicercaViaggioViewModelGlobal.ListaDatePrenotabiliAndata.Where(date => date >= System.DateTime.Now.Date).ToList();

                    // These bindings point at the shared view model, so the list shows whatever
                    // CaricaListaCorse stores there.
                    ListViewCorse.SetBinding(ListView.ItemsSourceProperty, "ListaCorseAndata");
                    ListViewCorse.SetBinding(ListView.IsVisibleProperty, new Binding("ListaCorseAndata.Count", converter: new Converter.IntToBoolConverter()));

                    // The title is bound to the outbound date, so a swipe that changes that date
                    // also updates the title.
                    SetBinding(TitleProperty, new Binding("CorsaAndata.DataViaggio", stringFormat: "Viaggio di andata ({0:dd/MM/yyyy})"));
                }
                else
                {
                    VariabiliGlobali.RicercaViaggioViewModelGlobal.ResetCorseRitorno();

                    // The return date must not precede the outbound date. When the chosen outbound
                    // day is later than the current return day, the latest allowed return date is
                    // fetched again and the return day is moved to the first bookable date between
                    // the outbound day and that limit. If no date falls in that range, the return
                    // takes the outbound day. A failed check closes the page and loads nothing.
                    if (VariabiliGlobali.RicercaViaggioViewModelGlobal.CorsaAndata.DataViaggio > VariabiliGlobali.RicercaViaggioViewModelGlobal.CorsaRitorno.DataViaggio)
                    {
                        // Separate request used only for the maximum-return-date check. It is
                        // built from the current outbound date, return date and round-trip flag.
                        DatiRicerca dr = new DatiRicerca();

                        dr.dataP = VariabiliGlobali.RicercaViaggioViewModelGlobal.CorsaAndata.DataViaggio;
                        dr.dataR = VariabiliGlobali.RicercaViaggioViewModelGlobal.CorsaRitorno.DataViaggio;
                        dr.AR = VariabiliGlobali.RicercaViaggioViewModelGlobal.AndataERitorno;

                        List<TitoloObj> Titoli = new List<TitoloObj>();
                        // Only ticket types with at least one requested seat are sent. For
                        // example, types with 2, 0 and 1 seats requested give two entries.
                        foreach (MyTitolo oTitolo in VariabiliGlobali.RicercaViaggioViewModelGlobal.ListaTitoliAcquistabili.Where(t => t.PostiRichiesti > 0))
                        {
                            Titoli.Add(new TitoloObj() { id = oTitolo.Id, value = oTitolo.PostiRichiesti });
                        }
                        dr.Titoli = Titoli;

                        try
                        {
                            using (UserDialogs.Instance.Loading("Controllo in corso..."))
                            {
                                var listaMaxDateRitorno = await VariabiliGlobali.RicercaViaggioViewModelGlobal.CheckMaxDataRitornoAsync(dr);

                                // The second element of the returned list is parsed as the latest
                                // allowed return date. It is stored on the view model so that
                                // later filters and the next-day swipe respect it.
                                VariabiliGlobali.RicercaViaggioViewModelGlobal.MaxDataRitorno = DateTime.Parse(listaMaxDateRitorno[1]);
                            }
                        }
                        catch (Exception ex)
                        {
                            // On failure the page shows the message and closes itself. The return
                            // keeps the list from loading with dates that were not checked.
                            await DisplayAlert("Attenzione!", ex.Message, "OK");
                            await Navigation.PopAsync();
                            return;
                        }

                        // Takes the first matching date in the list's own order. FirstOrDefault
                        // gives DateTime.MinValue when nothing matches, and the next line tests
                        // for that case.
                        DateTime dateDefault = VariabiliGlobali.RicercaViaggioViewModelGlobal.ListaDatePrenotabiliRitorno.Where(date => date >= VariabiliGlobali.RicercaViaggioViewModelGlobal.CorsaAndata.DataViaggio && date <= VariabiliGlobali.RicercaViaggioViewModelGlobal.MaxDataRitorno).FirstOrDefault();

                        VariabiliGlobali.RicercaViaggioViewModelGlobal.CorsaRitorno.DataViaggio = dateDefault == DateTime.MinValue ? VariabiliGlobali.RicercaViaggioViewModelGlobal.CorsaAndata.DataViaggio : dateDefault;
                    }

                    var datepicker = VariabiliGlobali.RicercaViaggioViewModelGlobal.ListaDatePrenotabiliRitorno.Where(date => date >= VariabiliGlobali.RicercaViaggioViewModelGlobal.CorsaAndata.DataViaggio && date <= VariabiliGlobali.RicercaViaggioViewModelGlobal.MaxDataRitorno).ToList();

                    ListViewCorse.SetBinding(ListView.ItemsSourceProperty, "ListaCorseRitorno");
                    ListViewCorse.SetBinding(ListView.IsVisibleProperty, new Binding("ListaCorseRitorno.Count", converter: new Converter.IntToBoolConverter()));

                    SetBinding(TitleProperty, new Binding("CorsaRitorno.DataViaggio", stringFormat: "Viaggio di ritorno ({0:dd/MM/yyyy})"));
                }

                // Loads runs for the leg set above. Its result is not used, because errors are
                // already shown inside.
                await CaricaListaCorse();
            }
        }

        protected override void OnDisappearing()
        {
            base.OnDisappearing();
            // Detaches the handler attached in OnAppearing so the list does not keep a handler
            // while the page is hidden.
            ListViewCorse.ItemSelected -= OnItemSelected;
        }

        // richiama la listview per avere la lista secondo la ricerca
        private async Task<bool> CaricaListaCorse()
        {
            // Every failure, whether from the fetch or from a missing connection entry, ends in
            // the alert. IsBusy is reset in finally either way.
            try
            {
                VariabiliGlobali.RicercaViaggioViewModelGlobal.IsBusy = true;

                MessaggioCorseNonPresenti.IsVisible = false;

                oDatiRicerca.idNodoDa = VariabiliGlobali.RicercaViaggioViewModelGlobal.NodoPartenza.Id;
                oDatiRicerca.idNodoA = VariabiliGlobali.RicercaViaggioViewModelGlobal.NodoArrivo.Id;
                oDatiRicerca.DescNodoDa = VariabiliGlobali.RicercaViaggioViewModelGlobal.NodoPartenza.Descrizione;
                oDatiRicerca.DescNodoA = VariabiliGlobali.RicercaViaggioViewModelGlobal.NodoArrivo.Descrizione;
                oDatiRicerca.dataP = VariabiliGlobali.RicercaViaggioViewModelGlobal.CorsaAndata.DataViaggio;
                oDatiRicerca.OraP = VariabiliGlobali.RicercaViaggioViewModelGlobal.CorsaAndata.OraP;
                oDatiRicerca.DurataAndata = VariabiliGlobali.RicercaViaggioViewModelGlobal.CorsaAndata.Durata;
                oDatiRicerca.dataR = VariabiliGlobali.RicercaViaggioViewModelGlobal.CorsaRitorno.DataViaggio;
                oDatiRicerca.OraR = VariabiliGlobali.RicercaViaggioViewModelGlobal.CorsaRitorno.OraP;
                oDatiRicerca.DurataRitorno = VariabiliGlobali.RicercaViaggioViewModelGlobal.CorsaRitorno.Durata;
                oDatiRicerca.AR = VariabiliGlobali.RicercaViaggioViewModelGlobal.AndataERitorno;
                // Tells the service which leg the request is for. The other fields carry both legs
                // so the service sees the whole trip.
                oDatiRicerca.IsRitorno = TipoViaggioDaScegliere == TipoViaggio.Ritorno;
                oDatiRicerca.ARLibero = false;

                List<TitoloObj> Titoli = new List<TitoloObj>();
                // Unlike the date check above, every ticket type is sent here, including those
                // with zero seats requested.
                foreach (MyTitolo oTitolo in VariabiliGlobali.RicercaViaggioViewModelGlobal.ListaTitoliAcquistabili)
                {
                    Titoli.Add(new TitoloObj() { id = oTitolo.Id, value = oTitolo.PostiRichiesti });
                }
                oDatiRicerca.Titoli = Titoli;

                if (TipoViaggioDaScegliere == TipoViaggio.Andata)
                {
                    // No outbound run is passed when searching outbound runs.
                    MyDatiCorse oDatiCorse = await VariabiliGlobali.RicercaViaggioViewModelGlobal.RecuperaListaCorse(oDatiRicerca, null);

                    VariabiliGlobali.RicercaViaggioViewModelGlobal.ListaCorseAndata = oDatiCorse.Corse;
                    VariabiliGlobali.RicercaViaggioViewModelGlobal.ListaCorseCoincidenzeAndata = oDatiCorse.CorseCoinc;

                    int nCorseConCoincidenza = 0;
                    int nMessaggiPresenti = 0;
                    // Fills in missing endpoint names on each row and, for rows with a connection,
                    // overwrites the row with data from the connection's two legs.
                    foreach (MyCorsa oCorsa in oDatiCorse.Corse)
                    {
                        // A run marked "A" without an origin name takes the searched departure
                        // node. Any other run without a destination name takes the searched
                        // arrival node.
                        if (oCorsa.AoR == "A")
                        {
                            if (string.IsNullOrEmpty(oCorsa.DescNodoOrigine))
                            {
                                oCorsa.DescNodoOrigine = oDatiRicerca.DescNodoDa;
                            }
                        }
                        else
                        {
                            if (string.IsNullOrEmpty(oCorsa.DescNodoDestinazione))
                            {
                                oCorsa.DescNodoDestinazione = oDatiRicerca.DescNodoA;
                            }
                        }

                        if (oCorsa.HasCoinc)
                        {
                            // A row with HasCoinc must have a connection entry with the same id.
                            // If none exists, First throws and the catch shows an alert.
                            MyCorsaCoincidenza oCorsaCoincidenza = oDatiCorse.CorseCoinc.First(p => p.id == oCorsa.MyId);

                            // The merged row departs when the first leg departs and arrives when
                            // the second leg arrives, and it shows the connection's total cost.
                            oCorsa.OraP = oCorsaCoincidenza.CorsaA.OraP;
                            oCorsa.DescNodoOrigine = oDatiRicerca.DescNodoDa;

                            oCorsa.OraA = oCorsaCoincidenza.CorsaB.OraA;
                            oCorsa.DescNodoDestinazione = oCorsaCoincidenza.CorsaB.DescNodoDestinazione;
                            oCorsa.CostoTotale = oCorsaCoincidenza.Costo;

                            // The merged row is sold out if either leg reports "NO". Otherwise it
                            // is marked "SI".
                            if (oCorsaCoincidenza.CorsaA.PostiRimasti == "NO" || oCorsaCoincidenza.CorsaB.PostiRimasti == "NO")
                            {
                                oCorsa.PostiRimasti = "NO";
                            }
                            else
                            {
                                oCorsa.PostiRimasti = "SI";
                            }

                            nCorseConCoincidenza += 1;
                        }

                        if (!String.IsNullOrEmpty(oCorsa.DescTesto))
                        {
                            nMessaggiPresenti += 1;
                        }
                    }

                    // An empty result shows the no-runs message. The list itself is hidden through
                    // its Count binding.
                    if (oDatiCorse.Corse.Count == 0)
                    {
                        MessaggioCorseNonPresenti.IsVisible = true;
                    }

                    // The shared list height grows by 50 for each connected row and 20 for each
                    // row with text. For example, 2 connections and 3 messages add 100 + 60 = 160
                    // to the current value.
                    VariabiliGlobali.RicercaViaggioViewModelGlobal.AltezzaListViewCorse += 50 * nCorseConCoincidenza;
                    VariabiliGlobali.RicercaViaggioViewModelGlobal.AltezzaListViewCorse += 20 * nMessaggiPresenti;
                }
                else
                {
                    // The chosen outbound run is passed so the return search is tied to it.
                    MyDatiCorse oDatiCorse = await VariabiliGlobali.RicercaViaggioViewModelGlobal.RecuperaListaCorse(oDatiRicerca, VariabiliGlobali.RicercaViaggioViewModelGlobal.CorsaAndata);

                    VariabiliGlobali.RicercaViaggioViewModelGlobal.ListaCorseRitorno = oDatiCorse.Corse;
                    VariabiliGlobali.RicercaViaggioViewModelGlobal.ListaCorseCoincidenzeRitorno = oDatiCorse.CorseCoinc;

                    int nCorseConCoincidenza = 0;
                    int nMessaggiPresenti = 0;
                    foreach (MyCorsa oCorsa in oDatiCorse.Corse)
                    {
                        // On the return leg, both branches fall back to the searched arrival node
                        // as the origin name, since the return departs from there.
                        if (oCorsa.AoR == "A")
                        {
                            if (string.IsNullOrEmpty(oCorsa.DescNodoOrigine))
                            {
                                oCorsa.DescNodoOrigine = oDatiRicerca.DescNodoA;
                            }
                        }
                        else
                        {
                            if (string.IsNullOrEmpty(oCorsa.DescNodoOrigine))
                            {
                                oCorsa.DescNodoOrigine = oDatiRicerca.DescNodoA;
                            }
                        }

                        if (oCorsa.HasCoinc)
                        {
                            MyCorsaCoincidenza oCorsaCoincidenza = oDatiCorse.CorseCoinc.First(p => p.id == oCorsa.MyId);

                            oCorsa.OraP = oCorsaCoincidenza.CorsaA.OraP;
                            // For connected return rows the origin is also forced to the searched
                            // arrival node, and the other fields come from the legs as for the
                            // outbound rows.
                            oCorsa.DescNodoOrigine = oDatiRicerca.DescNodoA;

                            oCorsa.OraA = oCorsaCoincidenza.CorsaB.OraA;
                            oCorsa.DescNodoDestinazione = oCorsaCoincidenza.CorsaB.DescNodoDestinazione;
                            oCorsa.CostoTotale = oCorsaCoincidenza.Costo;

                            if (oCorsaCoincidenza.CorsaA.PostiRimasti == "NO" || oCorsaCoincidenza.CorsaB.PostiRimasti == "NO")
                            {
                                oCorsa.PostiRimasti = "NO";
                            }
                            else
                            {
                                oCorsa.PostiRimasti = "SI";
                            }

                            nCorseConCoincidenza += 1;
                        }

                        if (!String.IsNullOrEmpty(oCorsa.DescTesto))
                        {
                            nMessaggiPresenti += 1;
                        }
                    }

                    // Same empty-result handling and height increments as for the outbound leg.
                    if (oDatiCorse.Corse.Count == 0)
                    {
                        MessaggioCorseNonPresenti.IsVisible = true;
                    }

                    VariabiliGlobali.RicercaViaggioViewModelGlobal.AltezzaListViewCorse += 50 * nCorseConCoincidenza;
                    VariabiliGlobali.RicercaViaggioViewModelGlobal.AltezzaListViewCorse += 20 * nMessaggiPresenti;
                }
            }
            catch (Exception ex)
            {
                await DisplayAlert("Attenzione!", ex.Message, "OK");
            }
            finally
            {
                VariabiliGlobali.RicercaViaggioViewModelGlobal.IsBusy = false;
            }

            // Always true. Failures are reported only through the alert.
            return true;
        }

        /// <summary>
        /// Handler for a tap on a run row. The sender's BindingContext is the MyCorsa shown in that
        /// row.
        /// </summary>
        async void OnAggiungiAlCarrello(object sender, EventArgs args)
        {
            MyCorsa oMyCorsa = (sender as StackLayout).BindingContext as MyCorsa;

            bool toCart = false;

            try
            {
                // Rejects a run whose seat text is "NO" or contains "DISPONIBILI", compared in
                // upper case. A null seat text throws here and ends in the alert below.
                if ((oMyCorsa.PostiRimasti.ToUpper() == "NO") || oMyCorsa.PostiRimasti.ToUpper().Contains("DISPONIBILI"))
                {
                    await DisplayAlert("Attenzione!", "Impossibile prenotare, non ci sono posti disponibili a sufficienza.", "OK");
                    return;
                }

                if (TipoViaggioDaScegliere == TipoViaggio.Andata)
                {
                    VariabiliGlobali.RicercaViaggioViewModelGlobal.CorsaAndata = oMyCorsa;
                    // The run is added to the list before the cart call, and the catch around
                    // AddCarrello removes it again if that call fails.
                    oElencoCorse.Add(VariabiliGlobali.RicercaViaggioViewModelGlobal.CorsaAndata);

                    if (VariabiliGlobali.RicercaViaggioViewModelGlobal.AndataERitorno)
                    {
                        // For a round trip, the page turns into the return picker rather than
                        // adding anything to the cart yet. Setting isPrimaVisita makes OnAppearing
                        // run the return setup and load.
                        TipoViaggioDaScegliere = TipoViaggio.Ritorno;
                        isPrimaVisita = true;
                        OnAppearing();
                    }
                    else
                    {
                        toCart = true;
                    }
                }
                else if (TipoViaggioDaScegliere == TipoViaggio.Ritorno)
                {
                    VariabiliGlobali.RicercaViaggioViewModelGlobal.CorsaRitorno = oMyCorsa;
                    oElencoCorse.Add(VariabiliGlobali.RicercaViaggioViewModelGlobal.CorsaRitorno);

                    toCart = true;
                }

                // Reached for a one-way outbound choice or for a return choice. The request then
                // carries both chosen runs' dates, times and durations.
                if (toCart)
                {
                    using (UserDialogs.Instance.Loading("Sto aggiungendo al carrello..."))
                    {
                        oDatiRicerca.idNodoDa = VariabiliGlobali.RicercaViaggioViewModelGlobal.NodoPartenza.Id;
                        oDatiRicerca.idNodoA = VariabiliGlobali.RicercaViaggioViewModelGlobal.NodoArrivo.Id;
                        oDatiRicerca.DescNodoDa = VariabiliGlobali.RicercaViaggioViewModelGlobal.NodoPartenza.Descrizione;
                        oDatiRicerca.DescNodoA = VariabiliGlobali.RicercaViaggioViewModelGlobal.NodoArrivo.Descrizione;
                        oDatiRicerca.dataP = VariabiliGlobali.RicercaViaggioViewModelGlobal.CorsaAndata.DataViaggio;
                        oDatiRicerca.OraP = VariabiliGlobali.RicercaViaggioViewModelGlobal.CorsaAndata.OraP;
                        oDatiRicerca.DurataAndata = VariabiliGlobali.RicercaViaggioViewModelGlobal.CorsaAndata.Durata;
                        oDatiRicerca.dataR = VariabiliGlobali.RicercaViaggioViewModelGlobal.CorsaRitorno.DataViaggio;
                        oDatiRicerca.OraR = VariabiliGlobali.RicercaViaggioViewModelGlobal.CorsaRitorno.OraP;
                        oDatiRicerca.DurataRitorno = VariabiliGlobali.RicercaViaggioViewModelGlobal.CorsaRitorno.Durata;
                        oDatiRicerca.AR = VariabiliGlobali.RicercaViaggioViewModelGlobal.AndataERitorno;
                        // True only when the return run was the last one picked.
                        oDatiRicerca.IsRitorno = TipoViaggioDaScegliere == TipoViaggio.Ritorno;
                        oDatiRicerca.ARLibero = false;

                        try
                        {
                            // Sends the request together with every chosen run: one run for a
                            // one-way trip, two for a round trip.
                            await VariabiliGlobali.CarrelloViewModelGlobal.AddCarrello(oDatiRicerca, oElencoCorse);
                        }
                        catch
                        {
                            // Only the run just added is removed, so a retry does not add it
                            // twice. The rethrow reaches the alert below.
                            oElencoCorse.Remove(oMyCorsa);
                            throw;
                        }

                        // The cart is pushed first and then this page is taken off the stack, so
                        // going back from the cart skips the run picker.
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
        /// Opens the detail popup for a connected run, using the connection list stored by the last
        /// load of the current leg.
        /// </summary>
        async void OnVediDettaglioCorsa(object sender, EventArgs args)
        {
            BindableObject oButtonCorsa = sender as BindableObject;
            MyCorsa corsaBindata = oButtonCorsa.BindingContext as MyCorsa;

            MyCorsaCoincidenza corsaCoincidenza = null;
            if (TipoViaggioDaScegliere == TipoViaggio.Andata)
            {
                // Expects a connection entry whose id equals the row's MyId. First throws if there
                // is none, and this handler has no catch around it.
                corsaCoincidenza = VariabiliGlobali.RicercaViaggioViewModelGlobal.ListaCorseCoincidenzeAndata.First(p => p.id == corsaBindata.MyId);
            }
            else
            {
                corsaCoincidenza = VariabiliGlobali.RicercaViaggioViewModelGlobal.ListaCorseCoincidenzeRitorno.First(p => p.id == corsaBindata.MyId);
            }

            // The popup takes a list, so the single connection is wrapped in one.
            List<MyCorsaCoincidenza> LC = new List<MyCorsaCoincidenza>();
            LC.Add(corsaCoincidenza);

            await PopupNavigation.Instance.PushAsync(new PopupDettaglioCorsaCoincidenza(LC));
        }

        async void OnVediPromoApplicateCorsa(object sender, EventArgs args)
        {
            // The sender's BindingContext is the row's run, and it is passed whole to the
            // promotions popup.
            MyCorsa oMyCorsa = (sender as StackLayout).BindingContext as MyCorsa;

            await PopupNavigation.Instance.PushAsync(new PopupDettaglioPromoApplicate(oMyCorsa));
        }

        /// <summary>
        /// Clears the selection after every pick so rows do not stay highlighted and tapping the
        /// same row again counts as a new selection. On platforms other than Android, the clearing
        /// is posted to the main thread.
        /// </summary>
        void OnItemSelected(object sender, EventArgs e)
        {
            if (Device.RuntimePlatform.ToLower() == "android")
                (sender as ListView).SelectedItem = null;
            else
                Device.BeginInvokeOnMainThread(() => {
                    (sender as ListView).SelectedItem = null;
                });
        }

        /// <summary>
        /// Swipe handler that moves the current leg to an earlier bookable date and reloads the
        /// list.
        /// </summary>
        async void OnCorseGiornoPrecedente(object sender, SwipedEventArgs e)
        {
            try
            {
                if (TipoViaggioDaScegliere == TipoViaggio.Andata)
                {
                    // Picks the nearest bookable date strictly before the current one, not in the
                    // past. A right swipe moves back a day.
                    DateTime dt = VariabiliGlobali.RicercaViaggioViewModelGlobal.ListaDatePrenotabiliAndata.OrderByDescending(d => d).Where(d => d < VariabiliGlobali.RicercaViaggioViewModelGlobal.CorsaAndata.DataViaggio && d >= DateTime.Today).FirstOrDefault();

                    if (dt != DateTime.MinValue)
                    {
                        VariabiliGlobali.RicercaViaggioViewModelGlobal.CorsaAndata.DataViaggio = dt;
                        isPrimaVisita = true;
                        OnAppearing();
                    }
                    else
                    {
                        UserDialogs.Instance.Toast("Nessuna data precedente è disponibile!!");
                    }
                }
                else if (TipoViaggioDaScegliere == TipoViaggio.Ritorno)
                {

                    // The return branch takes the nearest earlier return date with no lower limit
                    // of today. If that date falls before the outbound date, the reload in
                    // OnAppearing moves the return date forward again.
                    DateTime dt = VariabiliGlobali.RicercaViaggioViewModelGlobal.ListaDatePrenotabiliRitorno.OrderByDescending(d => d).Where(d => d < VariabiliGlobali.RicercaViaggioViewModelGlobal.CorsaRitorno.DataViaggio).FirstOrDefault();

                    if (dt != DateTime.MinValue)
                    {
                        VariabiliGlobali.RicercaViaggioViewModelGlobal.CorsaRitorno.DataViaggio = dt;

                        isPrimaVisita = true;
                        OnAppearing();

                    }
                    else
                    {
                        UserDialogs.Instance.Toast("Nessuna data precedente è disponibile!!");
                    }
                }
            }
            catch (Exception ex)
            {
                await DisplayAlert("Attenzione!", ex.Message, "OK");
            }

        }

        /// <summary>
        /// Swipe handler that moves the current leg to a later bookable date and reloads the list.
        /// </summary>
        async void OnCorseGiornoSuccessivo(object sender, SwipedEventArgs e)
        {
            try
            {
                if (TipoViaggioDaScegliere == TipoViaggio.Andata)
                {
                    // The nearest later outbound date in the bookable list. DateTime.MinValue
                    // means there is none.
                    DateTime dt = VariabiliGlobali.RicercaViaggioViewModelGlobal.ListaDatePrenotabiliAndata.OrderBy(d => d).Where(d => d > VariabiliGlobali.RicercaViaggioViewModelGlobal.CorsaAndata.DataViaggio).FirstOrDefault();

                    if (dt != DateTime.MinValue)
                    {
                        VariabiliGlobali.RicercaViaggioViewModelGlobal.CorsaAndata.DataViaggio = dt;
                        isPrimaVisita = true;
                        OnAppearing();
                    }
                    else
                    {
                        UserDialogs.Instance.Toast("Nessuna data successiva è disponibile!!");
                    }
                }
                else if (TipoViaggioDaScegliere == TipoViaggio.Ritorno)
                {
                    DateTime dt = VariabiliGlobali.RicercaViaggioViewModelGlobal.ListaDatePrenotabiliRitorno.OrderBy(d => d).Where(d => d > VariabiliGlobali.RicercaViaggioViewModelGlobal.CorsaRitorno.DataViaggio).FirstOrDefault();

                    // A later return date is accepted only up to MaxDataRitorno. A date beyond it
                    // gets the same toast as when no date exists.
                    if ((dt != DateTime.MinValue) && (dt <= VariabiliGlobali.RicercaViaggioViewModelGlobal.MaxDataRitorno))
                    {
                        VariabiliGlobali.RicercaViaggioViewModelGlobal.CorsaRitorno.DataViaggio = dt;
                        isPrimaVisita = true;
                        OnAppearing();
                    }
                    else
                    {
                        UserDialogs.Instance.Toast("Nessuna data successiva è disponibile!!");
                    }
                }
            }
            catch (Exception ex)
            {
                await DisplayAlert("Attenzione!", ex.Message, "OK");
            }
        }
    }
}
