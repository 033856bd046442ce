/*
 * Sets up the company billing-data view and validates it. Depending on the view model's company
 * type, the view hides either the SDI row or the IPA row. It then turns the view model's
 * validation messages into one text block. ViewModel must be assigned before Inizializza or
 * ControlloValiditaDati is called. Inizializza reports its own errors in an alert, while
 * ControlloValiditaDati passes them on to the caller.
 */
using Acr.UserDialogs;
using System;
using System.Collections.Generic;
using Xamarin.Forms;
using Xamarin.Forms.Xaml;
using RennoRo.Validator;
using RennoRo.ViewModels;

namespace RennoRo.ContentView
{
    [XamlCompilation(XamlCompilationOptions.Compile)]
    public partial class DatiFatturazioneAziende : Xamarin.Forms.ContentView
    {
        //Variabili generali
        public RichiestaFatturazioneViewModel ViewModel;
        public INavigation NavigationStack;

        public DatiFatturazioneAziende()
        {
            InitializeComponent();
        }

        //Inizializza
        public void Inizializza()
        {
            try
            {
                // A public administration hides the SDI row and any other type hides the IPA row,
                // so only one of the two code fields stays visible.
                if (ViewModel.TipoAzienda == RichiestaFatturazioneViewModel.TipoAziendaFatturazione.PubblicaAmministrazione)
                {
                    labelSDI.IsVisible = false;
                    labelSDI.HeightRequest = 0;
                    entrySDI.IsVisible = false;
                }
                else
                {
                    labelIPA.IsVisible = false;
                    labelIPA.HeightRequest = 0;
                    entryIPA.IsVisible = false;
                }
            }
            catch (Exception ex)
            {
                // The alert is shown on the main thread, and the method returns without
                // rethrowing.
                Device.BeginInvokeOnMainThread(async () =>
                {
                    await UserDialogs.Instance.AlertAsync(ex.Message, "ATTENZIONE", "OK");
                });
            }
        }

        //Controllo validità dati
        public string ControlloValiditaDati()
        {
            string testoErrori = string.Empty;

            try
            {
                //Eliminazione errori precedenti.
                labelDescrizioneErrori.Text = "";
                // The old error display is cleared and hidden here, but this method never refills
                // it; it only returns the text.
                stackErrori.IsVisible = false;

                // The view's emailValidator is passed in so the view model can check the email
                // field with it.
                List<string> listaErroriControlli = ViewModel.ControlloValiditaDati(emailValidator);

                if (listaErroriControlli.Count > 0)
                {
                    testoErrori = "";

                    int indexErrore = 0;
                    foreach (string item in listaErroriControlli)
                    {
                        testoErrori += "- " + item;

                        // A newline goes only between items, so ["A","B"] becomes "- A\n- B" with
                        // no trailing newline.
                        if (indexErrore < listaErroriControlli.Count - 1)
                        {
                            testoErrori += "\n";
                        }

                        indexErrore++;
                    }
                }

            }
            catch (Exception)
            {
                // Unlike Inizializza, any failure reaches the caller unchanged.
                throw;
            }

            // An empty string means no errors were found.
            return testoErrori;
        }

    } 
}
