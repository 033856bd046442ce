/*
 * Builds the payment-method choice page from a semicolon-separated configuration string and
 * records the chosen method on the shared cart view model. Inizializza runs once from the
 * constructor, after InitializeComponent: it walks the configured entries in order, adds one
 * tappable tile per allowed method to StackSceltaPagamento, and preselects a method. Each tile's
 * frame colour is bound to a view model property, and each tap handler overwrites
 * TipologiaPagamento with the same lowercase token that the configuration uses. The pay-on-board
 * option is left out when an invoice is requested or the cart holds a carnet.
 */
using System;
using Xamarin.Forms;
using Xamarin.Forms.Xaml;

using RennoRo.ViewModels;
using RennoRo.Base;
using RennoRo.Models;

namespace RennoRo.View
{
    [XamlCompilation(XamlCompilationOptions.Compile)]
    public partial class SceltaPagamento : BasePage
    {
        
        /// <summary>
        /// Taken from VariabiliGlobali.CarrelloViewModelGlobal in Inizializza and used as the
        /// BindingContext, so the chosen method and the tile colours both go through it.
        /// </summary>
        private CarrelloViewModel ViewModel;

        #region COSTRUTTORI

        public SceltaPagamento()
        {
            // Must run before Inizializza, because StackSceltaPagamento is created by the XAML and
            // tiles are appended to it.
            this.InitializeComponent();

            Inizializza();
        }

        #endregion

        #region EVENTI BASEPAGE

