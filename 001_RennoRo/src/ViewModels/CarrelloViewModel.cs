/*
 * Drives the ticket cart and the purchase wizard built on it. Cart lines live in
 * ListaDatiCarrello, and any change to them recomputes TotaleCarrello and the list height. That
 * holds for an item event and for a whole list returned by the service. AvantiDatiAcquisto reads
 * the page on top of App.root.Detail's navigation stack and picks the next step: passenger data,
 * then optional billing data and payment choice, then a save that leads to seat choice or straight
 * to payment. Every service method builds a ServiziBase with the global credentials, makes one
 * call, usually swaps in the returned cart, and disposes the service in finally.
 */
using RennoRo.Base;
using System;
using Xamarin.Forms;
using Xamarin.Essentials;
using System.Windows.Input;
using Acr.UserDialogs;
using RennoRo.Models;
using System.Threading.Tasks;
using System.Collections.Generic;
using System.Linq;
using System.Collections.ObjectModel;
using System.Collections.Specialized;
using RennoRo.Services;
using RennoRo.View;
using RennoRo.ContentView;

namespace RennoRo.ViewModels
{
    /// <summary>
    /// State set during the wizard steps (billing flags, payment type, billing data) is read later
    /// by AvantiDatiAcquisto on this same instance when the save runs.
    /// </summary>
    public class CarrelloViewModel : BaseViewModel
    {
        /// <summary>
        /// The billing step checks the company flag first, so when both flags are true only the
        /// company form is validated.
        /// </summary>
        bool _RichiestaFatturaAziende;
        bool _RichiestaFatturaPrivati;
        /// <summary>
        /// Starts as a placeholder; any value containing "seleziona" in any case counts as not
        /// chosen and blocks the billing step for companies.
        /// </summary>
        string _TipoAzienda = "-- Seleziona tipo --";
        /// <summary>
        /// Stays null until a billing form passes its check; it is then passed as it is to
        /// SalvaDatiAcquisto.
        /// </summary>
        MyRichiestaFatturazioneTitoli _DatiRichiestaFatturazione;
        /// <summary>
        /// The setter recognises "creditcard", "paypal" and "abordo" and derives the three
        /// background colors from it.
        /// </summary>
        string _TipologiaPagamento;
        /// <summary>
        /// Written only by the TipologiaPagamento setter, which leaves at most one of the three
        /// green.
        /// </summary>
        Color _BackgroundColorCreditCard;
        Color _BackgroundColorPaypal;
        Color _BackgroundColorPagaABordo;
        /// <summary>
        /// Written by the setter; the getter builds its list from the cart instead of reading this
        /// field.
        /// </summary>
        List<MyPrenotazione> _ListaPrenotazioniRaggruppatePerCorsa;
        /// <summary>
        /// Created in the constructor so the cart is never null before the first service call.
        /// </summary>
        ObservableCollection<MyDatiCarrello> _ListaDatiCarrello;
        /// <summary>
        /// Sum of CostoTotale across cart entries.
        /// </summary>
        decimal? _TotaleCarrello;
        /// <summary>
        /// Pixel height for the cart ListView: 212 per entry plus 30 per Titoli item.
        /// </summary>
        int _AltezzaListViewDatiCarrello;
        SelectListItem _CarnetSelezionato;


        /// <summary>
        /// Subscribes to the first collection so Add, Remove or Clear on it update total and height
        /// without going through the setter.
        /// </summary>
        public CarrelloViewModel()
        {
            _ListaDatiCarrello = new ObservableCollection<MyDatiCarrello>();
            _ListaDatiCarrello.CollectionChanged += new NotifyCollectionChangedEventHandler(OnListaDatiCarrelloChanged);
        }

        // METODI COMMADN

