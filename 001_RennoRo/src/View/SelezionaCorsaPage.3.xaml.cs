using System;
using System.Collections.Generic;
using System.Linq;
using RennoRo.Base;
using RennoRo.Models;
using RennoRo.ViewModels;
using Xamarin.Forms;
using Xamarin.Forms.Xaml;

namespace RennoRo.View
{
    [XamlCompilation(XamlCompilationOptions.Compile)]
    public partial class SelezionaCorsaPage : BasePage
    {
        /// <summary>
        /// Handles a tap on a trip row. The first pick is the outbound trip; if a return is needed,
        /// the page switches to return selection. The cart is filled only once every needed trip is
        /// chosen.
        /// </summary>
        private async void StackPrincipale_Clicked(object sender, EventArgs e)
        {

            try
            {
                var layout = sender as StackLayout;
                var oCorsa = layout!.BindingContext as MyCorsa;


                bool blnAggiungoAlCarrello = false;

                var ViewModelCarrello = VariabiliGlobali.CarrelloViewModelGlobal;

                //Controllo se la corsa ha posti rimasti

                if (oCorsa!.PostiRimasti.ToUpper() == "NO" || oCorsa!.PostiRimasti.ToUpper().Contains("DISPONIBILI"))
                {
                    // Reached when PostiRimasti, compared case-insensitively, is "NO" or contains
                    // "DISPONIBILI". In either case nothing is reserved or added.
                    await DisplayAlert("Attenzione!", "Impossibile prenotare, non ci sono posti disponibili a sufficienza.", "OK");

                }
                else if (this.TipoViaggioDaScegliere == TipoViaggio.Andata)
                {
                    using (var progress = Acr.UserDialogs.UserDialogs.Instance.Loading("Attendere..."))
                    {
                        // A vehicle id is taken only when it is positive. Otherwise the trip keeps
                        // whatever IdVeicoloCorsa it already had.
                        int IdVeh = await ViewModelCarrello!.ControlloCorseBIS(oCorsa, this.oDatiRicerca);

                        if (IdVeh > 0)
                        {
                            oCorsa.IdVeicoloCorsa = IdVeh;
                        }
                    }

                    ViewModel.CorsaAndata = oCorsa;

                    // oElencoCorse collects the chosen trips in pick order and is passed whole to
                    // AddCarrello.
                    oElencoCorse.Add(ViewModel.CorsaAndata);

                    if (ViewModel.AndataERitorno)
                    {
                        this.TipoViaggioDaScegliere = TipoViaggio.Ritorno;

                        // Re-runs the page's load logic with the return leg selected, so the list
                        // now shows return trips.
                        OnAppearing();
                    }
                    else
                    {
                        blnAggiungoAlCarrello = true;
                    }
                }
                else
                {
                    using (var progress = Acr.UserDialogs.UserDialogs.Instance.Loading("Attendere..."))
                    {
                        int IdVeh = await ViewModelCarrello!.ControlloCorseBIS(oCorsa, this.oDatiRicerca);

                        if (IdVeh > 0)
                        {
                            oCorsa.IdVeicoloCorsa = IdVeh;
                        }
                    }

                    ViewModel.CorsaRitorno = oCorsa;

                    oElencoCorse.Add(ViewModel.CorsaRitorno);

                    blnAggiungoAlCarrello = true;
                }

                if (blnAggiungoAlCarrello)
                {
                    using (var progress = Acr.UserDialogs.UserDialogs.Instance.Loading("Sto aggiungendo al carrello..."))
                    {
                        // The search data is rebuilt from the view model just before the cart
                        // call, so the chosen trips' dates, times and durations go in with the
                        // request.
                        this.oDatiRicerca!.idNodoDa = ViewModel.NodoPartenza.Id;
                        this.oDatiRicerca!.idNodoA = ViewModel.NodoArrivo.Id;
                        this.oDatiRicerca!.DescNodoDa = ViewModel.NodoPartenza.Descrizione;
                        this.oDatiRicerca!.DescNodoA = ViewModel.NodoArrivo.Descrizione;
                        this.oDatiRicerca!.dataP = ViewModel.CorsaAndata.DataViaggio;
                        this.oDatiRicerca!.OraP = ViewModel.CorsaAndata.OraP;
                        this.oDatiRicerca!.DurataAndata = ViewModel.CorsaAndata.Durata;
                        this.oDatiRicerca!.dataR = ViewModel.CorsaRitorno.DataViaggio;
                        this.oDatiRicerca!.OraR = ViewModel.CorsaRitorno.OraP;
                        this.oDatiRicerca!.DurataRitorno = ViewModel.CorsaRitorno.Durata;
                        this.oDatiRicerca!.AR = ViewModel.AndataERitorno;
                        // This is true only when the last pick was the return leg, i.e. a round
                        // trip.
                        this.oDatiRicerca!.IsRitorno = this.TipoViaggioDaScegliere == TipoViaggio.Ritorno;
                        this.oDatiRicerca!.ARLibero = false;

                        try
                        {
                            await ViewModelCarrello!.AddCarrello(this.oDatiRicerca, this.oElencoCorse);
                        }
                        catch (Exception)
                        {
                            // Takes back the trip appended by this tap, so a retry does not add it
                            // twice. Earlier picks stay in the list.
                            if (this.TipoViaggioDaScegliere == TipoViaggio.Ritorno)
                            {
                                this.oElencoCorse.Remove(ViewModel.CorsaRitorno);
                            }
                            else
                            {
                                this.oElencoCorse.Remove(ViewModel.CorsaAndata);
                            }
                            // Rethrown so the outer handler shows the error and navigation to the
                            // cart is skipped.
                            throw;
                        }


                        await Navigation.PushAsync(new CarrelloPage());
                        // The page is removed after the cart is pushed, so going back from the
                        // cart does not land here.
                        Navigation.RemovePage(this);
                    }
                }
            }
            catch (Exception ec)
            {
                // Any failure, including a rejected cart addition, ends as an alert with the
                // exception message.
                await DisplayAlert("Attenzione!", ec.Message, "OK");
            }

        }

