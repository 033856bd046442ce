/*
 * Lets the user pick a departure or destination stop for a trip search and writes it into the
 * shared view model RicercaViaggioViewModelGlobal. The constructor binds the page to that view
 * model, clears the matching search filter and list, and starts the load. When a selection leaves
 * both nodes with a positive Id, the trip dates are reset and the purchasable tickets, then the
 * bookable dates, are reloaded under a single loading dialog. The page is popped only after that
 * reload finishes. The map icon handler turns the stop's coordinates into a platform map link.
 */
using RennoRo.Base;
using RennoRo.Models;
using static RennoRo.Models.MyNodo;
using RennoRo.ViewModels;
using System;
using Xamarin.Forms;
using Xamarin.Forms.Xaml;

namespace RennoRo.View
{
    public partial class RicercaNodiViaggioPage : BasePage
    {
        #region Private Variables
        /// <summary>
        /// Set once in the constructor; it decides the filter and list bindings and whether a
        /// selection sets NodoPartenza or NodoArrivo.
        /// </summary>
        TipoNodo tipoNodo;
        #endregion

        #region Constructors
        public RicercaNodiViaggioPage(TipoNodo tipoNodo)
        {
            InitializeComponent();
            this.tipoNodo = tipoNodo;
            // Unlike the timetable page, the context is set here, before the bindings below are
            // created.
            this.BindingContext = VariabiliGlobali.RicercaViaggioViewModelGlobal;
            this.ListViewNodi.ItemsSource = null;

            if (tipoNodo == TipoNodo.Partenza)
            {
                this.Title = "Seleziona la partenza";

                // Not awaited, so the constructor finishes and binds while the reset and load
                // continue.
                GetNodiPartenza();

                //Busind del DataContext dopo che carico da DB i nodi
                searchBar.SetBinding(SearchBar.TextProperty, nameof(RicercaViaggioViewModel.FiltroRicercaNodiPartenza));

                //Binding Viewlist
                ListViewNodi.SetBinding(ListView.ItemsSourceProperty, $"{nameof(RicercaViaggioViewModel.ListaNodiPartenzaFiltrata)}");
            }
            else
            {
                this.Title = "Seleziona la destinazione";

                GetNodiArrivoByPartenza();

                //Busind del DataContext dopo che carico da DB i nodi
                searchBar.SetBinding(SearchBar.TextProperty, nameof(RicercaViaggioViewModel.FiltroRicercaNodiArrivo));

                //Binding Viewlist
                ListViewNodi.SetBinding(ListView.ItemsSourceProperty, $"{nameof(RicercaViaggioViewModel.ListaNodiArrivoFiltrata)}");
            }
        }
        #endregion

        #region EventHandler PageLifeCyclePage
        /// <summary>
        /// Attiva eventi di Selezione Nodo in base al tipo di Nodo
        /// </summary>
        protected override void OnAppearing()
        {
            base.OnAppearing();

            ///Sposto il focus sulla textbox che poi attiva l'evento che mostra la lista dei nodi  
            searchBar.Focus();

            this.ListViewNodi.ItemSelected += OnNodoSelezionato;
        }

        /// <summary>
        /// Disattiva eventi di Selezione Nodo
        /// </summary>
        protected override void OnDisappearing()
        {
            base.OnDisappearing();
            ListViewNodi.ItemSelected -= OnNodoSelezionato;
        }
        #endregion

        #region Methods
        /// <summary>
        /// Recupera da SQLLite la Lista di Nodi di Partenza
        /// </summary>
        private async void GetNodiPartenza()
        {
            try
            {
                // The search bar text is bound to this property, so clearing it starts each visit
                // with an empty search.
                VariabiliGlobali.RicercaViaggioViewModelGlobal.FiltroRicercaNodiPartenza = "";

                // The old list is reset before the loading dialog opens, so results from an
                // earlier visit are not shown during the reload.
                VariabiliGlobali.RicercaViaggioViewModelGlobal.ResettaListaNodiPartenza();
                using (Acr.UserDialogs.UserDialogs.Instance.Loading("Recupero info in corso...", null, null, true))
                {
                    this.IsBusy = true;
                    // The view model fills its own lists, and no value is read back here.
                    await VariabiliGlobali.RicercaViaggioViewModelGlobal.RecuperaListaNodiPartenza();
                }
            }
            catch (Exception e)
            {
                await DisplayAlert("Attenzione!", e.Message, "OK");
            }
            finally
            {
                this.IsBusy = false;
            }
        }

        /// <summary>
        /// Recupera da SQLLite la Lista di Nodi di Arrivo filtrati per Partenza
        /// </summary>
        private async void GetNodiArrivoByPartenza()
        {
            try
            {
                VariabiliGlobali.RicercaViaggioViewModelGlobal.FiltroRicercaNodiArrivo = "";

                VariabiliGlobali.RicercaViaggioViewModelGlobal.ResettaListaNodiArrivo();
                using (Acr.UserDialogs.UserDialogs.Instance.Loading("Recupero info in corso...", null, null, true))
                {
                    this.IsBusy = true;
                    await VariabiliGlobali.RicercaViaggioViewModelGlobal.GetNodiArrivoByPartenza();
                }
            }
            catch (Exception e)
            {
                await DisplayAlert("Attenzione!", e.Message, "OK");
            }
            finally
            {
                this.IsBusy = false;
            }
        }
        #endregion

