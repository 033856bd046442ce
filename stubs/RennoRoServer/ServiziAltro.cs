// Stand-in for the operator's booking server: carnets, season tickets, urban tickets, news, ticket
// offices and the operator's contacts.
using System;
using System.Collections.Generic;
using System.Collections.ObjectModel;
using System.Globalization;
using System.Linq;
using Newtonsoft.Json;
using RennoRo.Models;

namespace RennoRoServer
{
    public partial class Servizi
    {
        static DateTime Data(string testo)
        {
            if (!DateTime.TryParseExact(testo, FormatoData, CultureInfo.InvariantCulture, DateTimeStyles.None, out var data))
            {
                throw new ErroreServizio("Data non valida: " + testo + ".");
            }
            return data;
        }

        /// <summary>The carnet lines serving both stops.</summary>
        public List<MyLinea> RecuperaListaLineeAsync(int idNodoPartenza, int idNodoArrivo)
        {
            return dati.Linee.Where(l => l.Carnet && l.Fermate.Contains(idNodoPartenza) && l.Fermate.Contains(idNodoArrivo))
                .Select(l => new MyLinea { Id = l.Id, DescLinea = l.DescLinea }).ToList();
        }

        public List<MyTitolo> RecuperaListaCarnetAcquistabiliAsync(int idNodoPartenza, int idNodoArrivo, int idLinea, DateTime dataInizioValidita)
        {
            if (!RecuperaListaLineeAsync(idNodoPartenza, idNodoArrivo).Any(l => l.Id == idLinea) || dataInizioValidita.Date < DateTime.Today)
            {
                return new List<MyTitolo>();
            }
            return dati.Carnet.Select(c => TitoloVenduto(c, idNodoPartenza, idNodoArrivo)).ToList();
        }

        /// <summary>A cart item of its own for one purchase, as the cart holds carnets and season tickets.</summary>
        ObservableCollection<MyDatiCarrello> AggiungiElemento(ObservableCollection<MyDatiCarrello> carrello, MyPrenotazione riga, MyTitolo titolo, bool carnet)
        {
            carrello = carrello ?? new ObservableCollection<MyDatiCarrello>();
            riga.GuidWeb = carrello.FirstOrDefault()?.Key ?? Guid.NewGuid().ToString();
            var elemento = new MyDatiCarrello
            {
                Key = riga.GuidWeb,
                ISCarnet = carnet,
                ListPrenotazioni = new List<MyPrenotazione> { riga },
                _Titoli = new List<MyTitolo> { titolo },
                Ricerca = new DatiRicerca { idNodoDa = riga.IdNodoO.Value, idNodoA = riga.IdNodoD.Value, DescNodoDa = riga.DescNodoDa, DescNodoA = riga.DescNodoA, dataP = riga.DataInizioVal },
            };
            return Reindicizza(carrello.Concat(new[] { elemento }));
        }

        MyPrenotazione NuovoTitolo(MyTitolo titolo, int idNodoPartenza, int idNodoArrivo, int idLinea, DateTime inizio, DateTime fine)
        {
            int id = stato.NuovoId();
            return new MyPrenotazione
            {
                Id = id,
                CodicePrenotazione = "RR" + id,
                IdCriptato = Guid.NewGuid().ToString("N"),
                titolo = titolo,
                IdTitolo = titolo.Id,
                DescTitolo = titolo.Descrizione,
                IdNodoO = idNodoPartenza,
                IdNodoD = idNodoArrivo,
                nodo1 = stato.Nodo(idNodoPartenza),
                nodo = stato.Nodo(idNodoArrivo),
                DescNodoDa = stato.Nodo(idNodoPartenza).Descrizione,
                DescNodoA = stato.Nodo(idNodoArrivo).Descrizione,
                idLinea = idLinea,
                DescLinea = stato.Linea(idLinea)?.DescLinea,
                DataInizioVal = inizio,
                DataFineVal = fine,
                DataViaggio = inizio,
                DataOraPrenotazione = DateTime.Now,
                Costo = titolo.Costo,
                CostoTitolo = titolo.Costo,
                PostiEvasi = 0,
                FlgStato = "ATTESA",
                FlgPagata = "N",
                FlgTelefonica = "N",
            };
        }

