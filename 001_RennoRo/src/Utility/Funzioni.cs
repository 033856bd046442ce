/*
 * Builds the welcome-screen buttons and the side-menu entries, choosing them by the lowercased
 * company key in VariabiliGlobali.azienda and by the visibility flags in
 * VariabiliGlobali.ConfigurazioneApp, and closes the current page or popup. The welcome buttons
 * are cached in a static list shared across the process, while the menu list is rebuilt on every
 * call. Two XAML helpers also live here: a markup extension that loads embedded images, and a
 * one-way converter that turns text into a boolean.
 */
using RennoRo.Base;
using RennoRo.Fonts;
using RennoRo.Models;
using RennoRo.View;
using Rg.Plugins.Popup.Services;
using System;
using System.Collections.Generic;
using System.Threading.Tasks;
using Xamarin.Essentials;
using Xamarin.Forms;
using Xamarin.Forms.Internals;
using Xamarin.Forms.Xaml;

namespace RennoRo.Utility
{
    /// <summary>
    /// Static helpers whose only own state is ListaPulsantiBenvenuto; everything else they read
    /// comes from VariabiliGlobali, App and the application resources at call time.
    /// </summary>
    public static class Funzioni
    {
        /// <summary>
        /// Cache of welcome buttons shared by every caller; it stays null until the first
        /// ReturnPulsantiBenvenuto call. Because the setter is public, assigning null or an empty
        /// list makes the next call rebuild it, for example after the company key or the color
        /// resources change.
        /// </summary>
        public static List<PulsanteBenvenuto> ListaPulsantiBenvenuto { get; set; } = null;

