/*
 * Shows one booked trip and its linked return, when there is one. The page displays a total cost,
 * an info toolbar button, QR codes that appear only around travel time, and actions to change the
 * date, cancel, repeat the trip, reprint it or open the return leg. The constructor works on a
 * JSON copy of the booking. Load then builds the toolbar, adds the cost of any history entry
 * chained to the booking, and generates the QR views. The repeat and date-change actions check
 * server data through ServiziBase and write the results into the shared
 * VariabiliGlobali.RicercaViaggioViewModelGlobal before navigating. Failures end in an alert that
 * shows the exception message.
 */
using RennoRo.Models;
using RennoRo.Services;
using RennoRo.ViewModels;
using Newtonsoft.Json;
using Rg.Plugins.Popup.Services;
using System;
using System.Collections.Generic;
using System.Linq;
using System.Threading.Tasks;
using Xamarin.Essentials;
using Xamarin.Forms;
using Xamarin.Forms.Xaml;
using ZXing.Net.Mobile.Forms;

namespace RennoRo.View
{
    public partial class DettaglioViaggioPage : Base.BasePage
    {
        /// <summary>
        /// Same object as BindingContext, kept with its real type so the code can read the booking
        /// and set CostoTotale without casting each time.
        /// </summary>
        private DettaglioViaggioViewModel ViewModel;
        /// <summary>
        /// Re-entry guard for GestisciOperazioniPossibili. Nothing awaits between setting and
        /// clearing it, so it is false again as soon as ActionSheet returns, not when the user
        /// picks an option.
        /// </summary>
        private bool InGestioneOperazioniPossibili = false;

        public DettaglioViaggioPage(MyPrenotazione oPreno)
        {
            InitializeComponent();
            // The JSON round-trip gives the page its own copy of the booking, so later edits such
            // as those in ControlloRipetiViaggio leave the caller's object unchanged.
            this.BindingContext = new DettaglioViaggioViewModel()
            {
                Prenotazione = JsonConvert.DeserializeObject<MyPrenotazione>(JsonConvert.SerializeObject(oPreno))
            };
            this.ViewModel = this.BindingContext as DettaglioViaggioViewModel;
            // Load reads this.ViewModel, so it must run after the assignment above.
            Load();
        }

        protected override void OnAppearing()
        {
            base.OnAppearing();

            // Handlers are attached on each appearance and detached on each disappearance, so
            // pushing and popping pages over this one never leaves a button with two
            // subscriptions.
            ButtonRipetiViaggio.Clicked += OnRipetiViaggioClicked;
            ButtonRistampaViaggio.Clicked += OnRistampaViaggioClicked;
        }

        protected override void OnDisappearing()
        {
            base.OnDisappearing();

            ButtonRipetiViaggio.Clicked -= OnRipetiViaggioClicked;
            ButtonRistampaViaggio.Clicked -= OnRistampaViaggioClicked;
        }

        /// <summary>
        /// Runs two animations on ImmagineAnimata with a 16 ms step and a 2000 ms length: a scale
        /// from 1 to 2 and a full turn from 0 to 360 degrees. Both repeat callbacks return true, so
        /// each animation keeps restarting.
        /// </summary>
        public void AvviaAnimazione()
        {
            Animation myAnimation = new Animation(v => ImmagineAnimata.Scale = v, 1, 2, Easing.SinIn);
            Animation myAnimation2 = new Animation(v => ImmagineAnimata.Rotation = v, 0, 360);

            myAnimation.Commit(this, "animazione1", 16, 2000, Easing.Linear, (v, c) => { }, () => true);
            myAnimation2.Commit(this, "animazione2", 16, 2000, null, (v, c) => { }, () => true);
        }

