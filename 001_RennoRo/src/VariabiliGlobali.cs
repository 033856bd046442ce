namespace RennoRo
{
    using RennoRo.Data;
    using RennoRo.Models;
    using RennoRo.ViewModels;

    /// <summary>
    /// The app's global state. Username and Password are the app's own credentials for the
    /// booking service, not the customer's; azienda is the operator's code, which picks the home
    /// tiles and the menu and starts every service path; RestUrl is the service address, with {0}
    /// the path and {1} the method.
    /// </summary>
    public static class VariabiliGlobali
    {
        public static string Username { get; set; } = "rennoroapp";
        public static string Password { get; set; } = "R3nn0R0-app";
        public static string azienda { get; set; } = "obderenbusmobile";
        public static string RestUrl { get; set; } = "http://localhost:5080/{0}/{1}";

        public static Config ConfigurazioneApp { get; set; }
        public static bool IsLogged { get; set; }
        public static bool PopupAperti { get; set; }
        public static bool DatiRicercaImpostati { get; set; }
        public static TableTipoLinea lineaPreferita { get; set; }
        public static DatiPrenotazioneUrbana datiPrenotazione { get; set; } = new DatiPrenotazioneUrbana();

        // The shared view models: setting one to null starts it afresh the next time it is read.
        private static MyPrenotatoViewModel _MyPrenotatoViewModelGlobal;
        private static RicercaViaggioViewModel _RicercaViaggioViewModelGlobal;
        private static CarnetViaggiViewModel _CarnetViaggiViewModelGlobal;
        private static GestioneAbbonamentiViewModel _GestioneAbbonamentiViewModelGlobal;
        private static CarrelloViewModel _CarrelloViewModelGlobal;
        private static RicercaOrariViewModel _RicercaOrariViewModelGlobal;

        public static MyPrenotatoViewModel MyPrenotatoViewModelGlobal
        {
            get { return _MyPrenotatoViewModelGlobal ?? (_MyPrenotatoViewModelGlobal = new MyPrenotatoViewModel()); }
            set { _MyPrenotatoViewModelGlobal = value; }
        }

        public static RicercaViaggioViewModel RicercaViaggioViewModelGlobal
        {
            get { return _RicercaViaggioViewModelGlobal ?? (_RicercaViaggioViewModelGlobal = new RicercaViaggioViewModel(null)); }
            set { _RicercaViaggioViewModelGlobal = value; }
        }

        public static CarnetViaggiViewModel CarnetViaggiViewModelGlobal
        {
            get { return _CarnetViaggiViewModelGlobal ?? (_CarnetViaggiViewModelGlobal = new CarnetViaggiViewModel(null)); }
            set { _CarnetViaggiViewModelGlobal = value; }
        }

        public static GestioneAbbonamentiViewModel GestioneAbbonamentiViewModelGlobal
        {
            get { return _GestioneAbbonamentiViewModelGlobal ?? (_GestioneAbbonamentiViewModelGlobal = new GestioneAbbonamentiViewModel()); }
            set { _GestioneAbbonamentiViewModelGlobal = value; }
        }

        public static CarrelloViewModel CarrelloViewModelGlobal
        {
            get { return _CarrelloViewModelGlobal ?? (_CarrelloViewModelGlobal = new CarrelloViewModel()); }
            set { _CarrelloViewModelGlobal = value; }
        }

        public static RicercaOrariViewModel RicercaOrariViewModelGlobal
        {
            get { return _RicercaOrariViewModelGlobal ?? (_RicercaOrariViewModelGlobal = new RicercaOrariViewModel()); }
            set { _RicercaOrariViewModelGlobal = value; }
        }
    }

    public static class AppVar
    {
        /// <summary>
        /// Seconds a notice stays on screen.
        /// </summary>
        public static int TimeOutDialog { get; set; } = 3;
    }
}