        /// <summary>
        /// Returns the cached welcome buttons, building them on the first call or whenever the
        /// cache is null or empty. Once filled, the list is returned as is, so later changes to
        /// VariabiliGlobali.azienda or to the Button resources have no effect until the cache is
        /// cleared. Callers get the shared instance, so any change one of them makes to it is seen
        /// by all later callers.
        /// </summary>
        public static List<RennoRo.Models.PulsanteBenvenuto> ReturnPulsantiBenvenuto()
        {
            // An empty list is treated like a missing one, so a cache that a caller has emptied is
            // refilled here.
            if (ListaPulsantiBenvenuto == null || (ListaPulsantiBenvenuto != null && ListaPulsantiBenvenuto.Count == 0))
            {
                // A new list replaces the old reference rather than clearing it, so a caller still
                // holding the previous empty list keeps that one.
                ListaPulsantiBenvenuto = new List<RennoRo.Models.PulsanteBenvenuto>();

                // VariabiliGlobali.azienda must be non-null here, or ToLower throws; lowercasing
                // makes the match ignore case. Every branch adds four buttons laid out on a 2x2
                // grid at (row, column) (0,0), (0,1), (1,0), (1,1). The first three buttons are
                // the same in each branch, and only the (1,1) button differs.
                switch (VariabiliGlobali.azienda.ToLower())
                {
                    case "dimaiomobile":

                        // Colors come from the application resources Button1TextColor/Button1Color
                        // through Button4TextColor/Button4Color, numbered by grid slot in reading
                        // order. The cast needs each resource to hold a Color, and ToHex stores it
                        // on the model as a hex string.
                        ListaPulsantiBenvenuto.Add(new RennoRo.Models.PulsanteBenvenuto
                        {
                            IconImage = IconConstants.Ticket,
                            PageType = PageType.RicercaViaggio,
                            SistemType = typeof(RicercaViaggioPage),
                            Row = 0, Column = 0,
                            Text = "Acquista",
                            TextColor = ((Color)Application.Current.Resources["Button1TextColor"]).ToHex(),
                            Color = ((Color)Application.Current.Resources["Button1Color"]).ToHex()
                        });

                        ListaPulsantiBenvenuto.Add(new RennoRo.Models.PulsanteBenvenuto
                        {
                            IconImage = IconConstants.Login,
                            PageType = PageType.Login,
                            SistemType = typeof(LoginPage),
                            Row = 0, Column = 1,
                            Text = "Login",
                            TextColor = ((Color)Application.Current.Resources["Button2TextColor"]).ToHex(),
                            Color = ((Color)Application.Current.Resources["Button2Color"]).ToHex()
                        });

                        ListaPulsantiBenvenuto.Add(new RennoRo.Models.PulsanteBenvenuto
                        {
                            IconImage = IconConstants.User,
                            PageType = PageType.AreaUtente,
                            SistemType = typeof(AreaUtentePage),
                            Row = 1, Column = 0,
                            Text = "Area Utente",
                            TextColor = ((Color)Application.Current.Resources["Button3TextColor"]).ToHex(),
                            Color = ((Color)Application.Current.Resources["Button3Color"]).ToHex()
                        });

                        // In this branch the bottom-right slot opens the news page.
                        ListaPulsantiBenvenuto.Add(new RennoRo.Models.PulsanteBenvenuto
                        {
                            IconImage = IconConstants.News,
                            PageType = PageType.News,
                            SistemType = typeof(VisualizzaNewsPage),
                            Row = 1, Column = 1,
                            Text = "News",
                            TextColor = ((Color)Application.Current.Resources["Button4TextColor"]).ToHex(),
                            Color = ((Color)Application.Current.Resources["Button4Color"]).ToHex()
                        });

                        break;
                    // These three labels share one branch, whose bottom-right slot opens InfoPage
                    // under the text Contatti.
                    case "sulgamobile":
                    case "talvinix":
                    case "zaldabexmobile":
                        ListaPulsantiBenvenuto.Add(new RennoRo.Models.PulsanteBenvenuto
                        {
                            IconImage = IconConstants.Ticket,
                            PageType = PageType.RicercaViaggio,
                            SistemType = typeof(RicercaViaggioPage),
                            Row = 0, Column = 0,
                            Text = "Acquista",
                            TextColor = ((Color)Application.Current.Resources["Button1TextColor"]).ToHex(),
                            Color = ((Color)Application.Current.Resources["Button1Color"]).ToHex()
                        });

                        ListaPulsantiBenvenuto.Add(new RennoRo.Models.PulsanteBenvenuto
                        {
                            IconImage = IconConstants.Login,
                            PageType = PageType.Login,
                            SistemType = typeof(LoginPage),
                            Row = 0, Column = 1,
                            Text = "Login",
                            TextColor = ((Color)Application.Current.Resources["Button2TextColor"]).ToHex(),
                            Color = ((Color)Application.Current.Resources["Button2Color"]).ToHex()
                        });

                        ListaPulsantiBenvenuto.Add(new RennoRo.Models.PulsanteBenvenuto
                        {
                            IconImage = IconConstants.User,
                            PageType = PageType.AreaUtente,
                            SistemType = typeof(AreaUtentePage),
                            Row = 1, Column = 0,
                            Text = "Area Utente",
                            TextColor = ((Color)Application.Current.Resources["Button3TextColor"]).ToHex(),
                            Color = ((Color)Application.Current.Resources["Button3Color"]).ToHex()
                        });

                        ListaPulsantiBenvenuto.Add(new RennoRo.Models.PulsanteBenvenuto
                        {
                            IconImage = IconConstants.Info,
                            PageType = PageType.Info,
                            SistemType = typeof(InfoPage),
                            Row = 1, Column = 1,
                            Text = "Contatti",
                            TextColor = ((Color)Application.Current.Resources["Button4TextColor"]).ToHex(),
                            Color = ((Color)Application.Current.Resources["Button4Color"]).ToHex()
                        });

                        break;
                    // Any key that matches none of the labels above gets a bottom-right button
                    // that opens RicercaBiglietteriaPage.
                    default:
                        ListaPulsantiBenvenuto.Add(new RennoRo.Models.PulsanteBenvenuto
                        {
                            IconImage = IconConstants.Ticket,
                            PageType = PageType.RicercaViaggio,
                            SistemType = typeof(RicercaViaggioPage),
                            Row = 0, Column = 0,
                            Text = "Acquista",
                            TextColor = ((Color)Application.Current.Resources["Button1TextColor"]).ToHex(),
                            Color = ((Color)Application.Current.Resources["Button1Color"]).ToHex()
                        });

                        ListaPulsantiBenvenuto.Add(new RennoRo.Models.PulsanteBenvenuto
                        {
                            IconImage = IconConstants.Login,
                            PageType = PageType.Login,
                            SistemType = typeof(LoginPage),
                            Row = 0, Column = 1,
                            Text = "Login",
                            TextColor = ((Color)Application.Current.Resources["Button2TextColor"]).ToHex(),
                            Color = ((Color)Application.Current.Resources["Button2Color"]).ToHex()
                        });

                        ListaPulsantiBenvenuto.Add(new RennoRo.Models.PulsanteBenvenuto
                        {
                            IconImage = IconConstants.User,
                            PageType = PageType.AreaUtente,
                            SistemType = typeof(AreaUtentePage),
                            Row = 1, Column = 0,
                            Text = "Area Utente",
                            TextColor = ((Color)Application.Current.Resources["Button3TextColor"]).ToHex(),
                            Color = ((Color)Application.Current.Resources["Button3Color"]).ToHex()
                        });

                        ListaPulsantiBenvenuto.Add(new RennoRo.Models.PulsanteBenvenuto
                        {
                            IconImage = IconConstants.Location,
                            PageType = PageType.Biglietterie,
                            SistemType = typeof(RicercaBiglietteriaPage),
                            Row = 1, Column = 1,
                            Text = "Biglietterie",
                            TextColor = ((Color)Application.Current.Resources["Button4TextColor"]).ToHex(),
                            Color = ((Color)Application.Current.Resources["Button4Color"]).ToHex()
                        });

                        break;
                }
            }

            // The list is never null at this point, because a missing cache was replaced above.
            return ListaPulsantiBenvenuto;
        }

