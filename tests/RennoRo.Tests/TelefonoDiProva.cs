using System.IO;
using System.Threading.Tasks;
using ConsoleDevice;
using RennoRo.Interface;
using SQLite;
using Xamarin.Forms;

namespace RennoRo.Tests
{
    /// <summary>
    /// The app started as the head starts it, on the phone stand-in, against the server started
    /// in-process. Closing the app is recorded instead of ending the test run.
    /// </summary>
    public static class TelefonoDiProva
    {
        public static Dispositivo Dispositivo { get; private set; }

        public static bool AppChiusa { get; set; }

        public static async Task<string> AvviaApp()
        {
            await ServerDiProva.Avvia();
            if (Dispositivo == null)
            {
                Dispositivo = Dispositivo.Init(TextWriter.Null);
                DependencyService.Register<ICloseApp, ChiusuraDiProva>();
                DependencyService.Register<ISQLite, DatabaseDiProva>();
            }
            AppChiusa = false;
            Dispositivo.Esegui(() =>
            {
                // A new start of the program: the app's global state as a new process has it.
                while (Rg.Plugins.Popup.Services.PopupNavigation.Instance.PopupStack.Count > 0)
                {
                    Rg.Plugins.Popup.Services.PopupNavigation.Instance.PopAsync();
                }
                VariabiliGlobali.IsLogged = false;
                VariabiliGlobali.PopupAperti = false;
                VariabiliGlobali.DatiRicercaImpostati = false;
                VariabiliGlobali.ConfigurazioneApp = null;
                VariabiliGlobali.lineaPreferita = null;
                VariabiliGlobali.datiPrenotazione = new Models.DatiPrenotazioneUrbana();
                VariabiliGlobali.MyPrenotatoViewModelGlobal = null;
                VariabiliGlobali.RicercaViaggioViewModelGlobal = null;
                VariabiliGlobali.CarnetViaggiViewModelGlobal = null;
                VariabiliGlobali.GestioneAbbonamentiViewModelGlobal = null;
                VariabiliGlobali.CarrelloViewModelGlobal = null;
                VariabiliGlobali.RicercaOrariViewModelGlobal = null;
                Utility.Funzioni.ListaPulsantiBenvenuto = null;
            });
            return Dispositivo.Avvia(() => new App());
        }

        /// <summary>Runs the commands in order; answers the last screen.</summary>
        public static string Esegui(params string[] comandi)
        {
            string schermo = null;
            foreach (var comando in comandi)
            {
                schermo = Dispositivo.Comando(comando);
            }
            return schermo;
        }

        /// <summary>Picks a day on the calendar page shown.</summary>
        public static string ScegliData(System.DateTime data)
        {
            if (data.Month != System.DateTime.Today.Month)
            {
                Esegui("tap >>");
            }
            return Esegui("tap " + data.Day, "tap Conferma");
        }

        /// <summary>The next day from tomorrow on that falls on the given weekday.</summary>
        public static System.DateTime Prossimo(System.DayOfWeek giorno)
        {
            var data = System.DateTime.Today.AddDays(1);
            while (data.DayOfWeek != giorno)
            {
                data = data.AddDays(1);
            }
            return data;
        }

        /// <summary>From the home page: searches the trip and answers the outbound runs.</summary>
        public static string CercaViaggio(string da, string a, System.DateTime andata, System.DateTime? ritorno = null, int passeggeri = 1)
        {
            Esegui("tap Acquista", "focus Partenza", "tap " + da, "focus Arrivo", "tap " + a, "focus andata");
            ScegliData(andata);
            if (ritorno.HasValue)
            {
                Esegui("toggle switchAndataERitorno", "focus ritorno");
                ScegliData(ritorno.Value);
            }
            for (int i = 0; i < passeggeri; i++)
            {
                Esegui("tap [+]");
            }
            return Esegui("tap Cerca");
        }

        public static string Accedi(string email = "mario.rossi@example.it", string password = "Rossi2026!")
        {
            return Esegui("type entryEmail " + email, "type entryPsw " + password, "tap Login");
        }

        class ChiusuraDiProva : ICloseApp
        {
            public void ChiudiApp() => AppChiusa = true;
        }

        class DatabaseDiProva : ISQLite
        {
            public SQLiteConnection GetConnection() =>
                new SQLiteConnection(Path.Combine(Path.GetTempPath(), Path.GetRandomFileName() + ".db3"));
        }
    }
}
