using System;
using System.Threading.Tasks;
using Acr.UserDialogs;
using RennoRo.Base;
using RennoRo.Utility;
using RennoRo.ViewModel;
using Xamarin.Forms;
using Xamarin.Forms.Xaml;
using RennoRo.Converter;
using RennoRo.Fonts;

namespace RennoRo.View
{
    [XamlCompilation(XamlCompilationOptions.Compile)]
    public partial class SelezionaCorsaPage : BasePage
    {
        // il costruttore del nostro view che aggiorna la lista corse nel ViewModel
        public SelezionaCorsaPage()
        {
            InitializeComponent();

            // Every handler reads the same shared MainViewModel, so the page and its handlers act
            // on one instance.
            MainViewModel vm = (MainViewModel)App.MainViewModel;
            BindingContext = vm;            

            // assicurati che sia inizializzata e viene operato un Refresh della lista corse
            if (vm.ListaCorse != null)
                vm.ModificaDataCommand.Execute("refresh");
        }

        #region Eventi

        private void OnCambiaCorsa(object sender, EventArgs e)
        {
            // in caso sia selezionata la corsa sbagliata l'utente può tornare indietro per scegliere una corsa alternativa
            if (Navigation.NavigationStack[Navigation.NavigationStack.Count - 1].GetType() == typeof(ChiediPensionamentoPage))
                Navigation.PopAsync();
        }

        private async void OnCorseGiornoSuccessivo(object sender, EventArgs e)
        {
            try
            {
                // lato app il comando di alert ha priorità su animazioni e swipe
                MainViewModel vm = (MainViewModel)App.MainViewModel;
                // Swipes and taps are ignored while an alert dialog config is active.
                if (vm.DialogConfig == null || !vm.DialogConfig.IsAlert)
                {
                    // The cast chain assumes the exact nesting of the item template. If the XAML
                    // layout changes, the cast throws and the handler ends in the connection
                    // alert.
                    var stack = (VisualElement)((StackLayout)((Grid)((ContentView)((RelativeLayout)sender).Parent).Parent).Parent).Parent;
                    // Slides the card out by 1000 units in 50 ms and changes the day while it is
                    // off screen. It then slides back, so the new list appears to enter.
                    await stack.TranslateTo(1000, 0, 50);
                    // "+" moves to the next day; the previous-day handler sends "-".
                    vm.ModificaDataCommand.Execute("+");
                    await stack.TranslateTo(0, 0, 50);
                }
            }
            catch (Exception)
            {
                // Any exception in the handler, not only a network failure, ends in this alert.
                UserDialogs.Instance.Alert("Trasmissione dati", "Attenzione connessione internet non disponibile. Controlla le impostazioni del tuo dispositivo.", "OK");
            }
        }        

        private async void OnCorseGiornoPrecedente(object sender, EventArgs e)
        {
            try
            {
                // lato app il comando di alert ha priorità su animazioni e swipe
                MainViewModel vm = (MainViewModel)App.MainViewModel;
                if (vm.DialogConfig == null || !vm.DialogConfig.IsAlert)
                {
                    var stack = (VisualElement)((StackLayout)((Grid)((ContentView)((RelativeLayout)sender).Parent).Parent).Parent).Parent;
                    await stack.TranslateTo(-1000, 0, 50);
                    vm.ModificaDataCommand.Execute("-");
                    await stack.TranslateTo(0, 0, 50);
                }
            }
            catch (Exception)
            {
                UserDialogs.Instance.Alert("Trasmissione dati", "Attenzione connessione internet non disponibile. Controlla le impostazioni del tuo dispositivo.", "OK");
            }
        }        

