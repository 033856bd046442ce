/*
 * Holds app-wide settings as plain auto-properties with no logic of their own, plus two small
 * types that describe timetable buttons and the line links each one shows. Config derives from
 * BaseModel, but none of its setters calls OnPropertyChanged, so assigning a value here reports no
 * change. Values not set keep their type defaults: false, 0 or null.
 */
namespace RennoRo.Models
{
    using System.Collections.Generic;
    using RennoRo.Base;

    public class Config : BaseModel
    {
        public bool IsVisibleOrari { get; set; }
        public bool LocalOrari { get; set; }
        public bool IsVisibleNews { get; set; }
        public string PathNews { get; set; }
        public string PathOrari { get; set; }
        public string emailSegnalazione { get; set; }
        public bool Telefonica { get; set; }
        /// <summary>
        /// An int, so Versione is 0 until it is assigned.
        /// </summary>
        public int Versione { get; set; }
        public bool ScegliLinea { get; set; }
        public bool AttivaPromozioni { get; set; }
        public bool AbilitaPrePaginaPagamento { get; set; }
        public string ChiaveCrypt { get; set; }
        public string PathAllegatiNews { get; set; }
        public string PathImmaginiNews { get; set; }
        public bool IsVisibleAcquistoUrbano { get; set; }
        public string LinkInformativaNewsletter { get; set; }
        public string LinkCondizioniGenerali { get; set; }
        public string LinkInformativaPrivacy { get; set; }
        public bool CalcolaPromozioniAutomaticamente { get; set; }
        public bool VisualizzaPromoAttiveInAreautente { get; set; }
        public bool IsVisiblePromozioni { get; set; }
        public bool IsVisibleBiglietterie { get; set; }
        public bool IsVisibleCarnetViaggi { get; set; }
        public string UrlPaginaPromozioni { get; set; }
        public bool FatturazioneElettronica { get; set; }
        public string SoggettiFatturazione { get; set; }
        public string TipiAzienda { get; set; }
        public string TestAccount { get; set; }
        /// <summary>
        /// These three strings start empty rather than null, so comparing or concatenating them is
        /// possible before any settings are loaded.
        /// </summary>
        public string UltimaVersioneAndroid { get; set; } = "";
        public string UltimaVersioneiOS { get; set; } = "";
        public string iOSAppId { get; set; } = "";
        public bool VisualizzaLabelTextBox { get; set; }
        public string StringModalitaPagamento { get; set; }
        /// <summary>
        /// An int, so TolleranzaPagaAbordo is 0 when not set.
        /// </summary>
        public int TolleranzaPagaAbordo { get; set; }
        public bool PermettiModificaPrenotazioneUtente { get; set; }
        public bool PermettiAnnullaPrenotazioneTelefonicaUtente { get; set; }
        public bool PermettiAnnullaPrenotazioneDaCarnetUtente { get; set; }
        public bool BloccoModificaDataPrenotazioniInPromozione { get; set; }
        public string IdPromozioniDaBloccare { get; set; }
        public bool SceltaPostiAttiva { get; set; }
        public string InfoModificaPrenotazione { get; set; }
        public bool InserimentoNotePreno { get; set; }
        public string CodificaLinee { get; set; }
        public bool PrenotazioniViaggiAbbonamentoObbligatorio { get; set; }
        public bool AbilitaAcquistoTPL { get; set; }
        public string InfoFiltroRiepilogoViaggi { get; set; }
        public bool NascondiRitorno { get; set; }
        public bool UsaCorseARDistinte { get; set; }
        /// <summary>
        /// Has no initializer, so it stays null until assigned and code that enumerates it must
        /// check for null first; listaLinee below starts as an empty list instead.
        /// </summary>
        public List<PulsanteVisualizzaOrari> listaPulsantiOrari { get; set; }

        public bool ControllaAggiornamenti { get; set; }
        public bool AggiornamentoObbligatorio { get; set; }

    }

    /// <summary>
    /// One button of the timetable section: a visibility flag, a label and the lines it links to.
    /// </summary>
    public class PulsanteVisualizzaOrari
    {
        public bool visibile { get; set; }
        public string descrizione { get; set; }
        /// <summary>
        /// Starts empty, so a button with no lines can be enumerated without a null check.
        /// </summary>
        public List<lineaLinkOrari> listaLinee { get; set; } = new List<lineaLinkOrari>();
    }

    /// <summary>
    /// A line label paired with its link string.
    /// </summary>
    public class lineaLinkOrari
    {
        public string  descrizione { get; set; }
        public string link { get; set; }
    }
}
