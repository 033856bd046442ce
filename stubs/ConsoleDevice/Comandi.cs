// Stand-in for the phone: the touch commands (tap, type, focus, pick, toggle, row, answer, menu,
// back, web, show), run on the main thread against what the screen shows.
using System;
using System.Globalization;
using System.Linq;
using System.Reflection;
using Rg.Plugins.Popup.Services;
using Xamarin.Forms;
using Xamarin.Forms.Internals;

namespace ConsoleDevice
{
    public partial class Dispositivo
    {
        /// <summary>
        /// Runs one command; answers a message when it can't be done.
        /// </summary>
        string EseguiComando(string riga)
        {
            Disegna();
            var parti = riga.Split(new[] { ' ' }, 2);
            string verbo = parti[0].ToLowerInvariant();
            string resto = parti.Length > 1 ? parti[1].Trim() : "";
            switch (verbo)
            {
                case "show":
                    return null;
                case "tap":
                    return Tocca(resto);
                case "type":
                    return Digita(resto);
                case "focus":
                    return Fuoco(resto);
                case "pick":
                    return Scegli(resto);
                case "toggle":
                    return Commuta(resto);
                case "row":
                    return Riga(resto);
                case "answer":
                    return Rispondi(resto);
                case "menu":
                    return ApriMenu();
                case "back":
                    return Indietro();
                case "web":
                    return SeguiLink(resto);
                default:
                    return "comando sconosciuto: " + verbo;
            }
        }

        static bool Contiene(string testo, string cercato) =>
            testo != null && testo.IndexOf(cercato, StringComparison.OrdinalIgnoreCase) >= 0;

        string Tocca(string testo)
        {
            // The shortest text that holds it; a row loses to what is inside it.
            var voce = voci.Where(v => v.Tocco != null && Contiene(v.Testo, testo)).OrderBy(v => v.Testo.Length)
                .ThenBy(v => v.Elemento is ListView || v.Elemento is Xamarin.Forms.DataGrid.DataGrid ? 1 : 0).FirstOrDefault();
            if (voce == null)
            {
                return "niente da toccare con \"" + testo + "\"";
            }
            voce.Tocco();
            return null;
        }

        /// <summary>
        /// A field by x:Name, else the first one after the label that reads that name, else by placeholder.
        /// </summary>
        T Campo<T>(string nome) where T : Element
        {
            var campi = voci.Select(v => v.Elemento).OfType<T>().Distinct().ToList();
            return campi.FirstOrDefault(c => string.Equals(Nome(c), nome, StringComparison.OrdinalIgnoreCase))
                ?? voci.SkipWhile(v => !(v.Elemento is Label l && string.Equals(l.Text?.Trim().TrimEnd(':'), nome, StringComparison.OrdinalIgnoreCase))).Skip(1)
                    .Select(v => v.Elemento).OfType<T>().FirstOrDefault()
                ?? campi.FirstOrDefault(c => Contiene(Segnaposto(c), nome) || (c is Picker p && Contiene(NomePicker(p), nome)))
                ?? campi.FirstOrDefault(c => Contiene(Nome(c), nome) || (c is Switch s && Contiene(NomeInterruttore(s), nome)));
        }

        static string Segnaposto(Element elemento) => (elemento as Entry)?.Placeholder ?? (elemento as Editor)?.Placeholder ?? (elemento as SearchBar)?.Placeholder;

        string Digita(string resto)
        {
            var parti = resto.Split(new[] { ' ' }, 2);
            var campo = Campo<InputView>(parti[0]);
            if (campo == null)
            {
                return "nessun campo \"" + parti[0] + "\"";
            }
            // The whole text lands in one assignment, so TextChanged fires once with the full
            // value rather than once per keystroke as on a phone, and an Entry gets Completed at
            // once, as if the user had pressed enter.
            campo.Text = parti.Length > 1 ? parti[1] : "";
            (campo as Entry)?.SendCompleted();
            return null;
        }

        static readonly BindablePropertyKey chiaveFuoco = (BindablePropertyKey)typeof(VisualElement)
            .GetField("IsFocusedPropertyKey", BindingFlags.Static | BindingFlags.Public | BindingFlags.NonPublic).GetValue(null);

        string Fuoco(string nome)
        {
            var campo = Campo<VisualElement>(nome);
            if (campo == null)
            {
                return "nessun campo \"" + nome + "\"";
            }
            // The field gains focus and loses it in the same command, so its Focused and Unfocused
            // handlers both run, whereas on a phone it stays focused until something else takes
            // the focus.
            campo.SetValueFromRenderer(chiaveFuoco, true);
            campo.SetValueFromRenderer(chiaveFuoco, false);
            return null;
        }

