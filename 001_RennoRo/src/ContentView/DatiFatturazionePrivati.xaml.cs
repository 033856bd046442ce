using Acr.UserDialogs;
using System;
using System.Collections.Generic;
using System.Linq;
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
            // An empty string means no errors were found; otherwise one "- " line an error.
            return string.Join("\n", ViewModel.ControlloValiditaDati(emailValidator).Select(errore => "- " + errore));
        }
    } 
}
