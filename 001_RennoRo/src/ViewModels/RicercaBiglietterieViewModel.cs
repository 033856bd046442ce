/*
 * Supports the ticket-office search: a caller loads the offices through RecuperaListaBiglietterie,
 * which only returns them, and stores the result in ListaBiglietterieCompleta. Each new value of
 * FiltroComuneBiglietterie then rebuilds ListaBiglietterieFiltrata from that full list, and the
 * page is notified of the change.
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
    /// The ticket offices, filtered on the town typed by the user.
    /// </summary>
    public class RicercaBiglietterieViewModel : BaseViewModel
    {
        private List<MyBiglietteria> _ListaBiglietterieFiltrata;
        private string _FiltroComuneBiglietterie;

        /// <summary>
        /// Setting this raises no change and does not refresh the filtered list; the filter has to
        /// be set again afterwards.
        /// </summary>
        public List<MyBiglietteria> ListaBiglietterieCompleta { get; set; }

        public List<MyBiglietteria> ListaBiglietterieFiltrata
        {
            get { return _ListaBiglietterieFiltrata; }
            set
            {
                _ListaBiglietterieFiltrata = value;
                OnPropertyChanged("ListaBiglietterieFiltrata");
            }
        }

        /// <summary>
        /// Keeps the offices whose town or name contains the text, in any case.
        /// </summary>
        public string FiltroComuneBiglietterie
        {
            get { return _FiltroComuneBiglietterie; }
            set
            {
                _FiltroComuneBiglietterie = value;
                OnPropertyChanged("FiltroComuneBiglietterie");
                // Before the full list is loaded, the typed text is stored but the filtered list
                // stays unchanged.
                if (ListaBiglietterieCompleta != null)
                {
                    // A null filter becomes "", which every string contains, so clearing the text
                    // lists every office; VisualizzazioneDescComune must be non-null, while a null
                    // Descrizione is treated as "".
                    string filtro = (value ?? "").ToLower();
                    ListaBiglietterieFiltrata = ListaBiglietterieCompleta.Where(b =>
                        b.VisualizzazioneDescComune.ToLower().Contains(filtro) || (b.Descrizione ?? "").ToLower().Contains(filtro)).ToList();
                }
            }
        }

        /// <summary>
        /// The list is returned, not stored; the caller assigns ListaBiglietterieCompleta.
        /// </summary>
        public async Task<List<MyBiglietteria>> RecuperaListaBiglietterie()
        {
            using (ServiziBase oService = new ServiziBase(VariabiliGlobali.Username, VariabiliGlobali.Password))
            {
                return await oService.GetBiglietterieAsync();
            }
        }
    }
}
