/*
 * Holds the billing request form for either a private person or a company, prefills it from global
 * booking and cart state, and then checks the user's edits. InizializzaDati must run first. It
 * fixes the subject and company kinds, and these decide the required tax-code length, the page
 * title and which fields are prefilled. It then raises one change notification for the whole
 * request. ControlloValiditaDati reads the same kinds to pick its rules and returns Italian error
 * messages, which are empty when everything passes. The email verdict comes from a behavior
 * supplied by the caller.
 */
using RennoRo.Base;
using RennoRo.Models;
using RennoRo.Validator;
using System;
using System.Collections.Generic;
using System.Linq;

using Xamarin.Forms;

namespace RennoRo.ViewModels
{
    public class RichiestaFatturazioneViewModel : BaseViewModel
    {
        /// <summary>
        /// The value 999 marks an unset kind. No rule in this class selects it, so it falls through
        /// to the defaults.
        /// </summary>
        public enum TipoSoggettoFatturazione
        {
            Azienda = 0,
            Privato = 1,
            UndefinedTipoSoggetto = 999
        }

        public enum TipoAziendaFatturazione
        {
            DittaIndividuale = 0,
            Societa = 1,
            PubblicaAmministrazione = 2,
            UndefinedTipoAzienda = 999
        }

        /// <summary>
        /// These plain auto-properties raise no notification. InizializzaDati sets them and
        /// ControlloValiditaDati reads them.
        /// </summary>
        public TipoSoggettoFatturazione TipoSoggetto { get; set; }
        public TipoAziendaFatturazione TipoAzienda { get; set; }

        /// <summary>
        /// The request is created eagerly so that InizializzaDati can write its members without a
        /// null check. The setter notifies only when the whole object is replaced.
        /// </summary>
        MyRichiestaFatturazioneTitoli _RichiestaFatturazione = new MyRichiestaFatturazioneTitoli();
        public MyRichiestaFatturazioneTitoli RichiestaFatturazione
        {
            get { return _RichiestaFatturazione; }
            set
            {
                 _RichiestaFatturazione = value;
                OnPropertyChanged("RichiestaFatturazione");
            }
        }

        private bool _VisualizzaLabelTextBox;
        public bool VisualizzaLabelTextBox
        {
            get
            {
                return _VisualizzaLabelTextBox;
            }
            set
            {
                _VisualizzaLabelTextBox = value;
                OnPropertyChanged("VisualizzaLabelTextBox");
            }
        }

        private bool _EndScrollview { get; set; }
        public bool EndScrollview
        {
            get
            {
                return _EndScrollview;
            }
            set
            {
                _EndScrollview = value;
                OnPropertyChanged("EndScrollview");
            }
        }

        private int _LunghezzaCodiceFiscale { get; set; }
        /// <summary>
        /// The required tax-code length, 11 or 16, is chosen in InizializzaDati and enforced in
        /// ControlloValiditaDati. It raises a change so that a view can follow it.
        /// </summary>
        public int LunghezzaCodiceFiscale
        {
            get
            {
                return _LunghezzaCodiceFiscale;
            }
            set
            {
                _LunghezzaCodiceFiscale = value;
                OnPropertyChanged("LunghezzaCodiceFiscale");
            }
        }

        /// <summary>
        /// The kinds stay at their enum defaults of 0, which are Azienda and DittaIndividuale,
        /// until InizializzaDati is called.
        /// </summary>
        public RichiestaFatturazioneViewModel()
        {

        }

