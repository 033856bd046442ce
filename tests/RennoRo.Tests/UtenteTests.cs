/*
 * Drives the app through its screens with text commands, covering login, registration, password
 * recovery, profile changes, account deletion and promotions. Each test restarts the app through
 * AvviaApp, which resets the global state, while the server and its accounts persist across tests,
 * so each registration uses its own email.
 */
using System;
using System.Linq;
using System.Threading.Tasks;
using Xunit;
using static RennoRo.Tests.TelefonoDiProva;

namespace RennoRo.Tests
{
    public class UtenteTests
    {
        [Fact]
        public async Task LoginRifiutatoPoiRiuscitoConRicordamiELogout()
        {
            await AvviaApp();
            Esegui("tap Login");
            // A wrong password shows the error in an alert, which has to be answered before the
            // next command.
            Assert.Contains("Email o password non corretti.", Accedi(password: "sbagliata"));
            // Ricordami is turned on before the second attempt, so the successful login is stored
            // in the local database.
            Esegui("answer OK", "toggle Ricordami");

            Assert.Contains("Ciao, Mario Rossi", Accedi());
            Assert.Equal("mario.rossi@example.it", App.db.GetPrenotato().emailPrenotato);

            var dopo = Esegui("tap Logout");
            Assert.Contains("Hai effettuato il logout", dopo);
            Assert.False(VariabiliGlobali.IsLogged);
            // Once logged out, the menu shows the "Bentornato" greeting.
            Assert.Contains("Bentornato", Esegui("menu"));
        }

        [Fact]
        public async Task RegistrazioneControllaICampiEPoiPermetteIlLogin()
        {
            await AvviaApp();
            Esegui("tap Login", "tap Registrati", "type entryCognome Bianchi", "type entryNome Anna", "type entryEmail anna.bianchi", "type entryTelefono 0864123456",
                "type entryPsw Segreta123", "type entryRipetiPsw Segreta123");
            // Validation runs in a fixed order: an email without a domain is rejected first, then
            // the unchecked general conditions, then the unchecked personal data consent, each
            // with its own message.
            Assert.Contains("Campo email non valido.", Esegui("tap [Registrati]"));
            Esegui("type entryEmail anna.bianchi@example.it");
            Assert.Contains("Campi obbligatori.", Esegui("tap [Registrati]"));
            Esegui("toggle switchCondizioniGenerali");
            Assert.Contains("Campo obbligatorio.", Esegui("tap [Registrati]"));
            Esegui("toggle switchDatiPersonali");

            Assert.Contains("Registrazione completata", Esegui("tap [Registrati]"));
            Esegui("answer OK");
            Assert.Contains("Ciao, Anna Bianchi", Accedi("anna.bianchi@example.it", "Segreta123"));
            Esegui("tap Logout");
            // Same email again with a different phone: the server rejects it as an existing
            // account.
            Esegui("tap Login", "tap Registrati", "type entryCognome Bianchi", "type entryNome Anna", "type entryEmail anna.bianchi@example.it",
                "type entryTelefono 1", "type entryPsw Segreta123", "type entryRipetiPsw Segreta123", "toggle switchCondizioniGenerali", "toggle switchDatiPersonali");
            Assert.Contains("Esiste già un account", Esegui("tap [Registrati]"));
        }

        [Fact]
        public async Task PasswordDimenticataProfiloEdEliminazioneAccount()
        {
            await AvviaApp();
            Esegui("tap Login", "tap Registrati", "type entryCognome Verdi", "type entryNome Luca", "type entryEmail luca.verdi@example.it", "type entryTelefono 06123",
                "type entryPsw Vecchia123", "type entryRipetiPsw Vecchia123", "toggle switchCondizioniGenerali", "toggle switchDatiPersonali", "tap [Registrati]", "answer OK");

            Esegui("tap Login", "tap Password dimenticata", "type entryEmailUtente luca.verdi@example.it");
            var inviata = Esegui("tap Invia nuova password");
            Assert.Contains("Ti abbiamo inviato la nuova password", inviata);
            // The new password is read from the alert text, between the fixed phrase and the end
            // of that line.
            string nuova = inviata.Split("La tua nuova password è ")[1].Split('\n')[0].Trim();
            Esegui("answer OK");
            Esegui("tap Login");
            Assert.Contains("Ciao, Luca Verdi", Accedi("luca.verdi@example.it", nuova));

            Esegui("tap Il mio profilo", "type entryTelefono 0864999");
            Assert.Contains("Profilo aggiornato.", Esegui("tap Salva modifiche"));
            Esegui("answer OK");
            // The saved phone is checked on the shared profile view model rather than on the
            // screen.
            Assert.Equal("0864999", VariabiliGlobali.MyPrenotatoViewModelGlobal.MyPrenotato.Telefono);

            Esegui("tap Il mio profilo", "tap Elimina profilo", "tap Elimina il mio profilo");
            // Deletion asks for confirmation; answering Sì deletes the account and logs out, and
            // the old password no longer works afterwards.
            Assert.Contains("eliminato", Esegui("answer Sì"));
            Esegui("answer OK");
            Assert.False(VariabiliGlobali.IsLogged);
            Esegui("tap Login");
            Assert.Contains("Email o password non corretti.", Accedi("luca.verdi@example.it", nuova));
        }

        [Fact]
        public async Task PromozioniAttiveEPaginaDellePromozioni()
        {
            await AvviaApp();
            var pagina = Esegui("menu", "tap Promozioni");
            // Without login each promotion asks the user to sign in, and opening the web login
            // route shows the same prompt.
            Assert.Contains("Accedi per attivarla", pagina);
            Assert.Contains("Per continuare accedi", Esegui("web /obderenbusmobile/Login"));
            Accedi();

            // Once logged in, the activation page opens in the external browser at the server's
            // address.
            var attivazione = Esegui("web /obderenbusmobile/StampaDirettaAttivazionePromozione?idPrenotato=1&idPromozione=1");
            Assert.Contains("[browser] http://127.0.0.1:", attivazione);
            Assert.Contains("Attiva", attivazione);

            Esegui("menu", "tap Area Utente");
            Assert.Contains("Sconto giovani", Esegui("tap Promozioni attive"));

            // A trip booked with the promotion is listed under it at the next login, and opens.
            var venerdi = Prossimo(DayOfWeek.Friday);
            Esegui("menu", "tap Home");
            CercaViaggio("Roma", "Pescara", venerdi);
            // On the first run the promotion is chosen and applied before paying on board.
            Esegui("row 1 f217", "tap Scegli promozione", "tap Sconto giovani", "tap Applica");
            Esegui("tap [Paga]", "tap >>", "tap >>", "tap Paga a bordo", "tap >>", "tap >>");
            Esegui("menu", "tap Area Utente", "tap Logout", "tap Login");
            Accedi();
            // The first row opens the promotion, the second the trip booked with it.
            var dettaglio = Esegui("menu", "tap Area Utente", "tap Promozioni attive", "row 1", "row 1");
            Assert.Contains("Dettaglio viaggio", dettaglio);
            Assert.Contains("Data: " + venerdi.ToString("dd/MM/yyyy"), dettaglio);
        }
    }
}
