// Stand-in for the phone: the Xamarin.Forms platform services of a console, Android by name.
using System;
using System.IO;
using System.Net.Http;
using System.Reflection;
using System.Security.Cryptography;
using System.Text;
using System.Threading;
using System.Threading.Tasks;
using Xamarin.Forms;
using Xamarin.Forms.Internals;

namespace ConsoleDevice
{
    class Piattaforma : IPlatformServices
    {
        readonly Dispositivo dispositivo;

        public Piattaforma(Dispositivo dispositivo)
        {
            this.dispositivo = dispositivo;
        }

        public bool IsInvokeRequired => !dispositivo.SuThreadPrincipale;

        public string RuntimePlatform => Device.Android;

        /// <summary>
        /// Always Light, where Android follows the system's theme setting.
        /// </summary>
        public OSAppTheme RequestedTheme => OSAppTheme.Light;

        public void BeginInvokeOnMainThread(Action action) => dispositivo.Accoda(action, false);

        public void StartTimer(TimeSpan interval, Func<bool> callback)
        {
            Timer timer = null;
            timer = new Timer(_ => dispositivo.Accoda(() =>
            {
                bool ancora = false;
                try
                {
                    ancora = callback();
                }
                finally
                {
                    // A callback that fails stops its timer, as the app would stop.
                    if (!ancora)
                    {
                        timer.Dispose();
                    }
                }
            }, true), null, interval, interval);
        }

        public Ticker CreateTicker() => new TickerConsole(dispositivo);

        public Assembly[] GetAssemblies() => AppDomain.CurrentDomain.GetAssemblies();

        public string GetHash(string input) => GetMD5Hash(input);

        public string GetMD5Hash(string input)
        {
            using (var md5 = MD5.Create())
            {
                return BitConverter.ToString(md5.ComputeHash(Encoding.UTF8.GetBytes(input))).Replace("-", "");
            }
        }

        public double GetNamedSize(NamedSize size, Type targetElementType, bool useOldSizes)
        {
            switch (size)
            {
                case NamedSize.Micro: return 10;
                case NamedSize.Small: return 12;
                case NamedSize.Large: return 22;
                default: return 16;
            }
        }

        public Color GetNamedColor(string name) => Color.Default;

        public async Task<Stream> GetStreamAsync(Uri uri, CancellationToken cancellationToken)
        {
            using (var client = new HttpClient())
            {
                return new MemoryStream(await client.GetByteArrayAsync(uri, cancellationToken));
            }
        }

        /// <summary>
        /// This throws, where Android gives the app its isolated storage.
        /// </summary>
        public IIsolatedStorageFile GetUserStoreForApplication() => throw new NotSupportedException("Nessuno spazio di archiviazione isolato sulla console.");

        /// <summary>
        /// The address is printed, where Android opens it in another app.
        /// </summary>
        public void OpenUriAction(Uri uri) => dispositivo.Scrivi("[apri] " + uri);

        public void QuitApplication() => Environment.Exit(0);

        /// <summary>
        /// Each view is 40 high and at most 360 wide, where Android measures the native control.
        /// </summary>
        public SizeRequest GetNativeSize(VisualElement view, double widthConstraint, double heightConstraint) =>
            new SizeRequest(new Size(Math.Min(widthConstraint, 360), 40));
    }

    class TickerConsole : Ticker
    {
        readonly Dispositivo dispositivo;
        Timer timer;

        public TickerConsole(Dispositivo dispositivo)
        {
            this.dispositivo = dispositivo;
        }

        protected override void EnableTimer()
        {
            // A fixed 16 ms timer drives the ticker here, where Android uses the display's frame
            // callbacks.
            timer = new Timer(_ => dispositivo.Accoda(() => SendSignals(), true), null, 16, 16);
        }

        protected override void DisableTimer()
        {
            timer?.Dispose();
            timer = null;
        }
    }

    class InfoDispositivo : DeviceInfo
    {
        public override Size PixelScreenSize => new Size(1080, 1920);

        public override Size ScaledScreenSize => new Size(360, 640);

        public override double ScalingFactor => 3;
    }

    class RisorseDiSistema : ISystemResourcesProvider
    {
        public IResourceDictionary GetSystemResources() => new ResourceDictionary();
    }
}
