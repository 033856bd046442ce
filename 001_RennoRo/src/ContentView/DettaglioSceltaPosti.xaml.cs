/*
 * Builds a compiled-XAML view whose bindings read the given reservation and whose label shows the
 * requested seat count.
 */
using RennoRo.Models;
using Xamarin.Forms;
using Xamarin.Forms.Xaml;

namespace RennoRo.ContentView
{
    [XamlCompilation(XamlCompilationOptions.Compile)]
    public partial class DettaglioSceltaPosti : Xamarin.Forms.ContentView
    {
        public DettaglioSceltaPosti(MyPrenotazione dettagliPrenotazione, int postiRichiesti)
        {
            InitializeComponent();

            BindingContext = dettagliPrenotazione;

            // For example, 3 requested seats are shown as x3P.
            LabelPostiRichiesti.Text = $"x{postiRichiesti}P";
        }
    }
}
