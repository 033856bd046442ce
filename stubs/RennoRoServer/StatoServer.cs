// Stand-in for the operator's booking server: what it keeps in memory (customers, orders, bookings,
// held seats) and the network computations it answers from (trips, dates, fares, seats).
using System;
using System.Collections.Generic;
using System.Linq;
using RennoRo.Models;

namespace RennoRoServer
{
    /// <summary>
    /// One leg of a trip: a run between two of its stops.
    /// </summary>
    public class Tratta
    {
        public Corsa Corsa;
        public int Da;
        public int A;
        public TimeSpan OraP;
        public TimeSpan OraA;
    }

    /// <summary>
    /// A purchase: its bookings, how it is paid and whether the payment went through.
    /// </summary>
    public class Ordine
    {
        public string GuidWeb;
        public int IdPrenotato;
        public string TipoPagamento;
        public bool Pagato;
        public bool Confermato;
        public List<MyPrenotazione> Righe = new List<MyPrenotazione>();
    }

    public class StatoServer
    {
        readonly DatiServer dati;
        int ultimoId = 1000;

        public StatoServer(DatiServer dati)
        {
            this.dati = dati;
        }

        /// <summary>Confirmed bookings, carnets and season tickets.</summary>
        public List<MyPrenotazione> Prenotazioni { get; } = new List<MyPrenotazione>();

        /// <summary>Bookings in carts, holding their seats for 15 minutes.</summary>
        public List<MyPrenotazione> InAttesa { get; } = new List<MyPrenotazione>();

        public Dictionary<string, Ordine> Ordini { get; } = new Dictionary<string, Ordine>(StringComparer.OrdinalIgnoreCase);

        public Dictionary<string, DatiPrenotazioneUrbana> Urbani { get; } = new Dictionary<string, DatiPrenotazioneUrbana>(StringComparer.OrdinalIgnoreCase);

        /// <summary>The legs of each trip offered, by the MyId it was offered under.</summary>
        public Dictionary<int, List<Tratta>> Proposte { get; } = new Dictionary<int, List<Tratta>>();

        public int NuovoId() => ++ultimoId;

        /// <summary>
        /// The billing stand-in's switch: only a test marks a purchase (an order or an urban ticket,
        /// by its GuidWeb) paid, before or after it reaches the payment page.
        /// </summary>
        public void SegnaPagato(string guidWeb)
        {
            Pagati.Add(guidWeb);
        }

        public HashSet<string> Pagati { get; } = new HashSet<string>(StringComparer.OrdinalIgnoreCase);

        public MyNodo Nodo(int id) => dati.Nodi.FirstOrDefault(n => n.Id == id);

        public Linea Linea(int id) => dati.Linee.FirstOrDefault(l => l.Id == id);

        /// <summary>Whether the run runs on that day (Giorni: seven '0'/'1', Monday first).</summary>
        public static bool Corre(Corsa corsa, DateTime data) => corsa.Giorni[((int)data.DayOfWeek + 6) % 7] == '1';

        static TimeSpan Ora(string testo) => TimeSpan.Parse(testo);

        /// <summary>The legs from p to a on one run, whatever the day.</summary>
        public IEnumerable<Tratta> Tratte(int p, int a)
        {
            foreach (var corsa in dati.Corse)
            {
                int ip = corsa.Passaggi.FindIndex(x => x.IdNodo == p);
                int ia = corsa.Passaggi.FindIndex(x => x.IdNodo == a);
                if (ip >= 0 && ia > ip)
                {
                    yield return new Tratta { Corsa = corsa, Da = p, A = a, OraP = Ora(corsa.Passaggi[ip].Ora), OraA = Ora(corsa.Passaggi[ia].Ora) };
                }
            }
        }

        /// <summary>
        /// The trips from p to a on that day: direct, or with one change of line where the second
        /// run leaves at least five minutes after the first arrives. By departure time.
        /// </summary>
        public List<List<Tratta>> Viaggi(int p, int a, DateTime data)
        {
            var viaggi = Tratte(p, a).Where(t => Corre(t.Corsa, data)).Select(t => new List<Tratta> { t }).ToList();
            foreach (var cambio in dati.Nodi.Select(n => n.Id).Where(x => x != p && x != a))
            {
                foreach (var prima in Tratte(p, cambio).Where(t => Corre(t.Corsa, data)))
                {
                    var seconda = Tratte(cambio, a).Where(t => Corre(t.Corsa, data) && t.Corsa.IdLinea != prima.Corsa.IdLinea && t.OraP >= prima.OraA.Add(TimeSpan.FromMinutes(5)))
                        .OrderBy(t => t.OraP).FirstOrDefault();
                    if (seconda != null && !Tratte(p, a).Any(t => t.Corsa.Id == prima.Corsa.Id))
                    {
                        viaggi.Add(new List<Tratta> { prima, seconda });
                    }
                }
            }
            return viaggi.OrderBy(v => v[0].OraP).ToList();
        }

