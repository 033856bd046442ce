/*
 * Builds a bus seat map inside the TabellaPosti grid from the seat list held in the view's binding
 * context. Inizializza works out how many columns each floor uses, then places one PostoAutobus
 * control per seat: floor 1 on the left, floor 2 shifted right past floor 1's columns, with a
 * title strip above each floor in row 0. The binding context must be set before Inizializza is
 * called. With no seats, the grid is hidden and StackSceltaPostiNonDisponibili is shown instead,
 * and any exception is reported as an alert.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using RennoRo.Models;
using RennoRo.View;
using Xamarin.Forms;
using Xamarin.Forms.Xaml;

namespace RennoRo.ContentView
{
    [XamlCompilation(XamlCompilationOptions.Compile)]
    public partial class PiantinaAutobus : Xamarin.Forms.ContentView
    {
        public PiantinaAutobus()
        {
            InitializeComponent();
        }

        /// <summary>
        /// The root page is handed to every seat control it creates. If BindingContext is not a
        /// MyPiantinaAutobus, oRoot is null and the resulting exception ends up in the alert below.
        /// </summary>
        public void Inizializza(SceltaPosti root)
        {
            try
            {
                MyPiantinaAutobus oRoot = BindingContext as MyPiantinaAutobus;
                if (oRoot.ListaPostiAutobus != null && oRoot.ListaPostiAutobus.Count() > 0)
                {
                    int iNumPiani = oRoot.ListaPostiAutobus.GroupBy(p => p.Piano).Count();
                    IEnumerable<MyPostoAutobus> oDettPosti1 = oRoot.ListaPostiAutobus.Where(p => p.Piano == 1);
                    IEnumerable<MyPostoAutobus> oDettPosti2 = oRoot.ListaPostiAutobus.Where(p => p.Piano == 2);
                    // Highest column index on each floor, or 0 when that floor has no seats. For
                    // example, if floor 1 uses columns 0 to 4, iTotColonne1 is 4, so floor 1 fills
                    // five grid columns and floor 2 starts at column 5.
                    int iTotColonne1 = oDettPosti1 != null && oDettPosti1.Count() > 0 ? oDettPosti1.Max(p => p.Colonna) : 0;
                    int iTotColonne2 = oDettPosti2 != null && oDettPosti2.Count() > 0 ? oDettPosti2.Max(p => p.Colonna) : 0;
                    Label oLabel = null;
                    StackLayout oStackLayoutTitoloPiano1 = new StackLayout
                    {
                        BackgroundColor = (Color)Application.Current.Resources["QuaternaryColor"],
                        Margin = new Thickness(5),
                    };
                    oLabel = new Label()
                    {
                        TextColor = Color.White,
                        FontAttributes = FontAttributes.Bold,
                        HorizontalTextAlignment = TextAlignment.Center,
                        VerticalTextAlignment = TextAlignment.Center,
                        VerticalOptions = LayoutOptions.FillAndExpand,
                        Text = "1° Piano",
                    };
                    oStackLayoutTitoloPiano1.Children.Add(oLabel);
                    StackLayout oStackLayoutTitoloPiano2 = new StackLayout
                    {
                        BackgroundColor = (Color)Application.Current.Resources["QuaternaryColor"],
                        Margin = new Thickness(5),
                    };
                    oLabel = new Label()
                    {
                        TextColor = Color.White,
                        FontAttributes = FontAttributes.Bold,
                        HorizontalTextAlignment = TextAlignment.Center,
                        VerticalTextAlignment = TextAlignment.Center,
                        VerticalOptions = LayoutOptions.FillAndExpand,
                        Text = "2° Piano",
                    };
                    oStackLayoutTitoloPiano2.Children.Add(oLabel);
                    // Each title strip is added only when the first seat of its floor is met, so a
                    // floor with no seats gets no title.
                    bool bInsertPiano1 = true;
                    bool bInsertPiano2 = true;
                    foreach (var oPostoAutobus in oRoot.ListaPostiAutobus)
                    {
                        PostoAutobus oPosto = new PostoAutobus(root);
                        oPosto.BindingContext = oPostoAutobus;
                        if (oPostoAutobus.Piano == 1)
                        {
                            if (bInsertPiano1)
                            {
                                bInsertPiano1 = false;
                                TabellaPosti.Children.Add(oStackLayoutTitoloPiano1, 0, 0);
                                // A span of iTotColonne1 + 1 makes the title cover columns 0
                                // through iTotColonne1.
                                Grid.SetColumnSpan(oStackLayoutTitoloPiano1, iTotColonne1 + 1);
                            }
                            // Rows are shifted down by one because row 0 holds the floor titles.
                            TabellaPosti.Children.Add(oPosto, oPostoAutobus.Colonna, oPostoAutobus.Riga + 1);
                        }
                        else if (oPostoAutobus.Piano == 2)
                        {
                            if (bInsertPiano2)
                            {
                                bInsertPiano2 = false;
                                // Floor 2's title starts in the first column after floor 1's
                                // block.
                                TabellaPosti.Children.Add(oStackLayoutTitoloPiano2, iTotColonne1 + 1, 0);
                                Grid.SetColumnSpan(oStackLayoutTitoloPiano2, iTotColonne2 + 1);
                            }
                            // Floor 2 columns are offset by floor 1's width: with iTotColonne1 =
                            // 4, a seat in column 2 lands in grid column 7.
                            TabellaPosti.Children.Add(oPosto, oPostoAutobus.Colonna + iTotColonne1 + 1,
                                oPostoAutobus.Riga + 1);
                        }

                        // view column span
                        if (oPostoAutobus.ColSpan > 1)
                        {
                            // Lets a wider seat stretch across the neighbouring columns to its
                            // right.
                            Grid.SetColumnSpan(oPosto, oPostoAutobus.ColSpan);
                        }
                    }
                    StackSceltaPostiNonDisponibili.IsVisible = false;
                    TabellaPosti.IsVisible = true;
                }
                else
                {
                    StackSceltaPostiNonDisponibili.IsVisible = true;
                    TabellaPosti.IsVisible = false;
                }
            }
            catch (Exception ex)
            {
                // The alert is dispatched to the UI thread without being awaited, so Inizializza
                // returns before the user dismisses it.
                Device.BeginInvokeOnMainThread(async () =>
                {
                    await Acr.UserDialogs.UserDialogs.Instance.AlertAsync(ex.Message, "ATTENZIONE", "OK");
                });
            }
        }
    }
}
