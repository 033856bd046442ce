/*
 * Code-behind for a carnet search page where the user picks departure and arrival nodes, a line
 * and a validity start date, then searches for purchasable carnets and adds one to the cart.
 * Focusing the node and line entries never edits them: each opens a separate search page, in the
 * order departure, arrival, line. The page works on a shared view model in VariabiliGlobali, which
 * OnAppearing binds again on every appearance, including returns from pushed pages.
 */
using System;
using Xamarin.Forms;
using Xamarin.Forms.Xaml;

using RennoRo.ViewModels;
using RennoRo.Models;
using Acr.UserDialogs;

namespace RennoRo.View
{
    [XamlCompilation(XamlCompilationOptions.Compile)]
    public partial class CarnetViaggiPage : Base.BasePage
    {
        /// <summary>
        /// Holds the local view model built in the constructor until OnAppearing replaces it with
        /// the shared one. The focus handlers and the validation read whichever one is current.
        /// </summary>
        CarnetViaggiViewModel ViewModel;

        public CarnetViaggiPage()
        {
            InitializeComponent();
            BindingContext = ViewModel = new CarnetViaggiViewModel(null);

            Load();
        }


        protected override void OnAppearing()
        {
            base.OnAppearing();
            BindingContext = ViewModel = VariabiliGlobali.CarnetViaggiViewModelGlobal;
            // The handler is subscribed here and removed in OnDisappearing, so each return from a
            // pushed page re-adds it only once and one click runs one search.
            btnCerca.Clicked += OnCercaCliccato;          
        }

        protected override void OnDisappearing()
        {
            base.OnDisappearing();
            btnCerca.Clicked -= OnCercaCliccato;
        }


        void Load()
        {
            // The flag works only once. Unless it was set just before this page was built, the
            // shared view model is cleared. It is reset either way, so the next construction
            // clears it again.
            if (!VariabiliGlobali.DatiRicercaImpostati)
                VariabiliGlobali.CarnetViaggiViewModelGlobal = null;

            VariabiliGlobali.DatiRicercaImpostati = false;

            // The start date defaults to today, in the same dd/MM/yyyy form that the date picker
            // writes back.
            VariabiliGlobali.CarnetViaggiViewModelGlobal.DataInizioValidita = DateTime.Now.ToString("dd/MM/yyyy", System.Globalization.CultureInfo.InvariantCulture);

            //Apertura pagine di ricerca dei Nodi e delle Linee

            entryNodoPartenza.Focused += async (s, e) =>
            {
                // Unfocusing at once stops the entry from taking keyboard input, so it acts only
                // as a button that opens the search page.
                entryNodoPartenza.Unfocus();
                await VaiARicercaNodi(MyNodo.TipoNodo.Partenza);
            };

            entryNodoArrivo.Focused += async (s, e) =>
            {
                entryNodoArrivo.Unfocus();
                // Arrival can be chosen only after departure, and an empty description counts as
                // not chosen.
                if (string.IsNullOrEmpty(ViewModel.NodoPartenza.Descrizione))
                    UserDialogs.Instance.Toast(new ToastConfig("Bisogna selezionare prima il nodo di partenza"));
                else
                    await VaiARicercaNodi(MyNodo.TipoNodo.Arrivo);
            };

            entryNodoLinea.Focused += async (s, e) =>
            {
                entryNodoLinea.Unfocus();
                if (string.IsNullOrWhiteSpace(ViewModel.NodoPartenza.Descrizione) || string.IsNullOrWhiteSpace(ViewModel.NodoArrivo.Descrizione))
                    UserDialogs.Instance.Toast(new ToastConfig("Bisogna selezionare i nodi di partenza e destinazione!!"));
                else
                    await VaiARicercaLinee();
            };
        }

        public async System.Threading.Tasks.Task<bool> VaiARicercaNodi(MyNodo.TipoNodo tipoNodo)
        {
            RicercaNodiCarnetPage ricercaNodiCarnetPage = new RicercaNodiCarnetPage(tipoNodo);
            await Navigation.PushAsync(ricercaNodiCarnetPage);
            // The result is always true once the page is pushed; it carries no outcome from the
            // search.
            return true;
        }

