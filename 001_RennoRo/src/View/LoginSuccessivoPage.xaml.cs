/*
 * Runs the login page that is shown when the user must authenticate before reaching another page.
 * It prefills the email and the remember-me flag from the local database, then checks the
 * credentials through the shared global view model, which is also the page's binding context and
 * holds the entered Email and Psw. After a successful login it saves or clears the remembered
 * email. If a target page was given at construction, it then opens that page in place of itself.
 * The click handler is attached only while the page is on screen.
 */
using System;
using RennoRo.Base;
using RennoRo.View;
using Xamarin.Forms;
using Xamarin.Forms.Xaml;

namespace RennoRo.View
{
    public partial class LoginSuccessivoPage : BasePage
    {
        /// <summary>
        /// Row loaded at construction; when it is non-null and remember-me is later off, it
        /// triggers deletion of the stored rows.
        /// </summary>
        private Data.TablePrenotato tablePrenotato;
        /// <summary>
        /// Undefined means no redirect, so after a successful login this page stays on the stack.
        /// </summary>
        private PageType paginaRedirectDopoLogin = PageType.Undefined;

        public LoginSuccessivoPage(PageType paginaRedirect = PageType.Undefined)
        {
            InitializeComponent();
            BindingContext = VariabiliGlobali.MyPrenotatoViewModelGlobal;
            paginaRedirectDopoLogin = paginaRedirect;
            try
            {
                // Only the email and the remember flag are restored; the password field is left
                // empty.
                tablePrenotato = App.db.GetPrenotato();
                if (tablePrenotato != null)
                {
                    VariabiliGlobali.MyPrenotatoViewModelGlobal.Email = tablePrenotato.emailPrenotato;
                    VariabiliGlobali.MyPrenotatoViewModelGlobal.Ricordami = tablePrenotato.Ricordami;
                }
            }
            catch (Exception ex)
            {
                // Rethrows a plain Exception carrying only the original message, so the code that
                // creates the page receives the database error.
                throw new Exception(ex.Message);
            }
        }

        protected override void OnAppearing()
        {
            base.OnAppearing();
            // Paired with the removal in OnDisappearing, so each appearance leaves exactly one
            // subscription.
            btnLogin.Clicked += OnLoginClicked;
        }

        protected override void OnDisappearing()
        {
            base.OnDisappearing();
            btnLogin.Clicked -= OnLoginClicked;
        }

        private async void OnLoginClicked(object sender, EventArgs e)
        {
            try
            {
                // If either field is blank or whitespace, a toast is shown, both placeholders turn
                // red and no login call is made.
                if (string.IsNullOrWhiteSpace(VariabiliGlobali.MyPrenotatoViewModelGlobal.Email) || string.IsNullOrWhiteSpace(VariabiliGlobali.MyPrenotatoViewModelGlobal.Psw))
                {
                    Acr.UserDialogs.UserDialogs.Instance.Toast(new Acr.UserDialogs.ToastConfig("I campi sono obbligatori."));
                    this.entryEmail.PlaceholderColor = Color.Red;
                    this.entryPsw.PlaceholderColor = Color.Red;
                    return;
                }

                using (Acr.UserDialogs.UserDialogs.Instance.Loading("Verifica credenziali..."))
                {
                    IsBusy = true;
                    // A null result counts as a failed login: nothing is saved and no redirect
                    // follows.
                    VariabiliGlobali.MyPrenotatoViewModelGlobal.MyPrenotato = await VariabiliGlobali.MyPrenotatoViewModelGlobal.Login();
                    if (VariabiliGlobali.MyPrenotatoViewModelGlobal.MyPrenotato != null)
                    {
                        Acr.UserDialogs.UserDialogs.Instance.Toast(new Acr.UserDialogs.ToastConfig("Login effettuato con successo"));
                        VariabiliGlobali.IsLogged = true;
                        VariabiliGlobali.MyPrenotatoViewModelGlobal.IsVisible = false;
                        //solo se ricordamiChecked = true 
                        if (VariabiliGlobali.MyPrenotatoViewModelGlobal.Ricordami == true)
                        {
                            // Only the email and the flag are persisted, never the password.
                            App.db.SalvaPrenotato(new Data.TablePrenotato()
                            {
                                emailPrenotato = VariabiliGlobali.MyPrenotatoViewModelGlobal.Email,
                                Ricordami = VariabiliGlobali.MyPrenotatoViewModelGlobal.Ricordami
                            });
                        }
                        else if (this.tablePrenotato != null)
                        {
                            // Runs only when a row was loaded at startup and remember-me is now
                            // off, which clears the stored email.
                            App.db.CancellaPrenotati();
                        }
                    }
                }

                // Runs after the loading dialog has been disposed, so it never covers the next
                // page.
                if (VariabiliGlobali.MyPrenotatoViewModelGlobal.MyPrenotato != null && paginaRedirectDopoLogin != PageType.Undefined)
                {
                    switch (paginaRedirectDopoLogin) 
                    {
                        case PageType.Pagamento:
                            await Navigation.PushAsync(new Pagamento());
                            break;
                        case PageType.Promozioni:
                            await Navigation.PushAsync(new PromozioniPage());
                            break;
                        case PageType.CarnetViaggi:
                            await Navigation.PushAsync(new CarnetViaggiPage());
                            break;
                        case PageType.RiepilogoViaggi:
                            await Navigation.PushAsync(new RiepilogoViaggiPage(null));
                            break;
                        case PageType.AreaUtente:
                            await Navigation.PushAsync(new AreaUtentePage());
                            break;
                        case PageType.AcquistoUrbano:
                            await Navigation.PushAsync(new AcquistoUrbanoPage());
                            break;
                        case PageType.SceltaPagamento:
                            await Navigation.PushAsync(new SceltaPagamento());
                            break;
                        case PageType.DatiPasseggero:
                            // This case pushes no page; it rebuilds the cart under a wait dialog,
                            // and the removal below then reveals the page underneath.
                            using (Acr.UserDialogs.UserDialogs.Instance.Loading("Attendere..."))
                            {
                                await VariabiliGlobali.CarrelloViewModelGlobal.RielaboraCarrello();
                            }
                            break;
                    }
                    // Removing the page after the push keeps it out of the back stack, so going
                    // back skips the login.
                    Navigation.RemovePage(this);
                }
            }
            catch (Exception ex)
            {
                // Any failure from validation, login, saving or navigation ends up here as an
                // alert.
                await DisplayAlert("Attenzione!", ex.Message, "OK");
            }
            finally
            {
                // This also runs on the early return for blank fields.
                this.IsBusy = false;
            }
        }
    }
}
