// Stand-in for the operator's booking server: the cart (seats held for 15 minutes, promotions,
// carnets, season tickets), the purchase and the booked trips it changes.
using System;
using System.Collections.Generic;
using System.Collections.ObjectModel;
using System.Globalization;
using System.Linq;
using RennoRo.Models;

namespace RennoRoServer
{
    public partial class Servizi
    {
        internal Cliente ClienteDi(int idPrenotato) => dati.Clienti.FirstOrDefault(c => c.Prenotato.Id == idPrenotato && idPrenotato > 0);

        static ObservableCollection<MyDatiCarrello> Reindicizza(IEnumerable<MyDatiCarrello> carrello)
        {
            var lista = new ObservableCollection<MyDatiCarrello>(carrello);
            for (int i = 0; i < lista.Count; i++)
            {
                lista[i].Index = i;
            }
            return lista;
        }

        MyPrenotazione Riga(MyCorsa corsa, Tratta tratta, MyTitolo titolo, string guidWeb, bool andata)
        {
            var riga = new MyPrenotazione
            {
                Id = stato.NuovoId(),
                GuidWeb = guidWeb,
                IdCriptato = Guid.NewGuid().ToString("N"),
                DataViaggio = corsa.DataViaggio.Date,
                DataOraPrenotazione = DateTime.Now,
                andata = andata,
                IdNodoO = tratta.Da,
                IdNodoD = tratta.A,
                nodo1 = stato.Nodo(tratta.Da),
                nodo = stato.Nodo(tratta.A),
                DescNodoDa = stato.Nodo(tratta.Da).Descrizione,
                DescNodoA = stato.Nodo(tratta.A).Descrizione,
                OraPartenza = tratta.OraP,
                OraArrivo = tratta.OraA,
                IdTitolo = titolo.Id,
                titolo = titolo,
                DescTitolo = titolo.Descrizione,
                PostiPrenotati = 1,
                PostiEvasi = 0,
                codtracorsa = tratta.Corsa.Id,
                codtraorario = tratta.Corsa.Id,
                verorario = 1,
                vergen = 1,
                idLinea = tratta.Corsa.IdLinea,
                DescLinea = stato.Linea(tratta.Corsa.IdLinea).DescLinea,
                IdVeicolo = tratta.Corsa.IdVeicolo,
                FlgStato = "ATTESA",
                FlgPagata = "N",
                FlgTelefonica = "N",
                IdColl = 0,
                corsaCollegata = corsa,
            };
            riga.NumeroPosto = stato.PostoLibero(tratta.Corsa, riga.DataViaggio.Value);
            riga.CodicePrenotazione = "RR" + riga.Id;
            stato.InAttesa.Add(riga);
            return riga;
        }

