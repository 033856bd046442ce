/*
 * Page for searching timetables, built on the shared global search view model. Tapping the
 * departure or arrival entry opens a stop search page for that side. The search buttons open the
 * results page only when both chosen stops have a description. At construction it adds one picker
 * per configured button group that has lines. Choosing a line in a picker opens that line's link
 * in the browser. Button handlers are attached on each appearance and removed on each
 * disappearance.
 */
namespace RennoRo.View {
    using Acr.UserDialogs;
    using RennoRo.Base;
    using RennoRo.Models;
    using System;
    using System.Collections.Generic;
    using Xamarin.Essentials;
    using Xamarin.Forms;
    using Xamarin.Forms.Xaml;
    
    
    [XamlCompilationAttribute(XamlCompilationOptions.Compile)]
    public partial class RicercaOrariPage : RennoRo.Base.BasePage {
        
        /// <summary>
        /// Pairs each generated picker with its map from line description to link; the selection
        /// handler finds its entry by picker reference.
        /// </summary>
        private List<objPickerListaOrariLink> listaObjPickerListaOrariLink;
        
        public RicercaOrariPage() {
            this.InitializeComponent();
            // Must exist before Load runs, because Load builds the pickers that are stored here.
            this.listaObjPickerListaOrariLink = new List<objPickerListaOrariLink>();
            this.Load();
        }
        
        protected override void OnAppearing() {
            base.OnAppearing();
            // Reassigned on every appearance, so values changed elsewhere in the shared view model
            // are bound again when the page returns.
            this.BindingContext = VariabiliGlobali.RicercaOrariViewModelGlobal;
            this.ButtonCercaOrariPerViaggio1.Clicked += this.OnButtonCercaOrariPerViaggioClicked;
            this.ButtonCercaOrariPerViaggio2.Clicked += this.OnButtonCercaOrariPerViaggioClicked;
        }
        
        protected override void OnDisappearing() {
            base.OnDisappearing();
            // Pairs with the subscriptions in OnAppearing; without removal, each return to the
            // page would add another handler and one click would push the results page several
            // times.
            this.ButtonCercaOrariPerViaggio1.Clicked -= this.OnButtonCercaOrariPerViaggioClicked;
            this.ButtonCercaOrariPerViaggio2.Clicked -= this.OnButtonCercaOrariPerViaggioClicked;
        }
        
        private void Load() {
            // The entry works as a tap target: the unfocus is queued on the main thread so no text
            // editing starts, and navigation begins at once.
            this.entryNodoPartenza.Focused += (s, e) => {
                Device.BeginInvokeOnMainThread(() => {
                    this.entryNodoPartenza.Unfocus();
                });
                this.VaiARicercaNodi(RennoRo.Models.MyNodo.TipoNodo.Partenza);
            };
            this.entryNodoArrivo.Focused += (s, e) => {
                Device.BeginInvokeOnMainThread(() => {
                    this.entryNodoArrivo.Unfocus();
                });
                this.VaiARicercaNodi(RennoRo.Models.MyNodo.TipoNodo.Arrivo);
            };
            this.AggiungiPickerSceltaAltriOrari();
        }
        
        private void AggiungiPickerSceltaAltriOrari() {
            try {
                this.stackPulsanti.Children.Clear();
                // Aggiungo la picker zone
                foreach (PulsanteVisualizzaOrari PVO in VariabiliGlobali.ConfigurazioneApp.listaPulsantiOrari) {
                    // Groups with no lines get no picker.
                    if ((PVO.listaLinee.Count > 0)) {
                        Xamarin.Forms.Picker pickerOrario = new Xamarin.Forms.Picker();
                        pickerOrario.BackgroundColor = Xamarin.Forms.Color.White;
                        pickerOrario.TextColor = Xamarin.Forms.Color.Black;
                        pickerOrario.Items.Add(PVO.descrizione);
                        Dictionary<string, string> DictionaryLineeLink = new Dictionary<string, string>();
                        foreach (lineaLinkOrari LLO in PVO.listaLinee) {
                            pickerOrario.Items.Add(LLO.descrizione);
                            // Dictionary.Add throws on a repeated description within a group,
                            // which lands in the catch below and stops later groups from being
                            // added.
                            DictionaryLineeLink.Add(LLO.descrizione, LLO.link);
                        }
                        objPickerListaOrariLink OPLOL = new objPickerListaOrariLink();
                        OPLOL.picker = pickerOrario;
                        OPLOL.dictionaryLineeLink = DictionaryLineeLink;
                        this.listaObjPickerListaOrariLink.Add(OPLOL);
                        // Index 0 holds the group description, so the picker shows it as a heading
                        // rather than a line.
                        pickerOrario.SelectedIndex = 0;
                        this.stackPulsanti.Children.Add(pickerOrario);
                        pickerOrario.SelectedIndexChanged += async (s, a) => {
                            // For example, picking item 2 looks up Items[2] in the matching
                            // picker's map and opens that link.
                            if ((pickerOrario.SelectedIndex > 0)) {
                                foreach (objPickerListaOrariLink OPLL in this.listaObjPickerListaOrariLink) {
                                    if ((OPLL.picker == pickerOrario)) {
                                        string descrizioneLinea = pickerOrario.Items[pickerOrario.SelectedIndex];
                                        await Browser.OpenAsync(new Uri(OPLL.dictionaryLineeLink[descrizioneLinea]));
                                    }
                                }
                            }
                            // Resetting raises SelectedIndexChanged again, which does nothing at
                            // index 0, and lets the same line be chosen again later.
                            pickerOrario.SelectedIndex = 0;
                        };
                    }
                }
            }
            catch (Exception eccezione) {
                DisplayAlert("ATTENZIONE", eccezione.Message, "OK");
            }
        }
        
        public async void VaiARicercaNodi(MyNodo.TipoNodo tipoNodo) {
            RicercaNodiOrariPage pagina = new RicercaNodiOrariPage(tipoNodo);
            await this.Navigation.PushAsync(pagina);
        }
        
        private void OnButtonCercaOrariPerViaggioClicked(object sender, EventArgs e) {
            // Both search buttons share this handler; the push is not awaited.
            if (this.ControlloValiditaForm()) {
                this.Navigation.PushAsync(new VisualizzaOrariPage());
            }
        }
        
        private bool ControlloValiditaForm() {
            // Both descriptions must be non-blank; if either is null, empty or whitespace, a toast
            // is shown and false is returned.
            if (string.IsNullOrWhiteSpace(VariabiliGlobali.RicercaOrariViewModelGlobal.NodoPartenza.Descrizione) 
                        || string.IsNullOrWhiteSpace(VariabiliGlobali.RicercaOrariViewModelGlobal.NodoArrivo.Descrizione)) {
                UserDialogs.Instance.Toast(new ToastConfig("Bisogna selezionare i nodi di partenza e/o destinazione!!"));
                return false;
            }
            return true;
        }
    }
}
