/*
 * Builds a stack of black labels from pairs of binding path and format string. Each subclass
 * passes its own pairs to the shared constructor, so a row shows one line per pair, filled from
 * whatever object is its binding context.
 */
using Xamarin.Forms;

namespace RennoRo.ContentView
{
    /// <summary>
    /// Lines of a row of the trip history (RiepilogoViaggiPage), each bound to a property of the
    /// row's MyPrenotazione with its format.
    /// </summary>
    public abstract class RigheRiepilogoViaggi : Xamarin.Forms.ContentView
    {
        protected RigheRiepilogoViaggi(params string[] percorsiEFormati)
        {
            var stack = new StackLayout { Spacing = 0 };
            // Reads the arguments two at a time, the path at i and its format at i + 1, so they
            // must come in pairs: IntestazioneAbbonamenti passes one pair and gets one label,
            // DatiAbbonamento three pairs and three labels.
            for (int i = 0; i < percorsiEFormati.Length; i += 2)
            {
                var riga = new Label { TextColor = Color.Black };
                // The format applies to the bound value, so "Corse residue: {0}" with a value of 3
                // shows "Corse residue: 3".
                riga.SetBinding(Label.TextProperty, new Binding(percorsiEFormati[i], stringFormat: percorsiEFormati[i + 1]));
                stack.Children.Add(riga);
            }
            Content = stack;
        }
    }

    public class IntestazioneBiglietti : RigheRiepilogoViaggi
    {
        public IntestazioneBiglietti() : base("CodicePrenotazione", "Codice: {0}", "DataViaggio", "Viaggio del {0:dd/MM/yyyy}") { }
    }

    public class DatiViaggio : RigheRiepilogoViaggi
    {
        public DatiViaggio() : base("OraELuogoPartenzaFormattata", "{0}", "OraELuogoArrivoFormattata", "{0}") { }
    }

    public class IntestazioneAbbonamenti : RigheRiepilogoViaggi
    {
        /// <summary>
        /// The path reaches through a nested property of the binding context rather than a direct
        /// one.
        /// </summary>
        public IntestazioneAbbonamenti() : base("abbonato.StringaInfoAbbonato", "{0}") { }
    }

    public class DatiAbbonamento : RigheRiepilogoViaggi
    {
        public DatiAbbonamento() : base("DescNodoDa", "Da: {0}", "DescNodoA", "A: {0}", "DataFineVal", "Valido fino al {0:dd/MM/yyyy}") { }
    }

    public class IntestazioneCarnet : RigheRiepilogoViaggi
    {
        public IntestazioneCarnet() : base("DescNodoDa", "{0}", "DescNodoA", "{0}") { }
    }

    public class DatiCarnet : RigheRiepilogoViaggi
    {
        public DatiCarnet() : base("CorseResidue", "Corse residue: {0}", "DataFineVal", "Valido fino al {0:dd/MM/yyyy}") { }
    }
}
