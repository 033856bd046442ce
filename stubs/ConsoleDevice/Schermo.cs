// Stand-in for the phone: the text screen (what is visible on the page on top, in tree order) and the
// touch commands that act on it.
using System;
using System.Collections;
using System.Collections.Generic;
using System.Globalization;
using System.Linq;
using System.Net.Http;
using System.Reflection;
using System.Text;
using System.Text.RegularExpressions;
using System.Threading.Tasks;
using Rg.Plugins.Popup.Pages;
using Rg.Plugins.Popup.Services;
using Xamarin.Forms;
using Xamarin.Forms.DataGrid;
using Xamarin.Forms.Internals;
using ZXing.Net.Mobile.Forms;

namespace ConsoleDevice
{
    public partial class Dispositivo
    {
        /// <summary>One line of the screen and what a tap on it does.</summary>
        class Voce
        {
            public string Testo;
            public Action Tocco;
            public Element Elemento;
            public int Riga;
        }

        int rigaCorrente;

        /// <summary>The date dialog the app opened by focusing a DatePicker, until it is answered.</summary>
        DatePicker dataInAttesa;
        readonly HashSet<DatePicker> dateSeguite = new HashSet<DatePicker>();

        List<Voce> voci = new List<Voce>();
        readonly Dictionary<WebView, string> indirizziCaricati = new Dictionary<WebView, string>();
        readonly Dictionary<WebView, string> pagineCaricate = new Dictionary<WebView, string>();
        readonly Dictionary<WebView, string> sorgentiCaricate = new Dictionary<WebView, string>();

        /// <summary>
        /// Prints the screen and answers it.
        /// </summary>
        public string Mostra()
        {
            string testo = null;
            Esegui(() => testo = Disegna());
            Scrivi(testo);
            return testo;
        }

        string Disegna()
        {
            voci = new List<Voce>();
            var pagina = PaginaCorrente();
            var sb = new StringBuilder();
            if (pagina != null)
            {
                sb.AppendLine("==== " + (pagina.Title ?? "") + " ====");
                Visita(pagina, sb, 0);
                SeguiDate(pagina);
                foreach (var voce in BarraStrumenti(pagina))
                {
                    string testo = !string.IsNullOrEmpty(voce.Text) ? voce.Text : (voce.IconImageSource as FileImageSource)?.File?.Split('.')[0];
                    voci.Add(new Voce { Testo = testo, Tocco = () => ((IMenuItemController)voce).Activate() });
                    sb.AppendLine("[toolbar " + testo + "]");
                }
            }
            if (dataInAttesa != null)
            {
                sb.AppendLine("[data] " + Nome(dataInAttesa) + ": " + dataInAttesa.Date.ToString("yyyy-MM-dd"));
            }
            switch (avvisoInAttesa)
            {
                case AlertArguments avviso:
                    // An alert or action sheet is one line of the screen, not a dialog over the
                    // page, and it is listed after the page's own items.
                    sb.AppendLine("[avviso] " + avviso.Title + ": " + avviso.Message + " " + string.Join(" ", new[] { avviso.Accept, avviso.Cancel }.Where(b => b != null).Select(b => "[" + b + "]")));
                    break;
                case ActionSheetArguments scelta:
                    sb.AppendLine("[scelta] " + scelta.Title + ": " + string.Join(" ", scelta.Buttons.Select(b => "[" + b + "]")) + (scelta.Cancel != null ? " [" + scelta.Cancel + "]" : ""));
                    break;
            }
            return sb.ToString().TrimEnd();
        }

        IEnumerable<ToolbarItem> BarraStrumenti(Page pagina)
        {
            var voci = new List<ToolbarItem>(pagina.ToolbarItems);
            for (Element e = pagina.Parent; e is Page p; e = e.Parent)
            {
                voci.AddRange(p.ToolbarItems);
            }
            return voci;
        }

        void Riga(StringBuilder sb, int livello, string testo, Element elemento, Action tocco)
        {
            // Font icons (private-use characters) have no text to show: a tappable one shows its code.
            string senzaIcone = Regex.Replace(testo ?? "", "[\uE000-\uF8FF]", "");
            if (string.IsNullOrWhiteSpace(senzaIcone) && tocco != null && !string.IsNullOrEmpty(testo))
            {
                senzaIcone = "[icona " + ((int)testo.Trim()[0]).ToString("x4") + "]";
            }
            testo = senzaIcone;
            if (string.IsNullOrWhiteSpace(testo))
            {
                return;
            }
            voci.Add(new Voce { Testo = testo, Tocco = tocco, Elemento = elemento, Riga = rigaCorrente });
            sb.Append(' ', livello * 2).AppendLine(testo);
        }

