/*
 * Builds the billing-details part of the cart page at run time. When the invoice request is
 * switched on, Inizializza reads the app configuration to decide whether this user may ask for an
 * invoice, and whether private persons, companies or both are offered. It then creates the
 * matching switches, company-type picker and form. The global cart view model in VariabiliGlobali
 * holds the choice flags and the selected company type. One RichiestaFatturazioneViewModel,
 * created with the page, backs whichever private or company form is shown in
 * StackDatiFatturazione. Switch and picker events rebuild that form, and every handler turns an
 * exception into an alert.
 */
using System;
using System.Linq;
using Acr.UserDialogs;
using RennoRo.Base;
using RennoRo.ContentView;
using RennoRo.ViewModels;
using Xamarin.Forms;
using Xamarin.Forms.Xaml;

namespace RennoRo.View
{
    [XamlCompilation(XamlCompilationOptions.Compile)]
	public partial class DatiFatturazione : BasePage
    {
        /// <summary>
        /// Set only by Inizializza; the handlers read its flags and TipoAzienda, so they depend on
        /// Inizializza having run first.
        /// </summary>
        CarrelloViewModel ViewModel;
        /// <summary>
        /// Points to the form most recently added to StackDatiFatturazione, private or company;
        /// clearing the stack does not reset it.
        /// </summary>
        public Xamarin.Forms.ContentView CWDatiFatturazione;

        /// <summary>
        /// A single instance shared by every form this page builds; each rebuild calls
        /// InizializzaDati on it with the new subject and company type instead of creating a new
        /// one.
        /// </summary>
        RichiestaFatturazioneViewModel ViewModelRichiestaFatturazione;

        public DatiFatturazione ()
		{
			InitializeComponent ();
            ViewModelRichiestaFatturazione = new RichiestaFatturazioneViewModel();
        }

        protected override void OnAppearing()
        {
            base.OnAppearing();
            // Binds the page to the shared global cart view model; the ViewModel field itself is
            // assigned only in Inizializza.
            BindingContext = VariabiliGlobali.CarrelloViewModelGlobal;
        }

        protected override void OnDisappearing()
        {
            base.OnDisappearing();
        }