        public ICommand AvantiDatiAcquisto
        {
            // A new Command is built on each read of the property.
            get
            {
                return new Command(async () =>
                {
                    try
                    {

                        string messaggioErrore = string.Empty;
                        // The wizard step is inferred from the page type on top of the Detail
                        // stack, not from stored state; an empty stack gives null and the command
                        // does nothing.
                        Page currentPage = App.root.Detail.Navigation.NavigationStack.LastOrDefault();
                        //su currentPage effettuo il controllo per la pagina da visualizzare: DatiPasseggeri o DatiFatturazione

                        if (currentPage != null)
                        {
                            if (currentPage is DatiPasseggero)
                            {
                                messaggioErrore = string.Empty;

                                // The using block closes the loading dialog even when the check
                                // throws, so it is gone before the catch shows the alert.
                                using (UserDialogs.Instance.Loading("Sto controllando i dati inseriti...", null, null, true))
                                {
                                    messaggioErrore = await ((currentPage as DatiPasseggero).ControlloValiditaDati());
                                    // Any non-blank message is raised as an exception so the
                                    // single catch below shows it and navigation stays on this
                                    // page.
                                    if (messaggioErrore.Trim().Length > 0)
                                    {
                                        throw new Exception(messaggioErrore);
                                    }
                                    else
                                    {
                                        // The billing page is shown only with e-invoicing on. If
                                        // TestAccount is non-empty, only users whose Email matches
                                        // one of its ';'-separated entries see it; an empty
                                        // TestAccount lets every user through.
                                        if (VariabiliGlobali.ConfigurazioneApp.FatturazioneElettronica)
                                        {
                                            if ((VariabiliGlobali.ConfigurazioneApp.TestAccount == "") || (VariabiliGlobali.ConfigurazioneApp.TestAccount.Split(';').Contains(VariabiliGlobali.MyPrenotatoViewModelGlobal.Email)))
                                            {
                                                await App.root.Detail.Navigation.PushAsync(new DatiFatturazione());
                                                return;
                                            }
                                        }

                                        // Without e-invoicing, or for users filtered out above,
                                        // the flow goes to the payment choice page when enabled,
                                        // otherwise it saves at once.
                                        if (VariabiliGlobali.ConfigurazioneApp.AbilitaPrePaginaPagamento)
                                        {
                                            if (VariabiliGlobali.ConfigurazioneApp.AbilitaPrePaginaPagamento)
                                            {
                                                await App.root.Detail.Navigation.PushAsync(new SceltaPagamento());
                                                return;
                                            }
                                        }
                                        else
                                        {
                                            // The save returns true only when the service sent
                                            // back an updated cart, which leads to seat choice;
                                            // false falls through to Pagamento.
                                            if ((await SalvaDatiAcquisto(ListaDatiCarrello, VariabiliGlobali.MyPrenotatoViewModelGlobal.MyPrenotato, TipologiaPagamento, DatiRichiestaFatturazione)))
                                            {
                                                await App.root.Detail.Navigation.PushAsync(new SceltaPosti());
                                                return;
                                            }
                                            else
                                            {
                                                //Il viaggio prenotato ?? gratuito: completo l'acquisto
                                                await App.root.Detail.Navigation.PushAsync(new Pagamento());
                                                return;
                                            }
                                        }

                                    }
                                }
                            }
                            else if (currentPage is DatiFatturazione)
                            {
                                messaggioErrore = string.Empty;

                                // With neither flag set no form is checked and
                                // DatiRichiestaFatturazione keeps whatever it held before, null on
                                // the first pass.
                                if (RichiestaFatturaAziende || RichiestaFatturaPrivati)
                                {
                                    using (UserDialogs.Instance.Loading("Sto controllando i dati inseriti...", null, null, true))
                                    {
                                        DatiFatturazione tabFatturazione = (currentPage as DatiFatturazione);

                                        if (RichiestaFatturaAziende)
                                        {
                                            // The placeholder default contains "seleziona", so
                                            // leaving the picker untouched stops here.
                                            if (TipoAzienda.ToLower().Contains("seleziona"))
                                                throw new Exception("Selezionare il tipo di azienda per continuare!");

                                            // CWDatiFatturazione is cast to the form type matching
                                            // the flag; its RichiestaFatturazione is stored only
                                            // when the form's own check returned no message.
                                            DatiFatturazioneAziende cwDati = (tabFatturazione.CWDatiFatturazione as DatiFatturazioneAziende);
                                            messaggioErrore = cwDati.ControlloValiditaDati();

                                            if (messaggioErrore.Trim().Length == 0)
                                                DatiRichiestaFatturazione = cwDati.ViewModel.RichiestaFatturazione;
                                        }
                                        else if (RichiestaFatturaPrivati)
                                        {
                                            DatiFatturazionePrivati cwDati = (tabFatturazione.CWDatiFatturazione as DatiFatturazionePrivati);
                                            messaggioErrore = cwDati.ControlloValiditaDati();

                                            if (messaggioErrore.Trim().Length == 0)
                                                DatiRichiestaFatturazione = cwDati.ViewModel.RichiestaFatturazione;
                                        }

                                        // Shared check for both form types; throwing here skips
                                        // the navigation below.
                                        if (messaggioErrore.Trim().Length > 0)
                                        {
                                            throw new Exception(messaggioErrore);
                                        }
                                    }
                                }

                                // Same choice as after the passenger step: payment page when
                                // enabled, else save and go to seats or payment.
                                if (VariabiliGlobali.ConfigurazioneApp.AbilitaPrePaginaPagamento)
                                {
                                    await App.root.Detail.Navigation.PushAsync(new SceltaPagamento());
                                    return;
                                }
                                else
                                {
                                    // Here the save runs under its own loading dialog, after the
                                    // billing dialog above has closed.
                                    using (UserDialogs.Instance.Loading("Sto salvando i dati di acquisto...", null, null, true))
                                    {
                                        if ((await SalvaDatiAcquisto(ListaDatiCarrello, VariabiliGlobali.MyPrenotatoViewModelGlobal.MyPrenotato, TipologiaPagamento, DatiRichiestaFatturazione)))
                                        {
                                            await App.root.Detail.Navigation.PushAsync(new SceltaPosti());
                                            return;
                                        }
                                        else
                                        {
                                            //Il viaggio prenotato ?? gratuito: completo l'acquisto
                                            await App.root.Detail.Navigation.PushAsync(new Pagamento());
                                            return;
                                        }
                                    }
                                }
                            }
                            else if (currentPage is SceltaPagamento)
                            {
                                // The save sends the current TipologiaPagamento together with any
                                // billing data gathered earlier.
                                using (UserDialogs.Instance.Loading("Sto salvando i dati di acquisto...", null, null, true))
                                {
                                    if ((await SalvaDatiAcquisto(ListaDatiCarrello, VariabiliGlobali.MyPrenotatoViewModelGlobal.MyPrenotato, TipologiaPagamento, DatiRichiestaFatturazione)))
                                    {
                                        await App.root.Detail.Navigation.PushAsync(new SceltaPosti());
                                        return;
                                    }
                                    else
                                    {
                                        //Il viaggio prenotato ?? gratuito: completo l'acquisto
                                        await App.root.Detail.Navigation.PushAsync(new Pagamento());
                                        return;
                                    }
                                }
                            }
                            else if (currentPage is SceltaPosti)
                            {
                                // From seat choice the cart is not saved again; the flow moves
                                // straight to payment.
                                await App.root.Detail.Navigation.PushAsync(new Pagamento());
                            }
                        }

                    }
                    catch (Exception ex)
                    {
                        // Both check messages and service failures end here, shown with their
                        // Message text; the navigation stack is left as it was.
                        await UserDialogs.Instance.AlertAsync(ex.Message, "ATTENZIONE", "OK");
                    }
                });
            }
        }

