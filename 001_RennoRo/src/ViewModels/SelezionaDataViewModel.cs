/*
 * Drives a day, month and year picker limited to a list of bookable dates. Setting the month or
 * the year rebuilds the day list with colours that mark bookable days. Every change of day, month
 * or year recomputes the long formatted date and sets IsVisible to whether the chosen date is in
 * the list. The constructor needs a non-null list, which every later change searches, and it
 * preselects the first entry on or after the minimum date.
 */
using RennoRo.Base;
using RennoRo.Models;
using System;
using System.Collections.Generic;
using System.Collections.ObjectModel;
using System.Linq;

namespace RennoRo.ViewModels
{
    public class SelezionaDataViewModel : BaseViewModel
    {
        List<DateTime> _ListaDateSelezionabili;
        /// <summary>
        /// Replacing the list notifies, but the day colours and IsVisible are not refreshed until
        /// the next selection change.
        /// </summary>
        public List<DateTime> ListaDateSelezionabili
        {
            get { return _ListaDateSelezionabili; }
            set
            {
                _ListaDateSelezionabili = value;
                OnPropertyChanged("ListaDateSelezionabili");
            }
        }

        ObservableCollection<int> _ListaAnni;
        public ObservableCollection<int> ListaAnni
        {
            get { return _ListaAnni; }
            set
            {
                _ListaAnni = value;
                OnPropertyChanged("ListaAnni");
            }
        }

        ObservableCollection<string> _ListaMesi;
        public ObservableCollection<string> ListaMesi
        {
            get { return _ListaMesi; }
            set
            {
                _ListaMesi = value;
                OnPropertyChanged("ListaMesi");
            }
        }

        ObservableCollection<MyGiorno> _ListaGiorni;
        public ObservableCollection<MyGiorno> ListaGiorni
        {
            get { return _ListaGiorni; }
            set
            {
                _ListaGiorni = value;
                OnPropertyChanged("ListaGiorni");
            }
        }

        int _GiornoSelezionato;
        /// <summary>
        /// Setting the day only reformats the date and rechecks it. The day list is not rebuilt.
        /// </summary>
        public int GiornoSelezionato
        {
            get { return _GiornoSelezionato; }
            set
            {
                _GiornoSelezionato = value;
                OnPropertyChanged("GiornoSelezionato");
                SetDataFormattata();
            }
        }

        int _MeseSelezionato;
        /// <summary>
        /// Order matters here: the day list is rebuilt for the new month before SetDataFormattata
        /// clamps and checks the day.
        /// </summary>
        public int MeseSelezionato
        {
            get { return _MeseSelezionato; }
            set
            {
                _MeseSelezionato = value;
                OnPropertyChanged("MeseSelezionato");
                AggiornaListaGiorni();
                SetDataFormattata();
            }
        }

        int _AnnoSelezionato;
        public int AnnoSelezionato
        {
            get { return _AnnoSelezionato; }
            set
            {
                _AnnoSelezionato = value;
                OnPropertyChanged("AnnoSelezionato");
                AggiornaListaGiorni();
                SetDataFormattata();
            }
        }

        string _DataFormattata;
        public string DataFormattata
        {
            // The getter ignores the stored field and rebuilds the text from the three selections,
            // parsing the year/month/day string with the current culture. The setter only stores
            // the value and notifies.
            get
            {
                DateTime data = DateTime.Parse(AnnoSelezionato.ToString() + "/" + MeseSelezionato.ToString() + "/" + GiornoSelezionato.ToString());
                return data.ToString("D", System.Globalization.DateTimeFormatInfo.CurrentInfo);
            }
            set
            {
                _DataFormattata = value;
                OnPropertyChanged("DataFormattata");
            }
        }

