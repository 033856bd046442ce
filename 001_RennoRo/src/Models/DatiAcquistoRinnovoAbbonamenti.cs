/*
 * Keeps a set of selected values (start and end validity dates, IdRinnovoTessere, card number,
 * subscriber, departure and destination nodes, line and title) and the lists of MyAbbonato,
 * MyNodoTPL, MyLineaTPL and MyTitoloTPL items that sit beside them. Each selected value passes its
 * own name to OnPropertyChanged when set. The IDs are ints that start at 0, and nothing here
 * checks that an ID matches an entry in its list. The lists start empty and are plain properties,
 * so replacing a whole list raises no change call.
 */
namespace RennoRo.Models
{
    using System.Collections.Generic;
    using RennoRo.Base;

    public class DatiAcquistoRinnovoAbbonamenti : BaseModel
    {
        /// <summary>
        /// A plain property: unlike those below, its setter calls nothing.
        /// </summary>
        public bool ConsentiModificaLinea { get; set; }
        private string _DataInizioValidita;
        /// <summary>
        /// Dates are held as strings, so no format, and no order against DataFineValidita, is
        /// checked here.
        /// </summary>
        public string DataInizioValidita
        {
            get { return _DataInizioValidita; }
            set
            {
                _DataInizioValidita = value;
                // The name is passed as a literal string, so renaming the property also requires
                // changing this text, or the notification will carry the old name.
                OnPropertyChanged("DataInizioValidita");
            }
        }
        private string _DataFineValidita;
        public string DataFineValidita
        {
            get { return _DataFineValidita; }
            set
            {
                _DataFineValidita = value;
                OnPropertyChanged("DataFineValidita");
            }
        }
        /// <summary>
        /// Setters do not compare old and new values, so assigning the same number again still
        /// calls OnPropertyChanged.
        /// </summary>
        private int _IdRinnovoTessere;
        public int IdRinnovoTessere
        {
            get { return _IdRinnovoTessere; }
            set
            {
                _IdRinnovoTessere = value;
                OnPropertyChanged("IdRinnovoTessere");
            }
        }
        private int _ProgressivoTessera;
        public int ProgressivoTessera
        {
            get { return _ProgressivoTessera; }
            set
            {
                _ProgressivoTessera = value;
                OnPropertyChanged("ProgressivoTessera");
            }
        }
        private int _IdAbbonato;
        public int IdAbbonato
        {
            get { return _IdAbbonato; }
            set
            {
                _IdAbbonato = value;
                OnPropertyChanged("IdAbbonato");
            }
        }
        private int _IdNodoPartenza;
        public int IdNodoPartenza
        {
            get { return _IdNodoPartenza; }
            set
            {
                _IdNodoPartenza = value;
                OnPropertyChanged("IdNodoPartenza");
            }
        }
        private int _IdNodoDestinazione;
        public int IdNodoDestinazione
        {
            get { return _IdNodoDestinazione; }
            set
            {
                _IdNodoDestinazione = value;
                OnPropertyChanged("IdNodoDestinazione");
            }
        }
        private int _IdLinea;
        public int IdLinea
        {
            get { return _IdLinea; }
            set
            {
                _IdLinea = value;
                OnPropertyChanged("IdLinea");
            }
        }
        private int _IdTitolo;
        public int IdTitolo
        {
            get { return _IdTitolo; }
            set
            {
                _IdTitolo = value;
                OnPropertyChanged("IdTitolo");
            }
        }

        /// <summary>
        /// Each list starts as an empty instance, so a new object can be enumerated or added to
        /// without a null check.
        /// </summary>
        public List<MyAbbonato> ListaAbbonati { get; set; } = new List<MyAbbonato>();
        public List<MyNodoTPL> ListaNodiPartenza { get; set; } = new List<MyNodoTPL>();
        public List<MyNodoTPL> ListaNodiDestinazione { get; set; } = new List<MyNodoTPL>();
        public List<MyLineaTPL> ListaLinee { get; set; } = new List<MyLineaTPL>();
        public List<MyTitoloTPL> ListaTitoli { get; set; } = new List<MyTitoloTPL>();





    }
}
