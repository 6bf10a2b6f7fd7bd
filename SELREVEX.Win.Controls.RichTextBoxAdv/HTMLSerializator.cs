/*
 * Turns the document model into HTML text in two phases. SerializeDocument walks every section's
 * blocks and appends their markup to one body buffer. While it does this, Style either inlines
 * each CSS string or records it as a class in a shared dictionary. SaveAsHTML, SaveAsHTML(Stream)
 * or SaveAsClipBoardHTML then wraps that buffer, so SerializeDocument must run first. Calling it
 * again appends to the same buffer. Lists are tracked on a per-call stack inside WriteBlocks, and
 * table cells recurse into WriteBlocks with their own stack.
 */
using System;
using System.Collections.Generic;
using System.Globalization;
using System.IO;
using System.Net;
using System.Text;
using System.Windows;
using System.Windows.Media;
using SELREVEX.SH.Ogl.Rehber;
using SELREVEX.Win.Controls.RichTextBoxAdv;

namespace SELREVEX.DocIO.DLS.Convertors
{
    /// <summary>
    /// Writes the document model as HTML: paragraphs, runs, lists and tables with their formats as
    /// CSS. With the Internal CSS type each distinct style becomes a class in a style block; with
    /// Inline, or when WriteStyles is off, each element carries its style attribute.
    /// </summary>
    internal class HTMLSerializator
    {
        /// <summary>
        /// Holds the markup of every block written so far. It is never cleared, so each save method
        /// wraps everything serialized on this instance.
        /// </summary>
        private readonly StringBuilder body = new StringBuilder();
        /// <summary>
        /// Maps a CSS declaration string to its class name. Entries are never removed, so a name
        /// built from the count at insertion ("s0", "s1", ...) stays unique.
        /// </summary>
        private readonly Dictionary<string, string> classes = new Dictionary<string, string>();
        /// <summary>
        /// Stays Internal when the document has no Owner to supply export settings.
        /// </summary>
        private CssType cssType = CssType.Internal;
        private string title = "Document";

        /// <summary>
        /// Whether styles go into a style block; off for clipboard HTML.
        /// </summary>
        internal bool WriteStyles { get; set; } = true;

        /// <summary>
        /// Sections are written one after another with no markup between them, so the output reads
        /// as one flow of blocks.
        /// </summary>
        internal void SerializeDocument(DocumentAdv document)
        {
            if (document.Owner != null)
            {
                this.cssType = document.Owner.HtmlImportExportSettings.ExportCssType;
                if (!string.IsNullOrEmpty(document.Owner.DocumentTitle))
                    this.title = document.Owner.DocumentTitle;
            }
            foreach (SectionAdv section in document.Sections)
                this.WriteBlocks(section.Blocks);
        }

        /// <summary>
        /// Writes the style block only when Style has recorded classes. With Inline or WriteStyles
        /// off, no classes are recorded, so the head holds just the charset and the encoded title.
        /// </summary>
        internal string SaveAsHTML()
        {
            StringBuilder html = new StringBuilder();
            html.Append("<!DOCTYPE html>\r\n<html>\r\n<head>\r\n<meta charset=\"utf-8\">\r\n<title>").Append(WebUtility.HtmlEncode(this.title)).Append("</title>\r\n");
            if (this.classes.Count > 0)
            {
                html.Append("<style>\r\n");
                foreach (KeyValuePair<string, string> style in this.classes)
                    html.Append('.').Append(style.Value).Append(" { ").Append(style.Key).Append(" }\r\n");
                html.Append("</style>\r\n");
            }
            html.Append("</head>\r\n<body>\r\n").Append(this.body).Append("</body>\r\n</html>\r\n");
            return html.ToString();
        }

        /// <summary>
        /// Encodes without a byte order mark, matching the meta charset. It returns the same string
        /// it wrote.
        /// </summary>
        internal string SaveAsHTML(Stream htmlStream)
        {
            string html = this.SaveAsHTML();
            byte[] bytes = new UTF8Encoding(false).GetBytes(html);
            htmlStream.Write(bytes, 0, bytes.Length);
            return html;
        }

