// Stand-in for the operator's booking server: customers (login, registration, password, profile,
// account deletion), their trips and season tickets.
using System;
using System.Collections.Generic;
using System.Linq;
using Newtonsoft.Json;
using RennoRo.Models;

namespace RennoRoServer
{
    public partial class Servizi
    {
        Cliente ClientePerEmail(string email) =>
            dati.Clienti.FirstOrDefault(c => string.Equals(c.Prenotato.Email, email?.Trim(), StringComparison.OrdinalIgnoreCase));

        /// <summary>The customer as the app sees it, with the promotions activated and their bookings.</summary>
        MyPrenotato Profilo(Cliente cliente)
        {
            var prenotato = JsonConvert.DeserializeObject<MyPrenotato>(JsonConvert.SerializeObject(cliente.Prenotato, ServerRennoRo.Impostazioni), ServerRennoRo.Impostazioni);
            prenotato.NewPwd = null;
            prenotato.ListaPromozioniUtenteAttive = cliente.PromozioniAttive
                .Select(id => dati.Promozioni.First(p => p.Id == id))
                .Select(p => new jprenotatopromozione
                {
                    Id = cliente.Prenotato.Id * 100 + p.Id,
                    IdPromozione = p.Id,
                    promozione = Promo(p, 0),
                    DataInizioValidita = DateTime.Today.AddMonths(-1),
                    DataFineValidita = DateTime.Today.AddMonths(11),
                    prenotaziones = stato.Prenotazioni.Where(r => r.IdPrenotato == cliente.Prenotato.Id && r.IdPromozione == p.Id).ToList(),
                }).ToList();
            return prenotato;
        }

        public MyPrenotato LoginAsync(string email, string password)
        {
            var cliente = ClientePerEmail(email);
            if (cliente == null || cliente.Password != password)
            {
                throw new ErroreServizio("Email o password non corretti.");
            }
            return Profilo(cliente);
        }

        public EsitoRegistrazione RegistrazioneAsync(MyPrenotato prenotato)
        {
            if (string.IsNullOrWhiteSpace(prenotato?.Email) || string.IsNullOrWhiteSpace(prenotato.NewPwd)
                || string.IsNullOrWhiteSpace(prenotato.Cognome) || string.IsNullOrWhiteSpace(prenotato.Nome))
            {
                throw new ErroreServizio("Cognome, nome, email e password sono obbligatori.");
            }
            if (prenotato.Flg_CondizioniGenerali != "S" || prenotato.Flg_DatiPersonali != "S")
            {
                throw new ErroreServizio("Per registrarsi bisogna accettare le condizioni generali e il trattamento dei dati personali.");
            }
            if (ClientePerEmail(prenotato.Email) != null)
            {
                throw new ErroreServizio("Esiste già un account con l'email " + prenotato.Email + ".");
            }
            prenotato.Id = dati.Clienti.Select(c => c.Prenotato.Id).DefaultIfEmpty(0).Max() + 1;
            prenotato.Email = prenotato.Email.Trim();
            dati.Clienti.Add(new Cliente { Prenotato = prenotato, Password = prenotato.NewPwd });
            prenotato.NewPwd = null;
            return new EsitoRegistrazione
            {
                idPrenotato = prenotato.Id,
                MessaggioRegistrazione = "Registrazione completata: ora puoi accedere con la tua email.",
            };
        }

        /// <summary>
        /// Gives the customer a new password, sent by mail (on this server, written to its log).
        /// </summary>
        public string ForgotPasswordAsync(string email)
        {
            var cliente = ClientePerEmail(email) ?? throw new ErroreServizio("Nessun account con l'email " + email + ".");
            cliente.Password = Guid.NewGuid().ToString("N").Substring(0, 10);
            Console.WriteLine("[mail a " + cliente.Prenotato.Email + "] La tua nuova password è " + cliente.Password);
            return "Ti abbiamo inviato la nuova password all'indirizzo " + cliente.Prenotato.Email + ".";
        }

        public string ModificaProfiloAsync(MyPrenotato prenotato)
        {
            var cliente = ClienteDi(prenotato.Id) ?? throw new ErroreServizio("Account non trovato.");
            var stessaEmail = ClientePerEmail(prenotato.Email);
            if (string.IsNullOrWhiteSpace(prenotato.Email) || (stessaEmail != null && stessaEmail != cliente))
            {
                throw new ErroreServizio("L'email " + prenotato.Email + " non è disponibile.");
            }
            prenotato.NewPwd = null;
            prenotato.ListaPromozioniUtenteAttive = null;
            cliente.Prenotato = prenotato;
            return "Profilo aggiornato.";
        }

