namespace RennoRo.Models
{
    /// <summary>
    /// CodificaPiantina is the seat map: ';'-separated rows, each starting with its deck ('1' or
    /// '2'), then one code a cell: 0 disabled, 1 seat, 2 driver, 3 hostess, 4 stairs, 5 WC,
    /// 6 seat for the disabled, 7 blocked seat, space empty.
    /// </summary>
    public class MyVeicolo
    {
        public string CodificaPiantina { get; set; }
    }
}
