/*
 * Holds the state of the timetable search: the chosen departure and arrival stops and their stop
 * lists. The two load methods only return their lists, so the caller stores them in the full
 * lists; the filter setters then rebuild the filtered lists through
 * RicercaViaggioViewModel.Filtra. Unlike the trip search, these setters refilter even when the
 * text has not changed. Arrivals are fetched for NodoPartenza.Id, so the departure must be chosen
 * first.
 */
using System.Collections.Generic;
using System.Linq;
using System.Threading.Tasks;
using RennoRo.Base;
using RennoRo.Models;
using RennoRo.Services;

namespace RennoRo.ViewModels
{
    /// <summary>
    /// The timetable search: departure and arrival stops, each kept as a full list plus a
    /// filtered list, and the timetable of the chosen pair.
    /// </summary>
    public class RicercaOrariViewModel : BaseViewModel
    {
        /// <summary>
        /// Start as empty nodes, not null, so NodoPartenza.Id can be read before a stop is picked.
        /// </summary>
        private MyNodo _NodoPartenza = new MyNodo();
        private MyNodo _NodoArrivo = new MyNodo();
        private List<MyNodo> _ListaNodiPartenzaFiltrata = new List<MyNodo>();
        private List<MyNodo> _ListaNodiArrivoFiltrata = new List<MyNodo>();
        private string _FiltroRicercaNodiPartenza;
        private string _FiltroRicercaNodiArrivo;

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

        /// <summary>
        /// Plain auto-properties with no change notification: assigning a full list does not
        /// rebuild the filtered list until a filter is set.
        /// </summary>
        public List<MyNodo> ListaNodiPartenzaCompleta { get; set; } = new List<MyNodo>();

        public List<MyNodo> ListaNodiArrivoCompleta { get; set; } = new List<MyNodo>();

        public List<MyNodo> ListaNodiPartenzaFiltrata
        {
            get { return _ListaNodiPartenzaFiltrata; }
            set
            {
                _ListaNodiPartenzaFiltrata = value;
                OnPropertyChanged("ListaNodiPartenzaFiltrata");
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

        public string FiltroRicercaNodiPartenza
        {
            get { return _FiltroRicercaNodiPartenza; }
            set
            {
                _FiltroRicercaNodiPartenza = value;
                OnPropertyChanged("FiltroRicercaNodiPartenza");
                // Filtra returns a new list; a null or empty filter gives a copy of every
                // departure stop.
                ListaNodiPartenzaFiltrata = RicercaViaggioViewModel.Filtra(ListaNodiPartenzaCompleta, value);
            }
        }

        public string FiltroRicercaNodiArrivo
        {
            get { return _FiltroRicercaNodiArrivo; }
            set
            {
                _FiltroRicercaNodiArrivo = value;
                OnPropertyChanged("FiltroRicercaNodiArrivo");
                ListaNodiArrivoFiltrata = RicercaViaggioViewModel.Filtra(ListaNodiArrivoCompleta, value);
            }
        }

        /// <summary>
        /// True when the configuration lists timetable links for at least one line.
        /// </summary>
        public bool VisualizzaAltriOrari
        {
            // Evaluated on every read; a null configuration or button list gives false, and each
            // button's listaLinee must be non-null. Nothing in this class raises a change for it.
            get { return VariabiliGlobali.ConfigurazioneApp?.listaPulsantiOrari?.Any(p => p.listaLinee.Count > 0) ?? false; }
        }

        public async Task<List<MyNodo>> RecuperaListaNodiPartenza()
        {
            using (ServiziBase oService = new ServiziBase(VariabiliGlobali.Username, VariabiliGlobali.Password))
            {
                return await oService.GetNodiPartenzaAsync();
            }
        }

        /// <summary>
        /// Reads NodoPartenza.Id; before a departure is picked this is the Id of the empty starting
        /// node.
        /// </summary>
        public async Task<List<MyNodo>> GetNodiArrivoByPartenza()
        {
            using (ServiziBase oService = new ServiziBase(VariabiliGlobali.Username, VariabiliGlobali.Password))
            {
                return await oService.GetNodiArrivoByPartenzaAsync(NodoPartenza.Id);
            }
        }
    }
}