        /// <summary>
        /// The HTML with the clipboard's header, whose offsets count UTF-8 bytes.
        /// </summary>
        internal string SaveAsClipBoardHTML()
        {
            // Each D10 placeholder always formats to ten digits, so the header's length does not
            // depend on the offsets written into it. The header is 13+22+20+26+24 = 105
            // characters, all ASCII, so 105 is also its byte count and the StartHTML value.
            const string header = "Version:0.9\r\nStartHTML:{0:D10}\r\nEndHTML:{1:D10}\r\nStartFragment:{2:D10}\r\nEndFragment:{3:D10}\r\n";
            const string startMarker = "<!--StartFragment-->";
            const string endMarker = "<!--EndFragment-->";
            string html = "<html>\r\n<body>\r\n" + startMarker + this.body + endMarker + "\r\n</body>\r\n</html>";
            // Formatting with zeros gives the final header length, because the real offsets take
            // the same ten digits.
            int headerLength = string.Format(header, 0, 0, 0, 0).Length;
            Encoding utf8 = new UTF8Encoding(false);
            // The fragment starts right after the start marker, counted in UTF-8 bytes. For
            // example, "<html>\r\n<body>\r\n" is 16 bytes plus the 20-byte marker, so
            // StartFragment is 105 + 36 = 141.
            int startFragment = headerLength + utf8.GetByteCount(html.Substring(0, html.IndexOf(startMarker) + startMarker.Length));
            // EndFragment is the byte offset where the end marker begins, so the fragment covers
            // the body markup only.
            int endFragment = headerLength + utf8.GetByteCount(html.Substring(0, html.IndexOf(endMarker)));
            // EndHTML counts the header plus every byte of the HTML. Multi-byte characters in the
            // body shift all offsets after them.
            return string.Format(header, headerLength, headerLength + utf8.GetByteCount(html), startFragment, endFragment) + html;
        }

        /// <summary>
        /// Returns attribute text with a leading space, or an empty string for null or empty CSS,
        /// so callers can append it straight after the tag name. In Internal mode, identical CSS
        /// strings share one class: the first distinct string gets "s0", the next "s1", and a
        /// repeat of the first reuses "s0".
        /// </summary>
        private string Style(string css)
        {
            if (string.IsNullOrEmpty(css))
                return string.Empty;
            if (this.cssType == CssType.Inline || !this.WriteStyles)
                return " style=\"" + WebUtility.HtmlEncode(css) + "\"";
            string name;
            if (!this.classes.TryGetValue(css, out name))
            {
                name = "s" + this.classes.Count;
                this.classes.Add(css, name);
            }
            return " class=\"" + name + "\"";
        }

        /// <summary>
        /// Writes the blocks. A list item stays open until the next item of its level or a higher
        /// one, so a deeper level is written as a list inside it.
        /// </summary>
        private void WriteBlocks(List<BlockAdv> blocks)
        {
            // Stack of open lists from outermost to innermost. Each entry holds the list, its
            // level number and the closing tag to write. Its count is the current nesting depth.
            List<Tuple<ListAdv, int, string>> openLists = new List<Tuple<ListAdv, int, string>>();
            foreach (BlockAdv block in blocks)
            {
                ParagraphAdv paragraph = block as ParagraphAdv;
                ListFormat listFormat = paragraph == null ? null : paragraph.ParagraphFormat.ListFormat;
                // Pops entries that are deeper than this paragraph's level, or at the same level
                // but from another list. For example, with open (A,0),(A,1) and an A level-0
                // paragraph, depth drops from 2 to 1 and stops at (A,0). A paragraph outside any
                // list, or a table, closes everything.
                int depth = openLists.Count;
                if (listFormat != null && listFormat.List != null)
                    while (depth > 0 && (openLists[depth - 1].Item2 > listFormat.ListLevelNumber || (openLists[depth - 1].Item2 == listFormat.ListLevelNumber && openLists[depth - 1].Item1 != listFormat.List)))
                        depth--;
                else
                    depth = 0;
                // Closing happens before anything else is written, so a table or plain paragraph
                // never ends up inside an open li.
                this.CloseLists(openLists, depth);
                if (paragraph == null)
                {
                    // Any block that is not a paragraph is written as a table.
                    this.WriteTable((TableAdv)block);
                    continue;
                }
                // A paragraph outside a list keeps its indents in its own CSS.
                if (listFormat.List == null)
                {
                    this.body.Append("<p").Append(this.Style(ParagraphCss(paragraph.ParagraphFormat, true))).Append('>');
                    this.WriteRuns(paragraph);
                    this.body.Append("</p>\r\n");
                    continue;
                }
                // Same list at the same level means a sibling item: only the previous li is
                // closed.
                if (depth > 0 && openLists[depth - 1].Item2 == listFormat.ListLevelNumber)
                {
                    this.body.Append("</li>\r\n");
                }
                else
                {
                    // Otherwise a new ul or ol opens, inside the still-open parent li when one
                    // exists, which nests deeper levels. The margin is the level's left indent
                    // minus 24 pixels; for example, an indent of 48 gives 24 px, written as
                    // "18pt". A missing level gives 24 px.
                    ListLevelAdv level = listFormat.List.GetListLevel(listFormat.ListLevelNumber);
                    string tag = level == null || level.ListLevelPattern == ListLevelPattern.Bullet ? "ul" : "ol";
                    string css = "list-style-type:" + ListStyleType(level) + ";margin-left:" + Points(level == null ? 24 : level.LeftIndent - 24) + ";";
                    this.body.Append('<').Append(tag).Append(this.Style(css));
                    // The start attribute is written only for numbered lists that do not begin at
                    // 1.
                    if (tag == "ol" && level.StartAt != 1)
                        this.body.Append(" start=\"").Append(level.StartAt).Append('"');
                    this.body.Append(">\r\n");
                    openLists.Add(Tuple.Create(listFormat.List, listFormat.ListLevelNumber, "</" + tag + ">"));
                }
                // List items skip the paragraph's left and first-line indents, because the list
                // element's margin already carries the indent.
                this.body.Append("<li").Append(this.Style(ParagraphCss(paragraph.ParagraphFormat, false))).Append('>');
                this.WriteRuns(paragraph);
            }
            // Closes whatever lists are still open when the blocks run out, so every ul or ol
            // written here is closed here.
            this.CloseLists(openLists, 0);
        }