        private async void OnAggiungiAlCarrello(object sender, EventArgs e)
        {
            try
            {
                MainViewModel vm = (MainViewModel)App.MainViewModel;
                Corsa CorsaSelezionata = (Corsa)((StackLayout)((Grid)((ContentView)((RelativeLayout)sender).Parent).Parent).Parent).BindingContext;
                // This is the SelectedItem of the ListView found up the parent chain. It is null
                // when no row is selected and is passed on as is.
                Azimut AzimutTmp = (Azimut)((ListView)((ContentView)((RelativeLayout)((Frame)((Grid)((ContentView)((RelativeLayout)((Frame)((Grid)((ContentView)((RelativeLayout)sender).Parent).Parent).Parent).Parent).Parent).Parent).Parent).Parent).Parent).Parent).SelectedItem;

                // lato app il comando di alert ha priorità su animazioni e swipe
                if (vm.DialogConfig == null || !vm.DialogConfig.IsAlert)
                {
                    // A non-null alternative ride means the user came back to change the ride. The
                    // cart is rebuilt and the app returns to the previous page instead of pushing
                    // a new one.
                    if (vm.CorsaAlternativaSelezionata != null)
                    {
                        var stack = (VisualElement)((StackLayout)((Grid)((ContentView)((RelativeLayout)((Frame)((Grid)((ContentView)((RelativeLayout)((Frame)((Grid)((ContentView)((RelativeLayout)sender).Parent).Parent).Parent).Parent).Parent).Parent).Parent).Parent.Parent).Parent).Parent).Parent).Parent;
                        // Hidden before moving so the slide is not seen; visibility is restored
                        // only after the pop.
                        stack.IsVisible = false;
                        await stack.TranslateTo(0, -1000, 50);

                        // inserisco la corsa scelta nel carrello
                        vm.CreateCarella(CorsaSelezionata, AzimutTmp);
                        UserDialogs.Instance.Loading("Preparazione Carrello");
                        // CreateCarella has already returned; the loading indicator simply stays
                        // up for a fixed 750 ms.
                        await Task.Delay(750);
                        UserDialogs.Instance.HideLoading();

                        // Cleared before popping so the next tap on this page takes the push
                        // branch again.
                        vm.CorsaAlternativaSelezionata = null;

                        // Awaited so the list is reset only after the previous page is shown.
                        await Navigation.PopAsync();

                        // reset della posizione e lo stato visibile della lista
                        await stack.TranslateTo(0, 0, 50);
                        stack.IsVisible = true;
                    }
                    else
                    {
                        // riferimento alla corsa scelta
                        var stack = (VisualElement)((StackLayout)((Grid)((ContentView)((RelativeLayout)sender).Parent).Parent).Parent).Parent;

                        // creo dall'oggetto corsa uno nuovo Carrello
                        vm.CreateCarella(CorsaSelezionata, AzimutTmp);

                        // navigo alla pagina successiva
                        Navigation.PushAsync(new ChiediPensionamentoPage());

                        // sposto fuori dallo schermo la corsa selezionata
                        await stack.TranslateTo(0, -1000, 50);

                        // resetto la posizione al default
                        await stack.TranslateTo(0, 0, 50);
                    }
                }
            }
            catch (Exception)
            {
                UserDialogs.Instance.Alert("Trasmissione dati", "Attenzione connessione internet non disponibile. Controlla le impostazioni del tuo dispositivo.", "OK");
            }
        }

        private void OnVediPromoApplicateCorsa(object sender, EventArgs e)
        {
            try
            {
                MainViewModel vm = (MainViewModel)App.MainViewModel;
                Corsa templateCorsa = (Corsa)((StackLayout)((Grid)((ContentView)((RelativeLayout)((Frame)((Grid)((ContentView)((RelativeLayout)sender).Parent).Parent).Parent).Parent).Parent).Parent.Parent).Parent).BindingContext;
                if (templateCorsa != null)
                {
                    // Empties the old collection before replacing it. A null ElencoPromoCorse
                    // throws here and ends in the alert.
                    vm.ElencoPromoCorse.Clear();
                    vm.ElencoPromoCorse = vm.CercaPromoApplicate(templateCorsa);
                    // Toggled, so a second tap on the cost hides the promo detail again.
                    vm.VediDettaglioPromo = !vm.VediDettaglioPromo;
                }
            }
            catch (Exception)
            {
                UserDialogs.Instance.Alert("Trasmissione dati", "Attenzione connessione internet non disponibile. Controlla le impostazioni del tuo dispositivo.", "OK");
            }
        }

        private void OnVediDettaglioCorsa(object sender, EventArgs e)
        {
            try
            {
                MainViewModel vm = (MainViewModel)App.MainViewModel;
                Corsa templateCorsa = (Corsa)((StackLayout)((Grid)((ContentView)((RelativeLayout)((Frame)((Grid)((ContentView)((RelativeLayout)sender).Parent).Parent).Parent).Parent).Parent).Parent.Parent).Parent).BindingContext;
                if (templateCorsa != null)
                {
                    vm.CorsaDettaglioSelezionata = templateCorsa;
                    // Also a toggle. Tapping another ride's transfer link while details are open
                    // closes them, though the selected ride is updated.
                    vm.Dettaglio = !vm.Dettaglio;
                }
            }
            catch (Exception)
            {
                UserDialogs.Instance.Alert("Trasmissione dati", "Attenzione connessione internet non disponibile. Controlla le impostazioni del tuo dispositivo.", "OK");
            }
        }
        #endregion
    }
}
