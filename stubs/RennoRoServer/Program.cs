// Stand-in for the operator's booking server: answers the app's calls (POST /{azienda}/Api/{metodo},
// HTTP Basic with the app's service credentials) from Dati.json and the state it keeps in memory.
using System;
using System.IO;
using System.Linq;
using System.Reflection;
using System.Text;
using System.Threading.Tasks;
using Microsoft.AspNetCore.Builder;
using Microsoft.AspNetCore.Http;
using Microsoft.Extensions.DependencyInjection;
using Microsoft.Extensions.Logging;
using Newtonsoft.Json;
using Newtonsoft.Json.Linq;

namespace RennoRoServer
{
    public static class ServerRennoRo
    {
        public static void Main(string[] args)
        {
            Crea(args).Run();
        }

        /// <summary>
        /// The server over the given data file (Dati.json beside the program when null).
        /// </summary>
        public static WebApplication Crea(string[] args, string fileDati = null)
        {
            var dati = DatiServer.Carica(fileDati ?? Path.Combine(AppContext.BaseDirectory, "Dati.json"));
            var servizi = new Servizi(dati);
            var builder = WebApplication.CreateBuilder(args);
            builder.Services.AddSingleton(servizi);
            builder.Logging.SetMinimumLevel(LogLevel.Warning);
            var app = builder.Build();
            Pagine.Mappa(app, servizi, dati);

            app.MapPost("/{azienda}/Api/{metodo}", async (HttpContext ctx, string azienda, string metodo) =>
            {
                if (!string.Equals(azienda, dati.Azienda, StringComparison.OrdinalIgnoreCase))
                {
                    return Results.Text("Azienda sconosciuta: " + azienda + ".", statusCode: 404);
                }
                if (!CredenzialiValide(ctx.Request, dati))
                {
                    return Results.Text("Credenziali del servizio non valide.", statusCode: 401);
                }
                MethodInfo metodoServizio = typeof(Servizi).GetMethod(metodo, BindingFlags.Public | BindingFlags.Instance | BindingFlags.DeclaredOnly);
                if (metodoServizio == null || metodoServizio.IsSpecialName)
                {
                    return Results.Text("Il servizio " + metodo + " non è disponibile.", statusCode: 404);
                }
                string corpo = await new StreamReader(ctx.Request.Body, Encoding.UTF8).ReadToEndAsync();
                JObject parametri = string.IsNullOrWhiteSpace(corpo) ? new JObject() : JObject.Parse(corpo);
                try
                {
                    object[] argomenti = metodoServizio.GetParameters()
                        .Select(p => parametri.GetValue(p.Name, StringComparison.OrdinalIgnoreCase)?.ToObject(p.ParameterType, Json)
                                     ?? (p.ParameterType.IsValueType ? Activator.CreateInstance(p.ParameterType) : null))
                        .ToArray();
                    object risultato;
                    lock (servizi)
                    {
                        servizi.IndirizzoBase = ctx.Request.Scheme + "://" + ctx.Request.Host + "/" + dati.Azienda;
                        risultato = metodoServizio.Invoke(servizi, argomenti);
                    }
                    return Results.Content(JsonConvert.SerializeObject(risultato, Impostazioni), "application/json", Encoding.UTF8);
                }
                catch (TargetInvocationException ex) when (ex.InnerException is ErroreServizio)
                {
                    return Results.Text(ex.InnerException.Message, statusCode: 400);
                }
                catch (TargetInvocationException ex)
                {
                    return Results.Text("Errore del servizio " + metodo + ": " + ex.InnerException.Message, statusCode: 500);
                }
                catch (JsonException)
                {
                    return Results.Text("Richiesta non valida per il servizio " + metodo + ".", statusCode: 400);
                }
            });

            return app;
        }

        /// <summary>
        /// The app's models compute some properties from the phone's state: one that can't be read
        /// or written here is left out.
        /// </summary>
        internal static readonly JsonSerializerSettings Impostazioni = new JsonSerializerSettings
        {
            ReferenceLoopHandling = ReferenceLoopHandling.Ignore,
            ObjectCreationHandling = ObjectCreationHandling.Replace,
            Error = (s, e) => e.ErrorContext.Handled = true,
        };

        static readonly JsonSerializer Json = JsonSerializer.Create(Impostazioni);

        static bool CredenzialiValide(HttpRequest richiesta, DatiServer dati)
        {
            string intestazione = richiesta.Headers.Authorization.ToString();
            if (!intestazione.StartsWith("Basic ", StringComparison.OrdinalIgnoreCase))
            {
                return false;
            }
            try
            {
                string credenziali = Encoding.UTF8.GetString(Convert.FromBase64String(intestazione.Substring(6).Trim()));
                return credenziali == dati.Credenziali.Username + ":" + dati.Credenziali.Password;
            }
            catch (FormatException)
            {
                return false;
            }
        }
    }

    /// <summary>
    /// A refusal the app shows to the user as it is.
    /// </summary>
    public class ErroreServizio : Exception
    {
        public ErroreServizio(string messaggio) : base(messaggio)
        {
        }
    }
}
