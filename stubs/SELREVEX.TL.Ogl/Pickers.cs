// Stand-in for the ribbon toolkit's colour palette and table picker: small working WPF controls
// with the members the editor uses.
using System.Collections.ObjectModel;
using System.ComponentModel;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Controls.Primitives;
using System.Windows.Media;

namespace SELREVEX.Win.TL.Controls
{
    /// <summary>
    /// A colour the palette has used.
    /// </summary>
    public class ColorItem
    {
        public ColorItem(Brush color)
        {
            this.Color = color;
        }

        public Brush Color { get; private set; }
    }

    /// <summary>
    /// Event data for ColorPickerPalette.MoreColorWindowOpening; a handler may cancel it.
    /// </summary>
    public class MoreColorCancelEventArgs : CancelEventArgs
    {
    }

    /// <summary>
    /// A grid of colours and a "More Colors" entry. Picking a colour sets Color, puts it first in
    /// RecentlyUsedCollection and raises ColorChanged; "More Colors" raises
    /// MoreColorWindowOpening.
    /// </summary>
    public class ColorPickerPalette : ContentControl
    {
        public static readonly DependencyProperty ColorProperty = DependencyProperty.Register("Color", typeof(Color), typeof(ColorPickerPalette), new FrameworkPropertyMetadata(Colors.Black, FrameworkPropertyMetadataOptions.BindsTwoWayByDefault));

        private static readonly Color[] PaletteColors =
        {
            Colors.Black, Colors.DimGray, Colors.Gray, Colors.DarkGray, Colors.Silver, Colors.LightGray, Colors.Gainsboro, Colors.White,
            Colors.DarkRed, Colors.Red, Colors.OrangeRed, Colors.Orange, Colors.Gold, Colors.Yellow, Colors.YellowGreen, Colors.Green,
            Colors.DarkGreen, Colors.Teal, Colors.DarkCyan, Colors.DeepSkyBlue, Colors.Blue, Colors.Navy, Colors.Indigo, Colors.Purple,
            Colors.Brown, Colors.Chocolate, Colors.Peru, Colors.Pink, Colors.HotPink, Colors.Magenta, Colors.Violet, Colors.LightBlue,
        };

        private readonly ObservableCollection<ColorItem> recentlyUsedCollection = new ObservableCollection<ColorItem>();

        public delegate void MoreColorWindowEventHandler(object sender, MoreColorCancelEventArgs args);

        public ColorPickerPalette()
        {
            UniformGrid grid = new UniformGrid() { Columns = 8, Margin = new Thickness(2) };
            foreach (Color color in PaletteColors)
            {
                Color picked = color;
                Button swatch = new Button() { Width = 18, Height = 18, Margin = new Thickness(1), Background = new SolidColorBrush(color), ToolTip = color.ToString() };
                swatch.Click += (sender, e) => this.PickColor(picked);
                grid.Children.Add(swatch);
            }
            Button moreColors = new Button() { Content = "More Colors...", Margin = new Thickness(2) };
            moreColors.Click += (sender, e) => this.OnMoreColors();
            StackPanel panel = new StackPanel();
            panel.Children.Add(grid);
            panel.Children.Add(moreColors);
            this.Content = panel;
        }

        public event PropertyChangedCallback ColorChanged;

        public event MoreColorWindowEventHandler MoreColorWindowOpening;

        public Color Color
        {
            get { return (Color)this.GetValue(ColorProperty); }
            set { this.SetValue(ColorProperty, value); }
        }

        public ObservableCollection<ColorItem> RecentlyUsedCollection { get { return this.recentlyUsedCollection; } }

        private void PickColor(Color color)
        {
            Color oldColor = this.Color;
            this.Color = color;
            for (int i = this.recentlyUsedCollection.Count - 1; i >= 0; i--)
            {
                SolidColorBrush brush = this.recentlyUsedCollection[i].Color as SolidColorBrush;
                if (brush != null && brush.Color == color)
                    this.recentlyUsedCollection.RemoveAt(i);
            }
            this.recentlyUsedCollection.Insert(0, new ColorItem(new SolidColorBrush(color)));
            if (this.ColorChanged != null)
                this.ColorChanged(this, new DependencyPropertyChangedEventArgs(ColorProperty, oldColor, color));
        }

        private void OnMoreColors()
        {
            if (this.MoreColorWindowOpening != null)
                this.MoreColorWindowOpening(this, new MoreColorCancelEventArgs());
        }
    }

    /// <summary>
    /// A cell of the table picker, zero-based.
    /// </summary>
    public class TablePickerCell
    {
        public TablePickerCell(int row, int column)
        {
            this.Row = row;
            this.Column = column;
        }

        public int Row { get; private set; }

        public int Column { get; private set; }
    }

    /// <summary>
    /// A grid of 8 rows and 10 columns that tracks the hovered cell as SelectedCell and marks the
    /// cells up to it. A click raises Click and then runs Command with CommandParameter.
    /// </summary>
    public class TablePickerUI : Button
    {
        private const int Rows = 8;
        private const int Columns = 10;
        private readonly Border[,] cells = new Border[Rows, Columns];

        static TablePickerUI()
        {
            DefaultStyleKeyProperty.OverrideMetadata(typeof(TablePickerUI), new FrameworkPropertyMetadata(typeof(TablePickerUI)));
        }

        public TablePickerUI()
        {
            this.SelectedCell = new TablePickerCell(0, 0);
            UniformGrid grid = new UniformGrid() { Rows = Rows, Columns = Columns, Margin = new Thickness(4) };
            for (int r = 0; r < Rows; r++)
            {
                for (int c = 0; c < Columns; c++)
                {
                    int row = r, column = c;
                    Border cell = new Border() { Width = 16, Height = 16, Margin = new Thickness(1), BorderBrush = Brushes.Gray, BorderThickness = new Thickness(1), Background = Brushes.White };
                    cell.MouseEnter += (sender, e) => this.Hover(row, column);
                    this.cells[r, c] = cell;
                    grid.Children.Add(cell);
                }
            }
            this.Content = grid;
        }

        public TablePickerCell SelectedCell { get; private set; }

        private void Hover(int row, int column)
        {
            this.SelectedCell = new TablePickerCell(row, column);
            for (int r = 0; r < Rows; r++)
                for (int c = 0; c < Columns; c++)
                    this.cells[r, c].Background = r <= row && c <= column ? Brushes.LightSkyBlue : Brushes.White;
        }
    }
}
