using System;
using System.Collections.Generic;

using RennoRo.Base;

namespace RennoRo.Models
{
    /// <summary>
    /// Modello di una prenotazione.
    /// </summary>
    public class MyPrenotazione : BaseModel
    {
        /// <summary>
        /// Stored without the leading "+", which the setters prepend. This "39" is the default
        /// until a prefix is assigned, but MyTelefono is not built from it until one of the two
        /// phone setters runs.
        /// </summary>
        private string _MyPrefissoTelefono { get; set; } = "39";
                /// <summary>
        /// Indicato se di vuole provare ad applicare automaticamente una promozione qualora non ne fosse
        /// applicata nessuna.
        /// </summary>
        public bool ApplicaPromoAutomaticamente { get; set; } = true;
        /// <summary>
        /// These nested objects start non-null, so the formatted getters work on a fresh instance.
        /// They can still be set to null later, which is why the getters test them.
        /// </summary>
        public MyNodo nodo { get; set; } = new MyNodo();
        public MyNodo nodo1 { get; set; } = new MyNodo();
        public MyTitolo titolo { get; set; } = new MyTitolo();
        public List<MyTitolo> listaTitoliAcquistati { get; set; } = new List<MyTitolo>();
        public MyRinnovoTessere rinnovoTessere { get; set; } = new MyRinnovoTessere();
        public MyAbbonato abbonato { get; set; } = new MyAbbonato();

        /// <summary>
        /// Costruttore di default che inizializza alcuni campi che non possono essere nulli.
        /// </summary>
        public MyPrenotazione() : base()
        {
            // Runs after the base constructor, so a new booking is never left with a null billing
            // flag.
            FlgDaFatturare = "N"; // Default.
        }

        public int IdColl { get; set; }
        public int? IdCoinc { get; set; }

        public bool IsInCoincidenza { get; set; }

        public string IdCriptato { get; set; }

        public int? IdPrenotazioneRiferimento { get; set; }

        public int? IdPrenotato { get; set; }

        public string FlgMobile { get; set; }

        public string FlgSupplemento { get; set; }

        public string Device { get; set; }

        public string Versione { get; set; }

        public int? IdAddetto { get; set; }

        public int? IdAnagrafeBiglietteria { get; set; }

        public int? IdNodoO { get; set; }

        public int? IdNodoD { get; set; }

        public TimeSpan OraPartenza { get; set; }

        public TimeSpan OraPartenzaE { get; set; }

        public TimeSpan OraArrivo { get; set; }

        public TimeSpan OraArrivoE { get; set; }

        public int? PostiPrenotati { get; set; }

        public int? PostiEvasi { get; set; }

        public DateTime? DataOraPrenotazione { get; set; }

        public DateTime? DataViaggio { get; set; }

        public int? NumeroPosto { get; set; }

        public string FlgStato { get; set; }

        public string FlgOnLine { get; set; }

        public string FlgAvvisato { get; set; }

        public string FlgPartenza { get; set; }

        public int codtraorario { get; set; }

        public int verorario { get; set; }

        public int vergen { get; set; }

        public int? codtracorsa { get; set; }

        public TimeSpan TempoInverso { get; set; }

        public int? IdServizioSc { get; set; }

        public string Note { get; set; }

        public string Telefono { get; set; }

        public int? IdVeicolo { get; set; }

        public int? IdTitolo { get; set; }

        public decimal? Costo { get; set; }

        public decimal? CostoTitolo { get; set; }

        public decimal? ValoreSupplemento { get; set; }

        public string GuidWeb { get; set; }

        public string FlgPagata { get; set; }

        public string CognomeNome { get; set; }

        public decimal Provvigione { get; set; }

        public decimal ImportoSconto { get; set; }

        public string FlgTipo { get; set; }

        public int? IdStitolo { get; set; }

        public int? IdJPrenotatoPromozione { get; set; }

        public int? IdArco { get; set; }

        public int? IdTariffa { get; set; }

        public int? IdCLasseTariffaria { get; set; }

        public int? NumTerminale { get; set; }

        public string FlgTelefonica { get; set; }

        public string FlgValidaRitorno { get; set; }

        public int? IdPromozione { get; set; }

        public DateTime DataInizioVal { get; set; }

        public DateTime? DataFineVal { get; set; }

        public string FlgRitornoLibero { get; set; }

        public string notemodifica { get; set; }

        public string FlgTipoAcquisto { get; set; }

        public string FlgDaFatturare { get; set; }

        public string Cognome { get; set; }

        public string Nome { get; set; }

        public string DescVettore { get; set; }

        public int IdVettore { get; set; }

