/*
 * Builds the home grid once, at construction, from the list Funzioni.ReturnPulsantiBenvenuto
 * returns. Each entry becomes one coloured tile at its own column and row. A tap on a tile goes
 * through the root page's navigation, and any error is shown in an alert.
 */
using System;
using RennoRo.Base;
using RennoRo.Models;
using RennoRo.Utility;
using Xamarin.Forms;
using Xamarin.Forms.Xaml;

namespace RennoRo.View
{
    /// <summary>
    /// The home page: the operator's four tiles, each opening its section as the side menu does.
    /// </summary>
    [XamlCompilation(XamlCompilationOptions.Compile)]
    public partial class BenvenutoPage : BasePage
    {
        public BenvenutoPage()
        {
            InitializeComponent();

            // Color and TextColor pass through Color.FromHex, so they must be hex strings;
            // IconImage is drawn as text in the "fontello" font, so it holds a glyph, not an image
            // path.
            foreach (PulsanteBenvenuto pulsante in Funzioni.ReturnPulsantiBenvenuto())
            {
                var tile = new StackLayout
                {
                    BackgroundColor = Color.FromHex(pulsante.Color),
                    VerticalOptions = LayoutOptions.FillAndExpand,
                    Padding = 10,
                    Children =
                    {
                        new Label { Text = pulsante.IconImage, FontFamily = "fontello", FontSize = 48, TextColor = Color.FromHex(pulsante.TextColor),
                                    HorizontalOptions = LayoutOptions.Center, VerticalOptions = LayoutOptions.CenterAndExpand },
                        new Label { Text = pulsante.Text, FontSize = 20, TextColor = Color.FromHex(pulsante.TextColor), HorizontalOptions = LayoutOptions.Center }
                    }
                };
                var tap = new TapGestureRecognizer();
                // Each foreach iteration has its own variable, so every tile's lambda opens its
                // own entry.
                tap.Tapped += (s, e) => ApriSezione(pulsante);
                tile.GestureRecognizers.Add(tap);
                // Column comes before row in this call; two entries with the same Column and Row
                // are drawn on top of each other.
                GridPulsanti.Children.Add(tile, pulsante.Column, pulsante.Row);
            }
        }

        /// <summary>
        /// Through the root page, so the login gate of the gated sections holds.
        /// </summary>
        private async void ApriSezione(PulsanteBenvenuto pulsante)
        {
            try
            {
                await App.root.NavigateAsync(pulsante.PageType);
            }
            catch (Exception ex)
            {
                // ApriSezione is async void, so a failed navigation must be caught here; otherwise
                // the exception would escape to the UI thread.
                await DisplayAlert("Attenzione!", ex.Message, "OK");
            }
        }
    }
}
