/*
 * Lets a logged-in user choose a date range and, optionally, one of their active promotions, and
 * then loads their trip history through the shared view model. The constructor binds the page to
 * the global view model and sets default filters. The search button stores the chosen promotion id
 * and calls the loader. The loader links each standalone booking to its connection and return
 * bookings, publishes the list and closes the popup. Lifecycle overrides keep a global open-popup
 * flag and ignore the back button and background taps, so the close button or a search is the way
 * out.
 */
using System;
using System.Linq;
using Acr.UserDialogs;
using RennoRo.Models;
using Newtonsoft.Json;
using Rg.Plugins.Popup.Pages;
using Rg.Plugins.Popup.Services;
using Xamarin.Forms;
using Xamarin.Forms.Xaml;

namespace RennoRo.View.Popup
{
    [XamlCompilation(XamlCompilationOptions.Compile)]
    public partial class PopupFiltriRiepilogoViaggi : PopupPage
    {
        /// <summary>
        /// Shared global instance, so filter values set here stay on it after the popup closes.
        /// </summary>
        private RennoRo.ViewModels.MyPrenotatoViewModel ViewModel;

        public INavigation NavigationStack;

        public PopupFiltriRiepilogoViaggi()
        {
            this.InitializeComponent();
            // XAML bindings edit the same shared view model object that the handlers below read
            // and write.
            this.BindingContext = ViewModel = VariabiliGlobali.MyPrenotatoViewModelGlobal;
            this.InitFiltriPromozione();
        }

        private void InitFiltriPromozione()
        {
            ViewModel.InfoFiltroRiepilogoViaggi = VariabiliGlobali.ConfigurazioneApp.InfoFiltroRiepilogoViaggi;
            
            // Either date counts as unset when it is DateTime.MinValue or formats as 1900/01/01.
            // In that case both are reset to the last week; for example, on the 15th of a month
            // the range becomes the 8th to the 15th.
            if (ViewModel.DataRicercaViaggiDa == DateTime.MinValue || ViewModel.DataRicercaViaggiDa.ToString("yyyy/MM/dd", System.Globalization.CultureInfo.InvariantCulture) == "1900/01/01" ||  ViewModel.DataRicercaViaggiA == DateTime.MinValue || ViewModel.DataRicercaViaggiA.ToString("yyyy/MM/dd", System.Globalization.CultureInfo.InvariantCulture) == "1900/01/01")
            {
                ViewModel.DataRicercaViaggiDa = DateTime.Today.AddDays(-7);
                ViewModel.DataRicercaViaggiA = DateTime.Today;
            }
            
            // The picker is shown only when the user has at least one active promotion; otherwise
            // both promotion rows are hidden.
            if (this.ViewModel.MyPrenotato.ListaPromozioniUtenteAttive != null && this.ViewModel.MyPrenotato.ListaPromozioniUtenteAttive.Count > 0)
            {
                // A placeholder with promotion Id 0 goes first, so index 0 means "no promotion
                // filter" and the search handler turns it into FiltroPromozione 0.
                var listaFiltri = new System.Collections.Generic.List<jprenotatopromozione>
                {
                    new jprenotatopromozione
                    {
                        Id = 0,
                        promozione = new MyPromozione
                        {
                            Id = 0,
                            Descrizione = "Filtro promozione..."
                        }
                    }
                };

                foreach (var item in ViewModel.MyPrenotato.ListaPromozioniUtenteAttive)
                {
                    listaFiltri.Add(item);
                }

                this.PickerFiltroPromozione.ItemsSource = listaFiltri;
                this.PickerFiltroPromozione.SelectedIndex = 0;
            }
            else
            {
                this.stackFiltroPromozione1.IsVisible = false;
                this.stackFiltroPromozione2.IsVisible = false;
            }
        }

        protected override void OnAppearing()
        {
            base.OnAppearing();
            // Set while this popup is showing and cleared again in OnDisappearing.
            VariabiliGlobali.PopupAperti = true;
        }

        protected override void OnDisappearing()
        {
            base.OnDisappearing();
            VariabiliGlobali.PopupAperti = false;
        }

        private async void OnClickClose(object sender, EventArgs e)
        {
            try
            {
                await PopupNavigation.Instance.PopAsync();
            }
            catch (Exception ex)
            {
                // The alert runs through Device.BeginInvokeOnMainThread so it is shown on the UI
                // thread.
                var error = new System.Action(
                    async () =>
                    {
                        await DisplayAlert("ATTENZIONE", ex.Message, "OK");
                    });
                Device.BeginInvokeOnMainThread(error);
            }
        }

        //Method that will be triggered on view Appearing
        protected override void OnAppearingAnimationEnd()
        {
            Content.FadeTo(1);
        }
 
        //Method that will be triggered on Dismissing Disapearing
        protected override void OnDisappearingAnimationBegin()
        {
            Content.FadeTo(0.5);
        }

        /// <summary>
        /// Disabilita il pulsante back del telefono
        /// </summary>
        protected override bool OnBackButtonPressed()
        {
            // Returning true marks the back press as handled, so the popup stays open.
            return true;
        }

        /// <summary>
        /// Disabilita la possibilità di cliccare all'esterno dello sfondo del popup
        /// </summary>
        protected override bool OnBackgroundClicked()
        {
            // Returning true consumes the tap outside the popup, so it does not close.
            return true;
        }

        private void OnButtonRicercaViaggiClicked(object sender, EventArgs e)
        {
            // The old result is cleared first, so if retrieval leaves the list null the "no trips
            // found" branch runs instead of showing stale data.
            ViewModel.ListaStoricoPrenotazioni = null;

            var idPromo = this.PickerFiltroPromozione.SelectedItem as jprenotatopromozione;
            // If nothing is selected, the filter falls back to 0, the same as the placeholder.
            this.ViewModel.FiltroPromozione = idPromo != null ? idPromo.promozione.Id : 0;

            LoadStoricoViaggi();
        }

