namespace RennoRo
{
    using RennoRo.Data;
    using RennoRo.Models;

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
    }

    public static class AppVar
    {
        /// <summary>
        /// Seconds a notice stays on screen.
        /// </summary>
        public static int TimeOutDialog { get; set; } = 3;
    }
}
