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
    public partial class DatiFatturazionePrivati : Xamarin.Forms.ContentView
    {
        //Variabili generali
        public RichiestaFatturazioneViewModel ViewModel;
        public INavigation NavigationStack;

        public DatiFatturazionePrivati()
        {
            InitializeComponent();
        }

        //Controllo validità dati
        public string ControlloValiditaDati()
        {
            string testoErrori = string.Empty;

            try
            {
                //Eliminazione errori precedenti.
                labelDescrizioneErrori.Text = "";
                // This method only clears and hides the error panel; it never fills or shows it.
                stackErrori.IsVisible = false;

                List<string> listaErroriControlli = ViewModel.ControlloValiditaDati(emailValidator);

                if (listaErroriControlli.Count > 0)
                {
                    testoErrori = "";

                    int indexErrore = 0;
                    foreach (string item in listaErroriControlli)
                    {
                        testoErrori += "- " + item;

                        // Joins the errors without a trailing newline, so errors "A" and "B"
                        // become "- A\n- B".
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
                throw;
            }

            // An empty string means no errors were found.
            return testoErrori;
        }

    } 
}
