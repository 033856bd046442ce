/*
 * Shows the user's subscriptions from the shared search view model and, when one is tapped, turns
 * it into a ready-made one-way search. The constructor highlights the current selection and binds
 * to that same view model. The tap handler asks the service, in order, for departure nodes,
 * arrival nodes for that departure, purchasable tickets and bookable dates, and stops with an
 * alert at the first missing piece. On success it writes nodes, dates and tickets into the global
 * view model, closes itself, opens the search page and trims the section's navigation stack down
 * to that page.
 */
using System;
using System.Collections.Generic;
using System.Linq;

using Xamarin.Forms;
using Xamarin.Forms.Xaml;

using Acr.UserDialogs;
using Rg.Plugins.Popup.Pages;
using Rg.Plugins.Popup.Services;

using RennoRo.Models;
using RennoRo.Services;

namespace RennoRo.View.Popup
{
    [XamlCompilation(XamlCompilationOptions.Compile)]
    public partial class PopupScegliAbbonamento : PopupPage
    {
        /// <summary>
        /// Holds the global search view model instance, so the selection written here is seen by
        /// every page bound to it.
        /// </summary>
        private RennoRo.ViewModels.RicercaViaggioViewModel ViewModel;

        public PopupScegliAbbonamento()
        {
            InitializeComponent();

            ViewModel = VariabiliGlobali.RicercaViaggioViewModelGlobal;
            // Highlighting runs only when both the list and a current selection exist; otherwise
            // the entries keep whatever colour they had. Matching is by Id, so the selected entry
            // gets the green background and every other entry Transparent.
            if ((ViewModel.ListaAbbonamentiUtente != null) && (ViewModel.AbbonamentoSelezionato != null))
            {
                foreach (MyDatiAbbonamento abbonamento in ViewModel.ListaAbbonamentiUtente)
                {
                    if (abbonamento.Id == ViewModel.AbbonamentoSelezionato.Id)
                        abbonamento.ColoreBackground = "#bae5bb";
                    else
                        abbonamento.ColoreBackground = "Transparent";
                }
            }              

            this.BindingContext = ViewModel;
        }

        protected override void OnAppearing()
        {
            base.OnAppearing();
            // The global open-popup flag is set while this popup is shown and cleared when it
            // disappears.
            VariabiliGlobali.PopupAperti = true;
        }

        protected override void OnDisappearing()
        {
            base.OnDisappearing();
            VariabiliGlobali.PopupAperti = false;
        }

