/*
 * Login screen bound to the shared global prenotato view model. The constructor prefills email and
 * remember-me from the locally stored record, if one exists. Button handlers are attached when the
 * page appears and detached when it disappears. A login checks that both fields are filled, awaits
 * the view model's Login under a loading dialog, then saves or clears the stored record according
 * to remember-me and swaps itself for the user area page.
 */
using RennoRo.Data;
using RennoRo.ViewModels;
using Acr.UserDialogs;
using System;
using Xamarin.Forms;
using Xamarin.Forms.Xaml;
using RennoRo.Base;
using RennoRo.Models;

namespace RennoRo.View
{
    [XamlCompilation(XamlCompilationOptions.Compile)]
    public partial class LoginPage : BasePage
    {
       /// <summary>
       /// Record read once at construction; null when nothing is stored, and later used to decide
       /// whether stored records must be cleared.
       /// </summary>
       private TablePrenotato tablePrenotato;

        public LoginPage()
        {
            BindingContext = VariabiliGlobali.MyPrenotatoViewModelGlobal;
            InitializeComponent();

            try
            {
               tablePrenotato = App.db.GetPrenotato();

                if (tablePrenotato != null)
                {
                    VariabiliGlobali.MyPrenotatoViewModelGlobal.Email = tablePrenotato.emailPrenotato;
                    VariabiliGlobali.MyPrenotatoViewModelGlobal.Ricordami = tablePrenotato.Ricordami;
                }
            }
            catch (Exception e)
            {
                // Any failure is rethrown as a plain Exception carrying only the original message.
                throw new Exception(e.Message);
            }
        }

        protected override void OnAppearing()
        {
            base.OnAppearing();
            // Paired with the removals in OnDisappearing, so each appearance leaves exactly one
            // subscription per button.
            btnLogin.Clicked += OnLoginClicked;
            btnRegister.Clicked += OnRegisterClicked;
        }

        protected override void OnDisappearing()
        {
            base.OnDisappearing();
            btnLogin.Clicked -= OnLoginClicked;
            btnRegister.Clicked -= OnRegisterClicked;
        }

        private async void OnLoginClicked(object sender, EventArgs e)
        {
            try
            {

                // Empty or whitespace input shows a toast and red placeholders and returns before
                // any login call.
                if (string.IsNullOrWhiteSpace(VariabiliGlobali.MyPrenotatoViewModelGlobal.Email) ||
                    string.IsNullOrWhiteSpace(VariabiliGlobali.MyPrenotatoViewModelGlobal.Psw))
                {
                    UserDialogs.Instance.Toast(new ToastConfig("I campi sono obbligatori."));
                   entryEmail.PlaceholderColor = Color.Red;
                   entryPsw.PlaceholderColor = Color.Red;
                    return;
                }

                using (UserDialogs.Instance.Loading("Verifica credenziali...", null, null, true))
                {
                    VariabiliGlobali.MyPrenotatoViewModelGlobal.IsBusy = true;

                    // A null result means no successful login: the page stays and nothing further
                    // happens.
                    VariabiliGlobali.MyPrenotatoViewModelGlobal.MyPrenotato = await VariabiliGlobali.MyPrenotatoViewModelGlobal.Login();

                    if (VariabiliGlobali.MyPrenotatoViewModelGlobal.MyPrenotato != null)
                    {
                        UserDialogs.Instance.Toast(new ToastConfig("Login effettuato con successo"));

                        VariabiliGlobali.IsLogged = true;

                        VariabiliGlobali.MyPrenotatoViewModelGlobal.IsVisible = false;
                        if (VariabiliGlobali.MyPrenotatoViewModelGlobal.Ricordami)
                        {
                           App.db.SalvaPrenotato(new TablePrenotato
                            {
                                emailPrenotato = VariabiliGlobali.MyPrenotatoViewModelGlobal.Email,
                                Ricordami = VariabiliGlobali.MyPrenotatoViewModelGlobal.Ricordami,
                            });
                        }
                        else
                        {
                            if(tablePrenotato != null)
                            {
                                // Runs only if a record existed at construction and remember-me is
                                // now off.
                                App.db.CancellaPrenotati();
                            }

                        }

                        await Navigation.PushAsync(new AreaUtentePage());
                        // Removing the login page after the push keeps it out of the back stack.
                        Navigation.RemovePage(this);
                    }
                }

            }
            catch (Exception ex)
            {
                await DisplayAlert("Attenzione!", ex.Message, "OK");
            }
            finally
            {
                // Runs on success, failure and the early validation return alike.
                VariabiliGlobali.MyPrenotatoViewModelGlobal.IsBusy = false;
            }
        }

        private async void OnRegisterClicked(object sender, EventArgs e)
        {
            await Navigation.PushAsync(new RegistrazionePage());
        }

        public async void OnRecuperaPswClicked(object sender, EventArgs e)
        {
            await Navigation.PushAsync(new View.ResetPassword());
        }

    }
}