        /// <summary>
        /// Closes the open lists deeper than depth, each with its open item.
        /// </summary>
        private void CloseLists(List<Tuple<ListAdv, int, string>> openLists, int depth)
        {
            // Each popped list is preceded by "</li>". This relies on an item always being opened
            // right after its list is opened in WriteBlocks.
            while (openLists.Count > depth)
            {
                this.body.Append("</li>\r\n").Append(openLists[openLists.Count - 1].Item3).Append("\r\n");
                openLists.RemoveAt(openLists.Count - 1);
            }
        }

        /// <summary>
        /// A null level falls back to "disc". Bullet styles are told apart only by the level's
        /// number format character.
        /// </summary>
        private static string ListStyleType(ListLevelAdv level)
        {
            if (level == null)
                return "disc";
            switch (level.ListLevelPattern)
            {
                case ListLevelPattern.UpRoman: return "upper-roman";
                case ListLevelPattern.LowRoman: return "lower-roman";
                case ListLevelPattern.UpLetter: return "upper-alpha";
                case ListLevelPattern.LowLetter: return "lower-alpha";
                case ListLevelPattern.Arabic: return "decimal";
                case ListLevelPattern.None: return "none";
                // Bullets, and any pattern not listed above, land here. The bullet characters
                // match those the importer assigns for circle and square.
                default: return level.NumberFormat == "○" ? "circle" : level.NumberFormat == "■" ? "square" : "disc";
            }
        }

        /// <summary>
        /// An empty paragraph gets a non-breaking space so the element is not empty. Each non-empty
        /// span becomes its own span element carrying the full character CSS.
        /// </summary>
        private void WriteRuns(ParagraphAdv paragraph)
        {
            if (paragraph.Length == 0)
            {
                this.body.Append("&nbsp;");
                return;
            }
            foreach (SpanAdv span in paragraph.Inlines)
            {
                if (span.Text.Length == 0)
                    continue;
                this.body.Append("<span").Append(this.Style(CharacterCss(span.CharacterFormat))).Append('>');
                this.body.Append(WebUtility.HtmlEncode(span.Text));
                this.body.Append("</span>");
            }
        }

