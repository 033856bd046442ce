using ImageCircle.Forms.Plugin.Abstractions;
using Rg.Plugins.Popup.Animations;
using Rg.Plugins.Popup.Enums;
using Rg.Plugins.Popup.Pages;
using Xamarin.Forms;
using Xamarin.Forms.Xaml;

namespace RennoRo.View.Popup
{
    using Acr.UserDialogs;
    using RennoRo.Converter;
    using RennoRo.Validator;
    using RennoRo.ViewModel;
    using RennoRo.ViewModel.Command;
    using System;
    using System.ComponentModel;
    using Component;

    [XamlCompilation(XamlCompilationOptions.Compile)]
    public partial class PopupRichiestaFatturazionePrivati : PopupPage
    {
        public RichiestaFatturazioneVM RichiestaFatturazioneViewModel { get; set; }

        /// <summary>
        /// Reported to the caller as successRichiestaFatturazione when the popup closes.
        /// </summary>
        private bool _succeededSave = false;

        private StackLayout stackPrincipale;
        private WebView webview;
        private ScrollView ScrollViewDatiFatturazione;
        private StackLayout stackErrori;
        private Label labelDescrizioneErrori;
        private Entry entryCognome;
        private Entry entryNome;
        private Picker PickerSesso;
        private Entry entryLuogoNascita;
        private Entry entryProvinciaNascita;
        private DatePicker entryDataNascita;
        private Entry entryMail;
        private EmailValidatorBehavior emailValidator;
        private Entry entryCodiceFiscale;
        private Button buttonCalcolaCodiceFiscale;
        private Entry entryRecapito;
        private Entry entryIndirizzo;
        private Entry entryComune;
        private Entry entryCAP;
        private Entry entryProvincia;
        private Entry entryPaese;
        private Entry entryDataOraAcquisto;
        private Entry entryGuidWeb;
        private Entry entryImporto;
        private Editor entryNote;

        /// <summary>
        /// InitializeComponent must run first because it creates every control these lines restyle.
        /// The styling repeats what it already sets.
        /// </summary>
        public PopupRichiestaFatturazionePrivati()
        {
            InitializeComponent();

            Animation = new ScaleAnimation
            {
                PositionIn = MoveAnimationOptions.Center,
                PositionOut = MoveAnimationOptions.Center,
                ScaleIn = 1.2,
                ScaleOut = 0.8,
                DurationIn = 400,
                DurationOut = 300,
                EasingIn = Easing.SinOut,
                EasingOut = Easing.SinIn,
                HasBackgroundAnimation = true
            };

            stackPrincipale.BackgroundColor = Color.Black;
            stackPrincipale.Margin = new Thickness(5,0);
            stackPrincipale.Padding = new Thickness(2);
            stackPrincipale.VerticalOptions = LayoutOptions.FillAndExpand;

            stackErrori.IsVisible = false;
            stackErrori.BackgroundColor = Color.Red;
            stackErrori.Padding = new Thickness(10, 0);
            labelDescrizioneErrori.TextColor = Color.White;
        }