        /// <summary>
        /// Prefisso telefono utente.
        /// </summary>
        public string MyPrefissoTelefono
        {
            get
            {
                return _MyPrefissoTelefono;
            }
            set
            {
                // A null value is ignored: the previous prefix and MyTelefono are kept, but the
                // change notification is still raised.
                if (value != null)
                {
                    // The prefix is cut to at most 4 characters, e.g. "12345" is stored as "1234".
                    if (value.Length >= 4)
                    {
                        this._MyPrefissoTelefono = value.Substring(0, 4);
                    }
                    else
                    {
                        this._MyPrefissoTelefono = value;
                    }

                    // If no passenger number has been set yet, concatenating null gives just "+"
                    // plus the prefix, e.g. "+39".
                    MyTelefono =  "+" + _MyPrefissoTelefono + _MyTelefonoPasseggero; // Aggiorna il telefono completo.
                }

                // No notification is raised for MyTelefono here, only for this property.
                OnPropertyChanged("MyPrefissoTelefono");
            }
        }

        private string _MyTelefonoPasseggero { get; set; }

        /// <summary>
        /// Telefono del passeggero.
        /// </summary>
        public string MyTelefonoPasseggero
        {
            get
            {
                return _MyTelefonoPasseggero;
            }
            set
            {
                if (value != null)
                {
                    // The number is cut to at most 12 characters. Longer input loses its tail
                    // silently.
                    if (value.Length >= 12)
                    {
                        this._MyTelefonoPasseggero = value.Substring(0, 12);
                    }
                    else
                    {
                        this._MyTelefonoPasseggero = value;
                    }

                    MyTelefono = "+" + _MyPrefissoTelefono + _MyTelefonoPasseggero; // Aggiorna il telefono completo.
                }

                OnPropertyChanged("MyTelefonoPasseggero");
            }
        }

        /// <summary>
        /// Telefono completo dato dalla concatenazione di <see cref="MyPrefissoTelefono"/> e <see cref="MyTelefonoPasseggero"/>.
        /// </summary>
        public string MyTelefono { get; set; }

        /// <summary>
        /// Rappresenta se la prenotazione è di andata o di ritorno.
        /// </summary>
        public Boolean andata { get; set; }

        /// <summary>
        /// Nodo di partenza viaggio, in italiano.
        /// </summary>
        public string DescNodoDa { get; set; }

        /// <summary>
        /// Nodo di arrivo viaggio, in italiano.
        /// </summary>
        public string DescNodoA { get; set; }

        /// <summary>
        /// Giorni aggiunti ale data di percorrenza nella sosta.
        /// </summary>
        public int SostaInGiorni { get; set; }

        /// <summary>
        /// Tempo al termine del giorno in minuti.
        /// </summary>
        public int SostaA { get; set; }

        /// <summary>
        /// Tempo dall'inizio della giornata in minuti.
        /// </summary>
        public int SostaP { get; set; }

        /// <summary>
        /// Posti a disposizione se è il viaggio di ritorno.
        /// Se è impostato prendi i posti da questo campo.
        /// </summary>
        public int PostiResidui { get; set; }

        public string CodiceCorsa { get; set; }

        public string DescLinea { get; set; }

        public string DescTitolo { get; set; }

        public int IdNodoColP { get; set; }

        public int IdNodoColD { get; set; }

        /// <summary>
        /// Descrizione del collegamento.
        /// </summary>
        public string DescNodoCol { get; set; }

        /// <summary>
        /// Indice di appoggio per gestire le prenotazioni multiple di biglietti.
        /// </summary>
        public int IndexAppoggio { get; set; }

        /// <summary>
        /// Codice prenotazione.
        /// </summary>
        public string CodicePrenotazione { get; set; }

        /// <summary>
        /// Sconto applicato all'utente associato a questa prenotazione nella piattaforma.
        /// </summary>
        public decimal ScontoUtente { get; set; }

        /// <summary>
        /// Corsa collegata alla prenotazione.
        /// </summary>
        public MyCorsa corsaCollegata { get; set; }

        /// <summary>
        /// Dati della ricerca che ha permesso di prenotare la corsa.
        /// </summary>
        public DatiRicerca datiRicercaCollegati { get; set; }

        public MyPromozione promozioneCollegata { get; set; }

        /// <summary>
        /// Lista degli ID delle promozioni applicate a questa prenotazione.
        /// </summary>
        public List<int> ListaIdPromozioniApplicate { get; set; }

        public List<MyPromozione> ListaPromozioniCollegate { get; set; }

        public bool HasRitorno { get; set; }

        public bool HasCoincidenza { get; set; }