        private async void OnAbbonamentoSelezionato(object sender, EventArgs e)
        {
            try
            {
                // The loading dialog is disposed when the block ends, including when an exception
                // leaves it for the catch, so the alert does not appear underneath it.
                using (UserDialogs.Instance.Loading("Attendi...", null, null, true, null))
                {
                    // Recupero abbonamento vero e proprio
                    StackLayout option = sender as StackLayout;
                    // The tapped row carries its subscription as BindingContext. It becomes the
                    // selection at once, so it stays selected even if a later check fails.
                    ViewModel.AbbonamentoSelezionato = option.BindingContext as MyDatiAbbonamento;

                    // Recupero lista date
                    List<DateTime> listaDate = null;

                    // Recupero nodo partenza
                    ServiziBase oService = new ServiziBase(VariabiliGlobali.Username, VariabiliGlobali.Password);
                    List<MyNodo> listaNodiPartenza = await oService.GetNodiPartenzaAsync();

                    MyNodo nodoPartenza;
                    if ((listaNodiPartenza != null) &&
                        (listaNodiPartenza.Count > 0))
                    {
                        // The subscription is usable only if its origin node IdNodoO is among the
                        // departure nodes the service offers.
                        nodoPartenza = (from n in listaNodiPartenza
                                        where n.Id == ViewModel.AbbonamentoSelezionato.IdNodoO
                                        select n
                                       ).FirstOrDefault();

                        if (nodoPartenza == null)
                            throw new Exception("Impossibile utilizzare l'abbonamento selezionato (Partenza)");
                    }
                    else
                        throw new Exception("Impossibile utilizzare l'abbonamento selezionato (Partenza)");

                    // Recupero nodo arrivo
                    List<MyNodo> listaNodiArrivo = await oService.GetNodiArrivoByPartenzaAsync(ViewModel.AbbonamentoSelezionato.IdNodoO.Value);
                    MyNodo nodoArrivo;
                    if ((listaNodiArrivo != null) &&
                        (listaNodiArrivo.Count >= 0))
                    {
                        // Arrival nodes are looked up relative to the chosen origin, and the
                        // subscription's IdNodoD must be one of them.
                        nodoArrivo = (from n in listaNodiArrivo
                                      where n.Id == ViewModel.AbbonamentoSelezionato.IdNodoD
                                      select n
                                     ).FirstOrDefault();

                        if (nodoArrivo == null)
                            throw new Exception("Impossibile utilizzare l'abbonamento selezionato (Destinazione)");
                    }
                    else
                        throw new Exception("Impossibile utilizzare l'abbonamento selezionato (Destinazione)");

                    List<MyTitolo> listaTitoliAcquistabili = await oService.RecuperaListaTitoliAcquistabiliAsync(ViewModel.AbbonamentoSelezionato.IdNodoO.Value,
                                                                                                                 ViewModel.AbbonamentoSelezionato.IdNodoD.Value,
                                                                                                                 false);

                    // Only the first ticket type gets a seat count of one. The whole list is
                    // stored later for the search page.
                    if ((listaTitoliAcquistabili != null) && (listaTitoliAcquistabili.Count > 0))
                        listaTitoliAcquistabili[0].PostiRichiesti = 1;
                    else
                        throw new Exception("Impossibile utilizzare l'abbonamento selezionato (Titoli)");

                    listaDate = await oService.RecuperaListaDatePrenotabiliAndataAsync(ViewModel.AbbonamentoSelezionato.IdNodoO.Value, ViewModel.AbbonamentoSelezionato.IdNodoD.Value);
                    if ((listaDate == null) || (listaDate.Count == 0))
                        throw new Exception("Impossibile utilizzare l'abbonamento selezionato (Date)");

                    // Dates outside the subscription's validity range are dropped; both bounds are
                    // inclusive.
                    listaDate = listaDate.Where(l => l >= ViewModel.AbbonamentoSelezionato.DataInizioValidita &&
                                                     l <= ViewModel.AbbonamentoSelezionato.DataFineValidita).ToList();
                    // Giorni esclusi
                    for (int i = 0; i < ViewModel.AbbonamentoSelezionato.GiorniEsclusi.Length; i++)
                    {
                        // GiorniEsclusi is read one character per day, Monday first. A '1' at
                        // index i below 6 removes DayOfWeek i+1, so index 0 drops Monday and index
                        // 5 drops Saturday, while index 6 or beyond drops Sunday. For example,
                        // "0000011" leaves Monday to Friday. ToList runs each filter immediately,
                        // so the lambda uses the current i.
                        if (ViewModel.AbbonamentoSelezionato.GiorniEsclusi[i] == '1')
                        {
                            if (i < 6)
                                listaDate = listaDate.Where(l => ((int)l.DayOfWeek) != (i+1)).ToList();
                            else
                                listaDate = listaDate.Where(l => l.DayOfWeek != DayOfWeek.Sunday).ToList();
                        }
                    }
                    // Reaching this throw means every bookable date fell outside the validity
                    // range or on an excluded day.
                    if (listaDate.Count == 0)
                        throw new Exception("Impossibile utilizzare l'abbonamento selezionato (Date)");
                    

                    VariabiliGlobali.RicercaViaggioViewModelGlobal.NodoPartenza = nodoPartenza;
                    VariabiliGlobali.RicercaViaggioViewModelGlobal.NodoArrivo = nodoArrivo;
                    VariabiliGlobali.RicercaViaggioViewModelGlobal.ListaDatePrenotabiliAndata = listaDate;
                    // A subscription search is always set as one-way.
                    VariabiliGlobali.RicercaViaggioViewModelGlobal.AndataERitorno = false;
                    VariabiliGlobali.RicercaViaggioViewModelGlobal.ListaTitoliAcquistabili = listaTitoliAcquistabili;
                }

                // The popup closes before any navigation happens.
                await PopupNavigation.Instance.PopAsync(true);
                
                VariabiliGlobali.DatiRicercaImpostati = true;
                // A popup is not on the section's stack: the search opens on the section shown.
                await App.root.Detail.Navigation.PushAsync(new RicercaViaggioPage());


                
                // The stack size is read once before the loop. Removing index 0 that many times
                // minus one leaves only the last page, the RicercaViaggioPage just pushed. On
                // Android each removal first waits 100 ms.
                for (int i = 0, numeroPagineNavigationStack = App.root.Detail.Navigation.NavigationStack.Count; i < numeroPagineNavigationStack - 1; i++)
                {
                    if (Device.RuntimePlatform.ToLower() == "android")
                        await System.Threading.Tasks.Task.Delay(100);

                    App.root.Detail.Navigation.RemovePage(App.root.Detail.Navigation.NavigationStack[0]);
                }

            }
            catch (Exception ex)
            {
                // Both service failures and the checks above end here, and the alert shows the
                // exception message.
                await DisplayAlert("Attenzione!", ex.Message, "OK");
            }
        }

        private async void OnButtonChiudi(object sender, EventArgs e)
        {
            try
            {
                // The close button only dismisses the popup and leaves the view model as it is.
                await PopupNavigation.Instance.PopAsync(true);
            }
            catch (Exception ex)
            {
                await DisplayAlert("ATTENZIONE", ex.Message, "OK");
            }
        }
    }
}
