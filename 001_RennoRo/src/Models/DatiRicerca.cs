namespace RennoRo.Models
{
    using System;
    using System.Collections.Generic;

    /// <summary>
    /// A trip search as sent to the server: stops, dates and times, durations of the legs and the
    /// seats asked per ticket type. dataR is null for a one-way trip.
    /// </summary>
    public class DatiRicerca
    {
        public int idNodoDa { get; set; }
        public int idNodoA { get; set; }
        public string DescNodoDa { get; set; }
        public string DescNodoA { get; set; }
        public DateTime dataP { get; set; }
        public DateTime? dataR { get; set; }
        public TimeSpan OraP { get; set; }
        public TimeSpan OraR { get; set; }
        public TimeSpan DurataAndata { get; set; }
        public TimeSpan DurataRitorno { get; set; }
        public bool AR { get; set; }
        public bool IsRitorno { get; set; }
        public bool ARLibero { get; set; }
        public int IdPrenotazioneAbbonamento { get; set; }
        public List<TitoloObj> Titoli { get; set; } = new List<TitoloObj>();
    }
}