        private void Load()
        {
            List<string> listaOperazioni = new List<string>();
            // Starts empty so the count test below still works when there is no return leg.
            List<string> listaOperazioniRitorno = new List<string>();
            listaOperazioni = this.ViewModel.Prenotazione.GetOperazioniPermesse(true);
            if (this.ViewModel.Prenotazione.HasRitorno)
            {
                listaOperazioniRitorno = this.ViewModel.Prenotazione.PrenotazioneCollegata.GetOperazioniPermesse(true);
            }

            // The info button is added when either leg allows at least one operation. It only
            // shows the configured text in a popup and runs no operation itself.
            if (listaOperazioni.Count > 0 || listaOperazioniRitorno.Count > 0)
            {
                ToolbarItem toolbarItemGestioneOperazioni = new ToolbarItem()
                {
                    IconImageSource = "icona_info_bianca.png",
                    Text = "info",
                    Priority = 0
                };
                toolbarItemGestioneOperazioni.Clicked += async (s, e) =>
                {
                    MyInfoPopup oMyInfoPopup = new MyInfoPopup()
                    {
                        Testo = VariabiliGlobali.ConfigurazioneApp.InfoModificaPrenotazione
                    };
                    await PopupNavigation.Instance.PushAsync(new View.Popup.PopupInfo(oMyInfoPopup), true);
                };
                this.ToolbarItems.Add(toolbarItemGestioneOperazioni);
            }

            // The total starts from this booking's cost and adds the first history entry whose
            // IdCoinc equals this booking's Id. For example, 12.50 plus a chained 8.00 gives
            // 20.50.
            this.ViewModel.CostoTotale = (double)this.ViewModel.Prenotazione.Costo;
            var prenotazioneCollegata = VariabiliGlobali.MyPrenotatoViewModelGlobal.ListaStoricoPrenotazioni.Where(p => p.IdCoinc == this.ViewModel.Prenotazione.Id).FirstOrDefault();
            if (prenotazioneCollegata != null)
            {
                this.ViewModel.CostoTotale += (double)prenotazioneCollegata.Costo;
            }

            GeneraVisualizzaQRCode();
        }

