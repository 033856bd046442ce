using RennoRo.Models;
using RennoRo.View;
using Xamarin.Forms;

namespace RennoRo.ContentView
{
    /// <summary>
    /// One cell of the seat map: the seat's icon and number on its colour. A tap hands the seat to
    /// the seat-choice page.
    /// </summary>
    public class PostoAutobus : Xamarin.Forms.ContentView
    {
        public PostoAutobus(SceltaPosti root)
        {
            var icona = new Image { HeightRequest = 30, WidthRequest = 30 };
            icona.SetBinding(Image.SourceProperty, "Icona");
            var numero = new Label { HorizontalTextAlignment = TextAlignment.Center, FontSize = 12 };
            numero.SetBinding(Label.TextProperty, "Numero");

            var cella = new StackLayout { Padding = 2, Spacing = 0, Children = { icona, numero } };
            cella.SetBinding(BackgroundColorProperty, "Colore");
            Content = cella;

            var tap = new TapGestureRecognizer();
            tap.Tapped += async (s, e) => await root.PostoCliccato(BindingContext as MyPostoAutobus);
            GestureRecognizers.Add(tap);
        }
    }
}
