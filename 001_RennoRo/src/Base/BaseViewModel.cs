/*
 * Gives view models bindable Title, Icon, IsBusy and IsVisible, each kept in its own backing field
 * and set through SetProperty, which raises PropertyChanged with the property's name only when the
 * value really changes.
 */
namespace RennoRo.Base
{
    using System.Collections.Generic;
    using System.ComponentModel;
    using System.Runtime.CompilerServices;

    /// <summary>
    /// Root of the view models. IsVisible starts true.
    /// </summary>
    public class BaseViewModel : INotifyPropertyChanged
    {
        private string _Title;
        private string _Icon;
        private bool _IsBusy;
        private bool _IsVisible = true;

        public string Title
        {
            get { return _Title; }
            set { SetProperty(ref _Title, value); }
        }

        public string Icon
        {
            get { return _Icon; }
            set { SetProperty(ref _Icon, value); }
        }

        public bool IsBusy
        {
            get { return _IsBusy; }
            set { SetProperty(ref _IsBusy, value); }
        }

        public bool IsVisible
        {
            get { return _IsVisible; }
            set { SetProperty(ref _IsVisible, value); }
        }

        public event PropertyChangedEventHandler PropertyChanged;

        public void OnPropertyChanged(string propertyName)
        {
            PropertyChanged?.Invoke(this, new PropertyChangedEventArgs(propertyName));
        }

        /// <summary>
        /// Returns true and notifies only on a real change; a value equal to the current one under
        /// the type's default comparer leaves the field alone and raises nothing. CallerMemberName
        /// fills propertyName with the calling property's name, so setters pass no string.
        /// </summary>
        protected bool SetProperty<T>(ref T field, T value, [CallerMemberName] string propertyName = null)
        {
            if (EqualityComparer<T>.Default.Equals(field, value))
            {
                return false;
            }
            field = value;
            OnPropertyChanged(propertyName);
            return true;
        }
    }
}
