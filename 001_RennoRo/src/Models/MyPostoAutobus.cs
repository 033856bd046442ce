/*
 * A seat cell places itself by row, column, column span and deck, carries the run's keys and its
 * state, and links to the booking that holds it. Only Colore notifies, so a change to Icona or
 * Numero does not reach bound views.
 */
namespace RennoRo.Models
{
    using System;
    using RennoRo.Base;
    using Xamarin.Forms;

    /// <summary>
    /// One cell of a vehicle's seat map.
    /// </summary>
    public class MyPostoAutobus : BaseModel
    {
        /// <summary>
        /// UndefinedStatoPosto is value 0, so a new seat's Stato starts there until set.
        /// </summary>
        public enum eStatoPosto
        {
            UndefinedStatoPosto,
            Disabilitato,
            Selezionato,
            Bloccato,
            DaSpostare
        }

        public int Riga { get; set; }
        public int Colonna { get; set; }
        public int ColSpan { get; set; }
        public int Piano { get; set; }
        public DateTime DataPartenzaCorsa { get; set; }
        public int Codtracorsa { get; set; }
        public int Codtraorario { get; set; }
        public int Verorario { get; set; }
        public int Vergen { get; set; }
        public eStatoPosto Stato { get; set; }
        public string NumeroCodifica { get; set; }
        public string Icona { get; set; }
        public string Numero { get; set; }
        public MyPrenotazione PrenotazioneCollegata { get; set; }

        /// <summary>
        /// Starts white, so a cell shows white until a colour is assigned.
        /// </summary>
        private Color _Colore = Color.White;
        public Color Colore
        {
            get { return _Colore; }
            set
            {
                _Colore = value;
                OnPropertyChanged("Colore");
            }
        }
    }
}