        /// <summary>
        /// Percent widths are written as percent. Pixel widths are converted to points only when
        /// positive. The left indent is used only when the table is neither centred nor
        /// right-aligned.
        /// </summary>
        private void WriteTable(TableAdv table)
        {
            TableFormat format = table.TableFormat;
            StringBuilder css = new StringBuilder("border-collapse:collapse;");
            if (format.PreferredWidthType == WidthType.Percent)
                css.Append("width:").Append(Number(format.PreferredWidth)).Append("%;");
            else if (format.PreferredWidthType == WidthType.Pixel && format.PreferredWidth > 0)
                css.Append("width:").Append(Points(format.PreferredWidth)).Append(';');
            if (format.TableAlignment == TableAlignment.Center)
                css.Append("margin-left:auto;margin-right:auto;");
            else if (format.TableAlignment == TableAlignment.Right)
                css.Append("margin-left:auto;margin-right:0;");
            else if (format.LeftIndent != 0)
                css.Append("margin-left:").Append(Points(format.LeftIndent)).Append(';');
            // Only shading with non-zero alpha is written, so transparent shading adds no
            // background.
            if (format.Shading.BackgroundColor.A > 0)
                css.Append("background-color:").Append(Hex(format.Shading.BackgroundColor)).Append(';');
            if (format.Bidi)
                css.Append("direction:rtl;");
            this.body.Append("<table").Append(this.Style(css.ToString())).Append(">\r\n");
            // Each entry columns[r][c] is used below as the grid column where cell c of row r
            // starts. The grid width count gives the total number of columns.
            List<int[]> columns = table.GetGridColumns();
            int columnCount = table.GetGridWidths(columns).Length;
            for (int r = 0; r < table.Rows.Count; r++)
            {
                TableRowAdv row = table.Rows[r];
                // A row height is written only when the row has a height rule other than Auto and
                // a positive height. Otherwise Style gets null and the tr has no attribute.
                string rowCss = row.RowFormat.HeightType != HeightType.Auto && row.RowFormat.Height > 0 ? "height:" + Points(row.RowFormat.Height) + ";" : null;
                this.body.Append("<tr").Append(this.Style(rowCss)).Append(">\r\n");
                for (int c = 0; c < row.Cells.Count; c++)
                {
                    CellFormat cellFormat = row.Cells[c].CellFormat;
                    // These flags mark which table edges the cell touches. For example, in a 3-row
                    // table a cell in row 1 with RowSpan 2 gives 1 + 2 >= 3, so it is on the last
                    // row. A cell starting at column 0 is on the first column.
                    this.body.Append("<td").Append(this.Style(CellCss(row.Cells[c], r == 0, r + cellFormat.RowSpan >= table.Rows.Count, columns[r][c] == 0, columns[r][c] + cellFormat.ColumnSpan >= columnCount)));
                    if (cellFormat.ColumnSpan > 1)
                        this.body.Append(" colspan=\"").Append(cellFormat.ColumnSpan).Append('"');
                    if (cellFormat.RowSpan > 1)
                        this.body.Append(" rowspan=\"").Append(cellFormat.RowSpan).Append('"');
                    this.body.Append(">\r\n");
                    // Cell content goes through WriteBlocks again, with a fresh list stack, so
                    // lists inside a cell open and close within that td.
                    this.WriteBlocks(row.Cells[c].Blocks);
                    this.body.Append("</td>\r\n");
                }
                this.body.Append("</tr>\r\n");
            }
            this.body.Append("</table>\r\n");
        }

        /// <summary>
        /// A border set on the cell wins. Otherwise a side on the table's edge takes the table's
        /// outer border, and an inner side takes its horizontal or vertical border. Padding follows
        /// the CSS shorthand order: top, right, bottom, left.
        /// </summary>
        private static string CellCss(TableCellAdv cell, bool firstRow, bool lastRow, bool firstColumn, bool lastColumn)
        {
            CellFormat format = cell.CellFormat;
            Borders table = cell.OwnerTable.TableFormat.Borders;
            StringBuilder css = new StringBuilder();
            css.Append("width:").Append(Points(cell.Width)).Append(';');
            css.Append("padding:").Append(Points(format.TopMargin)).Append(' ').Append(Points(format.RightMargin)).Append(' ').Append(Points(format.BottomMargin)).Append(' ').Append(Points(format.LeftMargin)).Append(';');
            css.Append(BorderCss("top", format.Borders.Top ?? (firstRow ? table.Top : table.Horizontal)));
            css.Append(BorderCss("right", format.Borders.Right ?? (lastColumn ? table.Right : table.Vertical)));
            css.Append(BorderCss("bottom", format.Borders.Bottom ?? (lastRow ? table.Bottom : table.Horizontal)));
            css.Append(BorderCss("left", format.Borders.Left ?? (firstColumn ? table.Left : table.Vertical)));
            // Center is mapped to "middle"; any other alignment is written as its lowercased enum
            // name, for example Bottom as "bottom".
            css.Append("vertical-align:").Append(format.VerticalAlignment == CellVerticalAlignment.Center ? "middle" : format.VerticalAlignment.ToString().ToLowerInvariant()).Append(';');
            if (format.Shading.BackgroundColor.A > 0)
                css.Append("background-color:").Append(Hex(format.Shading.BackgroundColor)).Append(';');
            return css.ToString();
        }