        /// <summary>
        /// Adds the chosen runs to the cart: one booking a passenger a leg, outbound first, each
        /// holding a seat; the whole price on the first leg of the way out.
        /// </summary>
        public ObservableCollection<MyDatiCarrello> AddCarrello(DatiRicerca datiRicerca, ObservableCollection<MyDatiCarrello> carrello, List<MyCorsa> corse,
            string keyCarrelloPrenotazioniStessaData, string piattaforma, string versionApp, int idPrenotato)
        {
            carrello = carrello ?? new ObservableCollection<MyDatiCarrello>();
            if (!datiRicerca.AR)
            {
                datiRicerca.dataR = null;
            }
            string guidWeb = keyCarrelloPrenotazioniStessaData ?? carrello.FirstOrDefault()?.Key ?? Guid.NewGuid().ToString();
            var titoli = datiRicerca.Titoli.Where(t => t.value > 0)
                .Select(t => { var titolo = TitoloVenduto(dati.Titoli.First(x => x.Id == t.id), datiRicerca.idNodoDa, datiRicerca.idNodoA); titolo.PostiRichiesti = t.value; return titolo; }).ToList();
            var righe = new List<MyPrenotazione>();
            var andata = new Dictionary<string, MyPrenotazione>();
            foreach (var scelta in corse)
            {
                if (!stato.Proposte.TryGetValue(scelta.MyId, out var viaggio))
                {
                    throw new ErroreServizio("La corsa scelta non è più disponibile: ripetere la ricerca.");
                }
                bool ritorno = scelta.AoR == "R";
                foreach (var titolo in titoli)
                {
                    for (int passeggero = 0; passeggero < titolo.PostiRichiesti; passeggero++)
                    {
                        MyPrenotazione primo = null;
                        for (int k = 0; k < viaggio.Count; k++)
                        {
                            var corsa = CorsaDi(viaggio[k], scelta.DataViaggio.Date, datiRicerca, ritorno, false);
                            corsa.HasCoinc = k == 0 && viaggio.Count > 1;
                            var riga = Riga(corsa, viaggio[k], titolo, guidWeb, !ritorno);
                            bool pagata = k == 0 && !(ritorno && datiRicerca.AR) && datiRicerca.IdPrenotazioneAbbonamento == 0;
                            riga.CostoTitolo = pagata ? titolo.Costo : 0;
                            riga.Costo = riga.CostoTitolo;
                            riga.IdPrenotato = idPrenotato > 0 ? idPrenotato : (int?)null;
                            riga.IdPrenotazioneRiferimento = datiRicerca.IdPrenotazioneAbbonamento > 0 ? datiRicerca.IdPrenotazioneAbbonamento : (int?)null;
                            string chiave = titolo.Id + "/" + passeggero;
                            if (k > 0)
                            {
                                riga.IdCoinc = primo.Id;
                            }
                            else if (ritorno && andata.TryGetValue(chiave, out var diAndata))
                            {
                                riga.IdColl = diAndata.Id;
                            }
                            else if (!ritorno)
                            {
                                andata[chiave] = riga;
                            }
                            primo = primo ?? riga;
                            righe.Add(riga);
                        }
                    }
                }
            }
            var elemento = new MyDatiCarrello
            {
                Key = guidWeb,
                Ricerca = datiRicerca,
                HasCoinc = corse.Any(c => c.HasCoinc),
                ISCarnet = false,
                ListPrenotazioni = righe,
                _Titoli = titoli,
            };
            var nuovo = Reindicizza(carrello.Concat(new[] { elemento }));
            return RielaboraCarrello(nuovo, idPrenotato);
        }

        /// <summary>The cart without the item at index, whose seats are released.</summary>
        public ObservableCollection<MyDatiCarrello> RemoveFromCarrello(int index, ObservableCollection<MyDatiCarrello> carrello)
        {
            if (index < 0 || index >= carrello.Count)
            {
                throw new ErroreServizio("Elemento del carrello non trovato.");
            }
            var ids = carrello[index].ListPrenotazioni.Select(p => p.Id).ToList();
            stato.InAttesa.RemoveAll(p => ids.Contains(p.Id));
            return Reindicizza(carrello.Where((c, i) => i != index));
        }

