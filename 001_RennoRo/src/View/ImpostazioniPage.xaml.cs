/*
 * Settings page code-behind: it makes a new view model its binding context, preselects the
 * line-type picker, and hands toggle and picker changes to the view model by key, showing any
 * exception's message in an alert.
 */
using System;
using System.Linq;
using RennoRo.Base;
using RennoRo.ViewModels;
using Xamarin.Forms;
using Xamarin.Forms.Xaml;

namespace RennoRo.View
{
    [XamlCompilation(XamlCompilationOptions.Compile)]
    public partial class ImpostazioniPage : BasePage
    {
        ImpostazioniViewModel ViewModel;

        public ImpostazioniPage()
        {
            InitializeComponent();
            BindingContext = ViewModel = new ImpostazioniViewModel();
            // FirstOrDefault returns null when no entry has Preferita set, so the picker then
            // starts with no selection.
            PickerCodificaLinee.SelectedItem = ViewModel.ListaTipoLinee.FirstOrDefault(l => l.Preferita);
        }

        protected override void OnAppearing()
        {
            base.OnAppearing();
        }

        protected override void OnDisappearing()
        {
            base.OnDisappearing();
        }

        private async void OnChangedRicevinotifiche(object sender, ToggledEventArgs e)
        {
            try
            {
                // The literal key tells ApplicaModifiche which change to apply.
                ViewModel.ApplicaModifiche("notifiche");
            }
            catch (Exception ex)
            {
                await DisplayAlert("Attenzione!", ex.Message, "OK");
            }
        }

        private async void OnChangedTipoLinea(object sender, System.EventArgs e)
        {
            try
            {
                // Uses the "tipolinea" key.
                ViewModel.ApplicaModifiche("tipolinea");
            }
            catch (Exception ex)
            {
                await DisplayAlert("Attenzione!", ex.Message, "OK");
            }
        }
    }
}