        public ICommand IndietroDatiAcquisto
        {
            get
            {
                return new Command(async () =>
                {
                    // Plain back step; all wizard state stays on this view model.
                    await App.root.Detail.Navigation.PopAsync();
                });
            }
        }

        public bool RichiestaFatturaAziende
        {
            get { return _RichiestaFatturaAziende; }
            set
            {
                if (_RichiestaFatturaAziende != value)
                {
                    _RichiestaFatturaAziende = value;
                    OnPropertyChanged("RichiestaFatturaAziende");
                }
            }
        }

        public bool RichiestaFatturaPrivati
        {
            get { return _RichiestaFatturaPrivati; }
            set
            {
                if (_RichiestaFatturaPrivati != value)
                {
                    _RichiestaFatturaPrivati = value;
                    OnPropertyChanged("RichiestaFatturaPrivati");
                }
            }
        }

        public string TipoAzienda
        {
            get { return _TipoAzienda; }
            set
            {
                if (_TipoAzienda != value)
                {
                    _TipoAzienda = value;
                    OnPropertyChanged("TipoAzienda");
                }
            }
        }

        public MyRichiestaFatturazioneTitoli DatiRichiestaFatturazione
        {
            get { return _DatiRichiestaFatturazione; }
            set
            {
                if (_DatiRichiestaFatturazione != value)
                {
                    _DatiRichiestaFatturazione = value;
                    OnPropertyChanged("DatiRichiestaFatturazione");
                }
            }
        }

