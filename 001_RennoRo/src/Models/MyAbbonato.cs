/*
 * Holds a subscriber's personal, contact and billing fields as plain properties. It also builds a
 * one-line label from surname, name and birth date.
 */
namespace RennoRo.Models
{
    using System;
    using RennoRo.Base;

    public class MyAbbonato : BaseModel
    {
        public MyAbbonato()
        {
        }
        public string Cognome { get; set; }
        public string Nome { get; set; }
        public DateTime? DataNascita { get; set; }
        public string NDocumento { get; set; }
        public string Indirizzo { get; set; }
        public int? Id_Comune { get; set; }
        public int? Id_CategoriaAbbonato { get; set; }
        public int? Id_Convenzione { get; set; }
        public string Flg_DatiPersonali { get; set; }
        public string Email { get; set; }
        public string Telefono { get; set; }
        public string Cell { get; set; }
        public string Note { get; set; }
        public string Pwd { get; set; }
        public byte StatoRegWeb { get; set; }
        public string Flg_Questionari { get; set; }
        public string Flg_InteressiSpecifici { get; set; }
        public int? Id_banca { get; set; }
        public string NCartaCredito { get; set; }
        public string Flg_DaFatturare { get; set; }
        public int? Id_Cliente { get; set; }
        public string DescBanca { get; set; }
        public string Abi { get; set; }
        public string Cab { get; set; }
        public string desc_interessi { get; set; }
        public string Scuola { get; set; }
        public string Distretto { get; set; }
        public int? XCoord { get; set; }
        public int? YCoord { get; set; }
        public string FlgDatiCompleti { get; set; }
        public string FlgImportato { get; set; }
        public int? IdPrenotato { get; set; }
        /// <summary>
        /// Builds "Cognome Nome (dd/MM/yyyy)". For example, Cognome "X", Nome "Y" and a birth date
        /// of 5 March 1990 give "X Y (05/03/1990)". The '/' in the format is replaced by the
        /// current culture's date separator.
        /// </summary>
        public string StringaInfoAbbonato
        {
            get
            {
                string temp = Cognome;
                temp += " " + Nome;
                if (DataNascita.HasValue) {
                    // A birth date equal to DateTime.MinValue counts as absent and is left out.
                    if (DataNascita.Value > DateTime.MinValue) {
                        temp += " (" + DataNascita.Value.ToString("dd/MM/yyyy") + ")";
                    }
                }
                // The concatenation always yields a string. Trim removes the space left when
                // Cognome is null or empty: a null Cognome with Nome "Y" gives " Y", which becomes
                // "Y".
                if (temp != null) {
                    temp = temp.Trim();
                }
                return temp;
            }
            // The empty setter ignores any assigned value, so the label always reflects the
            // current fields.
            set {
            }
        }
    }
}
