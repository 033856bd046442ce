/*
 * Pairs a booking with a remaining-seat count and turns them into display labels, each rebuilt
 * from the booking on every read; the empty setters make assigning a label do nothing.
 */
using RennoRo.Base;
using Xamarin.Forms;

namespace RennoRo.Models
{
    public class AbbonamentoViewModel
    {
		public MyPrenotazione PrenoAbbonamento { get; set; }
		public int PostiDisponibili { get; set; }

		public string DescTessera { get { return "Tessera n." + PrenoAbbonamento.rinnovoTessere.N_Progressivo.ToString(); } set { } }
		public string DescAbbonato { get { return "Abbonato: " + PrenoAbbonamento.abbonato.Cognome + " " + PrenoAbbonamento.abbonato.Nome; } set { } }
		public string DescTitolo { get { return "Titolo: " + PrenoAbbonamento.titolo.Descrizione; } set { } }
		/// <summary>
		/// Needs DataFineVal set: reading Value on an empty nullable date throws.
		/// </summary>
		public string DescValidita { get { return "Validita: " + PrenoAbbonamento.DataInizioVal.ToString("dd/MM/yyyy") + " - " + PrenoAbbonamento.DataFineVal.Value.ToString("dd/MM/yyyy"); } set { } }
		public string DescPostiResidui { get { return "Posti residui: " + PostiDisponibili.ToString(); } set { } }


	}
}
