/*
 * Lets the user edit their own profile on a copy of the shared global profile view model, and
 * commits that copy only after a successful save. OnAppearing binds the page to the global view
 * model, copies the current profile into the editable copy, and subscribes the button handlers.
 * OnDisappearing unsubscribes them again. Saving first runs ControlloValiditaFormModifica, then
 * calls the view model's ModificaProfilo, copies the edits back into MyPrenotato, shows the
 * returned message and pops the page. The link handlers open URLs from the global app
 * configuration in the system browser.
 */
using System;
using System.CodeDom.Compiler;

using Xamarin.Forms;
using Xamarin.Forms.Xaml;
using System.Web;
using System.Net.Http;
using Newtonsoft.Json.Converters;
using Newtonsoft.Json;
using Acr.UserDialogs;
using RennoRo.ViewModels;
using System.Net.Http.Headers;
using RennoRo.Base;
using Xamarin.Essentials;

namespace RennoRo.View
{
    [XamlCompilation(XamlCompilationOptions.Compile)]
    public partial class ProfiloUtentePage : BasePage
    {
        /// <summary>
        /// Null until OnAppearing assigns the global instance, so the handlers below assume the
        /// page has appeared at least once.
        /// </summary>
        MyPrenotatoViewModel ViewModel;

        public ProfiloUtentePage()
        {
            InitializeComponent();
        }
       
        protected override void OnAppearing()
        {
            base.OnAppearing();
            BindingContext = ViewModel = VariabiliGlobali.MyPrenotatoViewModelGlobal;

            // Each appearance resets the edit copy from the saved profile, so edits left unsaved
            // on an earlier visit are discarded.
            ViewModel.MyPrenotatoModifica.copyFrom(ViewModel.MyPrenotato);
            ViewModel.OnPropertyChanged("MyPrenotatoModifica");
            ViewModel.VisualizzaLabelTextBox = VariabiliGlobali.ConfigurazioneApp.VisualizzaLabelTextBox;

            // Subscribed here and removed in OnDisappearing, so repeated appearances never attach
            // a second handler and never save twice per click.
            btnModificaProfilo.Clicked += OnSalvaClicked;
            btnCancellaProfilo.Clicked += OnCancellaClicked;
        }

        protected override void OnDisappearing()
        {
            base.OnDisappearing();

            btnModificaProfilo.Clicked -= OnSalvaClicked;
            btnCancellaProfilo.Clicked -= OnCancellaClicked;
        }

        async void OnSalvaClicked(object sender, EventArgs e)
        {
            try
            {
                String messaggio = null;

                // Validation runs before the loading dialog opens, so an invalid form shows only
                // its toast.
                if (!ControlloValiditaFormModifica())
                    return;

                using (UserDialogs.Instance.Loading("Sto salvando i tuoi dati..."))
                {
                    IsBusy = true;
                    // If ModificaProfilo throws, the catch shows the exception message and the
                    // copy-back below is skipped, so MyPrenotato keeps its old values.
                    messaggio = await ViewModel.ModificaProfilo();
                    // The edits become the saved profile only here, after the save call has
                    // returned.
                    ViewModel.MyPrenotato.copyFrom(ViewModel.MyPrenotatoModifica);
                    ViewModel.OnPropertyChanged("MyPrenotato");

                    ViewModel.SetFormatName();
                    ViewModel.SetFormatIniziali();

                    await DisplayAlert("Info", messaggio, "OK");
                    IsBusy = false;
                    // Pops only when the navigation stack has a page, which avoids popping an
                    // empty stack.
                    if (Navigation.NavigationStack.Count > 0)
                        await Navigation.PopAsync();
                }
            }
            catch (Exception ex)
            {
                await DisplayAlert("Attenzione!", ex.Message, "OK");
            }
            finally
            {
                // Runs on both success and failure, so the busy flag is cleared even when
                // DisplayAlert or the save throws.
                IsBusy = false;
            }
        }

        async void OnCancellaClicked(object sender, EventArgs e)
        {
            await Navigation.PushAsync(new EliminazionePage());
        }

