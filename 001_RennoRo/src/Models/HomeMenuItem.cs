/*
 * Describes one home menu entry (order, title, icon, target PageType and visibility); a new entry
 * is visible and targets PageType.Benvenuto.
 */
namespace RennoRo.Models
{
    using RennoRo.Base;

    public class HomeMenuItem : BaseModel
    {
        public bool IsVisible { get; set; } = true;
        public HomeMenuItem()
        {
            PageType = PageType.Benvenuto;
        }
        public int Ordine { get; set; }
        public string Title { get; set; }
        public string Icon { get; set; }
        public PageType PageType { get; set; }
    }
}
