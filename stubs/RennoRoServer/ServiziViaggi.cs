// Stand-in for the operator's booking server: trip search, cart, seats and purchase.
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
        const string FormatoData = "dd/MM/yyyy";

        public List<MyNodo> GetNodiPartenzaAsync()
        {
            return dati.Nodi;
        }

        public List<MyNodo> GetNodiArrivoByPartenzaAsync(int idNodoPartenza)
        {
            return idNodoPartenza > 0 ? stato.Raggiungibili(idNodoPartenza) : new List<MyNodo>();
        }

        public List<DateTime> RecuperaListaDatePrenotabiliAndataAsync(int idNodoPartenza, int idNodoArrivo)
        {
            return stato.Date(idNodoPartenza, idNodoArrivo, DateTime.Today);
        }

        /// <summary>The days of the way back, from arrival to departure.</summary>
        public List<DateTime> RecuperaListaDatePrenotabiliRitornoAsync(int idNodoPartenza, int idNodoArrivo, DateTime dataDa)
        {
            return stato.Date(idNodoArrivo, idNodoPartenza, dataDa < DateTime.Today ? DateTime.Today : dataDa);
        }

        MyTitolo TitoloVenduto(Titolo titolo, int p, int a)
        {
            return new MyTitolo
            {
                Id = titolo.Id,
                Descrizione = titolo.Descrizione,
                Flg_Titolo = titolo.Flg_Titolo,
                Flg_TipoVal = titolo.Flg_TipoVal,
                NTitoloCarnet = titolo.NTitoloCarnet,
                Costo = Math.Round(stato.Tariffa(p, a) * titolo.Moltiplicatore, 2),
            };
        }

        /// <summary>Return tickets for a trip with return, single tickets otherwise.</summary>
        public List<MyTitolo> RecuperaListaTitoliAcquistabiliAsync(int idNodoPartenza, int idNodoArrivo, bool AR)
        {
            return dati.Titoli.Where(t => (t.Flg_TipoVal == "AR") == AR).Select(t => TitoloVenduto(t, idNodoPartenza, idNodoArrivo)).ToList();
        }

        /// <summary>
        /// [0] the message, [1] the latest return day the tickets chosen allow (yyyy-MM-dd): the
        /// outbound day plus the shortest validity among them.
        /// </summary>
        public List<string> CheckMaxDataRitornoAsync(DatiRicerca datiRicerca)
        {
            var giorni = datiRicerca.Titoli.Where(t => t.value > 0).Select(t => dati.Titoli.FirstOrDefault(x => x.Id == t.id))
                .Where(t => t != null && t.GiorniValidita > 0).Select(t => t.GiorniValidita).DefaultIfEmpty(60).Min();
            DateTime massima = datiRicerca.dataP.Date.AddDays(giorni);
            return new List<string>
            {
                "Con i titoli scelti il ritorno deve avvenire entro il " + massima.ToString(FormatoData) + ".",
                massima.ToString("yyyy-MM-dd"),
            };
        }

        /// <summary>The automatic promotion for a trip on that day, if any.</summary>
        Promozione PromozioneAutomatica(DateTime data)
        {
            return dati.Config.CalcolaPromozioniAutomaticamente
                ? dati.Promozioni.FirstOrDefault(p => p.Automatica && p.Id == 2 && data.DayOfWeek >= DayOfWeek.Monday && data.DayOfWeek <= DayOfWeek.Thursday)
                : null;
        }

        static MyPromozione Promo(Promozione promozione, decimal sconto) => new MyPromozione
        {
            Id = promozione.Id,
            Descrizione = promozione.Descrizione,
            Note = promozione.Note,
            scontoPromozione = sconto,
            FlgBloccaDatiPasseggero = promozione.FlgBloccaDatiPasseggero,
        };

        /// <summary>One leg as the app lists it, priced for the seats asked when costa.</summary>
        MyCorsa CorsaDi(Tratta tratta, DateTime data, DatiRicerca dr, bool ritorno, bool costa)
        {
            var linea = stato.Linea(tratta.Corsa.IdLinea);
            var veicolo = stato.Veicolo(tratta.Corsa);
            int richiesti = dr.Titoli.Sum(t => t.value);
            int liberi = stato.PostiLiberi(tratta.Corsa, data);
            var corsa = new MyCorsa
            {
                MyId = stato.NuovoId(),
                IdCorsa = tratta.Corsa.Id,
                CodtraCorsa = tratta.Corsa.Id,
                CodtraOrario = tratta.Corsa.Id,
                Verorario = 1,
                Vergen = 1,
                AoR = ritorno ? "R" : "A",
                DataViaggio = data,
                IdNodoO = tratta.Da,
                IdNodoD = tratta.A,
                DescNodoOrigine = stato.Nodo(tratta.Da).Descrizione,
                DescNodoDestinazione = stato.Nodo(tratta.A).Descrizione,
                OraP = tratta.OraP,
                OraA = tratta.OraA,
                IdLinea = linea.Id,
                DescLinea = linea.DescLinea,
                IdVeicoloCorsa = veicolo.Id,
                VeicoloCorsa = new MyVeicolo { CodificaPiantina = veicolo.CodificaPiantina },
                ListaPostiPrenotati = stato.Occupanti(tratta.Corsa.Id, data).Select(p => p.NumeroPosto.Value).ToList(),
                PostiRimasti = liberi <= 0 ? "NO" : liberi < richiesti ? "SOLO " + liberi + " POSTI DISPONIBILI" : liberi.ToString(),
                IdPrenotazioneAbbonamento = dr.IdPrenotazioneAbbonamento,
            };
            if (costa && dr.IdPrenotazioneAbbonamento == 0)
            {
                var titoli = dr.Titoli.Where(t => t.value > 0).Select(t => TitoloVenduto(dati.Titoli.First(x => x.Id == t.id), dr.idNodoDa, dr.idNodoA)).ToList();
                decimal costo = dr.Titoli.Where(t => t.value > 0).Sum(t => t.value * titoli.First(x => x.Id == t.id).Costo);
                corsa.IdTitolo = titoli.FirstOrDefault()?.Id ?? 0;
                corsa.DescTitolo = titoli.FirstOrDefault()?.Descrizione;
                corsa.Costo = costo;
                var promozione = PromozioneAutomatica(data);
                if (promozione != null)
                {
                    corsa.ScontoPromozione = Math.Round(costo * promozione.Percentuale / 100, 2);
                    corsa.promozioneCorsa = Promo(promozione, corsa.ScontoPromozione);
                }
                corsa.CostoTotale = costo - corsa.ScontoPromozione;
            }
            return corsa;
        }

        /// <summary>
        /// The runs of the search's day that have not left: outbound from departure to arrival on
        /// dataP, the way back on dataR. A trip with a change is one row (HasCoinc) plus its two legs.
        /// </summary>
        public MyDatiCorse RecuperaListaCorseAsync(DatiRicerca datiRicerca, MyCorsa corsaAndata)
        {
            bool ritorno = datiRicerca.IsRitorno;
            int p = ritorno ? datiRicerca.idNodoA : datiRicerca.idNodoDa;
            int a = ritorno ? datiRicerca.idNodoDa : datiRicerca.idNodoA;
            DateTime data = (ritorno ? datiRicerca.dataR ?? datiRicerca.dataP : datiRicerca.dataP).Date;
            // A return ticket is paid on the way out: the way back costs nothing.
            bool costa = !(ritorno && datiRicerca.AR);
            var risultato = new MyDatiCorse { Ricerca = datiRicerca, Corse = new List<MyCorsa>(), CorseCoinc = new List<MyCorsaCoincidenza>() };
            foreach (var viaggio in stato.Viaggi(p, a, data).Where(v => !StatoServer.Partito(v, data)))
            {
                if (ritorno && corsaAndata != null && data == corsaAndata.DataViaggio.Date && viaggio[0].OraP <= corsaAndata.OraA)
                {
                    continue;
                }
                if (viaggio.Count == 1)
                {
                    var corsa = CorsaDi(viaggio[0], data, datiRicerca, ritorno, costa);
                    stato.Proposte[corsa.MyId] = viaggio;
                    risultato.Corse.Add(corsa);
                }
                else
                {
                    var legA = CorsaDi(viaggio[0], data, datiRicerca, ritorno, costa);
                    var legB = CorsaDi(viaggio[1], data, datiRicerca, ritorno, false);
                    var riga = CorsaDi(viaggio[0], data, datiRicerca, ritorno, costa);
                    riga.HasCoinc = true;
                    riga.OraA = legB.OraA;
                    riga.DescNodoDestinazione = legB.DescNodoDestinazione;
                    riga.DescTesto = "Cambio a " + legA.DescNodoDestinazione;
                    stato.Proposte[riga.MyId] = viaggio;
                    risultato.Corse.Add(riga);
                    risultato.CorseCoinc.Add(new MyCorsaCoincidenza { id = riga.MyId, CorsaA = legA, CorsaB = legB });
                }
            }
            return risultato;
        }

        /// <summary>Refuses a run without the seats asked; answers its vehicle.</summary>
        public int ControlloCorseBIS(MyCorsa corsa, DatiRicerca datiRicerca)
        {
            if (!stato.Proposte.TryGetValue(corsa.MyId, out var viaggio))
            {
                throw new ErroreServizio("La corsa scelta non è più disponibile: ripetere la ricerca.");
            }
            int richiesti = datiRicerca.Titoli.Sum(t => t.value);
            foreach (var tratta in viaggio)
            {
                if (stato.PostiLiberi(tratta.Corsa, corsa.DataViaggio) < richiesti)
                {
                    throw new ErroreServizio("Impossibile prenotare: sulla corsa delle " + tratta.OraP.ToString(@"hh\:mm") + " non ci sono " + richiesti + " posti liberi.");
                }
            }
            return viaggio[0].Corsa.IdVeicolo;
        }
    }
}