        /// <summary>
        /// Builds a QR view for a leg only on that leg's departure day, and only while the current
        /// time is inside a window that stretches the trip by half its length on each side.
        /// </summary>
        private void GeneraVisualizzaQRCode()
        {
            string textQRCode = string.Empty;
            var now = DateTime.Now;
            var startTime = DateTime.MinValue;
            var endTime = DateTime.MinValue;
            var numberOfDays = 0;
            double minutes = 0;
            DateTime startScanTime = DateTime.MinValue;
            DateTime endScanTime = DateTime.MinValue;
            MyPrenotazione prenotazioneAndata = null;
            MyPrenotazione prenotazioneRitorno = null;

            // On any other day no outbound code is built, even if the window computed below would
            // include the current time.
            if (now.Date == this.ViewModel.Prenotazione.DataViaggio.Value.Date)
            {
                prenotazioneAndata = this.ViewModel.Prenotazione;
                startTime = prenotazioneAndata.DataViaggio.Value.Date.Add(prenotazioneAndata.OraPartenza);
                numberOfDays = prenotazioneAndata.SostaInGiorni;
                endTime = prenotazioneAndata.DataViaggio.Value.AddDays(numberOfDays).Date.Add(prenotazioneAndata.OraArrivo);
                // Despite its name, minutes holds the trip length in seconds; half of it is taken
                // off the start and added to the end. Example: departure 08:00, arrival 10:00,
                // SostaInGiorni 0 gives 7200 s and a window from 07:00 to 11:00. With
                // SostaInGiorni 1 the span is 26 h, so the window runs from 19:00 the day before
                // to 23:00 the day after departure.
                minutes = (endTime - startTime).TotalSeconds;
                startScanTime = startTime.AddSeconds(-(minutes / 2));
                endScanTime = endTime.AddSeconds(minutes / 2);

                // Both window bounds are inclusive.
                if (now >= startScanTime && now <= endScanTime)
                {
                    // The encoded value is the booking's IdCriptato exactly as stored; nothing
                    // here transforms it.
                    textQRCode = this.ViewModel.Prenotazione.IdCriptato;

                    var barcode = new ZXingBarcodeImageView
                    {
                        HorizontalOptions = LayoutOptions.CenterAndExpand,
                        VerticalOptions = LayoutOptions.CenterAndExpand,
                        WidthRequest = 120,
                        HeightRequest = 120,
                        AutomationId = "zxingBarcodeImageView",
                        BarcodeFormat = ZXing.BarcodeFormat.QR_CODE,
                        BarcodeOptions = new ZXing.Common.EncodingOptions
                        {
                            Height = 120,
                            Width = 120,
                            Margin = 1
                        },
                        BarcodeValue = textQRCode
                    };
                    // Inserted at index 0 so the code sits above the stack's other children. The
                    // stack is made visible only here, once a code exists.
                    stackQRCodeAndata.Children.Insert(0, barcode);
                    stackQRCodeAndata.IsVisible = true;
                }
            }

            // The return leg is checked on its own, reusing the same variables. Both codes can
            // appear together when the two legs share a day and both windows include the current
            // time.
            if (this.ViewModel.Prenotazione.HasRitorno)
            {
                if (now.Date == this.ViewModel.Prenotazione.PrenotazioneCollegata.DataViaggio.Value.Date)
                {
                    prenotazioneRitorno = this.ViewModel.Prenotazione.PrenotazioneCollegata;
                    startTime = prenotazioneRitorno.DataViaggio.Value.Date.Add(prenotazioneRitorno.OraPartenza);
                    numberOfDays = prenotazioneRitorno.SostaInGiorni;
                    endTime = prenotazioneRitorno.DataViaggio.Value.AddDays(numberOfDays).Date.Add(prenotazioneRitorno.OraArrivo);
                    // Same window rule as the outbound leg, applied to the return's own times and
                    // SostaInGiorni.
                    minutes = (endTime - startTime).TotalSeconds;
                    startScanTime = startTime.AddSeconds(-(minutes / 2));
                    endScanTime = endTime.AddSeconds(minutes / 2);

                    if (now >= startScanTime && now <= endScanTime)
                    {
                        textQRCode = prenotazioneRitorno.IdCriptato;

                        var barcode = new ZXingBarcodeImageView
                        {
                            HorizontalOptions = LayoutOptions.CenterAndExpand,
                            VerticalOptions = LayoutOptions.CenterAndExpand,
                            WidthRequest = 120,
                            HeightRequest = 120,
                            AutomationId = "zxingBarcodeImageView",
                            BarcodeFormat = ZXing.BarcodeFormat.QR_CODE,
                            BarcodeOptions = new ZXing.Common.EncodingOptions
                            {
                                Height = 120,
                                Width = 120,
                                Margin = 1
                            },
                            BarcodeValue = textQRCode
                        };
                        stackQRCodeRitorno.Children.Insert(0, barcode);
                        stackQRCodeRitorno.IsVisible = true;
                    }
                }
            }
        }



        //GESTIONE MODIFICA PRENOTAZIONE

        private void GestisciOperazioniPossibili(object sender, EventArgs e)
        {
            if (!InGestioneOperazioniPossibili)
            {
                InGestioneOperazioniPossibili = true;

                // The tap must carry TappedEventArgs whose Parameter is the booking to change;
                // this may differ from the page's own booking.
                var prenoDaModificare = (e as TappedEventArgs).Parameter as MyPrenotazione;
                var operazioniDisponibili = prenoDaModificare.GetOperazioniPermesse(true);

                // With no permitted operations the tap does nothing.
                if (operazioniDisponibili.Count > 0)
                {
                    var actionSheetConfig = new Acr.UserDialogs.ActionSheetConfig()
                                    .SetTitle("Cosa vuoi fare?")
                                    .SetUseBottomSheet(false)
                                    .SetCancel("Annulla", () => { }, "icona_annulla_new.png");


                    foreach (var operazione in operazioniDisponibili)
                    {
                        // Since C# 5 each foreach iteration has its own operazione variable, so
                        // every option passes its own text to SceltaOperazione.
                        actionSheetConfig.Add(operazione, async () => await SceltaOperazione(operazione, prenoDaModificare), imageFilePath: "icona_check.png");
                    }
                    Acr.UserDialogs.UserDialogs.Instance.ActionSheet(actionSheetConfig);
                }

                InGestioneOperazioniPossibili = false;
            }
        }

