/*
 * Fetches contact info through InfoViewModel when the page is constructed, copies its phone, fax,
 * mail and web fields into labels, and lets tapped labels open the dialer, mail client or browser.
 * Load is not awaited by the constructor, so the page can show before the labels are filled.
 * Loading errors appear in an alert, while tap-handler errors are swallowed.
 */
using Acr.UserDialogs;
using RennoRo.Base;
using RennoRo.ViewModels;
using System;
using Xamarin.Essentials;
using Xamarin.Forms;
using Xamarin.Forms.Xaml;

namespace RennoRo.View
{
    [XamlCompilation(XamlCompilationOptions.Compile)]
    public partial class InfoPage : BasePage
    {
        private InfoViewModel ViewModel;

        public InfoPage()
        {
            InitializeComponent();

            ViewModel = new InfoViewModel();
            // The binding context is set before Load, so the view model is already the context
            // when Info is assigned.
            BindingContext = ViewModel;

            Load();
        }

        protected override void OnAppearing()
        {
            base.OnAppearing();

        }

        protected override void OnDisappearing()
        {
            base.OnDisappearing();
        }

        private async void Load()
        {
            try
            {
                // Disposing the dialog hides it when the using block exits, whether the fetch
                // succeeds or throws.
                using (var dialog = UserDialogs.Instance.Loading("Recupero info in corso...", null, null, true))
                {
                    IsBusy = true;
                    ViewModel.Info = await ViewModel.RecuperaInfo();

                    // If RecuperaInfo returns null, this line throws and the catch shows the
                    // exception message in an alert.
                    telefono.Text = ViewModel.Info.telefono;
                    fax.Text = ViewModel.Info.fax;
                    mail.Text = ViewModel.Info.mail;
                    web.Text = ViewModel.Info.web;
                }
            }
            catch (Exception ex)
            {
                await DisplayAlert("Attenzione!", ex.Message, "OK");
            }
            finally
            {
                // The busy flag is cleared after both success and failure.
                IsBusy = false;
            }
        }

        private async void OnTelefonoClicked(object sender, EventArgs e)
        {
            try
            {
                Label label = sender as Label;
                // An empty or whitespace-only label launches nothing.
                if (string.IsNullOrWhiteSpace(label.Text) == false)
                {
                    await Launcher.OpenAsync(new Uri($"tel:{label.Text }"));
                }
            }
            catch { }
        }

        private async void OnMailClicked(object sender, EventArgs e)
        {
            try
            {
                Label label = sender as Label;
                if (string.IsNullOrWhiteSpace(label.Text) == false)
                {
                    await Launcher.OpenAsync(new Uri($"mailto:{label.Text}"));
                }
            }
            catch { }
        }

        private async void OnWebClicked(object sender, EventArgs e)
        {
            try
            {
                Label label = sender as Label;
                if (string.IsNullOrWhiteSpace(label.Text) == false)
                {
                    await Browser.OpenAsync(new Uri(label.Text),
                       new BrowserLaunchOptions
                       {
                           LaunchMode = BrowserLaunchMode.SystemPreferred,
                           TitleMode = BrowserTitleMode.Show,

                       });
                }
            }
            catch { }
        }
    }
}
