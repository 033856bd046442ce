using System.Linq;
using System.Threading.Tasks;
using Microsoft.AspNetCore.Builder;
using RennoRoServer;
using Xunit;

[assembly: CollectionBehavior(DisableTestParallelization = true)]

namespace RennoRo.Tests
{
    /// <summary>
    /// The server stand-in started in-process on a free 127.0.0.1 port, with the app pointed at it.
    /// </summary>
    public static class ServerDiProva
    {
        static WebApplication server;

        /// <summary>The server's state: a test marks orders paid through it.</summary>
        public static StatoServer Stato => server.Services.GetService(typeof(Servizi)) is Servizi servizi ? servizi.Stato : null;

        public static async Task Avvia()
        {
            if (server == null)
            {
                server = ServerRennoRo.Crea(new[] { "--urls", "http://127.0.0.1:0" });
                await server.StartAsync();
            }
            VariabiliGlobali.RestUrl = server.Urls.First() + "/{0}/{1}";
            VariabiliGlobali.Username = "rennoroapp";
            VariabiliGlobali.Password = "R3nn0R0-app";
        }
    }
}