        static string Nome(Element elemento) => elemento.StyleId ?? "";

        /// <summary>
        /// As on Android, a DatePicker the app focuses, even a hidden one, opens its date dialog.
        /// </summary>
        void SeguiDate(Element elemento)
        {
            if (elemento is DatePicker data && dateSeguite.Add(data))
            {
                data.FocusChangeRequested += (s, e) =>
                {
                    if (e.Focus)
                    {
                        dataInAttesa = data;
                        e.Result = true;
                    }
                };
            }
            foreach (var figlio in ((IElementController)elemento).LogicalChildren)
            {
                SeguiDate(figlio);
            }
        }

        /// <summary>
        /// The tap of the element or of its nearest ancestor with a tap gesture, if any.
        /// </summary>
        static Action ToccoDi(Element elemento)
        {
            for (Element e = elemento; e != null && !(e is Page) && !(e is Cell); e = e.Parent)
            {
                if (e is View vista)
                {
                    var tap = vista.GestureRecognizers.OfType<TapGestureRecognizer>().FirstOrDefault();
                    if (tap != null)
                    {
                        return () => tap.SendTapped(vista);
                    }
                }
            }
            return null;
        }

        void Visita(Element elemento, StringBuilder sb, int livello)
        {
            if (elemento is VisualElement ve && !ve.IsVisible)
            {
                return;
            }
            // A tappable group (a tile, a seat) is one item: its texts and images, and its colour.
            if ((elemento is Layout || elemento is Xamarin.Forms.ContentView) && !(elemento is RadioButton)
                && ((View)elemento).GestureRecognizers.OfType<TapGestureRecognizer>().Any())
            {
                var testi = Discendenti(elemento).Select(d => d is Label l ? l.Text : d is Image i ? (i.Source as FileImageSource)?.File?.Split('.')[0] : null)
                    .Where(t => !string.IsNullOrWhiteSpace(t))
                    .Select(t => Regex.IsMatch(t, "^[\uE000-\uF8FF]+$") ? "icona " + ((int)t[0]).ToString("x4") : t).ToList();
                string colore = NomeColore(Discendenti(elemento).OfType<VisualElement>().Take(2).Select(v => v.BackgroundColor).FirstOrDefault(c => c != Color.Default));
                Riga(sb, livello, "[" + string.Join(" ", testi) + (colore != null ? " " + colore : "") + "]", elemento, ToccoDi(elemento));
                return;
            }
            switch (elemento)
            {
                case Label label:
                    Riga(sb, livello, label.Text ?? label.FormattedText?.ToString(), label, ToccoDi(label));
                    return;
                case RadioButton radio:
                    Riga(sb, livello, (radio.IsChecked ? "(o) " : "( ) ") + radio.Content, radio, () => radio.IsChecked = true);
                    return;
                case Button button:
                    Riga(sb, livello, "[" + (!string.IsNullOrEmpty(button.Text) ? button.Text : button.ImageSource is FontImageSource icona && !string.IsNullOrEmpty(icona.Glyph) ? "icona " + ((int)icona.Glyph[0]).ToString("x4") : button.ImageSource is FileImageSource file ? file.File : Nome(button)) + "]", button, () => ((IButtonController)button).SendClicked());
                    return;
                case SearchBar ricerca:
                    Riga(sb, livello, Campo(ricerca, ricerca.Text, ricerca.Placeholder), ricerca, null);
                    return;
                case Entry entry:
                    // A password that is not empty always shows as four stars, where a phone shows
                    // one dot for each character.
                    Riga(sb, livello, Campo(entry, entry.IsPassword && !string.IsNullOrEmpty(entry.Text) ? "****" : entry.Text, entry.Placeholder), entry, ToccoDi(entry));
                    return;
                case Editor editor:
                    Riga(sb, livello, Campo(editor, editor.Text, editor.Placeholder), editor, null);
                    return;
                case Switch interruttore:
                    Riga(sb, livello, NomeInterruttore(interruttore) + ": " + (interruttore.IsToggled ? "sì" : "no"), interruttore, null);
                    return;
                case Picker picker:
                    Riga(sb, livello, NomePicker(picker) + ": <" + (picker.SelectedIndex >= 0 ? VocePicker(picker, picker.SelectedIndex) : "") + "> ("
                        + string.Join(" | ", Enumerable.Range(0, NumeroVociPicker(picker)).Select(i => VocePicker(picker, i))) + ")", picker, null);
                    return;
                case DatePicker data:
                    Riga(sb, livello, Nome(data) + ": " + data.Date.ToString("yyyy-MM-dd"), data, null);
                    return;
                case ZXingBarcodeImageView codice:
                    Riga(sb, livello, "[QR " + codice.BarcodeValue + (codice.Matrice != null ? " " + codice.Matrice.Width + "x" + codice.Matrice.Height : "") + "]", codice, null);
                    return;
                case Image immagine:
                    // A phone draws every visible image. Here an image gets a line only when it or
                    // an ancestor below the page or cell has a tap gesture, and the line shows its
                    // file name.
                    var toccoImmagine = ToccoDi(immagine);
                    if (toccoImmagine != null)
                    {
                        Riga(sb, livello, "[immagine " + (immagine.Source as FileImageSource)?.File + "]", immagine, toccoImmagine);
                    }
                    return;
                case WebView web:
                    Riga(sb, livello, "[web " + DescriviWeb(web) + "]", web, null);
                    if (pagineCaricate.TryGetValue(web, out var html))
                    {
                        Riga(sb, livello + 1, TestoHtml(html), web, null);
                        foreach (Match link in Regex.Matches(html, "href=\"([^\"]+)\"[^>]*>([^<]*)<"))
                        {
                            Riga(sb, livello + 1, "[link " + link.Groups[2].Value.Trim() + " -> " + link.Groups[1].Value + "]", web, null);
                        }
                    }
                    return;
                case ListView lista:
                    if (lista.Header is View intestazione)
                    {
                        Visita(intestazione, sb, livello);
                    }
                    VisitaRighe(lista, sb, livello);
                    return;
                case DataGrid griglia:
                    VisitaGriglia(griglia, sb, livello);
                    return;
                case ContentPage pagina:
                    if (pagina.Content != null)
                    {
                        Visita(pagina.Content, sb, livello);
                    }
                    return;
                case ScrollView scroll:
                    if (scroll.Content != null)
                    {
                        Visita(scroll.Content, sb, livello);
                    }
                    return;
                case Xamarin.Forms.ContentView contenuto:
                    if (contenuto.Content != null)
                    {
                        Visita(contenuto.Content, sb, livello);
                    }
                    return;
                case Grid griglia:
                    // A row of simple cells (a calendar week, a row of seats) shows on one line.
                    foreach (var riga in griglia.Children.Where(c => c.IsVisible).GroupBy(Grid.GetRow).OrderBy(g => g.Key))
                    {
                        var parti = new List<string>();
                        bool semplice = true;
                        foreach (var cella in riga.OrderBy(Grid.GetColumn))
                        {
                            var interno = new StringBuilder();
                            Visita(cella, interno, 0);
                            var righe = interno.ToString().Split('\n').Select(r => r.TrimEnd()).Where(r => r.Trim().Length > 0).ToList();
                            semplice &= righe.Count <= 1;
                            parti.AddRange(righe);
                        }
                        foreach (var testo in semplice ? new[] { string.Join("  ", parti.Select(x => x.Trim())) } : parti.ToArray())
                        {
                            if (testo.Trim().Length > 0)
                            {
                                sb.Append(' ', livello * 2).AppendLine(testo.Trim());
                            }
                        }
                    }
                    return;
                case Layout layout:
                    foreach (var figlio in layout.Children.OfType<Element>())
                    {
                        Visita(figlio, sb, livello);
                    }
                    return;
            }
        }

