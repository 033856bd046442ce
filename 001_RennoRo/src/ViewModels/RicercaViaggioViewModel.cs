/*
 * Holds the state of the trip search and booking flow as the user moves through it. Each
 * Recupera/Get method opens its own ServiziBase with the VariabiliGlobali credentials, then either
 * stores the answer in a property, whose setter raises the change and may recompute a list height,
 * or returns it for the caller to store. The calls read earlier choices: arrivals need
 * NodoPartenza.Id, and dates and ticket types need both stop Ids. The static Filtra, which the
 * timetable search also uses, derives each filtered stop list from its full list. Choosing a
 * season ticket changes the return-leg visibility and the toolbar icon.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.Threading.Tasks;
using RennoRo.Base;
using RennoRo.Data;
using RennoRo.Models;
using RennoRo.Services;

namespace RennoRo.ViewModels
{
    /// <summary>
    /// Holds the state of the trip search and purchase flow: stops, dates, ticket types, the runs
    /// found for each leg and the season ticket chosen for the booking. Departure and arrival stops
    /// are each kept as a full list plus a filtered list.
    /// </summary>
    public class RicercaViaggioViewModel : BaseViewModel
    {
        #region Proprietà

        /// <summary>
        /// Start as empty objects, so Id and other member reads work before the user picks
        /// anything.
        /// </summary>
        private MyNodo _NodoPartenza = new MyNodo();
        private MyNodo _NodoArrivo = new MyNodo();
        private MyCorsa _CorsaAndata = new MyCorsa();
        private MyCorsa _CorsaRitorno = new MyCorsa();
        private bool _AndataERitorno;
        private bool _ModificaData;
        /// <summary>
        /// MaxValue means no limit until a caller sets the date the ticket types allow.
        /// </summary>
        private DateTime _MaxDataRitorno = DateTime.MaxValue;
        private List<MyTitolo> _ListaTitoliAcquistabili = new List<MyTitolo>();
        private int _AltezzaListViewTitoliAcquistabili;
        private List<DateTime> _ListaDatePrenotabiliAndata = new List<DateTime>();
        private List<DateTime> _ListaDatePrenotabiliRitorno = new List<DateTime>();
        private List<MyNodo> _ListaNodiPartenzaCompleta = new List<MyNodo>();
        private List<MyNodo> _ListaNodiPartenzaFiltrata = new List<MyNodo>();
        private List<MyNodo> _ListaNodiArrivoCompleta = new List<MyNodo>();
        private List<MyNodo> _ListaNodiArrivoFiltrata = new List<MyNodo>();
        private string _FiltroRicercaNodiPartenza;
        private string _FiltroRicercaNodiArrivo;
        private List<MyCorsa> _ListaCorseAndata = new List<MyCorsa>();
        private List<MyCorsa> _ListaCorseRitorno = new List<MyCorsa>();
        private List<MyCorsaCoincidenza> _ListaCorseCoincidenzeAndata = new List<MyCorsaCoincidenza>();
        private List<MyCorsaCoincidenza> _ListaCorseCoincidenzeRitorno = new List<MyCorsaCoincidenza>();
        private int _AltezzaListViewCorse;
        /// <summary>
        /// Null means no season ticket, which keeps the return leg visible and the plain icon.
        /// </summary>
        private MyDatiAbbonamento _AbbonamentoSelezionato;
        private List<MyDatiAbbonamento> _ListaAbbonamentiUtente = new List<MyDatiAbbonamento>();
        private TableTipoLinea _TipoLineaSelezionato;

        /// <summary>
        /// Altezza di una corsa nella lista; la pagina aggiunge lo spazio di cambi e avvisi
        /// </summary>
        private const int altezzaRigaCorsa = 170;

        /// <summary>
        /// With a null argument the setter does not run, so the list stays empty and
        /// AltezzaListViewTitoliAcquistabili stays 0; a given list goes through the setter and gets
        /// its height.
        /// </summary>
        public RicercaViaggioViewModel(List<MyTitolo> listaTitoli = null)
        {
            if (listaTitoli != null)
            {
                ListaTitoliAcquistabili = listaTitoli;
            }
        }

        public MyNodo NodoPartenza
        {
            get { return _NodoPartenza; }
            set
            {
                _NodoPartenza = value;
                OnPropertyChanged("NodoPartenza");
            }
        }

        public MyNodo NodoArrivo
        {
            get { return _NodoArrivo; }
            set
            {
                _NodoArrivo = value;
                OnPropertyChanged("NodoArrivo");
            }
        }

        public MyCorsa CorsaAndata
        {
            get { return _CorsaAndata; }
            set
            {
                _CorsaAndata = value;
                OnPropertyChanged("CorsaAndata");
            }
        }

        public MyCorsa CorsaRitorno
        {
            get { return _CorsaRitorno; }
            set
            {
                _CorsaRitorno = value;
                OnPropertyChanged("CorsaRitorno");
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
        /// The return leg can be chosen unless the booking uses a season ticket.
        /// </summary>
        public bool IsRitornoVisibile
        {
            get { return AbbonamentoSelezionato == null; }
        }

        /// <summary>
        /// True while the runs are listed to change the date of a booked trip.
        /// </summary>
        public bool ModificaData
        {
            get { return _ModificaData; }
            set
            {
                _ModificaData = value;
                OnPropertyChanged("ModificaData");
            }
        }

        /// <summary>
        /// Latest return date the chosen ticket types allow.
        /// </summary>
        public DateTime MaxDataRitorno
        {
            get { return _MaxDataRitorno; }
            set
            {
                _MaxDataRitorno = value;
                OnPropertyChanged("MaxDataRitorno");
            }
        }

        /// <summary>
        /// Lista dei titoli acquistabili
        /// </summary>
        public List<MyTitolo> ListaTitoliAcquistabili
        {
            get { return _ListaTitoliAcquistabili; }
            set
            {
                // A null value becomes an empty list, so the Count below never throws and the
                // height drops to 0.
                _ListaTitoliAcquistabili = value ?? new List<MyTitolo>();
                OnPropertyChanged("ListaTitoliAcquistabili");
                // A fixed 60 per row: three ticket types give a list 180 tall.
                AltezzaListViewTitoliAcquistabili = 60 * _ListaTitoliAcquistabili.Count;
            }
        }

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
        /// Lista delle date prenotabili per andata
        /// </summary>
        public List<DateTime> ListaDatePrenotabiliAndata
        {
            get { return _ListaDatePrenotabiliAndata; }
            set
            {
                // Both date setters replace null with an empty list, so bindings never receive
                // null.
                _ListaDatePrenotabiliAndata = value ?? new List<DateTime>();
                OnPropertyChanged("ListaDatePrenotabiliAndata");
            }
        }

        /// <summary>
        /// Lista delle date prenotabili per il ritorno
        /// </summary>
        public List<DateTime> ListaDatePrenotabiliRitorno
        {
            get { return _ListaDatePrenotabiliRitorno; }
            set
            {
                _ListaDatePrenotabiliRitorno = value ?? new List<DateTime>();
                OnPropertyChanged("ListaDatePrenotabiliRitorno");
            }
        }

        public List<MyNodo> ListaNodiPartenzaCompleta
        {
            get { return _ListaNodiPartenzaCompleta; }
            set
            {
                _ListaNodiPartenzaCompleta = value;
                OnPropertyChanged("ListaNodiPartenzaCompleta");
            }
        }

        public List<MyNodo> ListaNodiPartenzaFiltrata
        {
            get { return _ListaNodiPartenzaFiltrata; }
            set
            {
                _ListaNodiPartenzaFiltrata = value;
                OnPropertyChanged("ListaNodiPartenzaFiltrata");
            }
        }

        public List<MyNodo> ListaNodiArrivoCompleta
        {
            get { return _ListaNodiArrivoCompleta; }
            set
            {
                _ListaNodiArrivoCompleta = value;
                OnPropertyChanged("ListaNodiArrivoCompleta");
            }
        }

        public List<MyNodo> ListaNodiArrivoFiltrata
        {
            get { return _ListaNodiArrivoFiltrata; }
            set
            {
                _ListaNodiArrivoFiltrata = value;
                OnPropertyChanged("ListaNodiArrivoFiltrata");
            }
        }

        /// <summary>
        /// Filtro utente sui nodi di partenza
        /// </summary>
        public string FiltroRicercaNodiPartenza
        {
            get { return _FiltroRicercaNodiPartenza; }
            set
            {
                // The equality check skips refiltering when the same text is set again, which also
                // stops a repeated assignment from rebuilding the list.
                if (_FiltroRicercaNodiPartenza != value)
                {
                    _FiltroRicercaNodiPartenza = value;
                    OnPropertyChanged("FiltroRicercaNodiPartenza");
                    // Filters the full list held at this moment; a full list loaded later is
                    // filtered again by RecuperaListaNodiPartenza.
                    ListaNodiPartenzaFiltrata = Filtra(ListaNodiPartenzaCompleta, value);
                }
            }
        }

        /// <summary>
        /// Filtro utente sui nodi di arrivo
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
                    ListaNodiArrivoFiltrata = Filtra(ListaNodiArrivoCompleta, value);
                }
            }
        }

        public List<MyCorsa> ListaCorseAndata
        {
            get { return _ListaCorseAndata; }
            set
            {
                // Null becomes an empty list, which sets the height to 0.
                _ListaCorseAndata = value ?? new List<MyCorsa>();
                OnPropertyChanged("ListaCorseAndata");
                // Both run setters write the same AltezzaListViewCorse, so the last assignment
                // wins: four outbound runs give 680, and loading two return runs afterwards
                // changes it to 340.
                AltezzaListViewCorse = altezzaRigaCorsa * _ListaCorseAndata.Count;
            }
        }

        public List<MyCorsa> ListaCorseRitorno
        {
            get { return _ListaCorseRitorno; }
            set
            {
                _ListaCorseRitorno = value ?? new List<MyCorsa>();
                OnPropertyChanged("ListaCorseRitorno");
                AltezzaListViewCorse = altezzaRigaCorsa * _ListaCorseRitorno.Count;
            }
        }

        public List<MyCorsaCoincidenza> ListaCorseCoincidenzeAndata
        {
            get { return _ListaCorseCoincidenzeAndata; }
            set
            {
                _ListaCorseCoincidenzeAndata = value ?? new List<MyCorsaCoincidenza>();
                OnPropertyChanged("ListaCorseCoincidenzeAndata");
            }
        }

        public List<MyCorsaCoincidenza> ListaCorseCoincidenzeRitorno
        {
            get { return _ListaCorseCoincidenzeRitorno; }
            set
            {
                _ListaCorseCoincidenzeRitorno = value ?? new List<MyCorsaCoincidenza>();
                OnPropertyChanged("ListaCorseCoincidenzeRitorno");
            }
        }

        public int AltezzaListViewCorse
        {
            get { return _AltezzaListViewCorse; }
            set
            {
                _AltezzaListViewCorse = value;
                OnPropertyChanged("AltezzaListViewCorse");
            }
        }

        /// <summary>
        /// Abbonamento dell'utente con cui prenotare il viaggio
        /// </summary>
        public MyDatiAbbonamento AbbonamentoSelezionato
        {
            get { return _AbbonamentoSelezionato; }
            set
            {
                _AbbonamentoSelezionato = value;
                OnPropertyChanged("AbbonamentoSelezionato");
                // IsRitornoVisibile and IconaAbbonamento are computed from this field and have no
                // setters of their own, so their changes are raised here as well.
                OnPropertyChanged("IsRitornoVisibile");
                OnPropertyChanged("IconaAbbonamento");
            }
        }

        public List<MyDatiAbbonamento> ListaAbbonamentiUtente
        {
            get { return _ListaAbbonamentiUtente; }
            set
            {
                _ListaAbbonamentiUtente = value ?? new List<MyDatiAbbonamento>();
                OnPropertyChanged("ListaAbbonamentiUtente");
            }
        }

        /// <summary>
        /// The season-ticket toolbar icon: checked while a season ticket is in use.
        /// </summary>
        public string IconaAbbonamento
        {
            // With no season ticket the card icon is shown; with one, the check icon.
            get { return AbbonamentoSelezionato == null ? "tessera.png" : "icona_check.png"; }
        }

        public TableTipoLinea TipoLineaSelezionato
        {
            get { return _TipoLineaSelezionato; }
            set
            {
                _TipoLineaSelezionato = value;
                OnPropertyChanged("TipoLineaSelezionato");
            }
        }

        #endregion

        #region Metodi

        /// <summary>
        /// The stops whose name holds the filter, in any case; all of them for no filter.
        /// </summary>
        internal static List<MyNodo> Filtra(List<MyNodo> listaCompleta, string filtro)
        {
            // A full list that is still null gives an empty result rather than an exception.
            if (listaCompleta == null)
            {
                return new List<MyNodo>();
            }
            if (string.IsNullOrEmpty(filtro))
            {
                // ToList returns a copy, so the filtered list never shares its instance with the
                // full list.
                return listaCompleta.ToList();
            }
            // Both sides are lower-cased, so filter "PIA" matches "Piazza"; each node's
            // Descrizione must be non-null.
            return listaCompleta.Where(x => x.Descrizione.ToLower().Contains(filtro.ToLower())).ToList();
        }

        public void ResettaListaNodiPartenza()
        {
            // New empty lists instead of Clear, so each setter raises its change and the bound
            // views empty.
            ListaNodiPartenzaCompleta = new List<MyNodo>();
            ListaNodiPartenzaFiltrata = new List<MyNodo>();
        }

        public void ResettaListaNodiArrivo()
        {
            ListaNodiArrivoCompleta = new List<MyNodo>();
            ListaNodiArrivoFiltrata = new List<MyNodo>();
        }

        /// <summary>
        /// Clears the outbound runs and the list height; the chosen run and its date stay.
        /// </summary>
        public void ResetCorseAndata()
        {
            // Going through the setters drops AltezzaListViewCorse to 0 and raises each change.
            ListaCorseAndata = new List<MyCorsa>();
            ListaCorseCoincidenzeAndata = new List<MyCorsaCoincidenza>();
        }

        /// <summary>
        /// Clears the return runs and the list height; the chosen run and its date stay.
        /// </summary>
        public void ResetCorseRitorno()
        {
            ListaCorseRitorno = new List<MyCorsa>();
            ListaCorseCoincidenzeRitorno = new List<MyCorsaCoincidenza>();
        }

        /// <summary>
        /// Lista dei nodi di partenza disponibili
        /// </summary>
        public async Task RecuperaListaNodiPartenza()
        {
            using (ServiziBase oService = new ServiziBase(VariabiliGlobali.Username, VariabiliGlobali.Password))
            {
                ListaNodiPartenzaCompleta = await oService.GetNodiPartenzaAsync();
                // The filtered list is assigned directly, because the filter setter would skip
                // refiltering when its text has not changed; this way a filter typed before the
                // load still applies.
                ListaNodiPartenzaFiltrata = Filtra(ListaNodiPartenzaCompleta, FiltroRicercaNodiPartenza);
            }
        }

        /// <summary>
        /// Lista dei nodi raggiungibili dal nodo di partenza
        /// </summary>
        public async Task GetNodiArrivoByPartenza()
        {
            using (ServiziBase oService = new ServiziBase(VariabiliGlobali.Username, VariabiliGlobali.Password))
            {
                // Needs NodoPartenza set first; the current arrival filter is reapplied to the new
                // stops for the same reason as on departures.
                ListaNodiArrivoCompleta = await oService.GetNodiArrivoByPartenzaAsync(NodoPartenza.Id);
                ListaNodiArrivoFiltrata = Filtra(ListaNodiArrivoCompleta, FiltroRicercaNodiArrivo);
            }
        }

        public async Task RecuperaListaDatePrenotabiliAndata()
        {
            using (ServiziBase oService = new ServiziBase(VariabiliGlobali.Username, VariabiliGlobali.Password))
            {
                // Both stop Ids are read, so both stops must be chosen before the dates are asked
                // for.
                ListaDatePrenotabiliAndata = await oService.RecuperaListaDatePrenotabiliAndataAsync(NodoPartenza.Id, NodoArrivo.Id);
            }
        }

        public async Task RecuperaListaDatePrenotabiliRitorno()
        {
            using (ServiziBase oService = new ServiziBase(VariabiliGlobali.Username, VariabiliGlobali.Password))
            {
                // The return dates are requested from DateTime.Now, not from the chosen outbound
                // date.
                ListaDatePrenotabiliRitorno = await oService.RecuperaListaDatePrenotabiliRitornoAsync(NodoPartenza.Id, NodoArrivo.Id, DateTime.Now);
            }
        }

        /// <summary>
        /// Ticket types sold on the route; a return trip gets only those valid for the return.
        /// </summary>
        public async Task RecuperaListaTitoliAcquistabili()
        {
            using (ServiziBase oService = new ServiziBase(VariabiliGlobali.Username, VariabiliGlobali.Password))
            {
                // AndataERitorno is sent as it stands, so it must be set before this call; the
                // setter then recomputes the list height.
                ListaTitoliAcquistabili = await oService.RecuperaListaTitoliAcquistabiliAsync(NodoPartenza.Id, NodoArrivo.Id, AndataERitorno);
            }
        }

        /// <summary>
        /// [0] the message for a return date past the limit, [1] the latest return date allowed.
        /// </summary>
        public async Task<List<string>> CheckMaxDataRitornoAsync(DatiRicerca datiRicerca)
        {
            using (ServiziBase oService = new ServiziBase(VariabiliGlobali.Username, VariabiliGlobali.Password))
            {
                // Only returns the two strings; MaxDataRitorno is not set here, and any parsing of
                // item [1] is left to the caller.
                return await oService.CheckMaxDataRitornoAsync(datiRicerca);
            }
        }

        /// <summary>
        /// The runs of the search's day; for the return leg, those that fit the chosen outbound run.
        /// </summary>
        public async Task<MyDatiCorse> RecuperaListaCorse(DatiRicerca datiRicerca, MyCorsa corsaAndata = null)
        {
            using (ServiziBase oService = new ServiziBase(VariabiliGlobali.Username, VariabiliGlobali.Password))
            {
                // Passing no corsaAndata asks for outbound runs; the result is returned, and the
                // caller fills ListaCorseAndata, ListaCorseRitorno and their connection lists.
                return await oService.RecuperaListaCorseAsync(datiRicerca, corsaAndata);
            }
        }

        /// <summary>
        /// The logged-in customer's season tickets that can be used to book a trip.
        /// </summary>
        public async Task RecuperaListaAbbonamentiUtente()
        {
            using (ServiziBase oService = new ServiziBase(VariabiliGlobali.Username, VariabiliGlobali.Password))
            {
                // Reads the customer Id from the global session view model, which must exist;
                // after a logout its MyPrenotato is an empty object.
                ListaAbbonamentiUtente = await oService.GetAbbonamentiUtenteAsync(VariabiliGlobali.MyPrenotatoViewModelGlobal.MyPrenotato.Id);
            }
        }

        public void ApplicaModifiche(string sezione)
        {
            // Only the section "tipolinea", in any case, with a chosen line type does anything;
            // any other section is ignored, and sezione must be non-null.
            if (sezione.ToLower() == "tipolinea" && TipoLineaSelezionato != null)
            {
                // The choice is saved to the local database first, and then the global preferred
                // line is updated to the same object.
                App.db.AggiornaLineaPreferita(TipoLineaSelezionato.ID);
                VariabiliGlobali.lineaPreferita = TipoLineaSelezionato;
            }
        }

        #endregion
    }
}
