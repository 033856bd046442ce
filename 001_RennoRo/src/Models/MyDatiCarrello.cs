/*
 * Holds one cart entry, its bookings and the search behind them, and derives the totals, promotion
 * flags and formatted trip texts the UI binds to. Most derived values are recomputed on every read
 * from ListPrenotazioni, Ricerca, AbbonamentoVM or ElencoCarnet, so those must be set first.
 * ISCarnet switches the cost formula and the first two trip texts between a carnet purchase and a
 * trip. TestoHtml changes only when setSourceHtml is called.
 */
using RennoRo.Base;
using System;
using System.Collections.Generic;
using System.Linq;
using Xamarin.Forms;

namespace RennoRo.Models
{
	public class MyDatiCarrello : BaseModel
    {
		public int Index { get; set; }
		public string Key { get; set; }
        public List<MyPrenotazione> ListPrenotazioni { get; set; }
        public DatiRicerca Ricerca { get; set; }
		public bool ISCarnet { get; set; }
		public bool HasCoinc { get; set; }
		public string TipoPagamento { get; set; }

		public List<MyPromozione> ListaPromoApplicabili { get; set; }

		public AbbonamentoViewModel AbbonamentoVM { get; set; }
		public CarnetViewModel ElencoCarnet { get; set; }
		/// <summary>
		/// True as soon as any CarnetViewModel is attached, whatever it contains.
		/// </summary>
		public bool HasCarnetApplicabili { get { return ElencoCarnet != null; } set { } }

		public bool HasPromo { get {return HasPromoApplicata || HasPromoApplicabili;} set {} }

		private bool _HasPromoApplicata { get; set; }
		public bool HasPromoApplicata
		{
			get
			{
				// Each read overwrites the backing field from the bookings, so a value given to
				// the setter is lost; only its notification has effect. Throws if ListPrenotazioni
				// is null.
				_HasPromoApplicata = ListPrenotazioni.Any(p => p.promozioneCollegata != null && p.promozioneCollegata.Id > 0);
				return _HasPromoApplicata;
			}
			set
			{
				_HasPromoApplicata = value;
				OnPropertyChanged("HasPromoApplicata");
			}
		}

		public bool HasPromoApplicabili
		{
			get
			{
				// True when there are promotions to apply, or when one is already applied manually
				// (automatic calculation off) and no carnet is offered.
				return (
						(ListaPromoApplicabili != null && ListaPromoApplicabili.Count > 0)//se c'è qualcosa da applicare..
					   || //oppure..
					   (
							HasPromoApplicata//è stata selezionato il bottone di applica promozione..
							&& false == VariabiliGlobali.ConfigurazioneApp.CalcolaPromozioniAutomaticamente//la promo è manuale
							&& ElencoCarnet == null//non ci sono carnet da applicare..
						)
					   );
			}
			set
			{
			}
		}

		private bool _HasAbbonamentoApplicato { get; set; }
		public bool HasAbbonamentoApplicato
		{
			get
			{
				// Applied only with a booking whose Id is positive; as above, the getter replaces
				// whatever the setter stored.
				_HasAbbonamentoApplicato =  AbbonamentoVM != null && AbbonamentoVM.PrenoAbbonamento != null && AbbonamentoVM.PrenoAbbonamento.Id > 0;
                return _HasAbbonamentoApplicato;
			}
			set
			{
				_HasAbbonamentoApplicato = value;
				OnPropertyChanged("HasAbbonamentoApplicato");
			}
		}

		HtmlWebViewSource _TestoHtml;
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
		/// Wraps the promotion detail in a justified HTML page and assigns it through TestoHtml so
		/// bound views get notified.
		/// </summary>
		public void setSourceHtml()
		{
			HtmlWebViewSource html = new HtmlWebViewSource();

			html.Html = "<html><body>";
			html.Html = html.Html + "<div style='text-align:justify;padding:0px 10px;'>" + dettaglioPromoApplicate + "</div>";
			html.Html += "</body></html>";

			TestoHtml = html;
		}

		public string dettaglioPromoApplicate
		{
			get
			{
				string ret = "";

				List<MyPromozione> ListPromoApplicate = new List<MyPromozione>();
				foreach (var item in ListPrenotazioni)
				{
					// Skips bookings whose linked trip has a connection, and any booking lacking
					// either a promotion or a trip.
					if (item.promozioneCollegata != null && item.corsaCollegata != null && !item.corsaCollegata.HasCoinc)
					{
						ListPromoApplicate.Add(item.promozioneCollegata);
					}
				}

				// Grouping by Id counts repeats: three bookings sharing one promotion produce a
				// single line ending with (x3), using the first one's Note.
				var ListMyPromo = ListPromoApplicate.GroupBy(l => l.Id);
				foreach (var item in ListMyPromo)
				{
					MyPromozione miaPromo = item.ElementAt(0);
					int quantita = item.Count();
					ret += "<p style='font - size:16px; color: black;'>" + "- " + miaPromo.Note + " (x" + quantita + ")" + "</p>";
				}

				return ret;
			}
			set { }
		}

