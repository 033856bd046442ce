/*
 * Lets the user pick a departure or arrival node from a searchable list and stores the choice in
 * the carnet view model shared through VariabiliGlobali. The constructor picks the mode from
 * tipoNodo, starts loading that mode's node list, and binds the search bar and list to that mode's
 * filter text and filtered list. Selecting a row writes the node to NodoPartenza or NodoArrivo,
 * clears the state that depends on it, and pops the page. Tapping a row's image opens the stop's
 * coordinates in a map.
 */
using System;
using Xamarin.Forms;
using Xamarin.Forms.Xaml;
using RennoRo.Base;
using Acr.UserDialogs;
using Xamarin.Essentials;

namespace RennoRo.View
{
    [XamlCompilation(XamlCompilationOptions.Compile)]
    public partial class RicercaNodiCarnetPage : RennoRo.Base.BasePage
    {
        /// <summary>
        /// Set once in the constructor and read again on selection to decide which view-model node
        /// to set.
        /// </summary>
        RennoRo.Models.MyNodo.TipoNodo tipoNodo;

        public RicercaNodiCarnetPage(RennoRo.Models.MyNodo.TipoNodo tipoNodo)
        {
            InitializeComponent();
            this.tipoNodo = tipoNodo;

            // The page binds to the global view-model instance, so the filters, lists and chosen
            // node outlive this page once it is popped.
            this.BindingContext = VariabiliGlobali.CarnetViaggiViewModelGlobal;

            ListViewNodi.ItemsSource = null;

            if (tipoNodo == Models.MyNodo.TipoNodo.Partenza)
            {
                this.Title = "Seleziona nodo partenza";
                // GetNodiPartenza is async void, so the constructor sets the bindings below
                // without waiting for the load; the list fills when the view model updates
                // ListaNodiPartenzaFiltrata.
                GetNodiPartenza();

                searchBar.SetBinding(SearchBar.TextProperty, new Binding("FiltroRicercaNodiPartenza"));
                ListViewNodi.SetBinding(ListView.ItemsSourceProperty, new Binding("ListaNodiPartenzaFiltrata"));
            }
            else
            {
                this.Title = "Seleziona nodo arrivo";
                GetNodiArrivoByPartenza();

                searchBar.SetBinding(SearchBar.TextProperty, new Binding("FiltroRicercaNodiArrivo"));
                ListViewNodi.SetBinding(ListView.ItemsSourceProperty, new Binding("ListaNodiArrivoFiltrata"));
            }
        }

        protected override void OnAppearing()
        {
            base.OnAppearing();

            searchBar.Focus();
            // The handler is attached here and detached in OnDisappearing, so appearing repeatedly
            // never leaves more than one subscription.
            ListViewNodi.ItemSelected += OnNodoSelezionato;
        }

        protected override void OnDisappearing()
        {
            base.OnDisappearing();

            ListViewNodi.ItemSelected -= OnNodoSelezionato;
        }

        /// <summary>
        /// Clears the filter and list, then loads while a loading dialog shows; the using block
        /// closes the dialog when the await finishes or throws. Being async void, nothing reaches
        /// the caller, so the catch alert is the only error handling and finally resets IsBusy.
        /// </summary>
        async void GetNodiPartenza()
        {
            
            try
            {
                
                VariabiliGlobali.CarnetViaggiViewModelGlobal.FiltroRicercaNodiPartenza = "";
                VariabiliGlobali.CarnetViaggiViewModelGlobal.ResettaListaNodiPartenza();

                using (UserDialogs.Instance.Loading("Recupero info in corso...", null, null, true))
                {
                    IsBusy = true;

                    await VariabiliGlobali.CarnetViaggiViewModelGlobal.RecuperaListaNodiPartenza();
                }
            }
            catch (Exception ex)
            {
                await DisplayAlert("Attenzione!", ex.Message, "OK");
            }
            finally
            {
                IsBusy = false;
            }
        }

