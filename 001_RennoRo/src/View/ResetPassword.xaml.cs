/*
 * Handles a password-reset page: it binds to the shared global view model, validates the email,
 * then asks that model to send a forgot-password request under a loading dialog. The click handler
 * is attached on appearing and removed on disappearing, so repeat visits don't stack handlers.
 */
using System;
using Acr.UserDialogs;
using RennoRo.Base;
using RennoRo.Validator;
using Xamarin.Forms;

namespace RennoRo.View
{
    public partial class ResetPassword : BasePage
    {
        public ResetPassword()
        {
            InitializeComponent();
        }
        protected override void OnAppearing()
        {
            base.OnAppearing();
            BindingContext = VariabiliGlobali.MyPrenotatoViewModelGlobal;
            btnResetPassword.Clicked += OnResetPasswordClicked;
        }
        protected override void OnDisappearing()
        {
            base.OnDisappearing();
            btnResetPassword.Clicked -= OnResetPasswordClicked;
        }
        private async void OnResetPasswordClicked(object sender, EventArgs e)
        {
            try
            {
                // Invalid input returns here, keeping the page open and skipping the pop to root.
                if (!ControlloValiditaForm()) return;
                using (UserDialogs.Instance.Loading("Invio richiesta in corso..."))
                {
                    IsBusy = true;
                    await VariabiliGlobali.MyPrenotatoViewModelGlobal.ForgotPassword();
                }

            }
            catch (Exception ex)
            {
                // A failed request shows its message, then still pops to root.
                await DisplayAlert("Attenzione!", ex.Message, "OK");
            }
            finally
            {
                IsBusy = false;
            }
            await Navigation.PopToRootAsync();
        }
        public bool ControlloValiditaForm()
        {
            // Reads the bound view model rather than the entry; a blank email also turns the
            // placeholder red.
            if (String.IsNullOrWhiteSpace(VariabiliGlobali.MyPrenotatoViewModelGlobal.MyPrenotato.Email))
            {
                UserDialogs.Instance.Toast(new ToastConfig("Campo obbligatorio."));
                entryEmailUtente.PlaceholderColor = Color.Red;
                return false;
            }
            else if (!emailValidator.IsValid)
            {
                // The format is checked only after the field is non-blank.
                UserDialogs.Instance.Toast(new ToastConfig("Email non valida."));
                return false;
            }
            return true;
        }
    }
}
