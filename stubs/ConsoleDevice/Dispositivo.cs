// Stand-in for the phone: one main thread with its own SynchronizationContext, the Xamarin.Forms
// platform services, alerts answered by command, and the text screen printed after each command
// once the app is idle.
using System;
using System.Collections.Concurrent;
using System.Collections.Generic;
using System.Diagnostics;
using System.Globalization;
using System.Diagnostics.Tracing;
using System.IO;
using System.Linq;
using System.Reflection;
using System.Text;
using System.Threading;
using System.Threading.Tasks;
using Rg.Plugins.Popup.Services;
using Xamarin.Forms;
using Xamarin.Forms.Internals;

namespace ConsoleDevice
{
    public partial class Dispositivo
    {
        readonly BlockingCollection<(Action azione, bool timer)> coda = new BlockingCollection<(Action, bool)>();
        readonly Thread threadPrincipale;
        readonly TextWriter uscita;
        int inEsecuzione;
        int richiesteInCorso;
        long ultimaAttivita = Environment.TickCount64;

        /// <summary>The alerts and action sheets waiting for an answer, the first shown.</summary>
        readonly List<object> avvisiInAttesa = new List<object>();

        object avvisoInAttesa => avvisiInAttesa.FirstOrDefault();

        OsservatoreHttp osservatore;

        public static Dispositivo Corrente { get; private set; }

        /// <summary>
        /// Starts the phone: its main thread and the Xamarin.Forms platform services. The screen
        /// goes to schermo (stdout when null).
        /// </summary>
        public static Dispositivo Init(TextWriter schermo = null)
        {
            Corrente = new Dispositivo(schermo ?? Console.Out);
            return Corrente;
        }

        Dispositivo(TextWriter schermo)
        {
            uscita = schermo;
            Console.SetOut(new ScritturaSchermo(this));
            // The phone is set to Italian.
            CultureInfo.DefaultThreadCurrentCulture = CultureInfo.DefaultThreadCurrentUICulture = new CultureInfo("it-IT");
            threadPrincipale = new Thread(CicloPrincipale) { IsBackground = true, Name = "main" };
            threadPrincipale.Start();

            Device.PlatformServices = new Piattaforma(this);
            Device.Info = new InfoDispositivo();
            Device.SetIdiom(TargetIdiom.Phone);
            DependencyService.Register<ISystemResourcesProvider, RisorseDiSistema>();
            Esegui(() =>
            {
                MessagingCenter.Subscribe<Page, AlertArguments>(this, Page.AlertSignalName, (p, a) => avvisiInAttesa.Add(a));
                MessagingCenter.Subscribe<Page, ActionSheetArguments>(this, Page.ActionSheetSignalName, (p, a) => avvisiInAttesa.Add(a));
            });
            osservatore = new OsservatoreHttp { Dispositivo = this };
        }

        internal bool SuThreadPrincipale => Thread.CurrentThread == threadPrincipale;

        /// <summary>The lines printed since the last command began (toasts, dialogs, browser).</summary>
        readonly StringBuilder registro = new StringBuilder();

        internal void Scrivi(string riga)
        {
            lock (uscita)
            {
                registro.AppendLine(riga);
                uscita.WriteLine(riga);
                uscita.Flush();
            }
        }

        /// <summary>
        /// What the app's libraries print (toasts, loading dialogs, the browser) goes to the screen.
        /// </summary>
        class ScritturaSchermo : TextWriter
        {
            readonly Dispositivo dispositivo;
            readonly StringBuilder riga = new StringBuilder();

            public ScritturaSchermo(Dispositivo dispositivo)
            {
                this.dispositivo = dispositivo;
            }

            public override Encoding Encoding => Encoding.UTF8;

            public override void Write(char carattere)
            {
                if (carattere == '\n')
                {
                    dispositivo.Scrivi(riga.ToString().TrimEnd('\r'));
                    riga.Clear();
                }
                else
                {
                    riga.Append(carattere);
                }
            }
        }

        internal void Accoda(Action azione, bool timer)
        {
            if (!coda.IsAddingCompleted)
            {
                coda.Add((azione, timer));
            }
        }