        static readonly Dictionary<Color, string> nomiColori = new Dictionary<Color, string>
        {
            [Color.ForestGreen] = "verde",
            [Color.LightGray] = "grigio",
            [Color.Orange] = "arancio",
            [Color.Red] = "rosso",
        };

        static string NomeColore(Color colore) => nomiColori.TryGetValue(colore, out var nome) ? nome : null;

        string Campo(Element elemento, string testo, string segnaposto) =>
            (Nome(elemento) != "" ? Nome(elemento) : segnaposto) + ": \"" + testo + "\"" + (string.IsNullOrEmpty(segnaposto) ? "" : " (" + segnaposto + ")");

        /// <summary>
        /// A switch is named by its x:Name, else by the texts beside it.
        /// </summary>
        static string NomeInterruttore(Switch interruttore)
        {
            if (Nome(interruttore) != "")
            {
                return Nome(interruttore);
            }
            return interruttore.Parent is Layout<View> contenitore
                ? string.Join(" ", contenitore.Children.OfType<Label>().Select(l => l.Text))
                : "interruttore";
        }

        /// <summary>A picker is named by its x:Name, else its title, else its first item.</summary>
        static string NomePicker(Picker picker) =>
            Nome(picker) != "" ? Nome(picker) : !string.IsNullOrEmpty(picker.Title) ? picker.Title : NumeroVociPicker(picker) > 0 ? VocePicker(picker, 0) : "";