        private async Task SceltaOperazione(string operazioneScelta, MyPrenotazione prenoDaModificare)
        {
            // Matching ignores letter case, so the texts from GetOperazioniPermesse must equal
            // these two strings apart from case. Any other text does nothing.
            switch (operazioneScelta.ToLower())
            {
                case "annulla prenotazione":
                    await AnnullaPrenoTelefonica(prenoDaModificare);
                    break;
                case "modifica data":
                    await ModificaDataPreno(prenoDaModificare);
                    break;
            }
        }

        private async Task ModificaDataPreno(MyPrenotazione prenoDaModificare)
        {
            // Every check throws an Exception whose message is the text shown to the user. The
            // catch at the end turns it into an alert, and no navigation happens.
            try
            {
                if (VariabiliGlobali.ConfigurazioneApp.BloccoModificaDataPrenotazioniInPromozione)
                {
                    if (prenoDaModificare.IdPromozione.HasValue)
                    {
                        // IdPromozioniDaBloccare is a semicolon-separated list of ids compared as
                        // strings. For example, "3;7" blocks promotion 7 but not 17.
                        if (VariabiliGlobali.ConfigurazioneApp.IdPromozioniDaBloccare.Split(';').Contains(prenoDaModificare.IdPromozione.Value.ToString()))
                        {
                            throw new Exception("Attenzione.\nIl cambio delle prenotazioni acquistate con questa promozione è bloccato!!");
                        }
                    }
                }

                // Same lookup as in Load: a history entry chained to this booking through IdCoinc
                // rules out a date change.
                if (VariabiliGlobali.MyPrenotatoViewModelGlobal.ListaStoricoPrenotazioni.Where(p => p.IdCoinc == prenoDaModificare.Id).FirstOrDefault() != null)
                {
                    throw new Exception("Impossibile modificare la prenotazione");
                }

                ServiziBase serviziBase = new ServiziBase(VariabiliGlobali.Username, VariabiliGlobali.Password);
                var listaDateAndata = await serviziBase.RecuperaListaDatePrenotabiliAndataAsync(prenoDaModificare.IdNodoO.Value, prenoDaModificare.IdNodoD.Value);
                if (listaDateAndata == null || listaDateAndata.Count == 0)
                {
                    throw new Exception("Non è stata trovata nessuna data disponibile");
                }

                List<MyTitolo> listaTitoliDaPrenotare;
                // When IdColl > 0, the allowed dates are bounded below by the page booking's
                // travel date and above by a maximum return date from the server. dataP comes from
                // ViewModel.Prenotazione, not from the tapped booking.
                if (prenoDaModificare.IdColl > 0)
                {
                    DatiRicerca datiRicerca = new DatiRicerca()
                    {
                        dataP = ViewModel.Prenotazione.DataViaggio.Value,
                        dataR = prenoDaModificare.DataViaggio.Value,
                        AR = prenoDaModificare.titolo.Flg_TipoVal == "AR",
                        Titoli = new List<TitoloObj>() { new TitoloObj() { id = prenoDaModificare.titolo.Id, value = prenoDaModificare.PostiPrenotati.Value } },
                    };
                    var ret = await VariabiliGlobali.RicercaViaggioViewModelGlobal.CheckMaxDataRitornoAsync(datiRicerca);
                    // The second element of the returned array is parsed as the maximum return
                    // date and stored on the shared search view model. A value DateTime.Parse
                    // rejects throws and ends in the alert.
                    VariabiliGlobali.RicercaViaggioViewModelGlobal.MaxDataRitorno = DateTime.Parse(ret[1]);

                    // Keeps the dates from the page's travel date to MaxDataRitorno, both
                    // inclusive. For example, bounds of the 10th and the 20th keep the 10th
                    // through the 20th.
                    listaDateAndata.RemoveAll(d => d < ViewModel.Prenotazione.DataViaggio);
                    listaDateAndata.RemoveAll(d => d > VariabiliGlobali.RicercaViaggioViewModelGlobal.MaxDataRitorno);

                    if (listaDateAndata.Count == 0)
                    {
                        throw new Exception("Non è stata trovata nessuna data disponibile");
                    }
                }
                else if (prenoDaModificare.HasRitorno)
                {
                    // An outbound leg with a return may not move past its return date, and that
                    // date itself is kept. If the return date is null, the lifted comparison is
                    // false and nothing is removed.
                    listaDateAndata.RemoveAll(d => d > prenoDaModificare.PrenotazioneCollegata.DataViaggio);
                }

                // The shared search view model is filled with the booking's route, departure time,
                // allowed dates and a single title with its seat count. It is then flagged with
                // ModificaData, and only after that is SelezionaCorsaPage pushed with the booking
                // Id.
                VariabiliGlobali.RicercaViaggioViewModelGlobal.NodoPartenza.Id = prenoDaModificare.nodo1.Id;
                VariabiliGlobali.RicercaViaggioViewModelGlobal.NodoPartenza.Descrizione = prenoDaModificare.nodo1.DescNodo;
                VariabiliGlobali.RicercaViaggioViewModelGlobal.NodoArrivo.Id = prenoDaModificare.nodo.Id;
                VariabiliGlobali.RicercaViaggioViewModelGlobal.NodoArrivo.Descrizione = prenoDaModificare.nodo.DescNodo;
                VariabiliGlobali.RicercaViaggioViewModelGlobal.CorsaAndata.DataViaggio = prenoDaModificare.DataViaggio.Value;
                VariabiliGlobali.RicercaViaggioViewModelGlobal.CorsaAndata.OraP = prenoDaModificare.OraPartenza;
                VariabiliGlobali.RicercaViaggioViewModelGlobal.ListaDatePrenotabiliAndata = listaDateAndata;
                VariabiliGlobali.RicercaViaggioViewModelGlobal.AndataERitorno = prenoDaModificare.titolo.Flg_TipoVal == "AR";
                listaTitoliDaPrenotare = new List<MyTitolo>();
                listaTitoliDaPrenotare.Add(new MyTitolo() { Id = prenoDaModificare.titolo.Id,
                    Descrizione = prenoDaModificare.titolo.Descrizione, PostiRichiesti = prenoDaModificare.PostiPrenotati.Value });
                VariabiliGlobali.RicercaViaggioViewModelGlobal.ListaTitoliAcquistabili = listaTitoliDaPrenotare;
                VariabiliGlobali.RicercaViaggioViewModelGlobal.ModificaData = true;

                await Navigation.PushAsync(new SelezionaCorsaPage(SelezionaCorsaPage.TipoViaggio.Andata, prenoDaModificare.Id));
            }
            catch (Exception ex)
            {
                await DisplayAlert("Attenzione!", ex.Message, "OK");
            }
        }