        /// <summary>
        /// Checks run in a fixed order and stop at the first failure, which shows a toast, marks
        /// fields red and returns false. For example, with Nome filled but Cognome blank, the first
        /// check fails and the phone check is never reached.
        /// </summary>
        public Boolean ControlloValiditaFormModifica()
        {
            //Controllo campi obbligatori 
            if (string.IsNullOrWhiteSpace(ViewModel.MyPrenotatoModifica.Cognome) ||
                string.IsNullOrWhiteSpace(ViewModel.MyPrenotatoModifica.Nome) ||
                string.IsNullOrWhiteSpace(ViewModel.MyPrenotatoModifica.Email))
            {
                UserDialogs.Instance.Toast(new ToastConfig("I campi sono obbligatori."));
                // Entries holding only whitespace are emptied so their red placeholders become
                // visible.
                if (String.IsNullOrWhiteSpace(ViewModel.MyPrenotatoModifica.Cognome)) entryCognome.Text = String.Empty;
                if (String.IsNullOrWhiteSpace(ViewModel.MyPrenotatoModifica.Nome)) entryNome.Text = String.Empty;
                if (String.IsNullOrWhiteSpace(ViewModel.MyPrenotatoModifica.Email)) entryEmail.Text = String.Empty;
                if (String.IsNullOrWhiteSpace(entryTelefono.Text)) entryTelefono.Text = String.Empty;
                if (String.IsNullOrWhiteSpace(entryCell.Text)) entryCell.Text = String.Empty;

                entryCognome.PlaceholderColor = Color.Red;
                entryNome.PlaceholderColor = Color.Red;
                entryEmail.PlaceholderColor = Color.Red;
                return false;
            }
            // Either number is enough: Telefono "0" with Cell empty passes this check.
            if (String.IsNullOrWhiteSpace(ViewModel.MyPrenotatoModifica.Telefono) && String.IsNullOrWhiteSpace(ViewModel.MyPrenotatoModifica.Cell))
            {
                UserDialogs.Instance.Toast(new ToastConfig("Almeno uno dei campi tra 'Telefono' e 'Cellulare' è obbligatorio."));
                entryTelefono.PlaceholderColor = Color.Red;
                entryCell.PlaceholderColor = Color.Red;
                return false;
            }

            //Controlli campi specifici
            if (!emailValidator.IsValid)
            {
                UserDialogs.Instance.Toast(new ToastConfig("Campo email non valido."));
                return false;
            }

            // Only the value "N" fails these checks. When both flags are "N", both switches are
            // marked together, so one toast covers both.
            if (ViewModel.MyPrenotatoModifica.Flg_CondizioniGenerali == "N" && ViewModel.MyPrenotatoModifica.Flg_DatiPersonali == "N")
            {
                UserDialogs.Instance.Toast(new ToastConfig("Campi obbligatori."));
                switchCondizioniGenerali.BackgroundColor = Color.Red;
                switchDatiPersonali.BackgroundColor = Color.Red;
                return false;
            }
            else if (ViewModel.MyPrenotatoModifica.Flg_CondizioniGenerali == "N")
            {
                UserDialogs.Instance.Toast(new ToastConfig("Campo obbligatorio."));
                switchCondizioniGenerali.BackgroundColor = Color.Red;
                return false;
            }
            else if (ViewModel.MyPrenotatoModifica.Flg_DatiPersonali == "N")
            {
                UserDialogs.Instance.Toast(new ToastConfig("Campo obbligatorio."));
                switchDatiPersonali.BackgroundColor = Color.Red;
                return false;
            }

            return true;
        }

        private async void OnLinkInformativaNewsletterClicked(object sender, EventArgs e)
        {
            String link = VariabiliGlobali.ConfigurazioneApp.LinkInformativaNewsletter;
            // A blank link or a lone "#" counts as no link configured, and the tap does nothing.
            if (!String.IsNullOrWhiteSpace(link) && link.Trim().ToString() != "#")
                    await Browser.OpenAsync(new Uri(link), BrowserLaunchMode.SystemPreferred);
        }

        private void OnLinkCondizioniGeneraliClicked(object sender, EventArgs e)
        {
            String link = VariabiliGlobali.ConfigurazioneApp.LinkCondizioniGenerali;
            if (!String.IsNullOrWhiteSpace(link) && link.Trim().ToString() != "#")
            {
                // Opens through the main thread with the page title hidden. The other two link
                // handlers await Browser.OpenAsync directly and use default options.
                Device.BeginInvokeOnMainThread(async () =>
                {
                    await Browser.OpenAsync(new Uri(link), new BrowserLaunchOptions
                    {
                        LaunchMode = BrowserLaunchMode.SystemPreferred,
                        TitleMode = BrowserTitleMode.Hide
                    });
                });
            }
        }

        private async void OnLinkInformativaPrivacyClicked(object sender, EventArgs e)
        {
            String link = VariabiliGlobali.ConfigurazioneApp.LinkInformativaPrivacy;
            if (!String.IsNullOrWhiteSpace(link) && link.Trim().ToString() != "#")
                    await Browser.OpenAsync(new Uri(link), BrowserLaunchMode.SystemPreferred);
        }


    }     
    
}
