/*
 * Shows a MyInfoPopup through bindings, keeps PopupAperti set while visible and closes itself when
 * its button is pressed.
 */
using RennoRo.Models;
using Rg.Plugins.Popup.Pages;
using Rg.Plugins.Popup.Services;
using System;
using Xamarin.Forms.Xaml;

namespace RennoRo.View.Popup
{
    [XamlCompilation(XamlCompilationOptions.Compile)]
    public partial class PopupInfo : PopupPage
    {
        public PopupInfo(MyInfoPopup infoPopup)
        {
            InitializeComponent();
            this.BindingContext = infoPopup;
        }

        protected override void OnAppearing()
        {
            base.OnAppearing();
            // PopupAperti is a plain bool, not a count: when any popup disappears it becomes
            // false, even if another popup is still open.
            VariabiliGlobali.PopupAperti = true;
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
            await PopupNavigation.Instance.PopAsync();
        }
    }
}