        /// <summary>
        /// Builds the whole view in code. Bindings resolve against BindingContext, which the
        /// handlers cast to RichiestaFatturazioneVM. Every field label's visibility follows
        /// VisualizzaLabelTextBox.
        /// </summary>
        private void InitializeComponent()
        {
            // Risorse della pagina
            Resources = new ResourceDictionary();

            var labelTextBox = new Style(typeof(Label));
            labelTextBox.Setters.Add(new Setter { Property = Label.TextColorProperty, Value = Color.Black });
            labelTextBox.Setters.Add(new Setter { Property = Label.FontSizeProperty, Value = 16d });
            labelTextBox.Setters.Add(new Setter { Property = Label.FontAttributesProperty, Value = FontAttributes.Bold });
            labelTextBox.Setters.Add(new Setter { Property = VisualElement.IsVisibleProperty, Value = new Binding("VisualizzaLabelTextBox") });
            Resources.Add("LabelTextBox", labelTextBox);

            var stileEntry = new Style(typeof(Entry));
            stileEntry.Setters.Add(new Setter { Property = Entry.TextColorProperty, Value = Color.Black });
            stileEntry.Setters.Add(new Setter { Property = Entry.FontSizeProperty, Value = 16d });
            Resources.Add(stileEntry);

            var stileEditor = new Style(typeof(Editor));
            stileEditor.Setters.Add(new Setter { Property = Editor.TextColorProperty, Value = Color.Black });
            stileEditor.Setters.Add(new Setter { Property = Editor.FontSizeProperty, Value = 16d });
            Resources.Add(stileEditor);

            Animation = new ScaleAnimation
            {
                PositionIn = MoveAnimationOptions.Center,
                PositionOut = MoveAnimationOptions.Center,
                ScaleIn = 1.2,
                ScaleOut = 0.8,
                DurationIn = 400,
                DurationOut = 300,
                EasingIn = Easing.SinOut,
                EasingOut = Easing.SinIn,
                HasBackgroundAnimation = true
            };

            var quaternaryColor = (Color)Application.Current.Resources["QuaternaryColor"];
            var quaternaryTextColor = (Color)Application.Current.Resources["QuaternaryTextColor"];
            var secondaryColor = (Color)Application.Current.Resources["SecondaryColor"];
            var secondaryTextColor = (Color)Application.Current.Resources["SecondaryTextColor"];

            stackPrincipale = new StackLayout
            {
                BackgroundColor = Color.Black,
                Margin = new Thickness(5, 0),
                Padding = new Thickness(2),
                VerticalOptions = LayoutOptions.FillAndExpand
            };

            // WebView nascosta
            webview = new WebView();
            webview.Navigated += Webview_Navigated;
            var stackWebView = new StackLayout { IsVisible = false };
            stackWebView.Children.Add(webview);
            stackPrincipale.Children.Add(stackWebView);

            var stackContenuto = new StackLayout { BackgroundColor = Color.White };

            // Intestazione con titolo e pulsante di chiusura
            var gridIntestazione = new Grid
            {
                RowSpacing = 10,
                BackgroundColor = quaternaryColor,
                Padding = new Thickness(5, 0)
            };
            gridIntestazione.RowDefinitions.Add(new RowDefinition { Height = 40 });
            gridIntestazione.ColumnDefinitions.Add(new ColumnDefinition { Width = GridLength.Star });
            gridIntestazione.ColumnDefinitions.Add(new ColumnDefinition { Width = 50 });

            var stackTitolo = new StackLayout
            {
                Margin = new Thickness(2),
                Padding = new Thickness(0, 5),
                VerticalOptions = LayoutOptions.Center
            };
            Grid.SetColumn(stackTitolo, 0);
            var labelTitolo = new Label
            {
                TextColor = quaternaryTextColor,
                FontSize = 16,
                VerticalTextAlignment = TextAlignment.Center,
                LineBreakMode = LineBreakMode.TailTruncation
            };
            labelTitolo.SetBinding(Label.TextProperty, "Title");
            stackTitolo.Children.Add(labelTitolo);
            gridIntestazione.Children.Add(stackTitolo);

            var stackChiudi = new StackLayout { VerticalOptions = LayoutOptions.Center };
            Grid.SetColumn(stackChiudi, 1);
            var buttonChiudi = new Button
            {
                Text = "X",
                BorderRadius = 10,
                WidthRequest = 30,
                HeightRequest = 30,
                BorderWidth = 2,
                TextColor = quaternaryTextColor,
                BackgroundColor = Color.Transparent,
                BorderColor = quaternaryTextColor
            };
            buttonChiudi.Clicked += OnClickClose;
            stackChiudi.Children.Add(buttonChiudi);
            gridIntestazione.Children.Add(stackChiudi);

            stackContenuto.Children.Add(gridIntestazione);

            // Dati di fatturazione
            ScrollViewDatiFatturazione = new ScrollView();
            ScrollViewDatiFatturazione.Scrolled += OnScrolled;

            var stackScroll = new StackLayout
            {
                Margin = new Thickness(0, 0, 10, 0),
                Padding = new Thickness(10, 0)
            };

            stackErrori = new StackLayout
            {
                IsVisible = false,
                BackgroundColor = Color.Red,
                Padding = new Thickness(10, 0)
            };
            labelDescrizioneErrori = new Label { TextColor = Color.White };
            stackErrori.Children.Add(labelDescrizioneErrori);
            stackScroll.Children.Add(stackErrori);

            var stackCampi = new StackLayout();

            stackCampi.Children.Add(new Label { Text = "Cognome:", Style = labelTextBox });
            entryCognome = new Entry { Placeholder = "Cognome...", Keyboard = Keyboard.Text };
            entryCognome.SetBinding(Entry.TextProperty, "RichiestaFatturazione.Cognome");
            stackCampi.Children.Add(entryCognome);

            stackCampi.Children.Add(new Label { Text = "Nome:", Style = labelTextBox });
            entryNome = new Entry { Placeholder = "Nome...", Keyboard = Keyboard.Text };
            entryNome.SetBinding(Entry.TextProperty, "RichiestaFatturazione.Nome");
            stackCampi.Children.Add(entryNome);

            stackCampi.Children.Add(new Label { Text = "Sesso:", Style = labelTextBox });
            PickerSesso = new Picker { HorizontalOptions = LayoutOptions.FillAndExpand };
            PickerSesso.SetBinding(Picker.SelectedItemProperty, "RichiestaFatturazione.Sesso");
            PickerSesso.Items.Add("-- Seleziona --");
            PickerSesso.Items.Add("Maschio");
            PickerSesso.Items.Add("Femmina");
            stackCampi.Children.Add(PickerSesso);

            stackCampi.Children.Add(new Label { Text = "Luogo nascita:", Style = labelTextBox });
            entryLuogoNascita = new Entry { Placeholder = "Luogo di nascita...", Keyboard = Keyboard.Text };
            entryLuogoNascita.SetBinding(Entry.TextProperty, "RichiestaFatturazione.LuogoNascita");
            stackCampi.Children.Add(entryLuogoNascita);

            stackCampi.Children.Add(new Label { Text = "Provincia nascita:", Style = labelTextBox });
            entryProvinciaNascita = new Entry { Placeholder = "Provincia di nascita...", Keyboard = Keyboard.Text, MaxLength = 2 };
            entryProvinciaNascita.SetBinding(Entry.TextProperty, "RichiestaFatturazione.ProvinciaNascita");
            stackCampi.Children.Add(entryProvinciaNascita);

            stackCampi.Children.Add(new Label { Text = "Data nascita:", Style = labelTextBox });
            entryDataNascita = new DatePicker();
            entryDataNascita.SetBinding(DatePicker.DateProperty, "RichiestaFatturazione.DataNascita");
            entryDataNascita.Format = "dd/MMM/yyyy";
            entryDataNascita.HorizontalOptions = LayoutOptions.FillAndExpand;
            stackCampi.Children.Add(entryDataNascita);

            stackCampi.Children.Add(new Label { Text = "Email:", Style = labelTextBox });
            entryMail = new Entry { Placeholder = "Email...", Keyboard = Keyboard.Email };
            entryMail.SetBinding(Entry.TextProperty, "RichiestaFatturazione.Mail");
            emailValidator = new EmailValidatorBehavior();
            entryMail.Behaviors.Add(emailValidator);
            stackCampi.Children.Add(entryMail);

            stackCampi.Children.Add(new Label { Text = "Cod. Fiscale:", Style = labelTextBox });
            var stackCodiceFiscale = new StackLayout
            {
                Orientation = StackOrientation.Horizontal,
                HorizontalOptions = LayoutOptions.FillAndExpand
            };
            entryCodiceFiscale = new Entry { Placeholder = "Cod. Fiscale...", Keyboard = Keyboard.Text };
            entryCodiceFiscale.SetBinding(InputView.MaxLengthProperty, "LunghezzaCodiceFiscale");
            entryCodiceFiscale.SetBinding(Entry.TextProperty, "RichiestaFatturazione.CodiceFiscale");
            entryCodiceFiscale.HorizontalOptions = LayoutOptions.FillAndExpand;
            stackCodiceFiscale.Children.Add(entryCodiceFiscale);
            buttonCalcolaCodiceFiscale = new Button
            {
                Text = "Calcola",
                HeightRequest = 30,
                Padding = new Thickness(5, 2),
                FontSize = Device.GetNamedSize(NamedSize.Small, typeof(Button)),
                TextColor = secondaryTextColor,
                BackgroundColor = secondaryColor
            };
            buttonCalcolaCodiceFiscale.Clicked += OnClickCalcolaCodiceFiscale;
            stackCodiceFiscale.Children.Add(buttonCalcolaCodiceFiscale);
            stackCampi.Children.Add(stackCodiceFiscale);

            stackCampi.Children.Add(new Label { Text = "Tel/Cell:", Style = labelTextBox });
            entryRecapito = new Entry { Placeholder = "Tel/Cell...", Keyboard = Keyboard.Telephone };
            entryRecapito.SetBinding(Entry.TextProperty, "RichiestaFatturazione.RecapitoTelefonico");
            stackCampi.Children.Add(entryRecapito);

            stackCampi.Children.Add(new Label { Text = "Indirizzo:", Style = labelTextBox });
            entryIndirizzo = new Entry { Placeholder = "Indirizzo...", Keyboard = Keyboard.Text };
            entryIndirizzo.SetBinding(Entry.TextProperty, "RichiestaFatturazione.Indirizzo");
            stackCampi.Children.Add(entryIndirizzo);

            stackCampi.Children.Add(new Label { Text = "Comune:", Style = labelTextBox });
            entryComune = new Entry { Placeholder = "Comune...", Keyboard = Keyboard.Text };
            entryComune.SetBinding(Entry.TextProperty, "RichiestaFatturazione.Comune");
            stackCampi.Children.Add(entryComune);

            stackCampi.Children.Add(new Label { Text = "CAP:", Style = labelTextBox });
            entryCAP = new Entry { Placeholder = "CAP...", Keyboard = Keyboard.Numeric, MaxLength = 5 };
            entryCAP.SetBinding(Entry.TextProperty, "RichiestaFatturazione.Cap");
            stackCampi.Children.Add(entryCAP);

            stackCampi.Children.Add(new Label { Text = "Provincia:", Style = labelTextBox });
            entryProvincia = new Entry { Placeholder = "Provincia...", Keyboard = Keyboard.Text, MaxLength = 2 };
            entryProvincia.SetBinding(Entry.TextProperty, "RichiestaFatturazione.Provincia");
            stackCampi.Children.Add(entryProvincia);

            stackCampi.Children.Add(new Label { Text = "Paese:", Style = labelTextBox });
            entryPaese = new Entry { Placeholder = "Paese...", Keyboard = Keyboard.Text, MaxLength = 2 };
            entryPaese.SetBinding(Entry.TextProperty, "RichiestaFatturazione.Paese");
            stackCampi.Children.Add(entryPaese);

            stackCampi.Children.Add(new Label { Text = "Data/ora acquisto:", Style = labelTextBox });
            entryDataOraAcquisto = new Entry { Placeholder = "Data/ora acquisto...", Keyboard = Keyboard.Text };
            entryDataOraAcquisto.SetBinding(Entry.TextProperty, "RichiestaFatturazione.DataOraAcquisto");
            entryDataOraAcquisto.IsEnabled = false;
            stackCampi.Children.Add(entryDataOraAcquisto);

            stackCampi.Children.Add(new Label { Text = "Codice prenotazione:", Style = labelTextBox });
            entryGuidWeb = new Entry { Placeholder = "Codice prenotazione...", Keyboard = Keyboard.Text };
            entryGuidWeb.SetBinding(Entry.TextProperty, "RichiestaFatturazione.GuidWeb");
            entryGuidWeb.IsEnabled = false;
            stackCampi.Children.Add(entryGuidWeb);

            stackCampi.Children.Add(new Label { Text = "Importo:", Style = labelTextBox });
            entryImporto = new Entry { Placeholder = "Importo...", Keyboard = Keyboard.Numeric };
            entryImporto.SetBinding(Entry.TextProperty, new Binding("RichiestaFatturazione.Importo", stringFormat: "{0:0.00} €"));
            entryImporto.IsEnabled = false;
            stackCampi.Children.Add(entryImporto);

            stackCampi.Children.Add(new Label { Text = "Note:", Style = labelTextBox });
            entryNote = new Editor { Placeholder = "Note...", Keyboard = Keyboard.Text };
            entryNote.SetBinding(Editor.TextProperty, "RichiestaFatturazione.Note");
            entryNote.HeightRequest = 100;
            stackCampi.Children.Add(entryNote);

            stackScroll.Children.Add(stackCampi);
            ScrollViewDatiFatturazione.Content = stackScroll;
            stackContenuto.Children.Add(ScrollViewDatiFatturazione);

            // Pulsante di scorrimento in basso
            var buttonScrollDown = new Button();
            buttonScrollDown.SetBinding(VisualElement.IsVisibleProperty, new Binding("EndScrollview", converter: InverseBoolConverter.Instance));
            buttonScrollDown.Image = "scroll_down.png";
            buttonScrollDown.Clicked += OnClickedScrollDown;
            buttonScrollDown.BackgroundColor = quaternaryColor;
            buttonScrollDown.HeightRequest = 40;
            buttonScrollDown.HorizontalOptions = LayoutOptions.Center;
            stackContenuto.Children.Add(buttonScrollDown);

            // Pulsante di salvataggio
            var stackSalva = new StackLayout();
            var buttonSalva = new Button
            {
                Text = "Salva",
                BackgroundColor = quaternaryColor,
                TextColor = quaternaryTextColor,
                Margin = new Thickness(10, 10)
            };
            buttonSalva.Clicked += OnClickSalva;
            stackSalva.Children.Add(buttonSalva);
            stackContenuto.Children.Add(stackSalva);

            stackPrincipale.Children.Add(stackContenuto);

            Content = stackPrincipale;
        }

