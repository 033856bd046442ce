/*
 * Builds one seat map for each group of cart reservations that share departure, run code,
 * timetable code and version fields, and leaves out reservations dated 9999-12-31. Each map is
 * parsed from the vehicle's encoded layout string into seat cells that carry a state and a colour.
 * Each map is then wrapped in a PiantinaAutobus view whose visibility is bound to the model's
 * Visibile flag, so the forward and back buttons switch maps by flipping that flag and rewriting
 * the title. A 100 ms timer counts down 15 minutes from the first cart reservation and empties the
 * cart when time runs out. PostoCliccato toggles a held seat between kept and to-move, or asks the
 * server to move a held seat onto a free one.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.Threading.Tasks;
using RennoRo.ContentView;
using RennoRo.Models;
using RennoRo.Services;
using RennoRo.View.Popup;
using Acr.UserDialogs;
using Xamarin.Forms;
using Xamarin.Forms.Xaml;
using RennoRo.Base;
using Rg.Plugins.Popup.Services;

namespace RennoRo.View
{
    [XamlCompilation(XamlCompilationOptions.Compile)]
    public partial class SceltaPosti : BasePage
    {
        /// <summary>
        /// Once true, the next OnTimerTick returns false and Device.StartTimer stops calling it. It
        /// is set when the page disappears and when the countdown expires.
        /// </summary>
        private bool StopTimer;
        /// <summary>
        /// Holds one map per reservation group, in grouping order. A map's index in this list
        /// drives the title counter and the forward/back navigation, which expect exactly one map
        /// with Visibile set to true.
        /// </summary>
        public List<MyPiantinaAutobus> oListaPiantine;

        /// <summary>
        /// All maps are built synchronously during construction, behind a loading dialog. The
        /// countdown timer is started from here and nowhere else.
        /// </summary>
        public SceltaPosti()
        {
            InitializeComponent();
            Inizializza();
        }
        protected override void OnAppearing()
        {
            base.OnAppearing();
            // Handlers are attached here and detached in OnDisappearing, so repeated appearances
            // do not stack duplicate subscriptions.
            ButtonAvantiPiantine.Clicked += ButtonAvantiPiantine_Clicked;
            ButtonIndietroPiantine.Clicked += ButtonIndietroPiantine_Clicked;
        }
        protected override void OnDisappearing()
        {

            base.OnDisappearing();
            StopTimer = true;
            ButtonAvantiPiantine.Clicked -= ButtonAvantiPiantine_Clicked;
            ButtonIndietroPiantine.Clicked -= ButtonIndietroPiantine_Clicked;
        }

        /// <summary>
        /// Turns the cart into seat-map models and views in two passes. The first pass parses every
        /// group's vehicle layout into MyPostoAutobus cells. The second pass creates one view per
        /// map and shows only the first. Any exception, including a null DataViaggio or codtracorsa
        /// hit by .Value, is caught and shown as an alert.
        /// </summary>
        private void Inizializza()
        {
            try
            {
                using (UserDialogs.Instance.Loading("Sto controllando i posti liberi...")) {
                    // Flattens every cart item's reservations, drops the 9999-12-31 placeholder
                    // dates and groups by an anonymous key. Anonymous types compare by value, so
                    // reservations on the same run and timetable versions land in one group and
                    // share one map.
                    var oDatiPrenotazioniRaggruppate = VariabiliGlobali.CarrelloViewModelGlobal.ListaDatiCarrello.SelectMany(p => p.ListPrenotazioni).ToList().Where(p => p.DataViaggio.Value.ToString("yyyy-MM-dd") != "9999-12-31").GroupBy(p => new { p.DataPartenzaCorsa, p.codtracorsa, p.codtraorario, p.verorario, p.vergen });
                    oListaPiantine = new List<MyPiantinaAutobus>();
                    foreach (var Pren in oDatiPrenotazioniRaggruppate)
                    {
                        // Every reservation in a group has the same key, so the first one supplies
                        // the run, the vehicle and the date fields reused for every cell.
                        MyPrenotazione oPrenotazione = Pren.First();
                        MyPiantinaAutobus oPiantina = new MyPiantinaAutobus();
                        oPiantina.ListaPrenotazioniCollegate = Pren.ToList();
                        oPiantina.DatiCorsa = oPrenotazione.corsaCollegata;

                        // Without a vehicle no cells are built, but the empty map is still added
                        // to the list at the end of the loop.
                        MyVeicolo oVeicolo = oPrenotazione.corsaCollegata.VeicoloCorsa;
                        if (oVeicolo != null)
                        {
                            // The layout is a ';'-separated list of rows whose first character is
                            // the floor digit. For example "10110;20000" gives the floor-1 row
                            // "10110", whose cells are "0110", and the floor-2 row "20000". Empty
                            // segments are skipped by the Length check.
                            List<string> righePiano1 = oVeicolo.CodificaPiantina.Split(';').Where(c => c.Length > 0 && c[0] == '1').ToList();
                            List<string> righePiano2 = oVeicolo.CodificaPiantina.Split(';').Where(c => c.Length > 0 && c[0] == '2').ToList();


                            // Shared by both floors, so floor-2 seat numbers continue after the
                            // last floor-1 seat instead of restarting at 1.
                            int numeroPosto = 0;


                            if (righePiano1 != null)
                            {
                                for (int row = 0; row < righePiano1.Count; row++)
                                {
                                    string rowCaratteri = righePiano1[row];
                                    // Starting at 1 skips the floor digit, so the cell at
                                    // character 1 becomes Colonna 0.
                                    for (int col = 1; col < rowCaratteri.Length; col++)
                                    {
                                        // DataPartenzaCorsa steps back from the travel date by
                                        // SostaP divided by 1440, the number of minutes in a day.
                                        // For example, a SostaP of 2880 moves the date two days
                                        // earlier. Every cell starts in UndefinedStatoPosto and
                                        // keeps its raw layout character in NumeroCodifica.
                                        MyPostoAutobus oPostoAutobus = new MyPostoAutobus
                                        {
                                            Riga = row,
                                            Colonna = col - 1,
                                            Piano = 1,
                                            DataPartenzaCorsa = oPrenotazione.DataViaggio.Value.AddDays(-(oPrenotazione.SostaP / (24 * 60))),
                                            Codtracorsa = oPrenotazione.codtracorsa.Value,
                                            Codtraorario = oPrenotazione.codtraorario,
                                            Verorario = oPrenotazione.verorario,
                                            Vergen = oPrenotazione.vergen,
                                            Stato = MyPostoAutobus.eStatoPosto.UndefinedStatoPosto,
                                            NumeroCodifica = rowCaratteri[col].ToString()
                                        };
                                        // A space is still added as an empty cell with no icon or
                                        // colour, so the grid keeps its positions.
                                        if (rowCaratteri[col] != ' ')
                                        {
                                            // '0' is a disabled, grey cell. PostoCliccato ignores
                                            // grey cells.
                                            if (rowCaratteri[col] == '0')
                                            {
                                                oPostoAutobus.Colore = Color.LightGray;
                                                oPostoAutobus.Stato = MyPostoAutobus.eStatoPosto.Disabilitato;
                                            }
                                            else if (rowCaratteri[col] == '1')
                                            {
                                                // '1' is a bookable seat. Numbers below 10 get a
                                                // leading space, so 7 becomes " 7" and 12 stays
                                                // "12", which keeps labels the same width.
                                                oPostoAutobus.Icona = "posto_passeggero_bus.png";
                                                numeroPosto++;
                                                oPostoAutobus.Numero = numeroPosto > 9 ? numeroPosto.ToString() : " " + numeroPosto.ToString();
                                                // A seat whose number matches one of this group's
                                                // own reservations is linked to that reservation and
                                                // shown green as held. Only when there is no match
                                                // is the run's list of booked seats checked, and a
                                                // match there blocks the seat in grey.
                                                var oPrenotazioneFinded = Pren.FirstOrDefault(p => p.NumeroPosto == numeroPosto);
                                                if (oPrenotazioneFinded != null)
                                                {
                                                    oPostoAutobus.PrenotazioneCollegata = oPrenotazioneFinded;
                                                    oPostoAutobus.Colore = Color.ForestGreen;
                                                    oPostoAutobus.Stato = MyPostoAutobus.eStatoPosto.Selezionato;
                                                }
                                                else if (Pren.First().corsaCollegata.ListaPostiPrenotati.Contains(numeroPosto))
                                                {
                                                    oPostoAutobus.Colore = Color.LightGray;
                                                    oPostoAutobus.Stato = MyPostoAutobus.eStatoPosto.Bloccato;
                                                }
                                            }
                                            else if (rowCaratteri[col] == '2')
                                            {
                                                // Two-column cells (2, 4 and 5) advance col an extra
                                                // step, so the second character of the pair is
                                                // consumed rather than read as its own cell. In
                                                // "1211", the '2' spans two columns and the next
                                                // cell read is the last '1'.
                                                col += 1;
                                                oPostoAutobus.ColSpan = 2;
                                                oPostoAutobus.Icona = "posto_autista_bus.png";
                                            }
                                            else if (rowCaratteri[col] == '3')
                                            {
                                                oPostoAutobus.Icona = "posto_hostess.png";
                                            }
                                            else if (rowCaratteri[col] == '4')
                                            {
                                                col += 1;
                                                oPostoAutobus.ColSpan = 2;
                                                oPostoAutobus.Icona = "scala.png";
                                            }
                                            else if (rowCaratteri[col] == '5')
                                            {
                                                col += 1;
                                                oPostoAutobus.ColSpan = 2;
                                                oPostoAutobus.Icona = "wc.png";
                                            }
                                            else if (rowCaratteri[col] == '6')
                                            {
                                                // '6' takes a seat number but is not matched against
                                                // reservations or the booked list, so it keeps its
                                                // default state.
                                                numeroPosto++;
                                                oPostoAutobus.Numero = numeroPosto > 9 ? numeroPosto.ToString() : " " + numeroPosto.ToString();
                                                oPostoAutobus.Icona = "posto_disabile_bus.png"; 
                                            }
                                            else if (rowCaratteri[col] == '7')
                                            {
                                                // '7' takes a seat number so later seats keep their
                                                // numbering, but the seat is always blocked grey.
                                                // PostoCliccato never frees cells coming from this
                                                // code.
                                                numeroPosto++;
                                                oPostoAutobus.Numero = numeroPosto > 9 ? numeroPosto.ToString() : " " + numeroPosto.ToString();
                                                oPostoAutobus.Icona = "posto_passeggero_bus.png";
                                                oPostoAutobus.Colore = Color.LightGray;
                                                oPostoAutobus.Stato = MyPostoAutobus.eStatoPosto.Bloccato;
                                            }
                                            else
                                            {
                                                // Any other character becomes a grey cell with no
                                                // number and no state change.
                                                oPostoAutobus.Colore = Color.LightGray;
                                            }
                                        }
                                        // Every cell, blank or not, is added in row-major order.
                                        // Two-column cells add a single entry.
                                        oPiantina.ListaPostiAutobus.Add(oPostoAutobus);
                                    }
                                }
                            }
                            if (righePiano2 != null)
                            {
                                if (righePiano2.Count() > 0)
                                {
                                    // Floor 2 is parsed only when at least one of its rows is not
                                    // exactly "00000" after the floor digit. A floor made only of
                                    // such rows is treated as absent and adds no cells.
                                    if (righePiano2.Count() != righePiano2.Where(c => c.Substring(1) == "00000").Count())
                                    {
                                        for (int row = 0; row < righePiano2.Count(); row++)
                                        {
                                            string rowCaratteri = righePiano2[row];
                                            for (int col = 1; col < rowCaratteri.Length; col++)
                                            {
                                                // Same cell rules as floor 1, with Piano set to 2.
                                                // Riga restarts at 0 for this floor, while
                                                // numeroPosto keeps counting from floor 1.
                                                MyPostoAutobus oPostoAutobus = new MyPostoAutobus
                                                {
                                                    Riga = row,
                                                    Colonna = col - 1,
                                                    Piano = 2,
                                                    DataPartenzaCorsa = oPrenotazione.DataViaggio.Value.AddDays(-(oPrenotazione.SostaP / (24 * 60))),
                                                    Codtracorsa = oPrenotazione.codtracorsa.Value,
                                                    Codtraorario = oPrenotazione.codtraorario,
                                                    Verorario = oPrenotazione.verorario,
                                                    Vergen = oPrenotazione.vergen,
                                                    Stato = MyPostoAutobus.eStatoPosto.UndefinedStatoPosto,
                                                    NumeroCodifica = rowCaratteri[col].ToString()
                                                };
                                                if (rowCaratteri[col] != ' ')
                                                {
                                                    if (rowCaratteri[col] == '0')
                                                    {
                                                        oPostoAutobus.Colore = Color.LightGray;
                                                        oPostoAutobus.Stato = MyPostoAutobus.eStatoPosto.Disabilitato;
                                                    }
                                                    else if (rowCaratteri[col] == '1')
                                                    {
                                                        oPostoAutobus.Icona = "posto_passeggero_bus.png";
                                                        numeroPosto++;
                                                        oPostoAutobus.Numero = numeroPosto > 9 ? numeroPosto.ToString() : " " + numeroPosto.ToString();
                                                        var oPrenotazioneFinded = Pren.FirstOrDefault(p => p.NumeroPosto == numeroPosto);
                                                        if (oPrenotazioneFinded != null)
                                                        {
                                                            oPostoAutobus.PrenotazioneCollegata = oPrenotazioneFinded;
                                                            oPostoAutobus.Colore = Color.ForestGreen;
                                                            oPostoAutobus.Stato = MyPostoAutobus.eStatoPosto.Selezionato;
                                                        }
                                                        else if (Pren.First().corsaCollegata.ListaPostiPrenotati.Contains(numeroPosto))
                                                        {
                                                            oPostoAutobus.Colore = Color.LightGray;
                                                            oPostoAutobus.Stato = MyPostoAutobus.eStatoPosto.Bloccato;
                                                        }
                                                    }
                                                    else if (rowCaratteri[col] == '2')
                                                    {
                                                        col += 1;
                                                        oPostoAutobus.ColSpan = 2;
                                                        oPostoAutobus.Icona = "posto_autista_bus.png";
                                                    }
                                                    else if (rowCaratteri[col] == '3')
                                                    {
                                                        oPostoAutobus.Icona = "posto_hostess.png";
                                                    }
                                                    else if (rowCaratteri[col] == '4')
                                                    {
                                                        col += 1;
                                                        oPostoAutobus.ColSpan = 2;
                                                        oPostoAutobus.Icona = "scala.png";
                                                    }
                                                    else if (rowCaratteri[col] == '5')
                                                    {
                                                        col += 1;
                                                        oPostoAutobus.ColSpan = 2;
                                                        oPostoAutobus.Icona = "wc.png";
                                                    }
                                                    else if (rowCaratteri[col] == '6')
                                                    {
                                                        numeroPosto++;
                                                        oPostoAutobus.Numero = numeroPosto > 9 ? numeroPosto.ToString() : " " + numeroPosto.ToString();
                                                        oPostoAutobus.Icona = "posto_disabile_bus.png";
                                                    }
                                                    else if (rowCaratteri[col] == '7')
                                                    {
                                                        numeroPosto++;
                                                        oPostoAutobus.Numero = numeroPosto > 9 ? numeroPosto.ToString() : " " + numeroPosto.ToString();
                                                        oPostoAutobus.Icona = "posto_passeggero_bus.png";
                                                        oPostoAutobus.Colore = Color.LightGray;
                                                        oPostoAutobus.Stato = MyPostoAutobus.eStatoPosto.Bloccato;
                                                    }
                                                    else
                                                    {
                                                        oPostoAutobus.Colore = Color.LightGray;
                                                    }
                                                }
                                                oPiantina.ListaPostiAutobus.Add(oPostoAutobus);
                                            }
                                        }
                                    }
                                }
                            }
                        }
                        // Added even when no vehicle was found, so the map count always equals the
                        // number of reservation groups.
                        oListaPiantine.Add(oPiantina);
                    }


                    int counter = 0;
                    foreach (MyPiantinaAutobus oPiantina in oListaPiantine)
                    {
                        counter++;
                        PiantinaAutobus oNuovaPiantinaGrafica = new PiantinaAutobus();
                        // Only the first map is switched on here. The forward and back handlers
                        // later move the flag from one map to another.
                        if (counter == 1)
                        {
                            oPiantina.Visibile = true;
                        }
                        oNuovaPiantinaGrafica.BindingContext = oPiantina;
                        // The view's IsVisible follows the model's Visibile property through this
                        // binding. The navigation buttons rely on it to show one map at a time.
                        oNuovaPiantinaGrafica.SetBinding(VisualElement.IsVisibleProperty, "Visibile");


                        oNuovaPiantinaGrafica.Inizializza(this);
                        FlexLayoutListaPiantine.Children.Add(oNuovaPiantinaGrafica);
                    }
                    // The page always opens on the first map, so the title starts at "1/N", where
                    // N is the number of maps.
                    this.Title = "Scelta Posti (" + "1/" + oListaPiantine.Count() + ")";
                    // Ticks every 100 ms for as long as OnTimerTick returns true.
                    Device.StartTimer(TimeSpan.FromMilliseconds(100), OnTimerTick);
                }
            }
            catch (Exception ex)
            {
                // The alert is posted to the main thread because this runs from the constructor,
                // while the page may not be shown yet.
                Device.BeginInvokeOnMainThread(async () =>
                {
                    await UserDialogs.Instance.AlertAsync(ex.Message, "ATTENZIONE", "OK");
                });
            }
        }
        private bool OnTimerTick()
        {
            // The deadline is 15 minutes after the DataOraPrenotazione of the first reservation in
            // the unfiltered cart. Placeholder-dated reservations count here too.
            DateTime DataOraScadenzaTotale = VariabiliGlobali.CarrelloViewModelGlobal.ListaDatiCarrello.SelectMany(p => p.ListPrenotazioni).First().DataOraPrenotazione.Value.AddMinutes(15);
            DateTime DataOra = DateTime.Now;
            TimeSpan TimeSpanMancante = DataOraScadenzaTotale - DataOra;
            // Only the Minutes and Seconds components are shown. With 14 minutes 5.7 seconds left,
            // the label reads "14m 5s".
            string sConteggio = string.Format("{0}m {1}s", TimeSpanMancante.Minutes, TimeSpanMancante.Seconds);
            LabelCountDown.Text = "I tuoi posti sono riservati per i prossimi " + sConteggio;

            // The Minutes component is 0 once less than a minute is left. With 45 seconds
            // remaining, the emptying warning appears and then stays visible.
            if (TimeSpanMancante.Minutes <= 0)
            {
                if (LabelWarningSvuotamentoCarrello.IsVisible == false)
                {
                    LabelWarningSvuotamentoCarrello.IsVisible = true;
                }

            }

            // On expiry the timer flag is set so this tick's return value stops the timer. The
            // cart is cleared, and the app returns to the root page only after the user dismisses
            // the alert.
            if (TimeSpanMancante.TotalSeconds <= 0)
            {
                StopTimer = true;
                string messaggio = "Sessione scaduta!\nAbbiamo dovuto svuotare il tuo carrello.\nPossiamo riservare i tuoi posti a sedere solo per 15 minuti.\nRicerca e prenota nuovamente il tuo viaggio.\nGrazie.";
                Device.BeginInvokeOnMainThread(async () =>
                {
                    await UserDialogs.Instance.AlertAsync(messaggio, "Attenzione");
                    VariabiliGlobali.CarrelloViewModelGlobal.ListaDatiCarrello.Clear();

                    await Navigation.PopToRootAsync();
                });
            }
            // Returning true keeps Device.StartTimer running, and returning false ends it.
            return !StopTimer;
        }
        /// <summary>
        /// Opens the run-info popup for whichever map is currently visible and does nothing when
        /// none is visible.
        /// </summary>
        private async void OnClickInfoCorsa(object sender, EventArgs e)
        {
            try
            {
                var oPiantinaVisibile = oListaPiantine.FirstOrDefault(p => p.Visibile == true);
                if (oPiantinaVisibile != null)
                {
                    await PopupNavigation.Instance.PushAsync(new PopupInfoCorsaSceltaPosti(oPiantinaVisibile));
                }
            }
            catch (Exception ex)
            {
                await UserDialogs.Instance.AlertAsync(ex.Message, "ATTENZIONE", "OK");
            }
        }
        /// <summary>
        /// Grey cells and cells without a visible number (driver, stairs, toilet, host) are
        /// ignored. Clicking a green held seat marks it orange as the one to move, and clicking an
        /// orange seat makes it green again. Clicking any other numbered seat asks the server to
        /// move a held seat there, then refreshes the blocked seats on the visible map from the
        /// server's list.
        /// </summary>
        public async Task PostoCliccato(MyPostoAutobus oPostoCliccato)
        {
            ServiziBase oServiziService = null;
            try
            {

                if (oPostoCliccato.Colore != Color.LightGray)
                {
                    if (oPostoCliccato.Numero != null)
                    {
                        if (oPostoCliccato.Numero.Trim().Length > 0)
                        {
                            using (UserDialogs.Instance.Loading("Sto controllando i posti liberi..."))
                            {
                                if (oPostoCliccato.Colore == Color.ForestGreen)
                                {
                                    oPostoCliccato.Colore = Color.Orange;
                                    oPostoCliccato.Stato = MyPostoAutobus.eStatoPosto.DaSpostare;

                                }
                                else if (oPostoCliccato.Colore == Color.Orange)
                                {
                                    oPostoCliccato.Colore = Color.ForestGreen;
                                    oPostoCliccato.Stato = MyPostoAutobus.eStatoPosto.Selezionato;
                                }
                                else
                                {
                                    // A service object is created with the global credentials only
                                    // for the server-check branch. The toggles above never call
                                    // the server.
                                    oServiziService = new ServiziBase(VariabiliGlobali.Username, VariabiliGlobali.Password);
                                    MyPiantinaAutobus oPiantina = oListaPiantine.FirstOrDefault(p => p.Visibile == true);
                                    // The orange seat the user chose to move comes first. Without
                                    // one, the first green held seat on the visible map is moved
                                    // instead.
                                    MyPostoAutobus oPostoDaSpostare = oPiantina.ListaPostiAutobus.Where(p => p.Stato == MyPostoAutobus.eStatoPosto.DaSpostare).FirstOrDefault();
                                    if (oPostoDaSpostare == null)
                                    {
                                        oPostoDaSpostare = oPiantina.ListaPostiAutobus.Where(p => p.Stato == MyPostoAutobus.eStatoPosto.Selezionato).FirstOrDefault();
                                    }
                                    if (oPostoDaSpostare != null)
                                    {
                                        // The first item being true (the server made the
                                        // substitution) triggers the local move: the clicked seat
                                        // becomes the held green seat and takes over the
                                        // reservation, and the old seat turns white and free.
                                        var oRisultato = await oServiziService.ControlloPostoLibero(oPostoDaSpostare.PrenotazioneCollegata.Id, Convert.ToInt32(oPostoCliccato.Numero));
                                        // Item1 says whether the server moved the reservation, and
                                        // Item2 lists seat numbers now taken on the run.
                                        bool bSostituzioneEffetuata = oRisultato.Item1;
                                        List<int> listaPostiOccupati = oRisultato.Item2;
                                        if (bSostituzioneEffetuata)
                                        {
                                            oPostoCliccato.Colore = Color.ForestGreen;
                                            oPostoCliccato.Stato = MyPostoAutobus.eStatoPosto.Selezionato;
                                            oPostoCliccato.PrenotazioneCollegata = oPostoDaSpostare.PrenotazioneCollegata;
                                            oPostoDaSpostare.Colore = Color.White;
                                            oPostoDaSpostare.Stato = MyPostoAutobus.eStatoPosto.UndefinedStatoPosto;
                                            oPostoDaSpostare.PrenotazioneCollegata = null;
                                        }
                                        // All blocked seats except code '7' are first reset to
                                        // free white and then re-blocked from the server's list.
                                        // The server's current occupancy therefore replaces the
                                        // blocked set that was built when the page loaded.
                                        foreach (var oPostoChecked in oPiantina.ListaPostiAutobus)
                                        {
                                            if (oPostoChecked.Stato == MyPostoAutobus.eStatoPosto.Bloccato)
                                            {
                                                if (oPostoChecked.NumeroCodifica != "7")
                                                {
                                                    oPostoChecked.Colore = Color.White;
                                                    oPostoChecked.Stato = MyPostoAutobus.eStatoPosto.UndefinedStatoPosto;
                                                }
                                            }
                                            // Convert.ToInt32 accepts the padded labels (" 7"
                                            // gives 7) and returns 0 for cells whose Numero is
                                            // null.
                                            if (listaPostiOccupati.Contains(Convert.ToInt32(oPostoChecked.Numero)))
                                            {
                                                oPostoChecked.Colore = Color.LightGray;
                                                oPostoChecked.Stato = MyPostoAutobus.eStatoPosto.Bloccato;
                                            }
                                        }
                                    }
                                }
                            }
                        }
                    }

                }
            }
            catch (Exception ex)
            {
                await UserDialogs.Instance.AlertAsync(ex.Message, "ATTENZIONE", "OK");
            }


        }
        /// <summary>
        /// Shows the previous map when the visible map is not the first. From the first map, or
        /// when no map is visible (IndexOf gives -1), it leaves the page.
        /// </summary>
        private async void ButtonIndietroPiantine_Clicked(object sender, EventArgs e)
        {
            try
            {

                var oPiantinaVisibile = oListaPiantine.FirstOrDefault(p => p.Visibile == true);
                var oposizioneOldPiantina = oListaPiantine.IndexOf(oPiantinaVisibile);
                if (oposizioneOldPiantina > 0)
                {
                    oPiantinaVisibile.Visibile = false;
                    oListaPiantine[oposizioneOldPiantina - 1].Visibile = true;
                    // The old zero-based index equals the new one-based position. Moving back from
                    // index 2 shows "2/N".
                    this.Title = "Scelta Posti (" + oposizioneOldPiantina + "/" + oListaPiantine.Count() + ")";
                }
                else
                {
                    await App.root.Detail.Navigation.PopAsync();

                }
            }
            catch (Exception ex)
            {
                await UserDialogs.Instance.AlertAsync(ex.Message, "ATTENZIONE", "OK");
            }

        }
        /// <summary>
        /// Shows the next map until the last one. From the last map it moves on to payment.
        /// </summary>
        private async void ButtonAvantiPiantine_Clicked(object sender, EventArgs e)
        {
            try
            {
                var oPiantinaVisibile = oListaPiantine.FirstOrDefault(p => p.Visibile == true);
                var oposizioneOldPiantina = oListaPiantine.IndexOf(oPiantinaVisibile);
                if (oposizioneOldPiantina < oListaPiantine.Count - 1)
                {
                    oPiantinaVisibile.Visibile = false;
                    oListaPiantine[oposizioneOldPiantina + 1].Visibile = true;
                    // The old index plus 2 is the new one-based position. Moving forward from
                    // index 0 shows "2/N".
                    this.Title = "Scelta Posti (" + (oposizioneOldPiantina + 2) + "/" + oListaPiantine.Count() + ")";
                }
                else
                {
                    await App.root.Detail.Navigation.PushAsync(new Pagamento());
                    // The seat page is removed after payment is pushed, so going back from payment
                    // skips seat selection.
                    App.root.Detail.Navigation.RemovePage(this);
                }
            }
            catch (Exception ex)
            {
                await UserDialogs.Instance.AlertAsync(ex.Message, "ATTENZIONE", "OK");
            }
        }
    }
}
