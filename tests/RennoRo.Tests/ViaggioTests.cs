/*
 * Runs the trip search and purchase flows through the app's screens and checks the outcome in the
 * in-process server's state, plus a few server rules called directly through ServiziBase. Cases
 * cover direct and connecting runs, a network failure on the round-trip toggle, a phone culture
 * with another date separator, payment on board with seat choice, invoice fields, and card payment
 * that succeeds only once the order is marked paid.
 */
using System;
using System.Globalization;
using System.Linq;
using System.Threading.Tasks;
using RennoRo.Models;
using RennoRo.Services;
using Xunit;
using static RennoRo.Tests.TelefonoDiProva;

namespace RennoRo.Tests
{
    public class ViaggioTests
    {
        [Fact]
        public async Task LaRicercaMostraLeCorseDirettaEConCambio()
        {
            await AvviaApp();
            var lunedi = Prossimo(DayOfWeek.Monday);

            var corse = CercaViaggio("Roma", "Campobasso", lunedi);

            Assert.Contains("Viaggio di andata", corse);
            // The Monday search lists both a direct run and one with a change at Sulmona.
            Assert.Contains("07:00 => ROMA TIBURTINA", corse);
            Assert.Contains("12:00 => CAMPOBASSO", corse);
            Assert.Contains("Cambio a Sulmona", corse);
            Assert.Contains(lunedi.ToString("dd/MM/yyyy"), corse);

            // A connection that waits past midnight counts the wait, not a day less.
            var notte = new MyCorsaCoincidenza
            {
                CorsaA = new MyCorsa { OraP = new TimeSpan(22, 0, 0), OraA = new TimeSpan(23, 40, 0) },
                CorsaB = new MyCorsa { OraP = new TimeSpan(0, 20, 0), OraA = new TimeSpan(1, 0, 0) },
            };
            // 22:00 to 23:40 is 1h 40m, the wait until 00:20 is 40m and the second leg 40m: 3h in
            // all, with no day subtracted.
            Assert.Equal(new TimeSpan(3, 0, 0), notte.Durata);
        }

        [Fact]
        public async Task AndataERitornoSenzaReteTornaIndietroUnaSolaVolta()
        {
            await AvviaApp();
            Esegui("tap Acquista", "focus Partenza", "tap Roma", "focus Arrivo", "tap Pescara");
            // Repoints later requests at port 1 so that the call made by the round-trip toggle
            // fails and shows an alert.
            VariabiliGlobali.RestUrl = "http://127.0.0.1:1/{0}/{1}";
            Assert.Contains("[avviso]", Esegui("toggle switchAndataERitorno"));

            var schermo = Esegui("answer OK");

            // After the alert the switch is turned back off, and no second alert follows.
            Assert.Contains("switchAndataERitorno: no", schermo);
            Assert.DoesNotContain("[avviso]", schermo);
        }

        [Fact]
        public async Task IlCalendarioFunzionaConIlSeparatoreDiDataDelTelefono()
        {
            await AvviaApp();
            // de-DE writes dates with dots, yet the calendar must still pick the day and show it
            // in dd/MM/yyyy form; the finally block restores it-IT for later tests.
            CultureInfo.DefaultThreadCurrentCulture = new CultureInfo("de-DE");
            try
            {
                // A week after the next Monday, so the day may fall in the next month, and
                // ScegliData then pages forward.
                var giorno = Prossimo(DayOfWeek.Monday).AddDays(7);
                Assert.Contains(giorno.ToString("dd/MM/yyyy", CultureInfo.InvariantCulture), CercaViaggio("Roma", "Campobasso", giorno));
            }
            finally
            {
                CultureInfo.DefaultThreadCurrentCulture = new CultureInfo("it-IT");
            }
        }

        [Fact]
        public async Task AcquistoConPagamentoABordoConfermaLaPrenotazione()
        {
            await AvviaApp();
            CercaViaggio("Roma", "Pescara", Prossimo(DayOfWeek.Friday));
            Assert.Contains("Totale:", Esegui("row 1 f217"));
            Esegui("tap [Paga]");
            Accedi();
            Esegui("tap [Paga]", "tap >>", "tap >>", "tap Paga a bordo", "tap >>");
            // The seat page offers verde; tapping it and then bus 30 selects seat 30.
            Assert.Contains("verde", Dispositivo.Mostra());
            Esegui("tap verde");
            Assert.Contains("bus 30 verde", Esegui("tap bus 30"));

            var ordine = Esegui("tap >>");

            Assert.Contains("Il tuo ordine", ordine);
            Assert.Contains("Roma Tiburtina", ordine);
            var prenotazione = ServerDiProva.Stato.Prenotazioni.Last();
            // The server records the booking as confirmed, with FlgTelefonica "S" and seat 30, and
            // the cart is emptied.
            Assert.Equal("CONFERMATA", prenotazione.FlgStato);
            Assert.Equal("S", prenotazione.FlgTelefonica);
            Assert.Equal(30, prenotazione.NumeroPosto);
            Assert.Empty(VariabiliGlobali.CarrelloViewModelGlobal.ListaDatiCarrello);
        }

