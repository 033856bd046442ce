using System;
using System.Collections.ObjectModel;
using System.Collections.Generic;
using System.Linq;
using System.Globalization;
using RennoRo.Data;
using RennoRo.Models;
using RennoRo.Services;
using RennoRo.Utility;
using RennoRo.Base;
using System.Threading.Tasks;
using Acr.UserDialogs;
using Xamarin.Forms;

namespace RennoRo.ViewModels
{
    /// <summary>
    /// Holds the state of the carnet booking flow: stops, line, purchasable carnets, validity dates
    /// and the preferred line type. Departure stops, arrival stops and lines are each kept as a
    /// full list plus a filtered list.
    /// </summary>
    public class CarnetViaggiViewModel : BaseViewModel
    {
        public enum TipoViaggio { Andata, Ritorno }

        #region Proprietà

        private DateTime _fromDate;
        private bool _AndataERitorno;
        private TipoViaggio _Tipo;
        private List<DateTime> _ListaDatePrenotabiliAndata = new List<DateTime>();
        private List<MyTitolo> _ListaTitoliAcquistabili;
        /// <summary>
        /// The selected stop, line and fare start as empty objects, so reading their Id before any
        /// choice does not throw.
        /// </summary>
        private MyNodo _NodoPartenza = new MyNodo();
        private List<MyNodo> _ListaNodiPartenzaCompleta = new List<MyNodo>();
        private List<MyLinea> _ListaNodiLineeCarnetCompleta = new List<MyLinea>();
        private int _AltezzaListViewTitoliAcquistabili;
        private string _FiltroRicercaNodiPartenza;
        private string _FiltroRicercaNodiLineeCarnet;
        /// <summary>
        /// The filtered lists start null and get a value only from a fetch or a filter call.
        /// </summary>
        private List<MyNodo> _ListaNodiPartenzaFiltrata;
        private List<MyLinea> _ListaNodiLineeCarnetFiltrata;
        private MyNodo _NodoArrivo = new MyNodo();
        private MyLinea _NodoLinea = new MyLinea();
        private MyTitolo _Titolo = new MyTitolo();
        private string _FiltroRicercaNodiArrivo;
        private List<MyNodo> _ListaNodiArrivoCompleta = new List<MyNodo>();
        private List<MyNodo> _ListaNodiArrivoFiltrata;
        private List<TableTipoLinea> _ListaTipoLinee;
        private TableTipoLinea _TipoLineaSelezionato;
        private MyLinea _LineaSelezionata = new MyLinea();
        private string _DataInizioValidita;
        private string _DataFineValidita;

        /// <summary>
        /// Data di partenza
        /// </summary>
        public DateTime FromDate
        {
            get { return _fromDate; }
            set
            {
                // Unlike the other setters here, FromDate skips notification when the value is
                // unchanged.
                if (_fromDate == value)
                    return;
                _fromDate = value;
                OnPropertyChanged("FromDate");
            }
        }

        /// <summary>
        /// Andata / Ritorno
        /// </summary>
        public bool AndataERitorno
        {
            get { return _AndataERitorno; }
            set
            {
                _AndataERitorno = value;
                OnPropertyChanged("AndataERitorno");
            }
        }

        /// <summary>
        /// Andata / Ritorno
        /// </summary>
        public TipoViaggio Tipo
        {
            get { return _Tipo; }
            set
            {
                _Tipo = value;
                OnPropertyChanged("Tipo");
            }
        }

        /// <summary>
        /// Lista delle date prenotabili per andata
        /// </summary>
        public List<DateTime> ListaDatePrenotabiliAndata
        {
            get { return _ListaDatePrenotabiliAndata; }
            set
            {
                _ListaDatePrenotabiliAndata = value;
                OnPropertyChanged("ListaDatePrenotabiliAndata");
            }
        }

        /// <summary>
        /// Resetta la lista delle date andata
        /// </summary>
        public void ResetListaDateAndata()
        {
            // The list is cleared in place, so anyone holding it sees it empty. The explicit
            // notification is needed because the reference does not change and List<T> raises no
            // change events of its own.
            if (ListaDatePrenotabiliAndata != null)
            {
                ListaDatePrenotabiliAndata.Clear();
                OnPropertyChanged("ListaDatePrenotabiliAndata");
            }
        }

