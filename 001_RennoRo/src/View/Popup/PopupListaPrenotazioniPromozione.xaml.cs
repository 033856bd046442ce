/*
 * The caller sets the BindingContext and NavigationStack before showing this popup. Choosing a
 * booking closes the popup and pushes that booking's detail onto the caller's stack. The handlers
 * are attached only while the popup is visible, and PopupAperti follows that visibility.
 */
using RennoRo.Models;
using Rg.Plugins.Popup.Pages;
using Rg.Plugins.Popup.Services;
using System;
using Xamarin.Forms;
using Xamarin.Forms.Xaml;

namespace RennoRo.View.Popup
{
    /// <summary>
    /// The bookings made with a promotion (the BindingContext, a jprenotatopromozione); a tap opens
    /// the booking's detail on NavigationStack.
    /// </summary>
    [XamlCompilation(XamlCompilationOptions.Compile)]
    public partial class PopupListaPrenotazioniPromozione : PopupPage
    {
        /// <summary>
        /// Must be set before a row is chosen; it is read only when a booking is selected.
        /// </summary>
        public INavigation NavigationStack { get; set; }

        public PopupListaPrenotazioniPromozione()
        {
            InitializeComponent();
        }

        protected override void OnAppearing()
        {
            base.OnAppearing();
            VariabiliGlobali.PopupAperti = true;
            btnChiudiDettaglio.Clicked += OnBtnChiudiDettaglio_Clicked;
            ListViewPrenotazioni.ItemSelected += OnPrenotazioneSelezionata;
        }

        protected override void OnDisappearing()
        {
            base.OnDisappearing();
            VariabiliGlobali.PopupAperti = false;
            btnChiudiDettaglio.Clicked -= OnBtnChiudiDettaglio_Clicked;
            ListViewPrenotazioni.ItemSelected -= OnPrenotazioneSelezionata;
        }

        async void OnBtnChiudiDettaglio_Clicked(object sender, EventArgs e)
        {
            await PopupNavigation.Instance.PopAsync();
        }

        async void OnPrenotazioneSelezionata(object sender, SelectedItemChangedEventArgs e)
        {
            // The type check skips the null sent when the selection is cleared, and any item that
            // is not a MyPrenotazione.
            if (e.SelectedItem is MyPrenotazione prenotazione)
            {
                // Clearing the selection lets the same row be tapped again; the ItemSelected event
                // this raises carries null and is filtered out above.
                ListViewPrenotazioni.SelectedItem = null;
                // The popup is closed first, and only then is the detail page pushed.
                await PopupNavigation.Instance.PopAsync();
                await NavigationStack.PushAsync(new DettaglioViaggioPage(prenotazione));
            }
        }
    }
}
