/*
 * Loads the urban travel titles a logged-in user can buy into a list, and turns a tapped title
 * into a stored booking before opening the payment page. Both the loader and the selection handler
 * build their own ServiziBase from the global credentials, show a loading dialog around the remote
 * call, report any exception in an alert and dispose the service in finally. The booking itself is
 * carried in the shared VariabiliGlobali.datiPrenotazione object rather than passed as arguments.
 */
using Acr.UserDialogs;
using RennoRo.Models;
using RennoRo.Services;
using Xamarin.Essentials;
using Xamarin.Forms;
using Xamarin.Forms.Xaml;


namespace RennoRo.View
{
    [XamlCompilation(XamlCompilationOptions.Compile)]
    public partial class AcquistoUrbanoPage : RennoRo.Base.BasePage
    {
        public AcquistoUrbanoPage()
        {         
            // InitializeComponent must run first because Inizializza sets ItemsSource on
            // listaTitoliDiViaggio, which the XAML creates; Inizializza is async void, so the
            // constructor returns before the list is filled.
            InitializeComponent();
          
            Inizializza();
        }

        protected override void OnAppearing()
        {
            base.OnAppearing();
        }

        protected override void OnDisappearing()
        {
            base.OnDisappearing();
        }

        async void Inizializza()
        {
            Title = " Seleziona titolo di viaggio";
            // When not logged in nothing is fetched and the list stays empty.
            if (VariabiliGlobali.IsLogged)
            {
                ServiziBase oServizi = new ServiziBase(VariabiliGlobali.Username, VariabiliGlobali.Password);

                try
                {
                    using (var loading = UserDialogs.Instance.Loading("Recupero info in corso...", null))
                    {            
                        var result = await oServizi.RecuperaListaTitoliUrbaniAcquistabiliAsync();
                        // A null result leaves ItemsSource unchanged.
                        if (result != null)
                        {
                            listaTitoliDiViaggio.ItemsSource = result;
                        }
                    }
                }
                catch(System.Exception ex)
                {
                     await DisplayAlert("ERRORE", ex.Message, "OK");
                }
                finally
                {
                    oServizi.Dispose();
                }
             }
        }

        public async void TitoloSelezionato(object sender, System.EventArgs e)
        {
            ListView listView = (ListView)sender;
            MyTitolo oTitolo = (MyTitolo)listView.SelectedItem;
            // Clearing the selection raises the handler again with a null item, which the check
            // below ignores; it also lets the same title be tapped twice.
            listView.SelectedItem = null;
            if (oTitolo != null)
            {
                // The booking data is filled before the call because
                // MemorizzaDatiPrenotazioneUrbana receives no arguments here.
                VariabiliGlobali.datiPrenotazione.Prenotato = VariabiliGlobali.MyPrenotatoViewModelGlobal.MyPrenotato;
                VariabiliGlobali.datiPrenotazione.Titolo = oTitolo;
                VariabiliGlobali.datiPrenotazione.Device = Device.RuntimePlatform.ToString();
                // For example, build "12" and version "1.2.0" give "12-1.2.0".
                VariabiliGlobali.datiPrenotazione.Versione = AppInfo.BuildString + "-" + AppInfo.VersionString;
                ServiziBase oServizi = new ServiziBase(VariabiliGlobali.Username, VariabiliGlobali.Password);
                try
                {
                    using (var loading = UserDialogs.Instance.Loading("Sto memorizzando la prenotazione...", null))
                    {
                        await oServizi.MemorizzaDatiPrenotazioneUrbana();
                        // Navigation happens only if storing did not throw; an exception jumps to
                        // the alert instead.
                        await Navigation.PushAsync(new PagamentoPrenotazioneUrbana());
                    }
                }
                catch (System.Exception ex)
                {
                    await DisplayAlert("ERRORE", ex.Message, "OK");
                }
                finally
                {
                    oServizi.Dispose();
                }
            }

        }
    }

}