        /// <summary>
        /// Lista dei titoli disponibili per il carrello
        /// </summary>
        public List<MyTitolo> ListaTitoliAcquistabili
        {
            get { return _ListaTitoliAcquistabili; ; }
            set
            {
                // This is a reference comparison. Reassigning the same instance after editing it
                // neither notifies nor recomputes the height.
                if(_ListaTitoliAcquistabili != value)
                {
                    _ListaTitoliAcquistabili = value;
                    OnPropertyChanged("ListaTitoliAcquistabili");

                    // Definisce l'altezza della riga in base al contenuto
                    int altezzaBase = 70;
                    // Per-row height by platform is Android 72, iOS 75, UWP 60, and 70 for any
                    // other platform.
                    switch (Device.RuntimePlatform.ToLower())
                    {
                        case "android":
                            altezzaBase = 72;
                            break;

                        case "ios":
                            altezzaBase = 75;
                            break;

                        case "uwp":
                            altezzaBase = 60;
                            break;
                    }

                    // The total height is the row height times the count, e.g. 4 carnets on iOS
                    // give 300. A null list throws here, after the field is set and notification
                    // is raised.
                    AltezzaListViewTitoliAcquistabili = altezzaBase * _ListaTitoliAcquistabili.Count;
                }
            }
        }

        /// <summary>
        /// Lista fe linee del nodo corrente (nodo di partenza e nodo arrivo)
        /// </summary>
        public async Task<bool> RecuperaListalinee()
        {
            try
            {
                // Avvia servizio Web
                using (ServiziBase oService = new ServiziBase(VariabiliGlobali.Username, VariabiliGlobali.Password))
                {
                    // NodoPartenza and NodoArrivo must be set first. Full and filtered lists
                    // receive the same instance until the first filter replaces the filtered one
                    // with a copy. The method returns true on success; failures surface only as
                    // exceptions.
                    ListaNodiLineeCarnetFiltrata = ListaNodiLineeCarnetCompleta = await oService.RecuperaListaLineeAsync(NodoPartenza.Id, NodoArrivo.Id);
                }
            }
            catch
            {
                throw;
            }

            return true;
        }

        /// <summary>
        /// Altezza della ListView
        /// </summary>
        public int AltezzaListViewTitoliAcquistabili
        {
            get { return _AltezzaListViewTitoliAcquistabili; }
            set
            {
                _AltezzaListViewTitoliAcquistabili = value;
                OnPropertyChanged("AltezzaListViewTitoliAcquistabili");
            }
        }

        /// <summary>
        /// Nodo di partenza selezionato dall'utente
        /// </summary>
        public MyNodo NodoPartenza
        {
            get { return _NodoPartenza; }
            set
            {
                _NodoPartenza = value;
                OnPropertyChanged("NodoPartenza");
            }
        }

        /// <summary>
        /// Lista dei nodi di partenza disponibili
        /// </summary>
        public async Task<bool> RecuperaListaNodiPartenza()
        {
            try
            {
                // Avvia servizio Web
                using (ServiziBase oService = new ServiziBase(VariabiliGlobali.Username, VariabiliGlobali.Password))
                {
                    // Full and filtered lists share one instance after this fetch.
                    ListaNodiPartenzaFiltrata = ListaNodiPartenzaCompleta = await oService.GetNodiPartenzaAsync();
                }
            }
            catch
            {
                throw;
            }

            return true;
        }

        /// <summary>
        /// Lista dei carnet acquistabili
        /// </summary>
        public async Task<bool> RecuperaListaCarnetAcquistabili()
        {
            try
            {
                // Avvia servizio Web
                using (ServiziBase oService = new ServiziBase(VariabiliGlobali.Username, VariabiliGlobali.Password))
                {
                    // Recupera la data di partenza impostata in homepage
                    // La data è in formato "dd/mm/yyyy"
                    // A text that does not parse leaves today, not the minimum date.
                    DateTime dataPartenzaCarnet;
                    if (!System.DateTime.TryParseExact(this.DataInizioValidita, "dd/MM/yyyy", new CultureInfo("it-IT"), DateTimeStyles.None, out dataPartenzaCarnet))
                        dataPartenzaCarnet = System.DateTime.Now;

                    // The result depends on the departure, arrival and line ids and on
                    // DataInizioValidita read day first as dd/MM/yyyy. All of these must be set
                    // before calling.
                    ListaTitoliAcquistabili = await oService.RecuperaListaCarnetAcquistabiliAsync(NodoPartenza.Id, NodoArrivo.Id, NodoLinea.Id, dataPartenzaCarnet);
                }
            }
            catch
            {
                throw;
            }

            return true;
        }

