using System;
using System.IO;
using ConsoleDevice;
using RennoRo.Interface;
using SQLite;
using Xamarin.Forms;

namespace RennoRo.Droid
{
    /// <summary>
    /// Starts the phone, registers the app's platform services and loads the app; then the touch
    /// commands come from standard input.
    /// </summary>
    public class MainActivity
    {
        public static void Main(string[] args)
        {
            Dispositivo dispositivo = Dispositivo.Init();
            DependencyService.Register<ICloseApp, CloseApp>();
            DependencyService.Register<ISQLite, SQLiteDroid>();
            dispositivo.Avvia(() => new App());
            dispositivo.Esegui(Console.In);
        }
    }

    /// <summary>
    /// Closing the app ends the program.
    /// </summary>
    public class CloseApp : ICloseApp
    {
        public void ChiudiApp()
        {
            Environment.Exit(0);
        }
    }

    /// <summary>
    /// The app's database file in the user's local data folder.
    /// </summary>
    public class SQLiteDroid : ISQLite
    {
        public SQLiteConnection GetConnection()
        {
            string cartella = Path.Combine(Environment.GetFolderPath(Environment.SpecialFolder.LocalApplicationData), "RennoRo");
            Directory.CreateDirectory(cartella);
            return new SQLiteConnection(Path.Combine(cartella, "RennoRo.db3"));
        }
    }
}
