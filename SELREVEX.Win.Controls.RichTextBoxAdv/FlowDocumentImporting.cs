/*
 * Converts a WPF FlowDocument into a new DocumentAdv with a single section. ConvertToDocumentAdv
 * empties that section and passes the flow blocks to AddBlocks. AddBlocks sends paragraphs, lists
 * and tables to their builders and flattens nested sections into the same target. Table cells
 * recurse back into AddBlocks with the cell as owner. Lists register an abstract list and a list
 * in the document, then tag the paragraphs their items produce. Paragraph text goes through
 * AddInlines and CreateCharacterFormat, which leave values equal to the model's defaults unset, so
 * they stay defaults rather than becoming local values.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.Windows;
using System.Windows.Documents;
using System.Windows.Media;
using SELREVEX.SH.Ogl.Rehber;
using SELREVEX.Win.Controls.RichTextBoxAdv;
using Underline = SELREVEX.SH.Ogl.Rehber.Underline;
using WpfTable = System.Windows.Documents.Table;

namespace SELREVEX.DocIO.DLS.Convertors.DocIO.RTF
{
    /// <summary>
    /// Maps a WPF FlowDocument, as loaded from RTF or XAML, back to the document model: paragraphs
    /// with their formats, runs with their character formats, lists and tables.
    /// </summary>
    internal static class FlowDocumentImporting
    {
        internal static DocumentAdv ConvertToDocumentAdv(FlowDocument flowDocument)
        {
            DocumentAdv document = new DocumentAdv();
            // Relies on a new DocumentAdv already having a first section; its blocks are cleared
            // so only imported blocks remain.
            SectionAdv section = document.Sections[0];
            section.Blocks.Clear();
            AddBlocks(document, section, section.Blocks, flowDocument.Blocks);
            // An empty flow document still yields one empty paragraph, so the section never ends
            // up without blocks.
            if (section.Blocks.Count == 0)
                section.Blocks.Add(new ParagraphAdv(section));
            return document;
        }

        /// <summary>
        /// Block types other than Paragraph, List, Table and Section are skipped. A Section's
        /// blocks go into the same target with the same owner, so the WPF section boundary is not
        /// kept.
        /// </summary>
        private static void AddBlocks(DocumentAdv document, object owner, List<BlockAdv> target, IEnumerable<Block> blocks)
        {
            foreach (Block block in blocks)
            {
                if (block is Paragraph)
                    AddParagraph(owner, target, (Paragraph)block);
                else if (block is List)
                    AddList(document, owner, target, (List)block, 0);
                else if (block is WpfTable)
                    target.Add(CreateTable(document, owner, (WpfTable)block));
                else if (block is Section)
                    AddBlocks(document, owner, target, ((Section)block).Blocks);
            }
        }

        /// <summary>
        /// A WPF list becomes a list of the model whose pattern is nearest its marker; nested lists
        /// go one level deeper.
        /// </summary>
        private static void AddList(DocumentAdv document, object owner, List<BlockAdv> target, List wpfList, int levelNumber)
        {
            ListLevelPattern pattern;
            string text = null;
            // Any marker style not listed, such as Disc or None, falls to the default bullet.
            switch (wpfList.MarkerStyle)
            {
                case TextMarkerStyle.UpperRoman: pattern = ListLevelPattern.UpRoman; break;
                case TextMarkerStyle.LowerRoman: pattern = ListLevelPattern.LowRoman; break;
                case TextMarkerStyle.UpperLatin: pattern = ListLevelPattern.UpLetter; break;
                case TextMarkerStyle.LowerLatin: pattern = ListLevelPattern.LowLetter; break;
                case TextMarkerStyle.Decimal: pattern = ListLevelPattern.Arabic; break;
                case TextMarkerStyle.Circle: pattern = ListLevelPattern.Bullet; text = "○"; break;
                case TextMarkerStyle.Square: pattern = ListLevelPattern.Bullet; text = "■"; break;
                case TextMarkerStyle.Box: pattern = ListLevelPattern.Bullet; text = "□"; break;
                default: pattern = ListLevelPattern.Bullet; text = "•"; break;
            }
            AbstractListAdv abstractList = new AbstractListAdv(null) { ListType = pattern == ListLevelPattern.Bullet ? ListType.Bullet : ListType.Numbering };
            // Builds levels 0 through levelNumber, all with this list's pattern and StartIndex.
            // For levelNumber 1 with Decimal, that gives level 0 "%1." at indent 48 and level 1
            // "%2." at indent 96. Bullet lists use the marker text on every level.
            for (int n = 0; n <= levelNumber; n++)
                abstractList.Levels.Add(new ListLevelAdv() { ListLevelPattern = pattern, NumberFormat = text ?? "%" + (n + 1) + ".", LeftIndent = 48 * (n + 1), StartAt = wpfList.StartIndex });
            ListAdv list = new ListAdv(null) { AbstractList = abstractList };
            // Registered before the items are read, so a nested list's registrations come after
            // its parent's.
            document.AbstractLists.Add(abstractList);
            document.Lists.Add(list);
            foreach (ListItem item in wpfList.ListItems)
            {
                foreach (Block block in item.Blocks)
                {
                    if (block is List)
                    {
                        // A nested list gets its own list and abstract list, one level deeper. Its
                        // paragraphs go straight into target, in document order.
                        AddList(document, owner, target, (List)block, levelNumber + 1);
                        continue;
                    }
                    // Every ParagraphAdv appended to target while this block is added gets the
                    // list format, including extra paragraphs from line breaks. A table's inner
                    // paragraphs sit inside the table and are not tagged.
                    int start = target.Count;
                    AddBlocks(document, owner, target, new[] { block });
                    foreach (ParagraphAdv paragraph in target.Skip(start).OfType<ParagraphAdv>())
                    {
                        paragraph.ParagraphFormat.ListFormat.List = list;
                        paragraph.ParagraphFormat.ListFormat.ListLevelNumber = levelNumber;
                        // Overrides whatever indent AddParagraph took from the WPF margins. At
                        // level 1 this gives left 96 and first line -24, so the first line starts
                        // at 72.
                        paragraph.ParagraphFormat.LeftIndent = 48 * (levelNumber + 1);
                        paragraph.ParagraphFormat.FirstLineIndent = -24;
                    }
                }
            }
        }

        private static void AddParagraph(object owner, List<BlockAdv> target, Paragraph wpfParagraph)
        {
            ParagraphAdv paragraph = new ParagraphAdv(owner);
            // The paragraph is in target before AddInlines runs, and AddInlines receives target
            // for the paragraphs it starts at line breaks.
            target.Add(paragraph);
            ParagraphFormat format = paragraph.ParagraphFormat;
            // Zero values are skipped so the format keeps its defaults as unset values rather than
            // local ones.
            if (wpfParagraph.Margin.Left != 0)
                format.LeftIndent = wpfParagraph.Margin.Left;
            if (wpfParagraph.Margin.Right != 0)
                format.RightIndent = wpfParagraph.Margin.Right;
            // NaN compares unequal to 0, so it needs its own check to be kept out of the spacing.
            if (!double.IsNaN(wpfParagraph.Margin.Top) && wpfParagraph.Margin.Top != 0)
                format.BeforeSpacing = wpfParagraph.Margin.Top;
            if (!double.IsNaN(wpfParagraph.Margin.Bottom) && wpfParagraph.Margin.Bottom != 0)
                format.AfterSpacing = wpfParagraph.Margin.Bottom;
            if (wpfParagraph.TextIndent != 0)
                format.FirstLineIndent = wpfParagraph.TextIndent;
            // Left is the model's default alignment, so it is not stored.
            if (wpfParagraph.TextAlignment != TextAlignment.Left)
                format.TextAlignment = wpfParagraph.TextAlignment;
            if (wpfParagraph.FlowDirection == FlowDirection.RightToLeft)
                format.Bidi = true;
            // A NaN LineHeight means automatic in WPF. Any other value becomes an exact line
            // spacing.
            if (!double.IsNaN(wpfParagraph.LineHeight))
            {
                format.LineSpacingType = LineSpacingType.Exactly;
                format.LineSpacing = wpfParagraph.LineHeight;
            }
            // Starts with no background and the normal baseline. The returned last paragraph is
            // not needed here.
            AddInlines(paragraph, target, wpfParagraph.Inlines, null, BaselineAlignment.Baseline);
        }

        /// <summary>
        /// Adds the runs of an inline tree. Font, colour, weight, style and decorations are read
        /// from each run, where WPF resolves them through its parents; background and baseline are
        /// not inherited in WPF, so they are passed down. A line break goes on in a new paragraph
        /// of the same format; the paragraph the text ends in is returned.
        /// </summary>
        private static ParagraphAdv AddInlines(ParagraphAdv paragraph, List<BlockAdv> target, InlineCollection inlines, Brush background, BaselineAlignment baseline)
        {
            foreach (Inline inline in inlines)
            {
                // An inline's own background wins over the inherited one. Otherwise the nearest
                // ancestor's is used.
                Brush inlineBackground = inline.Background ?? background;
                // Only a non-Baseline value overrides the inherited one. A Run with Baseline
                // inside a Superscript span is therefore treated as superscript.
                BaselineAlignment inlineBaseline = inline.BaselineAlignment != BaselineAlignment.Baseline ? inline.BaselineAlignment : baseline;
                Run run = inline as Run;
                // Empty runs add nothing. Inline types other than Run, Span and LineBreak are
                // skipped.
                if (run != null && run.Text.Length > 0)
                    paragraph.AddSpan(run.Text, CreateCharacterFormat(run, inlineBackground, inlineBaseline));
                else if (inline is Span)
                    paragraph = AddInlines(paragraph, target, ((Span)inline).Inlines, inlineBackground, inlineBaseline);
                else if (inline is LineBreak)
                    paragraph = paragraph.BreakLine(target);
            }
            return paragraph;
        }

        private static CharacterFormat CreateCharacterFormat(Run run, Brush background, BaselineAlignment baseline)
        {
            CharacterFormat format = new CharacterFormat();
            // Only Subscript and Superscript count; Top, Center and the other baseline values are
            // dropped.
            bool isScript = baseline == BaselineAlignment.Subscript || baseline == BaselineAlignment.Superscript;
            if (run.FontFamily != null && run.FontFamily.Source != "Calibri")
                format.FontFamily = run.FontFamily;
            // Rounds to the nearest half point. For a superscript run whose size divided by
            // PointToPixel is 7.15, dividing by 0.65 gives 11. For a normal run at 10.3, 20.6
            // rounds to 21, giving 10.5.
            double size = Math.Round(run.FontSize / FlowDocumentBuilder.PointToPixel / (isScript ? 0.65 : 1) * 2) / 2;
            // 11 is the model's default size and is left unset.
            if (size != 11)
                format.FontSize = size;
            SolidColorBrush foreground = run.Foreground as SolidColorBrush;
            if (foreground != null && foreground.Color != Colors.Black)
                format.FontColor = foreground.Color;
            // Compares OpenType weights, so anything at or above Bold (700) counts; SemiBold (600)
            // does not.
            if (run.FontWeight.ToOpenTypeWeight() >= FontWeights.Bold.ToOpenTypeWeight())
                format.Bold = true;
            // Both Italic and Oblique become italic.
            if (run.FontStyle != FontStyles.Normal)
                format.Italic = true;
            // Any underline decoration becomes a single underline, whatever its pen.
            if (run.TextDecorations != null && run.TextDecorations.Any(decoration => decoration.Location == TextDecorationLocation.Underline))
                format.Underline = Underline.Single;
            if (run.TextDecorations != null && run.TextDecorations.Any(decoration => decoration.Location == TextDecorationLocation.Strikethrough))
                format.StrikeThrough = StrikeThrough.SingleStrike;
            if (isScript)
                format.BaselineAlignment = baseline;
            SolidColorBrush highlight = background as SolidColorBrush;
            // Transparent or white backgrounds get no highlight. Other colours are mapped to the
            // nearest highlight colour by FlowDocumentBuilder.
            if (highlight != null && highlight.Color.A > 0 && highlight.Color != Colors.White)
                format.HighlightColor = FlowDocumentBuilder.GetNearestHighlight(highlight.Color);
            if (run.FlowDirection == FlowDirection.RightToLeft)
                format.Bidi = true;
            return format;
        }

        private static TableAdv CreateTable(DocumentAdv document, object owner, WpfTable wpfTable)
        {
            TableAdv table = new TableAdv(owner);
            if (wpfTable.CellSpacing > 0)
                table.TableFormat.CellSpacing = wpfTable.CellSpacing;
            // Holds one border, taken from the first cell that has a nonzero border thickness. At
            // the end it is applied to the whole table, so other cells' border settings are not
            // read.
            Border line = null;
            // Rows from every row group are read in order; header and footer groups become
            // ordinary rows.
            foreach (System.Windows.Documents.TableRow wpfRow in wpfTable.RowGroups.SelectMany(group => group.Rows))
            {
                TableRowAdv row = new TableRowAdv(table);
                foreach (System.Windows.Documents.TableCell wpfCell in wpfRow.Cells)
                {
                    TableCellAdv cell = new TableCellAdv(row);
                    // Spans of 1 are the default and stay unset.
                    if (wpfCell.ColumnSpan > 1)
                        cell.CellFormat.ColumnSpan = wpfCell.ColumnSpan;
                    if (wpfCell.RowSpan > 1)
                        cell.CellFormat.RowSpan = wpfCell.RowSpan;
                    // Once any side is positive, all four margins are set locally. A zero side
                    // then stays 0 rather than falling back to the table's margin through
                    // CellFormat.MarginOf.
                    if (wpfCell.Padding.Left > 0 || wpfCell.Padding.Right > 0 || wpfCell.Padding.Top > 0 || wpfCell.Padding.Bottom > 0)
                    {
                        cell.CellFormat.LeftMargin = wpfCell.Padding.Left;
                        cell.CellFormat.RightMargin = wpfCell.Padding.Right;
                        cell.CellFormat.TopMargin = wpfCell.Padding.Top;
                        cell.CellFormat.BottomMargin = wpfCell.Padding.Bottom;
                    }
                    SolidColorBrush shading = wpfCell.Background as SolidColorBrush;
                    if (shading != null && shading.Color.A > 0)
                        cell.CellFormat.Shading.BackgroundColor = shading.Color;
                    SolidColorBrush borderBrush = wpfCell.BorderBrush as SolidColorBrush;
                    Thickness thickness = wpfCell.BorderThickness;
                    // The widest side of the cell's border sets the line width.
                    double width = Math.Max(Math.Max(thickness.Left, thickness.Right), Math.Max(thickness.Top, thickness.Bottom));
                    if (line == null && width > 0)
                        line = new Border() { LineStyle = LineStyle.Single, LineWidth = Math.Round(width / FlowDocumentBuilder.PointToPixel * 4) / 4, Color = borderBrush != null ? borderBrush.Color : Colors.Black };
                    // Cell content recurses with the cell as owner, so nested lists and tables are
                    // built inside the cell.
                    AddBlocks(document, cell, cell.Blocks, wpfCell.Blocks);
                    // An empty cell still gets one paragraph.
                    if (cell.Blocks.Count == 0)
                        cell.Blocks.Add(new ParagraphAdv(cell));
                    row.Cells.Add(cell);
                }
                // Rows without cells are dropped.
                if (row.Cells.Count > 0)
                    table.Rows.Add(row);
            }
            if (line != null)
                foreach (DependencyProperty side in Borders.StraightSides)
                    table.TableFormat.Borders.SetValue(side, line.Clone());
            return table;
        }
    }
}