        /// <summary>
        /// Filtro utente sui nodi di partenza
        /// </summary>
        public string FiltroRicercaNodiPartenza
        {
            get { return _FiltroRicercaNodiPartenza; ; }
            set
            {
                // The list is refiltered only when the text actually changes.
                if (_FiltroRicercaNodiPartenza != value)
                {
                    _FiltroRicercaNodiPartenza = value;
                    OnPropertyChanged("FiltroRicercaNodiPartenza");
                    FiltraNodiPartenza();
                }
            }
        }

        /// <summary>
        /// Filtro utente sui nodi delle linee carnet
        /// </summary>
        public string FiltroRicercaNodiLineeCarnet
        {
            get { return _FiltroRicercaNodiLineeCarnet; ; }
            set
            {
                if (_FiltroRicercaNodiLineeCarnet != value)
                {
                    _FiltroRicercaNodiLineeCarnet = value;
                    OnPropertyChanged("FiltroRicercaNodiLineeCarnet");
                    FiltraNodiLineeCarnet();
                }
            }
        }

        /// <summary>
        /// Lista completa delle partenze dei nodi ai quali si è allacciati
        /// </summary>
        public List<MyNodo> ListaNodiPartenzaCompleta
        {
            get { return _ListaNodiPartenzaCompleta; }
            set
            {
                if (_ListaNodiPartenzaCompleta != value)
                {
                    _ListaNodiPartenzaCompleta = value;
                    OnPropertyChanged("ListaNodiPartenzaCompleta");
                }
            }
        }

        /// <summary>
        /// Lista completa dei nodi delle linee Carnet
        /// </summary>
        public List<MyLinea> ListaNodiLineeCarnetCompleta
        {
            get { return _ListaNodiLineeCarnetCompleta; }
            set
            {
                if (_ListaNodiLineeCarnetCompleta != value)
                {
                    _ListaNodiLineeCarnetCompleta = value;
                    OnPropertyChanged("ListaNodiLineeCarnetCompleta");
                }
            }
        }

        /// <summary>
        /// Lista filtrata delle partenze dei nodi ai quali si è allacciati
        /// </summary>
        public List<MyNodo> ListaNodiPartenzaFiltrata
        {
            get { return _ListaNodiPartenzaFiltrata; }
            set
            {
                if (_ListaNodiPartenzaFiltrata != value)
                {
                    _ListaNodiPartenzaFiltrata = value;
                    OnPropertyChanged("ListaNodiPartenzaFiltrata");
                }
            }
        }

        /// <summary>
        /// Lista filtrata dei nodi delle linee Carnet
        /// </summary>
        public List<MyLinea> ListaNodiLineeCarnetFiltrata
        {
            get { return _ListaNodiLineeCarnetFiltrata; }
            set
            {
                if (_ListaNodiLineeCarnetFiltrata != value)
                {
                    _ListaNodiLineeCarnetFiltrata = value;
                    OnPropertyChanged("ListaNodiLineeCarnetFiltrata");
                }
            }
        }

        /// <summary>
        /// Filtra la lista nodi partenza in base al filtro ricerca
        /// </summary>
        private void FiltraNodiPartenza()
        {
            if (ListaNodiPartenzaCompleta != null)
            {
                if (string.IsNullOrEmpty(_FiltroRicercaNodiPartenza))
                {
                    // An empty filter yields a copy, so clearing the filtered list later leaves
                    // the full list intact.
                    this.ListaNodiPartenzaFiltrata = ListaNodiPartenzaCompleta.ToList();
                }
                else
                {
                    // This is a case-insensitive substring match on Descrizione. Every node needs
                    // a non-null Descrizione, or the filter throws NullReferenceException.
                    this.ListaNodiPartenzaFiltrata = ListaNodiPartenzaCompleta.Where(x => x.Descrizione.ToLower().Contains(_FiltroRicercaNodiPartenza.ToLower())).ToList();
                }
            }
        }

        /// <summary>
        /// Filtra la lista nodi delle linee in base al filtro ricerca
        /// </summary>
        private void FiltraNodiLineeCarnet()
        {
            if (ListaNodiLineeCarnetCompleta != null)
            {
                if (string.IsNullOrEmpty(_FiltroRicercaNodiLineeCarnet))
                {
                    this.ListaNodiLineeCarnetFiltrata = ListaNodiLineeCarnetCompleta.ToList();
                }
                else
                {
                    // Lines are matched on DescLinea, and every line needs it non-null.
                    this.ListaNodiLineeCarnetFiltrata = ListaNodiLineeCarnetCompleta.Where(x => x.DescLinea.ToLower().Contains(_FiltroRicercaNodiLineeCarnet.ToLower())).ToList();
                }
            }
        }