        #region EventHandler for Clicked Event
        /// <summary>
        /// Handler del click su un Nodo della lista.
        /// </summary>
        /// <param name="sender"></param>
        /// <param name="e"></param>
        private async void OnNodoSelezionato(object sender, SelectedItemChangedEventArgs e)
        {
            ///Seleziono l'item nella lista
            if (e.SelectedItem != null)
            {
                var apoNodo = e.SelectedItem as MyNodo;

                // Clearing the selection raises ItemSelected again with a null item, which the
                // check above ignores. Android clears at once, while other platforms queue the
                // reset on the main thread.
                if (Device.RuntimePlatform.ToLower() == "android")
                    (sender as ListView).SelectedItem = null;
                else
                    Device.BeginInvokeOnMainThread(() =>
                    {
                        (sender as ListView).SelectedItem = null;
                    });

                if (tipoNodo == TipoNodo.Partenza)
                {
                    VariabiliGlobali.RicercaViaggioViewModelGlobal.NodoPartenza = apoNodo;
                    // Choosing a departure always resets the destination, even when the two
                    // differ.
                    VariabiliGlobali.RicercaViaggioViewModelGlobal.NodoArrivo.Init();
                }
                else
                {
                    VariabiliGlobali.RicercaViaggioViewModelGlobal.NodoArrivo = apoNodo;
                }

                // The reload runs only when both nodes have a positive Id.
                if (VariabiliGlobali.RicercaViaggioViewModelGlobal.NodoPartenza.Id > 0 && VariabiliGlobali.RicercaViaggioViewModelGlobal.NodoArrivo.Id > 0)
                {
                    // Both outward and return dates go back to DateTime.MinValue, because the
                    // bookable dates are reloaded below.
                    VariabiliGlobali.RicercaViaggioViewModelGlobal.CorsaAndata.DataViaggio = DateTime.MinValue;
                    VariabiliGlobali.RicercaViaggioViewModelGlobal.CorsaRitorno.DataViaggio = DateTime.MinValue;

                    using (Acr.UserDialogs.UserDialogs.Instance.Loading("Recupero info in corso...", null, null, true))
                    {
                        // Ticket titles load before dates. Each method catches its own errors, so
                        // a failed first call does not skip the second, and the dialog still
                        // closes.
                        await CaricaListaTitoliPrenotabili();
                        await CaricaListaDatePrenotabili();
                    }
                }

                // The pop is awaited and runs after any reload, so the page stays open until the
                // lists are ready.
                if (Navigation.NavigationStack.Count > 0)
                    await Navigation.PopAsync();

            }
        }

        /// <summary>
        /// Aggiorna Date prenotabili
        /// </summary>
        /// <returns></returns>
        private async System.Threading.Tasks.Task<bool> CaricaListaDatePrenotabili()
        {
            try
            {
                this.IsBusy = true;
                await VariabiliGlobali.RicercaViaggioViewModelGlobal.RecuperaListaDatePrenotabiliAndata();

                // Return-trip dates load only when a round trip is chosen.
                if (VariabiliGlobali.RicercaViaggioViewModelGlobal.AndataERitorno)
                    await VariabiliGlobali.RicercaViaggioViewModelGlobal.RecuperaListaDatePrenotabiliRitorno();
            }
            catch (Exception e)
            {
                await DisplayAlert("Attenzione!", e.Message, "OK");
            }
            finally
            {
                this.IsBusy = false;
            }
            // True is returned even after a failure shown in the alert, so the result does not
            // signal success.
            return true;
        }

        /// <summary>
        /// Aggiorna lista di titoli che sono acquistabili
        /// </summary>
        /// <returns></returns>
        private async System.Threading.Tasks.Task<bool> CaricaListaTitoliPrenotabili()
        {
            try
            {
                this.IsBusy = true;
                await VariabiliGlobali.RicercaViaggioViewModelGlobal.RecuperaListaTitoliAcquistabili();
            }
            catch (Exception e)
            {
                await DisplayAlert("Attenzione!", e.Message, "OK");
            }
            finally
            {
                this.IsBusy = false;
            }
            return true;
        }

        /// <summary>
        /// Richiama navigatore esterno per mostrare la posizione su mappa delle fermate
        /// </summary>
        /// <param name="sender"></param>
        /// <param name="args"></param>
        private async void VisualizzaFermataSuMappa(object sender, EventArgs args)
        {
            // The sender is the row's Image, whose BindingContext is that row's MyNodo.
            MyNodo apoNodo = (sender as Image).BindingContext as MyNodo;
            // A null, zero or negative Lat or Lon makes this false, which shows the toast.
            if (apoNodo.Lat > 0 && apoNodo.Lon > 0)
            {
                // Culture-formatted decimals may use a comma, so it is replaced with a dot. For
                // example, 45,1 and 7,6 give "45.1,7.6".
                string apoPosizioneFermata = apoNodo.Lat.Value.ToString().Replace(',', '.') + "," + apoNodo.Lon.Value.ToString().Replace(',', '.');
                var uri = "";
                switch (Device.RuntimePlatform.ToLower())
                {
                    case "windows":
                    case "uwp":
                        uri = $"bingmaps:?cp={apoPosizioneFermata}&q={apoNodo.DescNodo}";
                        break;
                    case "android":
                        uri = $"http://maps.google.com/?q={apoPosizioneFermata}";  //google maps
                        break;
                    case "ios":
                        uri = $"http://maps.apple.com/maps?q={apoPosizioneFermata}";
                        break;
                    default:
                        break;
                }
                // Platforms outside the switch leave uri empty, so nothing opens.
                if (uri.Length > 0)
                {
                    Uri uriBrowser = new Uri(uri);
                    await Xamarin.Essentials.Browser.OpenAsync(uriBrowser);
                }
            }
            else
            {
                Acr.UserDialogs.UserDialogs.Instance.Toast(new Acr.UserDialogs.ToastConfig("Posizione non disponibile per questa fermata!!"));
            }
        }
        #endregion
    }
}