        /// <summary>
        /// Rebuilds the invoice section from scratch by resetting the flags and emptying both
        /// stacks first, so switching the request off and on again does not pile up duplicate
        /// controls.
        /// </summary>
        private void Inizializza()
        {
            this.ViewModel = VariabiliGlobali.CarrelloViewModelGlobal;
            BindingContext = this.ViewModel;

            this.ViewModel.RichiestaFatturaPrivati = false;
            this.ViewModel.RichiestaFatturaAziende = false;
            // This placeholder also becomes the picker's first item; its "seleziona" text is what
            // OnSceltaTipoAzienda treats as no choice made.
            this.ViewModel.TipoAzienda = "-- Seleziona tipo --";

            StackDatiFatturazione.Children.Clear();
            stackRichiediFattura.Children.Clear();


            // CONTROLLO SE SI PUO' RICHIEDERE LA FATTURA IN BASE ALLA CONFIGURAZIONE DELL'APP
            if (VariabiliGlobali.ConfigurazioneApp.FatturazioneElettronica)
            {
                if ((VariabiliGlobali.ConfigurazioneApp.TestAccount == "") ||
                    (VariabiliGlobali.ConfigurazioneApp.TestAccount.Split(';').Contains(VariabiliGlobali.MyPrenotatoViewModelGlobal.Email)))
                {
                    stackRichiediFattura.IsVisible = true;

                    // SE PERMESSO SIA AI PRIVATI CHE ALLE AZIENDE
                    string [] ValoriSoggettiFatturazione = VariabiliGlobali.ConfigurazioneApp.SoggettiFatturazione.ToUpper().Split(',');
                    // LEGGO ANCHE I TIPI DI AZIENDA
                    string[] TipiAzienda = VariabiliGlobali.ConfigurazioneApp.TipiAzienda.ToUpper().Split(',');

                    // SoggettiFatturazione is comma-separated and upper-cased before the test, so
                    // "privati,aziende" lands here; entries are compared as split, without
                    // trimming.
                    if (ValoriSoggettiFatturazione.Contains("AZIENDE") && ValoriSoggettiFatturazione.Contains("PRIVATI"))
                    {
                        Label lblInformativa = new Label();
                        lblInformativa.Text = "Sei un privato o un'azienda?";
                        lblInformativa.Text += "\nNel caso vuoi intestare una fattura ad un'azienda o pubblica amministrazione indica anche il tipo e compila il modulo.";

                        // Richiesta Fattura Azienda
                        StackLayout stackRichiediFatturaAzienda = new StackLayout
                        {
                            Orientation = StackOrientation.Horizontal,
                            VerticalOptions = LayoutOptions.Center,
                            HorizontalOptions = LayoutOptions.FillAndExpand
                        };

                        // RICHIESTA FATTURA AZIENDA
                        Switch switchRichiediFatturaAzienda = new Switch();
                        switchRichiediFatturaAzienda.SetBinding(Switch.IsToggledProperty, new Binding("RichiestaFatturaAziende"));
                        switchRichiediFatturaAzienda.WidthRequest = 50;
                        Label lblRichiediFatturaAzienda = new Label();
                        lblRichiediFatturaAzienda.Text = "Azienda";
                        lblRichiediFatturaAzienda.VerticalTextAlignment = TextAlignment.Center;
                        // COMBO SCELTA TIPO AZIENDA
                        Picker pickerSceltaTipoAzienda = new Picker();
                        pickerSceltaTipoAzienda.VerticalOptions = LayoutOptions.CenterAndExpand;
                        pickerSceltaTipoAzienda.HorizontalOptions = LayoutOptions.FillAndExpand;
                        // Index 0 is the placeholder text, followed by the configured company
                        // types in upper case, so index 0 always means no type chosen.
                        pickerSceltaTipoAzienda.Items.Add(ViewModel.TipoAzienda);
                        foreach (string TipoAzienda in TipiAzienda)
                        {
                            pickerSceltaTipoAzienda.Items.Add(TipoAzienda);
                        }
                        pickerSceltaTipoAzienda.SelectedIndex = 0;
                        // Disabled until the Azienda switch is on; the Azienda Toggled handler
                        // below keeps IsEnabled in step with that switch.
                        pickerSceltaTipoAzienda.IsEnabled = false;
                        pickerSceltaTipoAzienda.SetBinding(Picker.SelectedItemProperty, new Binding("TipoAzienda"));
                        // Subscribed only after SelectedIndex and the binding are set, so building
                        // the picker does not run OnSceltaTipoAzienda.
                        pickerSceltaTipoAzienda.SelectedIndexChanged += OnSceltaTipoAzienda;


                        stackRichiediFatturaAzienda.Children.Add(switchRichiediFatturaAzienda);
                        stackRichiediFatturaAzienda.Children.Add(lblRichiediFatturaAzienda);
                        stackRichiediFatturaAzienda.Children.Add(pickerSceltaTipoAzienda);

                        StackLayout stackRichiediFatturaPrivati = new StackLayout
                        {
                            Orientation = StackOrientation.Horizontal,
                            VerticalOptions = LayoutOptions.Center
                        };
                        // RICHIESTA FATTURA PRIVATI
                        Switch switchRichiediFatturaPrivati = new Switch();
                        switchRichiediFatturaPrivati.SetBinding(Switch.IsToggledProperty, new Binding("RichiestaFatturaPrivati"));
                        switchRichiediFatturaPrivati.WidthRequest = 50;
                        // Subscribed before the lambda further down, so on each toggle this
                        // handler builds or clears the private form first and the lambda then
                        // switches Azienda off.
                        switchRichiediFatturaPrivati.Toggled += OnSwitchRichiediFatturaPrivati;
                        Label lblRichiediFatturaPrivati = new Label();
                        lblRichiediFatturaPrivati.Text = "Privato";
                        lblRichiediFatturaPrivati.VerticalTextAlignment = TextAlignment.Center;
                        stackRichiediFatturaPrivati.Children.Add(switchRichiediFatturaPrivati);
                        stackRichiediFatturaPrivati.Children.Add(lblRichiediFatturaPrivati);

                        switchRichiediFatturaAzienda.Toggled += (s, e) =>
                        {
                            if (switchRichiediFatturaAzienda.IsToggled)
                            {
                                // Turning Privato off here runs OnSwitchRichiediFatturaPrivati
                                // with a false value, which empties the form area; the company
                                // form appears only once a type is picked.
                                switchRichiediFatturaPrivati.IsToggled = false;
                            }
                            else
                            {
                                pickerSceltaTipoAzienda.SelectedIndex = 0;
                                // The flag is already false here, so OnSceltaTipoAzienda leaves
                                // the company form; it goes unless Privato has just built its own.
                                if (!switchRichiediFatturaPrivati.IsToggled)
                                    StackDatiFatturazione.Children.Clear();
                            }
                            pickerSceltaTipoAzienda.IsEnabled = switchRichiediFatturaAzienda.IsToggled;
                        };
                        switchRichiediFatturaPrivati.Toggled += (s, e) =>
                        {
                            if (switchRichiediFatturaPrivati.IsToggled)
                            {
                                // Switching Azienda off runs its handler, which resets the picker
                                // but, seeing Privato on, keeps the private form that
                                // OnSwitchRichiediFatturaPrivati has just built.
                                switchRichiediFatturaAzienda.IsToggled = false;
                                pickerSceltaTipoAzienda.SelectedIndex = 0;
                                pickerSceltaTipoAzienda.IsEnabled = false;
                            }
                        };

                        stackRichiediFattura.Children.Add(lblInformativa);
                        stackRichiediFattura.Children.Add(stackRichiediFatturaAzienda);
                        stackRichiediFattura.Children.Add(stackRichiediFatturaPrivati);
                    }
                    // SOLO LE AZIENDE
                    else if (ValoriSoggettiFatturazione.Contains("AZIENDE"))
                    {
                        // With companies only, no switch is shown, so the picker starts enabled
                        // and the company flag is set directly below.
                        Label lblInformativa = new Label();
                        lblInformativa.Text = "Seleziona il tipo di azienda e compila il modulo.";

                        // Richiesta Fattura Azienda
                        StackLayout stackRichiediFatturaAzienda = new StackLayout
                        {
                            Orientation = StackOrientation.Horizontal,
                            VerticalOptions = LayoutOptions.Center,
                            HorizontalOptions = LayoutOptions.FillAndExpand
                        };

                        // COMBO SCELTA TIPO AZIENDA
                        Picker pickerSceltaTipoAzienda = new Picker();
                        pickerSceltaTipoAzienda.HorizontalOptions = LayoutOptions.FillAndExpand;
                        pickerSceltaTipoAzienda.Items.Add(ViewModel.TipoAzienda);
                        foreach (string TipoAzienda in TipiAzienda)
                        {
                            pickerSceltaTipoAzienda.Items.Add(TipoAzienda);
                        }
                        pickerSceltaTipoAzienda.SelectedIndex = 0;
                        pickerSceltaTipoAzienda.IsEnabled = true;
                        pickerSceltaTipoAzienda.SetBinding(Picker.SelectedItemProperty, new Binding("TipoAzienda"));
                        pickerSceltaTipoAzienda.SelectedIndexChanged += OnSceltaTipoAzienda;

                        stackRichiediFatturaAzienda.Children.Add(pickerSceltaTipoAzienda);

                        stackRichiediFattura.Children.Add(lblInformativa);
                        stackRichiediFattura.Children.Add(stackRichiediFatturaAzienda);

                        // Set after the picker exists and its handler is attached;
                        // OnSceltaTipoAzienda builds nothing while this flag is false.
                        this.ViewModel.RichiestaFatturaAziende = true;
                    }
                    // SOLO I PRIVATI
                    else if (ValoriSoggettiFatturazione.Contains("PRIVATI"))
                    {
                        // With private persons only, no choice is offered: the flag is set and the
                        // private form is shown at once.
                        this.ViewModel.RichiestaFatturaPrivati = true;

                        // RICHIESTA DATI PER PRIVATI
                        RennoRo.ContentView.DatiFatturazionePrivati dfp = new RennoRo.ContentView.DatiFatturazionePrivati
                        { BindingContext = ViewModelRichiestaFatturazione, ViewModel = ViewModelRichiestaFatturazione, NavigationStack = Navigation };
                        // Prepares the shared view model for a private subject with no company
                        // type before the form is added.
                        ViewModelRichiestaFatturazione.InizializzaDati(RichiestaFatturazioneViewModel.TipoSoggettoFatturazione.Privato,
                                                                       RichiestaFatturazioneViewModel.TipoAziendaFatturazione.UndefinedTipoAzienda);
                        StackDatiFatturazione.Children.Add(dfp);
                        CWDatiFatturazione = dfp;
                    }
                }
            }
        }