        /// <summary>
        /// Assigning the same value again does nothing, so colors are recomputed only on a real
        /// change.
        /// </summary>
        public string TipologiaPagamento
        {
            get { return _TipologiaPagamento; }
            set
            {
                if (_TipologiaPagamento != value)
                {
                    _TipologiaPagamento = value;
                    OnPropertyChanged("TipologiaPagamento");

                    // All three are reset first, so switching from "paypal" to "creditcard" turns
                    // PayPal white and card green; a null or unrecognised value leaves all three
                    // white.
                    BackgroundColorCreditCard = Color.White;
                    BackgroundColorPaypal = Color.White;
                    BackgroundColorPagaABordo = Color.White;
                    switch (_TipologiaPagamento)
                    {
                        case "creditcard":
                            BackgroundColorCreditCard = Color.Green;
                            break;
                        case "paypal":
                            BackgroundColorPaypal = Color.Green;
                            break;
                        case "abordo":
                            BackgroundColorPagaABordo = Color.Green;
                            break;
                    }
                }
            }
        }

        public Color BackgroundColorCreditCard
        {
            get { return _BackgroundColorCreditCard; }
            set
            {
                if (_BackgroundColorCreditCard != value)
                {
                    _BackgroundColorCreditCard = value;
                    OnPropertyChanged("BackgroundColorCreditCard");
                }
            }
        }

        public Color BackgroundColorPaypal
        {
            get { return _BackgroundColorPaypal; }
            set
            {
                if (_BackgroundColorPaypal != value)
                {
                    _BackgroundColorPaypal = value;
                    OnPropertyChanged("BackgroundColorPaypal");
                }
            }
        }

        public Color BackgroundColorPagaABordo
        {
            get { return _BackgroundColorPagaABordo; }
            set
            {
                if (_BackgroundColorPagaABordo != value)
                {
                    _BackgroundColorPagaABordo = value;
                    OnPropertyChanged("BackgroundColorPagaABordo");
                }
            }
        }


        /// <summary>
        /// Built on every read from ListaDatiCarrello. The getter flattens each entry's
        /// ListPrenotazioni, drops bookings whose DataViaggio formats as 9999-12-31, and groups by
        /// DataViaggio, codtracorsa, codtraorario, verorario and vergen. Each group yields one new
        /// MyPrenotazione, so two bookings on the same run and date give a single item.
        /// </summary>
        public List<MyPrenotazione> ListaPrenotazioniRaggruppatePerCorsa
        {
            get
            {
                //viene popolata la lista di prenotazioni raggruppate per corsa sulla base della lista dei dati carrello,
                // che raggruppa le prenotazioni per corsa
                List<MyPrenotazione> lista = ListaDatiCarrello
                                                    .SelectMany(p => p.ListPrenotazioni)
                                                    .Where(pr => pr.DataViaggio.Value.ToString("yyyy-MM-dd") != "9999-12-31")
                                                    .GroupBy(pr => new { pr.DataViaggio, pr.codtracorsa, pr.codtraorario, pr.verorario, pr.vergen }
                                                    , pr => new { Prenotazione = pr })
                                                    .Select(raggruppamento => new MyPrenotazione()
                                                    {
                                                    }).ToList();

                return lista;
            }
            // Stores the value and notifies bindings; reads still go through the getter above.
            set
            {
                _ListaPrenotazioniRaggruppatePerCorsa = value;
                OnPropertyChanged("ListaPrenotazioniRaggruppatePerCorsa");
            }
        }

        /// <summary>
        /// Fires for changes to the membership of the collection built in the constructor; property
        /// changes inside an entry do not raise it.
        /// </summary>
        private void OnListaDatiCarrelloChanged(object sender, NotifyCollectionChangedEventArgs e)
        {
            TotaleCarrello = _ListaDatiCarrello.Sum(p => p.CostoTotale);
            // Example: 2 entries holding 3 Titoli in all give 212*2 + 30*3 = 514.
            AltezzaListViewDatiCarrello = (212 * _ListaDatiCarrello.Count) + (30 * _ListaDatiCarrello.Sum(p => p.Titoli.Count)); //ogni prenotazioneView carrello ??? alta 212 e la legenda titoli ??? 30
            // Raised although the reference is unchanged, so bindings re-read the list.
            OnPropertyChanged("ListaDatiCarrello");
        }

