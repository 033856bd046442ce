/*
 * Calls the service client directly against the in-process server: loading the app configuration,
 * and the error text on bad service credentials.
 */
using System;
using System.Threading.Tasks;
using RennoRo.Services;
using Xunit;

namespace RennoRo.Tests
{
    public class ServiziBaseTests
    {
        [Fact]
        public async Task LaConfigurazioneArrivaDalServer()
        {
            await ServerDiProva.Avvia();
            // Cleared first so the asserts prove the call itself filled the configuration.
            VariabiliGlobali.ConfigurazioneApp = null;

            using (var servizi = new ServiziBase(VariabiliGlobali.Username, VariabiliGlobali.Password))
            {
                await servizi.GetConfigurazioneApp();
            }

            Assert.Equal("1:Extraurbane;2:Urbane", VariabiliGlobali.ConfigurazioneApp.CodificaLinee);
            // The line link points at the in-process server's own address.
            Assert.StartsWith("http://127.0.0.1:", VariabiliGlobali.ConfigurazioneApp.listaPulsantiOrari[0].listaLinee[0].link);
        }

        [Fact]
        public async Task PasswordDelServizioErrataDaIlMessaggioDelServer()
        {
            await ServerDiProva.Avvia();

            using (var servizi = new ServiziBase(VariabiliGlobali.Username, "sbagliata"))
            {
                // A wrong service password surfaces as a plain Exception carrying the server's
                // message.
                var errore = await Assert.ThrowsAsync<Exception>(() => servizi.GetConfigurazioneApp());
                Assert.Equal("Credenziali del servizio non valide.", errore.Message);
            }
        }
    }
}
