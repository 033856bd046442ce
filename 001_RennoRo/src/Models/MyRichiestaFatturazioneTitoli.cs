/*
 * Holds the data of a request for an invoice: who it is for (company name, tax codes, address,
 * contacts, birth data), which purchase it refers to (IdPrenotato, purchase time, terminal,
 * GuidWeb, amount) and two status flags. It derives from BaseModel, and every member is a plain
 * auto-property with no checks, so only the constructor sets any values.
 */
using System;
using RennoRo.Base;

namespace RennoRo.Models
{
    public class MyRichiestaFatturazioneTitoli : BaseModel
    {
        /// <summary>
        /// Both flags start as "N", so a new request never holds null there. All other strings and
        /// nullable fields start as null.
        /// </summary>
        public MyRichiestaFatturazioneTitoli() : base() {
            FlgEvasa = "N";
            FlgElaborata = "N";
        }

        public int? IdPrenotato { get; set; }

        public string RagioneSociale { get; set; }

        public string CodiceFiscale { get; set; }

        public string PartitaIva { get; set; }

        public string Indirizzo { get; set; }

        public DateTime? DataOraAcquisto { get; set; }

        public int? NumTerminale { get; set; }

        public int? ProgTik { get; set; }

        public string GuidWeb { get; set; }

        public string Note { get; set; }

        public string FlgEvasa { get; set; }

        public string Comune { get; set; }

        public string Cap { get; set; }

        public string Provincia { get; set; }

        public decimal? Importo { get; set; }

        public string FlgElaborata { get; set; }

        public string SDI { get; set; }

        public string IPA { get; set; }

        public string Mail { get; set; }

        public string Pec { get; set; }

        public string Cognome { get; set; }

        public string Nome { get; set; }

        public string Sesso { get; set; }

        public string LuogoNascita { get; set; }

        public string ProvinciaNascita { get; set; }

        public DateTime? DataNascita { get; set; }

        public string TipoAzienda { get; set; }

        public string RecapitoTelefonico { get; set; }

        public DateTime? DataRegistrazione { get; set; }

        public string Paese { get; set; }

        public int? ProgressivoInvio { get; set; }
    }
}
