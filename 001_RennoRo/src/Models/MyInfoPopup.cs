/*
 * Holds only the text of a popup, with no behaviour.
 */
namespace RennoRo.Models
{
    public class MyInfoPopup
    {
        public string Testo { get; set; }
    }
}
