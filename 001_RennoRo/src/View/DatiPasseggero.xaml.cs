/*
 * Builds a passenger-data form at runtime for every item in the global cart view model, then
 * checks that form before the user continues. Load walks the cart, adding a coloured header card
 * and a collapsible section per item, and fills each section with surname, name, phone and
 * optional notes entries bound to the chosen outbound bookings. While building, it records the
 * phone entries with their validators and the name entries in two collections.
 * ControlloValiditaDati later reads those collections to find the first invalid field, open its
 * section, highlight it and scroll to it. The constructor must create both collections before Load
 * runs.
 */
using RennoRo.Models;
using RennoRo.Validator;
using RennoRo.View.Popup;
using RennoRo.ViewModels;
using Rg.Plugins.Popup.Services;
using System;
using System.Collections.Generic;
using System.Linq;
using System.Threading.Tasks;
using Xamarin.Forms;
using Xamarin.Forms.Xaml;
using static RennoRo.ViewModels.RichiestaFatturazioneViewModel;

namespace RennoRo.View
{
    [XamlCompilation(XamlCompilationOptions.Compile)]
    public partial class DatiPasseggero : Base.BasePage
    {
        /// <summary>
        /// Pairs each phone Entry created by Load with the validator behavior attached to it, so
        /// validation can read IsValid and still reach the Entry to highlight and scroll to it.
        /// </summary>
        Dictionary<Entry, TelephoneNumberValidator> listaValidatoriNumeriTelefono;
        /// <summary>
        /// Surname and name entries, in creation order, surname before name for each booking;
        /// ControlloValiditaDati checks them only after every phone number passes.
        /// </summary>
        List<Entry> listaEntryNomiECognomi;
        CarrelloViewModel ViewModel;
        RichiestaFatturazioneViewModel ViewModelRichiestaFatturazione;


        public DatiPasseggero()
        {
            InitializeComponent();
            // Both collections are created here, before Load, because Load adds to them while
            // building the form.
            listaValidatoriNumeriTelefono = new Dictionary<Entry, TelephoneNumberValidator>();
            listaEntryNomiECognomi = new List<Entry>();
            ViewModelRichiestaFatturazione = new RichiestaFatturazioneViewModel();
            Load();
        }

        protected override void OnAppearing()
        {
            base.OnAppearing();
        }

        protected override void OnDisappearing()
        {
            base.OnDisappearing();
        }