        public async System.Threading.Tasks.Task<bool> VaiARicercaLinee()
        {
            RicercaLineeCarnetPage ricercaLineeCarnetPage = new RicercaLineeCarnetPage();
            await Navigation.PushAsync(ricercaLineeCarnetPage);
            return true;
        }

        async void entryDataInizioValidita_Focused(object sender, FocusEventArgs e)
        {
            try
            {
                var thisEntry = ((Entry)sender);
                thisEntry.Unfocus();

                DateTime data = DateTime.Today;
                // Opens the hidden picker on the date already shown, read as dd/MM/yyyy whatever
                // the culture; if parsing fails, the picker keeps its previous date.
                if (entryDataInizioValidita.Text != null && DateTime.TryParseExact(entryDataInizioValidita.Text, "dd/MM/yyyy", System.Globalization.CultureInfo.InvariantCulture, System.Globalization.DateTimeStyles.None, out data))
                    pickerDataInizioValidita.Date = data;

                // Focusing the hidden picker opens its date dialog, and the choice comes back
                // through pickerDataInizioValidita_DateSelected.
                pickerDataInizioValidita.Focus();
            }
            catch (Exception ex)
            {
                await DisplayAlert("ATTENZIONE", ex.Message, "OK");
            }
        }

        async void pickerDataInizioValidita_DateSelected(object sender, DateChangedEventArgs e)
        {
            try
            {
                ViewModel.DataInizioValidita = e.NewDate.ToString("dd/MM/yyyy", System.Globalization.CultureInfo.InvariantCulture);
            }
            catch (Exception ex)
            {
                await DisplayAlert("ATTENZIONE", ex.Message, "OK");
            }
        }

        private async void OnCercaCliccato(object sender, EventArgs e)
        {
            bool isValidForm = false;

            // The loading dialog covers only the synchronous validation and is closed by the using
            // block before the fetch starts; IsBusy marks the fetch instead.
            using (var progress = UserDialogs.Instance.Loading("Controllo in corso...", null, null, true))
            {
                isValidForm = ControlloValiditaForm();
            }

            if (isValidForm)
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
                    // Cleared in finally so that a failed fetch does not leave the page marked
                    // busy.
                    IsBusy = false;
                }
            }
        }

        bool ControlloValiditaForm()
        {
            // The checks run in order and stop at the first failure, nodes first and then the
            // line, so only one toast shows.
            if (string.IsNullOrWhiteSpace(ViewModel.NodoPartenza.Descrizione) || string.IsNullOrWhiteSpace(ViewModel.NodoArrivo.Descrizione))
            {
                UserDialogs.Instance.Toast(new ToastConfig("Bisogna selezionare i nodi di partenza e destinazione!!"));
                return false;
            }

            if (string.IsNullOrWhiteSpace(ViewModel.NodoLinea.DescLinea))
            {
                UserDialogs.Instance.Toast(new ToastConfig("Bisogna selezionare la linea!!"));
                return false;
            }

            return true;
        }

        async void OnAggiungiAlCarrello(object sender, EventArgs e)
        {
            Button btn = (sender as Button);

            // The button's BindingContext is the MyTitolo of its list row, and the as-cast gives
            // null for any other context. Once the page has appeared, ViewModel is this same
            // shared instance.
            VariabiliGlobali.CarnetViaggiViewModelGlobal.Titolo = btn.BindingContext as MyTitolo;

            try
            {
                VariabiliGlobali.CarrelloViewModelGlobal.ListaDatiCarrello = await ViewModel.AddCarrello();
                await Navigation.PushAsync(new CarrelloPage());
                // Because this page is removed after the push, going back from the cart skips the
                // search page.
                Navigation.RemovePage(this);
            }
            catch (Exception ex)
            {
                await DisplayAlert("ATTENZIONE", ex.Message, "OK");
            }
        }
    }
}
