/*
 * Shows the promotions web page for the current booking in a WebView and turns certain links into
 * native navigation. The navigation handlers are attached in OnAppearing and detached in
 * OnDisappearing. IsBusy is set true when a load starts and false when it finishes. Login URLs
 * replace this page with a login page, the activation print URL opens in the system browser, and
 * carnet URLs replace this page with the carnet page.
 */
using RennoRo.Base;
using System;
using Xamarin.Forms;
using Xamarin.Forms.Xaml;
using Xamarin.Essentials;


namespace RennoRo.View
{
    [XamlCompilation(XamlCompilationOptions.Compile)]
    public partial class PromozioniPage : BasePage
    {
        #region Costruttore
        public PromozioniPage()
        {
            // InizializzaPagina reads ViewModel, so the view model must be assigned before that
            // call.
            BindingContext = ViewModel = new BaseViewModel();

            InitializeComponent();

            InizializzaPagina();
        }
        #endregion

        #region Proprietà
        private BaseViewModel ViewModel;
        #endregion

        #region Metodi  
        protected override void OnAppearing()
        {
            base.OnAppearing();
            webView.Navigating += OnNavigating;
            webView.Navigated += OnNavigated;
        }

        protected override void OnDisappearing()
        {
            base.OnDisappearing();
            webView.Navigating -= OnNavigating;
            webView.Navigated -= OnNavigated;
        }

        private void InizializzaPagina()
        {
            ViewModel.IsBusy = true;
            // The booking id goes in the idPrenotato query parameter; for id 42 the URL ends in
            // "?idPrenotato=42".
            webView.Source = VariabiliGlobali.ConfigurazioneApp.UrlPaginaPromozioni + "?idPrenotato=" + VariabiliGlobali.MyPrenotatoViewModelGlobal.MyPrenotato.Id; 
        }
        #endregion

        #region Gestori eventi
        public async void OnNavigating(object sender, WebNavigatingEventArgs e)
        {
            ViewModel.IsBusy = true;

            // Lowercasing makes the substring checks case-insensitive. A URL containing both
            // "login" and "carnetviaggi" takes the login branch with PageType.CarnetViaggi.
            string navigatedUrl = e.Url.ToLower();

            if (navigatedUrl.Contains("login"))
            {
                if (navigatedUrl.Contains("carnetviaggi"))
                {
                    await Navigation.PushAsync(new LoginSuccessivoPage(PageType.CarnetViaggi));
                }
                else
                {
                    await Navigation.PushAsync(new LoginSuccessivoPage(PageType.Promozioni));
                }

                // This page is removed after the push, so going back skips it.
                Navigation.RemovePage(this);
            }
            else if (navigatedUrl.Contains("stampadirettaattivazionepromozione"))
            {
                //non possiamo switchare l'url perchè disabilita il link stesso.
                webView.Source = VariabiliGlobali.ConfigurazioneApp.UrlPaginaPromozioni + "?idPrenotato=" + VariabiliGlobali.MyPrenotatoViewModelGlobal.MyPrenotato.Id;

                // The original-case URL is opened in the browser.
                await Browser.OpenAsync(e.Url, BrowserLaunchMode.SystemPreferred);
            }
            else if (navigatedUrl.Contains("carnetviaggi"))
            {
                await Navigation.PushAsync(new CarnetViaggiPage());
                Navigation.RemovePage(this);
            }
        }

        public async void OnNavigated(object sender, WebNavigatedEventArgs e)
        {
            ViewModel.IsBusy = false;

            // This branch always uses PageType.Promozioni.
            if (e.Url.ToLower().Contains("login"))
            {
                await Navigation.PushAsync(new LoginSuccessivoPage(PageType.Promozioni));
                Navigation.RemovePage(this);
            }
        }
        #endregion
    }
}