        public string GetEntriesErrors()
        {
            string errori = "Attenzione nella pagina sono presenti campi non correttamente valorizzati: \n";
            RichiestaFatturazioneVM RichiestaFatturazione = (RichiestaFatturazioneVM)BindingContext;
            return errori;
        }

        #region Eventi

        #region Eventi Aggiuntivi Quando Pagina Caricata

        /// <summary>
        /// Evento attivato ai completamenti delle operazioni d'avvio pagina
        /// </summary>
        public delegate void AvvioOperazioniPaginaCompletatoEventHandler();

        /// <summary>
        /// Evento attivato ai completamenti delle operazioni d'avvio pagina
        /// </summary>
        public AvvioOperazioniPaginaCompletatoEventHandler AvvioOperazioniPaginaCompletato;

        /// <summary>
        /// Metodo che attiva l'evento dell'avvio operazioni pagina completato
        /// </summary>
        protected void OnAvvioOperazioniPaginaCompletato()
        {
            // The null-conditional call makes raising with no subscribers a no-op.
            AvvioOperazioniPaginaCompletato?.Invoke();
        }

        #endregion

        #region Eventi Aggiuntivi Quando Pagina Si Chiude

        /// <summary>
        /// Evento attivato alla chiusura popup di conferma
        /// </summary>
        public delegate void ChiusuraPopupConfermaEventHandler();

