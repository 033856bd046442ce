// Stand-in for Xamarin.Essentials on this machine (the package's netstandard assembly only throws):
// AppInfo reports the head's version, Browser and Launcher print the address on the device's screen.
using System;
using System.Reflection;
using System.Threading.Tasks;

namespace Xamarin.Essentials
{
    public enum BrowserLaunchMode
    {
        SystemPreferred = 0,
        External = 1,
    }

    public enum BrowserTitleMode
    {
        Default = 0,
        Show = 1,
        Hide = 2,
    }

    public class BrowserLaunchOptions
    {
        public BrowserLaunchMode LaunchMode { get; set; }

        public BrowserTitleMode TitleMode { get; set; }
    }

    public static class AppInfo
    {
        static Version Version => (Assembly.GetEntryAssembly() ?? typeof(AppInfo).Assembly).GetName().Version;

        public static string VersionString => Version.ToString(3);

        public static string BuildString => Version.Revision.ToString();
    }

    public static class Browser
    {
        public static Task OpenAsync(string uri) => OpenAsync(new Uri(uri));

        /// <summary>
        /// This overload drops launchMode, unlike Xamarin.Essentials, which passes it on to the Uri
        /// overload.
        /// </summary>
        public static Task OpenAsync(string uri, BrowserLaunchMode launchMode) => OpenAsync(new Uri(uri));

        public static Task OpenAsync(Uri uri) => OpenAsync(uri, new BrowserLaunchOptions());

        public static Task OpenAsync(Uri uri, BrowserLaunchMode launchMode) => OpenAsync(uri, new BrowserLaunchOptions { LaunchMode = launchMode });

        public static Task<bool> OpenAsync(Uri uri, BrowserLaunchOptions options)
        {
            Console.WriteLine("[browser] " + uri.AbsoluteUri);
            return Task.FromResult(true);
        }
    }

    public static class Launcher
    {
        public static Task OpenAsync(Uri uri)
        {
            Console.WriteLine("[apri] " + uri.AbsoluteUri);
            return Task.CompletedTask;
        }
    }
}
