/*
 * Keeps the customer's session for the pages bound to it: the login fields, the logged-in
 * customer, a second customer object for profile edits, and the trip history with the filter
 * values sent to the service. Every service call opens its own ServiziBase with the app-wide
 * VariabiliGlobali credentials inside a using block, so the connection is disposed even when the
 * call throws. Login stores the answer in MyPrenotato and then derives FormatName and
 * FormatIniziali from it. The delete, reset and history calls read MyPrenotato and the profile
 * update sends MyPrenotatoModifica, so those objects must be filled before the calls. Logout
 * clears the session data and sets IsVisible back to true, as the constructor does.
 */
using System;
using System.Collections.Generic;
using System.Threading.Tasks;
using Acr.UserDialogs;
using RennoRo.Base;
using RennoRo.Models;
using RennoRo.Services;

namespace RennoRo.ViewModels
{
    /// <summary>
    /// The customer's session: login data, the customer, the copy the profile page edits and the
    /// trip history with its filters. IsVisible is true while nobody is logged in.
    /// </summary>
    public class MyPrenotatoViewModel : BaseViewModel
    {
        #region Proprietà

        /// <summary>
        /// Bound to the login form and sent unchanged by Login; Logout always clears Psw but keeps
        /// Email when Ricordami is true.
        /// </summary>
        private string _Email;
        private string _Psw;
        /// <summary>
        /// Read here only by Logout, to decide whether Email survives the logout.
        /// </summary>
        private bool _Ricordami;
        /// <summary>
        /// Starts as an empty object rather than null, so bindings and reads such as MyPrenotato.Id
        /// or MyPrenotato.Nome work before any login.
        /// </summary>
        private MyPrenotato _MyPrenotato = new MyPrenotato();
        /// <summary>
        /// A separate object from _MyPrenotato: ModificaProfilo sends this one, and nothing here
        /// copies it into MyPrenotato afterwards.
        /// </summary>
        private MyPrenotato _MyPrenotatoModifica = new MyPrenotato();
        private bool _ModificaProfiloAbilitato;
        private bool _VisualizzaLabelTextBox;
        private bool _VisualizzaPromoAttiveInAreautente;
        private bool _AbilitaAcquistoTPL;
        private bool _AbilitaAcquistoCARNET;
        private string _FormatName;
        private string _FormatIniziali;
        private List<MyPrenotazione> _ListaStoricoPrenotazioniDaVisualizzare;
        private bool _IsVisibleListStoricoPrenotazioni;
        private DateTime _DataRicercaViaggiDa = DateTime.MinValue;
        private DateTime _DataRicercaViaggiA = DateTime.MinValue;
        private int _OrdinamentoRicerca;
        private string _InfoFiltroRiepilogoViaggi;

        public MyPrenotatoViewModel()
        {
            // Starts in the logged-out state; Logout sets the same value again.
            IsVisible = true;
        }

        public string Email
        {
            get { return _Email; }
            set
            {
                _Email = value;
                OnPropertyChanged("Email");
            }
        }

        public string Psw
        {
            get { return _Psw; }
            set
            {
                _Psw = value;
                OnPropertyChanged("Psw");
            }
        }

        public bool Ricordami
        {
            get { return _Ricordami; }
            set
            {
                _Ricordami = value;
                OnPropertyChanged("Ricordami");
            }
        }

        /// <summary>
        /// The logged-in customer; an empty one while nobody is logged in.
        /// </summary>
        public MyPrenotato MyPrenotato
        {
            get { return _MyPrenotato; }
            set
            {
                _MyPrenotato = value;
                OnPropertyChanged("MyPrenotato");
            }
        }

        /// <summary>
        /// The copy of the customer the profile page edits.
        /// </summary>
        public MyPrenotato MyPrenotatoModifica
        {
            get { return _MyPrenotatoModifica; }
            set
            {
                _MyPrenotatoModifica = value;
                OnPropertyChanged("MyPrenotatoModifica");
            }
        }

        public bool ModificaProfiloAbilitato
        {
            get { return _ModificaProfiloAbilitato; }
            set
            {
                _ModificaProfiloAbilitato = value;
                OnPropertyChanged("ModificaProfiloAbilitato");
            }
        }

        public bool VisualizzaLabelTextBox
        {
            get { return _VisualizzaLabelTextBox; }
            set
            {
                _VisualizzaLabelTextBox = value;
                OnPropertyChanged("VisualizzaLabelTextBox");
            }
        }

        public bool VisualizzaPromoAttiveInAreautente
        {
            get { return _VisualizzaPromoAttiveInAreautente; }
            set
            {
                _VisualizzaPromoAttiveInAreautente = value;
                OnPropertyChanged("VisualizzaPromoAttiveInAreautente");
            }
        }