        /// <summary>
        /// Builds a new menu list on every call, with nothing cached. The menu order is the
        /// insertion order below, and Ordine is only stored on each item. VariabiliGlobali.azienda
        /// and ConfigurazioneApp must both be non-null. Example: for any other key with every flag
        /// false, the result is Area Utente, Home, Impostazioni, Ricerca Viaggio, Carrello,
        /// Segnalazioni, Contatti and Esci, eight items, plus one more on Windows.
        /// </summary>
        public static List<HomeMenuItem> ReturnListaVociMenu()
        {
            List<HomeMenuItem> listaVoci = new List<HomeMenuItem>();

            // Only this one key gets the shorter menu: no Carnet Viaggi, Biglietti urbani,
            // Biglietterie or Segnalazioni, whatever the flags say. With all flags false it yields
            // six entries before Esci.
            if (VariabiliGlobali.azienda.ToLower() == "dimaiomobile")
            {
                listaVoci.Add(new HomeMenuItem { Ordine = 1, Title = "Area Utente", PageType = PageType.AreaUtente, Icon = IconConstants.User });
                listaVoci.Add(new HomeMenuItem { Ordine = 2, Title = "Home", PageType = PageType.Benvenuto, Icon = IconConstants.Home });
                listaVoci.Add(new HomeMenuItem { Ordine = 3, Title = "Impostazioni", PageType = PageType.Impostazioni, Icon = IconConstants.Impostazioni });
                listaVoci.Add(new HomeMenuItem { Ordine = 4, Title = "Ricerca Viaggio", PageType = PageType.RicercaViaggio, Icon = IconConstants.Cerca });
                listaVoci.Add(new HomeMenuItem { Ordine = 6, Title = "Carrello", PageType = PageType.Carrello, Icon = IconConstants.Carrello });
                // Promozioni, News and Orari are the only optional entries in this branch; the
                // other ConfigurazioneApp flags are not read here.
                if (VariabiliGlobali.ConfigurazioneApp.IsVisiblePromozioni)
                {
                    listaVoci.Add(new HomeMenuItem { Ordine = 7, Title = "Promozioni", PageType = PageType.Promozioni, Icon = IconConstants.Percentuale });
                }
                if (VariabiliGlobali.ConfigurazioneApp.IsVisibleNews)
                {
                    listaVoci.Add(new HomeMenuItem { Ordine = 8, Title = "News", PageType = PageType.News, Icon = IconConstants.News });
                }
                listaVoci.Add(new HomeMenuItem { Ordine = 9, Title = "Contatti", PageType = PageType.Info, Icon = IconConstants.Info });
                if (VariabiliGlobali.ConfigurazioneApp.IsVisibleOrari)
                {
                    listaVoci.Add(new HomeMenuItem { Ordine = 9, Title = "Orari", PageType = PageType.Orari, Icon = IconConstants.Orario });
                }
            }
            else
            {
                listaVoci.Add(new HomeMenuItem { Ordine = 1, Title = "Area Utente", PageType = PageType.AreaUtente, Icon = IconConstants.User });
                listaVoci.Add(new HomeMenuItem { Ordine = 2, Title = "Home", PageType = PageType.Benvenuto, Icon = IconConstants.Home });
                listaVoci.Add(new HomeMenuItem { Ordine = 3, Title = "Impostazioni", PageType = PageType.Impostazioni, Icon = IconConstants.Impostazioni });
                listaVoci.Add(new HomeMenuItem { Ordine = 4, Title = "Ricerca Viaggio", PageType = PageType.RicercaViaggio, Icon = IconConstants.Cerca });
                // Carnet Viaggi, Biglietti urbani, Promozioni, Biglietterie, Orari and News depend on their flags.
                // Segnalazioni and Contatti are always added.
                if (VariabiliGlobali.ConfigurazioneApp.IsVisibleCarnetViaggi)
                {
                    listaVoci.Add(new HomeMenuItem { Ordine = 5, Title = "Carnet Viaggi", PageType = PageType.CarnetViaggi, Icon = IconConstants.Ticket });
                }
                listaVoci.Add(new HomeMenuItem { Ordine = 6, Title = "Carrello", PageType = PageType.Carrello, Icon = IconConstants.Carrello });
                if (VariabiliGlobali.ConfigurazioneApp.IsVisibleAcquistoUrbano)
                {
                    listaVoci.Add(new HomeMenuItem { Ordine = 6, Title = "Biglietti urbani", PageType = PageType.AcquistoUrbano, Icon = IconConstants.Ticket1 });
                }
                if (VariabiliGlobali.ConfigurazioneApp.IsVisiblePromozioni)
                {
                    listaVoci.Add(new HomeMenuItem { Ordine = 7, Title = "Promozioni", PageType = PageType.Promozioni, Icon = IconConstants.Percentuale });
                }
                if (VariabiliGlobali.ConfigurazioneApp.IsVisibleBiglietterie)
                {
                    listaVoci.Add(new HomeMenuItem { Ordine = 8, Title = "Biglietterie", PageType = PageType.Biglietterie, Icon = IconConstants.Location });
                }
                listaVoci.Add(new HomeMenuItem { Ordine = 9, Title = "Segnalazioni", PageType = PageType.Segnalazioni, Icon = IconConstants.Commento });
                listaVoci.Add(new HomeMenuItem { Ordine = 10, Title = "Contatti", PageType = PageType.Info, Icon = IconConstants.Info });
                if (VariabiliGlobali.ConfigurazioneApp.IsVisibleOrari)
                {
                    listaVoci.Add(new HomeMenuItem { Ordine = 11, Title = "Orari", PageType = PageType.Orari, Icon = IconConstants.Orario });
                }
                if (VariabiliGlobali.ConfigurazioneApp.IsVisibleNews)
                {
                    listaVoci.Add(new HomeMenuItem { Ordine = 12, Title = "News", PageType = PageType.News, Icon = IconConstants.News });
                }
            }
            // Esci is appended after either branch, so it is the last entry on every platform
            // except Windows.
            listaVoci.Add(new HomeMenuItem { Ordine = 98, Title = "Esci", PageType = PageType.Esci, Icon = IconConstants.Logout });
            // The platform name is lowercased before comparing, so its casing does not matter. On
            // a match, a trailing item with an empty title and no icon is added after Esci, still
            // carrying PageType.Esci.
            if (Device.RuntimePlatform.ToLower() == "windows")
            {
                listaVoci.Add(new HomeMenuItem { Ordine = 99, Title = "", PageType = PageType.Esci, Icon = null });
            }
            return listaVoci;
        }