        void Load()
        {
            // The form is built from the global cart, which also becomes the page's binding
            // context.
            ViewModel = VariabiliGlobali.CarrelloViewModelGlobal;
            BindingContext = ViewModel;
            listaValidatoriNumeriTelefono.Clear();
            var i = 0;
            var colorBackgroundCard = "#FF8000";

            foreach (MyDatiCarrello itemCarrello in ViewModel.ListaDatiCarrello)
            {
                // i is incremented before the parity test, so the first card (i = 1) gets #FF8000,
                // the second (i = 2) gets #FFB871, and so on alternately.
                i++;
                if (i % 2 == 0)
                {
                    colorBackgroundCard = "#FFB871";
                }
                else
                {
                    colorBackgroundCard = "#FF8000";
                }


                StackLayout stackHeaderTratta = new StackLayout
                {
                    BackgroundColor = Color.FromHex(colorBackgroundCard),
                    Padding = new Thickness(10, 5, 10, 5),
                    Spacing = 0
                };

                Label lblPartenza = new Label
                {
                    TextColor = Color.White,
                    FontAttributes = FontAttributes.Bold,
                    Text = itemCarrello.Ricerca.DescNodoDa
                };

                Label lbldestinazione = new Label
                {
                    TextColor = Color.White,
                    FontAttributes = FontAttributes.Bold,
                    Text = itemCarrello.Ricerca.DescNodoA
                };

                Label lblRitorno = null;
                // The red return label is considered only for a fixed round trip (AR set, ARLibero
                // not set) on an item without HasCoinc.
                if (itemCarrello.Ricerca.AR && !itemCarrello.Ricerca.ARLibero && !itemCarrello.HasCoinc)
                {
                    // The first booking with andata false is taken as the return leg.
                    MyPrenotazione prenotazioneEffettuata = itemCarrello.ListPrenotazioni.Where(p => !p.andata).FirstOrDefault();
                    // The label appears when that booking's IdNodoD and IdNodoO differ from the
                    // search's idNodoDa and idNodoA, and it shows the return booking's own route.
                    if (!(prenotazioneEffettuata.IdNodoD == itemCarrello.Ricerca.idNodoDa && prenotazioneEffettuata.IdNodoO == itemCarrello.Ricerca.idNodoA))
                    {
                        lblRitorno = new Label
                        {
                            TextColor = Color.Red,
                            Text = "(Ritorno: " + prenotazioneEffettuata.DescNodoDa + " - " + prenotazioneEffettuata.DescNodoA + ")"
                        };
                    }
                }

                BoxView boxView = new BoxView
                {
                    Color = Color.FromHex("#EFEFEF"),
                    HeightRequest = 1
                };

                Label lblDataPartenza = new Label
                {
                    TextColor = Color.White,
                    FontSize = Device.GetNamedSize(NamedSize.Small, typeof(Label))
                };
                // Carnet items get no departure date, so their date label stays empty.
                if (!itemCarrello.ISCarnet)
                {
                    lblDataPartenza.Text = "Partenza: " + itemCarrello.Ricerca.dataP.ToString("dd/MM/yyyy") + " " + itemCarrello.Ricerca.OraP.ToString(@"hh\:mm");
                }

                Button btnApriDettaglio = new Button
                {
                    HorizontalOptions = LayoutOptions.Center,
                    Text = "Mostra/Nascondi dati",
                    Margin = new Thickness(0, 10, 0, 0),
                    Padding = new Thickness(10, 0),
                    TextColor = Color.White,
                    FontSize = 15,
                    BorderWidth = 1,
                    BorderColor = Color.White,
                    BackgroundColor = Color.Transparent
                };

                // Toggling ApriDettaglio shows or hides the data section through the IsVisible
                // binding set below; when a section opens, the view scrolls down 60 units without
                // awaiting, to bring the new content into view.
                btnApriDettaglio.Clicked += (o, s) =>
                {
                    itemCarrello.ApriDettaglio = !itemCarrello.ApriDettaglio;
                    if (itemCarrello.ApriDettaglio)
                    {
                        scroll.ScrollToAsync(scroll.ScrollX, scroll.ScrollY + 60, true);
                    }
                };

                stackHeaderTratta.Children.Add(lblPartenza);
                stackHeaderTratta.Children.Add(lbldestinazione);
                if (lblRitorno != null)
                {
                    stackHeaderTratta.Children.Add(lblRitorno);
                }
                stackHeaderTratta.Children.Add(boxView);
                stackHeaderTratta.Children.Add(lblDataPartenza);
                stackHeaderTratta.Children.Add(btnApriDettaglio);

                StackDatiPasseggeri.Children.Add(stackHeaderTratta);

                // The binding context is the cart item, so IsVisible follows its ApriDettaglio
                // flag; ControlloValiditaDati climbs to this stack from a nested Entry to read
                // that item back.
                StackLayout stackDatiPrenotazioni = new StackLayout
                {
                    BindingContext = itemCarrello
                };
                stackDatiPrenotazioni.SetBinding(VisualElement.IsVisibleProperty, "ApriDettaglio");


                for (int iPrenotazione = 0; iPrenotazione < itemCarrello.ListPrenotazioni.Count; iPrenotazione++)
                {
                    MyPrenotazione itemPrenotazione = itemCarrello.ListPrenotazioni[iPrenotazione];

                    if (itemPrenotazione.andata)
                    {
                        // Only outbound bookings get a form. With HasCoinc set, only even list
                        // indices qualify, so outbound bookings at indices 0 and 1 yield one form,
                        // for index 0. Without HasCoinc, every outbound booking gets a form.
                        if ((itemCarrello.HasCoinc && iPrenotazione % 2 == 0) || !itemCarrello.HasCoinc)
                        {
                            // Prefills the booking from the global MyPrenotato before binding,
                            // overwriting a value only when the global one is non-empty; Cell
                            // takes priority over Telefono for the phone.
                            if (!string.IsNullOrEmpty(VariabiliGlobali.MyPrenotatoViewModelGlobal.MyPrenotato.Cognome))
                            {
                                itemPrenotazione.Cognome = VariabiliGlobali.MyPrenotatoViewModelGlobal.MyPrenotato.Cognome;
                            }

                            if (!string.IsNullOrEmpty(VariabiliGlobali.MyPrenotatoViewModelGlobal.MyPrenotato.Nome))
                            {
                                itemPrenotazione.Nome = VariabiliGlobali.MyPrenotatoViewModelGlobal.MyPrenotato.Nome;
                            }

                            if (!string.IsNullOrEmpty(VariabiliGlobali.MyPrenotatoViewModelGlobal.MyPrenotato.Cell))
                            {
                                itemPrenotazione.MyTelefono = VariabiliGlobali.MyPrenotatoViewModelGlobal.MyPrenotato.Cell;
                            }
                            else if (!string.IsNullOrEmpty(VariabiliGlobali.MyPrenotatoViewModelGlobal.MyPrenotato.Telefono))
                            {
                                itemPrenotazione.MyTelefono = VariabiliGlobali.MyPrenotatoViewModelGlobal.MyPrenotato.Telefono;
                            }

                            // With the booking as binding context, the entries below bind to its
                            // Cognome, Nome, MyTelefono and Note properties.
                            StackLayout stackPrenotazione = new StackLayout
                            {
                                BindingContext = itemPrenotazione,
                                Padding = new Thickness(10, 0, 10, 0)
                            };

                            // The ticket title comes from the cart item's Titoli entry whose Id
                            // matches the booking's IdTitolo.
                            Label lblTitoloViaggio = new Label
                            {
                                Text = itemCarrello.Titoli.Where(p => p.Id == itemPrenotazione.IdTitolo).FirstOrDefault().Descrizione
                            };

                            if (itemCarrello.ISCarnet)
                            {
                                // For a carnet, the validity range always comes from the item's
                                // first booking, not the current one; DataFineVal is nullable and
                                // is read through Value.
                                lblTitoloViaggio.Text += "\n(Validità: " + itemCarrello.ListPrenotazioni[0].DataInizioVal.ToString("dd/MM/yyyy") + " - " + itemCarrello.ListPrenotazioni[0].DataFineVal.Value.ToString("dd/MM/yyyy") + ")";
                            }

                            BoxView boxViewt = new BoxView
                            {
                                Color = (Color)Application.Current.Resources["QuaternaryColor"],
                                HeightRequest = 2
                            };

                            Entry txtCognome = new Entry
                            {
                                TextColor = Color.Black,
                                Placeholder = "Cognome...",
                            };
                            txtCognome.SetBinding(Entry.TextProperty, "Cognome");
                            // Focusing the field resets its background to white, which clears the
                            // red highlight set by ControlloValiditaDati.
                            txtCognome.Focused += (object sender, FocusEventArgs e) =>
                            {
                                ((Entry)sender).BackgroundColor = Color.White;
                            };
                            listaEntryNomiECognomi.Add(txtCognome);

                            Entry txtNome = new Entry
                            {
                                TextColor = Color.Black,
                                Placeholder = "Nome...",
                            };
                            txtNome.SetBinding(Entry.TextProperty, "Nome");
                            txtNome.Focused += (object sender, FocusEventArgs e) =>
                            {
                                ((Entry)sender).BackgroundColor = Color.White;
                            };
                            listaEntryNomiECognomi.Add(txtNome);

                            // When the linked promotion has FlgBloccaDatiPasseggero equal to "S",
                            // both name fields are read-only, but they remain in
                            // listaEntryNomiECognomi and are still checked for emptiness.
                            if (itemPrenotazione.promozioneCollegata != null && itemPrenotazione.promozioneCollegata.FlgBloccaDatiPasseggero == "S")
                            {
                                txtCognome.IsEnabled = false;
                                txtNome.IsEnabled = false;
                            }

                            // A single star-width column holds the phone entry, so the entry sits
                            // one level deeper than the name entries; the validation code depends
                            // on that depth.
                            Grid grid = new Grid
                            {
                                HorizontalOptions = LayoutOptions.FillAndExpand
                            };
                            grid.ColumnDefinitions.Add(new ColumnDefinition() { Width = new GridLength(1, GridUnitType.Star) });

                            Entry txtTelefono = new Entry
                            {
                                TextColor = Color.Black,
                                HorizontalTextAlignment = TextAlignment.Start,
                                Placeholder = "Num. telefono",
                            };
                            txtTelefono.SetBinding(Entry.TextProperty, "MyTelefono");
                            txtTelefono.Keyboard = Keyboard.Telephone;

                            // The validator runs as a behavior on the entry, and its IsValid state
                            // is read only when ControlloValiditaDati runs.
                            TelephoneNumberValidator telephoneValidator = new TelephoneNumberValidator();
                            listaValidatoriNumeriTelefono.Add(txtTelefono, telephoneValidator);
                            txtTelefono.Behaviors.Add(telephoneValidator);

                            txtTelefono.Focused += (object sender, FocusEventArgs e) =>
                            {
                                ((Entry)sender).BackgroundColor = Color.White;
                            };
                            grid.Children.Add(txtTelefono, 0, 0);

                            // The notes entry is bound to Note and is never validated; it is added
                            // to the layout only when the app configuration enables
                            // InserimentoNotePreno.
                            Entry txtEmail = new Entry
                            {
                                TextColor = Color.Black,
                                Placeholder = "Note...",
                            };
                            txtEmail.SetBinding(Entry.TextProperty, "Note");

                            stackPrenotazione.Children.Add(lblTitoloViaggio);
                            stackPrenotazione.Children.Add(boxViewt);
                            stackPrenotazione.Children.Add(txtCognome);
                            stackPrenotazione.Children.Add(txtNome);
                            stackPrenotazione.Children.Add(grid);

                            if (VariabiliGlobali.ConfigurazioneApp.InserimentoNotePreno)
                            {
                                stackPrenotazione.Children.Add(txtEmail);
                            }
                            // The closing divider reuses the title divider's resource colour.
                            stackPrenotazione.Children.Add(new BoxView { Color = boxViewt.Color, HeightRequest = 2 });
                            stackDatiPrenotazioni.Children.Add(stackPrenotazione);
                        }
                    }
                }

                // Each collapsible data section is added right after its header card, so headers
                // and sections alternate in StackDatiPasseggeri.
                StackDatiPasseggeri.Children.Add(stackDatiPrenotazioni);
            }
        }