        /// <summary>
        /// Sets the kinds, derives the tax-code length and the title, and prefills the request from
        /// the booked person and the cart. This must run before validation, because
        /// ControlloValiditaDati relies on the kinds and the length set here.
        /// </summary>
        public void InizializzaDati(TipoSoggettoFatturazione tipoSoggetto, TipoAziendaFatturazione tipoAzienda)
        {
            TipoSoggetto = tipoSoggetto;
            TipoAzienda = tipoAzienda;

            VisualizzaLabelTextBox = VariabiliGlobali.ConfigurazioneApp.VisualizzaLabelTextBox;

            //Codice Fiscale
            if ((TipoSoggetto == TipoSoggettoFatturazione.Azienda) &&
                ((TipoAzienda == TipoAziendaFatturazione.Societa) || (TipoAzienda == TipoAziendaFatturazione.PubblicaAmministrazione))
            )
            {
                // For example, Azienda with Societa or PubblicaAmministrazione gives 11. Privato,
                // or Azienda as DittaIndividuale or undefined, gives 16.
                LunghezzaCodiceFiscale = 11;
            }
            else
            {
                LunghezzaCodiceFiscale = 16;
            }

            //Titolo pagina per disambiguare maschera
            Title = "Inserisci i dati di fatturazione";
            // An Azienda with an undefined company kind keeps the bare title with no suffix.
            if (TipoSoggetto == TipoSoggettoFatturazione.Privato)
            {
                Title += " (Privato)";
            }
            else
            {
                if (TipoAzienda == TipoAziendaFatturazione.DittaIndividuale)
                {
                    Title += " (Ditta individuale)";
                }
                else if (TipoAzienda == TipoAziendaFatturazione.Societa)
                {
                    Title += " (Società)";
                }
                else if (TipoAzienda == TipoAziendaFatturazione.PubblicaAmministrazione)
                {
                    Title += " (PA)";
                }
            }

            //Dati in comune
            // Members are written into the existing instance, so the RichiestaFatturazione setter
            // never fires here. The single notification at the end refreshes the bindings.
            RichiestaFatturazione.IdPrenotato = VariabiliGlobali.MyPrenotatoViewModelGlobal.MyPrenotato.Id;
            // An undefined company kind stores an empty string. Any other kind copies the cart's
            // TipoAzienda string, not this enum.
            if (TipoAzienda == TipoAziendaFatturazione.UndefinedTipoAzienda)
                RichiestaFatturazione.TipoAzienda = "";
            else
                RichiestaFatturazione.TipoAzienda = VariabiliGlobali.CarrelloViewModelGlobal.TipoAzienda;
            RichiestaFatturazione.RecapitoTelefonico = "";
            RichiestaFatturazione.Indirizzo = VariabiliGlobali.MyPrenotatoViewModelGlobal.MyPrenotato.Indirizzo;
            // Comune, Cap and Provincia become empty when the booked person has no comune, and
            // validation then reports each of them.
            RichiestaFatturazione.Comune = VariabiliGlobali.MyPrenotatoViewModelGlobal.MyPrenotato.Comune != null ? VariabiliGlobali.MyPrenotatoViewModelGlobal.MyPrenotato.Comune.DescComune : "";
            RichiestaFatturazione.Cap = VariabiliGlobali.MyPrenotatoViewModelGlobal.MyPrenotato.Comune != null ? VariabiliGlobali.MyPrenotatoViewModelGlobal.MyPrenotato.Comune.cap : "";
            RichiestaFatturazione.Provincia = VariabiliGlobali.MyPrenotatoViewModelGlobal.MyPrenotato.Comune != null ? VariabiliGlobali.MyPrenotatoViewModelGlobal.MyPrenotato.Comune.prov : "";
            RichiestaFatturazione.DataOraAcquisto = DateTime.Now;
            // This requires at least one cart entry holding at least one booking, since First
            // throws on an empty sequence.
            RichiestaFatturazione.GuidWeb = VariabiliGlobali.CarrelloViewModelGlobal.ListaDatiCarrello.First().ListPrenotazioni.First().GuidWeb;
            RichiestaFatturazione.Importo = VariabiliGlobali.CarrelloViewModelGlobal.TotaleCarrello;
            RichiestaFatturazione.Note = "";

            if (tipoSoggetto == TipoSoggettoFatturazione.Privato)
            {
                //Privato
                RichiestaFatturazione.Cognome = VariabiliGlobali.MyPrenotatoViewModelGlobal.MyPrenotato.Cognome;
                RichiestaFatturazione.Nome = VariabiliGlobali.MyPrenotatoViewModelGlobal.MyPrenotato.Nome;
                // Sesso starts as placeholder text. Validation rejects any Sesso that contains
                // "seleziona", so the user must choose a value.
                RichiestaFatturazione.Sesso = "-- Seleziona --";
                RichiestaFatturazione.LuogoNascita = VariabiliGlobali.MyPrenotatoViewModelGlobal.MyPrenotato.LuogoNascita;
                RichiestaFatturazione.ProvinciaNascita = VariabiliGlobali.MyPrenotatoViewModelGlobal.MyPrenotato.ProvinciaNascita;
                // A missing birth date falls back to the current moment.
                RichiestaFatturazione.DataNascita = VariabiliGlobali.MyPrenotatoViewModelGlobal.MyPrenotato.DataNascita.HasValue ? VariabiliGlobali.MyPrenotatoViewModelGlobal.MyPrenotato.DataNascita : DateTime.Now;
                // A private person gets a fixed seven-character SDI. The SDI length rule in
                // validation applies only to companies.
                RichiestaFatturazione.SDI = "0000000";
                RichiestaFatturazione.Mail = VariabiliGlobali.MyPrenotatoViewModelGlobal.MyPrenotato.Email;
                RichiestaFatturazione.CodiceFiscale = "";
            }
            else if (tipoSoggetto == TipoSoggettoFatturazione.Azienda)
            {
                //Azienda
                RichiestaFatturazione.RagioneSociale = VariabiliGlobali.MyPrenotatoViewModelGlobal.MyPrenotato.Cognome + " " + VariabiliGlobali.MyPrenotatoViewModelGlobal.MyPrenotato.Nome;
                RichiestaFatturazione.SDI = "";
                RichiestaFatturazione.IPA = "";
                RichiestaFatturazione.Pec = VariabiliGlobali.MyPrenotatoViewModelGlobal.MyPrenotato.Email;
                RichiestaFatturazione.CodiceFiscale = "";
                RichiestaFatturazione.PartitaIva = "";
            }

            OnPropertyChanged("RichiestaFatturazione");
        }

