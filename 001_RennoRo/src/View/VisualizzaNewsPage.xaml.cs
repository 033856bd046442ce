/*
 * Loads a news list into a bound view model while a loading dialog is shown, and opens a detail
 * page for the tapped item. The selection handler is attached only while the page is visible.
 */
using System;
using Xamarin.Forms;
using RennoRo.ViewModels;
using RennoRo.Base;
using Acr.UserDialogs;

namespace RennoRo.View
{
    public partial class VisualizzaNewsPage : BasePage
    {
        VisualizzaNewsViewModel ViewModel;

        public VisualizzaNewsPage()
        {
            InitializeComponent();

            ViewModel = new VisualizzaNewsViewModel();

            BindingContext = ViewModel;

            // Load is async void, so the constructor returns before the news arrive, and a failure
            // appears as an alert instead of an exception.
            Load();
        }

        protected override void OnAppearing()
        {
            base.OnAppearing();


            // Paired with the removal in OnDisappearing, this keeps the handler from being
            // attached twice when the page reappears.
            ListViewNews.ItemSelected += OnItemSelected;
        }

        protected override void OnDisappearing()
        {
            base.OnDisappearing();

            ListViewNews.ItemSelected -= OnItemSelected;
        }

        private async void Load()
        {
            try
            {
                // The dialog is disposed when this block exits, so it is already hidden before any
                // error alert is shown.
                using (UserDialogs.Instance.Loading("Recupero news in corso...", null, null, true))
                {
                    IsBusy = true;

                    await ViewModel.RecuperaListaNews();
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

        void OnItemSelected(object sender, EventArgs e)
        {
            var oListaNews = (ListView)sender;

            // Resetting SelectedItem to null below raises ItemSelected again, and this check
            // ignores that second event.
            if (oListaNews.SelectedItem != null)
            {
                var newsSelezionata = ((Models.MyNews)oListaNews.SelectedItem);

                Navigation.PushAsync(new DettaglioNewsPage(newsSelezionata));

                //Ho sollevato la selezione manuale solo per Android visto il comportamento di doppio tap.
                if (Device.RuntimePlatform.ToLower() == "android")
                    oListaNews.SelectedItem = null;
                else
                    Device.BeginInvokeOnMainThread(() => oListaNews.SelectedItem = null);
            }
        }
    }
}