        /// <summary>
        /// Same sequence as GetNodiPartenza, applied to the arrival filter and list.
        /// </summary>
        async void GetNodiArrivoByPartenza()
        {
           
            try
            {
                VariabiliGlobali.CarnetViaggiViewModelGlobal.FiltroRicercaNodiArrivo = "";
                VariabiliGlobali.CarnetViaggiViewModelGlobal.ResettaListaNodiArrivo();

                using (UserDialogs.Instance.Loading("Recupero info in corso...", null, null, true))
                {
                    IsBusy = true;

                    await VariabiliGlobali.CarnetViaggiViewModelGlobal.GetNodiArrivoByPartenza();
                }
            }
            catch (Exception ex)
            {
                await DisplayAlert("Attenzione!", ex.Message, "OK");
            }
            finally
            {
                IsBusy = false;
            }
        }
        async void OnNodoSelezionato(object sender, SelectedItemChangedEventArgs e)
        {
            // Clearing SelectedItem below raises ItemSelected again with null; this return ignores
            // that second event.
            if (e.SelectedItem == null)
                return;

            // The as cast gives null if the row is not a MyNodo.
            RennoRo.Models.MyNodo nodoSelezionato = e.SelectedItem as RennoRo.Models.MyNodo;

            //in questo modo faccio uscire El'elemento selezionato dopo chiusura pagina
            //il BeginInvokeOnMainThread e'una workaround per limite piattaforma ios
            if(Xamarin.Forms.Device.RuntimePlatform.ToLower() =="android")
            {
                ((ListView)sender).SelectedItem = null;
            }
            else
            {
                // Outside Android the reset is queued on the main thread instead of running inside
                // the handler.
                Xamarin.Forms.Device.BeginInvokeOnMainThread(() =>
                {
                    ((ListView)sender).SelectedItem = null;
                });
            }

            if (tipoNodo == Models.MyNodo.TipoNodo.Partenza)
            {
                
                // A new departure makes the previous arrival and line meaningless, so both are
                // reinitialised and the purchasable titles list is reset.
                VariabiliGlobali.CarnetViaggiViewModelGlobal.NodoPartenza = nodoSelezionato;
                
                //ripulisco vecchi dati per nuovo giro su carnet
                VariabiliGlobali.CarnetViaggiViewModelGlobal.NodoArrivo.Init();                
                VariabiliGlobali.CarnetViaggiViewModelGlobal.NodoLinea.Init();

                //resetto lista clienti, dove il valore prezzo viene recuperato non piu dai pass ma tramite i singoli viaggi (per cui va visualizzato linea)
                VariabiliGlobali.CarnetViaggiViewModelGlobal.ResettaListaTitoliAcquistabili();
            }
            else
            {
                // Changing only the arrival keeps the departure but still invalidates the line and
                // the titles list.
                VariabiliGlobali.CarnetViaggiViewModelGlobal.NodoArrivo = nodoSelezionato;
                
                //ripulisci
                VariabiliGlobali.CarnetViaggiViewModelGlobal.NodoLinea.Init();

                VariabiliGlobali.CarnetViaggiViewModelGlobal.ResettaListaTitoliAcquistabili();                
            }

            // Pops only when the stack has at least one page.
            if (Navigation.NavigationStack.Count > 0)
            {
                await Navigation.PopAsync();
            }
        }

        /// <summary>
        /// Shows any failure as an alert and returns true in every case, so the result does not
        /// tell success from failure.
        /// </summary>
        async System.Threading.Tasks.Task<bool> CaricaListaCarnetPrenotabili()
        {
            
            try
            {
                IsBusy = true;

                await VariabiliGlobali.CarnetViaggiViewModelGlobal.RecuperaListaCarnetAcquistabili();
            }
            catch (Exception ex)
            {
                await DisplayAlert("Attenzione!", ex.Message, "OK");
            }
            finally
            {
                IsBusy = false;
            }

            return true;
        }

        /// <summary>
        /// Same pattern as CaricaListaCarnetPrenotabili, for the list of lines.
        /// </summary>
        async System.Threading.Tasks.Task<bool> CaricaListaLinee()
        {
            
            try
            {
                IsBusy = true;
                await VariabiliGlobali.CarnetViaggiViewModelGlobal.RecuperaListalinee();
            }
            catch (Exception ex)
            {
                await DisplayAlert("Attenzione!", ex.Message, "OK");
            }
            finally
            {
                IsBusy = false;
            }

            return true;
        }

        private async void VisualizzaFermataSuMappa(object sender, System.EventArgs args)
        {
            // The sender is the tapped Image; its BindingContext is the node of that row.
            RennoRo.Models.MyNodo fermataSelezionata = (sender as Image).BindingContext as RennoRo.Models.MyNodo;

            // Both coordinates must be strictly positive; a zero or negative value is treated as
            // unknown and only a toast is shown.
            if (fermataSelezionata.Lat > 0 && fermataSelezionata.Lon > 0)
            {
                //android non va se viene passato il valore come 41,101010 (ossia con virgola)
                //posso farlo con una variabile e passando il value.ToString() della variabile

                string latLon = fermataSelezionata.Lat.ToString().Replace(',', '.') +
                    "," +
                    fermataSelezionata.Lon.ToString().Replace(',', '.');


                // ToString uses the current culture, so with comma decimals 41.5 becomes "41,5";
                // the Replace turns it into "41.5", giving e.g. "41.5,12.3", where the only comma
                // left separates latitude from longitude.
                string mapUrl = "";

                // The platform name is lowercased before matching; any other platform leaves
                // mapUrl empty and nothing is opened.
                switch (Xamarin.Forms.Device.RuntimePlatform.ToLower())
                {
                    case "windows":
                    case "uwp":

                        // Only the Bing Maps URL also passes DescNodo as the query text.
                        mapUrl = $"bingmaps:?cp={latLon}&q={fermataSelezionata.DescNodo}";
                        break;

                    case "android":

                        mapUrl = $"http://maps.google.com/?q={latLon}";
                        break;

                    case "ios":
                        mapUrl = $"http://maps.apple.com/maps?q={latLon}";
                        break;
                }

                if (mapUrl.Length > 0)
                {
                    // Opens the URL through Xamarin.Essentials Browser in system-preferred mode.
                    await Xamarin.Essentials.Browser.OpenAsync(new Uri(mapUrl), Xamarin.Essentials.BrowserLaunchMode.SystemPreferred);
                }
            }
            else
            {
                UserDialogs.Instance.Toast(new ToastConfig("Posizione non disponibile per questa fermata!!"));
            } 
        }
    }
}