        private async Task AnnullaPrenoTelefonica(MyPrenotazione prenoDaModificare)
        {
            try
            {
                var isConfirmed = await Acr.UserDialogs.UserDialogs.Instance.ConfirmAsync("Vuoi annullare questa prenotazione?", "ANNULLA PRENOTAZIONE", "Sì", "No");

                // Nothing happens unless the user confirms.
                if (isConfirmed)
                {
                    // The loading overlay closes when the using block ends, so the success alert
                    // and the navigation below run after it. A service failure skips both and goes
                    // to the catch.
                    using (Acr.UserDialogs.UserDialogs.Instance.Loading("Sto annullando la prenotazione...", null, null, true))
                    {
                        ServiziBase serviziBase = new ServiziBase(VariabiliGlobali.Username, VariabiliGlobali.Password);
                        // The registration note is the user's surname, then ":A - ", then the
                        // current local date and time in the device culture's format, then ";".
                        var noteRegistrazione = VariabiliGlobali.MyPrenotatoViewModelGlobal.MyPrenotato.Cognome + ":A - " + DateTime.Now.ToString() + ";";
                        await serviziBase.AnnullaPrenoTelefonica(prenoDaModificare.Id, noteRegistrazione);
                    }
                    await Acr.UserDialogs.UserDialogs.Instance.AlertAsync("Prenotazione annullata con successo!", "INFO", "OK");
                    // After cancelling, the app root navigates to the trip summary instead of
                    // returning to this page.
                    await App.root.NavigateAsync(Base.PageType.RiepilogoViaggi, null);
                }
            }
            catch (Exception ex)
            {
                await DisplayAlert("Attenzione!", ex.Message, "OK");
            }
        }



