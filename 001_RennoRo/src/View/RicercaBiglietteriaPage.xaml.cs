/*
 * Shows a searchable list of MyBiglietteria entries and opens the tapped entry's coordinates in
 * the platform's maps app. The constructor starts loading the full list through the view model
 * without waiting for it. When the list arrives, the filtered list starts out equal to it. Each
 * time the page appears, the search bar is bound to FiltroComuneBiglietterie and the list view to
 * ListaBiglietterieFiltrata, so the filtering itself happens in the view model. The selection
 * handler is attached on appearing and detached on disappearing, so it is never subscribed twice.
 */
using Acr.UserDialogs;
using RennoRo.Base;
using RennoRo.Models;
using RennoRo.ViewModels;
using System;
using Xamarin.Essentials;
using Xamarin.Forms;
using Xamarin.Forms.Xaml;

namespace RennoRo.View
{
    public partial class RicercaBiglietteriaPage : BasePage
    {
        RicercaBiglietterieViewModel ViewModel;

        public RicercaBiglietteriaPage()
        {
            // The view model must exist before GetBiglietterie writes into it; since that method
            // is async void, the constructor returns before the list has loaded.
            ViewModel = new RicercaBiglietterieViewModel();
            InitializeComponent();
            GetBiglietterie();
        }
        protected override void OnAppearing()
        {
            base.OnAppearing();
            BindingContext = ViewModel;
            searchBar.SetBinding(SearchBar.TextProperty, new Binding("FiltroComuneBiglietterie"));
            ListViewBiglietterie.SetBinding(ItemsView<Cell>.ItemsSourceProperty, new Binding("ListaBiglietterieFiltrata"));
            ListViewBiglietterie.ItemSelected += OnBiglietteriaSelezionata;
        }
        protected override void OnDisappearing()
        {
            base.OnDisappearing();
            ListViewBiglietterie.ItemSelected -= OnBiglietteriaSelezionata;
        }

        #region Private Methods
        private async void GetBiglietterie()
        {
            try
            {
                // Disposing the loading dialog at the end of the using block closes it whether the
                // fetch succeeds or throws.
                using (UserDialogs.Instance.Loading("Recupero info in corso..."))
                {
                    IsBusy = true;
                    ViewModel.ListaBiglietterieCompleta = await ViewModel.RecuperaListaBiglietterie();
                    // A null result leaves the filtered list as it was.
                    if (ViewModel.ListaBiglietterieCompleta != null)
                    {
                        ViewModel.ListaBiglietterieFiltrata = ViewModel.ListaBiglietterieCompleta;
                    }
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

        private async void OnBiglietteriaSelezionata(object sender, EventArgs e)
        {
            ListView listViewSender = sender as ListView;
            if (listViewSender.SelectedItem != null)
            {
                MyBiglietteria biglietteriaSel = listViewSender.SelectedItem as MyBiglietteria;
                // Clearing SelectedItem lets the same row be tapped again; it raises ItemSelected
                // with null, which the check above ignores.
                if (Device.RuntimePlatform.ToLower() != "android")
                {
                    Device.BeginInvokeOnMainThread(() =>
                    {
                        listViewSender.SelectedItem = null;
                    });
                }
                else
                {
                    listViewSender.SelectedItem = null;
                }

                // A zero or negative value for either coordinate counts as no position.
                if((biglietteriaSel.Latitudine > 0) && (biglietteriaSel.Longitudine > 0))
                {
                    // ToString follows the current culture, so 45,07 becomes 45.07 and the query
                    // reads like "45.07,7.68".
                    String latlon = $"{biglietteriaSel.Latitudine.ToString().Replace(',', '.')},{biglietteriaSel.Longitudine.ToString().Replace(',', '.')}";

                    string url = "";
                    switch (Device.RuntimePlatform.ToLower())
                    {
                        case "windows":
                        case "uwp":
                            url = $"bingmaps:?cp={latlon}&q={biglietteriaSel.Descrizione}";
                            break;
                        case "android":
                            url = $"http://maps.google.com/?q={latlon}";
                            break;
                        case "ios":
                            url = $"http://maps.apple.com/maps?q={latlon}";
                            break;
                    }
                    // Platforms not matched above leave url empty, and nothing is opened.
                    if (!string.IsNullOrWhiteSpace(url))
                    {
                        await Browser.OpenAsync(new Uri(url));
                    }
                }
                else
                {
                    UserDialogs.Instance.Toast(new ToastConfig("Posizione non disponibile per questa biglietteria!!"));
                }
            }
        }
        #endregion
    }
}
