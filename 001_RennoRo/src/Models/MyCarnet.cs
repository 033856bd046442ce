/*
 * Plain data record for a carnet: its code, validity dates, payment and terminal details, and
 * booked versus used seats, with two counters labelled for display through DisplayName.
 */
using System.ComponentModel;

namespace RennoRo.Models
{
	public class MyCarnet
	{
		public int Id { get; set; }
		public string Codice { get; set; }
        public int PostiPrenotati { get; set; }
        [DisplayName("Prenotazioni Evase")]
        public int PostiEvasi { get; set; }
		public int IdTitolo { get; set; }
		public string DescNodoP { get; set; }
		public string DescNodoA { get; set; }
		public System.DateTime? DataInizioVal { get; set; }
		public System.DateTime? DataFineVal { get; set; }
		public string GuidWeb { get; set; }
		public bool FlgPagata { get; set; }
		public int NumTerminale { get; set; }
		public int IdAnagrafeBiglietteria { get; set; }
		public int? IdAddetto { get; set; }

        [DisplayName("Prenotazioni Disponibili")]
        public int PostiDiponibili { get { return PostiPrenotati - PostiEvasi; } }

        public decimal Costo { get; set; }
        /// <summary>
        /// Unlike PostiDiponibili, this is stored and not derived from the counters above.
        /// </summary>
        public int PostiResidui { get; set; }
        public string ChiaveLinea { get; set; }
		public string DescLinea { get; set; }
        public string Flg_TipoTitolo { get; set; }
		public int? IdPrenotato { get; set; }
		public string CognomeNome { get; set; }
    }
}