        /// <summary>
        /// Prices the cart again: the promotion the customer chose by hand, else the automatic one;
        /// the customer's promotions that can be chosen, carnets that can pay a trip, and the season
        /// ticket a trip is booked with.
        /// </summary>
        public ObservableCollection<MyDatiCarrello> RielaboraCarrello(ObservableCollection<MyDatiCarrello> carrello, int idPrenotato)
        {
            var cliente = ClienteDi(idPrenotato);
            foreach (var elemento in carrello.Where(c => !c.ISCarnet))
            {
                bool abbonamento = elemento.Ricerca?.IdPrenotazioneAbbonamento > 0;
                var prima = elemento.ListPrenotazioni.FirstOrDefault();
                foreach (var riga in elemento.ListPrenotazioni.Where(p => (p.CostoTitolo ?? 0) > 0 && p.IdPrenotazioneRiferimento == null))
                {
                    Promozione promozione = null;
                    if (riga == prima && !riga.ApplicaPromoAutomaticamente)
                    {
                        promozione = dati.Promozioni.FirstOrDefault(p => p.Id == riga.IdPromozione);
                    }
                    else if (riga.ApplicaPromoAutomaticamente)
                    {
                        promozione = PromozioneAutomatica(riga.DataViaggio.Value);
                    }
                    riga.ImportoSconto = promozione == null ? 0 : Math.Round(riga.CostoTitolo.Value * promozione.Percentuale / 100, 2);
                    riga.Costo = riga.CostoTitolo - riga.ImportoSconto;
                    riga.IdPromozione = promozione?.Id;
                    riga.promozioneCollegata = promozione == null ? null : Promo(promozione, riga.ImportoSconto);
                }
                elemento.ListaPromoApplicabili = cliente == null || prima == null || abbonamento ? null
                    : dati.Promozioni.Where(p => cliente.PromozioniAttive.Contains(p.Id))
                        .Select(p => Promo(p, Math.Round((prima.CostoTitolo ?? 0) * p.Percentuale / 100, 2))).ToList();
                var carnet = cliente == null || abbonamento ? new List<MyPrenotazione>() : CarnetUtilizzabili(cliente, elemento);
                elemento.ElencoCarnet = carnet.Count == 0 ? null : new CarnetViewModel
                {
                    AllCarnet = carnet.Select(c => new SelectListItem
                    {
                        Text = c.CodicePrenotazione + " - " + c.titolo.Descrizione + " (" + (c.PostiPrenotati - c.PostiEvasi) + " corse)",
                        Value = c.Id + ";" + (c.PostiPrenotati - c.PostiEvasi) + ";" + elemento.Index,
                    }).ToList(),
                    PostiDisponibili = carnet.Sum(c => c.PostiPrenotati.Value - c.PostiEvasi.Value),
                };
                var prenoAbbonamento = abbonamento ? stato.Prenotazioni.FirstOrDefault(p => p.Id == elemento.Ricerca.IdPrenotazioneAbbonamento) : null;
                elemento.AbbonamentoVM = prenoAbbonamento == null ? null : new AbbonamentoViewModel
                {
                    PrenoAbbonamento = prenoAbbonamento,
                    PostiDisponibili = stato.PostiLiberi(dati.Corse.First(c => c.Id == prima.codtracorsa), prima.DataViaggio.Value),
                };
            }
            return carrello;
        }

        /// <summary>The customer's paid carnets on the item's route and line with a ride for each of its trips.</summary>
        List<MyPrenotazione> CarnetUtilizzabili(Cliente cliente, MyDatiCarrello elemento)
        {
            var viaggi = elemento.ListPrenotazioni.Where(p => p.IdCoinc == null || p.IdCoinc == 0).ToList();
            var prima = viaggi.FirstOrDefault();
            return stato.Prenotazioni.Where(c => c.IsCarnet && c.IdPrenotato == cliente.Prenotato.Id && c.FlgPagata == "S"
                    && c.DataFineVal >= prima.DataViaggio && c.DataInizioVal <= prima.DataViaggio
                    && ((c.IdNodoO == prima.IdNodoO && c.IdNodoD == prima.IdNodoD) || (c.IdNodoO == prima.IdNodoD && c.IdNodoD == prima.IdNodoO))
                    && c.PostiPrenotati - c.PostiEvasi >= viaggi.Count)
                .ToList();
        }

        /// <summary>
        /// Pays the trips of the cart item indexCarrello with the carnet codCarnet: each trip takes a
        /// ride off the carnet and costs nothing.
        /// </summary>
        public ObservableCollection<MyDatiCarrello> ApplicaCarnet(string codCarnet, string indexCarrello, ObservableCollection<MyDatiCarrello> carrello, int idPrenotato)
        {
            if (!int.TryParse(indexCarrello, out int indice) || indice < 0 || indice >= carrello.Count)
            {
                throw new ErroreServizio("Elemento del carrello non trovato.");
            }
            var elemento = carrello[indice];
            var carnet = stato.Prenotazioni.FirstOrDefault(c => c.IsCarnet && c.CodicePrenotazione == codCarnet && c.IdPrenotato == idPrenotato);
            var viaggi = elemento.ListPrenotazioni.Where(p => p.IdCoinc == null || p.IdCoinc == 0).ToList();
            if (carnet == null || !CarnetUtilizzabili(ClienteDi(idPrenotato), elemento).Contains(carnet))
            {
                throw new ErroreServizio("Il carnet " + codCarnet + " non è utilizzabile per questo viaggio.");
            }
            carnet.PostiEvasi += viaggi.Count;
            foreach (var riga in elemento.ListPrenotazioni)
            {
                riga.IdPrenotazioneRiferimento = carnet.Id;
                riga.CostoTitolo = 0;
                riga.Costo = 0;
                riga.ImportoSconto = 0;
                riga.IdPromozione = null;
                riga.promozioneCollegata = null;
            }
            return RielaboraCarrello(carrello, idPrenotato);
        }