        /// <summary>
        /// Closes the current screen. With isPopup true it pops the top popup with animation;
        /// otherwise it pops the top page of the main navigation stack. The caller must pass the
        /// flag that matches what is actually on screen.
        /// </summary>
        public static async Task UscitaNavigationPage(bool isPopup = false)
        {
            if (isPopup == true)
            {
                await PopupNavigation.Instance.PopAsync(true);
                // The flag is cleared only after the pop completes, so if PopAsync throws,
                // PopupAperti stays true.
                VariabiliGlobali.PopupAperti = false;
            }
            else
            {
                // The pop acts on the navigation stack of App.root's Detail page.
                await App.root.Detail.Navigation.PopAsync();
            }
        }
    }

    /// <summary>
    /// ContentProperty lets XAML give the resource name as the element's content instead of writing
    /// Source=.
    /// </summary>
    [ContentProperty("Source")]
    public class ImageResourceExtension : IMarkupExtension
    {
        public string Source { get; set; }

        /// <summary>
        /// Returns null when no Source is set. Otherwise it builds an ImageSource for the embedded
        /// resource named by Source, looked up in the assembly that contains App, so the name must
        /// be the full manifest resource name in that assembly.
        /// </summary>
        public object ProvideValue(IServiceProvider serviceProvider)
        {
            if (Source == null)
            {
                return null;
            }

            return ImageSource.FromResource(Source, typeof(App));
        }
    }

    public class StringNullOrEmptyBoolConverter : IValueConverter
    {
        public object Convert(object value, Type targetType, object parameter, System.Globalization.CultureInfo culture)
        {
            // True only for a string with at least one non-whitespace character. Null, empty and
            // whitespace-only strings give false, and so does any non-string value, which the as
            // cast turns into null. Example: "  " gives false, " a " gives true.
            return !string.IsNullOrWhiteSpace(value as string);
        }

        public object ConvertBack(object value, Type targetType, object parameter, System.Globalization.CultureInfo culture)
        {
            // Conversion works one way only, so any binding that tries to convert back through
            // this converter throws here.
            throw new NotImplementedException();
        }
    }
}
