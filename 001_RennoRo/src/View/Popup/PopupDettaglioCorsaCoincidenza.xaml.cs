/*
 * Shows a popup whose bindings read a list of connecting runs, and sets a global open-popup flag
 * while it is visible. The close handler is attached on appearing and detached on disappearing, so
 * repeated showings don't stack handlers.
 */
using RennoRo.Models;
using Rg.Plugins.Popup.Services;
using System;
using System.Collections.Generic;
using Xamarin.Forms;
using Xamarin.Forms.Xaml;

namespace RennoRo.View.Popup
{
    [XamlCompilation(XamlCompilationOptions.Compile)]
    public partial class PopupDettaglioCorsaCoincidenza : Rg.Plugins.Popup.Pages.PopupPage
    {
        public PopupDettaglioCorsaCoincidenza(List<MyCorsaCoincidenza> listaCorseCoincidenza)
        {
            InitializeComponent();

            // XAML bindings resolve against the list itself.
            this.BindingContext = listaCorseCoincidenza;
        }

        protected override void OnAppearing()
        {
            base.OnAppearing();
            VariabiliGlobali.PopupAperti = true;

            btnChiudiDettaglio.Clicked += OnBtnChiudiDettaglio_Clicked;
        }

        protected override void OnDisappearing()
        {
            base.OnDisappearing();
            VariabiliGlobali.PopupAperti = false;

            btnChiudiDettaglio.Clicked -= OnBtnChiudiDettaglio_Clicked;
        }

        private async void OnBtnChiudiDettaglio_Clicked(object sender, EventArgs e)
        {
            // Pops whichever popup is topmost on the popup stack.
            await PopupNavigation.Instance.PopAsync();
        }
    }
}