        static int NumeroVociPicker(Picker picker) => picker.ItemsSource?.Count ?? picker.Items.Count;

        static string VocePicker(Picker picker, int indice)
        {
            if (picker.ItemsSource == null)
            {
                return picker.Items[indice];
            }
            object voce = picker.ItemsSource[indice];
            if (picker.ItemDisplayBinding is Binding binding && binding.Path != null)
            {
                object valore = voce;
                foreach (var parte in binding.Path.Split('.'))
                {
                    valore = valore?.GetType().GetProperty(parte)?.GetValue(valore);
                }
                return valore?.ToString();
            }
            return voce?.ToString();
        }

        void VisitaRighe(ListView lista, StringBuilder sb, int livello)
        {
            // Every templated row is listed at once, where a phone shows only the rows that fit
            // and scrolls for the rest.
            var celle = lista.TemplatedItems;
            for (int i = 0; i < celle.Count; i++)
            {
                var cella = celle[i];
                int indice = i;
                var interno = new StringBuilder();
                var primaVoce = voci.Count;
                // The row's slot is taken before its view is visited. The row's tap then comes
                // ahead of the taps of the controls inside it, and those controls keep their own
                // taps.
                voci.Add(null);
                switch (cella)
                {
                    case TextCell testo:
                        interno.Append(testo.Text).Append(string.IsNullOrEmpty(testo.Detail) ? "" : " " + testo.Detail);
                        break;
                    case ViewCell vista when vista.View != null:
                        var sottoRighe = new StringBuilder();
                        // Inside an inner list, the outer list's row number holds.
                        int rigaEsterna = rigaCorrente;
                        rigaCorrente = rigaEsterna != 0 ? rigaEsterna : i + 1;
                        Visita(vista.View, sottoRighe, 0);
                        rigaCorrente = rigaEsterna;
                        interno.Append(string.Join(" | ", sottoRighe.ToString().Split('\n').Select(r => r.Trim()).Where(r => r.Length > 0)));
                        break;
                }
                voci[primaVoce] = new Voce { Testo = interno.ToString(), Elemento = lista, Tocco = () => lista.NotifyRowTapped(indice, cella) };
                sb.Append(' ', livello * 2).AppendLine((i + 1) + ". " + interno);
            }
        }

        void VisitaGriglia(DataGrid griglia, StringBuilder sb, int livello)
        {
            int i = 0;
            // As in a list, every row of the grid is printed at once, with no scrolling.
            foreach (var oggetto in griglia.ItemsSource ?? new object[0])
            {
                var riga = oggetto;
                var testi = new List<string>();
                foreach (var colonna in griglia.Columns.Where(c => c.Width.Value != 0 || c.Width.IsStar))
                {
                    if (colonna.CellTemplate != null)
                    {
                        var contenuto = (View)colonna.CellTemplate.CreateContent();
                        contenuto.BindingContext = riga;
                        var sottoRighe = new StringBuilder();
                        var conteggio = voci.Count;
                        Visita(contenuto, sottoRighe, 0);
                        // Taps found inside a templated cell are dropped. Only the whole row can
                        // be tapped, and that sets SelectedItem, where on a phone a control in the
                        // cell takes its own tap.
                        voci.RemoveRange(conteggio, voci.Count - conteggio);
                        testi.Add(sottoRighe.ToString().Trim());
                    }
                    else if (colonna.PropertyName != null)
                    {
                        testi.Add(riga.GetType().GetProperty(colonna.PropertyName)?.GetValue(riga)?.ToString());
                    }
                }
                i++;
                var testo = string.Join(" | ", testi);
                voci.Add(new Voce { Testo = testo, Elemento = griglia, Tocco = () => griglia.SelectedItem = riga });
                sb.Append(' ', livello * 2).AppendLine(i + ". " + testo);
            }
        }

