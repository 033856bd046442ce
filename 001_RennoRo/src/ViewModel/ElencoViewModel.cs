/*
 * Drives a generic single-choice list page. ConfiguraElenco turns a typed list into two-column
 * ElencoObject rows, with a title and headers chosen by a list-type string. FiltraLista narrows
 * those rows by a case-insensitive substring of the second column. SelezioneOggetto writes the
 * chosen id into the shared purchase/renewal data of the global subscription view model, clears
 * the fields that depend on it, reloads that model and leaves the page. The list-type string
 * stored by ConfiguraElenco is what SelezioneOggetto later switches on, so configuration must
 * happen before a selection is handled. Every row keeps its id as text in TestoColonna0, and the
 * selection converts it back to an int.
 */
using System;
using System.Collections.Generic;
using System.Collections.ObjectModel;
using System.Threading.Tasks;
using System.Linq;
using Acr.UserDialogs;
using RennoRo.Base;
using RennoRo.Models;
using RennoRo.Utility;
using Xamarin.Forms;

namespace RennoRo.ViewModel
{
    public class ElencoViewModel : BaseViewModel
    {
        /// <summary>
        /// Definisce il tipo di oggetti visualizzati dalla lista
        /// </summary>
        public string tipoOggettiElenco;

        // ==================================================
        // Proprietà
        // ==================================================
        #region Proprietà

        private string _TitoloElenco = "Seleziona";
        /// <summary>
        /// Shows "Seleziona" only until ConfiguraElenco replaces it with the title of the
        /// configured list type.
        /// </summary>
        public string TitoloElenco
        {
            get { return _TitoloElenco; }
            set { SetProperty(ref _TitoloElenco, value); }
        }

        /// <summary>
        /// The "Id" default is overwritten with "ID" by every configured case.
        /// </summary>
        private string _DescIntestazioneColonna0 = "Id";
        public string DescIntestazioneColonna0
        {
            get { return _DescIntestazioneColonna0; }
            set { SetProperty(ref _DescIntestazioneColonna0, value); }
        }

        private string _DescIntestazioneColonna1 = "Descrizione";
        public string DescIntestazioneColonna1
        {
            get { return _DescIntestazioneColonna1; }
            set { SetProperty(ref _DescIntestazioneColonna1, value); }
        }

        /// <summary>
        /// Nothing in this class changes this width after the 450 default.
        /// </summary>
        private double _LarghezzaColonna1 = 450;
        public double LarghezzaColonna1
        {
            get { return _LarghezzaColonna1; }
            set { SetProperty(ref _LarghezzaColonna1, value); }
        }

        /// <summary>
        /// Starts at 0 and becomes 45 once ConfiguraElenco runs any known case.
        /// </summary>
        private int _AltezzaRiga;
        public int AltezzaRiga
        {
            get { return _AltezzaRiga; }
            set { SetProperty(ref _AltezzaRiga, value); }
        }

        /// <summary>
        /// Full set of rows, rebuilt as a new collection on each ConfiguraElenco call and never
        /// filtered in place.
        /// </summary>
        private ObservableCollection<ElencoObject> _ListaOggetti;
        public ObservableCollection<ElencoObject> ListaOggetti
        {
            get { return _ListaOggetti; }
            set { SetProperty(ref _ListaOggetti, value); }
        }

        /// <summary>
        /// Either the very same instance as ListaOggetti (no filter) or a new collection holding a
        /// matching subset, so with no filter the two properties point at one object.
        /// </summary>
        private ObservableCollection<ElencoObject> _ListaOggettiFiltrata;
        public ObservableCollection<ElencoObject> ListaOggettiFiltrata
        {
            get { return _ListaOggettiFiltrata; }
            set { SetProperty(ref _ListaOggettiFiltrata, value); }
        }

        private string _FiltroRicerca;
        public string FiltroRicerca
        {
            get { return _FiltroRicerca; }
            set
            {
                // FiltraLista runs on every assignment, after the new value is stored, because it
                // reads FiltroRicerca.
                SetProperty(ref _FiltroRicerca, value);
                FiltraLista();
            }
        }

        #endregion Proprietà

        public ElencoViewModel()
        {
            Inizializza();
        }

        private void Inizializza()
        {
        }

