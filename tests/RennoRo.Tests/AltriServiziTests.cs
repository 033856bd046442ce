using System;
using System.Linq;
using System.Threading.Tasks;
using Xunit;
using static RennoRo.Tests.TelefonoDiProva;

namespace RennoRo.Tests
{
    public class AltriServiziTests
    {
        /// <summary>From the cart, logged in: pays by card a cart the billing stand-in was told is paid.</summary>
        static string PagaConCarta()
        {
            // The first cart entry's Key is the order's GuidWeb. It must be marked paid before the
            // card steps run, so that they end on the confirmed order rather than on a refusal
            // like the one the urban-ticket test checks for.
            ServerDiProva.Stato.SegnaPagato(VariabiliGlobali.CarrelloViewModelGlobal.ListaDatiCarrello[0].Key);
            // Returns the screen text after the last step. Callers look in it for the order page
            // or the ticket detail.
            return Esegui("tap [Paga]", "tap >>", "tap >>", "tap Carte di credito", "tap >>", "tap >>");
        }

        [Fact]
        public async Task CarnetAcquistatoPagaUnViaggioEScalaLaCorsa()
        {
            await AvviaApp();
            Esegui("tap Login");
            Accedi();
            var domani = DateTime.Today.AddDays(1);
            Esegui("menu", "tap Carnet Viaggi", "focus Nodo Partenza", "tap Tivoli", "focus Nodo Arrivo", "tap Sulmona", "focus linea", "row 1");
            // Validity starts tomorrow, and the cart row must show that same day in dd/MM/yyyy
            // form.
            Esegui("focus validità", "pick " + domani.ToString("yyyy-MM-dd"));
            Assert.Contains("Carnet 10 corse", Esegui("tap Cerca"));
            Assert.Contains("CARNET 10 CORSE | Validità: " + domani.ToString("dd/MM/yyyy"), Esegui("row 1 icona"));
            Assert.Contains("Il tuo ordine", PagaConCarta());
            // The carnet just bought is the latest carnet among the server's confirmed bookings.
            // The test keeps this reference so it can check the trip count after spending the
            // carnet.
            var carnet = ServerDiProva.Stato.Prenotazioni.Last(p => p.IsCarnet);
            Assert.Equal("S", carnet.FlgPagata);
            Esegui("menu", "tap Area Utente", "tap I miei viaggi");
            var dettaglio = Esegui("row 1");
            Assert.Contains("Dettaglio carnet", dettaglio);
            // The carnet has not been used yet, so all 10 trips remain.
            Assert.Contains("Corse residue: 10", dettaglio);
            Assert.Contains("[browser] http://127.0.0.1:", Esegui("tap Ristampa"));

            Esegui("menu", "tap Home");
            CercaViaggio("Tivoli", "Sulmona", Prossimo(DayOfWeek.Saturday));
            Esegui("row 1 f217");
            // Picks the carnet by its booking code, so the trip is paid from it rather than by
            // card.
            Esegui("pick PickerCarnet " + carnet.CodicePrenotazione);
            var carrello = Esegui("tap Applica carnet");

            // With the carnet applied the cart is free, and the server counts exactly one trip
            // taken from the carnet.
            Assert.Contains("Totale: 0,00 €", carrello);
            Assert.Equal(1, carnet.PostiEvasi);
        }