        //EVENTI

        void OnItemSelected(object sender, EventArgs e)
        {
            // Clearing SelectedItem lets the same row be selected again. The call is posted to the
            // main thread, so it runs after the current selection event.
            Device.BeginInvokeOnMainThread(() =>
            {
                var listView = (ListView)sender;
                listView.SelectedItem = null;
            });
        }

        private async void OnRipetiViaggioClicked(object sender, EventArgs e)
        {
            string messaggioControlloRipetiViaggio = null;

            try
            {
                using (Acr.UserDialogs.UserDialogs.Instance.Loading("Controllo in corso...", null, null, true))
                {
                    // IsBusy is cleared by the finally block of ControlloRipetiViaggio, not here.
                    IsBusy = true;

                    messaggioControlloRipetiViaggio = await ControlloRipetiViaggio();
                }

                // A non-null message means a check failed, and the search page is not opened.
                if (messaggioControlloRipetiViaggio != null)
                {
                    await DisplayAlert("ATTENZIONE", messaggioControlloRipetiViaggio, "OK");
                    return;
                }

                // Set only after ControlloRipetiViaggio has filled the shared search view model.
                VariabiliGlobali.DatiRicercaImpostati = true;
                await Navigation.PushAsync(new RicercaViaggioPage());

                //Svuota NavigationStack
                var numeroPagineNavigationStack = Navigation.NavigationStack.Count;
                // Count is read after the push, so the loop removes every page below the new one,
                // always taking index 0. For example, a stack of 4 pages loses 3 and keeps only
                // RicercaViaggioPage. On Android each removal first waits 100 ms.
                for (int i = 0; i < numeroPagineNavigationStack - 1; i++)
                {
                    if (Device.RuntimePlatform.ToLower() == "android")
                        await Task.Delay(100);

                    Navigation.RemovePage(Navigation.NavigationStack[0]);
                }
            }
            catch (Exception ex)
            {
                await DisplayAlert("Attenzione!", ex.Message, "OK");
            }
        }