        public ObservableCollection<MyDatiCarrello> ListaDatiCarrello
        {
            get { return _ListaDatiCarrello; }
            // Every service method assigns its result here, so total and height follow each
            // replacement; notification happens on every assignment, even with the same instance.
            set
            {
                _ListaDatiCarrello = value;
                // An empty cart gives height 0.
                TotaleCarrello = _ListaDatiCarrello.Sum(p => p.CostoTotale);
                AltezzaListViewDatiCarrello = (212 * _ListaDatiCarrello.Count) + (30 * _ListaDatiCarrello.Sum(p => p.Titoli.Count)); //ogni prenotazioneView carrello ??? alta 212 e la legenda titoli ??? 30
                OnPropertyChanged("ListaDatiCarrello");
            }
        }

        public decimal? TotaleCarrello
        {
            get { return _TotaleCarrello; }
            set
            {
                if (_TotaleCarrello != value)
                {
                    _TotaleCarrello = value;
                    OnPropertyChanged("TotaleCarrello");
                }
            }
        }

        /// <summary>
        /// No equality check, so each assignment notifies the bound view.
        /// </summary>
        public int AltezzaListViewDatiCarrello
        {
            get { return _AltezzaListViewDatiCarrello; }
            set
            {
                _AltezzaListViewDatiCarrello = value;
                OnPropertyChanged("AltezzaListViewDatiCarrello");
            }
        }

        /// <summary>
        /// ApplicaCarnet takes the carnet code as its own argument and does not read this property.
        /// </summary>
        public SelectListItem CarnetSelezionato
        {
            get { return _CarnetSelezionato; }
            set
            {
                _CarnetSelezionato = value;
                OnPropertyChanged("CarnetSelezionato");
            }
        }


        //METODI PER CONTROLLI CROSS-ENTITY   
        public async Task<int> ControlloCorseBIS(MyCorsa corsa, DatiRicerca datiRicerca)
        {

            // Uses its own service instance, created with the global Username and Password and
            // disposed in finally; the service's integer is returned as it is and the cart is
            // untouched.
            ServiziBase oService = null;
            int risultato = 0;

            try
            {
                oService = new ServiziBase(VariabiliGlobali.Username, VariabiliGlobali.Password);
                risultato = await oService.ControlloCorseBIS(corsa, datiRicerca);
            }
            catch (Exception ex)
            {
                // Bare throw keeps the original stack trace for the caller.
                throw;
            }
            finally
            {
                //Libero la variabile dalle risorse usate
                oService.Dispose();
            }

            return risultato;

        }
        /// <summary>
        /// Returns true on success; any failure propagates as an exception, so callers never get
        /// false.
        /// </summary>
        public async Task<bool> AddCarrello(DatiRicerca datiRicerca, List<MyCorsa> elencoCorse)
        {
            ServiziBase oService = null;

            // Null for an empty cart, otherwise the first entry's Key; the service receives it
            // along with the current cart.
            string keyCarrelloPrenotazioniStessaData = null;

            try
            {

                oService = new ServiziBase(VariabiliGlobali.Username, VariabiliGlobali.Password);

                string piattaforma = Device.RuntimePlatform.ToString();
                // Joined as build-version, so build 42 and version 1.2 give "42-1.2".
                string versionApp = AppInfo.BuildString + "-" + AppInfo.VersionString;

                if (ListaDatiCarrello.Count > 0)
                    keyCarrelloPrenotazioniStessaData = ListaDatiCarrello[0].Key;

                // The returned collection replaces the cart, and the setter recomputes total and
                // height.
                ListaDatiCarrello = await oService.AddCarrello(datiRicerca, ListaDatiCarrello, elencoCorse, keyCarrelloPrenotazioniStessaData, piattaforma, versionApp);

                return true;
            }
            catch (Exception ex)
            {
                throw;
            }
            finally
            {
                //Libero la variabile dalle risorse usate
                oService.Dispose();
            }
        }
        /// <summary>
        /// The defaults let callers omit the payment type and billing data; AvantiDatiAcquisto
        /// always passes both from this instance.
        /// </summary>
        public async Task<bool> SalvaDatiAcquisto(ObservableCollection<MyDatiCarrello> oCarrello, MyPrenotato oPrenotato, string oTipologiaPagamento = "", MyRichiestaFatturazioneTitoli oDatiRichiestaFatturazione = null)
        {


            ServiziBase oService = null;

            bool proseguiSuSceltaPosti = false;

            try
            {

                oService = new ServiziBase(VariabiliGlobali.Username, VariabiliGlobali.Password);
                // The service gets the cart and booker passed in by the caller, not read from this
                // instance.
                ObservableCollection<MyDatiCarrello> listaModificata = await oService.SalvaDatiAcquisto(oCarrello, oPrenotato, oTipologiaPagamento, oDatiRichiestaFatturazione);

                // A null result leaves the cart as it was and yields false, which
                // AvantiDatiAcquisto answers with Pagamento instead of SceltaPosti.
                if (listaModificata != null)
                {
                    ListaDatiCarrello = listaModificata;

                    proseguiSuSceltaPosti = true;
                }

            }
            catch (Exception ex)
            {
                throw;
            }
            finally
            {
                //Libero la variabile dalle risorse usate
                oService.Dispose();
            }

            return proseguiSuSceltaPosti;
        }

