/*
 * Names icons as one-character strings, each holding a code point from the Unicode Private Use
 * Area, where an icon font can place its own glyphs. Such a string shows as an icon only when it
 * is drawn in a font that defines that code point. The constants fall into two blocks.
 */
namespace RennoRo.Fonts
{
    public static class IconConstants
    {
        /// <summary>
        /// The first block holds 23 consecutive code points, from U+E800 up to U+E816, in the order
        /// they are declared.
        /// </summary>
        public const string Home = "\ue800";
        public const string Impostazioni = "\ue801";
        public const string Cerca = "\ue802";
        public const string Carrello = "\ue803";
        public const string Matita = "\ue804";
        public const string Ticket1 = "\ue805";
        public const string Salva = "\ue806";
        public const string Cestino = "\ue807";
        public const string Chiudi = "\ue808";
        public const string Calendario = "\ue809";
        public const string Stampa = "\ue80a";
        public const string Timer = "\ue80b";
        public const string Location = "\ue80c";
        public const string Orario = "\ue80d";
        public const string Strada = "\ue80e";
        public const string Ok = "\ue80f";
        public const string Tel = "\ue810";
        public const string Ripeti = "\ue811";
        public const string Email = "\ue812";
        public const string Globo = "\ue813";
        public const string Cambia = "\ue814";
        public const string Calendario31 = "\ue815";
        public const string Commento = "\ue816";

        /// <summary>
        /// The second block is not consecutive. Its 13 code points run in ascending order from
        /// U+F02C to U+F2BE, with gaps between them.
        /// </summary>
        public const string Login = "\uf02c";
        public const string Logout = "\uf02d";
        public const string Passeggero = "\uf061";
        public const string Info = "\uf086";
        public const string Ticket = "\uf145";
        public const string Euro = "\uf153";
        public const string Fax = "\uf1ac";
        public const string News = "\uf1ea";
        public const string Bus = "\uf207";
        public const string CarrelloPiu = "\uf217";
        public const string Percentuale = "\uf295";
        public const string Abbonamento = "\uf2bc";
        public const string User = "\uf2be";
    }
}