        /// <summary>
        /// Configura l'elenco per la visualizzazione
        /// </summary>
        /// <typeparam name="T">il tipo di oggetto utilizzato</typeparam>
        /// <param name="tipoOggetti">tipo di dati contenuti</param>
        /// <param name="dati">la lista degli oggetti da visualizzare</param>
        public void ConfiguraElenco<T>(string tipoOggetti, List<T> dati)
        {
            // Stored before the switch, so an unknown type stays recorded even though the default
            // case throws, and a later SelezioneOggetto on it throws as well.
            tipoOggettiElenco = tipoOggetti;

            // Lower-casing makes the match case-insensitive, e.g. "NodiPartenza" reaches the
            // "nodipartenza" case; a null tipoOggetti throws here.
            switch(tipoOggettiElenco.ToLower())
            {
                case "abbonati":
                    AltezzaRiga = 45;
                    TitoloElenco = "Seleziona abbonato";
                    DescIntestazioneColonna0 = "ID";
                    DescIntestazioneColonna1 = "ABBONATO";

                    ListaOggetti = new ObservableCollection<ElencoObject>();

                    // Each element is cast with as, so dati must hold MyAbbonato items for this
                    // case; any other element becomes null and reading item.Id then throws.
                    foreach (object elemento in dati)
                    {
                        MyAbbonato item = elemento as MyAbbonato;

                        // Trim drops the joining space when a part is missing: a null surname and
                        // null name give " ", which becomes an empty string.
                        ElencoObject newObject = new ElencoObject()
                        {
                            TestoColonna0 = item.Id.ToString(),
                            TestoColonna1 = (item.Cognome + " " + item.Nome).Trim()
                        };

                        this.ListaOggetti.Add(newObject);
                    }

                    // Imposta la lista filtrata base
                    ListaOggettiFiltrata = ListaOggetti;

                    break;

                // Builds the same rows as the destination case from MyNodoTPL; only the title
                // differs here, and the distinction matters in SelezioneOggetto, which stores the
                // id into a different field.
                case "nodipartenza":
                    AltezzaRiga = 45;
                    TitoloElenco = "Seleziona partenza";
                    DescIntestazioneColonna0 = "ID";
                    DescIntestazioneColonna1 = "DESCRIZIONE";

                    ListaOggetti = new ObservableCollection<ElencoObject>();

                    foreach (object elemento in dati)
                    {
                        MyNodoTPL item = elemento as MyNodoTPL;

                        ElencoObject newObject = new ElencoObject()
                        {
                            TestoColonna0 = item.Id.ToString(),
                            TestoColonna1 = item.Descrizione
                        };

                        this.ListaOggetti.Add(newObject);
                    }

                    // Imposta la lista filtrata base
                    ListaOggettiFiltrata = ListaOggetti;

                    break;

                case "nodidestinazione":
                    AltezzaRiga = 45;
                    TitoloElenco = "Seleziona destinazione";
                    DescIntestazioneColonna0 = "ID";
                    DescIntestazioneColonna1 = "DESCRIZIONE";

                    ListaOggetti = new ObservableCollection<ElencoObject>();

                    foreach (object elemento in dati)
                    {
                        MyNodoTPL item = elemento as MyNodoTPL;

                        ElencoObject newObject = new ElencoObject()
                        {
                            TestoColonna0 = item.Id.ToString(),
                            TestoColonna1 = item.Descrizione
                        };

                        this.ListaOggetti.Add(newObject);
                    }

                    // Imposta la lista filtrata base
                    ListaOggettiFiltrata = ListaOggetti;

                    break;

                // Lines take their id from IdLinea rather than Id, and that text is what the
                // selection later converts back.
                case "linee":
                    AltezzaRiga = 45;
                    TitoloElenco = "Seleziona linea";
                    DescIntestazioneColonna0 = "ID";
                    DescIntestazioneColonna1 = "DESCRIZIONE";

                    ListaOggetti = new ObservableCollection<ElencoObject>();

                    foreach (object elemento in dati)
                    {
                        MyLineaTPL item = elemento as MyLineaTPL;

                        ElencoObject newObject = new ElencoObject()
                        {
                            TestoColonna0 = item.IdLinea.ToString(),
                            TestoColonna1 = item.Descrizione
                        };

                        this.ListaOggetti.Add(newObject);
                    }

                    // Imposta la lista filtrata base
                    ListaOggettiFiltrata = ListaOggetti;

                    break;

                // The second column shows DescrizionePrezzo, so the search filter also matches on
                // that text.
                case "titoli":
                    TitoloElenco = "Seleziona titolo di viaggio";
                    AltezzaRiga = 45;
                    DescIntestazioneColonna0 = "ID";
                    DescIntestazioneColonna1 = "DESCRIZIONE";

                    ListaOggetti = new ObservableCollection<ElencoObject>();

                    foreach (object elemento in dati)
                    {
                        MyTitoloTPL item = elemento as MyTitoloTPL;

                        ElencoObject newObject = new ElencoObject()
                        {
                            TestoColonna0 = item.Id.ToString(),
                            TestoColonna1 = item.DescrizionePrezzo
                        };

                        this.ListaOggetti.Add(newObject);
                    }

                    // Imposta la lista filtrata base
                    ListaOggettiFiltrata = ListaOggetti;

                    break;

                default:
                    // Reached for any type not listed above; no rows are built, and ListaOggetti
                    // keeps whatever an earlier configuration left.
                    throw new Exception("Elenco non configurato per selezione lista '" + this.tipoOggettiElenco + "'");
            }
        }