        /// <summary>Adds the carnet chosen to the cart: its trips from the start day on, valid for the carnet's days.</summary>
        public ObservableCollection<MyDatiCarrello> AddCarrelloCarnetAsync(int idTitolo, int idNodoPartenza, int idNodoArrivo, int idLinea, string dataInizioValidita,
            ObservableCollection<MyDatiCarrello> carrello)
        {
            var prodotto = dati.Carnet.FirstOrDefault(c => c.Id == idTitolo) ?? throw new ErroreServizio("Scegliere un carnet.");
            DateTime inizio = Data(dataInizioValidita);
            if (inizio < DateTime.Today || !RecuperaListaLineeAsync(idNodoPartenza, idNodoArrivo).Any(l => l.Id == idLinea))
            {
                throw new ErroreServizio("Carnet non acquistabile per la linea e la data scelte.");
            }
            var titolo = TitoloVenduto(prodotto, idNodoPartenza, idNodoArrivo);
            titolo.PostiRichiesti = 1;
            var riga = NuovoTitolo(titolo, idNodoPartenza, idNodoArrivo, idLinea, inizio, inizio.AddDays(prodotto.GiorniValidita));
            riga.PostiPrenotati = prodotto.NTitoloCarnet;
            return AggiungiElemento(carrello, riga, titolo, true);
        }

        /// <summary>
        /// The holder, stops, line and product of a season ticket, each list for the choices made so
        /// far; a holder with a card renewed before comes with that card's route.
        /// </summary>
        public DatiAcquistoRinnovoAbbonamenti CaricaDatiAcquistoRinnovoAbbonamentiAsync(DatiAcquistoRinnovoAbbonamenti dati, int idPrenotato, bool caricaAbbonati, bool caricaNodiPartenza)
        {
            var cliente = ClienteDi(idPrenotato) ?? throw new ErroreServizio("Accedere per acquistare un abbonamento.");
            if (caricaAbbonati)
            {
                dati.ListaAbbonati = cliente.Abbonati;
                var tessera = dati.IdAbbonato > 0 && dati.IdRinnovoTessere == 0
                    ? stato.Prenotazioni.Where(p => p.IsAbbonamento && p.IdAbbonato == dati.IdAbbonato && p.FlgPagata == "S").OrderByDescending(p => p.DataFineVal).FirstOrDefault()
                    : null;
                dati.ConsentiModificaLinea = true;
                if (tessera != null)
                {
                    dati.IdRinnovoTessere = tessera.rinnovoTessere.Id;
                    dati.ProgressivoTessera = tessera.rinnovoTessere.N_Progressivo;
                    dati.IdNodoPartenza = tessera.IdNodoO.Value;
                    dati.IdNodoDestinazione = tessera.IdNodoD.Value;
                    dati.IdLinea = tessera.idLinea.Value;
                    dati.ConsentiModificaLinea = tessera.rinnovoTessere.FLGModificaLinea == "S";
                    dati.DataInizioValidita = tessera.DataFineVal.Value.AddDays(1).ToString(FormatoData);
                }
            }
            if (caricaNodiPartenza || dati.ListaNodiPartenza.Count == 0)
            {
                dati.ListaNodiPartenza = this.dati.Nodi.Select(n => new MyNodoTPL { Id = n.Id, Descrizione = n.Descrizione }).ToList();
            }
            dati.ListaNodiDestinazione = dati.IdNodoPartenza > 0
                ? this.dati.Linee.Where(l => l.Fermate.Contains(dati.IdNodoPartenza)).SelectMany(l => l.Fermate).Distinct().Where(id => id != dati.IdNodoPartenza)
                    .Select(id => new MyNodoTPL { Id = id, Descrizione = stato.Nodo(id).Descrizione }).ToList()
                : new List<MyNodoTPL>();
            dati.ListaLinee = dati.IdNodoPartenza > 0 && dati.IdNodoDestinazione > 0
                ? this.dati.Linee.Where(l => l.Fermate.Contains(dati.IdNodoPartenza) && l.Fermate.Contains(dati.IdNodoDestinazione))
                    .Select(l => new MyLineaTPL { IdLinea = l.Id, Descrizione = l.DescLinea }).ToList()
                : new List<MyLineaTPL>();
            dati.ListaTitoli = dati.IdLinea > 0
                ? this.dati.Abbonamenti.Select(a => TitoloVenduto(a, dati.IdNodoPartenza, dati.IdNodoDestinazione))
                    .Select(t => new MyTitoloTPL { Id = t.Id, DescrizionePrezzo = t.Descrizione + " - " + t.Costo.ToString("N2", new CultureInfo("it-IT")) + " €" }).ToList()
                : new List<MyTitoloTPL>();
            if (string.IsNullOrEmpty(dati.DataInizioValidita))
            {
                dati.DataInizioValidita = DateTime.Today.ToString(FormatoData);
            }
            dati.DataFineValidita = dati.IdTitolo > 0 ? CalcolaFineValiditaAbbonamentoAsync(dati.IdTitolo, dati.DataInizioValidita) : null;
            return dati;
        }

