/*
 * Lets the user pick a line for a carnet through a shared global view model. The constructor binds
 * the search bar text and the list source to that view model's filter and filtered list, then
 * starts loading the lines. Picking an entry stores it on the view model, clears the list of
 * purchasable titles and goes back to the previous page.
 */
using System;
using RennoRo.Base;
using RennoRo.Models;
using Acr.UserDialogs;
using Xamarin.Forms;
using Xamarin.Forms.Xaml;

namespace RennoRo.View
{
    [XamlCompilation(XamlCompilationOptions.Compile)]
    public partial class RicercaLineeCarnetPage : BasePage
    {
        public RicercaLineeCarnetPage()
        {
            InitializeComponent();

            this.BindingContext = VariabiliGlobali.CarnetViaggiViewModelGlobal;

            this.ListViewNodi.ItemsSource = null;

            Title = "Seleziona la linea";

            // This call is async void, so the constructor does not wait for it; the loaded lines
            // reach the list through the binding set below.
            GetNodiLinee();

            searchBar.SetBinding(SearchBar.TextProperty, "FiltroRicercaNodiLineeCarnet");

            ListViewNodi.SetBinding(ListView.ItemsSourceProperty, "ListaNodiLineeCarnetFiltrata");
        }

        #region OVERRIDE METODI
        protected override void OnAppearing()
        {
            base.OnAppearing();

            searchBar.Focus();

            // Subscribed here and removed in OnDisappearing so that coming back to the page does
            // not add a second handler.
            ListViewNodi.ItemSelected += OnNodoSelezionato;
        }

        protected override void OnDisappearing()
        {
            base.OnDisappearing();

            ListViewNodi.ItemSelected -= OnNodoSelezionato;
        }
        #endregion

        private async void GetNodiLinee()
        {
            try
            {
                // Clearing the filter and the list first keeps an earlier search from showing
                // while the new fetch runs.
                VariabiliGlobali.CarnetViaggiViewModelGlobal.FiltroRicercaNodiLineeCarnet = "";

                VariabiliGlobali.CarnetViaggiViewModelGlobal.ResettaListaNodiLineeCarnet();

                // The loading dialog closes when the using block ends, even if the fetch throws.
                using (UserDialogs.Instance.Loading("Recupero info in corso...", null, null, true))
                {
                    IsBusy = true;
                    await VariabiliGlobali.CarnetViaggiViewModelGlobal.RecuperaListalinee();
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

        private async void OnNodoSelezionato(object sender, SelectedItemChangedEventArgs e)
        {
            if (e.SelectedItem != null)
            {
                MyLinea localSelectedItem = e.SelectedItem as MyLinea;
                // Clearing the selection lets the same row be tapped again; on other platforms
                // this is done later on the main thread.
                if (Device.RuntimePlatform.ToLower() == "android")
                {
                    ((ListView)sender).SelectedItem = null;
                }
                else
                {
                    Device.BeginInvokeOnMainThread(() => ((ListView)sender).SelectedItem = null);
                }

                VariabiliGlobali.CarnetViaggiViewModelGlobal.NodoLinea = localSelectedItem;

                VariabiliGlobali.CarnetViaggiViewModelGlobal.ResettaListaTitoliAcquistabili();

                // Pops only when there is a page on the navigation stack.
                if (Navigation.NavigationStack.Count > 0)
                {
                    await Navigation.PopAsync();
                }
            }
        }
    }
}