        /// <summary>
        /// Runs every rule that applies and collects all failures instead of stopping at the first
        /// one. The emailValidator's IsValid is taken as the verdict for Pec in the company case
        /// and for Mail in the private case.
        /// </summary>
        public List<string> ControlloValiditaDati(EmailValidatorBehavior emailValidator)
        {
            List<string> ListaErrori = new List<string>();

            //TEXTBOX
            if ((RichiestaFatturazione.CodiceFiscale == null) || (RichiestaFatturazione.CodiceFiscale.Trim().Length != LunghezzaCodiceFiscale))
            {
                // Length is compared after Trim, so " 12345678901 " passes the 11-character rule.
                // The characters themselves are not checked.
                ListaErrori.Add("Campo 'Codice Fiscale' deve essere di " + LunghezzaCodiceFiscale.ToString() + " caratteri.");
            }
            if ((RichiestaFatturazione.RecapitoTelefonico == null) || (RichiestaFatturazione.RecapitoTelefonico.Trim().Length == 0))
            {
                ListaErrori.Add("Campo 'Tel/Cell' obbligatorio.");
            }
            if ((RichiestaFatturazione.Indirizzo == null) || (RichiestaFatturazione.Indirizzo.Trim().Length == 0))
            {
                ListaErrori.Add("Campo 'Indirizzo' obbligatorio.");
            }
            if ((RichiestaFatturazione.Comune == null) || (RichiestaFatturazione.Comune.Trim().Length == 0))
            {
                ListaErrori.Add("Campo 'Comune' obbligatorio.");
            }
            // For example, " 00100 " passes after trimming, while "0010A" and "001000" fail.
            // char.IsNumber also accepts non-ASCII digits.
            if ((RichiestaFatturazione.Cap == null) || (RichiestaFatturazione.Cap.Trim().Length != 5) || (!RichiestaFatturazione.Cap.Trim().All(char.IsNumber)))
            {
                ListaErrori.Add("Campo 'CAP' deve essere di 5 cifre.");
            }
            // Any two letters pass, such as "RM" or "rm", because case is not checked.
            if ((RichiestaFatturazione.Provincia == null) || (RichiestaFatturazione.Provincia.Trim().Length != 2) || (!RichiestaFatturazione.Provincia.Trim().All(char.IsLetter)))
            {
                ListaErrori.Add("Campo 'Provincia' deve essere di 2 caratteri.");
            }
            // Paese follows the same two-letter rule, as in "IT".
            if ((RichiestaFatturazione.Paese == null) || (RichiestaFatturazione.Paese.Trim().Length != 2) || (!RichiestaFatturazione.Paese.Trim().All(char.IsLetter)))
            {
                ListaErrori.Add("Campo 'Paese' deve essere di 2 caratteri. Es.: IT");
            }

            // Company rules. An undefined TipoSoggetto gets only the common checks above.
            if (TipoSoggetto == TipoSoggettoFatturazione.Azienda)
            {
                if ((RichiestaFatturazione.RagioneSociale == null) || (RichiestaFatturazione.RagioneSociale.Trim().Length == 0))
                {
                    ListaErrori.Add("Campo 'Ragione sociale' obbligatorio.");
                }
                // SDI is required for Societa and DittaIndividuale, and IPA replaces it for
                // PubblicaAmministrazione. An undefined company kind needs neither.
                if (((TipoAzienda == TipoAziendaFatturazione.Societa) ||
                            (TipoAzienda == TipoAziendaFatturazione.DittaIndividuale)) &&
                          ((RichiestaFatturazione.SDI == null) || (RichiestaFatturazione.SDI.Trim().Length != 7)))
                {
                    ListaErrori.Add("Campo 'SDI' deve essere di 7 caratteri.");
                }
                if ((TipoAzienda == TipoAziendaFatturazione.PubblicaAmministrazione) &&
                         ((RichiestaFatturazione.IPA == null) || (RichiestaFatturazione.IPA.Trim().Length != 7)))
                {
                    ListaErrori.Add("Campo 'IPA' deve essere di 7 caratteri.");
                }
                if ((RichiestaFatturazione.Pec == null) || (RichiestaFatturazione.Pec.Trim().Length == 0) ||
                        (!emailValidator.IsValid))
                {
                    ListaErrori.Add("Campo 'Pec' vuoto o non valido.");
                }
                if ((RichiestaFatturazione.PartitaIva == null) || (RichiestaFatturazione.PartitaIva.Trim().Length != 11))
                {
                    ListaErrori.Add("Campo 'Partita IVA' deve essere di 11 caratteri.");
                }
            }

            if (TipoSoggetto == TipoSoggettoFatturazione.Privato)
            {
                if ((RichiestaFatturazione.Cognome == null) || (RichiestaFatturazione.Cognome.Trim().Length == 0))
                {
                    ListaErrori.Add("Campo 'Cognome' obbligatorio.");
                }
                if ((RichiestaFatturazione.Nome == null) || (RichiestaFatturazione.Nome.Trim().Length == 0))
                {
                    ListaErrori.Add("Campo 'Nome' obbligatorio.");
                }
                // The placeholder from InizializzaDati is caught here in any letter case through
                // ToLower.
                if ((RichiestaFatturazione.Sesso == null) || (RichiestaFatturazione.Sesso.Trim().Length == 0) || (RichiestaFatturazione.Sesso.ToLower().Contains("seleziona")))
                {
                    ListaErrori.Add("Campo 'Sesso' obbligatorio.");
                }
                if ((RichiestaFatturazione.LuogoNascita == null) || (RichiestaFatturazione.LuogoNascita.Trim().Length == 0))
                {
                    ListaErrori.Add("Campo 'Luogo nascita' obbligatorio.");
                }
                if ((RichiestaFatturazione.ProvinciaNascita == null) || (RichiestaFatturazione.ProvinciaNascita.Trim().Length != 2) ||
                         (!RichiestaFatturazione.ProvinciaNascita.Trim().All(char.IsLetter)))
                {
                    ListaErrori.Add("Campo 'Provincia nascita' deve essere di 2 caratteri.");
                }
                if ((RichiestaFatturazione.Mail == null) || (RichiestaFatturazione.Mail.Trim().Length == 0) ||
                        (!emailValidator.IsValid))
                {
                    ListaErrori.Add("Campo 'Email' vuoto o non valido.");
                }
            }

            return ListaErrori;
        }
    }
}
