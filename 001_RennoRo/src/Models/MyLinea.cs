/*
 * A line whose description notifies bindings on every set, equal or not; Init resets it to id 0
 * and an empty description.
 */
namespace RennoRo.Models
{
    using RennoRo.Base;

    public class MyLinea : BaseModel
    {
        private string _DescLinea;
        public string DescLinea
        {
            get { return _DescLinea; }
            set
            {
                _DescLinea = value;
                OnPropertyChanged("DescLinea");
            }
        }

        public void Init()
        {
            Id = 0;
            DescLinea = "";
        }
    }
}