        string Scegli(string resto)
        {
            var parti = resto.Split(new[] { ' ' }, 2);
            string valore = parti.Length > 1 ? parti[1] : "";
            if (dataInAttesa != null && DateTime.TryParseExact(resto, "yyyy-MM-dd", CultureInfo.InvariantCulture, DateTimeStyles.None, out var scelta))
            {
                var dialogo = dataInAttesa;
                dataInAttesa = null;
                dialogo.Date = scelta;
                return null;
            }
            var data = Campo<DatePicker>(parti[0]);
            if (data != null)
            {
                data.Date = DateTime.ParseExact(valore, "yyyy-MM-dd", CultureInfo.InvariantCulture);
                return null;
            }
            var picker = Campo<Picker>(parti[0]);
            if (picker == null)
            {
                return "nessuna scelta \"" + parti[0] + "\"";
            }
            int indice = Enumerable.Range(0, NumeroVociPicker(picker)).Where(i => Contiene(VocePicker(picker, i), valore))
                .OrderBy(i => VocePicker(picker, i).Length).DefaultIfEmpty(-1).First();
            if (indice < 0)
            {
                return "nessuna voce \"" + valore + "\"";
            }
            picker.SelectedIndex = indice;
            return null;
        }

        string Commuta(string nome)
        {
            var interruttore = Campo<Switch>(nome);
            if (interruttore == null)
            {
                return "nessun interruttore \"" + nome + "\"";
            }
            interruttore.IsToggled = !interruttore.IsToggled;
            return null;
        }

        /// <summary>
        /// "row n" taps row n of the first list shown; "row n text" taps what shows text in that row.
        /// </summary>
        string Riga(string resto)
        {
            var parti = resto.Split(new[] { ' ' }, 2);
            if (!int.TryParse(parti[0], out int numero))
            {
                return "row vuole un numero";
            }
            if (parti.Length > 1)
            {
                var interna = voci.Where(v => v.Riga == numero && v.Tocco != null && Contiene(v.Testo, parti[1])).OrderBy(v => v.Testo.Length).FirstOrDefault();
                if (interna == null)
                {
                    return "niente da toccare con \"" + parti[1] + "\" nella riga " + numero;
                }
                interna.Tocco();
                return null;
            }
            var lista = voci.Select(v => v.Elemento).FirstOrDefault(e => e is ListView || e is Xamarin.Forms.DataGrid.DataGrid);
            var righe = voci.Where(v => v.Elemento == lista && v.Tocco != null).ToList();
            if (lista == null || numero < 1 || numero > righe.Count)
            {
                return "nessuna riga " + numero;
            }
            righe[numero - 1].Tocco();
            return null;
        }

        string Rispondi(string risposta)
        {
            switch (avvisoInAttesa)
            {
                case AlertArguments avviso:
                    avvisiInAttesa.RemoveAt(0);
                    avviso.SetResult(Contiene(avviso.Accept, risposta) || avviso.Cancel == null);
                    return null;
                case ActionSheetArguments scelta:
                    avvisiInAttesa.RemoveAt(0);
                    scelta.SetResult(scelta.Buttons.FirstOrDefault(b => Contiene(b, risposta)) ?? scelta.Cancel);
                    return null;
                default:
                    return "nessun avviso in attesa";
            }
        }

        string ApriMenu()
        {
            if (Application.Current?.MainPage is FlyoutPage flyout)
            {
                flyout.IsPresented = true;
                return null;
            }
            return "nessun menu";
        }

        /// <summary>
        /// The hardware back: it closes the date dialog, else the popup on top, else the modal page, else the open menu,
        /// else it goes to the app.
        /// </summary>
        string Indietro()
        {
            if (dataInAttesa != null)
            {
                dataInAttesa = null;
                return null;
            }
            var popup = PopupNavigation.Instance.PopupStack.LastOrDefault();
            if (popup != null)
            {
                if (!popup.SendBackButtonPressed())
                {
                    PopupNavigation.Instance.PopAsync();
                }
                return null;
            }
            var principale = Application.Current?.MainPage;
            if (principale == null)
            {
                return "nessuna app";
            }
            var modale = principale.Navigation.ModalStack.LastOrDefault();
            if (modale != null)
            {
                if (!modale.SendBackButtonPressed())
                {
                    principale.Navigation.PopModalAsync();
                }
                return null;
            }
            if (principale is FlyoutPage flyout && flyout.IsPresented)
            {
                flyout.IsPresented = false;
                return null;
            }
            if (!principale.SendBackButtonPressed())
            {
                // On Android a back press that nothing handles leaves the app, but here only this
                // message comes back and the app keeps running.
                return "l'app si chiude";
            }
            return null;
        }

        string SeguiLink(string indirizzo)
        {
            var web = voci.Select(v => v.Elemento).OfType<WebView>().FirstOrDefault();
            if (web == null)
            {
                return "nessuna pagina web";
            }
            indirizziCaricati.TryGetValue(web, out var attuale);
            string assoluto = attuale != null ? new Uri(new Uri(attuale), indirizzo).AbsoluteUri : indirizzo;
            _ = Naviga(web, assoluto);
            return null;
        }
    }
}
