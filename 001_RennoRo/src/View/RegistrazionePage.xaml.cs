/*
 * Drives the registration form. Each time the page appears it binds to the view model held in
 * VariabiliGlobali and hooks the register button, and it unhooks the button when it disappears. A
 * click first runs the form checks, which stop at the first failing rule with a toast and red
 * highlighting. If the checks pass, it calls the view model's registration behind a loading
 * dialog, and a positive id shows the returned message, resets the entered data and returns to the
 * root page. Three link handlers open configured URLs in the system browser.
 */
using RennoRo.Base;
using RennoRo.Models;
using System;
using Xamarin.Forms;
using Xamarin.Forms.Xaml;

namespace RennoRo.View
{
    [XamlCompilation(XamlCompilationOptions.Compile)]
    public partial class RegistrazionePage : BasePage
    {
        /// <summary>
        /// Assigned in OnAppearing from the global instance, so the form edits that shared object
        /// rather than a page-local copy.
        /// </summary>
        RennoRo.ViewModels.MyPrenotatoViewModel ViewModel;

        public RegistrazionePage ()
		{
			InitializeComponent ();
		}

        protected override void OnAppearing()
        {
            base.OnAppearing();
            this.BindingContext = ViewModel = VariabiliGlobali.MyPrenotatoViewModelGlobal;
            ViewModel.VisualizzaLabelTextBox = VariabiliGlobali.ConfigurazioneApp.VisualizzaLabelTextBox;
            // Paired with the removal in OnDisappearing so that showing the page again does not
            // stack handlers and run registration more than once per click.
            btnRegistrati.Clicked += OnRegistratiClicked;
        }

        protected override void OnDisappearing()
        {
            base.OnDisappearing();
            btnRegistrati.Clicked -= OnRegistratiClicked;
        }

        private async void OnRegistratiClicked(object sender, EventArgs e)
        {
            try
            {
                EsitoRegistrazione esitoRegistrazione = null;

                if(!ControlloValiditaForm())
                {
                    return;
                }
                
                // The loading dialog stays open until the using block ends, which is after the
                // alert and the navigation have completed.
                using (Acr.UserDialogs.UserDialogs.Instance.Loading("Ti sto registrando...", null, null, true, null))
                {
                    IsBusy = true;
                    esitoRegistrazione = await ViewModel.Registrazione();
                    // An id of zero or less shows nothing and keeps the user on the form with
                    // their data intact.
                    if (esitoRegistrazione.idPrenotato > 0)
                    {
                        await DisplayAlert("Info", esitoRegistrazione.MessaggioRegistrazione, "OK");
                        // Clears the shared model only after a successful registration, so the
                        // next visit starts empty.
                        ViewModel.MyPrenotato.Init();
                        await Navigation.PopToRootAsync();
                    }
                }
            }
            catch (Exception ex)
            {
                // Catches failures from the registration call, the alert or the navigation;
                // appending "" turns a null message into an empty string.
                await DisplayAlert("Attenzione!",ex.Message + "", "OK");
            }
            finally
            {
                // Also runs after the early return on failed validation.
                IsBusy = false;
            }
        }

