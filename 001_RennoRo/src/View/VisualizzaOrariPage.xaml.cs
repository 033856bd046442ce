using RennoRo.Base;
using Xamarin.Forms.Xaml;

namespace RennoRo.View
{
    /// <summary>
    /// The timetable from the departure to the arrival chosen in RicercaOrariPage: the operator's
    /// timetable page (Config.PathOrari) for that pair of stops.
    /// </summary>
    [XamlCompilation(XamlCompilationOptions.Compile)]
    public partial class VisualizzaOrariPage : BasePage
    {
        public VisualizzaOrariPage()
        {
            InitializeComponent();
            var ricerca = VariabiliGlobali.RicercaOrariViewModelGlobal;
            webViewOrari.Source = VariabiliGlobali.ConfigurazioneApp.PathOrari
                + "?idNodoPartenza=" + ricerca.NodoPartenza.Id + "&idNodoArrivo=" + ricerca.NodoArrivo.Id;
        }
    }
}