        /// <summary>
        /// Resetta la lista dei nodi di partenza
        /// </summary>
        public void ResettaListaNodiPartenza()
        {
            // Both lists are cleared in place. The filtered list must already exist from a fetch
            // or filter, or Clear throws NullReferenceException.
            ListaNodiPartenzaCompleta.Clear();
            ListaNodiPartenzaFiltrata.Clear();
            OnPropertyChanged("ListaNodiPartenzaFiltrata");
            OnPropertyChanged("ListaNodiPartenzaCompleta");
        }

        /// <summary>
        /// Resetta la lista dei nodi delle linee Carnet
        /// </summary>
        public void ResettaListaNodiLineeCarnet()
        {
            ListaNodiLineeCarnetCompleta.Clear();
            ListaNodiLineeCarnetFiltrata.Clear();
            OnPropertyChanged("ListaNodiLineeCarnetCompleta");
            OnPropertyChanged("ListaNodiLineeCarnetFiltrata");
        }

        /// <summary>
        /// Resetta la lista dei titoli acquistabili
        /// </summary>
        public void ResettaListaTitoliAcquistabili()
        {
            // Assigning a new list through the setter also recomputes
            // AltezzaListViewTitoliAcquistabili to 0.
            ListaTitoliAcquistabili = new List<MyTitolo>();
            OnPropertyChanged("ListaTitoliAcquistabili");
        }

        /// <summary>
        /// Nodo di Arrivo selezionato dall'utente
        /// </summary>
        public MyNodo NodoArrivo
        {
            get { return _NodoArrivo; }
            set
            { 
                _NodoArrivo = value;
                OnPropertyChanged("NodoArrivo");
            }
        }

        /// <summary>
        /// Linea selezionata dall'utente
        /// </summary>
        public MyLinea NodoLinea
        {
            get { return _NodoLinea; }
            set
            {
                _NodoLinea = value;
                OnPropertyChanged("NodoLinea");
            }
        }

        /// <summary>
        /// Titolo selezionato dall'utente
        /// </summary>
        public MyTitolo Titolo
        {
            get { return _Titolo; }
            set
            {
                _Titolo = value;
                OnPropertyChanged("Titolo");
            }
        }

        /// <summary>
        /// Lista dei nodi di arrivo disponibili
        /// </summary>
        public async Task<bool> GetNodiArrivoByPartenza()
        {
            try
            {
                // Avvia servizio Web
                using (ServiziBase oService = new ServiziBase(VariabiliGlobali.Username, VariabiliGlobali.Password))
                {
                    // Arrival stops depend on the current departure stop, so NodoPartenza must be
                    // chosen first.
                    ListaNodiArrivoFiltrata = ListaNodiArrivoCompleta = await oService.GetNodiArrivoByPartenzaAsync(NodoPartenza.Id);
                }
            }
            catch
            {
                throw;
            }

            return true;
        }

        /// <summary>
        /// Aggiunge la richiesta al carrello utente registrato
        /// </summary>
        public async Task<ObservableCollection<MyDatiCarrello>> AddCarrello()
        {
            try
            {
                // Esegue le operazioni con la gestione del loading
                using (UserDialogs.Instance.Loading("Attendi...", null, null, true))
                {
                    // Avvia servizio Web
                    using (ServiziBase oService = new ServiziBase(VariabiliGlobali.Username, VariabiliGlobali.Password))
                    {
                        return await oService.AddCarrelloCarnetAsync();
                    }
                }
            }
            catch
            {
                throw;
            }
        }


        /// <summary>
        /// Filtro utente sui nodi di Arrivo
        /// </summary>
        public string FiltroRicercaNodiArrivo
        {
            get { return _FiltroRicercaNodiArrivo; }
            set
            {
                if (_FiltroRicercaNodiArrivo != value)
                {
                    _FiltroRicercaNodiArrivo = value;
                    OnPropertyChanged("FiltroRicercaNodiArrivo");
                    FiltraNodiArrivo();
                }
            }
        }

        /// <summary>
        /// Lista completa degli arrivi dei nodi ai quali si è allacciati
        /// </summary>
        public List<MyNodo> ListaNodiArrivoCompleta
        {
            get { return _ListaNodiArrivoCompleta; }
            set
            {
                if (_ListaNodiArrivoCompleta != value)
                {
                    _ListaNodiArrivoCompleta = value;
                    OnPropertyChanged("ListaNodiArrivoCompleta");
                }
            }
        }

