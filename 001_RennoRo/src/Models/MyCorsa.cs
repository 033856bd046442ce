/*
 * Models one run with its timetable, node, fare and promotion fields, and derives display data
 * from them: "time => NODE" labels, a header colour, a duration and an HTML summary of the applied
 * promotions. setSourceHtml reads dettaglioPromoApplicate and stores a new source in TestoHtml.
 * TestoHtml, DataViaggio, DescTesto, HasCoinc and MaxDataRitorno call OnPropertyChanged when set;
 * every other property is plain. OraP and OraA are time-of-day TimeSpans. SostaP and SostaA are
 * divided by 24*60 to find day offsets for Durata.
 */
namespace RennoRo.Models
{
    using System;
    using System.Collections.Generic;
    using System.Linq;
    using RennoRo.Base;
    using Xamarin.Forms;

    public class MyCorsa : BaseModel
    {
        /// <summary>
        /// AoR defaults to "A". IdNodoColP and IdNodoColD default to 0, which HasNodoCollegatoP and
        /// HasNodoCollegatoD treat the same as null.
        /// </summary>
        public string AoR { get; set; } = "A";
        public int? IdNodoColP { get; set; } = 0;
        public int? IdNodoColD { get; set; } = 0;
        public bool IsVisible { get; set; } = true;
        public bool VisualizzaNumeroPosti { get; set; } = true;

        private HtmlWebViewSource _TestoHtml;
        public MyCorsa()
        {
            Init();
        }

        public void Init() {
        }
        public int MyId { get; set; }
        public int IdCorsaCoinc { get; set; }
        public int IdCollCorsaCoinc { get; set; }
        public string CodDescCorsa { get; set; }

        public int IdVettore { get; set; }

        public int IdCorsa { get; set; }


        public int CodtraCorsa { get; set; }


        public string Codorario { get; set; }

        public string DescOrario { get; set; }

        public int CodtraOrario { get; set; }


        public int Verorario { get; set; }


        public int Vergen { get; set; }

        public string Calendario { get; set; }


        public DateTime DIniVal { get; set; }


        public DateTime DFineVal { get; set; }

        public int IdNodoCol { get; set; }
        public int IdNodoO { get; set; }

        public int IdNodoD { get; set; }

        public string DescNodoOrigine { get; set; }

        public string DescNodoDestinazione { get; set; }

        public string TipoNodoDest { get; set; }

        public decimal Lat { get; set; }


        public decimal Lon { get; set; }


        public int IdArco { get; set; }


        public TimeSpan OraP { get; set; }


        public TimeSpan OraA { get; set; }


        public int SostaP { get; set; }


        public int SostaA { get; set; }


        public int OverBooking { get; set; }


        public string DescTitolo { get; set; }


        public int IdTitolo { get; set; }


        public int IdTariffa { get; set; }


        public int IdTariffaSpeciale { get; set; }


        public int IdClasseTariffaria { get; set; }


        public decimal Costo { get; set; }


        public decimal CostoTariffaSpeciale { get; set; }

        public string FlgSupplemento { get; set; }


        public decimal ValoreSupplemento { get; set; }


        public decimal AltroSconto { get; set; }

        public decimal CostoTotale { get; set; }


        public decimal ScontoPromozione { get; set; }


        public decimal DiffCosto { get; set; }


        public DateTime InizioTariffa { get; set; }


        public DateTime? FineTariffa { get; set; }


        public DateTime OrarioIniVal { get; set; }


        public DateTime? OrarioFineVal { get; set; }

        public string PostiRimasti { get; set; }

        /// <summary>
        /// The destination node id formatted as text.
        /// </summary>
        public string IdNodo => $"{IdNodoD}";

        /// <summary>
        /// Joins four codes with semicolons: CodtraCorsa 12, CodtraOrario 3, Verorario 1 and Vergen
        /// 2 give "12;3;1;2".
        /// </summary>
        public string UrlCorsa => $"{CodtraCorsa};{CodtraOrario};{Verorario};{Vergen}";

        public int IdLinea { get; set; }

        public string DescLinea { get; set; }

        public int IdPromozione { get; set; }

        public string CodFrequenza { get; set; }

        public MyPromozione promozioneCorsa { get; set; }

        public List<MyNodo> listaNodi { get; set; }

        public string Note { get; set; }

        public string TelefonoBordoBus { get; set; }

        public Dictionary<int, int> ListaIdPromozioniApplicatePerPosto { get; set; }

        public List<MyPromozione> ListaPromozioniCorsa { get; set; }

        public decimal CostoP { get; set; }

        public List<int> ListaPostiPrenotati { get; set; }

        public int? IdVeicoloCorsa { get; set; }

        public MyVeicolo VeicoloCorsa { get; set; }
        public string ART { get; set; }
        public int? IdPrenotazioneAbbonamento { get; set; }

        /// <summary>
        /// True when promozioneCorsa has an Id above 0, or when ListaPromozioniCorsa has at least
        /// one entry. A promozioneCorsa with Id 0 counts as none.
        /// </summary>
        public bool HasPromo
        {
            get
            {
                if ((promozioneCorsa != null && promozioneCorsa.Id > 0) || (ListaPromozioniCorsa != null && ListaPromozioniCorsa.Count > 0)) {
                    return true;
                }
                return false;
            }
        }

        public HtmlWebViewSource TestoHtml
        {
            get
            {
                return _TestoHtml;
            }
            set
            {
                _TestoHtml = value;
                OnPropertyChanged("TestoHtml");
            }
        }

