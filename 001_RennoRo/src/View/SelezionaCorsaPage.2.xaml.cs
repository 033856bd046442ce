using System;
using System.Linq;
using Acr.UserDialogs;
using RennoRo.Base;
using RennoRo.ViewModels;
using Xamarin.Essentials;
using Xamarin.Forms;
using Xamarin.Forms.Xaml;

namespace RennoRo.View
{
    public partial class SelezionaCorsaPage : BasePage
    {
        /// <summary>
        /// Nothing awaits this async void handler, so every exception is caught here and shown as
        /// an alert.
        /// </summary>
        private async void OnCorseGiornoSuccessivo(object sender, EventArgs e)
        {
            try
            {


                if (TipoViaggioDaScegliere == TipoViaggio.Andata)
                {
                    // FirstOrDefault yields DateTime.MinValue when no bookable date is strictly
                    // later than the current one, and that value is checked below as "none found".
                    // Ordering first makes the result the nearest later date.
                    var primaData = ViewModel.ListaDatePrenotabiliAndata.OrderBy(d => d).Where(d => d > ViewModel.CorsaAndata.DataViaggio).FirstOrDefault();

                    var df = primaData;
                    if (df != DateTime.MinValue)
                    {


                        ViewModel.CorsaAndata.DataViaggio = primaData;
                        OnAppearing();
                    }
                    else
                    {
                        UserDialogs.Instance.Toast("Nessuna data successiva è disponibile!!", TimeSpan.FromSeconds(AppVar.TimeOutDialog));
                    }

                }
                else if (TipoViaggioDaScegliere == TipoViaggio.Ritorno)
                {
                    var primaData = ViewModel.ListaDatePrenotabiliRitorno.OrderBy(d => d).Where(d => d > ViewModel.CorsaRitorno.DataViaggio).FirstOrDefault();
                    var df = primaData;
                    // A later date beyond MaxDataRitorno counts as unavailable, so the return leg
                    // never moves past the allowed maximum and the same notice appears.
                    if (df != DateTime.MinValue  && primaData <= ViewModel.MaxDataRitorno)
                    {


                        ViewModel.CorsaRitorno.DataViaggio = primaData;
                        OnAppearing();
                    }
                    else
                    {
                        UserDialogs.Instance.Toast("Nessuna data successiva è disponibile!!", TimeSpan.FromSeconds(AppVar.TimeOutDialog));
                    }

                   
                }


            }
            catch (Exception ex)
            {
                await DisplayAlert("Attenzione!", ex.Message, "OK");

            }

        }

        async void SelezionaData(object sender, EventArgs e)
        {
            try
            {

                await VaiASelezionaData();

            }
            catch (Exception ex)
            {
                await DisplayAlert("Attenzione!", ex.Message, "OK");

            }
        }

        public async System.Threading.Tasks.Task<bool> VaiASelezionaData()
        {
            if (TipoViaggioDaScegliere == TipoViaggio.Andata)
            {
                await Navigation.PushAsync(new SelezionaDataPage(listaDatePerSelezionaDate, SelezionaDataPage.TipoData.Andata));
            }
            else
            {
                await Navigation.PushAsync(new SelezionaDataPage(listaDatePerSelezionaDate, SelezionaDataPage.TipoData.Ritorno));
            }

            // This is always true once the page has been pushed.
            return true;
        }
    }
}