        /// <summary>
        /// Stores the passengers' data, the payment chosen and the invoice request; answers the cart
        /// with its seats when there are seats to choose, else null.
        /// </summary>
        public ObservableCollection<MyDatiCarrello> SalvaDatiAcquisto(ObservableCollection<MyDatiCarrello> carrello, MyPrenotato prenotato,
            string tipoPagamento, MyRichiestaFatturazioneTitoli richiestaFatturazione)
        {
            var ordine = OrdineDi(carrello, prenotato, tipoPagamento);
            if (richiestaFatturazione != null)
            {
                richiestaFatturazione.GuidWeb = ordine.GuidWeb;
            }
            bool posti = dati.Config.SceltaPostiAttiva && ordine.Righe.Any(r => r.NumeroPosto > 0 && r.IsBiglietto);
            if (!posti)
            {
                return null;
            }
            foreach (var riga in carrello.SelectMany(c => c.ListPrenotazioni).Where(r => r.NumeroPosto > 0 && r.corsaCollegata != null))
            {
                riga.corsaCollegata.ListaPostiPrenotati = stato.Occupanti(riga.codtracorsa.Value, riga.DataViaggio.Value)
                    .Where(o => !string.Equals(o.GuidWeb, ordine.GuidWeb, StringComparison.OrdinalIgnoreCase)).Select(o => o.NumeroPosto.Value).ToList();
            }
            return carrello;
        }

        Ordine OrdineDi(ObservableCollection<MyDatiCarrello> carrello, MyPrenotato prenotato, string tipoPagamento)
        {
            if (carrello == null || carrello.Count == 0)
            {
                throw new ErroreServizio("Il carrello è vuoto.");
            }
            string guid = carrello[0].Key;
            if (stato.Ordini.TryGetValue(guid, out var esistente) && esistente.Confermato)
            {
                throw new ErroreServizio("L'acquisto risulta già " + (esistente.Pagato ? "pagato" : "elaborato") + ": la prenotazione è stata elaborata.");
            }
            var ordine = new Ordine { GuidWeb = guid, IdPrenotato = prenotato?.Id ?? 0, TipoPagamento = tipoPagamento };
            foreach (var riga in carrello.SelectMany(c => c.ListPrenotazioni))
            {
                riga.IdPrenotato = ordine.IdPrenotato;
                riga.GuidWeb = guid;
                var tenuta = stato.InAttesa.FirstOrDefault(p => p.Id == riga.Id);
                if (tenuta != null)
                {
                    riga.NumeroPosto = tenuta.NumeroPosto;
                    stato.InAttesa.Remove(tenuta);
                    stato.InAttesa.Add(riga);
                }
                ordine.Righe.Add(riga);
            }
            stato.Ordini[guid] = ordine;
            return ordine;
        }

        /// <summary>
        /// Completes the purchase and answers the page to load: pay on board confirms it at once;
        /// otherwise the operator's payment page.
        /// </summary>
        public string CompletaAcquisto(ObservableCollection<MyDatiCarrello> carrello, MyPrenotato prenotato,
            string tipoPagamento, MyRichiestaFatturazioneTitoli richiestaFatturazione)
        {
            var ordine = OrdineDi(carrello, prenotato, tipoPagamento);
            bool gratuito = ordine.Righe.Sum(r => r.Costo ?? 0) == 0;
            if (tipoPagamento == "abordo" || gratuito)
            {
                if (tipoPagamento == "abordo" && carrello.Any(c => c.ISCarnet || c.ListPrenotazioni.Any(r => r.IsAbbonamento)))
                {
                    throw new ErroreServizio("Carnet e abbonamenti non si possono pagare a bordo: scegliere un altro pagamento.");
                }
                Conferma(ordine, false);
                return IndirizzoBase + "/StampaDiretta?GuidWeb=" + ordine.GuidWeb;
            }
            return IndirizzoBase + "/Pagamento?GuidWeb=" + ordine.GuidWeb + "&tipo=" + tipoPagamento;
        }

