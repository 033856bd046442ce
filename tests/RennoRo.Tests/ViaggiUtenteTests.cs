/*
 * Covers the logged user's bookings: listing, detail, reprint, cancellation, date change, the
 * history filter and repeating a trip. Purchases go through CompraABordo, which runs the whole
 * search and pay-on-board flow; results are checked on screen and in the in-process server's
 * state, which keeps the bookings of every earlier test.
 */
using System;
using System.Linq;
using System.Threading.Tasks;
using Xunit;
using static RennoRo.Tests.TelefonoDiProva;

namespace RennoRo.Tests
{
    public class ViaggiUtenteTests
    {
        /// <summary>Buys Roma - Pescara on the day, paid on board, logged in; ends on the order's page.</summary>
        static string CompraABordo(DateTime giorno)
        {
            CercaViaggio("Roma", "Pescara", giorno);
            Esegui("row 1 f217", "tap [Paga]");
            // After AvviaApp the user is logged out, so the first purchase logs in on the way and
            // taps Paga again to resume the payment.
            if (!VariabiliGlobali.IsLogged)
            {
                Accedi();
                Esegui("tap [Paga]");
            }
            // Steps through the checkout pages, choosing payment on board, up to the order page.
            return Esegui("tap >>", "tap >>", "tap Paga a bordo", "tap >>", "tap >>");
        }

        [Fact]
        public async Task IMieiViaggiDettaglioConQrRistampaEAnnullamento()
        {
            await AvviaApp();
            var giorno = Prossimo(DayOfWeek.Wednesday);
            Assert.Contains("Il tuo ordine", CompraABordo(giorno));

            Esegui("menu", "tap Area Utente");
            var lista = Esegui("tap I miei viaggi");
            Assert.Contains("Viaggio del " + giorno.ToString("dd/MM/yyyy"), lista);

            var dettaglio = Esegui("row 1");
            Assert.Contains("Dettaglio viaggio", dettaglio);

            Assert.Contains("[browser] http://127.0.0.1:", Esegui("tap Ristampa"));

            Esegui("tap Gestisci prenotazione");
            Assert.Contains("Annulla prenotazione", Dispositivo.Mostra());
            Esegui("answer Annulla prenotazione");
            Esegui("answer Sì");
            // Filters by travel date and takes the last match, because the server also holds
            // bookings made by other tests.
            var prenotazione = ServerDiProva.Stato.Prenotazioni.Last(p => p.DataViaggio == giorno);
            Assert.Equal("ANNULLATA", prenotazione.FlgStato);
        }

        [Fact]
        public async Task CambioDataDiUnViaggioPrenotato()
        {
            await AvviaApp();
            // The Friday after the next Thursday; the date change then moves the trip one day
            // later.
            var giorno = Prossimo(DayOfWeek.Thursday).AddDays(1);
            CompraABordo(giorno);
            var prenotazione = ServerDiProva.Stato.Prenotazioni.Last();
            Esegui("menu", "tap Area Utente", "tap I miei viaggi", "row 1", "tap Gestisci prenotazione", "answer Modifica data");

            var corse = Esegui("tap >>");
            Assert.Contains("Modifica data", corse);
            Assert.Contains(giorno.AddDays(1).ToString("dd/MM/yyyy"), corse);
            Esegui("row 1 cambia", "answer Sì");
            Esegui("answer OK");

            // The booking read before the change is the same record the server updates, so its
            // date now shows the new day.
            Assert.Equal(giorno.AddDays(1), prenotazione.DataViaggio);
        }

        [Fact]
        public async Task StoricoCollegaRitornoECambioFiltraERipeteIlViaggio()
        {
            await AvviaApp();
            var andata = Prossimo(DayOfWeek.Friday);
            CercaViaggio("Roma", "Campobasso", andata, andata.AddDays(1));
            // Two row taps: the first picks the outbound run, the second the return run.
            Esegui("row 1 f217", "row 1 f217", "tap [Paga]");
            Accedi();
            // Two more page steps than the one-way flow in CompraABordo.
            Esegui("tap [Paga]", "tap >>", "tap >>", "tap Paga a bordo", "tap >>", "tap >>", "tap >>", "tap >>");
            var ordine = Esegui("tap >>");
            Assert.Contains("Il tuo ordine", ordine);

            Esegui("menu", "tap Area Utente");
            Assert.Contains("Viaggio del " + andata.ToString("dd/MM/yyyy"), Esegui("tap I miei viaggi"));
            Assert.Contains("Ordina per", Esegui("tap Cerca"));
            // The filter's default week ends today, before the trip.
            Assert.DoesNotContain("Viaggio del " + andata.ToString("dd/MM/yyyy"), Esegui("tap CERCA"));
            // Sets both ends of the filter to the trip's day, so that day's booking is found.
            Esegui("tap Cerca", "focus Da", "pick " + andata.ToString("yyyy-MM-dd"), "focus A", "pick " + andata.ToString("yyyy-MM-dd"));
            Assert.Contains("Viaggio del " + andata.ToString("dd/MM/yyyy"), Esegui("tap CERCA"));
            Esegui("menu", "tap Area Utente", "tap I miei viaggi");
            var dettaglio = Esegui("row 1");
            Assert.Contains("Ritorno", dettaglio);
            Assert.Contains("12:00 - Campobasso", dettaglio);

            // Repeating the trip fills the search with the same stations, shown in quotes.
            var ripeti = Esegui("tap Ripeti viaggio");
            Assert.Contains("\"Roma Tiburtina\"", ripeti);
            Assert.Contains("\"Campobasso\"", ripeti);
        }
    }
}
