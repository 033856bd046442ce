namespace RennoRo.Data
{
    using System.Collections.Generic;
    using System.Linq;
    using SQLite;

    /// <summary>
    /// The app's local database (App.db): the operator's line types and the login's
    /// "remember me" record.
    /// </summary>
    public class DatabaseLocale
    {
        private readonly SQLiteConnection database;

        public DatabaseLocale(SQLiteConnection connection)
        {
            database = connection;
            database.CreateTable<TableTipoLinea>();
            database.CreateTable<TablePrenotato>();
        }

        public List<TableTipoLinea> GetTipoLinee()
        {
            return database.Table<TableTipoLinea>().OrderBy(t => t.ID).ToList();
        }

        public void CancellaTipoLinee()
        {
            database.DeleteAll<TableTipoLinea>();
        }

        public void SalvaTipoLinee(List<TableTipoLinea> listaTipoLinee)
        {
            database.InsertAll(listaTipoLinee);
        }

        /// <summary>
        /// The line with this ID becomes the only preferred one.
        /// </summary>
        public void AggiornaLineaPreferita(int id)
        {
            database.Execute("UPDATE TableTipoLinea SET Preferita = (ID = ?)", id);
        }

        /// <summary>
        /// The stored record, null when there is none.
        /// </summary>
        public TablePrenotato GetPrenotato()
        {
            return database.Table<TablePrenotato>().FirstOrDefault();
        }

        /// <summary>
        /// Keeps one record only: the new one replaces whatever was stored.
        /// </summary>
        public void SalvaPrenotato(TablePrenotato prenotato)
        {
            database.RunInTransaction(() =>
            {
                database.DeleteAll<TablePrenotato>();
                database.Insert(prenotato);
            });
        }

        public void CancellaPrenotati()
        {
            database.DeleteAll<TablePrenotato>();
        }
    }
}
