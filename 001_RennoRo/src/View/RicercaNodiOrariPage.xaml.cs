/*
 * Lets the user pick a departure or arrival stop for the timetable search and stores the choice in
 * the shared view model held by VariabiliGlobali. The constructor starts loading the stop list and
 * binds the search bar and list to the departure or arrival properties that match tipoNodo. The
 * bindings resolve once OnAppearing sets the shared view model as BindingContext. Picking a row
 * writes NodoPartenza or NodoArrivo and pops the page, and the map icon opens the stop's
 * coordinates in the platform's map app.
 */
using System;
using RennoRo.Base;
using RennoRo.Models;
using static RennoRo.Models.MyNodo;
using RennoRo.ViewModels;
using System.Collections.Generic;
using Xamarin.Forms;
using Xamarin.Forms.Xaml;

namespace RennoRo.View
{
    public partial class RicercaNodiOrariPage : BasePage
    {
        #region Private Variables
        /// <summary>
        /// Fixed at construction; it selects which list and filter the page binds to and which view
        /// model node a selection overwrites.
        /// </summary>
        TipoNodo tipoNodo;
        #endregion

        #region Constructors
        public RicercaNodiOrariPage(TipoNodo tipoNodo)
        {
            InitializeComponent();
            this.tipoNodo = tipoNodo;

            // Any value other than Partenza is treated as an arrival search.
            if (tipoNodo == TipoNodo.Partenza)
            {
                this.Title = "Seleziona la partenza";

                // This async void call is not awaited, so the bindings below are set while the
                // load may still be running.
                GetNodiPartenza();

                //Busind del DataContext dopo che carico da DB i nodi
                searchBar.SetBinding(SearchBar.TextProperty, nameof(RicercaOrariViewModel.FiltroRicercaNodiPartenza));

                //Binding Viewlist
                ListViewNodi.SetBinding(ListView.ItemsSourceProperty, $"{nameof(RicercaOrariViewModel.ListaNodiPartenzaFiltrata)}");
            }
            else
            {
                this.Title = "Seleziona l'arrivo";

                GetNodiArrivoByPartenza();

                //Busind del DataContext dopo che carico da DB i nodi
                searchBar.SetBinding(SearchBar.TextProperty, nameof(RicercaOrariViewModel.FiltroRicercaNodiArrivo));

                //Binding Viewlist
                ListViewNodi.SetBinding(ListView.ItemsSourceProperty, $"{nameof(RicercaOrariViewModel.ListaNodiArrivoFiltrata)}");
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
            // The constructor bindings are path-only, so they attach to the shared view model here
            // each time the page appears.
            this.BindingContext = VariabiliGlobali.RicercaOrariViewModelGlobal;
            // Paired with the removal in OnDisappearing, so the handler is attached only once when
            // the page reappears.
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
                // The using block closes the loading dialog even when the awaited call throws.
                using (Acr.UserDialogs.UserDialogs.Instance.Loading("Recupero info in corso...", null, null, true))
                {
                    this.IsBusy = true;
                    var apoLista = await VariabiliGlobali.RicercaOrariViewModelGlobal.RecuperaListaNodiPartenza();
                    VariabiliGlobali.RicercaOrariViewModelGlobal.ListaNodiPartenzaCompleta = apoLista;
                    // A null result is still stored as the complete list, but the filtered list
                    // shown on screen keeps its previous contents.
                    if (VariabiliGlobali.RicercaOrariViewModelGlobal.ListaNodiPartenzaCompleta != null)
                        VariabiliGlobali.RicercaOrariViewModelGlobal.ListaNodiPartenzaFiltrata = VariabiliGlobali.RicercaOrariViewModelGlobal.ListaNodiPartenzaCompleta;
                }
            }
            catch (Exception e)
            {
                // Any failure is shown as an alert with the exception message, and the finally
                // block still clears IsBusy.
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
                using (Acr.UserDialogs.UserDialogs.Instance.Loading("Recupero info in corso...", null, null, true))
                {
                    this.IsBusy = true;
                    var apoLista = await VariabiliGlobali.RicercaOrariViewModelGlobal.GetNodiArrivoByPartenza();
                    VariabiliGlobali.RicercaOrariViewModelGlobal.ListaNodiArrivoCompleta = apoLista;
                    if (VariabiliGlobali.RicercaOrariViewModelGlobal.ListaNodiArrivoCompleta != null)
                        VariabiliGlobali.RicercaOrariViewModelGlobal.ListaNodiArrivoFiltrata = VariabiliGlobali.RicercaOrariViewModelGlobal.ListaNodiArrivoCompleta;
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
        private void OnNodoSelezionato(object sender, EventArgs e)
        {
            ListView listViewSender = sender as ListView;

            // Setting SelectedItem to null below raises ItemSelected again with no item, and this
            // check makes that second call do nothing.
            if (listViewSender.SelectedItem != null)
            {
                // Read before the selection is cleared, so the chosen node is not lost.
                var apoNodo = listViewSender.SelectedItem as MyNodo;

                // Android clears the highlight at once, while other platforms queue the reset on
                // the main thread.
                if (Device.RuntimePlatform.ToLower() == "android")
                    listViewSender.SelectedItem = null;
                else
                    Device.BeginInvokeOnMainThread(() =>
                    {
                        listViewSender.SelectedItem = null;
                    });

                if (tipoNodo == TipoNodo.Partenza)
                {
                    VariabiliGlobali.RicercaOrariViewModelGlobal.NodoPartenza = apoNodo;

                    ///Azzero la destinazione se partenza e destinazione coincidono
                    if (String.Compare(VariabiliGlobali.RicercaOrariViewModelGlobal.NodoPartenza.Descrizione, VariabiliGlobali.RicercaOrariViewModelGlobal.NodoArrivo.Descrizione, StringComparison.CurrentCultureIgnoreCase) == 0)
                    {
                        VariabiliGlobali.RicercaOrariViewModelGlobal.NodoArrivo.Init();
                    }
                }
                else
                {
                    VariabiliGlobali.RicercaOrariViewModelGlobal.NodoArrivo = apoNodo;
                }

                // The pop is not awaited, so the selection reset below runs straight away.
                this.Navigation.PopAsync();

                if (Device.RuntimePlatform.ToLower() == "android")
                    listViewSender.SelectedItem = null;
                else
                    Device.BeginInvokeOnMainThread(() =>
                    {
                        listViewSender.SelectedItem = null;
                    });
            }
        }

        /// <summary>
        /// Richiama navigatore esterno per mostrare la posizione su mappa delle fermate
        /// </summary>
        /// <param name="sender"></param>
        /// <param name="args"></param>
        private async void VisualizzaFermataSuMappa(object sender, EventArgs args)
        {
            MyNodo apoNodo = (sender as Image).BindingContext as MyNodo;
            // Lifted comparisons on the nullable Lat and Lon are false for null, so a stop with
            // missing, zero or negative coordinates gets the toast instead.
            if (apoNodo.Lat > 0 && apoNodo.Lon > 0)
            {
                // ToString follows the current culture, so a decimal comma is turned into a dot.
                // For example, 41,9 and 12,5 become "41.9,12.5".
                string apoPosizioneFermata = apoNodo.Lat.Value.ToString().Replace(',', '.') + "," + apoNodo.Lon.Value.ToString().Replace(',', '.');
                var uri = "";
                // Windows and UWP also pass DescNodo as the query. Any other platform name leaves
                // uri empty.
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
                // With an empty uri nothing opens and no message is shown.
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
    /// <summary>
    /// Pairs a Picker with a string-to-string dictionary.
    /// </summary>
    public class objPickerListaOrariLink
    {
        public Picker picker { get; set; }
        public Dictionary<string, string> dictionaryLineeLink { get; set; }
    }
}