        /// <summary>
        /// The order's bookings become the customer's: confirmed, paid when pagata.
        /// </summary>
        internal void Conferma(Ordine ordine, bool pagata)
        {
            if (ordine.Confermato)
            {
                return;
            }
            ordine.Confermato = true;
            ordine.Pagato = pagata;
            foreach (var riga in ordine.Righe)
            {
                stato.InAttesa.RemoveAll(p => p.Id == riga.Id);
                riga.FlgStato = "CONFERMATA";
                riga.FlgPagata = pagata ? "S" : "N";
                riga.FlgTelefonica = ordine.TipoPagamento == "abordo" ? "S" : "N";
                riga.corsaCollegata = null;
                stato.Prenotazioni.Add(riga);
            }
        }

        /// <summary>
        /// Item1 true: the seat was free and is now the booking's; Item2 the seats of that run
        /// held by other purchases.
        /// </summary>
        public Tuple<bool, List<int>> ControlloPostoLibero(int idPrenotazione, int numeroPosto)
        {
            var riga = stato.InAttesa.Concat(stato.Prenotazioni).FirstOrDefault(p => p.Id == idPrenotazione)
                ?? throw new ErroreServizio("Prenotazione non trovata o scaduta.");
            var corsa = dati.Corse.First(c => c.Id == riga.codtracorsa);
            var occupanti = stato.Occupanti(corsa.Id, riga.DataViaggio.Value).ToList();
            var diAltri = occupanti.Where(p => !string.Equals(p.GuidWeb, riga.GuidWeb, StringComparison.OrdinalIgnoreCase)).Select(p => p.NumeroPosto.Value).ToList();
            bool occupato = occupanti.Any(p => p.Id != riga.Id && p.NumeroPosto == numeroPosto)
                || !StatoServer.PostiPrenotabili(stato.Veicolo(corsa)).Contains(numeroPosto);
            if (!occupato)
            {
                riga.NumeroPosto = numeroPosto;
            }
            return Tuple.Create(!occupato, diAltri);
        }

        public List<MyPrenotazione> GetUltimoAcquistoEffettuato(string guidWeb)
        {
            if (guidWeb != null && stato.Ordini.TryGetValue(guidWeb, out var ordine) && ordine.Confermato)
            {
                return ordine.Righe;
            }
            throw new ErroreServizio("Acquisto non trovato.");
        }

        /// <summary>
        /// Moves the customer's booking to another run on the date given (dd/MM/yyyy): the way out,
        /// or the way back when the booking is a return.
        /// </summary>
        public object AggiornaPrenotazione(int idPrenotato, MyCorsa corsa, string dataViaggio, int idPrenotazione)
        {
            var riga = stato.Prenotazioni.FirstOrDefault(p => p.Id == idPrenotazione && p.IdPrenotato == idPrenotato)
                ?? throw new ErroreServizio("Prenotazione non trovata.");
            if (riga.FlgStato == "COMPLETATA" || riga.FlgStato == "ANNULLATA")
            {
                throw new ErroreServizio("La prenotazione non si può più modificare.");
            }
            if (!stato.Proposte.TryGetValue(corsa.MyId, out var viaggio))
            {
                throw new ErroreServizio("La corsa scelta non è più disponibile: ripetere la ricerca.");
            }
            DateTime data = corsa.DataViaggio.Date;
            var tratta = viaggio[0];
            if (stato.PostiLiberi(tratta.Corsa, data) < 1)
            {
                throw new ErroreServizio("Sulla corsa scelta non ci sono posti liberi.");
            }
            riga.DataViaggio = data;
            riga.codtracorsa = tratta.Corsa.Id;
            riga.codtraorario = tratta.Corsa.Id;
            riga.OraPartenza = tratta.OraP;
            riga.OraArrivo = tratta.OraA;
            riga.idLinea = tratta.Corsa.IdLinea;
            riga.IdVeicolo = tratta.Corsa.IdVeicolo;
            riga.NumeroPosto = 0;
            riga.NumeroPosto = stato.PostoLibero(tratta.Corsa, data);
            riga.notemodifica += "Modificata il " + DateTime.Now.ToString("dd/MM/yyyy HH:mm") + " (richiesta del " + dataViaggio + ");";
            return null;
        }
    }
}
