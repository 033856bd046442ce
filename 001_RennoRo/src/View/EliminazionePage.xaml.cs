/*
 * Asks the user to confirm deleting their profile, then calls the shared view model's
 * CancellaProfilo and shows the text it returns. It then logs out, pushes BenvenutoPage and clears
 * the earlier pages from the navigation stack. Any exception along the way is shown in an alert,
 * and IsBusy is reset afterwards.
 */
using Acr.UserDialogs;
using RennoRo.Base;
using RennoRo.ViewModels;
using System;
using System.Threading.Tasks;
using Xamarin.Forms;
using Xamarin.Forms.Xaml;

namespace RennoRo.View
{
    [XamlCompilation(XamlCompilationOptions.Compile)]
    public partial class EliminazionePage : BasePage
    {
        private MyPrenotatoViewModel ViewModel;

        public EliminazionePage()
        {
            InitializeComponent();
        }

        protected override void OnAppearing()
        {
            base.OnAppearing();

            // The view model is read from a global on each appearance, so the page binds to
            // whatever instance is current at that moment.
            BindingContext = ViewModel = VariabiliGlobali.MyPrenotatoViewModelGlobal;
            // Subscribing here and unsubscribing in OnDisappearing keeps exactly one handler
            // attached while the page is visible.
            btnCancellaProfilo.Clicked += OnCancellatiClicked;
        }

        protected override void OnDisappearing()
        {
            base.OnDisappearing();
            btnCancellaProfilo.Clicked -= OnCancellatiClicked;
        }

        private async void OnCancellatiClicked(object sender, EventArgs e)
        {
            string messaggio = "Confermi la eliminazione del tuo profilo?";

            var conferma = await UserDialogs.Instance.ConfirmAsync(messaggio, "Conferma", "Sì", "No");

            if (conferma)
            {
                try
                {
                    string reposnseProfilo = null;

                    using (UserDialogs.Instance.Loading("Sto eliminando i tuoi dati...", null, null, true))
                    {
                        IsBusy = true;

                        reposnseProfilo = await ViewModel.CancellaProfilo();

                        await DisplayAlert("Info", reposnseProfilo, "OK");

                        ViewModel.Logout();

                        await Navigation.PushAsync(new BenvenutoPage());

                        // Count includes the new BenvenutoPage. Removing Count-1 pages from index
                        // 0 leaves only that page: with 3 old pages, Count is 4 and three removals
                        // leave BenvenutoPage alone.
                        int numeroPagineNavigationStack = Navigation.NavigationStack.Count;

                        for (int i = 0; i < numeroPagineNavigationStack - 1; i++)
                        {
                            // On Android each removal is preceded by a 100 ms wait.
                            if (Device.RuntimePlatform.ToLower() == "android")
                            {
                                await Task.Delay(100);
                            }

                            Navigation.RemovePage(Navigation.NavigationStack[0]);
                        }
                    }
                }

                catch (Exception exc)
                {
                    await DisplayAlert("Attenzione!", exc.Message, "OK");
                }

                finally
                {
                    IsBusy = false;
                }
            }
        }
    }
}
