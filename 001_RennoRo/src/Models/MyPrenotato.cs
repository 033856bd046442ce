/*
 * Holds a customer's personal, contact and consent data. The constructor calls Init, so a new
 * customer starts with id 0, every reference field null, ConsentiInfo false and both consent flags
 * "N" rather than null. copyFrom overwrites every field from another customer.
 */
namespace RennoRo.Models
{
    using System;
    using System.Collections.Generic;
    using RennoRo.Base;

    /// <summary>
    /// The customer. Flg_CondizioniGenerali and Flg_DatiPersonali are "S" or "N"; NewPwd is the
    /// password chosen at registration.
    /// </summary>
    public class MyPrenotato : BaseModel
    {
        public MyPrenotato()
        {
            Init();
        }

        public string Cognome { get; set; }
        public string Nome { get; set; }
        public string Email { get; set; }
        public string Telefono { get; set; }
        public string Cell { get; set; }
        public string PrefissoCell { get; set; }
        public string NewPwd { get; set; }
        public bool ConsentiInfo { get; set; }
        public string Flg_CondizioniGenerali { get; set; }
        public string Flg_DatiPersonali { get; set; }
        public string LuogoNascita { get; set; }
        public string ProvinciaNascita { get; set; }
        public DateTime? DataNascita { get; set; }
        public string Indirizzo { get; set; }
        public MyComune Comune { get; set; }
        public List<jprenotatopromozione> ListaPromozioniUtenteAttive { get; set; }

        /// <summary>
        /// Resets this same object in place, so views bound to it and other holders of it see it
        /// cleared instead of a new instance; the flags go back to "N", which
        /// StringSiNoToBoolConverter shows as off.
        /// </summary>
        public void Init()
        {
            Id = 0;
            Cognome = null;
            Nome = null;
            Email = null;
            Telefono = null;
            Cell = null;
            PrefissoCell = null;
            NewPwd = null;
            ConsentiInfo = false;
            Flg_CondizioniGenerali = "N";
            Flg_DatiPersonali = "N";
            LuogoNascita = null;
            ProvinciaNascita = null;
            DataNascita = null;
            Indirizzo = null;
            Comune = null;
            ListaPromozioniUtenteAttive = null;
        }

        /// <summary>
        /// Copies field by field into this instance, keeping its identity for whoever holds it.
        /// ListaPromozioniUtenteAttive ends up as the same list object as source's, so a change to
        /// one list shows in both. A null source throws on its first read.
        /// </summary>
        public void copyFrom(MyPrenotato source)
        {
            this.Id = source.Id;
            this.Cognome = source.Cognome;
            this.Nome = source.Nome;
            this.Email = source.Email;
            this.Telefono = source.Telefono;
            this.Cell = source.Cell;
            this.PrefissoCell = source.PrefissoCell;
            this.NewPwd = source.NewPwd;
            this.ConsentiInfo = source.ConsentiInfo;
            this.Flg_CondizioniGenerali = source.Flg_CondizioniGenerali;
            this.Flg_DatiPersonali = source.Flg_DatiPersonali;
            this.LuogoNascita = source.LuogoNascita;
            this.ProvinciaNascita = source.ProvinciaNascita;
            this.DataNascita = source.DataNascita;
            this.Indirizzo = source.Indirizzo;
            this.Comune = source.Comune;
            this.ListaPromozioniUtenteAttive = source.ListaPromozioniUtenteAttive;
        }
    }
}