        static string DescriviWeb(WebView web)
        {
            switch (web.Source)
            {
                case UrlWebViewSource url:
                    return url.Url;
                case HtmlWebViewSource html:
                    return TestoHtml(html.Html);
                default:
                    return "";
            }
        }

        static string TestoHtml(string html) =>
            Regex.Replace(System.Net.WebUtility.HtmlDecode(Regex.Replace(html ?? "", "<[^>]+>", " ")), @"\s+", " ").Trim();

        /// <summary>
        /// Loads the address a visible WebView was given and has not loaded yet; true if one was.
        /// </summary>
        bool CaricaWebView()
        {
            var pagina = PaginaCorrente();
            if (pagina == null)
            {
                return false;
            }
            foreach (var web in Discendenti(pagina).OfType<WebView>())
            {
                if (web.Source is UrlWebViewSource sorgente && !string.IsNullOrEmpty(sorgente.Url)
                    && (!sorgentiCaricate.TryGetValue(web, out var caricata) || caricata != sorgente.Url))
                {
                    sorgentiCaricate[web] = sorgente.Url;
                    _ = Naviga(web, sorgente.Url);
                    return true;
                }
            }
            return false;
        }

        static IEnumerable<Element> Discendenti(Element elemento)
        {
            yield return elemento;
            IEnumerable<Element> figli = elemento switch
            {
                ContentPage p => p.Content != null ? new Element[] { p.Content } : new Element[0],
                ScrollView s => s.Content != null ? new Element[] { s.Content } : new Element[0],
                Xamarin.Forms.ContentView c => c.Content != null ? new Element[] { c.Content } : new Element[0],
                Layout l => l.Children.OfType<Element>(),
                _ => new Element[0]
            };
            foreach (var figlio in figli)
            {
                if (figlio is VisualElement ve && !ve.IsVisible)
                {
                    continue;
                }
                foreach (var d in Discendenti(figlio))
                {
                    yield return d;
                }
            }
        }

        /// <summary>
        /// Loads an address in a WebView as a browser does: each address of the redirects raises
        /// Navigating, which may cancel it, then Navigated once the page is loaded.
        /// </summary>
        async Task Naviga(WebView web, string indirizzo)
        {
            // Only the text of each address is fetched and shown, as plain text and links. No
            // script runs and no style or image is loaded, unlike a WebView on a phone.
            using (var client = new HttpClient(new HttpClientHandler { AllowAutoRedirect = false }))
            {
                for (int salti = 0; salti < 10; salti++)
                {
                    var navigazione = new WebNavigatingEventArgs(WebNavigationEvent.NewPage, web.Source, indirizzo);
                    web.SendNavigating(navigazione);
                    if (navigazione.Cancel)
                    {
                        return;
                    }
                    WebNavigationResult esito = WebNavigationResult.Success;
                    string prossimo = null;
                    try
                    {
                        using (var risposta = await client.GetAsync(indirizzo))
                        {
                            if ((int)risposta.StatusCode >= 300 && (int)risposta.StatusCode < 400 && risposta.Headers.Location != null)
                            {
                                prossimo = new Uri(new Uri(indirizzo), risposta.Headers.Location).AbsoluteUri;
                            }
                            else
                            {
                                esito = risposta.IsSuccessStatusCode ? WebNavigationResult.Success : WebNavigationResult.Failure;
                                pagineCaricate[web] = await risposta.Content.ReadAsStringAsync();
                            }
                        }
                    }
                    catch (Exception)
                    {
                        // Any error in the request ends in Navigated with Failure. No error page
                        // is kept, so the text of a page loaded earlier stays on the screen.
                        esito = WebNavigationResult.Failure;
                    }
                    if (prossimo == null)
                    {
                        indirizziCaricati[web] = indirizzo;
                        web.SendNavigated(new WebNavigatedEventArgs(WebNavigationEvent.NewPage, web.Source, indirizzo, esito));
                        return;
                    }
                    indirizzo = prossimo;
                }
            }
        }
    }
}
