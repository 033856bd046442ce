/*
 * Plain data model deriving from BaseModel, made only of auto-properties. Its constructor does
 * nothing beyond calling base(), so unset non-nullable fields keep their defaults: 0 for ints and
 * DateTime.MinValue for dates.
 */
using System;
using RennoRo.Base;

namespace RennoRo.Models
{
    public class MyRinnovoTessere : BaseModel
    {
        public MyRinnovoTessere():base()
        {

        }

        public int N_Progressivo { get; set; }
        public int Id_Addetto { get; set; }
        public int Id_Abbonato { get; set; }
        public int Id_Tessera { get; set; }
        public DateTime D_Rinnovo { get; set; }
        public DateTime D_InizioVal { get; set; }
        /// <summary>
        /// Nullable, unlike D_Rinnovo and D_InizioVal, so "no end date" stays null rather than
        /// becoming DateTime.MinValue.
        /// </summary>
        public DateTime? D_FineVal { get; set; }
        public decimal? Costo { get; set; }
        public int? id_motivazione { get; set; }
        public string FlgAttiva { get; set; }
        public DateTime? DataDisattivazione { get; set; }
        public string FlgBlackList { get; set; }
        public int Id_AnagrafeBiglietteria { get; set; }
        public int? Id_Nodo_Origine { get; set; }
        public int? Id_Nodo_Dest { get; set; }
        public string FlgCard { get; set; }
        public int? Id_Linea { get; set; }
        public int? Id_Cliente { get; set; }
        public string FLGModificaLinea { get; set; }
        public string Serie { get; set; }

    }
}