		private decimal? _CostoTotale { get; set; }
		public decimal? CostoTotale
		{
			get
			{
				if (ISCarnet)
				{
					// A carnet sums each booking's cost once; a null Costo makes Value throw.
					_CostoTotale = ListPrenotazioni.Sum(p => p.Costo.Value);
				}
				else
				{
					// A trip multiplies cost by booked seats: 4.50 with 2 seats and 2.00 with 1
					// give 11.00 before the supplement; a null Costo yields a null term, which Sum
					// skips.
					_CostoTotale = ListPrenotazioni.Sum(p => p.Costo * p.PostiPrenotati.Value);
				}

				_CostoTotale += CostoTotaleSupplemento;
				return _CostoTotale;
			}
			set
			{
				_CostoTotale = value;
				OnPropertyChanged("CostoTotale");
			}
		}

		public decimal CostoTotaleSupplemento { get; set; }

		public string AndataDataOraPartenzaFormattata
		{
			get
			{
				if (ISCarnet)
				{
					// Needs Titoli with at least one entry.
					return "Acquisto: " + Titoli[0].Descrizione.ToUpper();
				}
				else
				{
					return "A: " + Ricerca.dataP.ToString("dddd, dd/MM/yyyy") + " - " + Ricerca.OraP.ToString(@"hh\:mm");
				}
			}
			set { }
		}

		public string AndataDataOraArrivoFormattata
		{
			get
			{
				if (ISCarnet)
				{
					return "Validità: " + ListPrenotazioni[0].DataInizioVal.ToString("dd/MM/yyyy") + " - " + ListPrenotazioni[0].DataFineVal.Value.ToString("dd/MM/yyyy");
				}
				else
				{
					// Departure date plus departure time plus duration: 08:30 with 2:45 gives
					// 11:15, rolling into the next day past midnight.
					DateTime dataOraArrivo = Ricerca.dataP.Add(Ricerca.OraP + Ricerca.DurataAndata);
					return "Arrivo: " + dataOraArrivo.ToString("dddd, dd/MM/yyyy - HH:mm");
				}
			}
			set { }

		}

		public string RitornoDataOraPartenzaFormattata
		{
			get
			{
				string ret = "R: ";
				if (Ricerca.dataR.HasValue)
				{
					ret += Ricerca.dataR.Value.ToString("dddd, dd/MM/yyyy") + " - " + Ricerca.OraR.ToString(@"hh\:mm");
				}
				return ret;
			}
			set { }
		}

		public string RitornoDataOraArrivoFormattata
		{
			get
			{
				string ret = "Arrivo: ";
				if (Ricerca.dataR.HasValue)
				{
					DateTime dataOraArrivo = Ricerca.dataR.Value.Add(Ricerca.OraR + Ricerca.DurataRitorno);
					ret += dataOraArrivo.ToString("dddd, dd/MM/yyyy - HH:mm");
				}
				return ret;
			}
			set { }
		}

        public string TextColorRitornoDataOraPartenza
        {

            get
            {
                MyPrenotazione miaPrenot = ListPrenotazioni.FirstOrDefault(p => p.corsaCollegata != null && p.corsaCollegata.AoR == "R");
                // Red when a return journey was searched and the first booking on an R trip has
                // IdNodoD other than Ricerca.idNodoDa or IdNodoO other than Ricerca.idNodoA; black
                // otherwise, including when none exists.
                if (Ricerca.AR
                    && ((miaPrenot != null && miaPrenot.IdNodoD != Ricerca.idNodoDa)
                    || (miaPrenot != null && miaPrenot.IdNodoO != Ricerca.idNodoA)))
                    return "#FF0033";
                else return "#000000";
            }
            set
            {
            }
        }


		public List<MyTitolo> _Titoli { get; set; }
		public List<MyTitolo> Titoli
		{
			get
			{
				return _Titoli;
			}
			set
			{
                _Titoli = value;

                string plat = Device.RuntimePlatform.ToLower();

                // Height is rows times a per-row size: 27 by default and on UWP, 30 on Android, 40
                // on iOS, so four titles on iOS give 160; a null list throws here.
                AltezzaListViewTitoli = 27 * _Titoli.Count;

                switch (plat)
                {
                    case "android":
                        AltezzaListViewTitoli = 30 * _Titoli.Count;
                        break;
                    case "ios":
                        AltezzaListViewTitoli = 40 * _Titoli.Count;
                        break;
                    case "uwp":

                        break;
                    default:
                        break;
                }

				OnPropertyChanged("Titoli");
			}
		}

		int _AltezzaListViewTitoli;
		public int AltezzaListViewTitoli
		{
			get
			{
				return _AltezzaListViewTitoli;
			}
			set
			{
				_AltezzaListViewTitoli = value;
				OnPropertyChanged("AltezzaListViewTitoli");
			}
		}


		public bool ApriDettaglio
		{
			get
			{
				return _ApriDettaglio;
			}
			set
			{
				_ApriDettaglio = value;
				OnPropertyChanged("ApriDettaglio");
			}
		}
		bool _ApriDettaglio = true;

	}
}