        void CicloPrincipale()
        {
            SynchronizationContext.SetSynchronizationContext(new ContestoPrincipale(this));
            foreach (var (azione, timer) in coda.GetConsumingEnumerable())
            {
                Interlocked.Increment(ref inEsecuzione);
                try
                {
                    azione();
                    AbilitaPagine();
                    if (!timer)
                    {
                        AggiornaCicloDiVita();
                    }
                }
                catch (Exception ex)
                {
                    Scrivi("[errore] " + ex);
                }
                finally
                {
                    if (!timer)
                    {
                        Interlocked.Exchange(ref ultimaAttivita, Environment.TickCount64);
                    }
                    Interlocked.Decrement(ref inEsecuzione);
                }
            }
        }

        /// <summary>
        /// Runs the action on the main thread and waits for it.
        /// </summary>
        public void Esegui(Action azione)
        {
            if (SuThreadPrincipale)
            {
                azione();
                return;
            }
            var fatto = new TaskCompletionSource<bool>();
            Accoda(() =>
            {
                try
                {
                    azione();
                    fatto.SetResult(true);
                }
                catch (Exception ex)
                {
                    fatto.SetException(ex);
                }
            }, false);
            fatto.Task.GetAwaiter().GetResult();
        }

        /// <summary>
        /// Waits until no work is queued or running on the main thread (timer ticks aside) and no
        /// request is in flight, for at most the given time.
        /// </summary>
        public void AttendiInattivita(int massimoMs = 30000)
        {
            var orologio = Stopwatch.StartNew();
            while (orologio.ElapsedMilliseconds < massimoMs)
            {
                bool fermo = coda.Count == 0 && Volatile.Read(ref inEsecuzione) == 0 && Volatile.Read(ref richiesteInCorso) == 0
                    && Environment.TickCount64 - Interlocked.Read(ref ultimaAttivita) > 150;
                if (fermo)
                {
                    bool caricate = false;
                    Esegui(() => caricate = CaricaWebView());
                    if (!caricate)
                    {
                        return;
                    }
                }
                Thread.Sleep(20);
            }
        }

        /// <summary>
        /// Creates the app on the main thread, shows its main page and prints the screen.
        /// </summary>
        public string Avvia(Func<Application> creaApp)
        {
            Esegui(() =>
            {
                avvisiInAttesa.Clear();
                var app = creaApp();
                AbilitaPagine();
                app.SendStart();
                catenaMostrata = new List<Page>();
                AggiornaCicloDiVita();
            });
            AttendiInattivita();
            return Mostra();
        }

        /// <summary>
        /// Reads commands until EOF or "quit", printing the screen after each.
        /// </summary>
        public void Esegui(TextReader comandi)
        {
            string riga;
            while ((riga = comandi.ReadLine()) != null)
            {
                riga = riga.Trim();
                if (riga.Length == 0)
                {
                    continue;
                }
                if (riga == "quit")
                {
                    break;
                }
                Comando(riga);
            }
        }

        /// <summary>
        /// Runs one command, waits for the app to be idle and answers the screen.
        /// </summary>
        public string Comando(string riga)
        {
            Scrivi("> " + riga);
            lock (uscita)
            {
                registro.Clear();
            }
            string esito = null;
            Esegui(() => esito = EseguiComando(riga));
            if (esito != null)
            {
                Scrivi("[!] " + esito);
            }
            AttendiInattivita();
            string stampato;
            lock (uscita)
            {
                stampato = registro.ToString();
            }
            return stampato + Mostra();
        }

        /// <summary>
        /// The page on top: popup, else modal page, else the open side menu, else the current
        /// page of the section shown.
        /// </summary>
        internal Page PaginaCorrente()
        {
            var popup = PopupNavigation.Instance.PopupStack.LastOrDefault();
            if (popup != null)
            {
                return popup;
            }
            var principale = Application.Current?.MainPage;
            if (principale == null)
            {
                return null;
            }
            var modale = principale.Navigation.ModalStack.LastOrDefault();
            return Interna(modale ?? principale);
        }

