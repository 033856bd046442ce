/*
 * Text and value pair for one entry of a selection list.
 */
using System;

namespace RennoRo.Models
{
    public class SelectListItem
    {
		public String Text { get; set; }
		public String Value { get; set; }
	}
}
