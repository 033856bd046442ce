/*
 * Holds a pass's booking, validity, node, holder and excluded-day data and turns them into display
 * strings. GiorniGG maps the GiorniEsclusi flag string to weekday abbreviations, and DescGGEsclusi
 * wraps that list in a message. The other derived properties build the holder, validity, node and
 * remaining-trips labels. All of them have empty setters and are recomputed on every read.
 */
namespace RennoRo.Models
{
    using System;
    using RennoRo.Base;

    public class MyDatiAbbonamento:BaseModel
    {
        public int? IdPrenotazione { get; set; }
        public int N_Progressivo { get; set; }
        public DateTime? DataInizioValidita { get; set; }
        public DateTime? DataFineValidita { get; set; }
        public int? IdNodoO { get; set; }
        public int? IdNodoD { get; set; }
        public string DescNodoO { get; set; }
        public string DescRiferimentoNodoO { get; set; }
        public string DescNodoD { get; set; }
        public string DescRiferimentoNodoD { get; set; }
        public int? PostiPrenotati { get; set; }
        public int? PostiEvasi { get; set; }
        public string DescTitolo { get; set; }
        public string CognomeAbbonato { get; set; }
        public string NomeAbbonato { get; set; }
        public string GiorniEsclusi { get; set; }
        public string ColoreBackground { get; set; }

        /// <summary>
        /// Reads GiorniEsclusi as one character per weekday, from Monday (index 0) to Sunday (index
        /// 6). Each '1' adds its abbreviation, joined with " - ", so "0000011" gives "Sab - Dom".
        /// Positions past 6 are read but add nothing.
        /// </summary>
        public string GiorniGG
        {
            get
            {
                string val = "";
                // GiorniEsclusi must not be null, because it is used without a check.
                char[] myChar = GiorniEsclusi.ToCharArray();
                // The bound is the trimmed length while indices refer to the untrimmed characters,
                // so any surrounding spaces shorten the range that is read.
                for (int i = 0; i < GiorniEsclusi.Trim().Length; i++)
                {
                    if (myChar[i] == '1')
                    {
                        if (val.Length > 0)
                        {
                            val = val + " - ";
                        }
                        switch (i)
                        {
                            case 0:
                                val = val + "Lun";
                                break;
                            case 1:
                                val = val + "Mar";
                                break;
                            case 2:
                                val = val + "Mer";
                                break;
                            case 3:
                                val = val + "Gio";
                                break;
                            case 4:
                                val = val + "Ven";
                                break;
                            case 5:
                                val = val + "Sab";
                                break;
                            case 6:
                                val = val + "Dom";
                                break;
                        }
                    }
                }
                return val;
            }
            set
            {
            }
        }

        /// <summary>
        /// For example, N_Progressivo 42 gives "Cognome Nome (Tessera n.42)"; a null name part
        /// leaves an empty slot.
        /// </summary>
        public string DescAbbonamento
        {
            get
            {
                return $"{CognomeAbbonato} {NomeAbbonato} (Tessera n.{N_Progressivo.ToString()})";
            }
            set
            {
            }
        }

        /// <summary>
        /// Appends only the dates that are present, giving "Valido  dal dd/MM/yyyy al dd/MM/yyyy"
        /// with a double space. With neither date it gives just "Valido ".
        /// </summary>
        public string DescValidita
        {
            get
            {
                string temp = "Valido ";
                if (DataInizioValidita.HasValue)
                {
                    temp += $" dal {DataInizioValidita.Value.ToString("dd/MM/yyyy")}";
                }
                if (DataFineValidita.HasValue)
                {
                    temp += $" al {DataFineValidita.Value.ToString("dd/MM/yyyy")}";
                }
                return temp;
            }
            set
            {
            }
        }

        public string DescGGEsclusi
        {
            get
            {
                return $"NON VALIDO NEI GIORNI: {GiorniGG}";
            }
            set
            {
            }
        }

        /// <summary>
        /// Adds the reference in parentheses only when it has non-blank text; DescrizioneNodoD
        /// below follows the same rule.
        /// </summary>
        public string DescrizioneNodoO
        {
            get
            {
                string temp = this.DescNodoO;
                if (this.DescRiferimentoNodoO != null && this.DescRiferimentoNodoO.Trim().Length > 0)
                {
                    temp = temp + " (" + this.DescRiferimentoNodoO + ")";
                }
                return temp;
            }
            set
            {

            }
        }

        public string DescrizioneNodoD
        {
            get
            {
                string temp = this.DescNodoD;
                if (this.DescRiferimentoNodoD != null && this.DescRiferimentoNodoD.Trim().Length > 0)
                {
                    temp = temp + " (" + this.DescRiferimentoNodoD + ")";
                }
                return temp;
            }
            set
            {

            }
        }

        /// <summary>
        /// Subtracts PostiEvasi from PostiPrenotati, so 10 and 4 give "Corse rimanenti: 6". If
        /// either value is null, the nullable subtraction yields null and nothing follows the
        /// colon.
        /// </summary>
        public string DescCorseRimanenti {
            get {
                string temp = "Corse rimanenti: ";
                    int? rimanenti = this.PostiPrenotati - this.PostiEvasi;
                    temp = temp + rimanenti;
                return temp;
            }
            set {
            }
        }

    }
}