        static Page Interna(Page pagina)
        {
            switch (pagina)
            {
                case FlyoutPage flyout:
                    return flyout.IsPresented ? flyout.Flyout : Interna(flyout.Detail);
                case NavigationPage navigazione:
                    return navigazione.CurrentPage == null ? navigazione : Interna(navigazione.CurrentPage);
                default:
                    return pagina;
            }
        }

        List<Page> catenaMostrata = new List<Page>();

        /// <summary>
        /// The pages from the main page to the one shown (popups aside, which keep the page under
        /// them shown): those that left it disappear, those that joined it appear, as on a phone.
        /// </summary>
        void AggiornaCicloDiVita()
        {
            var catena = new List<Page>();
            var principale = Application.Current?.MainPage;
            for (Page p = principale?.Navigation.ModalStack.LastOrDefault() ?? principale; p != null; )
            {
                catena.Add(p);
                p = p is FlyoutPage flyout ? flyout.Detail : p is NavigationPage navigazione ? navigazione.CurrentPage : null;
            }
            if (catena.SequenceEqual(catenaMostrata))
            {
                return;
            }
            foreach (var uscita in Enumerable.Reverse(catenaMostrata).Where(p => !catena.Contains(p)).ToList())
            {
                uscita.SendDisappearing();
            }
            catenaMostrata = catena;
            foreach (var entrata in catena)
            {
                entrata.SendAppearing();
            }
        }

        static readonly PropertyInfo piattaformaAbilitata = typeof(VisualElement).GetProperty("IsPlatformEnabled", BindingFlags.Instance | BindingFlags.Public | BindingFlags.NonPublic);

        /// <summary>
        /// Marks every page the app holds as shown by a platform, so their alerts reach the screen.
        /// </summary>
        void AbilitaPagine()
        {
            var pagine = new List<Page>(PopupNavigation.Instance.PopupStack);
            var principale = Application.Current?.MainPage;
            if (principale != null)
            {
                pagine.Add(principale);
                pagine.AddRange(principale.Navigation.ModalStack);
            }
            for (int i = 0; i < pagine.Count; i++)
            {
                var pagina = pagine[i];
                if (pagina == null)
                {
                    continue;
                }
                if (!(bool)piattaformaAbilitata.GetValue(pagina))
                {
                    piattaformaAbilitata.SetValue(pagina, true);
                }
                if (pagina is FlyoutPage flyout)
                {
                    pagine.Add(flyout.Flyout);
                    pagine.Add(flyout.Detail);
                }
                else if (pagina is NavigationPage navigazione)
                {
                    pagine.AddRange(navigazione.Navigation.NavigationStack);
                }
            }
        }

        class ContestoPrincipale : SynchronizationContext
        {
            readonly Dispositivo dispositivo;

            public ContestoPrincipale(Dispositivo dispositivo)
            {
                this.dispositivo = dispositivo;
            }

            public override void Post(SendOrPostCallback d, object state) => dispositivo.Accoda(() => d(state), false);

            public override void Send(SendOrPostCallback d, object state) => dispositivo.Esegui(() => d(state));

            public override SynchronizationContext CreateCopy() => this;
        }

        /// <summary>
        /// Counts the HTTP requests in flight, from the events of .NET's HTTP stack, so the screen
        /// waits for their answers.
        /// </summary>
        class OsservatoreHttp : EventListener
        {
            internal Dispositivo Dispositivo;

            protected override void OnEventSourceCreated(EventSource sorgente)
            {
                if (sorgente.Name == "System.Net.Http")
                {
                    EnableEvents(sorgente, EventLevel.Informational);
                }
            }

            protected override void OnEventWritten(EventWrittenEventArgs evento)
            {
                var dispositivo = Dispositivo ?? Corrente;
                if (dispositivo == null)
                {
                    return;
                }
                if (evento.EventName == "RequestStart")
                {
                    Interlocked.Increment(ref dispositivo.richiesteInCorso);
                }
                else if (evento.EventName == "RequestStop")
                {
                    Interlocked.Decrement(ref dispositivo.richiesteInCorso);
                    Interlocked.Exchange(ref dispositivo.ultimaAttivita, Environment.TickCount64);
                }
            }
        }
    }
}
