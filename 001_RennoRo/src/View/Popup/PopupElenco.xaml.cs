/*
 * Shows a popup with a search bar and a data grid bound to an ElencoViewModel, and passes the
 * user's chosen row to that view model. While visible it sets the global PopupAperti flag and
 * focuses the search bar, and a background tap does not close it. Picking a row stores the item
 * and immediately passes it to SelezioneOggetto under a loading indicator. OK first calls
 * UscitaNavigationPage and then passes the stored item again. Exceptions from the click handlers
 * are shown in an alert.
 */
using Acr.UserDialogs;
using RennoRo.Utility;
using RennoRo.ViewModel;
using Rg.Plugins.Popup.Pages;
using System;
using Xamarin.Forms;
using Xamarin.Forms.DataGrid;
using Xamarin.Forms.Xaml;

namespace RennoRo.View.Popup
{
    [XamlCompilation(XamlCompilationOptions.Compile)]
    public partial class PopupElenco : PopupPage
    {
        #region Variabili

        private ElencoViewModel ViewModel;
        /// <summary>
        /// Last row picked in the grid, kept after the grid's own selection is cleared so OkClicked
        /// can reuse it; null until a row is picked.
        /// </summary>
        private ElencoObject oggettoSelezionato;

        #endregion Variabili

        #region Costruttore

        public PopupElenco(ElencoViewModel viewModel)
        {
            ViewModel = viewModel;
            this.BindingContext = ViewModel;
            InitializeComponent();

        }

        #endregion Costruttore

        #region Gestione pagina

        protected override void OnAppearing()
        {
            base.OnAppearing();
            // Global flag is true while this popup is shown and reset to false in OnDisappearing.
            VariabiliGlobali.PopupAperti = true;
            searchBar.Focus();
        }

        protected override void OnDisappearing()
        {
            base.OnDisappearing();
            VariabiliGlobali.PopupAperti = false;
        }

        protected override void OnAppearingAnimationEnd()
        {
            // Content fades back to full opacity once the appearing animation finishes, and to
            // half opacity when disappearing starts.
            Content.FadeTo(1);

        }
        protected override void OnDisappearingAnimationBegin()
        {
            Content.FadeTo(0.5);
        }


        // ### Overrided methods which can prevent closing a popup page ###

        // Invoked when background is clicked
        protected override bool OnBackgroundClicked()
        {
            // Return false if you don't want to close this popup page when a background of the popup page is clicked
            return false;
        }

        #endregion Gestione pagina

        #region Gestione Click

        private async void SelezioneOggetto(object sender, SelectedItemChangedEventArgs e)
        {
            try
            {
                DataGrid dataGrid = (DataGrid)sender;
                oggettoSelezionato = e.SelectedItem as ElencoObject;
                // Clearing the grid selection lets the same row be picked again; if this raises
                // the event again, SelectedItem is null and the check below skips it.
                dataGrid.SelectedItem = null;

                if (oggettoSelezionato != null)
                {
                    // The loading dialog is disposed when the using block ends, including when
                    // SelezioneOggetto throws.
                    using (UserDialogs.Instance.Loading("Attendere..."))
                    {
                        await ViewModel.SelezioneOggetto(oggettoSelezionato);
                    }
                   
                }

            }
            catch (Exception ex)
            {
                await UserDialogs.Instance.AlertAsync(ex.Message, "Attenzione!", "OK");
            }
        }

        private async void UscitaClicked(object sender, EventArgs e)
        {
            try
            {
                await ViewModel.UscitaElenco();
            }
            catch (Exception ex)
            {
                await UserDialogs.Instance.AlertAsync(ex.Message, "Attenzione!", "OK");
            }
        }

        private async void OkClicked(object sender, EventArgs e)
        {
            try
            {
                // The navigation exit is awaited before the stored selection is passed on, so the
                // two steps never overlap.
                await Funzioni.UscitaNavigationPage(true);

                if (oggettoSelezionato != null)
                {
                    await ViewModel.SelezioneOggetto(oggettoSelezionato);
                }
            }
            catch (Exception ex)
            {
                await UserDialogs.Instance.AlertAsync(ex.Message, "Attenzione!", "OK");
            }
        }

        #endregion Gestione Click
    }
}
