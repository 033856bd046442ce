namespace RennoRo.Models
{
    /// <summary>
    /// A stop of the season-ticket offer.
    /// </summary>
    public class MyNodoTPL
    {
        public int Id { get; set; }
        public string Descrizione { get; set; }
    }

    /// <summary>
    /// A line of the season-ticket offer.
    /// </summary>
    public class MyLineaTPL
    {
        public int IdLinea { get; set; }
        public string Descrizione { get; set; }
    }

    /// <summary>
    /// A season-ticket product; DescrizionePrezzo is its name with the price.
    /// </summary>
    public class MyTitoloTPL
    {
        public int Id { get; set; }
        public string DescrizionePrezzo { get; set; }
    }
}