        /// <summary>
        /// Handles the main invoice switch: turning it on rebuilds everything through Inizializza,
        /// and turning it off clears both flags, hides the choice controls, restores the
        /// placeholder type and removes any form. As an async void handler it catches its own
        /// exceptions and shows the message in an alert.
        /// </summary>
        private async void OnSwitchRichiediFattura(object sender, ToggledEventArgs e)
        {
            try
            {
                if (e.Value)
                {
                    // RICHIESTA FATTURA
                    Inizializza();
                }
                else
                {
                    this.ViewModel.RichiestaFatturaPrivati = false;
                    this.ViewModel.RichiestaFatturaAziende = false;

                    stackRichiediFattura.IsVisible = false;

                    this.ViewModel.TipoAzienda = "-- Seleziona tipo --";

                    StackDatiFatturazione.Children.Clear();
                }
            }
            catch (Exception ex)
            {
                await UserDialogs.Instance.AlertAsync(ex.Message, "ATTENZIONE", "OK");
            }
        }

        /// <summary>
        /// Runs whenever the Privato switch changes, including when code sets IsToggled. It always
        /// empties the form area, and only when the switch is now on does it add a fresh private
        /// form backed by the shared view model.
        /// </summary>
        private async void OnSwitchRichiediFatturaPrivati(object sender, ToggledEventArgs e)
        {
            try
            {
                StackDatiFatturazione.Children.Clear();

                if (e.Value)
                {
                    // RICHIESTA DATI PER PRIVATI
                    RennoRo.ContentView.DatiFatturazionePrivati dfp = new RennoRo.ContentView.DatiFatturazionePrivati
                    { BindingContext = ViewModelRichiestaFatturazione, ViewModel = ViewModelRichiestaFatturazione, NavigationStack = this.Navigation };
                    ViewModelRichiestaFatturazione.InizializzaDati(RichiestaFatturazioneViewModel.TipoSoggettoFatturazione.Privato,
                                                                   RichiestaFatturazioneViewModel.TipoAziendaFatturazione.UndefinedTipoAzienda);
                    StackDatiFatturazione.Children.Add(dfp);
                    CWDatiFatturazione = dfp;
                }
            }
            catch (Exception ex)
            {
                await UserDialogs.Instance.AlertAsync(ex.Message, "ATTENZIONE", "OK");
            }
        }

