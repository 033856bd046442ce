/*
 * Builds the app's root master-detail shell, with a menu page as master and a navigation stack as
 * detail. The constructor detects UWP desktop, creates the menu and starts on the welcome page. It
 * also toasts connectivity changes and rebroadcasts them via MessagingCenter. NavigateAsync maps a
 * PageType to a new wrapped page. It sends login-only destinations to a login page when
 * VariabiliGlobali.IsLogged is false. The back button either pops the detail stack or, at its
 * root, asks to close the app.
 */
using System;
using System.Collections.Generic;
using System.Threading.Tasks;
using Acr.UserDialogs;
using RennoRo.Base;
using RennoRo.Services;
using RennoRo.Controls;
using Plugin.Connectivity;
using Plugin.Connectivity.Abstractions;
using Xamarin.Forms;

namespace RennoRo.View
{
    public class RootPage : MasterDetailPage
    {
        /// <summary>
        /// Set once per constructor run: true only when the idiom is Desktop and the platform name,
        /// lowercased, equals "uwp". NavigateAsync reads it to keep the menu open.
        /// </summary>
        public static bool IsUWPDesktop { get; set; }
        Dictionary<PageType, NavigationPage> Pages { get; set; }

        public RootPage()
        {
            ServiziBase ws = null;
            try
            {
                if (Device.Idiom == TargetIdiom.Desktop && Device.RuntimePlatform.ToLower() == "uwp")
                {
                    IsUWPDesktop = true;
                }
                else
                {
                    IsUWPDesktop = false;
                }

                BindingContext = new BaseViewModel { Title = "Ebooking Mobile", Icon = "hamburger.png" };

                Pages = new Dictionary<PageType, NavigationPage>();

                Master = new MenuPage(this);

                // Every connectivity change shows a toast and then sends the "StatoConnettivita"
                // message with the new connected state as a bool.
                CrossConnectivity.Current.ConnectivityChanged += (sender, args) =>
                {

                    if (!args.IsConnected)
                    {
                        UserDialogs.Instance.Toast(new ToastConfig("Errore: connessione assente."));
                    }
                    else
                    {
                        UserDialogs.Instance.Toast(new ToastConfig("Info: connessione ristabilita."));
                    }

                    MessagingCenter.Send(this, "StatoConnettivita", args.IsConnected);
                };

                NavigateAsync(PageType.Benvenuto);
            }
            catch (Exception exc)
            {
                // Any constructor failure is shown on the main thread as an alert, and the app is
                // closed through ICloseApp once the alert is dismissed.
                Device.BeginInvokeOnMainThread((async () =>
                {
                    await DisplayAlert("Attenzione!", (exc.Message), "OK");
                    DependencyService.Get<Interface.ICloseApp>().ChiudiApp();
                }));
            }
            finally
            {
                IsBusy = false;
                if (ws != null)
                    ws.Dispose();
            }
        }

        public async Task NavigateAsync(PageType id = PageType.Undefined, Page page = null)
        {
            Page newPage = null;
            // An id with no case here, such as the default Undefined, leaves newPage null.
            switch (id)
            {
                case PageType.Benvenuto:
                    newPage = new MyNavigationPage(new BenvenutoPage());
                    break;
                case PageType.Impostazioni:
                    newPage = new MyNavigationPage(new ImpostazioniPage());
                    break;
                case PageType.Login:
                    newPage = new MyNavigationPage(new LoginPage());
                    break;
                case PageType.RicercaViaggio:
                    newPage = new MyNavigationPage(new RicercaViaggioPage());
                    break;
                case PageType.AcquistoUrbano:
                    newPage = new MyNavigationPage(new AcquistoUrbanoPage());
                    break;
                case PageType.Carrello:
                    newPage = new MyNavigationPage(new CarrelloPage());
                    break;
                case PageType.Promozioni:
                    newPage = new MyNavigationPage(new PromozioniPage());
                    break;
                case PageType.Biglietterie:
                    newPage = new MyNavigationPage(new RicercaBiglietteriaPage());
                    break;
                case PageType.RiepilogoViaggi:
                    newPage = new MyNavigationPage(new RiepilogoViaggiPage(null));
                    break;
                case PageType.AreaUtente:
                    newPage = new MyNavigationPage(new AreaUtentePage());
                    break;
                case PageType.News:
                    newPage = new MyNavigationPage(new VisualizzaNewsPage());
                    break;
                case PageType.Orari:
                    newPage = new MyNavigationPage(new RicercaOrariPage());
                    break;
                case PageType.Segnalazioni:
                    newPage = new MyNavigationPage(new SegnalaPage());
                    break;
                case PageType.Info:
                    newPage = new MyNavigationPage(new InfoPage());
                    break;
                case PageType.CarnetViaggi:
                    newPage = new MyNavigationPage(new CarnetViaggiPage());
                    break;
            }

            // The current detail stack is reduced to its root page before Detail is replaced.
            if (Detail != null)
                await Detail.Navigation.PopToRootAsync();

            // For RiepilogoViaggi, AcquistoUrbano or AreaUtente without a login, the page built
            // above is discarded. A LoginSuccessivoPage receives the requested id instead.
            if (!VariabiliGlobali.IsLogged && (id == PageType.RiepilogoViaggi || id == PageType.AcquistoUrbano || id == PageType.AreaUtente))
            {
                Detail = new MyNavigationPage(new LoginSuccessivoPage(id));
            }    
            else

                Detail = newPage;

            // On UWP desktop the menu stays shown after navigating. Phones and other non-tablet
            // idioms hide it, while tablets keep whatever state they had.
            if (IsUWPDesktop)
            {
                IsPresented = true;
            } 
            else if(Device.Idiom != TargetIdiom.Tablet)
            {
                IsPresented = false;
            }
        }

        public async Task PopToRoot()
        {
            await Detail.Navigation.PopToRootAsync();
        }

        /// <summary>
        /// Always returns true, so the platform never handles back itself. While
        /// VariabiliGlobali.PopupAperti is true, the press is ignored.
        /// </summary>
        protected override  bool OnBackButtonPressed()
        {
            if (!VariabiliGlobali.PopupAperti)
            {
                // A stack of one means the detail is at its root, so back asks to exit instead of
                // popping.
                if (Detail.Navigation.NavigationStack.Count == 1)
                    CloseApp();
                else
                    Detail.Navigation.PopAsync();
            }
            return true;
        }

        /// <summary>
        /// async void because it is started from the synchronous back-button override. The app
        /// closes only on "Sì" and only if an ICloseApp implementation is registered.
        /// </summary>
        async void CloseApp()
        {
            if (await DisplayAlert("Uscita", "Vuoi veramente uscire dall'app?", "Sì", "No"))
            {
                var ics = DependencyService.Get<Interface.ICloseApp>();
                if (ics != null)
                    ics.ChiudiApp();
            }
        }
    }

}
