namespace RennoRo.Base
{
    using System.ComponentModel;

    /// <summary>
    /// Root of the models: the server's id and change notification for the bound properties.
    /// </summary>
    public class BaseModel : INotifyPropertyChanged
    {
        public int Id { get; set; }

        public event PropertyChangedEventHandler PropertyChanged;

        public void OnPropertyChanged(string propertyName)
        {
            PropertyChanged?.Invoke(this, new PropertyChangedEventArgs(propertyName));
        }
    }
}
