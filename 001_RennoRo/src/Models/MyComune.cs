/*
 * A plain record of id, cap, prov and DescComune, with no logic.
 */
namespace RennoRo.Models
{
    public class MyComune
    {
        public int id { get; set; }
        public string cap { get; set; }
        public string prov { get; set; }
        public string DescComune { get; set; }
    }
}
