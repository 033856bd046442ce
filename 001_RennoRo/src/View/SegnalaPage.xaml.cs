/*
 * Opens the device's mail app with a pre-filled report email when the send button is pressed. The
 * click handler is attached on appearing and detached on disappearing, and reads global state for
 * recipient, company and formatted name.
 */
using RennoRo.Base;
using Xamarin.Essentials;
using Xamarin.Forms;

namespace RennoRo.View
{
    public partial class SegnalaPage : BasePage
    {
        public SegnalaPage()
        {
            InitializeComponent();
        }

        protected override void OnAppearing()
        {
            base.OnAppearing();
            // Paired with the removal in OnDisappearing, so repeated appearances don't stack
            // handlers.
            ButtonInviaSegnalazione.Clicked += OnSegnalaClicked;
        }

        protected override void OnDisappearing()
        {
            base.OnDisappearing();
            ButtonInviaSegnalazione.Clicked -= OnSegnalaClicked;
        }

        #region Private Methodes
        async private void OnSegnalaClicked(object sender, System.EventArgs e)
        {
            var version = AppInfo.BuildString + "-" + AppInfo.VersionString;

            var segnalazione = "Segnalazione del " + System.DateTime.Now.ToString("dd/MM/yyyy - HH:mm");

            var body = VariabiliGlobali.MyPrenotatoViewModelGlobal.FormatName + " - " + Device.RuntimePlatform + "(" + Device.Idiom + ") - " + version + "(" + VariabiliGlobali.azienda + ")";
            // Each %0D%0A is an encoded line break, leaving blank lines for the user's text above
            // the device details.
            await Launcher.OpenAsync(new System.Uri("mailto:" + VariabiliGlobali.ConfigurazioneApp.emailSegnalazione + "?subject=" + segnalazione + "&body=%0D%0A %0D%0A %0D%0A %0D%0A %0D%0A" + body));
        }
        #endregion
    }
}