        public bool HasCoincidenzaR { get; set; }

        public int? IdAbbonato { get; set; }

        public int? IdRinnovoTessere { get; set; }

        public int? idLinea { get; set; }

        /// <summary>
        /// Informazioni sulla linea.
        /// </summary>
        public MyLinea Linea { get; set; }

        public string DescAddetto { get; set; }

        public string DescBiglietteria { get; set; }

        public decimal OrePreavviso { get; set; }

        public string GiorniEsclusi { get; set; }

        /// <summary>
        /// Rappresenta le corse residue che ci sono per questa prenotazione.
        /// Questa proprietà è mappata a db ma il db non prende in considerazione il valore in fase di insert o update.
        /// </summary>
        public int? CorseResidue { get
            {
                // Gives null unless both counts are known and at least one seat was booked. For
                // example, 10 booked and 3 used gives 7. The result is negative if more were used
                // than booked.
                if (PostiPrenotati != null && PostiPrenotati > 0 && PostiEvasi != null)
                {
                    return PostiPrenotati - PostiEvasi;
                }

                return null;
            }
            // Assigned values are discarded; the getter always recomputes from PostiPrenotati and
            // PostiEvasi.
            set { } // Setter fittizio per far prendere il valore da db.
        }

        /// <summary>
        /// Indica se questa prenotazione è un carnet, ovvero contenente più di un titolo.
        /// </summary>
        public bool IsCarnet
        {
            get
            {
                // Any title flag other than "A" (case-insensitive) counts when more than one seat
                // is booked. So a "B" title with 2 or more seats is a carnet and not a biglietto.
                // A null titolo or flag makes this, IsAbbonamento and IsBiglietto all false.
                if (titolo != null && titolo.Flg_Titolo != null && titolo.Flg_Titolo.ToUpper() != "A" && PostiPrenotati != null && PostiPrenotati > 1)
                {
                    return true;
                }

                return false;
            }
            // The setter discards assignments; the value is always derived from titolo and
            // PostiPrenotati.
            set { }
        }

        /// <summary>
        /// Indica se questa prenotazione è un abbonamento.
        /// </summary>
        public bool IsAbbonamento
        {
            get
            {
                if (titolo != null && titolo.Flg_Titolo != null && titolo.Flg_Titolo.ToUpper() == "A")
                {
                    return true;
                }

                return false;
            }
            set { }
        }

        /// <summary>
        /// Indica se questa prenotazione è un biglietto singolo.
        /// </summary>
        public bool IsBiglietto
        {
            get
            {
                // This excludes what IsCarnet accepts, because it requires fewer than 2 seats. A
                // flag other than "A" or "B" with a single seat matches none of the three.
                if (titolo != null && titolo.Flg_Titolo != null && titolo.Flg_Titolo.ToUpper() == "B" && (PostiPrenotati == null || PostiPrenotati < 2))
                {
                    return true;
                }

                return false;
            }
            set { }
        }

        /// <summary>
        /// DataViaggio e SostaP sono indicati nelle date di arrivo e partenza.
        /// Questa proprietà recupera invece la data di partenza della corsa. (Valore non su db).
        /// </summary>
        public DateTime DataPartenzaCorsa { 
            get
            {
                // Throws InvalidOperationException when DataViaggio is null. SostaP is in minutes
                // and the integer division keeps only whole days: 1500 subtracts 1 day, while 1439
                // subtracts none.
                return ((DateTime)DataViaggio).AddDays(-(SostaP/1440));
            }
            set
            {

            }
        }

        /// <summary>
        /// Ora di arrivo formattata in stringa.
        /// </summary>
        public string OraArrivoA { 
            get
            {
                // With a connection, the arrival shown is that of the connecting leg.
                // PrenotazioneAndataCoincidenza must then be set, or this throws
                // NullReferenceException.
                if (HasCoincidenza)
                {
                    return PrenotazioneAndataCoincidenza.OraArrivo.ToString("hh\\:mm");
                }

                // "hh" is the hours component of the TimeSpan (0-23), so any whole days are
                // dropped: 1.02:30 prints "02:30".
                return OraArrivo.ToString("hh\\:mm");
            } 
            set
            {

            } 
        }

        /// <summary>
        /// Ora di arrivo formattata in stringa della corsa di ritorno.
        /// </summary>
        public string OraArrivoR { get
            {
                // HasRitorno requires PrenotazioneCollegata to be set, and HasCoincidenzaR
                // requires PrenotazioneCollegataCoincidenza. Neither is null-checked here.
                if (HasRitorno)
                {
                    if (HasCoincidenzaR)
                    {
                        return PrenotazioneCollegataCoincidenza.OraArrivo.ToString("hh\\:mm");
                    }

                    return PrenotazioneCollegata.OraArrivo.ToString("hh\\:mm");
                }

                // Se non c'e un ritorno ritorna stringa vuota.
                return "";
            } 
            set
            {

            } 
        }