        private async Task<string> ControlloRipetiViaggio()
        {
            List<DateTime> listaDateRitorno = null;
            // The trip counts as a round trip when it has a linked return or is itself linked
            // through IdColl.
            bool AR = ViewModel.Prenotazione.HasRitorno ||
                ViewModel.Prenotazione.IdColl > 0;

            // When a history entry is chained to this booking, its destination node and arrival
            // time replace this booking's own, so the checks below use that destination. Only the
            // page's JSON copy changes.
            var prenotazioneCollegata = VariabiliGlobali.MyPrenotatoViewModelGlobal.ListaStoricoPrenotazioni.Where(p => p.IdCoinc == this.ViewModel.Prenotazione.Id).FirstOrDefault();
            if (prenotazioneCollegata != null)
            {
                ViewModel.Prenotazione.IdNodoD = prenotazioneCollegata.nodo.Id;
                ViewModel.Prenotazione.nodo = prenotazioneCollegata.nodo;
                ViewModel.Prenotazione.OraArrivo = prenotazioneCollegata.OraArrivo;
            }

            try
            {
                MyNodo nodoPartenza;
                MyNodo nodoArrivo;

                //NODO PARTENZA
                ServiziBase oService = new ServiziBase(VariabiliGlobali.Username, VariabiliGlobali.Password);
                List<MyNodo> listaNodiPartenza = await oService.GetNodiPartenzaAsync();
                // The origin must still appear among the server's departure nodes. A null or empty
                // list gives the same failure message.
                if (listaNodiPartenza != null && listaNodiPartenza.Count > 0)
                {
                    nodoPartenza = listaNodiPartenza.FirstOrDefault(n => n.Id == this.ViewModel.Prenotazione.IdNodoO);
                    if (nodoPartenza == null)
                    {
                        return "Impossibile replicare il viaggio selezionato";
                    }
                }
                else
                {
                    return "Impossibile replicare il viaggio selezionato";
                }


                //NODO ARRIVO
                List<MyNodo> listaNodiArrivo = await oService.GetNodiArrivoByPartenzaAsync(ViewModel.Prenotazione.IdNodoO.Value);
                // Count >= 0 is true for any non-null list, so an empty list reaches
                // FirstOrDefault, gets null, and returns the failure message.
                if (listaNodiArrivo != null && listaNodiArrivo.Count >= 0)
                {
                    nodoArrivo = listaNodiArrivo.FirstOrDefault(n => n.Id == this.ViewModel.Prenotazione.IdNodoD);
                    if (nodoArrivo == null)
                    {
                        return "Impossibile replicare il viaggio selezionato";
                    }
                }
                else
                {
                    return "Impossibile replicare il viaggio selezionato";
                }

                //TITOLI ACQUISTABILI
                var listaTitoliAcquistabili = await oService.RecuperaListaTitoliAcquistabiliAsync(ViewModel.Prenotazione.IdNodoO.Value,
                    ViewModel.Prenotazione.IdNodoD.Value, AR);
                // A missing title is not an error. The list is stored as it is, and only a
                // matching title receives the booked seat count.
                if (listaTitoliAcquistabili != null && listaTitoliAcquistabili.Count > 0)
                {
                    var titoloScelto = listaTitoliAcquistabili.FirstOrDefault(t => t.Id == ViewModel.Prenotazione.titolo.Id);
                    if (titoloScelto != null)
                    {
                        titoloScelto.PostiRichiesti = ViewModel.Prenotazione.PostiPrenotati.Value;
                    }
                }

                //LISTA DATE ANDATA
                var listaDateAndata = await oService.RecuperaListaDatePrenotabiliAndataAsync(ViewModel.Prenotazione.IdNodoO.Value,
                    ViewModel.Prenotazione.IdNodoD.Value);
                if (listaDateAndata == null || listaDateAndata.Count == 0)
                {
                    return "Impossibile replicare il viaggio selezionato";
                }

                // Return dates are fetched starting from the current time, not from the old trip's
                // dates.
                if (AR)
                {
                    //LISTA DATE RITORNO
                    listaDateRitorno = await oService.RecuperaListaDatePrenotabiliRitornoAsync(ViewModel.Prenotazione.IdNodoO.Value,
                        ViewModel.Prenotazione.IdNodoD.Value, DateTime.Now);
                    if (listaDateRitorno == null || listaDateRitorno.Count == 0)
                    {
                        return "Impossibile replicare il viaggio selezionato";
                    }
                }

                // Shared state is written only after every check has passed, so a failed check
                // leaves the previous search values as they were.
                VariabiliGlobali.RicercaViaggioViewModelGlobal.NodoPartenza = nodoPartenza;
                VariabiliGlobali.RicercaViaggioViewModelGlobal.NodoArrivo = nodoArrivo;
                VariabiliGlobali.RicercaViaggioViewModelGlobal.ListaDatePrenotabiliAndata = listaDateAndata;
                if (AR)
                {
                    VariabiliGlobali.RicercaViaggioViewModelGlobal.AndataERitorno = true;
                    VariabiliGlobali.RicercaViaggioViewModelGlobal.ListaDatePrenotabiliRitorno = listaDateRitorno;
                }
                else
                {
                    VariabiliGlobali.RicercaViaggioViewModelGlobal.AndataERitorno = false;
                }
                VariabiliGlobali.RicercaViaggioViewModelGlobal.ListaTitoliAcquistabili = listaTitoliAcquistabili;

                // null is the success signal that OnRipetiViaggioClicked checks for.
                return null;
            }
            catch (Exception ex)
            {
                // Only the message survives the rethrow, and the caller shows it in its alert.
                throw new Exception(ex.Message);
            }
            finally
            {
                // Runs on every return path, including the early failure messages.
                IsBusy = false;
            }
        }