        private async void btnDI_Clicked(object sender, EventArgs e)
        {
            try
            {
                if (this.TipoViaggioDaScegliere == TipoViaggio.Andata)
                {
                    // Sorting descending and taking the first earlier date gives the nearest
                    // previous date. Example: with bookable dates 3, 5 and 8 and a current date of
                    // 5, the result is 3. FirstOrDefault yields DateTime.MinValue when there is
                    // none.
                    DateTime OrdiantaPerDataDec = ViewModel.ListaDatePrenotabiliAndata.OrderByDescending(d => d).FirstOrDefault(d => d < ViewModel.CorsaAndata.DataViaggio);

                    if (OrdiantaPerDataDec != DateTime.MinValue)
                    {
                        ViewModel.CorsaAndata.DataViaggio = OrdiantaPerDataDec;
                        OnAppearing();
                    } else {
                        Acr.UserDialogs.UserDialogs.Instance.Toast("Nessuna data precedente è disponibile!!");
                    }

                   
                }
                else if (this.TipoViaggioDaScegliere == TipoViaggio.Ritorno)
                {
                    DateTime ResultOrdiantaPerDataDec = ViewModel.ListaDatePrenotabiliRitorno.OrderByDescending(d => d).FirstOrDefault(d => d < ViewModel.CorsaRitorno.DataViaggio);

                    if (ResultOrdiantaPerDataDec != DateTime.MinValue)
                    {
                        ViewModel.CorsaRitorno.DataViaggio = ResultOrdiantaPerDataDec;
                        OnAppearing();
                    }
                    else
                    {
                        Acr.UserDialogs.UserDialogs.Instance.Toast("Nessuna data precedente è disponibile!!");
                    }
                }
            }
            catch (Exception ec)
            {
                await DisplayAlert("Attenzione!", ec.Message, "OK");
               
            }
        }

        private async void btnDA_Clicked(object sender, EventArgs e)
        {
            try
            {
                if (this.TipoViaggioDaScegliere == TipoViaggio.Andata)
                {
                    // Sorting ascending gives the nearest later date. Example: with bookable dates
                    // 3, 5 and 8 and a current date of 5, the result is 8.
                    DateTime OrdiantaPerDataCre = ViewModel.ListaDatePrenotabiliAndata.OrderBy(d => d).FirstOrDefault(d => d > ViewModel.CorsaAndata.DataViaggio);

                    if (OrdiantaPerDataCre != DateTime.MinValue)
                    {
                        ViewModel.CorsaAndata.DataViaggio = OrdiantaPerDataCre;
                        OnAppearing();
                    }
                    else
                    {
                        Acr.UserDialogs.UserDialogs.Instance.Toast("Nessuna data successiva è disponibile!!");
                    }
                }
                else if (this.TipoViaggioDaScegliere == TipoViaggio.Ritorno)
                {

                    DateTime ResultOrdiantaPerDataCre = ViewModel.ListaDatePrenotabiliRitorno.OrderBy(d => d).FirstOrDefault(d => d > ViewModel.CorsaRitorno.DataViaggio);

                    // A later return date must also not pass MaxDataRitorno. Otherwise the toast
                    // is shown as if no date existed.
                    if (ResultOrdiantaPerDataCre != DateTime.MinValue && ResultOrdiantaPerDataCre <= ViewModel.MaxDataRitorno)
                    {
                        ViewModel.CorsaRitorno.DataViaggio = ResultOrdiantaPerDataCre;
                        OnAppearing();
                    }
                    else
                    {
                        Acr.UserDialogs.UserDialogs.Instance.Toast("Nessuna data successiva è disponibile!!");
                    }
                }
            }
            catch (Exception ec)
            {
                await DisplayAlert("Attenzione!", ec.Message, "OK");

            }
        }
    }
}
