namespace RennoRo.Models
{
    /// <summary>
    /// An urban ticket being bought, as sent to the server; GuidWeb is the booking it stored.
    /// </summary>
    public class DatiPrenotazioneUrbana
    {
        public MyPrenotato Prenotato { get; set; }
        public MyTitolo Titolo { get; set; }
        public string Device { get; set; }
        public string Versione { get; set; }
        public string GuidWeb { get; set; }
    }
}
