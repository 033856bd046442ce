/*
 * Holds a place's name, address, tax code, contact and coordinate fields. copyFrom overwrites all
 * of them from another instance, and VisualizzazioneDescComune joins the postal code and the
 * municipality into one label.
 */
namespace RennoRo.Models
{
    using System;

    public class MyBiglietteria
    {
        public int id { get; set; }
        public string Descrizione { get; set; }
        public string Indirizzo { get; set; }
        public string DescComune { get; set; }
        public string CapComune { get; set; }
        public string PIva_CFiscale { get; set; }
        public string Fax { get; set; }
        public string Telefono1 { get; set; }
        public string Telefono2 { get; set; }
        public string EMail { get; set; }
        public string Web { get; set; }
        public decimal? Latitudine { get; set; }
        public decimal? Longitudine { get; set; }

        /// <summary>
        /// Copies every property one by one onto this existing instance, so references already held
        /// to it see the new values. source must not be null, because it is dereferenced at once.
        /// </summary>
        public void copyFrom(MyBiglietteria source) {
            this.id = source.id;
            this.Descrizione = source.Descrizione;
            this.Indirizzo = source.Indirizzo;
            this.DescComune = source.DescComune;
            this.CapComune = source.CapComune;
            this.PIva_CFiscale = source.PIva_CFiscale;
            this.Fax = source.Fax;
            this.Telefono1 = source.Telefono1;
            this.Telefono2 = source.Telefono2;
            this.EMail = source.EMail;
            this.Web = source.Web;
            this.Latitudine = source.Latitudine;
            this.Longitudine = source.Longitudine;
        }

        /// <summary>
        /// Puts a hyphen after CapComune only when it has non-blank text: "12345" with "Town" gives
        /// "12345-Town". A null CapComune gives just "Town". A blank one such as "  " gives "
        /// Town", because its spaces are kept.
        /// </summary>
        public string VisualizzazioneDescComune
        {
            get
            {
                string temp = CapComune;
                if (temp != null) {
                    if (temp.Trim().Length > 0) {
                        temp = temp + "-";
                    }
                }
                temp = temp + DescComune;
                return temp;

            }
            // The empty setter ignores assigned values; the label is always derived.
            set
            {
            }
        }

    }
}