        private void Inizializza()
        {
            //   IL VIEWMODEL
            ViewModel = VariabiliGlobali.CarrelloViewModelGlobal;
            BindingContext = this.ViewModel;
            ViewModel.TipologiaPagamento = "";

            //   MODALITA' DI PAGAMENTO
            string[] _array = VariabiliGlobali.ConfigurazioneApp.StringModalitaPagamento.ToLower().Split(';');

            // True when at least one cart item is a carnet; an empty cart leaves it false.
            bool CarnetScelto = false;
            foreach (MyDatiCarrello _dati in ViewModel.ListaDatiCarrello)
            {
                if (_dati.ISCarnet)
                {
                    CarnetScelto = true;
                }
            }

            //   LAYOUT MODALITA' DI PAGAMENTO
            StackLayout _LayoutPaga = null;
            StackLayout _LayoutContentScelta = null;
            TapGestureRecognizer _tapColorProvider = null;
            Image _Image = null;
            Label _Label = null;
            int _Contatore = 0;
            // Tiles appear in the same order as the entries in the configuration string.
            foreach (string _scelta in _array)
            {
                _Contatore++;
                // The first configured entry is preselected, so the order in
                // StringModalitaPagamento decides the default. When that entry's tile is not added
                // below, the next entry takes its place.
                if (_Contatore == 1)
                {
                    ViewModel.TipologiaPagamento = _scelta.ToLower();
                }
                switch (_scelta.ToLower())
                {
                    case "creditcard":
                        // The outer layout's 2-unit padding around a white inner layout makes the
                        // bound background colour show only as a thin frame around the tile.
                        _LayoutPaga = new StackLayout()
                        {
                            Padding = new Thickness(2)

                        };
                        // Resolved against the BindingContext set earlier, that is the cart view
                        // model.
                        _LayoutPaga.SetBinding(BackgroundColorProperty, new Binding("BackgroundColorCreditCard"));

                        _LayoutContentScelta = new StackLayout()
                        {
                            BackgroundColor = Color.White,
                            Padding = new Thickness(0, 15)
                        };
                        // The recognizer sits on the inner layout, so a tap on the image, the
                        // label or the white area all select the method.
                        _tapColorProvider = new TapGestureRecognizer();
                        _tapColorProvider.Tapped += OnScegliCarteDiCredito;
                        _LayoutContentScelta.GestureRecognizers.Add(_tapColorProvider);

                        _Image = new Image
                        {
                            Source = "credit_card.gif",
                            HorizontalOptions = LayoutOptions.CenterAndExpand
                        };
                        _Label = new Label
                        {
                            Text = "Carte di credito",
                            FontSize = 20,
                            HorizontalTextAlignment = TextAlignment.Center
                        };

                        _LayoutContentScelta.Children.Add(_Image);
                        _LayoutContentScelta.Children.Add(_Label);

                        _LayoutPaga.Children.Add(_LayoutContentScelta);
                        StackSceltaPagamento.Children.Add(_LayoutPaga);
                        break;
                    case "paypal":
                        _LayoutPaga = new StackLayout()
                        {
                            Padding = new Thickness(2)

                        };
                        _LayoutPaga.SetBinding(BackgroundColorProperty, new Binding("BackgroundColorPaypal"));

                        _LayoutContentScelta = new StackLayout()
                        {
                            BackgroundColor = Color.White,
                            Padding = new Thickness(0, 15)
                        };
                        _tapColorProvider = new TapGestureRecognizer();
                        _tapColorProvider.Tapped += OnScegliPaypal;
                        _LayoutContentScelta.GestureRecognizers.Add(_tapColorProvider);

                        _Image = new Image
                        {
                            Source = "paypal.png",
                            HorizontalOptions = LayoutOptions.CenterAndExpand
                        };
                        _Label = new Label
                        {
                            Text = "Paypal",
                            FontSize = 20,
                            HorizontalTextAlignment = TextAlignment.Center
                        };

                        _LayoutContentScelta.Children.Add(_Image);
                        _LayoutContentScelta.Children.Add(_Label);

                        _LayoutPaga.Children.Add(_LayoutContentScelta);
                        StackSceltaPagamento.Children.Add(_LayoutPaga);
                        break;
                    case "abordo":
                        // Pay-on-board is offered only when no company or private invoice is
                        // requested and no carnet is in the cart; otherwise no tile is added for
                        // it.
                        if (!ViewModel.RichiestaFatturaAziende && !ViewModel.RichiestaFatturaPrivati && !CarnetScelto)
                        {
                            _LayoutPaga = new StackLayout()
                            {
                                Padding = new Thickness(2)

                            };
                            _LayoutPaga.SetBinding(BackgroundColorProperty, new Binding("BackgroundColorPagaABordo"));

                            _LayoutContentScelta = new StackLayout()
                            {
                                BackgroundColor = Color.White,
                                Padding = new Thickness(0, 15)
                            };
                            _tapColorProvider = new TapGestureRecognizer();
                            _tapColorProvider.Tapped += OnScegliPagaABordo;
                            _LayoutContentScelta.GestureRecognizers.Add(_tapColorProvider);

                            _Image = new Image
                            {
                                Source = "paga_a_bordo.png",
                                HorizontalOptions = LayoutOptions.CenterAndExpand
                            };
                            _Label = new Label
                            {
                                Text = "Paga a bordo",
                                FontSize = 20,
                                HorizontalTextAlignment = TextAlignment.Center
                            };

                            _LayoutContentScelta.Children.Add(_Image);
                            _LayoutContentScelta.Children.Add(_Label);

                            _LayoutPaga.Children.Add(_LayoutContentScelta);
                            StackSceltaPagamento.Children.Add(_LayoutPaga);
                        }
                        else if (_Contatore == 1)
                        {
                            _Contatore = 0;
                            ViewModel.TipologiaPagamento = "";
                        }
                        break;
                }
            }

        }

        /// <summary>
        /// Only defers to BasePage; all setup happens once in the constructor, not on each
        /// appearance.
        /// </summary>
        protected override void OnAppearing()
        {
            base.OnAppearing();
        }

        protected override void OnDisappearing()
        {
            base.OnDisappearing();
        }

        #endregion

        #region EVENTI PAGINA
        /// <summary>
        /// Each handler writes the same lowercase token that the configuration parsing uses, so a
        /// tapped choice and a preselected one give identical values.
        /// </summary>
        public void OnScegliCarteDiCredito(object sender, EventArgs e)
        {
            ViewModel.TipologiaPagamento = "creditcard";
        }

        public void OnScegliPaypal(object sender, EventArgs e)
        {
            ViewModel.TipologiaPagamento = "paypal";
        }

        public void OnScegliPagaABordo(object sender, EventArgs e)
        {
            ViewModel.TipologiaPagamento = "abordo";
        }

        #endregion
    }
}
