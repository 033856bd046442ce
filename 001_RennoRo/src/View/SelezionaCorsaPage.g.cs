using RennoRo.Converter;
using Xamarin.Forms;

namespace RennoRo.View
{
    public partial class SelezionaCorsaPage : RennoRo.Base.BasePage
    {
        private void InitializeComponent()
        {
            var risorse = Application.Current.Resources;

            SetBinding(Page.TitleProperty, new Binding("Title"));

            StackPrincipale = new StackLayout
            {
                Padding = new Thickness(5, 10)
            };

            var gridPrincipale = new Grid
            {
                VerticalOptions = LayoutOptions.FillAndExpand
            };
            gridPrincipale.RowDefinitions.Add(new RowDefinition { Height = GridLength.Star });
            gridPrincipale.RowDefinitions.Add(new RowDefinition { Height = GridLength.Auto });
            gridPrincipale.ColumnDefinitions.Add(new ColumnDefinition { Width = GridLength.Star });

            // Indicatore di caricamento
            var stackCaricamento = new StackLayout
            {
                VerticalOptions = LayoutOptions.CenterAndExpand
            };
            Grid.SetRow(stackCaricamento, 0);
            stackCaricamento.SetBinding(VisualElement.IsVisibleProperty, new Binding("IsBusy"));

            var indicatoreAttivita = new ActivityIndicator
            {
                Color = (Color)risorse["AccentColor"]
            };
            indicatoreAttivita.SetBinding(ActivityIndicator.IsRunningProperty, new Binding("IsBusy"));
            stackCaricamento.Children.Add(indicatoreAttivita);
            stackCaricamento.Children.Add(new Label
            {
                Text = "Recupero info in corso...",
                HorizontalTextAlignment = TextAlignment.Center
            });
            gridPrincipale.Children.Add(stackCaricamento);

            // Messaggio corse non presenti
            MessaggioCorseNonPresenti = new StackLayout
            {
                VerticalOptions = LayoutOptions.CenterAndExpand,
                IsVisible = true
            };
            Grid.SetRow(MessaggioCorseNonPresenti, 0);

            var swipeSinistra = new SwipeGestureRecognizer { Direction = SwipeDirection.Left };
            swipeSinistra.Swiped += OnCorseGiornoSuccessivo;
            MessaggioCorseNonPresenti.GestureRecognizers.Add(swipeSinistra);

            var swipeDestra = new SwipeGestureRecognizer { Direction = SwipeDirection.Right };
            swipeDestra.Swiped += OnCorseGiornoPrecedente;
            MessaggioCorseNonPresenti.GestureRecognizers.Add(swipeDestra);

            MessaggioCorseNonPresenti.Children.Add(new Label
            {
                Text = "Nessun risultato.",
                TextColor = Color.Red,
                VerticalOptions = LayoutOptions.Center,
                HorizontalOptions = LayoutOptions.Center
            });
            gridPrincipale.Children.Add(MessaggioCorseNonPresenti);

            // Lista corse
            var stackLista = new StackLayout
            {
                Padding = new Thickness(0, 0, 0, 10)
            };
            Grid.SetRow(stackLista, 0);
            stackLista.SetBinding(VisualElement.IsVisibleProperty, new Binding("IsBusy", converter: InverseBoolConverter.Instance));

            ListViewCorse = new ListView(ListViewCachingStrategy.RecycleElement)
            {
                SeparatorColor = (Color)risorse["QuaternaryColor"],
                HasUnevenRows = true,
                BackgroundColor = Color.White,
                VerticalOptions = LayoutOptions.FillAndExpand
            };
            ListViewCorse.SetBinding(VisualElement.HeightRequestProperty, new Binding("AltezzaListViewCorse"));

            var templateCorsa = new ItemTemplateCorsa();
            templateCorsa.root = this;
            ListViewCorse.ItemTemplate = new DataTemplate(templateCorsa.LoadDataTemplate);

            stackLista.Children.Add(ListViewCorse);
            gridPrincipale.Children.Add(stackLista);

            // Navigazione tra i giorni
            var stackNavigazione = new StackLayout
            {
                Margin = new Thickness(10, 0)
            };
            Grid.SetRow(stackNavigazione, 1);

            stackNavigazione.Children.Add(new BoxView
            {
                HeightRequest = 2,
                BackgroundColor = (Color)risorse["PrimaryColor"]
            });

            var gridNavigazione = new Grid();
            gridNavigazione.RowDefinitions.Add(new RowDefinition { Height = GridLength.Auto });
            gridNavigazione.ColumnDefinitions.Add(new ColumnDefinition { Width = GridLength.Star });
            gridNavigazione.ColumnDefinitions.Add(new ColumnDefinition { Width = new GridLength(3, GridUnitType.Star) });
            gridNavigazione.ColumnDefinitions.Add(new ColumnDefinition { Width = GridLength.Star });

            var stackPrecedente = new StackLayout
            {
                VerticalOptions = LayoutOptions.Center
            };
            Grid.SetColumn(stackPrecedente, 0);
            var btnPrecedente = new Button
            {
                Text = "<<",
                TextColor = (Color)risorse["PrimaryTextColor"],
                Padding = new Thickness(5),
                BackgroundColor = (Color)risorse["PrimaryColor"]
            };
            btnPrecedente.Clicked += OnCorseGiornoPrecedente;
            btnPrecedente.SetBinding(VisualElement.IsEnabledProperty, new Binding("IsBusy", converter: InverseBoolConverter.Instance));
            stackPrecedente.Children.Add(btnPrecedente);
            gridNavigazione.Children.Add(stackPrecedente);

            var stackData = new StackLayout
            {
                HeightRequest = 30,
                HorizontalOptions = LayoutOptions.CenterAndExpand,
                VerticalOptions = LayoutOptions.Center,
                Orientation = StackOrientation.Horizontal
            };
            Grid.SetColumn(stackData, 1);
            var tapData = new TapGestureRecognizer { NumberOfTapsRequired = 1 };
            tapData.Tapped += SelezionaData;
            stackData.GestureRecognizers.Add(tapData);
            stackData.Children.Add(new Image
            {
                Source = ImageSource.FromFile("calendar.png"),
                WidthRequest = 50
            });
            lblDataCorse = new Label
            {
                HorizontalTextAlignment = TextAlignment.Center,
                VerticalTextAlignment = TextAlignment.Center,
                FontSize = 22,
                FontAttributes = FontAttributes.Bold,
                TextDecorations = TextDecorations.Underline,
                Margin = new Thickness(5, 0)
            };
            stackData.Children.Add(lblDataCorse);
            gridNavigazione.Children.Add(stackData);

            var stackSuccessivo = new StackLayout
            {
                VerticalOptions = LayoutOptions.Center
            };
            Grid.SetColumn(stackSuccessivo, 2);
            var btnSuccessivo = new Button
            {
                Text = ">>",
                TextColor = (Color)risorse["PrimaryTextColor"],
                Padding = new Thickness(5),
                BackgroundColor = (Color)risorse["PrimaryColor"]
            };
            btnSuccessivo.Clicked += OnCorseGiornoSuccessivo;
            btnSuccessivo.SetBinding(VisualElement.IsEnabledProperty, new Binding("IsBusy", converter: InverseBoolConverter.Instance));
            stackSuccessivo.Children.Add(btnSuccessivo);
            gridNavigazione.Children.Add(stackSuccessivo);

            stackNavigazione.Children.Add(gridNavigazione);
            gridPrincipale.Children.Add(stackNavigazione);

            StackPrincipale.Children.Add(gridPrincipale);
            Content = StackPrincipale;
        }
    }
}
