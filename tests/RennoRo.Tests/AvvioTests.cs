/*
 * Startup tests that start the app on the test phone and check the menu entries it shows, the
 * login prompt in the user area, and the exit confirmation. They also check how the welcome
 * buttons and menu entries change with the company set in the globals. The last test changes the
 * company and configuration flags inside Dispositivo.Esegui. It clears the welcome-button list so
 * it is built again, and puts the company back and clears the list in finally so later tests start
 * from the usual setup.
 */
using System.Linq;
using System.Threading.Tasks;
using RennoRo.Base;
using RennoRo.Utility;
using Xunit;

namespace RennoRo.Tests
{
    public class AvvioTests
    {
        [Fact]
        public async Task IlMenuMostraLeVociCheLaConfigurazioneAccende()
        {
            var home = await TelefonoDiProva.AvviaApp();
            Assert.Contains("Biglietterie", home);

            // Comando returns the screen text after the command, so one call both opens the menu
            // and reads its entries.
            var menu = TelefonoDiProva.Dispositivo.Comando("menu");

            foreach (var voce in new[] { "Area Utente", "Carnet Viaggi", "Biglietti urbani", "Promozioni", "Biglietterie", "Segnalazioni", "Orari", "News", "Esci" })
            {
                Assert.Contains(voce, menu);
            }
        }

        [Fact]
        public async Task AreaUtenteDaDisconnessiChiedeIlLoginEdEsciChiude()
        {
            await TelefonoDiProva.AvviaApp();
            var dispositivo = TelefonoDiProva.Dispositivo;

            Assert.Contains("Per continuare accedi", dispositivo.Comando("tap Area Utente"));

            dispositivo.Comando("back");
            // Answering No to the question raised by back must leave the app running.
            dispositivo.Comando("answer No");
            Assert.False(TelefonoDiProva.AppChiusa);
            dispositivo.Comando("menu");
            Assert.Contains("Vuoi veramente uscire", dispositivo.Comando("tap Esci"));
            dispositivo.Comando("answer Sì");
            Assert.True(TelefonoDiProva.AppChiusa);
        }

        [Fact]
        public async Task PulsantiEVociDipendonoDallAzienda()
        {
            await TelefonoDiProva.AvviaApp();
            string azienda = VariabiliGlobali.azienda;
            try
            {
                TelefonoDiProva.Dispositivo.Esegui(() =>
                {
                    VariabiliGlobali.azienda = "DiMaioMobile";
                    // Clearing the list makes ReturnPulsantiBenvenuto build the buttons again for
                    // the company just set; otherwise the previous company's buttons could be
                    // checked.
                    Funzioni.ListaPulsantiBenvenuto = null;
                    Assert.Equal(PageType.News, Funzioni.ReturnPulsantiBenvenuto().Single(p => p.Row == 1 && p.Column == 1).PageType);
                    var voci = Funzioni.ReturnListaVociMenu();
                    // For this company the carnet and report entries are left out of the menu.
                    Assert.DoesNotContain(voci, v => v.PageType == PageType.CarnetViaggi || v.PageType == PageType.Segnalazioni);

                    VariabiliGlobali.azienda = "talvinix";
                    Funzioni.ListaPulsantiBenvenuto = null;
                    Assert.Equal(PageType.Info, Funzioni.ReturnPulsantiBenvenuto().Single(p => p.Row == 1 && p.Column == 1).PageType);
                    VariabiliGlobali.ConfigurazioneApp.IsVisibleNews = false;
                    VariabiliGlobali.ConfigurazioneApp.IsVisibleAcquistoUrbano = false;
                    voci = Funzioni.ReturnListaVociMenu();
                    Assert.DoesNotContain(voci, v => v.PageType == PageType.News || v.PageType == PageType.AcquistoUrbano);
                    // Even with news and urban purchase hidden, the highest order among the
                    // remaining menu entries is 98.
                    Assert.Equal(98, voci.Max(v => v.Ordine));
                });
            }
            finally
            {
                // Restores the company and clears the button list again, so the next test builds
                // the buttons for the usual company even when an assertion above failed.
                VariabiliGlobali.azienda = azienda;
                Funzioni.ListaPulsantiBenvenuto = null;
            }
        }
    }
}