        /// <summary>
        /// Descrizione del nodo di arrivo, con il riferimento se presente.
        /// </summary>
        public string DescNodoR { get
            {
                String descr = "";
                    
                // On a connection, only the connecting leg's stop name is returned, without the
                // reference suffix added below.
                if (HasCoincidenza)
                {
                    return PrenotazioneAndataCoincidenza.nodo.DescNodo;
                } 
                
                // If nodo is null, the result is an empty string.
                if (nodo != null)
                {
                    descr = nodo.DescNodo;

                    // A blank or whitespace-only reference is treated as absent, so no empty "( )"
                    // is appended.
                    if (nodo.DescRiferimento != null && nodo.DescRiferimento.Trim().Length > 0)
                    {
                        descr = descr + " (" + nodo.DescRiferimento + ")"; // Riferimento se trovato.
                    }
                }

                return descr;
            } 
            set
            {

            } 
        }

        /// <summary>
        /// Descrizione della corsa (Data, ora, nodo partenza)
        /// </summary>
        public string DataOraLuogoPartenzaFormattata { get
            {
                // Throws when DataViaggio is null. The "/" in the pattern is replaced by the
                // current culture's date separator.
                return ((DateTime)DataViaggio).ToString("dd/MM/yyyy") + " - " + OraPartenza.ToString("hh\\:mm") + " => " + DescNodoDa;
            }
            set
            {

            }
        }

        /// <summary>
        /// Restituisce la data oraria e descrizione del luogo di arrivo.
        /// </summary>
        public string DataOraLuogoArrivoFormattata
        {
            get
            {
                // The arrival date is moved by SostaInGiorni, so with a value of 1 an overnight
                // trip shows the day after departure.
                return ((DateTime)DataViaggio).AddDays(SostaInGiorni).ToString("dd/MM/yyyy") + " - " + OraArrivo.ToString("hh\\:mm") + " => " + DescNodoA;
            }
            set
            {

            }
        }

        /// <summary>
        /// Descrizione della partenza (ora, nodo partenza)
        /// </summary>
        public string OraELuogoPartenzaFormattata
        {
            get
            {
                String descrizione = "";
                // The departure stop is taken from nodo1, while the arrival texts use nodo. If
                // nodo1 is null, the result is just the time followed by " - ".
                if (nodo1 != null)
                {
                    descrizione += nodo1.DescNodo;

                    if (nodo1.DescRiferimento != null && nodo1.DescRiferimento.Trim().Length > 0)
                    {
                        descrizione += " (" + nodo1.DescRiferimento + ")";
                    }
                }

                return OraPartenza.ToString("hh\\:mm") + " - " + descrizione;
            }
            set
            {

            }
        }

        /// <summary>
        /// Restituisce l'ora e la descrizione del luogo di arrivo.
        /// </summary>
        public string OraELuogoArrivoFormattata
        {
            get
            {
                String descrizione = "";
                // With a connection, both the time and the stop come from the connecting leg, so
                // the leg's own arrival is never shown.
                if (HasCoincidenza)
                {
                    descrizione += PrenotazioneAndataCoincidenza.OraArrivo.ToString("hh\\:mm") + " - ";

                    if (PrenotazioneAndataCoincidenza.nodo != null)
                    {
                        descrizione += PrenotazioneAndataCoincidenza.nodo.DescNodo;

                        if (PrenotazioneAndataCoincidenza.nodo.DescRiferimento != null && PrenotazioneAndataCoincidenza.nodo.DescRiferimento.Trim().Length > 0)
                        {
                            descrizione += " (" + PrenotazioneAndataCoincidenza.nodo.DescRiferimento + ")";
                        }
                    }
                }
                else
                {
                    descrizione += OraArrivo.ToString("hh\\:mm") + " - ";

                    if (nodo != null)
                    {
                        descrizione += nodo.DescNodo;

                        if (nodo.DescRiferimento != null && nodo.DescRiferimento.Trim().Length > 0)
                        {
                            descrizione += " (" + nodo.DescRiferimento + ")";
                        }
                    }
                }

                return descrizione;
            }
            set
            {

            }
        }


        private MyPrenotazione _PrenotazioneAndataCoincidenza { get; set; }