        private void SetDataFormattata()
        {
            // If the day exceeds the new month's length, as with 31 after switching to April, it
            // resets to 1. That assignment re-enters this method through the setter and finishes
            // there before this call goes on.
            if (DateTime.DaysInMonth(AnnoSelezionato, MeseSelezionato) < GiornoSelezionato)
                GiornoSelezionato = 1;
            DateTime data = DateTime.Parse(AnnoSelezionato.ToString() + "/" + MeseSelezionato.ToString() + "/" + GiornoSelezionato.ToString());
            DataFormattata = data.ToString("D", System.Globalization.DateTimeFormatInfo.CurrentInfo);

            // IsVisible is cleared first and set true only on a match. The loop ends early by
            // moving i to the end.
            IsVisible = false;

            string dataPrenotazione = AnnoSelezionato.ToString() + "/" + MeseSelezionato.ToString() + "/" + GiornoSelezionato.ToString();
            for (int i = 0; i < _ListaDateSelezionabili.Count; i++)
            {
                // Both sides use the year/M/d form without leading zeros, with '/' whatever the
                // culture, so any time of day in list entries is ignored here.
                if (_ListaDateSelezionabili[i].ToString("yyyy/M/d", System.Globalization.CultureInfo.InvariantCulture) == dataPrenotazione)
                {
                    IsVisible = true;
                    i = _ListaDateSelezionabili.Count;
                }
            }
        }

        /// <summary>
        /// Clears and refills the existing collection in place, so a bound view sees the item
        /// changes. Contains compares full DateTime values, so only list entries at midnight mark
        /// their day as bookable.
        /// </summary>
        private void AggiornaListaGiorni()
        {
            _ListaGiorni.Clear();
            int giorniDelMese = DateTime.DaysInMonth(_AnnoSelezionato, _MeseSelezionato);
            for (int i = 1; i <= giorniDelMese; i++)
            {
                MyGiorno giorno = new MyGiorno();
                giorno.giorno = i;
                DateTime data = DateTime.Parse(_AnnoSelezionato.ToString() + "/" + _MeseSelezionato.ToString() + "/" + i.ToString());
                if (_ListaDateSelezionabili.Contains(data))
                {
                    giorno.coloreTesto = "#03A9F4";
                    giorno.prenotabile = true;
                }
                else
                {
                    giorno.coloreTesto = "#242424";
                    giorno.prenotabile = false;
                }
                _ListaGiorni.Add(giorno);
            }
        }

        /// <summary>
        /// The date list is kept by reference. Fields are assigned directly, bypassing the setters,
        /// and the day list is then built for the preselected month with its booking colours.
        /// </summary>
        public SelezionaDataViewModel(List<DateTime> listaDateSelezionabili, DateTime minDate)
        {
            _ListaDateSelezionabili = listaDateSelezionabili;

            #region Mesi
            _ListaMesi = new ObservableCollection<string>();
            _ListaMesi.Add("Gennaio");
            _ListaMesi.Add("Febbraio");
            _ListaMesi.Add("Marzo");
            _ListaMesi.Add("Aprile");
            _ListaMesi.Add("Maggio");
            _ListaMesi.Add("Giugno");
            _ListaMesi.Add("Luglio");
            _ListaMesi.Add("Agosto");
            _ListaMesi.Add("Settembre");
            _ListaMesi.Add("Ottobre");
            _ListaMesi.Add("Novembre");
            _ListaMesi.Add("Dicembre");
            #endregion
            #region Anni
            // In year Y, this lists Y-6 through Y+6, which is 13 years.
            _ListaAnni = new ObservableCollection<int>();
            DateTime dToday = DateTime.Now;
            DateTime dMenoSei = dToday.AddYears(-6);
            DateTime dPiuSei = dToday.AddYears(6);
            for (int i = dMenoSei.Year; i <= dPiuSei.Year; i++)
            {
                _ListaAnni.Add(i);
            }
            #endregion
            #region Giorni in base al mese e anno correnti
            // This list for the current month is a placeholder. AggiornaListaGiorni clears and
            // rebuilds it below.
            _ListaGiorni = new ObservableCollection<MyGiorno>();
            int giorniDelMese = DateTime.DaysInMonth(dToday.Year, dToday.Month);
            for (int i = 1; i <= giorniDelMese; i++)
            {
                MyGiorno giorno = new MyGiorno();
                giorno.giorno = i;
                _ListaGiorni.Add(giorno);
            }
            #endregion
            #region Preimposto la prima data prenotabile dal giorno minimo

            // With no entry on or after minDate, FirstOrDefault yields DateTime.MinValue, so the
            // selection becomes 1 January of year 1.
            var dataDaInserire = _ListaDateSelezionabili.FirstOrDefault(data => data >= minDate);
            _GiornoSelezionato = dataDaInserire.Day;
            _MeseSelezionato = dataDaInserire.Month;
            _AnnoSelezionato = dataDaInserire.Year;
            AggiornaListaGiorni();

            #endregion
        }
    }
}