        /// <summary>
        /// Rules are checked in this fixed order and the first failure returns false. Colours are
        /// only set to red here; nothing in this method restores them.
        /// </summary>
        public bool ControlloValiditaForm()
        {
            if (string.IsNullOrWhiteSpace(ViewModel.MyPrenotato.Cognome) || string.IsNullOrWhiteSpace(ViewModel.MyPrenotato.Nome) ||
                string.IsNullOrWhiteSpace(ViewModel.MyPrenotato.Email) || string.IsNullOrWhiteSpace(ViewModel.MyPrenotato.NewPwd) ||
                string.IsNullOrWhiteSpace(entryRipetiPsw.Text))
            {
                Acr.UserDialogs.UserDialogs.Instance.Toast(new Acr.UserDialogs.ToastConfig("I campi sono obbligatori."));
                entryCognome.PlaceholderColor = Color.Red;
                entryNome.PlaceholderColor = Color.Red;
                entryEmail.PlaceholderColor = Color.Red;
                entryPsw.PlaceholderColor = Color.Red;
                entryRipetiPsw.PlaceholderColor = Color.Red;
                return false;
            }
            // Either number is enough: Telefono filled with Cell empty passes.
            if (string.IsNullOrWhiteSpace(ViewModel.MyPrenotato.Telefono) && string.IsNullOrWhiteSpace(ViewModel.MyPrenotato.Cell))
            {
                Acr.UserDialogs.UserDialogs.Instance.Toast(new Acr.UserDialogs.ToastConfig("Almeno uno dei campi tra 'Telefono' o 'Cellulare' è obbligatorio."));
                entryTelefono.PlaceholderColor = Color.Red;
                entryCellulare.PlaceholderColor = Color.Red;
                return false;
            }
            // The prefix is required only when a mobile number is given.
            if (string.IsNullOrWhiteSpace(ViewModel.MyPrenotato.PrefissoCell) && !string.IsNullOrWhiteSpace(ViewModel.MyPrenotato.Cell))
            {
                Acr.UserDialogs.UserDialogs.Instance.Toast(new Acr.UserDialogs.ToastConfig("Inserisci anche il prefisso internazionale."));
                entryPrefissoCellulare.PlaceholderColor = Color.Red;
                return false;
            }
            // The validator is evaluated only after the email has passed the emptiness check
            // above.
            if (!emailValidator.IsValid)
            {
                Acr.UserDialogs.UserDialogs.Instance.Toast(new Acr.UserDialogs.ToastConfig("Campo email non valido."));
                return false;
            }
            // string.Compare is culture-sensitive and case-sensitive, so "Abc" and "abc" differ.
            if(string.Compare(ViewModel.MyPrenotato.NewPwd, entryRipetiPsw.Text) != 0)
            {
                Acr.UserDialogs.UserDialogs.Instance.Toast(new Acr.UserDialogs.ToastConfig("Le password non coincidono."));
                entryPsw.PlaceholderColor = Color.Red;
                entryRipetiPsw.PlaceholderColor = Color.Red;
                return false;
            }
            // NewPwd is known to be non-blank here. Length counts characters including spaces, so
            // "abc 1234" (8) passes.
            if(ViewModel.MyPrenotato.NewPwd.Length < 8)
            {
                Acr.UserDialogs.UserDialogs.Instance.Toast(new Acr.UserDialogs.ToastConfig("La password deve essere lunga almeno otto caratteri."));
                entryPsw.PlaceholderColor = Color.Red;
                entryRipetiPsw.PlaceholderColor = Color.Red;
                return false;
            }
            // Only the exact value "N" counts as unchecked, and any other value passes. Both
            // switches are highlighted when both are "N".
            if(ViewModel.MyPrenotato.Flg_CondizioniGenerali == "N" && ViewModel.MyPrenotato.Flg_DatiPersonali == "N")
            {
                Acr.UserDialogs.UserDialogs.Instance.Toast(new Acr.UserDialogs.ToastConfig("Campi obbligatori."));
                switchCondizioniGenerali.BackgroundColor = Color.Red;
                switchDatiPersonali.BackgroundColor = Color.Red;
                return false;
            }
            if (ViewModel.MyPrenotato.Flg_CondizioniGenerali == "N")
            {
                Acr.UserDialogs.UserDialogs.Instance.Toast(new Acr.UserDialogs.ToastConfig("Campo obbligatorio."));
                switchCondizioniGenerali.BackgroundColor = Color.Red;
                return false;
            }
            if (ViewModel.MyPrenotato.Flg_DatiPersonali == "N")
            {
                Acr.UserDialogs.UserDialogs.Instance.Toast(new Acr.UserDialogs.ToastConfig("Campo obbligatorio."));
                switchDatiPersonali.BackgroundColor = Color.Red;
                return false;
            }
            
            return true;
        }

        private async void OnLinkInformativaNewsletterClicked(object sender, EventArgs e)
        {
            string url = VariabiliGlobali.ConfigurazioneApp.LinkInformativaNewsletter;
            // A blank link, or a lone "#" once surrounding spaces are trimmed, means there is no
            // page to open, and nothing happens.
            if (!string.IsNullOrWhiteSpace(url) && url.Trim().ToString() != "#")
            {
                await Xamarin.Essentials.Browser.OpenAsync(new Uri(url));
            }
        }

        private async void OnLinkCondizioniGeneraliClicked(object sender, EventArgs e)
        {
            // Follows the same blank or "#" rule as the newsletter link.
            string url = VariabiliGlobali.ConfigurazioneApp.LinkCondizioniGenerali;
            if (!string.IsNullOrWhiteSpace(url) && url.Trim().ToString() != "#")
            {
                await Xamarin.Essentials.Browser.OpenAsync(new Uri(url));
            }
        }

        private async void OnLinkInformativaPrivacyClicked(object sender, EventArgs e)
        {
            // Follows the same blank or "#" rule as the other two links.
            string url = VariabiliGlobali.ConfigurazioneApp.LinkInformativaPrivacy;
            if (!string.IsNullOrWhiteSpace(url) && url.Trim().ToString() != "#")
            {
                await Xamarin.Essentials.Browser.OpenAsync(new Uri(url));
            }
        }
    }
}
