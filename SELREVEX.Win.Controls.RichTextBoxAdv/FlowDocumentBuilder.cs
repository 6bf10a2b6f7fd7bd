/*
 * Converts the document model into a WPF FlowDocument. Build sets document-wide defaults and page
 * geometry, then passes each section's blocks to AddBlocks. AddBlocks turns paragraphs into WPF
 * Paragraphs through CreateParagraph and CreateRun, groups list paragraphs into WPF Lists, and
 * turns tables into WPF Tables through CreateTable and CreateCell. CreateCell calls AddBlocks
 * again for each cell's content, so tables nested in cells take the same path. Sizes given in
 * points are scaled to device-independent pixels with PointToPixel.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.Windows;
using System.Windows.Documents;
using System.Windows.Media;
using SELREVEX.SH.Ogl.Rehber;
using Underline = SELREVEX.SH.Ogl.Rehber.Underline;
using WpfTable = System.Windows.Documents.Table;
using WpfTableCell = System.Windows.Documents.TableCell;
using WpfTableRow = System.Windows.Documents.TableRow;

namespace SELREVEX.Win.Controls.RichTextBoxAdv
{
    /// <summary>
    /// Builds a WPF FlowDocument from the document model: runs with their character formats,
    /// paragraphs with theirs, lists and tables. The view, printing and the RTF and XAML formats
    /// all use it. Every WPF Run's Tag is its SpanAdv and every Paragraph's Tag its ParagraphAdv.
    /// </summary>
    internal static class FlowDocumentBuilder
    {
        /// <summary>
        /// The highlight colours, as the ribbon's highlight buttons show them.
        /// </summary>
        internal static readonly Dictionary<HighlightColor, Color> HighlightColors = new Dictionary<HighlightColor, Color>()
        {
            { HighlightColor.Yellow, Colors.Yellow }, { HighlightColor.BrightGreen, Colors.Lime }, { HighlightColor.Turquoise, Colors.Turquoise },
            { HighlightColor.Pink, Colors.Magenta }, { HighlightColor.Blue, Colors.Blue }, { HighlightColor.Red, Colors.Red },
            { HighlightColor.DarkBlue, Colors.Navy }, { HighlightColor.Teal, Colors.Teal }, { HighlightColor.Green, Colors.Green },
            { HighlightColor.Violet, Colors.Purple }, { HighlightColor.DarkRed, Colors.DarkRed }, { HighlightColor.DarkYellow, Colors.Olive },
            { HighlightColor.DarkGray, Colors.Gray }, { HighlightColor.LightGray, Colors.Silver }, { HighlightColor.Black, Colors.Black },
        };

        /// <summary>
        /// Points to device-independent pixels.
        /// </summary>
        internal const double PointToPixel = 96d / 72d;

        /// <summary>
        /// The highlight colour nearest to a colour, or NoColor for a transparent one.
        /// </summary>
        internal static HighlightColor GetNearestHighlight(Color color)
        {
            // The table has no transparent entry, so a colour with zero alpha is handled before
            // the distance search.
            if (color.A == 0)
                return HighlightColor.NoColor;
            // Picks the entry with the smallest squared RGB distance and ignores alpha. For
            // example, (250,250,10) is 25+25+100=150 from Yellow (255,255,0) and much farther from
            // Olive (128,128,0), so it maps to Yellow.
            return HighlightColors.OrderBy(item => Math.Pow(item.Value.R - color.R, 2) + Math.Pow(item.Value.G - color.G, 2) + Math.Pow(item.Value.B - color.B, 2)).First().Key;
        }

        /// <summary>
        /// Builds the FlowDocument. With paged set, it gets the first section's page size and
        /// margins, for printing and for the Pages layout.
        /// </summary>
        internal static FlowDocument Build(DocumentAdv document, bool paged)
        {
            FlowDocument flowDocument = new FlowDocument();
            // These defaults only reach text that sets no value of its own. Runs always set their
            // own family and size, so the defaults mostly matter for empty paragraphs.
            flowDocument.FontFamily = new FontFamily("Calibri");
            // 11 pt at 96/72 is about 14.67 pixels.
            flowDocument.FontSize = 11 * PointToPixel;
            flowDocument.Foreground = Brushes.Black;
            flowDocument.Background = Brushes.White;
            // Only the first section's format is read, so the document needs at least one section
            // even when paged is false.
            SectionFormat format = document.Sections[0].SectionFormat;
            if (paged)
            {
                flowDocument.PageWidth = format.PageSize.Width;
                flowDocument.PageHeight = format.PageSize.Height;
                // A column as wide as the page keeps the paginator from splitting a page into
                // several columns.
                flowDocument.ColumnWidth = format.PageSize.Width;
                Thickness margin = format.PageMargin;
                // WPF rejects negative padding, so negative page margins are drawn as 0.
                flowDocument.PagePadding = new Thickness(Math.Max(0, margin.Left), Math.Max(0, margin.Top), Math.Max(0, margin.Right), Math.Max(0, margin.Bottom));
            }
            else
            {
                // Without paging there is no page size, only a small fixed inset around the
                // content.
                flowDocument.PagePadding = new Thickness(8);
            }
            // Sections are concatenated into one block collection. Each call to AddBlocks has its
            // own numbering state, so list numbers start again in each section.
            foreach (SectionAdv section in document.Sections)
                AddBlocks(flowDocument.Blocks, section.Blocks);
            return flowDocument;
        }

        /// <summary>
        /// Adds the blocks. A list's numbering goes on where other paragraphs interrupt it, and a
        /// level's numbering starts again after an item of a higher level.
        /// </summary>
        private static void AddBlocks(BlockCollection target, IEnumerable<BlockAdv> blocks)
        {
            // The WPF List that list paragraphs are currently added to. A new one is opened
            // whenever the list or level changes.
            List wpfList = null;
            ListAdv currentList = null;
            int currentLevel = -1;
            // Running item counts for each model list, one slot per level 0 to 8. They outlive
            // interruptions, which lets numbering continue across them.
            Dictionary<ListAdv, int[]> numbers = new Dictionary<ListAdv, int[]>();
            foreach (BlockAdv block in blocks)
            {
                ParagraphAdv paragraph = block as ParagraphAdv;
                if (paragraph == null)
                {
                    // A table ends the current run of list items, so a list paragraph after it
                    // opens a new WPF List. Its count is kept, so numbering still continues.
                    currentList = null;
                    target.Add(CreateTable((TableAdv)block));
                    continue;
                }
                ListFormat listFormat = paragraph.ParagraphFormat.ListFormat;
                Paragraph wpfParagraph = CreateParagraph(paragraph);
                if (listFormat.List == null)
                {
                    currentList = null;
                    target.Add(wpfParagraph);
                    continue;
                }
                int[] counts;
                if (!numbers.TryGetValue(listFormat.List, out counts))
                    numbers[listFormat.List] = counts = new int[9];
                // Only the array index is clamped. currentLevel and GetListLevel use the level
                // number as stored.
                int level = Math.Max(0, Math.Min(8, listFormat.ListLevelNumber));
                if (listFormat.List != currentList || listFormat.ListLevelNumber != currentLevel)
                {
                    currentList = listFormat.List;
                    currentLevel = listFormat.ListLevelNumber;
                    // The list's left padding is taken from the first paragraph of this run. Later
                    // items in the same run share it even if their indent differs.
                    wpfList = CreateList(currentList.GetListLevel(currentLevel), paragraph.ParagraphFormat);
                    // Offsets the level's start by the items already counted at that level. For
                    // example, after items a and b at level 0 and one item at level 1, a new
                    // level-0 List is made for item c with counts[0]=2, so it starts at StartAt+2.
                    wpfList.StartIndex += counts[level];
                    target.Add(wpfList);
                }
                counts[level]++;
                // Clears the counts of all deeper levels. A level-1 item after a new level-0 item
                // therefore starts again at its StartAt instead of continuing.
                Array.Clear(counts, level + 1, counts.Length - level - 1);
                // The list's padding already carries the left indent, so keeping the paragraph's
                // left margin would indent the item twice. The first-line indent is dropped so the
                // text lines up after the marker.
                wpfParagraph.Margin = new Thickness(0, wpfParagraph.Margin.Top, wpfParagraph.Margin.Right, wpfParagraph.Margin.Bottom);
                wpfParagraph.TextIndent = 0;
                wpfList.ListItems.Add(new ListItem(wpfParagraph));
            }
        }

        /// <summary>
        /// A WPF list with the marker nearest the level's pattern.
        /// </summary>
        private static List CreateList(ListLevelAdv level, ParagraphFormat format)
        {
            List list = new List();
            list.Margin = new Thickness(0);
            list.Padding = new Thickness(Math.Max(0, format.LeftIndent), 0, 0, 0);
            // Without a level, the list keeps WPF's default marker and start number and gets only
            // the indent.
            if (level == null)
                return list;
            // A StartAt of 0 or less is drawn as starting at 1.
            list.StartIndex = Math.Max(1, level.StartAt);
            switch (level.ListLevelPattern)
            {
                case ListLevelPattern.UpRoman: list.MarkerStyle = TextMarkerStyle.UpperRoman; break;
                case ListLevelPattern.LowRoman: list.MarkerStyle = TextMarkerStyle.LowerRoman; break;
                case ListLevelPattern.UpLetter: list.MarkerStyle = TextMarkerStyle.UpperLatin; break;
                case ListLevelPattern.LowLetter: list.MarkerStyle = TextMarkerStyle.LowerLatin; break;
                case ListLevelPattern.None: list.MarkerStyle = TextMarkerStyle.None; break;
                case ListLevelPattern.Bullet:
                    // Only these three exact glyphs get their own marker shapes. Any other bullet
                    // character is drawn as a disc.
                    list.MarkerStyle = level.NumberFormat == "○" ? TextMarkerStyle.Circle : level.NumberFormat == "■" ? TextMarkerStyle.Square : level.NumberFormat == "□" ? TextMarkerStyle.Box : TextMarkerStyle.Disc;
                    break;
                // Decimal and every pattern without a WPF marker of its own are drawn as decimal
                // numbers.
                default: list.MarkerStyle = TextMarkerStyle.Decimal; break;
            }
            return list;
        }

        private static Paragraph CreateParagraph(ParagraphAdv paragraph)
        {
            ParagraphFormat format = paragraph.ParagraphFormat;
            Paragraph wpfParagraph = new Paragraph();
            wpfParagraph.Tag = paragraph;
            // Negative indents and spacing become 0. The first-line indent below is not clamped,
            // so a negative value still gives a hanging indent.
            wpfParagraph.Margin = new Thickness(Math.Max(0, format.LeftIndent), Math.Max(0, format.BeforeSpacing), Math.Max(0, format.RightIndent), Math.Max(0, format.AfterSpacing));
            wpfParagraph.TextIndent = format.FirstLineIndent;
            wpfParagraph.TextAlignment = format.TextAlignment;
            wpfParagraph.FlowDirection = format.Bidi ? FlowDirection.RightToLeft : FlowDirection.LeftToRight;
            // The largest span font size in points, or 11 when the paragraph has no spans. The
            // line heights below are derived from it.
            double largest = paragraph.Inlines.Count == 0 ? 11 : paragraph.Inlines.Max(span => span.CharacterFormat.FontSize);
            // For Multiple, the line height is the factor times the largest size in pixels times
            // 1.2. For example, 1.5 with a 12 pt font gives 1.5×16×1.2 = 28.8 pixels. A factor of
            // exactly 1 leaves WPF's natural line height.
            switch (format.LineSpacingType)
            {
                case LineSpacingType.Multiple:
                    // A multiple of 0 or less is drawn as single spacing.
                    if (format.LineSpacing != 1 && format.LineSpacing > 0)
                    {
                        wpfParagraph.LineHeight = format.LineSpacing * largest * PointToPixel * 1.2;
                        wpfParagraph.LineStackingStrategy = LineStackingStrategy.BlockLineHeight;
                    }
                    break;
                case LineSpacingType.Exactly:
                    // The Exactly value is used as the line height unchanged, with at least 1.
                    wpfParagraph.LineHeight = Math.Max(1, format.LineSpacing);
                    wpfParagraph.LineStackingStrategy = LineStackingStrategy.BlockLineHeight;
                    break;
                case LineSpacingType.AtLeast:
                    // The line is at least the given value and at least 1.2 times the largest
                    // font. For example, AtLeast 10 with an 11 pt font gives max(10, 17.6) = 17.6.
                    // MaxHeight lets taller content grow the line further.
                    wpfParagraph.LineHeight = Math.Max(Math.Max(1, format.LineSpacing), largest * PointToPixel * 1.2);
                    wpfParagraph.LineStackingStrategy = LineStackingStrategy.MaxHeight;
                    break;
            }
            foreach (SpanAdv span in paragraph.Inlines)
                wpfParagraph.Inlines.Add(CreateRun(span));
            return wpfParagraph;
        }

        private static Run CreateRun(SpanAdv span)
        {
            CharacterFormat format = span.CharacterFormat;
            Run run = new Run(span.Text);
            run.Tag = span;
            run.FontFamily = format.FontFamily;
            // Sizes below 1 pt are raised to 1 pt before the conversion to pixels.
            run.FontSize = Math.Max(1, format.FontSize) * PointToPixel;
            run.Foreground = new SolidColorBrush(format.FontColor);
            run.FontWeight = format.Bold ? FontWeights.Bold : FontWeights.Normal;
            run.FontStyle = format.Italic ? FontStyles.Italic : FontStyles.Normal;
            TextDecorationCollection decorations = new TextDecorationCollection();
            // Every underline style other than None is drawn as a single underline, and every
            // strikethrough style as a single strike line.
            if (format.Underline != Underline.None)
                decorations.Add(TextDecorations.Underline);
            if (format.StrikeThrough != StrikeThrough.None)
                decorations.Add(TextDecorations.Strikethrough);
            run.TextDecorations = decorations;
            run.BaselineAlignment = format.BaselineAlignment;
            if (format.BaselineAlignment == BaselineAlignment.Subscript || format.BaselineAlignment == BaselineAlignment.Superscript)
                run.FontSize = run.FontSize * 0.65;
            Color highlight;
            // NoColor has no entry in the table, so the run keeps no background.
            if (HighlightColors.TryGetValue(format.HighlightColor, out highlight))
                run.Background = new SolidColorBrush(highlight);
            // Right-to-left is only set, never cleared, so other runs inherit the paragraph's
            // direction.
            if (format.Bidi)
                run.FlowDirection = FlowDirection.RightToLeft;
            return run;
        }

        private static WpfTable CreateTable(TableAdv table)
        {
            TableFormat format = table.TableFormat;
            WpfTable wpfTable = new WpfTable();
            // WPF refuses negative spacing, margins and padding: the view draws a negative value as 0,
            // and the model keeps it.
            wpfTable.CellSpacing = Math.Max(0, format.CellSpacing);
            wpfTable.FlowDirection = format.Bidi ? FlowDirection.RightToLeft : FlowDirection.LeftToRight;
            // The space left beside the table is never negative. For a 600-pixel container and a
            // 400-pixel table, centring gives a 100-pixel left margin and right alignment gives
            // 200.
            double free = Math.Max(0, table.ContainerWidth - table.Width);
            double left = format.TableAlignment == TableAlignment.Center ? free / 2 : format.TableAlignment == TableAlignment.Right ? free : format.LeftIndent;
            wpfTable.Margin = new Thickness(Math.Max(0, left), 0, 0, 0);
            if (format.Shading.BackgroundColor.A > 0)
                wpfTable.Background = new SolidColorBrush(format.Shading.BackgroundColor);
            // columns[r][c] is the grid column where cell c of row r starts. widths has one entry
            // per grid column.
            List<int[]> columns = table.GetGridColumns();
            double[] widths = table.GetGridWidths(columns);
            foreach (double width in widths)
                wpfTable.Columns.Add(new TableColumn() { Width = new GridLength(Math.Max(0, width)) });
            TableRowGroup group = new TableRowGroup();
            for (int r = 0; r < table.Rows.Count; r++)
            {
                WpfTableRow wpfRow = new WpfTableRow();
                TableRowAdv row = table.Rows[r];
                for (int c = 0; c < row.Cells.Count; c++)
                {
                    CellFormat cellFormat = row.Cells[c].CellFormat;
                    // A cell counts as in the last row when its row span reaches the end. For
                    // example, in 3 rows a cell in row 1 with RowSpan 2 gives 1+2 >= 3. The
                    // last-column test likewise checks whether its column span reaches the last
                    // grid column.
                    WpfTableCell wpfCell = CreateCell(row.Cells[c], r == 0, r + cellFormat.RowSpan >= table.Rows.Count, columns[r][c] == 0, columns[r][c] + cellFormat.ColumnSpan >= widths.Length);
                    wpfCell.ColumnSpan = Math.Max(1, cellFormat.ColumnSpan);
                    // Row spans are cut to the rows that remain and kept at least 1, so no span
                    // runs past the table.
                    wpfCell.RowSpan = Math.Max(1, Math.Min(cellFormat.RowSpan, table.Rows.Count - r));
                    wpfRow.Cells.Add(wpfCell);
                }
                group.Rows.Add(wpfRow);
            }
            wpfTable.RowGroups.Add(group);
            return wpfTable;
        }

        /// <summary>
        /// A cell draws its own borders where set, at their width, else the table's outer or inner
        /// ones; the table's inner lines are shared by two cells, so each draws half.
        /// </summary>
        private static WpfTableCell CreateCell(TableCellAdv cell, bool firstRow, bool lastRow, bool firstColumn, bool lastColumn)
        {
            CellFormat format = cell.CellFormat;
            Borders tableBorders = cell.OwnerTable.TableFormat.Borders;
            WpfTableCell wpfCell = new WpfTableCell();
            wpfCell.Padding = new Thickness(Math.Max(0, format.LeftMargin), Math.Max(0, format.TopMargin), Math.Max(0, format.RightMargin), Math.Max(0, format.BottomMargin));
            // A border set on the cell wins even when its style is None, which gives width 0 and
            // hides the table's line on that side.
            Border left = format.Borders.Left ?? (firstColumn ? tableBorders.Left : tableBorders.Vertical);
            Border right = format.Borders.Right ?? (lastColumn ? tableBorders.Right : tableBorders.Vertical);
            Border top = format.Borders.Top ?? (firstRow ? tableBorders.Top : tableBorders.Horizontal);
            Border bottom = format.Borders.Bottom ?? (lastRow ? tableBorders.Bottom : tableBorders.Horizontal);
            // Table inner lines are halved because both neighbours draw them. For example, a 1 pt
            // vertical line is 1.33 pixels, and two adjacent cells each draw 0.67. Outer edges and
            // the cell's own borders are drawn at full width.
            wpfCell.BorderThickness = new Thickness(Width(left) / (firstColumn || format.Borders.Left != null ? 1 : 2), Width(top) / (firstRow || format.Borders.Top != null ? 1 : 2), Width(right) / (lastColumn || format.Borders.Right != null ? 1 : 2), Width(bottom) / (lastRow || format.Borders.Bottom != null ? 1 : 2));
            // A WPF cell has a single border brush, so it takes the colour of the first visible
            // border in the order top, left, bottom, right, or black when none is visible.
            Border colored = new[] { top, left, bottom, right }.FirstOrDefault(border => Width(border) > 0);
            wpfCell.BorderBrush = new SolidColorBrush(colored != null ? colored.Color : Colors.Black);
            if (format.Shading.BackgroundColor.A > 0)
                wpfCell.Background = new SolidColorBrush(format.Shading.BackgroundColor);
            // Cell content goes through AddBlocks with its own numbering state, so lists in a cell
            // are numbered apart from the body.
            AddBlocks(wpfCell.Blocks, cell.Blocks);
            return wpfCell;
        }

        private static double Width(Border border)
        {
            if (border == null || border.LineStyle == LineStyle.None)
                return 0;
            // Lines thinner than 0.5 pt are drawn at 0.5 pt, and a double line is drawn three
            // times that width.
            double width = Math.Max(border.LineWidth, 0.5) * PointToPixel;
            return border.LineStyle == LineStyle.Double ? width * 3 : width;
        }
    }
}
