// Stand-in for the operator's booking server: the web pages the app loads (payment, urban payment,
// reprint, promotions, timetables, documents). The payment pages stand in for the billing service:
// an order is unpaid unless a test marks it paid (StatoServer.SegnaPagato).
using System;
using System.Linq;
using System.Net;
using System.Text;
using Microsoft.AspNetCore.Builder;
using Microsoft.AspNetCore.Http;
using RennoRo.Models;

namespace RennoRoServer
{
    static class Pagine
    {
        static IResult Html(string titolo, string corpo) =>
            Results.Content("<html><head><title>" + titolo + "</title></head><body><h1>" + titolo + "</h1>" + corpo + "</body></html>", "text/html", Encoding.UTF8);

        static string E(object testo) => WebUtility.HtmlEncode(testo?.ToString() ?? "");

        public static void Mappa(WebApplication app, Servizi servizi, DatiServer dati)
        {
            var stato = servizi.Stato;

            // Billing: a paid order is confirmed and leads to the trip's page; an unpaid one is refused.
            app.MapGet("/{azienda}/Pagamento", (string azienda, string guidWeb) =>
            {
                lock (servizi)
                {
                    if (guidWeb == null || !stato.Ordini.TryGetValue(guidWeb, out var ordine))
                    {
                        return Results.Redirect("/" + azienda + "/PagamentoKO?codice=404&messaggio=" + Uri.EscapeDataString("Ordine non trovato"));
                    }
                    if (!stato.Pagati.Contains(ordine.GuidWeb))
                    {
                        return Results.Redirect("/" + azienda + "/PagamentoKO?codice=05&messaggio=" + Uri.EscapeDataString("Pagamento non autorizzato"));
                    }
                    servizi.Conferma(ordine, true);
                    return Results.Redirect("/" + azienda + "/DettaglioViaggioApp?GuidWeb=" + ordine.GuidWeb);
                }
            });
            app.MapGet("/{azienda}/DettaglioViaggioApp", (string guidWeb) => Html("Acquisto completato", "<p>Ordine " + E(guidWeb) + " pagato.</p>"));
            app.MapGet("/{azienda}/StampaDiretta", (string guidWeb) => Html("Prenotazione confermata", "<p>Ordine " + E(guidWeb) + ": si paga a bordo.</p>"));
            app.MapGet("/{azienda}/PagamentoKO", (string codice, string messaggio) => Html("Pagamento non riuscito", "<p>" + E(codice) + " " + E(messaggio) + "</p>"));

            // Urban tickets: paid (by a test) leads to PagamentoOK, otherwise refused.
            app.MapGet("/{azienda}/Payment/AcquistaViaggioTest", (string azienda, string guidWeb) =>
            {
                lock (servizi)
                {
                    return guidWeb != null && stato.Urbani.ContainsKey(guidWeb) && stato.Pagati.Contains(guidWeb)
                        ? Results.Redirect("/" + azienda + "/PagamentoOK?guidWeb=" + guidWeb)
                        : Results.Redirect("/" + azienda + "/PagamentoKO?codice=05&messaggio=" + Uri.EscapeDataString("Pagamento non autorizzato"));
                }
            });
            app.MapGet("/{azienda}/PagamentoOK", (string guidWeb) => Html("Pagamento riuscito", "<p>Biglietto " + E(guidWeb) + " pagato.</p>"));

            app.MapGet("/{azienda}/Ristampa/{idCriptato}", (string idCriptato) =>
            {
                lock (servizi)
                {
                    var p = stato.Prenotazioni.FirstOrDefault(x => x.IdCriptato == idCriptato);
                    return p == null
                        ? Results.NotFound("Prenotazione non trovata.")
                        : Html("Biglietto " + E(p.CodicePrenotazione), "<p>" + E(p.titolo?.Descrizione) + "</p><p>" + E(p.DescNodoDa) + " - " + E(p.DescNodoA) + "</p><p>"
                            + E(p.DataViaggio?.ToString("dd/MM/yyyy")) + " " + E(p.OraPartenza.ToString(@"hh\:mm")) + "</p><p>QR: " + E(p.IdCriptato) + "</p>");
                }
            });

            // Promotions: to activate one a customer logs in; an activation is printed.
            app.MapGet("/{azienda}/Promozioni", (string azienda, int idPrenotato) =>
            {
                lock (servizi)
                {
                    var corpo = new StringBuilder();
                    foreach (var p in dati.Promozioni)
                    {
                        corpo.Append("<p><b>" + E(p.Descrizione) + "</b>: " + E(p.Note) + " ");
                        if (p.Automatica)
                        {
                            corpo.Append("(automatica)");
                        }
                        else if (idPrenotato > 0)
                        {
                            corpo.Append("<a href=\"/" + azienda + "/StampaDirettaAttivazionePromozione?idPrenotato=" + idPrenotato + "&idPromozione=" + p.Id + "\">Attiva</a>");
                        }
                        else
                        {
                            corpo.Append("<a href=\"/" + azienda + "/Login\">Accedi per attivarla</a>");
                        }
                        corpo.Append("</p>");
                    }
                    corpo.Append("<p><a href=\"/" + azienda + "/CarnetViaggi\">Scopri i carnet</a></p>");
                    return Html("Promozioni", corpo.ToString());
                }
            });
            app.MapGet("/{azienda}/StampaDirettaAttivazionePromozione", (int idPrenotato, int idPromozione) =>
            {
                lock (servizi)
                {
                    var cliente = servizi.ClienteDi(idPrenotato);
                    var promozione = dati.Promozioni.FirstOrDefault(p => p.Id == idPromozione && !p.Automatica);
                    if (cliente == null || promozione == null)
                    {
                        return Results.NotFound("Promozione non attivabile.");
                    }
                    if (!cliente.PromozioniAttive.Contains(idPromozione))
                    {
                        cliente.PromozioniAttive.Add(idPromozione);
                    }
                    return Html("Promozione attivata", "<p>" + E(promozione.Descrizione) + " attiva per " + E(cliente.Prenotato.Nome) + " " + E(cliente.Prenotato.Cognome) + ".</p>");
                }
            });

            // Timetables: the trips between two stops today, and a line's runs.
            app.MapGet("/{azienda}/Orari", (int idNodoPartenza, int idNodoArrivo) =>
            {
                lock (servizi)
                {
                    if (stato.Nodo(idNodoPartenza) == null || stato.Nodo(idNodoArrivo) == null)
                    {
                        return Results.NotFound("Fermate non trovate.");
                    }
                    var righe = stato.Viaggi(idNodoPartenza, idNodoArrivo, DateTime.Today)
                        .Select(v => "<li>" + v[0].OraP.ToString(@"hh\:mm") + " - " + v[v.Count - 1].OraA.ToString(@"hh\:mm")
                            + (v.Count > 1 ? " (cambio a " + E(stato.Nodo(v[0].A).Descrizione) + ")" : "") + "</li>");
                    return Html("Orari " + E(stato.Nodo(idNodoPartenza).Descrizione) + " - " + E(stato.Nodo(idNodoArrivo).Descrizione),
                        "<ul>" + string.Concat(righe) + "</ul>");
                }
            });
            app.MapGet("/{azienda}/Orari/Linea/{idLinea:int}", (int idLinea) =>
            {
                var linea = dati.Linee.FirstOrDefault(l => l.Id == idLinea);
                if (linea == null)
                {
                    return Results.NotFound("Linea non trovata.");
                }
                var righe = dati.Corse.Where(c => c.IdLinea == idLinea)
                    .Select(c => "<li>" + string.Join(" - ", c.Passaggi.Select(p => E(stato.Nodo(p.IdNodo).Descrizione) + " " + p.Ora)) + "</li>");
                return Html(E(linea.DescLinea), "<ul>" + string.Concat(righe) + "</ul>");
            });

            app.MapGet("/{azienda}/Documenti/{nome}", (string nome) => Html(E(nome), "<p>Documento " + E(nome) + " dell'operatore.</p>"));
        }
    }
}