        /// <summary>
        /// Filtra la lista in base al contenuto del controllo "FiltroRicerca"
        /// </summary>
        public async void FiltraLista()
        {
            // Exceptions are turned into an alert instead of being rethrown; being async void, the
            // setter that calls this cannot await it or see failures.
            try
            {
                // Before ConfiguraElenco has run there are no rows, so a filter typed then changes
                // nothing.
                if (ListaOggetti != null)
                {
                    if (string.IsNullOrEmpty(FiltroRicerca))
                    {
                        // An empty or null filter restores the full list by reference, not a copy.
                        ListaOggettiFiltrata = ListaOggetti;
                    }
                    else
                    {
                        // Both sides are lower-cased with the current culture, so filter "RO"
                        // matches "Centro"; rows whose second column is null are always left out
                        // while a filter is set.
                        ListaOggettiFiltrata = new ObservableCollection<ElencoObject>(ListaOggetti.Where(x => x.TestoColonna1 != null && x.TestoColonna1.ToLower().Contains(FiltroRicerca.ToLower())));
                    }
                }
            }
            catch(Exception er)
            {
                // Shows the exception message after a fixed warning line.
                await UserDialogs.Instance.AlertAsync("Attenzione!\n" +
                                        er.Message);
            }
        }

        /// <summary>
        /// Seleziona l'oggetto dell'elenco
        /// </summary>
        /// <param name="oggettoElenco">id dell'oggetto</param>
        public async Task SelezioneOggetto(ElencoObject oggettoElenco)
        {
            // Nothing below sets this to false, so each handled case ends by leaving the page.
            bool chiudiElenco = true;

            // With no configured list type nothing is stored and the page stays open.
            if (tipoOggettiElenco != null)
            {
                switch (tipoOggettiElenco.ToLower())
                {
                    // Convert.ToInt32 turns the id text back into a number, e.g. "123" becomes
                    // 123; non-numeric text throws FormatException and the page stays open.
                    case "abbonati":
                        // Imposta l'abbonato in cui stiamo operando
                        VariabiliGlobali.GestioneAbbonamentiViewModelGlobal.DatiAcquistoRinnovo.IdAbbonato = Convert.ToInt32(oggettoElenco.TestoColonna0);
                        // Choosing a subscriber invalidates every later choice (card renewal, card
                        // progressive, departure, destination, line, title), so all are zeroed
                        // before the awaited reload, which is the only one in this switch asked to
                        // load subscribers.
                        VariabiliGlobali.GestioneAbbonamentiViewModelGlobal.DatiAcquistoRinnovo.IdRinnovoTessere = 0;
                        VariabiliGlobali.GestioneAbbonamentiViewModelGlobal.DatiAcquistoRinnovo.ProgressivoTessera = 0;
                        VariabiliGlobali.GestioneAbbonamentiViewModelGlobal.DatiAcquistoRinnovo.IdNodoPartenza = 0;
                        VariabiliGlobali.GestioneAbbonamentiViewModelGlobal.DatiAcquistoRinnovo.IdNodoDestinazione = 0;
                        VariabiliGlobali.GestioneAbbonamentiViewModelGlobal.DatiAcquistoRinnovo.IdLinea = 0;
                        VariabiliGlobali.GestioneAbbonamentiViewModelGlobal.DatiAcquistoRinnovo.IdTitolo = 0;

                        // Recupera i dati correlati all'abbonato selezionato
                        await VariabiliGlobali.GestioneAbbonamentiViewModelGlobal.CaricaDatiDiBase(wCaricaAbbonati: true, wCaricaNodiPartenza: false);

                        break;

                    // A new departure keeps the subscriber but zeroes destination, line and title,
                    // the choices that depend on it.
                    case "nodipartenza":
                        // Imposta il nodo di partenza in cui stiamo operando
                        VariabiliGlobali.GestioneAbbonamentiViewModelGlobal.DatiAcquistoRinnovo.IdNodoPartenza = Convert.ToInt32(oggettoElenco.TestoColonna0);
                        VariabiliGlobali.GestioneAbbonamentiViewModelGlobal.DatiAcquistoRinnovo.IdNodoDestinazione = 0;
                        VariabiliGlobali.GestioneAbbonamentiViewModelGlobal.DatiAcquistoRinnovo.IdLinea = 0;
                        VariabiliGlobali.GestioneAbbonamentiViewModelGlobal.DatiAcquistoRinnovo.IdTitolo = 0;

                        // Recupera i dati correlati all'abbonato selezionato
                        await VariabiliGlobali.GestioneAbbonamentiViewModelGlobal.CaricaDatiDiBase(wCaricaAbbonati: false, wCaricaNodiPartenza: false);

                        break;

                    // A new destination zeroes only line and title; subscriber and departure stay.
                    case "nodidestinazione":
                        // Imposta il nodo di destinazione in cui stiamo operando
                        VariabiliGlobali.GestioneAbbonamentiViewModelGlobal.DatiAcquistoRinnovo.IdNodoDestinazione = Convert.ToInt32(oggettoElenco.TestoColonna0);
                        VariabiliGlobali.GestioneAbbonamentiViewModelGlobal.DatiAcquistoRinnovo.IdLinea = 0;
                        VariabiliGlobali.GestioneAbbonamentiViewModelGlobal.DatiAcquistoRinnovo.IdTitolo = 0;

                        // Recupera i dati correlati all'abbonato selezionato
                        await VariabiliGlobali.GestioneAbbonamentiViewModelGlobal.CaricaDatiDiBase(wCaricaAbbonati: false, wCaricaNodiPartenza: false);

                        break;

                    // A new line zeroes only the title.
                    case "linee":
                        // Imposta la linea in cui stiamo operando
                        VariabiliGlobali.GestioneAbbonamentiViewModelGlobal.DatiAcquistoRinnovo.IdLinea = Convert.ToInt32(oggettoElenco.TestoColonna0);
                        VariabiliGlobali.GestioneAbbonamentiViewModelGlobal.DatiAcquistoRinnovo.IdTitolo = 0;

                        // Recupera i dati correlati all'abbonato selezionato
                        await VariabiliGlobali.GestioneAbbonamentiViewModelGlobal.CaricaDatiDiBase(wCaricaAbbonati: false, wCaricaNodiPartenza: false);

                        break;

                    // The title is the last step of the chain, so nothing is reset after storing
                    // it.
                    case "titoli":
                        // Imposta il titolo in cui stiamo operando
                        VariabiliGlobali.GestioneAbbonamentiViewModelGlobal.DatiAcquistoRinnovo.IdTitolo = Convert.ToInt32(oggettoElenco.TestoColonna0);

                        // Recupera i dati correlati all'abbonato selezionato
                        await VariabiliGlobali.GestioneAbbonamentiViewModelGlobal.CaricaDatiDiBase(wCaricaAbbonati: false, wCaricaNodiPartenza: false);

                        break;

                    default:
                        // Thrown before the page is left, so an unmatched list type keeps the list
                        // open and the caller receives the exception.
                        throw new Exception("Selezione oggetto elenco non configurato per lista '" + this.tipoOggettiElenco + "'");
                }

                // Chiude l'elenco
                if (chiudiElenco)
                    await Funzioni.UscitaNavigationPage(true);
            }
        }

        /// <summary>
        /// Uscita dalla videata dell'elenco
        /// </summary>
        public async Task UscitaElenco()
        {
            // The catch only rethrows, so any failure while leaving the page reaches the caller
            // unchanged.
            try
            {
                await Funzioni.UscitaNavigationPage(true);
            }
            catch
            {
                throw;
            }
        }
    }

    /// <summary>
    /// Oggetto dell'elenco
    /// </summary>
    public class ElencoObject : BaseModel
    {
        /// <summary>
        /// Rows start transparent until something assigns a colour.
        /// </summary>
        private Color _BackgroundColor = Color.Transparent;

        /// <summary>
        /// Holds the id as text; SelezioneOggetto parses it with Convert.ToInt32, so it must stay
        /// numeric. Unlike BackgroundColor, these auto-properties raise no change notification.
        /// </summary>
        public string TestoColonna0 { get; set; }

        public string TestoColonna1 { get; set;}

        public Color BackgroundColor
        {
            get { return _BackgroundColor;  }
            // Raises the change for every assignment, including one with the same colour.
            set
            {
                _BackgroundColor = value;
                OnPropertyChanged("BackgroundColor");
            }
        }
    }
}