        [Fact]
        public async Task LaFatturaAziendaSpentaTogliIlModulo()
        {
            await AvviaApp();
            CercaViaggio("Roma", "Pescara", Prossimo(DayOfWeek.Friday));
            Esegui("row 1 f217", "tap [Paga]");
            Accedi();
            // Asking for an invoice, turning on zienda and then choosing SOCIETÀ adds the Ragione
            // sociale field; turning zienda off again removes it.
            Esegui("tap [Paga]", "tap >>", "toggle switchRichiediFattura", "toggle zienda");
            Assert.Contains("Ragione sociale", Esegui("pick Seleziona SOCIETÀ"));

            Assert.DoesNotContain("Ragione sociale", Esegui("toggle zienda"));
        }

        [Fact]
        public async Task IlPagamentoConCartaRiesceSoloSeLOrdineEPagato()
        {
            await AvviaApp();
            CercaViaggio("Tivoli", "Avezzano", Prossimo(DayOfWeek.Friday));
            Esegui("row 1 f217", "tap [Paga]");
            Accedi();
            Esegui("tap [Paga]", "tap >>", "tap >>", "tap Carte di credito", "tap >>", "tap >>");
            // The first card payment fails because the server has not marked the order paid, and
            // the item stays in the cart.
            Assert.Contains("Si è verificato un errore durante il pagamento", Esegui("tap >>"));
            Esegui("answer OK");
            Assert.Single(VariabiliGlobali.CarrelloViewModelGlobal.ListaDatiCarrello);

            // The cart entry's key is the order's guid on the server.
            var guid = VariabiliGlobali.CarrelloViewModelGlobal.ListaDatiCarrello[0].Key;
            ServerDiProva.Stato.SegnaPagato(guid);
            Esegui("tap [Paga]", "tap >>", "tap >>", "tap Carte di credito", "tap >>", "tap >>");
            var ordine = Esegui("tap >>");

            Assert.Contains("Il tuo ordine", ordine);
            Assert.All(ServerDiProva.Stato.Ordini[guid].Righe, r => Assert.Equal("S", r.FlgPagata));
        }

        [Fact]
        public async Task RegoleDelServerSuPostiRitornoEPromozioni()
        {
            await ServerDiProva.Avvia();
            var lunedi = Prossimo(DayOfWeek.Monday);
            using (var servizi = new ServiziBase(VariabiliGlobali.Username, VariabiliGlobali.Password))
            {
                var ar = (await servizi.RecuperaListaTitoliAcquistabiliAsync(1, 5, true)).Single();
                Assert.Equal("AR", ar.Flg_TipoVal);
                var limite = await servizi.CheckMaxDataRitornoAsync(new DatiRicerca { dataP = lunedi, AR = true, Titoli = { new TitoloObj { id = ar.Id, value = 1 } } });
                // The return limit, the second element of the answer, is 30 days after the
                // outbound date.
                Assert.Equal(lunedi.AddDays(30), DateTime.Parse(limite[1]));

                var ricerca = new DatiRicerca { idNodoDa = 1, idNodoA = 5, dataP = lunedi, Titoli = { new TitoloObj { id = 1, value = 40 } } };
                var corse = await servizi.RecuperaListaCorseAsync(ricerca, null);
                var corsa = corse.Corse.First();
                Assert.Contains("DISPONIBILI", corsa.PostiRimasti);
                // The run list still reports seats available, yet the check for 40 passengers
                // rejects the run.
                var errore = await Assert.ThrowsAsync<Exception>(() => servizi.ControlloCorseBIS(corsa, ricerca));
                Assert.Contains("non ci sono 40 posti liberi", errore.Message);

                ricerca.Titoli[0].value = 1;
                corsa = (await servizi.RecuperaListaCorseAsync(ricerca, null)).Corse.First();
                Assert.Equal(2, corsa.promozioneCorsa.Id);
                // With one passenger promotion 2 applies, a 15% discount rounded to cents: a cost
                // of 10.00 gives 8.50.
                Assert.Equal(Math.Round(corsa.Costo * 0.85m, 2), corsa.CostoTotale);

                ricerca.dataP = DateTime.Today;
                // For today only runs leaving after the current time are returned.
                Assert.All((await servizi.RecuperaListaCorseAsync(ricerca, null)).Corse, c => Assert.True(DateTime.Today + c.OraP > DateTime.Now));
            }
        }
    }
}
