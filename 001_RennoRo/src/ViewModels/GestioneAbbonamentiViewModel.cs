using System.Collections.ObjectModel;
using System.Linq;
using System.Threading.Tasks;
using RennoRo.Base;
using RennoRo.Models;
using RennoRo.Services;

namespace RennoRo.ViewModels
{
    /// <summary>
    /// Buying or renewing a season ticket: the holder, stops, line and product chosen step by
    /// step, each choice reloading the options that follow it.
    /// </summary>
    public class GestioneAbbonamentiViewModel : BaseViewModel
    {
        private DatiAcquistoRinnovoAbbonamenti _DatiAcquistoRinnovo = new DatiAcquistoRinnovoAbbonamenti();
        private bool _CaricamentoDatiCompletato;

        /// <summary>
        /// The ids chosen and the options for each choice, as the service answers them.
        /// </summary>
        public DatiAcquistoRinnovoAbbonamenti DatiAcquistoRinnovo
        {
            get { return _DatiAcquistoRinnovo; }
            set
            {
                _DatiAcquistoRinnovo = value;
                OnPropertyChanged("DatiAcquistoRinnovo");
                OnPropertyChanged("Abbonato");
                OnPropertyChanged("NodoPartenza");
                OnPropertyChanged("NodoDestinazione");
                OnPropertyChanged("Linea");
                OnPropertyChanged("Titolo");
                OnPropertyChanged("AbilitaAcquistoRinnovoAbbonamento");
            }
        }

        public MyAbbonato Abbonato
        {
            get { return DatiAcquistoRinnovo.ListaAbbonati.FirstOrDefault(a => a.Id == DatiAcquistoRinnovo.IdAbbonato); }
        }

        public MyNodoTPL NodoPartenza
        {
            get { return DatiAcquistoRinnovo.ListaNodiPartenza.FirstOrDefault(n => n.Id == DatiAcquistoRinnovo.IdNodoPartenza); }
        }

        public MyNodoTPL NodoDestinazione
        {
            get { return DatiAcquistoRinnovo.ListaNodiDestinazione.FirstOrDefault(n => n.Id == DatiAcquistoRinnovo.IdNodoDestinazione); }
        }

        public MyLineaTPL Linea
        {
            get { return DatiAcquistoRinnovo.ListaLinee.FirstOrDefault(l => l.IdLinea == DatiAcquistoRinnovo.IdLinea); }
        }

        public MyTitoloTPL Titolo
        {
            get { return DatiAcquistoRinnovo.ListaTitoli.FirstOrDefault(t => t.Id == DatiAcquistoRinnovo.IdTitolo); }
        }

        public bool CaricamentoDatiCompletato
        {
            get { return _CaricamentoDatiCompletato; }
            set
            {
                _CaricamentoDatiCompletato = value;
                OnPropertyChanged("CaricamentoDatiCompletato");
            }
        }

        /// <summary>
        /// True once holder, stops, line, product and both dates are chosen.
        /// </summary>
        public bool AbilitaAcquistoRinnovoAbbonamento
        {
            get
            {
                var dati = DatiAcquistoRinnovo;
                return dati.IdAbbonato > 0 && dati.IdNodoPartenza > 0 && dati.IdNodoDestinazione > 0 && dati.IdLinea > 0 && dati.IdTitolo > 0
                    && !string.IsNullOrEmpty(dati.DataInizioValidita) && !string.IsNullOrEmpty(dati.DataFineValidita);
            }
        }

        /// <summary>
        /// Reloads the options for the ids chosen so far.
        /// </summary>
        public async Task CaricaDatiDiBase(bool wCaricaAbbonati, bool wCaricaNodiPartenza)
        {
            using (ServiziBase oService = new ServiziBase(VariabiliGlobali.Username, VariabiliGlobali.Password))
            {
                DatiAcquistoRinnovo = await oService.CaricaDatiAcquistoRinnovoAbbonamentiAsync(DatiAcquistoRinnovo,
                    VariabiliGlobali.MyPrenotatoViewModelGlobal.MyPrenotato.Id, wCaricaAbbonati, wCaricaNodiPartenza);
            }
            CaricamentoDatiCompletato = true;
        }

        /// <summary>
        /// Sets DataFineValidita for the product and the start date chosen.
        /// </summary>
        public async Task CalcolaFineValidita()
        {
            using (ServiziBase oService = new ServiziBase(VariabiliGlobali.Username, VariabiliGlobali.Password))
            {
                DatiAcquistoRinnovo.DataFineValidita = await oService.CalcolaFineValiditaAbbonamentoAsync(DatiAcquistoRinnovo.IdTitolo, DatiAcquistoRinnovo.DataInizioValidita);
            }
            OnPropertyChanged("AbilitaAcquistoRinnovoAbbonamento");
        }

        /// <summary>
        /// Adds the season ticket to the cart and answers the whole cart.
        /// </summary>
        public async Task<ObservableCollection<MyDatiCarrello>> AcquistaRinnovoAbbonamenti()
        {
            using (ServiziBase oService = new ServiziBase(VariabiliGlobali.Username, VariabiliGlobali.Password))
            {
                return await oService.AddCarrelloAbbonamentoAsync(DatiAcquistoRinnovo, VariabiliGlobali.CarrelloViewModelGlobal.ListaDatiCarrello);
            }
        }
    }
}
