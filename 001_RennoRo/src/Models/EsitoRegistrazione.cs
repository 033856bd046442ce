namespace RennoRo.Models
{
    /// <summary>
    /// The server's answer to a registration: idPrenotato above 0 is the new customer, otherwise
    /// MessaggioRegistrazione says why it failed.
    /// </summary>
    public class EsitoRegistrazione
    {
        public int idPrenotato { get; set; }
        public string MessaggioRegistrazione { get; set; }
    }
}