        /// <summary>Deletes the account with its bookings and promotions.</summary>
        public string CancellaProfiloAsync(int idPrenotato)
        {
            var cliente = ClienteDi(idPrenotato) ?? throw new ErroreServizio("Account non trovato.");
            dati.Clienti.Remove(cliente);
            stato.Prenotazioni.RemoveAll(p => p.IdPrenotato == idPrenotato);
            return "Il tuo account è stato eliminato.";
        }

        /// <summary>
        /// The customer's bookings: the trips that match the filters (travel days, promotion) with
        /// their connections and returns, newest booking first (0) or latest trip first (1).
        /// </summary>
        public List<MyPrenotazione> GetStoricoPrenotazioniAsync(int idPrenotato, DateTime dataDa, DateTime dataA, int idPromozione, int ordinamento)
        {
            var mie = stato.Prenotazioni.Where(p => p.IdPrenotato == idPrenotato && p.FlgStato != "ANNULLATA").ToList();
            var padri = mie.Where(p => (p.IdCoinc == null || p.IdCoinc == 0) && p.IdColl == 0
                    && (dataDa.Year <= 1900 || p.DataViaggio >= dataDa.Date)
                    && (dataA.Year <= 1900 || p.DataViaggio <= dataA.Date)
                    && (idPromozione <= 0 || p.IdPromozione == idPromozione));
            padri = ordinamento == 1 ? padri.OrderByDescending(p => p.DataViaggio) : padri.OrderByDescending(p => p.DataOraPrenotazione);
            var risultato = new List<MyPrenotazione>();
            foreach (var padre in padri)
            {
                risultato.Add(padre);
                var ritorno = mie.Where(p => p.IdColl == padre.Id).ToList();
                var collegate = ritorno.Select(r => r.Id).Append(padre.Id).ToList();
                risultato.AddRange(ritorno);
                risultato.AddRange(mie.Where(p => p.IdCoinc != null && collegate.Contains(p.IdCoinc.Value)));
            }
            return risultato;
        }

        public string GetPaginaRistampaViaggio(string idCriptato)
        {
            if (!stato.Prenotazioni.Any(p => p.IdCriptato == idCriptato))
            {
                throw new ErroreServizio("Prenotazione non trovata.");
            }
            return IndirizzoBase + "/Ristampa/" + idCriptato;
        }

        /// <summary>
        /// Cancels a booking of today or later made by phone and not paid, or paid with a carnet
        /// (whose ride comes back), with its connection; the seat is freed.
        /// </summary>
        public object AnnullaPrenoTelefonica(int idPrenotazione, string note)
        {
            var riga = stato.Prenotazioni.FirstOrDefault(p => p.Id == idPrenotazione) ?? throw new ErroreServizio("Prenotazione non trovata.");
            bool telefonica = riga.FlgTelefonica == "S" && riga.FlgPagata == "N";
            var carnet = riga.IdPrenotazioneRiferimento > 0 && riga.Costo == 0 ? stato.Prenotazioni.FirstOrDefault(c => c.Id == riga.IdPrenotazioneRiferimento && c.IsCarnet) : null;
            if (riga.FlgStato == "COMPLETATA" || riga.FlgStato == "ANNULLATA" || riga.DataViaggio < DateTime.Today || (!telefonica && carnet == null))
            {
                throw new ErroreServizio("Questa prenotazione non si può annullare.");
            }
            foreach (var annullata in stato.Prenotazioni.Where(p => p.Id == riga.Id || p.IdCoinc == riga.Id))
            {
                annullata.FlgStato = "ANNULLATA";
                annullata.notemodifica += note;
            }
            if (carnet != null)
            {
                carnet.PostiEvasi -= 1;
            }
            return null;
        }

        /// <summary>The customer's season tickets valid from today on, to book trips with.</summary>
        public List<MyDatiAbbonamento> GetAbbonamentiUtenteAsync(int idPrenotato)
        {
            return stato.Prenotazioni.Where(p => p.IdPrenotato == idPrenotato && p.IsAbbonamento && p.FlgPagata == "S" && p.DataFineVal >= DateTime.Today)
                .Select(p => new MyDatiAbbonamento
                {
                    Id = p.Id,
                    IdPrenotazione = p.Id,
                    N_Progressivo = p.rinnovoTessere.N_Progressivo,
                    DataInizioValidita = p.DataInizioVal,
                    DataFineValidita = p.DataFineVal,
                    IdNodoO = p.IdNodoO,
                    IdNodoD = p.IdNodoD,
                    DescNodoO = p.DescNodoDa,
                    DescNodoD = p.DescNodoA,
                    DescTitolo = p.titolo.Descrizione,
                    CognomeAbbonato = p.abbonato.Cognome,
                    NomeAbbonato = p.abbonato.Nome,
                    GiorniEsclusi = "0000000",
                    PostiPrenotati = p.PostiPrenotati,
                    PostiEvasi = p.PostiEvasi,
                }).ToList();
        }
    }
}
