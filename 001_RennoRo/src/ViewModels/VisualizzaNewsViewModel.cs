/*
 * Loads news through a service created with the global credentials and exposes a refresh command
 * for a list view. The command raises the refreshing flag, queues the fetch on the main thread
 * under a loading dialog, and shows any exception message in an alert.
 */
using Acr.UserDialogs;
using RennoRo.Base;
using RennoRo.Models;
using RennoRo.Services;
using System;
using System.Collections.Generic;
using System.Threading.Tasks;
using System.Windows.Input;
using Xamarin.Forms;

namespace RennoRo.ViewModels
{
    public class VisualizzaNewsViewModel : BaseViewModel
    {
        bool _isRefreshing;
        List<MyNews> _ListaNews = new List<MyNews>();
        public List<MyNews> ListaNews
        {
            get { return _ListaNews; }
            set
            {
                // Only a different list instance triggers a notification.
                if (_ListaNews != value)
                {
                    _ListaNews = value;
                    OnPropertyChanged("ListaNews");
                }
            }
        }

        /// <summary>
        /// Replaces ListaNews with the service result for argument 0 and returns true. Exceptions
        /// reach the caller after the finally block disposes the service.
        /// </summary>
        public async Task<bool> RecuperaListaNews()
        {
            ServiziBase oService = null;
            try
            {
                oService = new ServiziBase(VariabiliGlobali.Username, VariabiliGlobali.Password);
                ListaNews = await oService.GetNews(0);
            }
            catch
            { throw; }
            finally
            {
                oService.Dispose();
            }

            return true;
        }

        public bool IsRefreshing
        {
            get { return _isRefreshing; }
            set
            {
                _isRefreshing = value;
                OnPropertyChanged("IsRefreshing");
            }
        }

        /// <summary>
        /// Each read of this property builds a new Command.
        /// </summary>
        public ICommand RefreshNewsCommand
        {
            get
            {
                return new Command(() =>
                {
                    IsRefreshing = true;
                    // The fetch is queued on the main thread. The loading dialog stays up until
                    // RecuperaListaNews completes; nothing awaits the queued call, so a failure
                    // is shown here.
                    Device.BeginInvokeOnMainThread(async () =>
                    {
                        try
                        {
                            using (UserDialogs.Instance.Loading("Recupero news in corso...", null, null, true))
                            {
                                await RecuperaListaNews();
                            }
                        }
                        catch (Exception ex)
                        {
                            await UserDialogs.Instance.AlertAsync(ex.Message, "Attenzione!", "OK");
                        }
                    });

                    // This runs right after the fetch is queued, not after it finishes, so the
                    // refreshing flag drops while the loading dialog may still be showing.
                    IsRefreshing = false;
                });
            }
        }

        public VisualizzaNewsViewModel()
        {
        }
    }
}
