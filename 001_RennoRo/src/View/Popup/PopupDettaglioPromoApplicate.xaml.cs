/*
 * Shows applied-promotion details for either a ride or cart data, preparing the chosen object's
 * HTML source before binding to it, and raises a global popup-open flag while the page is visible.
 */
using RennoRo.Models;
using Rg.Plugins.Popup.Pages;
using Rg.Plugins.Popup.Services;
using System;
using Xamarin.Essentials;
using Xamarin.Forms;
using Xamarin.Forms.Xaml;

namespace RennoRo.View.Popup
{
    [XamlCompilation(XamlCompilationOptions.Compile)]
    public partial class PopupDettaglioPromoApplicate : PopupPage
    {
        MyCorsa oCorsa;
        MyDatiCarrello oDatiCarrello;

        public PopupDettaglioPromoApplicate(MyCorsa corsa)
        {
            InitializeComponent();
            this.oCorsa = corsa;
            // Called before the binding context is set, so bindings read the prepared HTML source
            // on their first evaluation.
            oCorsa.setSourceHtml();

            this.BindingContext = oCorsa;
        }

        /// <summary>
        /// Each instance sets only one of the two fields; the other stays null.
        /// </summary>
        public PopupDettaglioPromoApplicate(MyDatiCarrello datiCarrello)
        {
            InitializeComponent();
            this.oDatiCarrello = datiCarrello;
            oDatiCarrello.setSourceHtml();

            this.BindingContext = oDatiCarrello;
        }

        protected override void OnAppearing()
        {
            base.OnAppearing();
            VariabiliGlobali.PopupAperti = true;
            // Subscribed here and removed on disappearing, so showing the page again never stacks
            // duplicate handlers.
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
            // Pops the topmost popup, which dismisses this page.
            await PopupNavigation.Instance.PopAsync();
        }
    }
}
