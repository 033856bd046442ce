/*
 * Shows a popup where the user picks one applicable promotion for a cart and applies it. The
 * constructor binds the popup to the cart data and makes sure the promotion list has an Id 0 "no
 * promotion" entry. It also marks that entry as selected. Radio-button changes then move the
 * selection within the shared list. The apply button writes the chosen promotion into the bookings
 * and asks the global cart view model to reprocess the cart before closing.
 */
using RennoRo.Models;
using RennoRo.ViewModel;
using System;
using System.Linq;
using Rg.Plugins.Popup.Pages;
using Rg.Plugins.Popup.Services;
using Xamarin.Forms;
using Xamarin.Forms.Xaml;
using Acr.UserDialogs;

namespace RennoRo.View.Popup
{
	[XamlCompilation(XamlCompilationOptions.Compile)]
	public partial class PopupScegliPromoDaApplicare : PopupPage
    {
        /// <summary>
        /// Shared with the caller: changes to its promotion list and bookings stay visible after
        /// the popup closes.
        /// </summary>
        MyDatiCarrello oDatiCarrello;
        /// <summary>
        /// The promotion the apply handler will use; the constructor always sets it to the Id 0
        /// entry.
        /// </summary>
        MyPromozione oPromoSelezionata;

        public PopupScegliPromoDaApplicare(MyDatiCarrello datiCarrello)
		{
			InitializeComponent();

            oDatiCarrello = datiCarrello;
            BindingContext = oDatiCarrello;

            // Adds the "no promotion" entry only once, so reopening the popup on the same cart
            // does not duplicate it.
            if (oDatiCarrello.ListaPromoApplicabili.Where(p => p.Id == 0).Count() == 0)
            {
                oDatiCarrello.ListaPromoApplicabili.Add(new MyPromozione
                {
                    Id = 0,
                    scontoPromozione = 0,
                    Descrizione = "Non applicare nessuna promozione",
                    IsSelezionata = true
                });
            }

            oPromoSelezionata = oDatiCarrello.ListaPromoApplicabili.Where(p => p.Id == 0).FirstOrDefault();

            // Every opening resets the selection to Id 0, whatever promotion was chosen before.
            foreach (MyPromozione oIter in oDatiCarrello.ListaPromoApplicabili)
            {
                if (oIter.Id == oPromoSelezionata.Id)
                    oIter.IsSelezionata = true;
                else
                    oIter.IsSelezionata = false;
            }
        }

        protected override void OnAppearing()
        {
            base.OnAppearing();

            VariabiliGlobali.PopupAperti = true;
            // The handler is attached here and detached on disappearing, so a page that appears
            // again does not run the click handler twice.
            btnApplicaPromozione.Clicked += OnBtnApplicaPromozione_Clicked;
        }

        protected override void OnDisappearing()
        {
            base.OnDisappearing();

            VariabiliGlobali.PopupAperti = false;
            btnApplicaPromozione.Clicked -= OnBtnApplicaPromozione_Clicked;
        }

        private async void SelezionePromozioneChecked(object sender, CheckedChangedEventArgs e)
        {
            // Unchecking the previous button also raises this event, so only the newly checked one
            // updates the selection.
            if (e.Value)
            {
                try
                {
                    RadioButton ocmdRb = sender as RadioButton;
                    oPromoSelezionata = ocmdRb.BindingContext as MyPromozione;

                    foreach (MyPromozione oIter in oDatiCarrello.ListaPromoApplicabili)
                    {
                        if (oIter.Id == oPromoSelezionata.Id)
                            oIter.IsSelezionata = true;
                        else
                            oIter.IsSelezionata = false;
                    }
                }
                catch (Exception ex)
                {
                    await DisplayAlert("Attenzione!", ex.Message, "OK");
                }
            }
        }

        private async void OnBtnApplicaPromozione_Clicked(object sender, EventArgs e)
        {
            try
            {
                using (UserDialogs.Instance.Loading("Attendere...", null, null, true, null))
                {
                    // In this case the discount goes on every booking and the total drops by the
                    // sum. For example, three bookings with a discount of 2 lower CostoTotale by
                    // 6.
                    if (VariabiliGlobali.azienda.ToLower() == "obderenbusmobile" && oPromoSelezionata.Id == 5)
                    {
                        decimal importoScontoPrenotazioni = 0;
                        foreach (MyPrenotazione oIter in oDatiCarrello.ListPrenotazioni)
                        {
                            oIter.IdPromozione = oPromoSelezionata.Id;
                            oIter.promozioneCollegata = oPromoSelezionata;
                            oIter.ImportoSconto = oPromoSelezionata.scontoPromozione;
                            importoScontoPrenotazioni = importoScontoPrenotazioni + oPromoSelezionata.scontoPromozione;
                        }
                        oDatiCarrello.CostoTotale = oDatiCarrello.CostoTotale - importoScontoPrenotazioni;
                        await VariabiliGlobali.CarrelloViewModelGlobal.RielaboraCarrello();
                    }
                    else{
                        // Id 0 is the "no promotion" entry, so it becomes a null promotion id.
                        if (oPromoSelezionata.Id > 0)
                        {
                            // Outside the special case, only the first booking takes the
                            // promotion.
                            oDatiCarrello.ListPrenotazioni[0].IdPromozione = oPromoSelezionata.Id;
                        }
                        else
                        {
                            oDatiCarrello.ListPrenotazioni[0].IdPromozione = null;
                        }

                        oDatiCarrello.ListPrenotazioni[0].ApplicaPromoAutomaticamente = false;
                        oDatiCarrello.ListPrenotazioni[0].promozioneCollegata = oPromoSelezionata;
                        // Cost is rebuilt from CostoTitolo rather than reduced from the current
                        // cost. For example, 10 minus a discount of 3 gives 7, and the Id 0 entry
                        // gives back 10.
                        oDatiCarrello.ListPrenotazioni[0].Costo = oDatiCarrello.ListPrenotazioni[0].CostoTitolo - oPromoSelezionata.scontoPromozione;

                        await VariabiliGlobali.CarrelloViewModelGlobal.RielaboraCarrello();
                    }                    
                }

                // The loading dialog is disposed by the using block before the popup closes.
                await PopupNavigation.Instance.PopAsync(true);
            }
            catch (Exception ex)
            {
                // Any failure, including reprocessing errors, is shown as an alert and the popup
                // stays open.
                await DisplayAlert("Attenzione!", ex.Message, "OK");
            }
        }
    }
}
