// Stand-in for Xamarin.Forms.DataGrid: a grid of rows over ItemsSource, one column per
// DataGridColumn; setting SelectedItem (a tap on a row) raises ItemSelected.
using System;
using System.Collections;
using System.Collections.Generic;
using System.Collections.ObjectModel;

namespace Xamarin.Forms.DataGrid
{
    public interface IColorProvider
    {
        Color GetColor(int rowIndex, object item);
    }

    public class PaletteCollection : List<Color>, IColorProvider
    {
        public Color GetColor(int rowIndex, object item) => Count > 0 ? this[rowIndex % Count] : Color.Default;
    }

    public class DataGridColumn : BindableObject
    {
        public static readonly BindableProperty TitleProperty =
            BindableProperty.Create(nameof(Title), typeof(string), typeof(DataGridColumn), string.Empty);

        public static readonly BindableProperty WidthProperty =
            BindableProperty.Create(nameof(Width), typeof(GridLength), typeof(DataGridColumn), GridLength.Star);

        public string Title
        {
            get => (string)GetValue(TitleProperty);
            set => SetValue(TitleProperty, value);
        }

        public GridLength Width
        {
            get => (GridLength)GetValue(WidthProperty);
            set => SetValue(WidthProperty, value);
        }

        public string PropertyName { get; set; }

        public DataTemplate CellTemplate { get; set; }
    }

    public class DataGrid : Grid
    {
        public static readonly BindableProperty ItemsSourceProperty =
            BindableProperty.Create(nameof(ItemsSource), typeof(IEnumerable), typeof(DataGrid));

        public static readonly BindableProperty RowHeightProperty =
            BindableProperty.Create(nameof(RowHeight), typeof(int), typeof(DataGrid), 40);

        /// <summary>
        /// Any change to SelectedItem, including one to null, raises ItemSelected with item index
        /// -1.
        /// </summary>
        public static readonly BindableProperty SelectedItemProperty =
            BindableProperty.Create(nameof(SelectedItem), typeof(object), typeof(DataGrid), null, BindingMode.TwoWay,
                propertyChanged: (b, o, n) => ((DataGrid)b).ItemSelected?.Invoke(b, new SelectedItemChangedEventArgs(n, -1)));

        public DataGrid() : this(ListViewCachingStrategy.RetainElement)
        {
        }

        /// <summary>
        /// The caching strategy is ignored, unlike Xamarin.Forms.DataGrid, which passes it to the
        /// ListView that draws its rows. This stub builds no rows or columns at all.
        /// </summary>
        public DataGrid(ListViewCachingStrategy cachingStrategy)
        {
        }

        public event EventHandler<SelectedItemChangedEventArgs> ItemSelected;

        public IEnumerable ItemsSource
        {
            get => (IEnumerable)GetValue(ItemsSourceProperty);
            set => SetValue(ItemsSourceProperty, value);
        }

        public int RowHeight
        {
            get => (int)GetValue(RowHeightProperty);
            set => SetValue(RowHeightProperty, value);
        }

        public object SelectedItem
        {
            get => GetValue(SelectedItemProperty);
            set => SetValue(SelectedItemProperty, value);
        }

        public bool SelectionEnabled { get; set; } = true;

        public int HeaderHeight { get; set; } = 40;

        public Color BorderColor { get; set; } = Color.Black;

        public Color ActiveRowColor { get; set; } = Color.LightGray;

        public ObservableCollection<DataGridColumn> Columns { get; set; } = new ObservableCollection<DataGridColumn>();

        public IColorProvider RowsBackgroundColorPalette { get; set; } = new PaletteCollection { Color.White };
    }
}
