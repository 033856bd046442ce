namespace RennoRo.Models
{
    using RennoRo.Base;

    /// <summary>
    /// A stop. Descrizione is what the search pages show and filter on, DescNodo and
    /// DescRiferimento what the booking texts and the map link use; the server fills both names.
    /// </summary>
    public class MyNodo : BaseModel
    {
        public enum TipoNodo
        {
            Partenza,
            Arrivo
        }

        private string _Descrizione;
        public string Descrizione
        {
            get { return _Descrizione; }
            set
            {
                _Descrizione = value;
                OnPropertyChanged("Descrizione");
            }
        }

        public string DescNodo { get; set; }
        public string DescRiferimento { get; set; }
        public decimal? Lat { get; set; }
        public decimal? Lon { get; set; }

        /// <summary>
        /// Clears the choice, so the entry bound to Descrizione empties.
        /// </summary>
        public void Init()
        {
            Id = 0;
            Descrizione = "";
            DescNodo = null;
            DescRiferimento = null;
            Lat = null;
            Lon = null;
        }
    }
}
