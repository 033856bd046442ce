/*
 * Loads the app configuration from the server, rebuilds the stored line types from the
 * configuration's encoded string, records the preferred line globally and fills the menu sorted by
 * order. It shares the global view model, the credentials and the configuration through
 * VariabiliGlobali, and the line types through App.db. Selecting an item either asks to close the
 * app or navigates through the root page.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using Xamarin.Forms;
using Xamarin.Forms.Xaml;
using Acr.UserDialogs;
using RennoRo.Models;
using RennoRo.Base;
using RennoRo.ViewModels;
using RennoRo.Utility;
using RennoRo.Services;
using RennoRo.Data;
using RennoRo.Interface;

namespace RennoRo.View
{
    [XamlCompilation(XamlCompilationOptions.Compile)]
    public partial class MenuPage : BasePage
    {
        /// <summary>
        /// Root page passed in by the constructor; OnSelectedItem navigates through it.
        /// </summary>
        RootPage root;
        MyPrenotatoViewModel ViewModel;

        public MenuPage(RootPage root)
        {
            this.root = root;
            InitializeComponent();
            // Load is async void, so the constructor returns before the configuration arrives and
            // the menu fills later.
            Load();
        }

        public async void Load()
        {
            // The binding context is the shared global view model, so setting Title and Icon here
            // changes that shared instance.
            BindingContext = VariabiliGlobali.MyPrenotatoViewModelGlobal;
            ViewModel = this.BindingContext as MyPrenotatoViewModel;
            ViewModel.Title = "Menu";
            ViewModel.Icon = "hamburger.png";

            ServiziBase oService = null;
            try
            {
                var device = Device.RuntimePlatform;
                // Only non-iOS platforms show the loading dialog, which closes when the using
                // block disposes it; iOS makes the same call without it.
                if (device.ToLower() != "ios")
                {
                    using (UserDialogs.Instance.Loading("Sto caricando la configurazione..."))
                    {
                        oService = new ServiziBase(VariabiliGlobali.Username, VariabiliGlobali.Password);
                        await oService.GetConfigurazioneApp();
                    }
                }
                else
                {
                    oService = new ServiziBase(VariabiliGlobali.Username, VariabiliGlobali.Password);
                    await oService.GetConfigurazioneApp();
                }

                List<TableTipoLinea> lLstLinee = new List<TableTipoLinea>();
                if (VariabiliGlobali.ConfigurazioneApp.CodificaLinee != null)
                {
                    // The old preferred line is read before the table is cleared, so the
                    // preference survives when its ID is still in the configuration.
                    var oLineaPref = App.db.GetTipoLinee()?.FirstOrDefault(l => l.Preferita);
                    // Entries look like "ID:Desc" joined by ';', so "3:Urbano;7:Extra" yields IDs
                    // 3 and 7. A non-numeric ID makes Convert throw, which ends in the alert and
                    // the app closing with the stored lines kept.
                    string[] LineSplit = VariabiliGlobali.ConfigurazioneApp.CodificaLinee.Split(';');
                    foreach (var Riga in LineSplit)
                    {
                        int ID = Convert.ToInt32(Riga.Split(':')[0]);
                        // An entry without ':' throws here too and also ends in the alert.
                        string Desc = Riga.Split(':')[1];

                        TableTipoLinea tipo = new TableTipoLinea();
                        tipo.ID = ID;
                        tipo.DescTipoLinea = Desc;
                        if (oLineaPref != null && oLineaPref.ID == ID)
                            tipo.Preferita = true;

                        lLstLinee.Add(tipo);
                    }
                    if (lLstLinee.Count > 0)
                    {
                        if (lLstLinee.FirstOrDefault(l => l.Preferita) == null)
                            lLstLinee[0].Preferita = true;
                    }
                    // Deleting and then saving replaces the stored lines as a whole.
                    App.db.CancellaTipoLinee();
                    App.db.SalvaTipoLinee(lLstLinee);
                }

                // When CodificaLinee is null the stored lines stay untouched, and the preferred one
                // is read from them.
                VariabiliGlobali.lineaPreferita = (VariabiliGlobali.ConfigurazioneApp.CodificaLinee != null ? lLstLinee : App.db.GetTipoLinee())?.FirstOrDefault(l => l.Preferita);

                var menuItems = Funzioni.ReturnListaVociMenu();
                ListViewMenu.ItemsSource = menuItems.OrderBy(mi => mi.Ordine).ToList();

            }
            catch (Exception Ex)
            {
                // On any failure the message is shown, then the platform close service shuts the
                // app.
                await DisplayAlert("Attenzione!", Ex.Message, "OK");
                Xamarin.Forms.DependencyService.Get<ICloseApp>().ChiudiApp();
            }
            finally
            {
                // oService is still null if the failure came before it was built.
                oService?.Dispose();
            }
        }

        private async void OnSelectedItem(object sender, SelectedItemChangedEventArgs e)
        {
            // Clearing SelectedItem below raises this event again with null, and this return
            // ignores it.
            if (e.SelectedItem == null) return;

            var view = (HomeMenuItem)e.SelectedItem;

            var device = Device.RuntimePlatform;
            // Android clears the selection at once; other platforms defer it to the main thread.
            if (device.ToLower() == "android")
            {
                ((ListView)sender).SelectedItem = null;
            }
            else
            {
                Device.BeginInvokeOnMainThread(() => ((ListView)sender).SelectedItem = null);
            }

            // Esci asks for confirmation and checks the close service for null; every other page
            // type navigates through root with no parameter.
            if (view.PageType == PageType.Esci)
            {
                var confirm = await DisplayAlert("Uscita", "Vuoi veramente uscire dall'app?", "Sì", "No");
                if(confirm)
                {
                    ICloseApp CloseApp = Xamarin.Forms.DependencyService.Get<ICloseApp>();
                    if (CloseApp != null) CloseApp.ChiudiApp();
                }
            }
            else
                await root.NavigateAsync(view.PageType, null);

        }

    }
}