        /// <summary>
        /// Lista filtrata degli arrivi dei nodi ai quali si è allacciati
        /// </summary>
        public List<MyNodo> ListaNodiArrivoFiltrata
        {
            get { return _ListaNodiArrivoFiltrata; }
            set
            {
                if (_ListaNodiArrivoFiltrata != value)
                {
                    _ListaNodiArrivoFiltrata = value;
                    OnPropertyChanged("ListaNodiArrivoFiltrata");
                }
            }
        }

        /// <summary>
        /// Filtra la lista nodi arrivo in base al filtro ricerca
        /// </summary>
        private void FiltraNodiArrivo()
        {
            if (ListaNodiArrivoCompleta != null)
            {
                if (string.IsNullOrEmpty(_FiltroRicercaNodiArrivo))
                {
                    this.ListaNodiArrivoFiltrata = ListaNodiArrivoCompleta.ToList();
                }
                else
                {
                    this.ListaNodiArrivoFiltrata = ListaNodiArrivoCompleta.Where(x => x.Descrizione.ToLower().Contains(_FiltroRicercaNodiArrivo.ToLower())).ToList();
                }
            }
        }

        /// <summary>
        /// Resetta la lista dei nodi di arrivo
        /// </summary>
        public void ResettaListaNodiArrivo()
        {
            ListaNodiArrivoCompleta.Clear();
            ListaNodiArrivoFiltrata.Clear();
            OnPropertyChanged("ListaNodiArrivoFiltrata");
            OnPropertyChanged("ListaNodiArrivoCompleta");
        }

        /// <summary>
        /// Lista della linee tipizzate
        /// </summary>
        public List<TableTipoLinea> ListaTipoLinee
        {
            get { return _ListaTipoLinee; }
            set
            {
                _ListaTipoLinee = value;
                OnPropertyChanged("ListaTipoLinee");
            }
        }

        /// <summary>
        /// Tipo di linea selezionata
        /// </summary>
        public TableTipoLinea TipoLineaSelezionato
        {
            get { return _TipoLineaSelezionato; }
            set
            {
                _TipoLineaSelezionato = value;
                OnPropertyChanged("TipoLineaSelezionato");
            }
        }

        /// <summary>
        /// Applica delle modifiche alla videata delle preferenza utente
        /// </summary>
        /// <param name="sezione">sezione della videata in cui si stà operando</param>
        public void ApplicaModifiche(string sezione)
        {
            try
            {
                // The section name is compared case-insensitively, and only "tipolinea" has any
                // effect. TipoLineaSelezionato must be non-null. The database is updated before
                // the global value, so if the database call throws, the global keeps its old line.
                if(sezione.ToLower() == "tipolinea")
                {
                    // Aggiorna la linea preferita selezionata dall'utente in fase di registrazione
                    App.db.AggiornaLineaPreferita(TipoLineaSelezionato.ID);
                    // Aggiorna la linea della videata preferenze
                    VariabiliGlobali.lineaPreferita = TipoLineaSelezionato;
                }
            }
            catch
            {
                throw;
            }
        }

        /// <summary>
        /// Data di inizio validità del carnet
        /// </summary>
        public string DataInizioValidita
        {
            // The date is kept as text. RecuperaListaCarnetAcquistabili expects it as dd/MM/yyyy.
            get { return _DataInizioValidita; }
            set
            {
                _DataInizioValidita = value;
                OnPropertyChanged("DataInizioValidita");
            }
        }

        /// <summary>
        /// Data di fine validità del carnet
        /// </summary>
        public string DataFineValidita
        {
            get { return _DataFineValidita; }
            set
            {
                _DataFineValidita = value;
                OnPropertyChanged("DataFineValidita");
            }
        }

        public MyLinea LineaSelezionata
        {
            get { return _LineaSelezionata; }
            set
            {
                _LineaSelezionata = value;
                OnPropertyChanged("LineaSelezionata");
            }
        }

        #endregion Proprietà   

        /// <summary>
        /// Contruttore del viewmodel
        /// </summary>
        public CarnetViaggiViewModel(List<MyTitolo> listaTitoli = null)
        {
            // The constructor writes the field rather than the property, so no notification or
            // height calculation happens at construction. A null argument becomes an empty list.
            _ListaTitoliAcquistabili = listaTitoli ?? new List<MyTitolo>();

            // Per la data di partenza imposta la data di oggi
            FromDate = DateTime.Today;
        }
    }
}