        /// <summary>
        /// Builds a new HtmlWebViewSource on each call and assigns it through TestoHtml so the
        /// change is reported. TestoHtml is never recomputed by itself, so this must be called
        /// again after the promotions change.
        /// </summary>
        public void setSourceHtml() {
            HtmlWebViewSource source = new HtmlWebViewSource();

            source.Html = @"<html><body>";

            source.Html = source.Html + "<div style='text-align:justify;padding:0px 10px;'>" + this.dettaglioPromoApplicate + "</div>";


            source.Html = source.Html + "</body></html>";

            this.TestoHtml = source;
        }

        /// <summary>
        /// Groups ListaPromozioniCorsa by Id and writes one paragraph per group, using the first
        /// item's Note and the group size. For example, three entries with Id 5 give one line
        /// ending "(x3)". Any non-null list takes precedence, so an empty list yields "" even when
        /// promozioneCorsa is set.
        /// </summary>
        public string dettaglioPromoApplicate
        {
            get
            {
                string temp = "";
                if (ListaPromozioniCorsa != null) {
                    var groupByPromoPerIdPromo = ListaPromozioniCorsa.GroupBy(l => l.Id);

                    foreach (var item in groupByPromoPerIdPromo) {
                        MyPromozione mypromo = item.ElementAt(0);
                        int quantitaPromo = item.Count();
                        temp = temp + "<p style='font-size:16px; color: black;'>- " + mypromo.Note + " (x" + quantitaPromo.ToString() + ")</p>";
                    }
                } else if (promozioneCorsa != null) {
                    // Reached only when the list is null. The promotion's Id is not checked here,
                    // so an Id-0 promotion still prints its Note.
                    temp += "<p style='font-size:16px; color: black;'>- " + this.promozioneCorsa.Note + "</p>";
                }
                return temp;

            }
            set
            {
            }
        }

        public string NodoOrigineEOrarioFormattati
        {
            get
            {
                var dnodo = DescNodoOrigine != null ? DescNodoOrigine.ToUpper() : "";

                // The colon is escaped because TimeSpan custom formats require it. OraP 7:05 with
                // "Centro" gives "07:05 => CENTRO"; a null node name leaves nothing after the
                // arrow.
                return $"{OraP.ToString(@"hh\:mm")} => {dnodo}";

            }
            set
            {
            }
        }

        /// <summary>
        /// Returns a fixed red hex when either end has a linked node. Otherwise it returns the
        /// "QuaternaryColor" application resource as hex, so that key must exist and hold a Color.
        /// </summary>
        public string BackgroundColorIntestazioneCorse
        {

            get
            {
                if (HasNodoCollegatoP || HasNodoCollegatoD) {
                    return "#FF0033";
                }

                return ((Color)Application.Current.Resources["QuaternaryColor"]).ToHex();

            }
            set
            {



            }
        }
        public string NodoDestinazioneEOrarioFormattati
        {
            get
            {
                var dnodo = DescNodoDestinazione != null ? DescNodoDestinazione.ToUpper() : "";
                // Same format as the origin label, using OraA and the destination name.
                return $"{OraA.ToString(@"hh\:mm")} => {dnodo}";

            }
            set
            {
            }
        }

        /// <summary>
        /// Finds the day offset of each end by dividing its stop minutes by 1440, then places OraP
        /// on day 1 and OraA on day 1 plus the difference. For example, OraP 22:00, OraA 06:00,
        /// SostaP 0 and SostaA 1500 give days 0 and 1, so 1 Jan 22:00 to 2 Jan 06:00 is 8h.
        /// </summary>
        public TimeSpan Durata
        {
            get
            {
                int ggDurataP = SostaP / (24 * 60);
                int ggDurataA = SostaA / (24 * 60);
                int ggDurata = ggDurataA - ggDurataP;
                DateTime start = new DateTime(2000, 1, 1).Add(OraP);
                // The day argument must be at least 1, so SostaA's day count must not be lower
                // than SostaP's.
                DateTime end = new DateTime(2000, 1, ggDurata + 1).Add(OraA);
                return end - start;
            }
        }

        /// <summary>
        /// _DataViaggio and _DescTesto are public fields; writing to them directly skips
        /// OnPropertyChanged.
        /// </summary>
        public DateTime _DataViaggio = DateTime.MinValue;

        public DateTime DataViaggio
        {
            get
            {
                return _DataViaggio;
            }
            set
            {
                _DataViaggio = value;
                OnPropertyChanged("DataViaggio");
            }
        }

        public string _DescTesto = "";


        public string DescTesto
        {
            get
            {
                return _DescTesto;
            }
            set
            {
                _DescTesto = value;
                OnPropertyChanged("DescTesto");
            }
        }

        public bool HasNodoCollegatoP
        {
            get
            {
                // A linked node counts only when it has a value above 0.
                if (IdNodoColP != null) {
                    if (IdNodoColP.Value > 0) {
                        return true;
                    }
                }
                return false;
            }
        }

        public bool HasNodoCollegatoD
        {
            get
            {
                if (IdNodoColD != null) {
                    if (IdNodoColD.Value > 0) {
                        return true;
                    }
                }
                return false;
            }
        }

        /// <summary>
        /// _HasCoinc and _MaxDataRitorno are private auto-properties that serve as backing stores
        /// for the notifying properties below.
        /// </summary>
        private bool _HasCoinc { get; set; }
        public bool HasCoinc
        {
            get
            {
                return _HasCoinc;
            }
            set
            {
                _HasCoinc = value;
                OnPropertyChanged("HasCoinc");
            }
        }

        private DateTime _MaxDataRitorno { get; set; }
        public DateTime MaxDataRitorno
        {
            get
            {
                return _MaxDataRitorno;
            }
            set
            {
                _MaxDataRitorno = value;
                OnPropertyChanged("MaxDataRitorno");
            }
        }

    }
}