        /// <summary>Stops reachable from p, directly or with one change of line.</summary>
        public List<MyNodo> Raggiungibili(int p)
        {
            return dati.Nodi.Where(a => a.Id != p && Enumerable.Range(0, 7).Any(g => Viaggi(p, a.Id, DateTime.Today.AddDays(g)).Count > 0)).ToList();
        }

        /// <summary>Whether the trip has left on that day, counted from its first leg's departure.</summary>
        public static bool Partito(List<Tratta> viaggio, DateTime data) => data.Date + viaggio[0].OraP <= DateTime.Now;

        /// <summary>Days from da, for 60 days, with a trip from p to a that has not left yet.</summary>
        public List<DateTime> Date(int p, int a, DateTime da)
        {
            return Enumerable.Range(0, 60).Select(g => da.Date.AddDays(g)).Where(d => Viaggi(p, a, d).Any(v => !Partito(v, d))).ToList();
        }

        /// <summary>The fare of one trip from p to a: Base plus PerKm a kilometre in a straight line.</summary>
        public decimal Tariffa(int p, int a)
        {
            var np = Nodo(p);
            var na = Nodo(a);
            double lat1 = (double)np.Lat.Value * Math.PI / 180, lat2 = (double)na.Lat.Value * Math.PI / 180;
            double dLat = lat2 - lat1, dLon = (double)(na.Lon.Value - np.Lon.Value) * Math.PI / 180;
            double h = Math.Sin(dLat / 2) * Math.Sin(dLat / 2) + Math.Cos(lat1) * Math.Cos(lat2) * Math.Sin(dLon / 2) * Math.Sin(dLon / 2);
            double km = 6371 * 2 * Math.Asin(Math.Sqrt(h));
            return Math.Round(dati.Tariffa.Base + dati.Tariffa.PerKm * (decimal)km, 2);
        }

        public Veicolo Veicolo(Corsa corsa) => dati.Veicoli.First(v => v.Id == corsa.IdVeicolo);

        /// <summary>The numbers of the seats that can be booked, as the app numbers the map.</summary>
        public static List<int> PostiPrenotabili(Veicolo veicolo)
        {
            var posti = new List<int>();
            int numero = 0;
            var righe = veicolo.CodificaPiantina.Split(';').Where(r => r.Length > 0);
            foreach (var riga in righe.Where(r => r[0] == '1').Concat(righe.Where(r => r[0] == '2')))
            {
                for (int col = 1; col < riga.Length; col++)
                {
                    char codice = riga[col];
                    if (codice == '1' || codice == '6' || codice == '7')
                    {
                        numero++;
                        if (codice == '1')
                        {
                            posti.Add(numero);
                        }
                    }
                    else if (codice == '2' || codice == '4' || codice == '5')
                    {
                        col++;
                    }
                }
            }
            return posti;
        }

        /// <summary>The bookings holding a seat on that run that day: confirmed, or in a cart for under 15 minutes.</summary>
        public IEnumerable<MyPrenotazione> Occupanti(int idCorsa, DateTime data)
        {
            InAttesa.RemoveAll(p => p.DataOraPrenotazione < DateTime.Now.AddMinutes(-15));
            return Prenotazioni.Concat(InAttesa).Where(p => p.codtracorsa == idCorsa && p.DataViaggio?.Date == data.Date && p.FlgStato != "ANNULLATA" && p.NumeroPosto > 0);
        }

        public int PostiLiberi(Corsa corsa, DateTime data) => PostiPrenotabili(Veicolo(corsa)).Count - Occupanti(corsa.Id, data).Count();

        /// <summary>The first free seat of the run that day.</summary>
        public int PostoLibero(Corsa corsa, DateTime data)
        {
            var occupati = Occupanti(corsa.Id, data).Select(p => p.NumeroPosto.Value).ToList();
            return PostiPrenotabili(Veicolo(corsa)).FirstOrDefault(n => !occupati.Contains(n));
        }
    }
}
