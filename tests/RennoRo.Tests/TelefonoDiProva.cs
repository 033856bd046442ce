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
            return Dispositivo.Avvia(() => new App());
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
