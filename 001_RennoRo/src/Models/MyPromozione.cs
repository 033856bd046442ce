/*
 * A promotion's description, note, discount amount and lock flag. IsSelezionata is the only
 * property that notifies bindings, and it raises PropertyChanged on every set, even when the value
 * is unchanged.
 */
namespace RennoRo.Models
{
    using RennoRo.Base;

    public class MyPromozione : BaseModel
    {
        public string Descrizione { get; set; }
        public string Note { get; set; }
        public decimal scontoPromozione { get; set; }
        /// <summary>
        /// "S" keeps the passenger's data as the promotion gives them.
        /// </summary>
        public string FlgBloccaDatiPasseggero { get; set; }

        private bool _IsSelezionata;
        public bool IsSelezionata
        {
            get { return _IsSelezionata; }
            set
            {
                _IsSelezionata = value;
                OnPropertyChanged("IsSelezionata");
            }
        }
    }
}
