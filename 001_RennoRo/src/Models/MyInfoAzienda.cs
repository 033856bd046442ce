/*
 * Plain data with no behaviour: each contact field is a separate string, with postal code, city
 * and province already joined into one formatted text.
 */
namespace RennoRo.Models
{
    /// <summary>
    /// The operator's contact data the Contatti page shows.
    /// </summary>
    public class MyInfoAzienda
    {
        public string descrizioneCorta { get; set; }
        public string descrizioneLunga { get; set; }
        public string indirizzo { get; set; }
        public string capCittaProvinciaFormattati { get; set; }
        public string stato { get; set; }
        public string telefono { get; set; }
        public string fax { get; set; }
        public string mail { get; set; }
        public string web { get; set; }
    }
}