        /// <summary>
        /// Runs on every picker index change, including the resets to 0 made by the switch
        /// handlers, but acts only while RichiestaFatturaAziende is true.
        /// </summary>
        private async void OnSceltaTipoAzienda(object sender, EventArgs e)
        {
            try
            {
                // RICHIESTA DATI PER AZIENDE (PRODUTTIVO O AMMINISTRAZIONE)
                if (this.ViewModel.RichiestaFatturaAziende)
                {
                    // The previous form is removed before any check, so the placeholder or a
                    // public-administration choice leaves the area empty.
                    StackDatiFatturazione.Children.Clear();

                    if (this.ViewModel.TipoAzienda != null)
                    {
                        // Matching uses lower-cased substrings, so the upper-cased picker items
                        // still match; e.g. "DITTA INDIVIDUALE" becomes "ditta individuale".
                        if (!this.ViewModel.TipoAzienda.ToLower().Contains("seleziona"))
                        {
                            if (this.ViewModel.TipoAzienda.ToLower().Contains("amministrazione"))
                            {
                                // A public administration cannot continue here: after the alert,
                                // the main switch is set off and the method returns without
                                // building a form.
                                await DisplayAlert("ATTENZIONE", "Per ricevere la fattura contatta l'amministrazione.\nNella pagina CONTATTI trovi le modalità per ricevere assistenza.", "OK");
                                
                                // Setting the switch off raises its Toggled event; where
                                // OnSwitchRichiediFattura handles that switch, its off branch
                                // clears the flags and the form area.
                                switchRichiediFattura.IsToggled = false;
                                
                                return;
                            }

                            if (this.ViewModel.TipoAzienda.ToLower().Contains("ditta individuale"))
                            {
                                ViewModelRichiestaFatturazione.InizializzaDati(RichiestaFatturazioneViewModel.TipoSoggettoFatturazione.Azienda,
                                                                               RichiestaFatturazioneViewModel.TipoAziendaFatturazione.DittaIndividuale);
                            }
                            else if (this.ViewModel.TipoAzienda.ToLower().Contains("società"))
                            {
                                ViewModelRichiestaFatturazione.InizializzaDati(RichiestaFatturazioneViewModel.TipoSoggettoFatturazione.Azienda,
                                                                               RichiestaFatturazioneViewModel.TipoAziendaFatturazione.Societa);
                            }

                            // Created after the shared view model has been set up for the chosen
                            // type, then initialised, shown and stored in CWDatiFatturazione.
                            RennoRo.ContentView.DatiFatturazioneAziende dfp1 = new RennoRo.ContentView.DatiFatturazioneAziende
                            { BindingContext = ViewModelRichiestaFatturazione, ViewModel = ViewModelRichiestaFatturazione, NavigationStack = this.Navigation };
                            dfp1.Inizializza();
                            StackDatiFatturazione.Children.Add(dfp1);
                            CWDatiFatturazione = dfp1;
                        }
                    }
                }
            }
            catch (Exception ex)
            {
                // Any failure while building the form is reported to the user instead of escaping
                // the async void handler.
                await UserDialogs.Instance.AlertAsync(ex.Message, "ATTENZIONE", "OK");
            }
        }
    }
}
