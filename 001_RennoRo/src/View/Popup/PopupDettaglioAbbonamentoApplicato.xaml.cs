/*
 * Shows one cart item through bindings and closes itself from its button. The global PopupAperti
 * flag is raised while the popup is visible.
 */
using RennoRo.Models;
using Rg.Plugins.Popup.Pages;
using Rg.Plugins.Popup.Services;
using System;
using Xamarin.Forms.Xaml;

namespace RennoRo.View.Popup
{
    [XamlCompilation(XamlCompilationOptions.Compile)]
    public partial class PopupDettaglioAbbonamentoApplicato : PopupPage
    {
        public PopupDettaglioAbbonamentoApplicato(MyDatiCarrello datiCarrello)
        {
            InitializeComponent();
            this.BindingContext = datiCarrello;
        }

        protected override void OnAppearing()
        {
            base.OnAppearing();
            VariabiliGlobali.PopupAperti = true;
            // The handler is added on appearing and removed on disappearing, so showing the popup
            // again never attaches it twice.
            btnChiudiDettaglio.Clicked += OnBtnChiudiDettaglio_Clicked;
        }

        protected override void OnDisappearing()
        {
            base.OnDisappearing();
            VariabiliGlobali.PopupAperti = false;
            btnChiudiDettaglio.Clicked -= OnBtnChiudiDettaglio_Clicked;
        }

        async void OnBtnChiudiDettaglio_Clicked(object sender, EventArgs e)
        {
            // Removes the topmost page of the popup stack.
            await PopupNavigation.Instance.PopAsync();
        }
    }
}
