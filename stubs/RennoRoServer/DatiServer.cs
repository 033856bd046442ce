// Stand-in for the operator's booking server: the operator's network and offer, read from Dati.json.
using System.Collections.Generic;
using System.IO;
using Newtonsoft.Json;
using RennoRo.Models;

namespace RennoRoServer
{
    public class DatiServer
    {
        public Credenziali Credenziali { get; set; }
        public string Azienda { get; set; }
        public Config Config { get; set; }
        public Dictionary<string, string> Info { get; set; }
        public List<MyNodo> Nodi { get; set; }
        public List<Linea> Linee { get; set; }
        public List<Corsa> Corse { get; set; }
        public List<Veicolo> Veicoli { get; set; }
        public Tariffa Tariffa { get; set; }
        public List<Titolo> Titoli { get; set; }
        public List<Titolo> Carnet { get; set; }
        public List<Titolo> Abbonamenti { get; set; }
        public List<MyTitolo> TitoliUrbani { get; set; }
        public List<Promozione> Promozioni { get; set; }
        public List<MyNews> News { get; set; }
        public List<MyBiglietteria> Biglietterie { get; set; }
        public List<Cliente> Clienti { get; set; }

        public static DatiServer Carica(string file)
        {
            return JsonConvert.DeserializeObject<DatiServer>(File.ReadAllText(file));
        }
    }

    public class Credenziali
    {
        public string Username { get; set; }
        public string Password { get; set; }
    }

    public class Linea
    {
        public int Id { get; set; }
        public string DescLinea { get; set; }
        /// <summary>The line's stops in order.</summary>
        public List<int> Fermate { get; set; }
        public bool Carnet { get; set; }
    }

    /// <summary>
    /// A run: its line, the days it runs (seven '0'/'1', Monday first), its vehicle and, for each
    /// stop it serves in order, the time as "HH:mm".
    /// </summary>
    public class Corsa
    {
        public int Id { get; set; }
        public int IdLinea { get; set; }
        public string Giorni { get; set; }
        public int IdVeicolo { get; set; }
        public List<Passaggio> Passaggi { get; set; }
    }

    public class Passaggio
    {
        public int IdNodo { get; set; }
        public string Ora { get; set; }
    }

    public class Veicolo
    {
        public int Id { get; set; }
        public string CodificaPiantina { get; set; }
    }

    /// <summary>
    /// The fare of one trip: Base plus PerKm for each kilometre in a straight line between the
    /// two stops; a ticket type multiplies it.
    /// </summary>
    public class Tariffa
    {
        public decimal Base { get; set; }
        public decimal PerKm { get; set; }
    }

    /// <summary>
    /// A ticket type: Moltiplicatore times the trip's fare; a return ticket's return must be taken
    /// within GiorniValidita days; a carnet holds NTitoloCarnet trips, a season ticket lasts Mesi.
    /// </summary>
    public class Titolo
    {
        public int Id { get; set; }
        public string Descrizione { get; set; }
        public string Flg_Titolo { get; set; }
        public string Flg_TipoVal { get; set; }
        public decimal Moltiplicatore { get; set; }
        public int GiorniValidita { get; set; }
        public int NTitoloCarnet { get; set; }
        public int Mesi { get; set; }
    }

    /// <summary>
    /// A promotion: Percentuale off the fare, applied by itself when Automatica.
    /// </summary>
    public class Promozione
    {
        public int Id { get; set; }
        public string Descrizione { get; set; }
        public string Note { get; set; }
        public decimal Percentuale { get; set; }
        public bool Automatica { get; set; }
        public string FlgBloccaDatiPasseggero { get; set; }
    }

    /// <summary>
    /// A registered customer with the password and the season-ticket holders on the account.
    /// </summary>
    public class Cliente
    {
        public MyPrenotato Prenotato { get; set; }
        public string Password { get; set; }
        public List<MyAbbonato> Abbonati { get; set; } = new List<MyAbbonato>();
        public List<int> PromozioniAttive { get; set; } = new List<int>();
    }
}