        public bool AbilitaAcquistoTPL
        {
            get { return _AbilitaAcquistoTPL; }
            set
            {
                _AbilitaAcquistoTPL = value;
                OnPropertyChanged("AbilitaAcquistoTPL");
            }
        }

        public bool AbilitaAcquistoCARNET
        {
            get { return _AbilitaAcquistoCARNET; }
            set
            {
                _AbilitaAcquistoCARNET = value;
                OnPropertyChanged("AbilitaAcquistoCARNET");
            }
        }

        /// <summary>
        /// "Nome Cognome" of the logged-in customer.
        /// </summary>
        public string FormatName
        {
            get { return _FormatName; }
            set
            {
                _FormatName = value;
                OnPropertyChanged("FormatName");
            }
        }

        /// <summary>
        /// The initials of Nome and Cognome.
        /// </summary>
        public string FormatIniziali
        {
            get { return _FormatIniziali; }
            set
            {
                _FormatIniziali = value;
                OnPropertyChanged("FormatIniziali");
            }
        }

        /// <summary>
        /// Every row of the history, connections and returns included.
        /// </summary>
        public List<MyPrenotazione> ListaStoricoPrenotazioni { get; set; } = new List<MyPrenotazione>();

        /// <summary>
        /// The rows the history page lists.
        /// </summary>
        public List<MyPrenotazione> ListaStoricoPrenotazioniDaVisualizzare
        {
            get { return _ListaStoricoPrenotazioniDaVisualizzare; }
            set
            {
                _ListaStoricoPrenotazioniDaVisualizzare = value;
                OnPropertyChanged("ListaStoricoPrenotazioniDaVisualizzare");
            }
        }

        public bool IsVisibleListStoricoPrenotazioni
        {
            get { return _IsVisibleListStoricoPrenotazioni; }
            set
            {
                _IsVisibleListStoricoPrenotazioni = value;
                OnPropertyChanged("IsVisibleListStoricoPrenotazioni");
            }
        }

        /// <summary>
        /// From and to dates of the history filter; DateTime.MinValue is no limit.
        /// </summary>
        public DateTime DataRicercaViaggiDa
        {
            get { return _DataRicercaViaggiDa; }
            set
            {
                _DataRicercaViaggiDa = value;
                OnPropertyChanged("DataRicercaViaggiDa");
            }
        }

        public DateTime DataRicercaViaggiA
        {
            get { return _DataRicercaViaggiA; }
            set
            {
                _DataRicercaViaggiA = value;
                OnPropertyChanged("DataRicercaViaggiA");
            }
        }

        /// <summary>
        /// 0 by booking time, 1 by travel date.
        /// </summary>
        public int OrdinamentoRicerca
        {
            get { return _OrdinamentoRicerca; }
            set
            {
                _OrdinamentoRicerca = value;
                OnPropertyChanged("OrdinamentoRicerca");
            }
        }

        /// <summary>
        /// Promotion the history is filtered on; 0 is none.
        /// </summary>
        public int FiltroPromozione { get; set; }

        public string InfoFiltroRiepilogoViaggi
        {
            get { return _InfoFiltroRiepilogoViaggi; }
            set
            {
                _InfoFiltroRiepilogoViaggi = value;
                OnPropertyChanged("InfoFiltroRiepilogoViaggi");
            }
        }

        #endregion

        #region Metodi

        /// <summary>
        /// Concatenation turns a null part into an empty string and Trim drops the leftover space:
        /// Nome "anna" with Cognome null gives "anna " and then "anna"; both null give "".
        /// </summary>
        public void SetFormatName()
        {
            FormatName = (MyPrenotato.Nome + " " + MyPrenotato.Cognome).Trim();
        }

        /// <summary>
        /// Takes the first non-blank character of each part and upper-cases the pair: Nome " maria"
        /// and Cognome "rossi" give "m" + "r", then "MR"; a missing Cognome leaves just "M".
        /// </summary>
        public void SetFormatIniziali()
        {
            FormatIniziali = (Iniziale(MyPrenotato.Nome) + Iniziale(MyPrenotato.Cognome)).ToUpper();
        }

        /// <summary>
        /// Blank or null text returns "" before Substring runs, so Substring(0, 1) only ever sees a
        /// string of at least one character; Trim first skips any leading spaces.
        /// </summary>
        private static string Iniziale(string testo)
        {
            return string.IsNullOrWhiteSpace(testo) ? "" : testo.Trim().Substring(0, 1);
        }

