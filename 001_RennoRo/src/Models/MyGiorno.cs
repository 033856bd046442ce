/*
 * A day number with its text colour, as a string, and a bookable flag.
 */
namespace RennoRo.Models
{
    public class MyGiorno
    {
        public int giorno { get; set; }
        public string coloreTesto { get; set; }
        public bool prenotabile { get; set; }
    }
}
