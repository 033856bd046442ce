namespace RennoRo.Data
{
    using SQLite;

    /// <summary>
    /// A line type of the operator ("ID:Desc" in Config.CodificaLinee); one row is the preferred.
    /// </summary>
    public class TableTipoLinea
    {
        [PrimaryKey]
        public int ID { get; set; }
        public string DescTipoLinea { get; set; }
        public bool Preferita { get; set; }
    }
}
