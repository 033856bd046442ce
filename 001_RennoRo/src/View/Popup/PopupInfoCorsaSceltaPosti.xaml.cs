/*
 * Shows a popup bound to a bus seat-map object, listing one row per origin–destination pair of its
 * linked bookings. The constructor builds the rows once, while OnAppearing and OnDisappearing set
 * a global popup-open flag and attach or detach the close handler, which pops the popup off the
 * navigation stack.
 */
using System;
using System.Linq;
using Xamarin.Forms;
using Xamarin.Forms.Xaml;
using RennoRo.Models;
using Acr.UserDialogs;
using Rg.Plugins.Popup;
using Rg.Plugins.Popup.Pages;
using Rg.Plugins.Popup.Services;

namespace RennoRo.View.Popup
{
    [XamlCompilation(XamlCompilationOptions.Compile)]
    public partial class PopupInfoCorsaSceltaPosti : PopupPage
    {
        public PopupInfoCorsaSceltaPosti(MyPiantinaAutobus datiPiantina)
        {
            InitializeComponent();
            Inizializza(datiPiantina);
        }

        protected override void OnAppearing()
        {
            base.OnAppearing();
            VariabiliGlobali.PopupAperti = true;
            // Subscribing here and unsubscribing in OnDisappearing keeps only one handler attached
            // even if the popup appears repeatedly.
            btnChiudiDettaglio.Clicked += OnBtnChiudiDettaglio_Clicked;
        }

        protected override void OnDisappearing()
        {
            base.OnDisappearing();
            VariabiliGlobali.PopupAperti = false;
            btnChiudiDettaglio.Clicked -= OnBtnChiudiDettaglio_Clicked;
        }

        private async void Inizializza(MyPiantinaAutobus datiPiantina)
        {
            try
            {
                BindingContext = datiPiantina;

                // raggruppo le prenotazioni collegate in base alla O e alla D
                var listaPrenotazioniRaggruppate = datiPiantina.ListaPrenotazioniCollegate.GroupBy(p => new
                {
                    p.IdNodoO,
                    p.IdNodoD
                });

                foreach (var gruppoPrenotazioni in listaPrenotazioniRaggruppate)
                {
                    // prendo quanti posti mi sono prenotato in quel tratto. Tanto sarà lo stesso per tutte le prenotazioni di quel tratto...
                    var postiPrenotati = gruppoPrenotazioni.Sum(p => p.PostiPrenotati).Value;

                    // GroupBy never yields an empty group, so the representative booking is never
                    // null.
                    var _itemSceltaPosti = new RennoRo.ContentView.DettaglioSceltaPosti(gruppoPrenotazioni.FirstOrDefault(), postiPrenotati);
                    stackContenitore.Children.Add(_itemSceltaPosti);
                }
            }
            catch (Exception ex)
            {
                // A null booking list makes GroupBy throw, which ends up here as an alert.
                await UserDialogs.Instance.AlertAsync(ex.Message, "ATTENZIONE", "OK");
            }
        }
        private async void OnBtnChiudiDettaglio_Clicked(object sender, EventArgs e)
        {
            await PopupNavigation.Instance.PopAsync();
        }
    }
}
