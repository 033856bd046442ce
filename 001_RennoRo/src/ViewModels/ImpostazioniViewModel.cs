using System.Collections.Generic;
using RennoRo.Base;
using RennoRo.Data;

namespace RennoRo.ViewModels
{
    /// <summary>
    /// The settings page: the notifications switch and the preferred line type, kept in the local
    /// database.
    /// </summary>
    public class ImpostazioniViewModel : BaseViewModel
    {
        private bool _RiceviNotifiche;
        private List<TableTipoLinea> _ListaTipoLinee;
        private TableTipoLinea _TipoLineaSelezionato;

        public ImpostazioniViewModel()
        {
            ListaTipoLinee = App.db.GetTipoLinee();
        }

        public bool RiceviNotifiche
        {
            get { return _RiceviNotifiche; }
            set
            {
                _RiceviNotifiche = value;
                OnPropertyChanged("RiceviNotifiche");
            }
        }

        public List<TableTipoLinea> ListaTipoLinee
        {
            get { return _ListaTipoLinee; }
            set
            {
                _ListaTipoLinee = value;
                OnPropertyChanged("ListaTipoLinee");
            }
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

        /// <summary>
        /// "tipolinea" makes the chosen line type the preferred one; the app has no notification
        /// service, so "notifiche" changes nothing.
        /// </summary>
        public void ApplicaModifiche(string sezione)
        {
            if (sezione.ToLower() == "tipolinea")
            {
                App.db.AggiornaLineaPreferita(TipoLineaSelezionato.ID);
                VariabiliGlobali.lineaPreferita = TipoLineaSelezionato;
            }
        }
    }
}
