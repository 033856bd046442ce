namespace RennoRo.Models
{
    using System;
    using System.Collections.Generic;
    using RennoRo.Base;

    /// <summary>
    /// A promotion the customer has activated, with the bookings made under it. IdPromozione is
    /// promozione.Id.
    /// </summary>
    public class jprenotatopromozione : BaseModel
    {
        public int IdPromozione { get; set; }
        public MyPromozione promozione { get; set; }
        public DateTime? DataInizioValidita { get; set; }
        public DateTime? DataFineValidita { get; set; }
        public List<MyPrenotazione> prenotaziones { get; set; }

        /// <summary>
        /// "dal dd/MM/yyyy al dd/MM/yyyy"; an open end is left out.
        /// </summary>
        public string FormatPeriodoValidita
        {
            get
            {
                string periodo = "";
                if (DataInizioValidita.HasValue)
                {
                    periodo = "dal " + DataInizioValidita.Value.ToString("dd/MM/yyyy");
                }
                if (DataFineValidita.HasValue)
                {
                    periodo = (periodo + " al " + DataFineValidita.Value.ToString("dd/MM/yyyy")).Trim();
                }
                return periodo;
            }
        }
    }
}