        private async void OnRistampaViaggioClicked(object sender, EventArgs e)
        {
            string urlPaginaRistampaViaggio = null;
            try
            {
                using (Acr.UserDialogs.UserDialogs.Instance.Loading("Recupero info in corso...", null, null, true))
                {
                    IsBusy = true;

                    // A null or malformed URL makes new Uri throw inside the posted call, not
                    // here.
                    urlPaginaRistampaViaggio = await ViewModel.RecuperaPaginaRistampaViaggio();

                    //DEVICE.InvokeOnMainTicket usato solo per srotolare la finestra di Loading
                    // The posted call runs after this catch is left, so it shows its own alert.
                    Device.BeginInvokeOnMainThread(async () =>
                    {
                        try
                        {
                            await Browser.OpenAsync(new Uri(urlPaginaRistampaViaggio),
                            new BrowserLaunchOptions
                            {
                                LaunchMode = BrowserLaunchMode.SystemPreferred,
                                TitleMode = BrowserTitleMode.Show
                            });
                        }
                        catch (Exception ex)
                        {
                            await DisplayAlert("Attenzione!", ex.Message, "OK");
                        }
                    });
                }
            }
            catch (Exception ex)
            {
                await DisplayAlert("Attenzione!", ex.Message, "OK");
            }
            finally
            {
                // Cleared once the URL is fetched or fetching fails. Because the browser call is
                // only posted, this can happen before the browser opens.
                IsBusy = false;
            }
        }

        private async void OnVisualizzaRitornoClicked(object sender, EventArgs e)
        {
            try
            {
                using (Acr.UserDialogs.UserDialogs.Instance.Loading("", null, null, true))
                {
                    // Short pause while the loading overlay with empty text is shown, before the
                    // lookup and navigation.
                    await Task.Delay(300);
                    // Finds the history entry whose IdColl equals this booking's Id and whose
                    // IdCoinc is 0 or null. An entry with any other IdCoinc is skipped.
                    MyPrenotazione prenotazioneCollegata = VariabiliGlobali.MyPrenotatoViewModelGlobal.ListaStoricoPrenotazioni
                        .Where(p =>
                        {
                            if (p.IdColl == ViewModel.Prenotazione.Id)
                            {
                                //ANDATA ACQUISTATA ASSIEME AL RITORNO
                                if (p.IdCoinc.HasValue && p.IdCoinc == 0)
                                    return true;
                                //ANDATA ACQUISTATA SEPARATA DAL RITORNO
                                else if (!p.IdCoinc.HasValue)
                                    return true;
                            }
                            return false;
                        })
                        .FirstOrDefault();
                    // Looks for a further entry chained to the one just found. If the first lookup
                    // found nothing, the steps below end in an exception that the catch shows.
                    var prenotazioneCollegata2 = VariabiliGlobali.MyPrenotatoViewModelGlobal.ListaStoricoPrenotazioni
                        .Where(p => p.IdCoinc == prenotazioneCollegata.Id)
                        .FirstOrDefault();
                    if (prenotazioneCollegata2 != null)
                    {
                        // A copy, so the history entry shared with other pages keeps its own data.
                        prenotazioneCollegata = JsonConvert.DeserializeObject<MyPrenotazione>(JsonConvert.SerializeObject(prenotazioneCollegata));
                        // The chained entry supplies the destination node and arrival time, as
                        // ControlloRipetiViaggio does for this page.
                        prenotazioneCollegata.nodo = prenotazioneCollegata2.nodo;
                        prenotazioneCollegata.OraArrivo = prenotazioneCollegata2.OraArrivo;
                    }

                    await this.Navigation.PushAsync(new DettaglioViaggioPage(prenotazioneCollegata));
                    // Removing this page after the push means going back from the new page leads
                    // to the page that was below this one.
                    this.Navigation.RemovePage(this);
                }
            }
            catch (Exception ex)
            {
                await DisplayAlert("Attenzione!", ex.Message, "OK");
            }
        }




    }
}
