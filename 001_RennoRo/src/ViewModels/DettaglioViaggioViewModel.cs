/*
 * Backs the booking detail page: holds the booking and its cost, fetches the reprint page for it
 * through the service, and runs a countdown to the end of its validity. Device.StartTimer calls
 * OnTimerTick every 100 ms, and each tick reformats FormatCountDownScadenza. The timer ends once
 * _stopCountDown is true, which unpaid or expired bookings set themselves. StoppaCountDown and
 * AvviaCountDown toggle that flag, and restarting creates a new timer.
 */
using RennoRo.Base;
using RennoRo.Models;
using RennoRo.Services;
using RennoRo.View;
using Rg.Plugins.Popup.Services;
using System;
using System.Threading.Tasks;
using Xamarin.Forms;
using Newtonsoft.Json.Linq;
using ZXing;
using ZXing.Net.Mobile.Forms;
using Plugin.Connectivity;
using Acr.UserDialogs;

namespace RennoRo.ViewModels
{
    public class DettaglioViaggioViewModel : BaseViewModel
    {
        /// <summary>
        /// Initialised so Prenotazione is not null before a booking is assigned.
        /// </summary>
        private MyPrenotazione _Prenotazione = new MyPrenotazione();
        private double _CostoTotale;

        private bool _stopCountDown;
        public string _FormatCountDownScadenza;

        public DettaglioViaggioViewModel()
        {
        }

        public MyPrenotazione Prenotazione
        {
            get { return _Prenotazione; }
            set
            {
                _Prenotazione = value;
                OnPropertyChanged("Prenotazione");
            }
        }

        public double CostoTotale
        {
            get { return _CostoTotale; }
            set
            {
                _CostoTotale = value;
                OnPropertyChanged("CostoTotale");
            }
        }

        public async Task<string> RecuperaPaginaRistampaViaggio()
        {
            ServiziBase oService = null;

            try
            {
                oService = new ServiziBase(VariabiliGlobali.Username, VariabiliGlobali.Password);
 
                // Identifies the booking by IdCriptato; the service instance is disposed in
                // finally.
                return await oService.GetPaginaRistampaViaggio(Prenotazione.IdCriptato);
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

        #region Countdown
        public void AvviaTimer() //avvia il countdown scadenza corsa
        {
            // Runs until a tick sees _stopCountDown true; after a stop, AvviaCountDown starts it
            // again.
            Device.StartTimer(TimeSpan.FromMilliseconds(100), OnTimerTick);
        }

        /// <summary>
        /// Device.StartTimer repeats while the callback returns true, so setting StopCountDown ends
        /// the timer on its next tick.
        /// </summary>
        private bool OnTimerTick()
        {
            SetFormatCountDownScadenza();
            return !_stopCountDown;
        }

        public bool StopCountDown
        {
            get { return _stopCountDown; }
            set
            {
                _stopCountDown = value;
                // IsVisible follows the flag: true when stopped, false while running.
                IsVisible = _stopCountDown;
                OnPropertyChanged("StopCountDown");
            }
        }

        //ferma la visualizzazione del countdown
        public void StoppaCountDown()
        {
            if (StopCountDown == false)
            {
                StopCountDown = true;
            }
        }

        //Riavvia il countdown
        public void AvviaCountDown()
        {
            // Restarts only when stopped, so a running countdown gets no second timer from this
            // call.
            if (StopCountDown == true)
            {
                StopCountDown = false;
                Device.StartTimer(TimeSpan.FromMilliseconds(100), OnTimerTick);
            }
        }

        public string FormatCountDownScadenza
        {
            get { return _FormatCountDownScadenza; }
            set
            {
                _FormatCountDownScadenza = value;
                OnPropertyChanged("FormatCountDownScadenza");
            }
        }

        private void SetFormatCountDownScadenza()  //avvia il countdown scadenza corsa
        {
            DateTime now = DateTime.Now;

            // Unpaid bookings ("N") show nothing and stop the timer.
            if (Prenotazione.FlgPagata == "N")
            {
                FormatCountDownScadenza = "";
                StopCountDown = true;
                return;
            }
            else if (Prenotazione.DataInizioVal.Add(Prenotazione.OraPartenza) > now)
            {
                // Start is DataInizioVal plus OraPartenza; before it the timer keeps running, so
                // the text switches to the countdown once the start passes.
                FormatCountDownScadenza = "Prenotazione non ancora valida";
                IsVisible = true;
                return;
            }
            else if (now > Prenotazione.DataFineVal.Value.Add(Prenotazione.OraArrivo))
            {
                // End is DataFineVal plus OraArrivo; past it the message stays and the timer
                // stops.
                FormatCountDownScadenza = "Prenotazione scaduta";
                StopCountDown = true;
                return;
            }

            // Set false while the countdown runs, matching StopCountDown's running state.
            IsVisible = false;

            // Positive here, because the expired case returned above.
            TimeSpan countDown = Prenotazione.DataFineVal.Value.Add(Prenotazione.OraArrivo) - now;


            // Example: 1 day 2 h 3 m 4 s left gives "1g 02h 03m 04s"; 5 h 7 m 9 s left gives "05h
            // 07m 09s".
            if (countDown > TimeSpan.FromHours(24))
            {
                FormatCountDownScadenza = countDown.ToString(@"%d") + "g " + countDown.ToString(@"hh") + "h " + countDown.ToString(@"mm") + "m " + countDown.ToString(@"ss") + "s";
            }
            else
            {
                FormatCountDownScadenza = countDown.ToString(@"hh") + "h " + countDown.ToString(@"mm") + "m " + countDown.ToString(@"ss") + "s";
            }
        }

        #endregion

    }
}