        /// <summary>
        /// Returns the service's result string and, unlike the other cart calls, does not replace
        /// ListaDatiCarrello.
        /// </summary>
        public async Task<string> CompletaAcquisto(ObservableCollection<MyDatiCarrello> oCarrello, MyPrenotato oPrenotato, string oTipologiaPagamento = "", MyRichiestaFatturazioneTitoli oDatiRichiestaFatturazione = null)
        {
            ServiziBase oService = null;

            string esitoPagamento = "";

            try
            {

                oService = new ServiziBase(VariabiliGlobali.Username, VariabiliGlobali.Password);

                esitoPagamento = await oService.CompletaAcquisto(oCarrello, oPrenotato, oTipologiaPagamento, oDatiRichiestaFatturazione);
            }
            catch (Exception ex)
            {
                throw;
            }
            finally
            {
                //Libero la variabile dalle risorse usate
                oService.Dispose();
            }

            return esitoPagamento;
        }

        /// <summary>
        /// index goes to the service unchanged together with the whole cart; the returned cart
        /// replaces the current one.
        /// </summary>
        public async Task<bool> RemoveFromCarrello(int index)
        {
            ServiziBase oService = null;

            try
            {
                oService = new ServiziBase(VariabiliGlobali.Username, VariabiliGlobali.Password);

                ListaDatiCarrello = await oService.RemoveFromCarrello(index, ListaDatiCarrello);

                return true;
            }
            catch (Exception ex)
            {
                throw;
            }
            finally
            {
                //Libero la variabile dalle risorse usate
                oService.Dispose();
            }
        }

        /// <summary>
        /// Sends the whole current cart and takes back the service's version of it; true on
        /// success, an exception otherwise.
        /// </summary>
        public async Task<bool> RielaboraCarrello()
        {
            ServiziBase oService = null;

            try
            {
                oService = new ServiziBase(VariabiliGlobali.Username, VariabiliGlobali.Password);

                ListaDatiCarrello = await  oService.RielaboraCarrello(ListaDatiCarrello);

                return true;
            }
            catch (Exception ex)
            {
                throw;
            }
            finally
            {
                //Libero la variabile dalle risorse usate
                oService.Dispose();
            }
        }

        /// <summary>
        /// indexCarrello is a string here, unlike RemoveFromCarrello's int; code and index go to
        /// the service with the cart, whose result replaces ListaDatiCarrello.
        /// </summary>
        public async Task<bool> ApplicaCarnet(string codCarnet, string indexCarrello)
        {
            ServiziBase oService = null;

            try
            {              
                oService = new ServiziBase(VariabiliGlobali.Username, VariabiliGlobali.Password);

                ListaDatiCarrello = await oService.ApplicaCarnet(codCarnet, indexCarrello, ListaDatiCarrello);

                return true;
            }
            catch (Exception ex)
            {
                throw;
            }
            finally
            {
                //Libero la variabile dalle risorse usate
                oService.Dispose();
            }
        }

    }
}