        /// <summary>
        /// Returns an empty string when every field passes, otherwise the message for the first
        /// failing field; at most one field is highlighted and scrolled to per call, and phone
        /// numbers are checked before names.
        /// </summary>
        public async Task<string> ControlloValiditaDati()
        {
            string messaggioErrore = string.Empty;
            foreach (KeyValuePair<Entry, TelephoneNumberValidator> elem in listaValidatoriNumeriTelefono)
            {
                if (!elem.Value.IsValid)
                {
                    // A phone entry sits in the grid, inside the booking stack, inside the item's
                    // data section, so three Parent steps reach the stack whose context is the
                    // cart item.
                    MyDatiCarrello itemCarrello = (elem.Key.Parent.Parent.Parent as StackLayout).BindingContext as MyDatiCarrello;
                    // The section is opened before scrolling so the target entry is visible when
                    // the scroll happens.
                    if (!itemCarrello.ApriDettaglio)
                        itemCarrello.ApriDettaglio = true;

                    messaggioErrore = "Inserire un numero di telefono valido";
                    elem.Key.BackgroundColor = Color.FromHex("#F57E85");
                    await scroll.ScrollToAsync(elem.Key, ScrollToPosition.Center, true);
                    break;
                }
            }

            // Names are checked only when every phone number passed, so a phone error hides any
            // name error until the next call.
            if (messaggioErrore == string.Empty)
            {
                foreach (var entry in listaEntryNomiECognomi)
                {
                    // Whitespace-only text counts as missing, so "  " fails with "Campo
                    // obbligatorio".
                    if (string.IsNullOrWhiteSpace(entry.Text))
                    {
                        // Name entries are direct children of the booking stack, so two Parent
                        // steps reach the data section bound to the cart item.
                        MyDatiCarrello itemCarrello = (entry.Parent.Parent as StackLayout).BindingContext as MyDatiCarrello;
                        if (!itemCarrello.ApriDettaglio)
                            itemCarrello.ApriDettaglio = true;

                        messaggioErrore = "Campo obbligatorio";
                        entry.BackgroundColor = Color.FromHex("#F57E85");
                        await scroll.ScrollToAsync(entry, ScrollToPosition.Center, true);
                        break;
                    }
                }
            }
            return messaggioErrore;
        }
    }
}
