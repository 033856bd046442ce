namespace RennoRo.Models
{
    /// <summary>
    /// One ticket type of a search and how many seats are asked for it.
    /// </summary>
    public class TitoloObj
    {
        public int id { get; set; }
        public int value { get; set; }
    }
}
