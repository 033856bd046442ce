namespace RennoRo.Data
{
    using SQLite;

    /// <summary>
    /// The "remember me" record of the login: the e-mail only, never the password.
    /// </summary>
    public class TablePrenotato
    {
        [PrimaryKey, AutoIncrement]
        public int Id { get; set; }
        public string emailPrenotato { get; set; }
        public bool Ricordami { get; set; }
    }
}