        /// <summary>
        /// Missing or None borders are written as "none" so the side is explicitly blank. Line
        /// widths are already in points and are raised to at least 0.5pt, so a zero width becomes
        /// "0.5pt".
        /// </summary>
        private static string BorderCss(string side, Border border)
        {
            if (border == null || border.LineStyle == LineStyle.None)
                return "border-" + side + ":none;";
            // Any line style whose name starts with "Dash" becomes dashed; styles not matched here
            // become solid.
            string style = border.LineStyle == LineStyle.Double ? "double" : border.LineStyle == LineStyle.Dot ? "dotted" : border.LineStyle.ToString().StartsWith("Dash") ? "dashed" : "solid";
            return "border-" + side + ":" + Number(Math.Max(0.5, border.LineWidth)) + "pt " + style + " " + Hex(border.Color) + ";";
        }

        /// <summary>
        /// withIndents is false for list items, but the right indent, spacing, alignment, line
        /// height and direction are written either way.
        /// </summary>
        private static string ParagraphCss(ParagraphFormat format, bool withIndents)
        {
            StringBuilder css = new StringBuilder();
            css.Append("margin-top:").Append(Points(format.BeforeSpacing)).Append(";margin-bottom:").Append(Points(format.AfterSpacing)).Append(';');
            if (withIndents && format.LeftIndent != 0)
                css.Append("margin-left:").Append(Points(format.LeftIndent)).Append(';');
            if (withIndents && format.FirstLineIndent != 0)
                css.Append("text-indent:").Append(Points(format.FirstLineIndent)).Append(';');
            if (format.RightIndent != 0)
                css.Append("margin-right:").Append(Points(format.RightIndent)).Append(';');
            if (format.TextAlignment != TextAlignment.Left)
                css.Append("text-align:").Append(format.TextAlignment.ToString().ToLowerInvariant()).Append(';');
            // Multiple spacing is scaled by 1.15 and written unitless, so a spacing of 1 gives
            // "1.15". The importer divides by 1.15 to get it back.
            if (format.LineSpacingType == LineSpacingType.Multiple)
                css.Append("line-height:").Append(Number(format.LineSpacing * 1.15)).Append(';');
            else
                css.Append("line-height:").Append(Points(format.LineSpacing)).Append(';');
            if (format.Bidi)
                css.Append("direction:rtl;");
            return css.ToString();
        }

        /// <summary>
        /// Font family, size and colour are written for every span, even default ones, so each
        /// distinct format yields its own CSS string. Underline with strike-through gives
        /// "underline line-through".
        /// </summary>
        private static string CharacterCss(CharacterFormat format)
        {
            StringBuilder css = new StringBuilder();
            css.Append("font-family:'").Append(format.FontFamily.Source).Append("';");
            css.Append("font-size:").Append(Number(format.FontSize)).Append("pt;");
            css.Append("color:").Append(Hex(format.FontColor)).Append(';');
            if (format.Bold)
                css.Append("font-weight:bold;");
            if (format.Italic)
                css.Append("font-style:italic;");
            if (format.Underline != Underline.None || format.StrikeThrough != StrikeThrough.None)
                css.Append("text-decoration:").Append(format.Underline != Underline.None ? "underline " : string.Empty).Append(format.StrikeThrough != StrikeThrough.None ? "line-through" : string.Empty).Append(';');
            if (format.BaselineAlignment == BaselineAlignment.Subscript)
                css.Append("vertical-align:sub;");
            else if (format.BaselineAlignment == BaselineAlignment.Superscript)
                css.Append("vertical-align:super;");
            Color highlight;
            // A highlight is written only when its value is in the highlight colour table; others
            // add no background.
            if (FlowDocumentBuilder.HighlightColors.TryGetValue(format.HighlightColor, out highlight))
                css.Append("background-color:").Append(Hex(highlight)).Append(';');
            if (format.Bidi)
                css.Append("direction:rtl;");
            return css.ToString();
        }

        /// <summary>
        /// Alpha is dropped, so only the RGB channels reach the CSS.
        /// </summary>
        private static string Hex(Color color)
        {
            return string.Format("#{0:X2}{1:X2}{2:X2}", color.R, color.G, color.B);
        }

        /// <summary>
        /// Rounds to two decimals and uses the invariant culture, so the decimal separator is a dot
        /// in every locale. For example, 13.333 becomes "13.33".
        /// </summary>
        private static string Number(double value)
        {
            return Math.Round(value, 2).ToString(CultureInfo.InvariantCulture);
        }

        /// <summary>
        /// Device-independent pixels as CSS points.
        /// </summary>
        private static string Points(double pixels)
        {
            // 0.75 is 72/96, points per device-independent pixel, so 48 pixels become "36pt".
            return Number(pixels * 0.75) + "pt";
        }
    }
}