        /// <summary>
        /// Evento attivato alla chiusura popup di conferma
        /// </summary>
        public ChiusuraPopupConfermaEventHandler ChiusuraPopupConferma;

        /// <summary>
        /// Metodo che attiva l'evento della chiusura popup di conferma
        /// </summary>
        protected void OnCloseConferma()
        {
            // The null-conditional call makes raising with no subscribers a no-op.
            ChiusuraPopupConferma?.Invoke();
        }

        #endregion

        #region ClickButton

        public void Webview_Navigated(object sender, WebNavigatedEventArgs e)
        {
        }

        public void OnClickCalcolaCodiceFiscale(object sender, EventArgs args)
        {
            RichiestaFatturazioneVM RichiestaFatturazione = (RichiestaFatturazioneVM)BindingContext;
        }

        public void OnClickClose(object sender, EventArgs args)
        {
            RichiestaFatturazioneVM RichiestaFatturazione = (RichiestaFatturazioneVM)BindingContext;
            // When AttivaControlliPagina(0) returns true nothing happens and the popup stays open.
            if (RichiestaFatturazione.AttivaControlliPagina(0))
            {
            }
            else
            {
                RichiestaFatturazione.AttivaControlliPagina(1);
                // esci = true marks this as a close. The success flag carries the save outcome
                // held in _succeededSave.
                var returnObj = new { successRichiestaFatturazione = _succeededSave, esci = true };
                // Subscribers only receive this if they register with this page type as sender and
                // this exact message name.
                MessagingCenter.Send(this, "MessageDatiFatturazionePrivato", returnObj);
            }
        }