        /// <summary>The last day of a season ticket starting that day: its months on, less a day.</summary>
        public string CalcolaFineValiditaAbbonamentoAsync(int idTitolo, string dataInizioValidita)
        {
            var prodotto = dati.Abbonamenti.FirstOrDefault(a => a.Id == idTitolo) ?? throw new ErroreServizio("Scegliere un titolo.");
            return Data(dataInizioValidita).AddMonths(prodotto.Mesi).AddDays(-1).ToString(FormatoData);
        }

        public ObservableCollection<MyDatiCarrello> AddCarrelloAbbonamentoAsync(DatiAcquistoRinnovoAbbonamenti dati, ObservableCollection<MyDatiCarrello> carrello)
        {
            var prodotto = this.dati.Abbonamenti.FirstOrDefault(a => a.Id == dati.IdTitolo) ?? throw new ErroreServizio("Scegliere un titolo.");
            var abbonato = this.dati.Clienti.SelectMany(c => c.Abbonati).FirstOrDefault(a => a.Id == dati.IdAbbonato) ?? throw new ErroreServizio("Scegliere l'abbonato.");
            DateTime inizio = Data(dati.DataInizioValidita);
            var titolo = TitoloVenduto(prodotto, dati.IdNodoPartenza, dati.IdNodoDestinazione);
            titolo.PostiRichiesti = 1;
            var riga = NuovoTitolo(titolo, dati.IdNodoPartenza, dati.IdNodoDestinazione, dati.IdLinea, inizio, Data(CalcolaFineValiditaAbbonamentoAsync(prodotto.Id, dati.DataInizioValidita)));
            riga.PostiPrenotati = 1;
            riga.IdAbbonato = abbonato.Id;
            riga.abbonato = abbonato;
            riga.rinnovoTessere = new MyRinnovoTessere
            {
                Id = stato.NuovoId(),
                N_Progressivo = dati.ProgressivoTessera > 0 ? dati.ProgressivoTessera : 5000 + abbonato.Id,
                Id_Abbonato = abbonato.Id,
                D_Rinnovo = DateTime.Today,
                D_InizioVal = inizio,
                D_FineVal = riga.DataFineVal,
                Id_Nodo_Origine = dati.IdNodoPartenza,
                Id_Nodo_Dest = dati.IdNodoDestinazione,
                Id_Linea = dati.IdLinea,
                FLGModificaLinea = "S",
                Costo = titolo.Costo,
            };
            riga.IdRinnovoTessere = riga.rinnovoTessere.Id;
            return AggiungiElemento(carrello, riga, titolo, false);
        }

        public List<MyTitolo> RecuperaListaTitoliUrbaniAcquistabiliAsync()
        {
            return dati.TitoliUrbani;
        }

        /// <summary>Stores a pending urban ticket; answers its GuidWeb.</summary>
        public string MemorizzaDatiPrenotazioneUrbana(DatiPrenotazioneUrbana datiPrenotazione)
        {
            if (datiPrenotazione?.Titolo == null || !dati.TitoliUrbani.Any(t => t.Id == datiPrenotazione.Titolo.Id))
            {
                throw new ErroreServizio("Scegliere un biglietto urbano.");
            }
            datiPrenotazione.GuidWeb = Guid.NewGuid().ToString();
            stato.Urbani[datiPrenotazione.GuidWeb] = datiPrenotazione;
            return datiPrenotazione.GuidWeb;
        }

        /// <summary>The urban ticket of that GuidWeb, once paid.</summary>
        public MyPrenotazione ritornaDettagliPrenotazione(string guidWeb)
        {
            if (guidWeb == null || !stato.Urbani.TryGetValue(guidWeb, out var urbano) || !stato.Pagati.Contains(guidWeb))
            {
                throw new ErroreServizio("Biglietto urbano non trovato o non pagato.");
            }
            return new MyPrenotazione { GuidWeb = guidWeb, titolo = urbano.Titolo, Costo = urbano.Titolo.Costo, DataViaggio = DateTime.Today, PostiPrenotati = 1, FlgPagata = "S" };
        }

        /// <summary>All the news (idNews 0) or that one, newest first.</summary>
        public List<MyNews> GetNews(int idNews)
        {
            return dati.News.Where(n => idNews == 0 || n.Id == idNews).OrderByDescending(n => n.data).ToList();
        }

        public List<MyBiglietteria> GetBiglietterieAsync()
        {
            return dati.Biglietterie;
        }

        public MyInfoAzienda GetInfoAziendaAsync()
        {
            return JsonConvert.DeserializeObject<MyInfoAzienda>(JsonConvert.SerializeObject(dati.Info));
        }
    }
}
