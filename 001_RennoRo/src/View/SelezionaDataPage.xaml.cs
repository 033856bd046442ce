/*
 * Shows a month calendar where the user picks one date from a given list, then writes that date
 * back into the global trip search state. The constructor picks the starting date, wraps it in a
 * SelezionaDataViewModel and draws the month through CreaGrigliaCalendario. The month buttons
 * change only the view model's month and year and redraw the grid, while tapping an enabled day
 * changes only the day number. Confirm combines year, month and day into a DateTime, stores it in
 * CorsaAndata or CorsaRitorno according to the TipoData given at construction, and pops the page;
 * cancel pops it without writing. Button handlers are attached in OnAppearing and detached in
 * OnDisappearing.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using RennoRo.Base;
using RennoRo.ViewModels;
using Xamarin.Essentials;
using Xamarin.Forms;
using Xamarin.Forms.Xaml;

namespace RennoRo.View
{
    [XamlCompilation(XamlCompilationOptions.Compile)]
    public partial class SelezionaDataPage : BasePage
    {
        /// <summary>
        /// Chooses which global trip entry the page reads its starting date from and writes the
        /// confirmed date to: Andata uses CorsaAndata, Ritorno uses CorsaRitorno.
        /// </summary>
        public enum TipoData
        {
            Andata,
            Ritorno
        }

        /// <summary>
        /// Typed copy of BindingContext, kept so handlers need no cast; it holds the selected day,
        /// month and year that the grid and confirm read.
        /// </summary>
        SelezionaDataViewModel ViewModel;
        /// <summary>
        /// Label currently showing the blue selection background, so a tap can clear it before
        /// highlighting the new one; a redraw reassigns it when it places the day equal to
        /// GiornoSelezionato.
        /// </summary>
        Label labelGiornoSelezionato;
        TipoData TipoDataDaImpostare;

        /// <summary>
        /// listaDateSelezionabili must hold at least one date, because First() throws
        /// InvalidOperationException on an empty list when the stored trip date is not found in it.
        /// </summary>
        public SelezionaDataPage(List<DateTime> listaDateSelezionabili, TipoData tipoDataDaImpostare)
        {
            InitializeComponent();
            this.TipoDataDaImpostare = tipoDataDaImpostare;

            var dataSelezionata = DateTime.Today;

            if (TipoDataDaImpostare == TipoData.Andata)
            {
                // IndexOf compares whole DateTime values, time of day included, so the stored trip
                // date is reused only when it equals a list entry exactly; otherwise the first
                // list entry becomes the start date, whether or not it is the earliest.
                if (listaDateSelezionabili.IndexOf(VariabiliGlobali.RicercaViaggioViewModelGlobal.CorsaAndata.DataViaggio) >= 0)
                    dataSelezionata = VariabiliGlobali.RicercaViaggioViewModelGlobal.CorsaAndata.DataViaggio;
                else
                    dataSelezionata = listaDateSelezionabili.First();
            }
            else
            {
                if (listaDateSelezionabili.IndexOf(VariabiliGlobali.RicercaViaggioViewModelGlobal.CorsaRitorno.DataViaggio) >= 0)
                    dataSelezionata = VariabiliGlobali.RicercaViaggioViewModelGlobal.CorsaRitorno.DataViaggio;
                else
                    dataSelezionata = listaDateSelezionabili.First();
            }

            // The grid is drawn from the view model's day, month and year rather than from
            // dataSelezionata, so the view model must exist before CreaGrigliaCalendario runs.
            BindingContext = new SelezionaDataViewModel(listaDateSelezionabili, dataSelezionata);
            ViewModel = BindingContext as SelezionaDataViewModel;

            CreaGrigliaCalendario(ViewModel.GiornoSelezionato, ViewModel.MeseSelezionato, ViewModel.AnnoSelezionato);
        }

        protected override void OnAppearing()
        {
            base.OnAppearing();

            // Subscribing here and unsubscribing in OnDisappearing keeps one handler per button
            // each time the page is shown again, so repeated appearances do not stack handlers.
            btnMeseIndietro.Clicked += OnCliccatoIndietroMese;
            btnMeseAvanti.Clicked += OnCliccatoAvantiMese;
            btnAnnulla.Clicked += OnCliccatoAnnulla;
            btnConferma.Clicked += OnCliccatoConferma;
        }

        protected override void OnDisappearing()
        {
            base.OnDisappearing();

            btnMeseIndietro.Clicked -= OnCliccatoIndietroMese;
            btnMeseAvanti.Clicked -= OnCliccatoAvantiMese;
            btnAnnulla.Clicked -= OnCliccatoAnnulla;
            btnConferma.Clicked -= OnCliccatoConferma;
        }

        /// <summary>
        /// Steps back one month, wrapping January to December of the previous year (1/2024 becomes
        /// 12/2023). GiornoSelezionato is left unchanged, so the redraw highlights the same day
        /// number in the new month if it exists there.
        /// </summary>
        private void OnCliccatoIndietroMese(object sender, EventArgs e)
        {
            if (ViewModel.MeseSelezionato > 1)
                ViewModel.MeseSelezionato--;
            else
            {
                ViewModel.MeseSelezionato = 12;
                ViewModel.AnnoSelezionato--;
            }

            CreaGrigliaCalendario(ViewModel.GiornoSelezionato, ViewModel.MeseSelezionato, ViewModel.AnnoSelezionato);
        }

        /// <summary>
        /// Mirror of the backward step: December wraps to January of the next year, so 12/2024
        /// becomes 1/2025, and the day number is carried over.
        /// </summary>
        private void OnCliccatoAvantiMese(object sender, EventArgs e)
        {
            if (ViewModel.MeseSelezionato < 12)
                ViewModel.MeseSelezionato++;
            else
            {
                ViewModel.MeseSelezionato = 1;
                ViewModel.AnnoSelezionato++;
            }

            CreaGrigliaCalendario(ViewModel.GiornoSelezionato, ViewModel.MeseSelezionato, ViewModel.AnnoSelezionato);
        }

        private void OnCliccatoAnnulla(object sender, EventArgs e)
        {
            Navigation.PopAsync();
        }

        /// <summary>
        /// Combines the shown year and month with the last picked day number; because month
        /// navigation keeps that number, the confirmed date falls in the month on screen, not
        /// necessarily the month where the day was tapped.
        /// </summary>
        private void OnCliccatoConferma(object sender, EventArgs e)
        {
            switch (TipoDataDaImpostare)
            {
                case TipoData.Andata:
                    VariabiliGlobali.RicercaViaggioViewModelGlobal.CorsaAndata.DataViaggio = new DateTime(ViewModel.AnnoSelezionato, ViewModel.MeseSelezionato, ViewModel.GiornoSelezionato);
                    break;
                case TipoData.Ritorno:
                    VariabiliGlobali.RicercaViaggioViewModelGlobal.CorsaRitorno.DataViaggio = new DateTime(ViewModel.AnnoSelezionato, ViewModel.MeseSelezionato, ViewModel.GiornoSelezionato);
                    break;
                default:
                    break;
            }

            Navigation.PopAsync();
        }

        /// <summary>
        /// Rebuilds the whole grid: row 0 holds the headers and days fill rows from 1 onward, seven
        /// columns with Monday in column 0. A day is black and tappable only when the view model's
        /// list contains that date, otherwise silver, and the day equal to giornoS gets the blue
        /// background.
        /// </summary>
        private void CreaGrigliaCalendario(int giornoS, int meseS, int annoS)
        {
            GridCalendario.Children.Clear();
            AddRigaIntestazione();

            DateTime myDate = new DateTime(annoS, meseS, 1);
            // DayOfWeek counts Sunday as 0, so Sunday maps to column 6 and every other day shifts
            // down by one; March 2024 starts on a Friday (5), so its day 1 lands in column 4.
            var giornoInizioMese = (int)myDate.DayOfWeek;

            var giorniMese = DateTime.DaysInMonth(annoS, meseS);
            var colonna = 0;
            if (giornoInizioMese == 0)
                colonna = 6;
            else
                colonna = giornoInizioMese - 1;
            var riga = 1;

            var coloreGiornoDisabilitato = Color.Silver;
            var coloreGiornoAbilitato = Color.Black;
            var coloreGiornoSelezionato = Color.FromHex("#03A9F4");


            for (int giorno = 1; giorno <= giorniMese; giorno++)
            {
                Label label = new Label()
                {
                    Text = giorno.ToString(),
                    HorizontalTextAlignment = TextAlignment.Center,
                    VerticalTextAlignment = TextAlignment.Center,
                };
                if (giorno == giornoS)
                {
                    label.BackgroundColor = coloreGiornoSelezionato;
                    labelGiornoSelezionato = label;
                }
                var dataCorrente = annoS.ToString() + "/" + meseS.ToString() + "/" + giorno.ToString();
                // Every day starts out disabled and turns black only if the search below finds its
                // date in the list.
                label.TextColor = coloreGiornoDisabilitato;
                for (int i = 0; i < ViewModel.ListaDateSelezionabili.Count; i++)
                {
                    // The "yyyy/M/d" format has no leading zeros and keeps '/' in any culture, so it
                    // matches the unpadded text built in dataCorrente (for example 2024/3/5).
                    if (ViewModel.ListaDateSelezionabili[i].ToString("yyyy/M/d", System.Globalization.CultureInfo.InvariantCulture) == dataCorrente)
                    {
                        label.TextColor = coloreGiornoAbilitato;
                        // Setting i past the end stops the scan after the first match.
                        i = ViewModel.ListaDateSelezionabili.Count;//per uscire dal for
                    }
                }
                GridCalendario.Children.Add(label, colonna, riga);
                colonna++;
                // After column 6 the counter reaches 7, so it wraps to 0 and moves down a row; a
                // 31-day month starting on Sunday puts day 1 in row 1 and days 30 and 31 in row 6.
                if (colonna % 7 == 0)
                {
                    colonna = 0;
                    riga++;
                }

                var tapGestureRecognizer = new TapGestureRecognizer();
                // Each label gets its own recognizer; the handler reads the day from the tapped
                // label's text and uses the colors captured from this redraw.
                tapGestureRecognizer.Tapped += (s, e) =>
                {
                    Label labelData = (s as Label);
                    // Silver text marks a day not in the list, so only black days change the
                    // selection.
                    if (labelData.TextColor != coloreGiornoDisabilitato && labelData.TextColor != coloreGiornoSelezionato)
                    {
                        // Only the day number changes here; month and year stay as displayed, and
                        // confirm combines all three.
                        ViewModel.GiornoSelezionato = Convert.ToInt32(labelData.Text);

                        // Null only when no label has been highlighted since the page was created.
                        if (labelGiornoSelezionato != null)
                        {
                            labelGiornoSelezionato.BackgroundColor = Color.Transparent;
                        }

                        labelGiornoSelezionato = labelData;
                        labelData.BackgroundColor = coloreGiornoSelezionato;
                    }
                };
                label.GestureRecognizers.Add(tapGestureRecognizer);
            }
        }

        /// <summary>
        /// Adds seven bold white-on-blue header labels to row 0, one in each column from 0 to 6, in
        /// the Monday-first order used for the day columns; the blue matches the selection color.
        /// </summary>
        private void AddRigaIntestazione()
        {
            GridCalendario.Children.Add(new Label()
            {
                BackgroundColor = Color.FromHex("#03A9F4"),
                TextColor = Color.White,
                HorizontalTextAlignment = TextAlignment.Center,
                VerticalTextAlignment = TextAlignment.Center,
                FontAttributes = FontAttributes.Bold,
                Text = "L"
            }, 0, 0);
            GridCalendario.Children.Add(new Label()
            {
                BackgroundColor = Color.FromHex("#03A9F4"),
                TextColor = Color.White,
                HorizontalTextAlignment = TextAlignment.Center,
                VerticalTextAlignment = TextAlignment.Center,
                FontAttributes = FontAttributes.Bold,
                Text = "Ma"
            },  1, 0);
            GridCalendario.Children.Add(new Label()
            {
                BackgroundColor = Color.FromHex("#03A9F4"),
                TextColor = Color.White,
                HorizontalTextAlignment = TextAlignment.Center,
                VerticalTextAlignment = TextAlignment.Center,
                FontAttributes = FontAttributes.Bold,
                Text = "Me"
            }, 2, 0);
            GridCalendario.Children.Add(new Label()
            {
                BackgroundColor = Color.FromHex("#03A9F4"),
                TextColor = Color.White,
                HorizontalTextAlignment = TextAlignment.Center,
                VerticalTextAlignment = TextAlignment.Center,
                FontAttributes = FontAttributes.Bold,
                Text = "G"
            }, 3, 0);
            GridCalendario.Children.Add(new Label()
            {
                BackgroundColor = Color.FromHex("#03A9F4"),
                TextColor = Color.White,
                HorizontalTextAlignment = TextAlignment.Center,
                VerticalTextAlignment = TextAlignment.Center,
                FontAttributes = FontAttributes.Bold,
                Text = "V"
            }, 4, 0);
            GridCalendario.Children.Add(new Label()
            {
                BackgroundColor = Color.FromHex("#03A9F4"),
                TextColor = Color.White,
                HorizontalTextAlignment = TextAlignment.Center,
                VerticalTextAlignment = TextAlignment.Center,
                FontAttributes = FontAttributes.Bold,
                Text = "S"
            }, 5, 0);
            GridCalendario.Children.Add(new Label()
            {
                BackgroundColor = Color.FromHex("#03A9F4"),
                TextColor = Color.White,
                HorizontalTextAlignment = TextAlignment.Center,
                VerticalTextAlignment = TextAlignment.Center,
                FontAttributes = FontAttributes.Bold,
                Text = "D"
            }, 6, 0);
        }
    }
}