        /// <summary>
        /// Checks Email and Psw with the service and answers the customer; a refusal is thrown
        /// with the service's message.
        /// </summary>
        public async Task<MyPrenotato> Login()
        {
            // If LoginAsync throws, the service is still disposed and the lines below never run,
            // so MyPrenotato and the formatted name keep their previous values.
            using (ServiziBase oService = new ServiziBase(VariabiliGlobali.Username, VariabiliGlobali.Password))
            {
                MyPrenotato prenotato = await oService.LoginAsync(Email, Psw);
                MyPrenotato = prenotato;
                // Both formatters read MyPrenotato, so they must run after the assignment above or
                // they would show the previous customer.
                SetFormatName();
                SetFormatIniziali();
                return prenotato;
            }
        }

        public async Task<EsitoRegistrazione> Registrazione()
        {
            // Sends MyPrenotato itself, so the registration page fills that object before calling;
            // the outcome is only returned, and nothing here is changed by it.
            using (ServiziBase oService = new ServiziBase(VariabiliGlobali.Username, VariabiliGlobali.Password))
            {
                return await oService.RegistrazioneAsync(MyPrenotato);
            }
        }

        /// <summary>
        /// Asks the service to reset the password of MyPrenotato.Email and shows its answer.
        /// </summary>
        public async Task ForgotPassword()
        {
            // The message is captured inside the using block and shown after the service is
            // disposed, so the connection is not held open while the alert waits for the user.
            string messaggio;
            using (ServiziBase oService = new ServiziBase(VariabiliGlobali.Username, VariabiliGlobali.Password))
            {
                // Reads MyPrenotato.Email, not the Email login field, so the page must put the
                // address there first.
                messaggio = await oService.ForgotPasswordAsync(MyPrenotato.Email);
            }
            await UserDialogs.Instance.AlertAsync(messaggio, "Info", "OK");
        }

        public async Task<string> ModificaProfilo()
        {
            // Only the service's answer comes back; MyPrenotato is not updated here, even when the
            // update succeeds.
            using (ServiziBase oService = new ServiziBase(VariabiliGlobali.Username, VariabiliGlobali.Password))
            {
                return await oService.ModificaProfiloAsync(MyPrenotatoModifica);
            }
        }

        public async Task<string> CancellaProfilo()
        {
            // Uses the logged-in customer's Id; this method does not log out, which is left to the
            // caller.
            using (ServiziBase oService = new ServiziBase(VariabiliGlobali.Username, VariabiliGlobali.Password))
            {
                return await oService.CancellaProfiloAsync(MyPrenotato.Id);
            }
        }

        /// <summary>
        /// Fills ListaStoricoPrenotazioni: the rows of one purchase when guidWeb is given,
        /// otherwise the customer's history with the filters set here.
        /// </summary>
        public async Task RecuperaStoricoPrenotazioniUtente(string guidWeb = null)
        {
            using (ServiziBase oService = new ServiziBase(VariabiliGlobali.Username, VariabiliGlobali.Password))
            {
                // A null or empty guidWeb selects the filtered history; any other value asks only
                // for that one purchase and ignores the filters.
                if (!string.IsNullOrEmpty(guidWeb))
                {
                    // Either branch replaces ListaStoricoPrenotazioni without a change
                    // notification and leaves ListaStoricoPrenotazioniDaVisualizzare as it was, so
                    // the caller rebuilds the displayed rows.
                    ListaStoricoPrenotazioni = await oService.GetUltimoAcquistoEffettuato(guidWeb);
                }
                else
                {
                    // The filter values are passed as they stand: MinValue dates, FiltroPromozione
                    // 0 and OrdinamentoRicerca 0 unless a page has changed them.
                    ListaStoricoPrenotazioni = await oService.GetStoricoPrenotazioniAsync(MyPrenotato.Id, DataRicercaViaggiDa, DataRicercaViaggiA, FiltroPromozione, OrdinamentoRicerca);
                }
            }
        }

        /// <summary>
        /// Back to logged out: the customer and the history are cleared; the e-mail stays when
        /// "remember me" is on.
        /// </summary>
        public void Logout()
        {
            // The global flag is cleared first, before the bound properties change.
            VariabiliGlobali.IsLogged = false;
            MyPrenotato = new MyPrenotato();
            MyPrenotatoModifica = new MyPrenotato();
            // The password is always dropped; the e-mail survives only when Ricordami is set.
            Psw = null;
            if (!Ricordami)
            {
                Email = null;
            }
            FormatName = null;
            FormatIniziali = null;
            // Reset to an empty list rather than null, so code that enumerates the history still
            // works; the displayed list is set to null instead.
            ListaStoricoPrenotazioni = new List<MyPrenotazione>();
            ListaStoricoPrenotazioniDaVisualizzare = null;
            // The date, promotion and sort filters and the profile and purchase flags are not
            // reset here, so they carry over to the next login.
            IsVisible = true;
        }

        #endregion
    }
}
