/*
 * Holds the operator's contact data for binding and fetches it from the booking service using the
 * app's credentials.
 */
using System.Threading.Tasks;
using RennoRo.Base;
using RennoRo.Models;
using RennoRo.Services;

namespace RennoRo.ViewModels
{
    /// <summary>
    /// The operator's contact data.
    /// </summary>
    public class InfoViewModel : BaseViewModel
    {
        private MyInfoAzienda _Info = new MyInfoAzienda();

        public MyInfoAzienda Info
        {
            get { return _Info; }
            set
            {
                _Info = value;
                OnPropertyChanged("Info");
            }
        }

        /// <summary>
        /// Returns the data without storing it in Info, so the caller must assign it to update
        /// bindings; the service is disposed after the await finishes.
        /// </summary>
        public async Task<MyInfoAzienda> RecuperaInfo()
        {
            using (ServiziBase oService = new ServiziBase(VariabiliGlobali.Username, VariabiliGlobali.Password))
            {
                return await oService.GetInfoAziendaAsync();
            }
        }
    }
}