        //Recupera lo storico dei viaggi
        private async void LoadStoricoViaggi()
        {
            if (VariabiliGlobali.IsLogged)
            {
                try
                {
                    // The loading indicator is disposed when the using block exits, including when
                    // an exception is thrown.
                    using (UserDialogs.Instance.Loading("Sto caricando i dati richiesti...", null, null, true))
                    {
                        await ViewModel.RecuperaStoricoPrenotazioniUtente();
                        // The JSON round trip, which ignores reference loops, produces new
                        // objects. The link properties set below go on these copies, while
                        // matching still searches the original list.
                        var listaCoincidenza = JsonConvert.DeserializeObject<System.Collections.Generic.List<MyPrenotazione>>(JsonConvert.SerializeObject(ViewModel.ListaStoricoPrenotazioni, new JsonSerializerSettings
                        {
                            ReferenceLoopHandling = ReferenceLoopHandling.Ignore
                        }));

                        if (ViewModel.ListaStoricoPrenotazioni != null && ViewModel.ListaStoricoPrenotazioni.Count > 0)
                        {
                            // Top-level bookings have no IdCoinc (null or 0) and IdColl 0. For
                            // example, with A (Id 5), B (IdCoinc 5) and C (IdColl 5), lista is
                            // [A]; A's connection becomes B and its return becomes C.
                            var lista = listaCoincidenza.Where(p => (p.IdCoinc == null || p.IdCoinc == 0) && p.IdColl == 0).ToList();
                            foreach (var oPreno in lista)
                            {
                                // The connection is the first booking whose IdCoinc points here
                                // and whose IdColl is 0; if none matches, the value is null and
                                // HasCoincidenza is left unchanged.
                                oPreno.PrenotazioneAndataCoincidenza =
                                    ViewModel.ListaStoricoPrenotazioni.Where(p => p.IdCoinc == oPreno.Id && p.IdColl == 0).FirstOrDefault();

                                if (oPreno.PrenotazioneAndataCoincidenza != null)
                                {
                                    oPreno.HasCoincidenza = true;
                                }

                                // The return is the first booking whose IdColl points here and
                                // that is not itself a connection.
                                oPreno.PrenotazioneCollegata = ViewModel.ListaStoricoPrenotazioni.Where(p => p.IdColl == oPreno.Id && (p.IdCoinc == null || p.IdCoinc == 0)).FirstOrDefault();
                                if (oPreno.PrenotazioneCollegata != null)
                                {
                                    oPreno.HasRitorno = true;
                                }
                            }
                            // Only the top-level copies are published for display, and the popup
                            // closes afterwards.
                            ViewModel.IsVisibleListStoricoPrenotazioni = true;
                            ViewModel.ListaStoricoPrenotazioniDaVisualizzare = lista;
                            await PopupNavigation.Instance.PopAsync();
                        }
                        else
                        {
                            ViewModel.IsVisibleListStoricoPrenotazioni = false;
                            // A null or empty result shows a toast and still closes the popup.
                            UserDialogs.Instance.Toast(new ToastConfig("Nessun viaggio trovato con i filtri impostati!!"));
                            await PopupNavigation.Instance.PopAsync();
                        }
                    }
                }
                catch (Exception ex)
                {
                    // On failure the popup stays open, the error is shown and any partly loaded
                    // list is emptied.
                    await this.DisplayAlert("Attenzione!", ex.Message, "OK");
                    if (ViewModel.ListaStoricoPrenotazioni != null)
                    {
                        ViewModel.ListaStoricoPrenotazioni.Clear();
                    }
                }
            }
            else
            {
                // Without a login nothing is loaded and the popup stays open.
                UserDialogs.Instance.Toast(new ToastConfig("Bisogna effettuare il login per poter continuare!!"));
            }
        }

        private async void DatePickerDataViaggiDa_DateSelected(object sender, DateChangedEventArgs e)
        {
            try
            {
                // Copies the picked start date into the view model so the next search uses it.
                ViewModel.DataRicercaViaggiDa = e.NewDate;
            }
            catch (Exception ex)
            {
                await this.DisplayAlert("Attenzione!", ex.Message, "OK");
            }
        }

        private async void DatePickerDataViaggiA_DateSelected(object sender, DateChangedEventArgs e)
        {
            try
            {
                // Copies the picked end date into the view model for the next search.
                ViewModel.DataRicercaViaggiA = e.NewDate;
            }
            catch (Exception ex)
            {
                await this.DisplayAlert("Attenzione!", ex.Message, "OK");
            }
        }

        private async void EntryDataViaggiDa_Focused(object sender, FocusEventArgs e)
        {
            try
            {
                ((Entry)sender).Unfocus();
                // The text field gives up focus and the date picker takes it, so tapping the start
                // field opens the date picker instead of the keyboard.
                DatePickerDataViaggiDa.Focus();
            }
            catch (Exception ex)
            {
                await this.DisplayAlert("Attenzione!", ex.Message, "OK");
            }
        }

        private async void EntryDataViaggiA_Focused(object sender, FocusEventArgs e)
        {
            try
            {
                ((Entry)sender).Unfocus();
                // Same redirect as for the start date, here opening the end-date picker.
                DatePickerDataViaggiA.Focus();
            }
            catch (Exception ex)
            {
                await this.DisplayAlert("Attenzione!", ex.Message, "OK");
            }
        }
    }
}
