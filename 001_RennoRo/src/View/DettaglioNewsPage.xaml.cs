using RennoRo.Models;
using System;
using Xamarin.Essentials;
using Xamarin.Forms;
using Xamarin.Forms.Xaml;

namespace RennoRo.View
{
    [XamlCompilation(XamlCompilationOptions.Compile)]
    public partial class DettaglioNewsPage : ContentPage
    {
        MyNews oMyNews;

        public DettaglioNewsPage(MyNews oNews)
        {
            InitializeComponent();

            oMyNews = oNews;
            oMyNews.setSourceHtml();

            this.BindingContext = oMyNews;
        }

        // Quando la pagina dettaglio news viene caricata allora sottoscrivi gli eventi navigating e navigated
        protected override void OnAppearing()
        {
            base.OnAppearing();

            // Paired with the removal in OnDisappearing, so returning to the page never attaches
            // the handlers twice and one tap never opens the browser twice.
            WebViewNews.Navigating += WebViewNews_Navigating;
            WebViewNews.Navigated += WebViewNews_Navigated;
        }

        // Quando la pagina dettaglio news viene disattivata allora disattiva gli eventi navigating e navigated
        protected override void OnDisappearing()
        {
            base.OnDisappearing();

            WebViewNews.Navigating -= WebViewNews_Navigating;
            WebViewNews.Navigated -= WebViewNews_Navigated;
        }

        // Evento che si attiva quando si deve aprire un nuovo link, apre il browser per lasciare l'apertura all'applicazione proprietaria del sito
        private async void WebViewNews_Navigating(object sender, WebNavigatingEventArgs e)
        {
            // Cancel must be set before the first await, because the handler returns to the
            // WebView there; every navigation is stopped, so links never load in the page.
            e.Cancel = true; // la pagina intercetta la modifica del browser e si riapre l'url dopo il tempo specificato, cosi fermiamo l'evento

            try
            {
                await Browser.OpenAsync(e.Url, BrowserLaunchMode.SystemPreferred);
            }
            catch (Exception ex)
            {
                await DisplayAlert("Attenzione!", ex.Message, "OK");
            }
        }

        // evento navigated
        private void WebViewNews_Navigated(object sender, WebNavigatedEventArgs e)
        {
        }
    }
}
