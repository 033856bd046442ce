namespace RennoRo.Models
{
    using RennoRo.Base;

    /// <summary>
    /// A ticket type. Flg_Titolo is "B" for a ticket or carnet and "A" for a season ticket;
    /// Flg_TipoVal "AR" marks a return ticket. PostiRichiesti is how many the user asks for.
    /// </summary>
    public class MyTitolo : BaseModel
    {
        public string Descrizione { get; set; }
        public decimal Costo { get; set; }
        public int NTitoloCarnet { get; set; }
        public string Flg_Titolo { get; set; }
        public string Flg_TipoVal { get; set; }

        private int _PostiRichiesti;
        public int PostiRichiesti
        {
            get { return _PostiRichiesti; }
            set
            {
                _PostiRichiesti = value;
                OnPropertyChanged("PostiRichiesti");
            }
        }
    }
}
