/*
 * A run's seat cells, the bookings tied to them and the run's data. The seat list starts empty
 * while the booking list starts null, and Visibile notifies bindings on every set.
 */
namespace RennoRo.Models
{
    using System.Collections.Generic;
    using RennoRo.Base;

    /// <summary>
    /// The seat map of one run, with the cart's bookings on it.
    /// </summary>
    public class MyPiantinaAutobus : BaseModel
    {
        public MyPiantinaAutobus()
        {
            ListaPostiAutobus = new List<MyPostoAutobus>();
        }

        public List<MyPostoAutobus> ListaPostiAutobus { get; set; }
        public List<MyPrenotazione> ListaPrenotazioniCollegate { get; set; }
        public MyCorsa DatiCorsa { get; set; }

        private bool _Visibile;
        public bool Visibile
        {
            get { return _Visibile; }
            set
            {
                _Visibile = value;
                OnPropertyChanged("Visibile");
            }
        }
    }
}
