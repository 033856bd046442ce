/*
 * Holds a carnet, the selected identifiers, rides deducted, free seats and the selectable carnet
 * list as plain settable properties.
 */
using RennoRo.Base;
using System.Collections.Generic;
using Xamarin.Forms;

namespace RennoRo.Models
{
    public class CarnetViewModel
    {
		public MyCarnet Carnet { get; set; }
		public int CodTraOrario { get; set; }
		public string SelectedCarnetId { get; set; }
		public string SelectedId { get; set; }
		public int CorseScalate { get; set; }
		public int PostiDisponibili { get; set; }
		public IEnumerable<SelectListItem> AllCarnet { get; set; }
	}
}
