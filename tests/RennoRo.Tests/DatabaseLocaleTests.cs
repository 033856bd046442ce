/*
 * Exercises the local SQLite store on a new database file per test: the rule of a single preferred
 * line, clearing the lines, and the remembered user.
 */
using System.Collections.Generic;
using System.IO;
using System.Linq;
using RennoRo.Data;
using SQLite;
using Xunit;

namespace RennoRo.Tests
{
    public class DatabaseLocaleTests
    {
        /// <summary>
        /// A random file name in the temp folder gives each test its own empty database.
        /// </summary>
        static DatabaseLocale NuovoDb() =>
            new DatabaseLocale(new SQLiteConnection(Path.Combine(Path.GetTempPath(), Path.GetRandomFileName() + ".db3")));

        [Fact]
        public void LaLineaPreferitaEUnaSola()
        {
            var db = NuovoDb();
            db.SalvaTipoLinee(new List<TableTipoLinea>
            {
                new TableTipoLinea { ID = 3, DescTipoLinea = "Urbano", Preferita = true },
                new TableTipoLinea { ID = 7, DescTipoLinea = "Extraurbano" },
            });

            db.AggiornaLineaPreferita(7);

            Assert.Equal(new[] { 7 }, db.GetTipoLinee().Where(l => l.Preferita).Select(l => l.ID));
            db.CancellaTipoLinee();
            Assert.Empty(db.GetTipoLinee());
        }

        [Fact]
        public void RicordamiTieneUnSoloUtente()
        {
            var db = NuovoDb();
            Assert.Null(db.GetPrenotato());

            db.SalvaPrenotato(new TablePrenotato { emailPrenotato = "a@b.it", Ricordami = true });
            // After two saves in a row the read returns the later email, not the first.
            db.SalvaPrenotato(new TablePrenotato { emailPrenotato = "c@d.it", Ricordami = true });
            Assert.Equal("c@d.it", db.GetPrenotato().emailPrenotato);

            db.CancellaPrenotati();
            Assert.Null(db.GetPrenotato());
        }
    }
}
