/*
 * Bundles a search with the trips and connecting trips found for it.
 */
using System.Collections.Generic;

namespace RennoRo.Models
{
	public class MyDatiCorse
	{
		public DatiRicerca Ricerca { get; set; }
		public List<MyCorsa> Corse { get; set; }
		public List<MyCorsaCoincidenza> CorseCoinc { get; set; }
	}
}
