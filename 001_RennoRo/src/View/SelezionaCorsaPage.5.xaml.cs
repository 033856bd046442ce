using Acr.UserDialogs;
using Plugin.Connectivity;
using Xamarin.Forms;
using Xamarin.Forms.Xaml;
using RennoRo.Base;
using Xamarin.Forms.DataGrid;

namespace RennoRo.View
{
    [XamlCompilation(XamlCompilationOptions.Compile)]
    public partial class SelezionaCorsaPage : BasePage
    {
        #region Enums

        /// <summary>
        /// Which leg of the trip this page picks a run for.
        /// </summary>
        public enum TipoViaggio
        {
            /// <summary>
            /// Explicit values keep each member's number fixed even if members are reordered.
            /// </summary>
            Andata = 0,
            Ritorno = 1,
        }

        #endregion
    }
}