        [Fact]
        public async Task AbbonamentoAcquistatoMostraIlQr()
        {
            await AvviaApp();
            Esegui("tap Area Utente");
            Accedi();
            Esegui("tap Acquista o rinnova", "focus abbonato", "row 2", "focus partenza", "row 4", "focus destinazione");
            Esegui("tap Campobasso", "focus linea", "row 1", "focus titolo");
            var scelto = Esegui("row 1");
            // With the default start of today, the ticket ends the day before the same day next
            // month, so the shown end is today plus one month minus one day.
            Assert.Contains(DateTime.Today.AddMonths(1).AddDays(-1).ToString("dd/MM/yyyy"), scelto);
            var settimana = DateTime.Today.AddDays(7);
            // Moving the start a week ahead moves the end with it, to the new start plus one month
            // minus one day.
            Assert.Contains(settimana.AddMonths(1).AddDays(-1).ToString("dd/MM/yyyy"), Esegui("focus validità", "pick " + settimana.ToString("yyyy-MM-dd")));
            // The start is set back to today before buying, so the ticket is valid for the trip
            // searched later.
            Esegui("focus validità", "pick " + DateTime.Today.ToString("yyyy-MM-dd"));
            Assert.Contains("Abbonamento mensile", Esegui("tap [Acquista]"));

            var dettaglio = PagaConCarta();

            Assert.Contains("Dettaglio abbonamento", dettaglio);
            Assert.Contains("[QR ", dettaglio);
            Assert.Contains("Rossi Giulia", dettaglio);

            // The season ticket books trips for a customer whose preferred lines are the urban ones.
            Esegui("menu", "tap Impostazioni", "pick PickerCodificaLinee Urbane", "menu", "tap Ricerca Viaggio", "tap tessera");
            // Choosing the holder fills in the season ticket's own endpoints as departure and
            // arrival.
            var ricerca = Esegui("row 1 Rossi Giulia");
            Assert.Contains("Sulmona", ricerca);
            Assert.Contains("Campobasso", ricerca);
            Esegui("focus andata");
            ScegliData(Prossimo(DayOfWeek.Saturday));
            var corse = Esegui("tap Cerca");
            // A trip covered by the season ticket costs nothing.
            Assert.Contains("Costo: 0,00", corse);
        }

        [Fact]
        public async Task BigliettoUrbanoPagatoSoloDopoIlPagamento()
        {
            await AvviaApp();
            Esegui("menu", "tap Biglietti urbani");
            Accedi();
            var rifiutato = Esegui("row 1");
            // No paid mark exists yet, so the first payment attempt is refused and must show no
            // success text.
            Assert.Contains("Pagamento non autorizzato", rifiutato);
            Assert.DoesNotContain("Pagamento avvenuto", rifiutato);

            // The GuidWeb of the urban booking the app has just opened.
            string guid = VariabiliGlobali.datiPrenotazione.GuidWeb;
            ServerDiProva.Stato.SegnaPagato(guid);
            // Once the GuidWeb is marked paid, reloading the payment page for it reports success,
            // so the paid state is read anew on each page request.
            var pagato = Esegui("web Payment/AcquistaViaggioTest?guidWeb=" + guid);
            Assert.Contains("Pagamento avvenuto con successo.", pagato);
        }

        [Fact]
        public async Task NewsOrariBiglietterieContattiSegnalazioniEImpostazioni()
        {
            await AvviaApp();
            Assert.Contains("1. 10/12/2026 | Nuova linea per Campobasso", Esegui("menu", "tap News"));
            Assert.Contains("La linea 2 collega Sulmona", Esegui("row 1"));

            Esegui("menu", "tap Orari", "focus Partenza", "tap Roma", "focus Arrivo", "tap Isernia");
            Assert.Contains("Orari Roma Tiburtina - Isernia", Esegui("tap Cerca l'orario"));
            // The app may build the timetable address with either host name, so the text is
            // normalised before the prefix check.
            Assert.Contains("[browser] http://127.0.0.1:", Esegui("back", "pick Orari Linea 2").Replace("localhost", "127.0.0.1"));

            Esegui("menu", "tap Biglietterie", "type searchBar pescara");
            // This ticket office has no coordinates, so the app shows a message instead of opening
            // a map.
            Assert.Contains("Posizione non disponibile", Esegui("row 1"));
            Esegui("type searchBar sulmona");
            Assert.Contains("[browser] http://maps.google.com/?q=42.0480,13.9262", Esegui("row 1"));

            Assert.Contains("[apri] mailto:info@obderenbus.example", Esegui("menu", "tap Contatti", "tap info@"));
            Assert.Contains("[browser] https://www.obderenbus.example/", Esegui("tap https://www"));
            // The spaces in the phone number reach the tel: URI escaped as %20.
            Assert.Contains("[apri] tel:+39%200864%20555010", Esegui("tap 555010"));
            Assert.Contains("[apri] mailto:segnalazioni@obderenbus.example?subject=Segnalazione", Esegui("menu", "tap Segnalazioni", "tap Invia segnalazione"));

            Esegui("menu", "tap Impostazioni", "pick PickerCodificaLinee Urbane");
            // Choosing urban lines in settings stores ID 2 as the one preferred line in the local
            // database and also sets the global preferred line.
            Assert.Equal(2, App.db.GetTipoLinee().Single(l => l.Preferita).ID);
            Assert.Equal(2, VariabiliGlobali.lineaPreferita.ID);
        }
    }
}