        /// <summary>
        /// Se preset si riferisce alla prenotazione della coincidenza.
        /// </summary>
        public MyPrenotazione PrenotazioneAndataCoincidenza { 
            get
            {
                return _PrenotazioneAndataCoincidenza;
            }
            set
            {
                _PrenotazioneAndataCoincidenza = value;
                OnPropertyChanged("PrenotazioneAndataCoincidenza");
            }
        }

        private MyPrenotazione _PrenotazioneCollegata { get; set; }

        /// <summary>
        /// Percorso di ritorno se presente.
        /// </summary>
        public MyPrenotazione PrenotazioneCollegata { 
            get
            {
                return _PrenotazioneCollegata;
            }
            set
            {
                _PrenotazioneCollegata = value;
                OnPropertyChanged("PrenotazioneCollegata");
            }
        }

        private MyPrenotazione _PrenotazioneCollegataCoincidenza { get; set; }

        /// <summary>
        /// Se presente si riferisce alla prenotazione della coincidenza del ritorno.
        /// </summary>
        public MyPrenotazione PrenotazioneCollegataCoincidenza { 
            get
            {
                return _PrenotazioneCollegataCoincidenza;
            }
            set
            {
                _PrenotazioneCollegataCoincidenza = value;
                OnPropertyChanged("PrenotazioneCollegataCoincidenza");
            } 
        }

        private bool _HasOperazioniPermesse { get; set; }

        /// <summary>
        /// Flag che indica se ci sono delle operazioni permesse: annullamento e modifica data.
        /// </summary>
        public bool HasOperazioniPermesse
        {
            get
            {
                // Always recomputed with today's trips included. The setter's stored value is
                // never read here; its only effect is the change notification, which makes
                // bindings re-read this getter.
                return GetOperazioniPermesse().Count > 0;
            }
            set
            {
                _HasOperazioniPermesse = value;
                OnPropertyChanged("HasOperazioniPermesse");
            }
        }

        /// <summary>
        /// Restituisce le operazioni permesse sulla prenotazione: [Annulla prenotazione, Modifica data]
        /// </summary>
        /// <param name="ModificaPermessaAncheInDataAttuale">Se impostato a true le operazioni sono permesse anche per i viaggi nella data odierna, altrimenti solo per le date future.</param>
        public List<String> GetOperazioniPermesse(bool ModificaPermessaAncheInDataAttuale = true)
        {
            // Holds at most two entries, in fixed order: cancel first, then change date.
            List<String> list = new List<string>();

            // The COMPLETATA check applies to both the phone-booking and the carnet clause. A
            // null Costo fails "== 0". Flag values are compared case-sensitively.
            if (FlgStato != "COMPLETATA" &&  // Condizione base, prenotazioni completate non possono essere modificate.
                ((VariabiliGlobali.ConfigurazioneApp.PermettiAnnullaPrenotazioneTelefonicaUtente && FlgTelefonica == "S" && FlgPagata == "N") || // Se questa prenotazione davvero è una prenotazione telefonica e non è stata ancora pagata.
                (VariabiliGlobali.ConfigurazioneApp.PermettiAnnullaPrenotazioneDaCarnetUtente && (IdPrenotazioneRiferimento != null && IdPrenotazioneRiferimento > 0) && Costo == 0))) // Infine se questa prenotazione è stata ottenuta da una prenotazione carnet.
            {
                // DataViaggio is compared with midnight today including its time part. With the
                // parameter true, a trip today qualifies. With false, only later dates qualify.
                if (ModificaPermessaAncheInDataAttuale && DataViaggio != null && DataViaggio >= DateTime.Today)
                {
                    list.Add("Annulla prenotazione");
                }
                else if (DataViaggio != null && DataViaggio > DateTime.Today)
                {
                    list.Add("Annulla prenotazione");
                }
            }

            // La modifica della data è permessa solo se abilitata e la prenotazione non è completata.
            if (
                    VariabiliGlobali.ConfigurazioneApp.PermettiModificaPrenotazioneUtente &&
                    FlgStato != "COMPLETATA"
                )
            {
                // The same date rule as cancellation. A past or null DataViaggio never allows a
                // change.
                if (ModificaPermessaAncheInDataAttuale)
                {
                    if (DataViaggio != null && DataViaggio >= DateTime.Today) // Permetto la modifica del biglietto per la data attuale nel caso il parametro sia abilitato
                    {
                        list.Add("Modifica data");
                    }
                }
                else if (DataViaggio != null && DataViaggio > DateTime.Today) // Mostro la modifica solo per date future se il param è disabilitato.
                {
                    list.Add("Modifica data");
                }
            }

            return list;
        }
    }
}