        public void OnClickSalva(object sender, EventArgs args)
        {
            RichiestaFatturazioneVM RichiestaFatturazione = (RichiestaFatturazioneVM)BindingContext;
            if (RichiestaFatturazione.AttivaControlliPagina(0))
            {
            }
            else
            {
            }
            
        }
        #endregion

        // Pulsanti in sovraimpressione
        public void OnClickedScrollDown(object sender, EventArgs args)
        {
            // Scrolls to the last position recorded by OnScrolled, animated.
            ScrollViewDatiFatturazione.ScrollToAsync(0, Utility.ScrollPosition, true);
        }

        public void OnScrolled(object sender, ScrolledEventArgs e)
        {
            // Stored before the null check, so the shared position updates even when no view model
            // is attached. OnClickedScrollDown reads it back.
            Utility.ScrollPosition = e.ScrollY;
            RichiestaFatturazioneVM RichiestaFatturazione = (RichiestaFatturazioneVM)BindingContext;
            if (RichiestaFatturazione != null)
            {
                // With OldScrollPosition 500, a ScrollY of 460 or more gives false and anything
                // below 460 gives true. The scroll-down button is bound through
                // InverseBoolConverter, so it shows while this is false.
                RichiestaFatturazione.EndScrollview = e.ScrollY >= (Utility.OldScrollPosition - 40) ? false : true;

            }
        }

        #endregion
    }
}
