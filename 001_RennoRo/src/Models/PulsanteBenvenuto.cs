namespace RennoRo.Models
{
    using System;
    using RennoRo.Base;

    /// <summary>
    /// A tile of the home page: a fontello glyph, the text, its cell in the 2x2 grid, the section
    /// it opens and its colours as hex strings.
    /// </summary>
    public class PulsanteBenvenuto
    {
        public string IconImage { get; set; }
        public string Text { get; set; }
        public PageType PageType { get; set; }
        public Type SistemType { get; set; }
        public int Row { get; set; }
        public int Column { get; set; }
        public string TextColor { get; set; }
        public string Color { get; set; }
    }
}
