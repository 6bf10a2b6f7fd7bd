/*
 * Turns HTML bytes or text into a new document model. Decode picks the character set.
 * ConvertToDocumentAdv then has Parse build a forgiving node tree and ReadStyleRules collect the
 * rules of every style element. An ImportContext walks the tree depth first, adding blocks to the
 * document's first section. Each element's format is cloned from its parent's, so bold or colour
 * flows down to its text. The context's current paragraph, list and list level are shared by every
 * step and are saved and restored around lists and tables.
 */
using System;
using System.Collections.Generic;
using System.Globalization;
using System.Linq;
using System.IO;
using System.Net;
using System.Text;
using System.Text.RegularExpressions;
using System.Windows;
using System.Windows.Media;
using SELREVEX.SH.Ogl.Rehber;
using SELREVEX.Win.Controls.RichTextBoxAdv;

namespace SELREVEX.DocIO.DLS.Convertors
{
    /// <summary>
    /// Reads HTML into the document model: a tolerant parser builds an HtmlNode tree, whose
    /// paragraphs, runs, lists and tables, with their tag, class and inline CSS, become the model.
    /// With IsOverwriteFontFamily set, every run takes the settings' FontFamily.
    /// </summary>
    internal static class HtmlImporting
    {
        /// <summary>
        /// Elements of these names never become the open parent, so following content goes to their
        /// parent.
        /// </summary>
        private static readonly HashSet<string> VoidTags = new HashSet<string> { "br", "img", "meta", "link", "hr", "input", "col", "base", "wbr" };
        /// <summary>
        /// These tags, like li, start a paragraph of their own.
        /// </summary>
        private static readonly HashSet<string> BlockTags = new HashSet<string> { "p", "div", "h1", "h2", "h3", "h4", "h5", "h6", "blockquote", "pre", "address", "center", "section", "article", "header", "footer" };
        /// <summary>
        /// Alternatives are tried in order: comments, CDATA, declarations such as a doctype,
        /// processing instructions, then tags, with group 1 the slash, group 2 the name and group 3
        /// the attribute text, in which quoted values may hold "&gt;". Text runs come next, and a
        /// lone "&lt;" is matched last and treated as text.
        /// </summary>
        private static readonly Regex TokenPattern = new Regex(@"<!--.*?-->|<!\[CDATA\[.*?\]\]>|<![^>]*>|<\?[^>]*>|<(/?)([a-zA-Z][a-zA-Z0-9]*)((?:[^>""']|""[^""]*""|'[^']*')*)>|[^<]+|<", RegexOptions.Singleline);
        /// <summary>
        /// The value is taken from double quotes (group 2), single quotes (group 3) or bare text
        /// (group 4). An attribute without a value yields an empty string.
        /// </summary>
        private static readonly Regex AttributePattern = new Regex(@"([a-zA-Z_:][-a-zA-Z0-9_:.]*)(?:\s*=\s*(?:""([^""]*)""|'([^']*)'|([^\s""'>]+)))?");
        /// <summary>
        /// Captures a selector list and the declarations between braces. Text with no braces around
        /// it is not matched.
        /// </summary>
        private static readonly Regex RulePattern = new Regex(@"([^{}]+)\{([^}]*)\}");
        /// <summary>
        /// Matches both &lt;meta charset="..."&gt; and the charset part of an http-equiv content
        /// value.
        /// </summary>
        private static readonly Regex CharsetPattern = new Regex(@"<meta[^>]+charset\s*=\s*[""']?([-\w:.]+)", RegexOptions.IgnoreCase);

        /// <summary>
        /// Runs once before the class is first used, so the provider is in place before Decode
        /// calls Encoding.GetEncoding.
        /// </summary>
        static HtmlImporting()
        {
            // Pages in windows-1252 and the other code pages that .NET does not hold by itself.
            Encoding.RegisterProvider(CodePagesEncodingProvider.Instance);
        }

        /// <summary>
        /// The page's text in the charset its meta tag declares, UTF-8 when it declares none or
        /// one that is not known; a byte order mark wins over both.
        /// </summary>
        internal static string Decode(Stream stream)
        {
            // The whole stream is copied so the same bytes can be searched for a charset and then
            // decoded.
            MemoryStream buffer = new MemoryStream();
            stream.CopyTo(buffer);
            byte[] bytes = buffer.ToArray();
            // Only the first 4096 bytes are searched. Non-ASCII bytes turn into "?", which cannot
            // match the pattern.
            Match charset = CharsetPattern.Match(Encoding.ASCII.GetString(bytes, 0, Math.Min(bytes.Length, 4096)));
            Encoding encoding = Encoding.UTF8;
            // An unknown charset name makes GetEncoding throw ArgumentException, which is caught
            // so UTF-8 stays.
            if (charset.Success)
            {
                try
                {
                    encoding = Encoding.GetEncoding(charset.Groups[1].Value);
                }
                catch (ArgumentException)
                {
                }
            }
            // With byte order mark detection on, a mark found at the start overrides the chosen
            // encoding.
            return new StreamReader(new MemoryStream(bytes), encoding, true).ReadToEnd();
        }

        /// <summary>
        /// The new document's first section is emptied and filled from the tree, starting from a
        /// fresh character format.
        /// </summary>
        internal static DocumentAdv ConvertToDocumentAdv(string html, HtmlImportExportSettings settings)
        {
            HtmlNode root = Parse(html);
            DocumentAdv document = new DocumentAdv();
            SectionAdv section = document.Sections[0];
            section.Blocks.Clear();
            new ImportContext(document, ReadStyleRules(root)).AddChildren(root, section, section.Blocks, new CharacterFormat());
            // An input with no content still yields one empty paragraph.
            if (section.Blocks.Count == 0)
                section.Blocks.Add(new ParagraphAdv(section));
            // The override needs settings and a non-empty FontFamily. It runs after import, so it
            // replaces any font set by CSS or font tags.
            if (settings != null && settings.IsOverwriteFontFamily && !string.IsNullOrEmpty(settings.FontFamily))
                foreach (SpanAdv span in document.GetParagraphs().SelectMany(paragraph => paragraph.Inlines))
                    span.CharacterFormat.FontFamily = new FontFamily(settings.FontFamily);
            return document;
        }

        /// <summary>
        /// Builds the tree. An unclosed tag ends with its parent; a stray closing tag is ignored.
        /// </summary>
        private static HtmlNode Parse(string html)
        {
            // current is the innermost element still open; content becomes its children.
            HtmlNode root = new HtmlNode(null, new HTMLTagInfo("#root", null));
            HtmlNode current = root;
            foreach (Match match in TokenPattern.Matches(html))
            {
                // Style text is often wrapped in a comment, so that old browsers skip it.
                if (match.Value.StartsWith("<!--") && current.TagInfo.Name == "style")
                    new HtmlTextNode(current, new HTMLTagInfo("#text", null)).Text = match.Value.Substring(4, Math.Max(0, match.Value.Length - 7));
                // Reached even after the style-comment branch above, so a comment adds its text
                // once and is then skipped. Doctypes and processing instructions are dropped.
                if (match.Value.StartsWith("<!") || match.Value.StartsWith("<?"))
                    continue;
                // A token without a tag name is text, or a lone "<", and gets its entities
                // decoded.
                if (!match.Groups[2].Success)
                {
                    new HtmlTextNode(current, new HTMLTagInfo("#text", null)).Text = WebUtility.HtmlDecode(match.Value);
                    continue;
                }
                string name = match.Groups[2].Value.ToLowerInvariant();
                // A closing tag walks up from current to the nearest open element of that name and
                // reopens its parent. Elements left open on the way are closed too: in
                // "<b><i>x</b>", the i ends with the b. With no match, the tag is ignored.
                if (match.Groups[1].Value == "/")
                {
                    HtmlNode open = current;
                    while (open != null && open.TagInfo.Name != name)
                        open = open.Parent;
                    if (open != null && open.Parent != null)
                        current = open.Parent;
                    continue;
                }
                // Attribute names are lowercased; when a name repeats, the last value wins.
                Dictionary<string, string> attributes = new Dictionary<string, string>();
                foreach (Match attribute in AttributePattern.Matches(match.Groups[3].Value))
                    attributes[attribute.Groups[1].Value.ToLowerInvariant()] = WebUtility.HtmlDecode(attribute.Groups[2].Success ? attribute.Groups[2].Value : attribute.Groups[3].Success ? attribute.Groups[3].Value : attribute.Groups[4].Value);
                HtmlNode node = new HtmlNode(current, new HTMLTagInfo(name, attributes));
                // An element stays open only when it is not void and its attribute text does not
                // end in "/". In "<br/>", group 3 is "/".
                if (!VoidTags.Contains(name) && !match.Groups[3].Value.TrimEnd().EndsWith("/"))
                    current = node;
            }
            return root;
        }

        /// <summary>
        /// The rules of the style blocks, by selector (".class", "tag.class" or a tag name).
        /// </summary>
        private static Dictionary<string, string> ReadStyleRules(HtmlNode root)
        {
            Dictionary<string, string> rules = new Dictionary<string, string>();
            foreach (HtmlNode style in Descendants(root).Where(node => node.TagInfo.Name == "style"))
            {
                string css = Regex.Replace(string.Concat(style.ChildNodes.Select(node => node.Text)), @"/\*.*?\*/", string.Empty, RegexOptions.Singleline);
                foreach (Match rule in RulePattern.Matches(css))
                    foreach (string selector in rule.Groups[1].Value.Split(','))
                    {
                        string key = selector.Trim().ToLowerInvariant();
                        string existing;
                        rules[key] = rules.TryGetValue(key, out existing) ? existing + ";" + rule.Groups[2].Value : rule.Groups[2].Value;
                    }
            }
            return rules;
        }

        /// <summary>
        /// Yields the subtree in document order, parent before children, without the node itself.
        /// </summary>
        private static IEnumerable<HtmlNode> Descendants(HtmlNode node)
        {
            foreach (HtmlNode child in node.ChildNodes)
            {
                yield return child;
                foreach (HtmlNode descendant in Descendants(child))
                    yield return descendant;
            }
        }

        /// <summary>
        /// Invariant culture, so "1.5" parses the same in every locale. Unparseable text gives NaN.
        /// </summary>
        private static double ParseNumber(string value)
        {
            double number;
            return double.TryParse(value.Trim(), NumberStyles.Float, CultureInfo.InvariantCulture, out number) ? number : double.NaN;
        }

        /// <summary>
        /// A CSS length in device-independent pixels, or NaN.
        /// </summary>
        private static double ToPixels(string value)
        {
            // A plain "0" is accepted without a unit. Any other unitless value, or a percent,
            // gives NaN.
            value = value.Trim().ToLowerInvariant();
            if (value == "0")
                return 0;
            // "rem" is tested before "em", so "2rem" is not cut as "2r" plus "em". For example,
            // "12pt" gives 12 × 96/72 = 16 and "1.5em" gives 24.
            string[] units = { "pt", "px", "in", "cm", "rem", "em" };
            double[] factors = { 96d / 72d, 1, 96, 96 / 2.54, 16, 16 };
            for (int i = 0; i < units.Length; i++)
                if (value.EndsWith(units[i]))
                    return ParseNumber(value.Substring(0, value.Length - units[i].Length)) * factors[i];
            return double.NaN;
        }

        /// <summary>
        /// rgb() and rgba() take their first three components, each capped at 255, and ignore
        /// alpha. "transparent", and any other value that is not a single token of letters and
        /// digits with an optional "#", give null. Other tokens go to the WPF colour converter, and
        /// a FormatException from it also gives null.
        /// </summary>
        private static Color? ParseColor(string value)
        {
            if (string.IsNullOrWhiteSpace(value))
                return null;
            value = value.Trim();
            Match rgb = Regex.Match(value, @"^rgba?\(\s*(\d+)\s*,\s*(\d+)\s*,\s*(\d+)");
            if (rgb.Success)
                return Color.FromRgb((byte)Math.Min(255, int.Parse(rgb.Groups[1].Value)), (byte)Math.Min(255, int.Parse(rgb.Groups[2].Value)), (byte)Math.Min(255, int.Parse(rgb.Groups[3].Value)));
            if (value == "transparent" || !Regex.IsMatch(value, @"^#?[a-zA-Z0-9]+$"))
                return null;
            try
            {
                return (Color)ColorConverter.ConvertFromString(value);
            }
            catch (FormatException)
            {
                return null;
            }
        }

        /// <summary>
        /// The state of one import: the document, the style rules, the list being filled and the
        /// paragraph that text goes to.
        /// </summary>
        private sealed class ImportContext
        {
            /// <summary>
            /// The target document, where each imported list and its abstract list are registered.
            /// </summary>
            private readonly DocumentAdv document;
            /// <summary>
            /// The selector-to-declarations rules collected by ReadStyleRules, read by GetCss.
            /// </summary>
            private readonly Dictionary<string, string> rules;
            /// <summary>
            /// The open paragraph that text is appended to; null means the next text starts a new
            /// paragraph.
            /// </summary>
            private ParagraphAdv paragraph;
            /// <summary>
            /// The list being filled, or null outside lists and inside table cells. EnsureParagraph
            /// puts new paragraphs into it.
            /// </summary>
            private ListAdv list;
            /// <summary>
            /// -1 means outside any list, so the first AddList raises it to level 0.
            /// </summary>
            private int listLevel = -1;

            internal ImportContext(DocumentAdv document, Dictionary<string, string> rules)
            {
                this.document = document;
                this.rules = rules;
            }

            /// <summary>
            /// The CSS declarations of an element: tag rules, then class rules, then its style
            /// attribute, later ones winning.
            /// </summary>
            private Dictionary<string, string> GetCss(HTMLTagInfo tag)
            {
                Dictionary<string, string> css = new Dictionary<string, string>();
                string rule;
                if (this.rules.TryGetValue(tag.Name, out rule))
                    AddDeclarations(css, rule);
                string classes = tag.GetAttribute("class");
                if (classes != null)
                    foreach (string name in classes.ToLowerInvariant().Split(new[] { ' ' }, StringSplitOptions.RemoveEmptyEntries))
                        if (this.rules.TryGetValue("." + name, out rule) || this.rules.TryGetValue(tag.Name + "." + name, out rule))
                            AddDeclarations(css, rule);
                AddDeclarations(css, tag.GetAttribute("style"));
                return css;
            }

            /// <summary>
            /// Property names are lowercased, and values are trimmed with "!important" removed.
            /// Pieces without a colon, or with nothing before it, are skipped.
            /// </summary>
            private static void AddDeclarations(Dictionary<string, string> css, string declarations)
            {
                if (declarations == null)
                    return;
                foreach (string declaration in declarations.Split(';'))
                {
                    int colon = declaration.IndexOf(':');
                    if (colon > 0)
                        css[declaration.Substring(0, colon).Trim().ToLowerInvariant()] = declaration.Substring(colon + 1).Replace("!important", string.Empty).Trim();
                }
            }

            internal void AddChildren(HtmlNode node, object owner, List<BlockAdv> blocks, CharacterFormat format)
            {
                foreach (HtmlNode child in node.ChildNodes)
                    this.AddNode(child, owner, blocks, format);
            }

            /// <summary>
            /// Text has non-breaking spaces turned into spaces and whitespace runs collapsed.
            /// Whitespace-only text with no paragraph open is dropped, so indentation between
            /// blocks does not create empty paragraphs. Leading spaces are trimmed at the start of
            /// a paragraph, and each run gets its own clone of the format.
            /// </summary>
            private void AddNode(HtmlNode node, object owner, List<BlockAdv> blocks, CharacterFormat inherited)
            {
                if (node is HtmlTextNode)
                {
                    string text = Regex.Replace(node.Text.Replace('\u00A0', ' '), @"\s+", " ");
                    if (this.paragraph == null && text.Trim().Length == 0)
                        return;
                    ParagraphAdv target = this.EnsureParagraph(owner, blocks);
                    text = target.Length == 0 ? text.TrimStart() : text;
                    if (text.Length > 0)
                        target.AddSpan(text, inherited.Clone());
                    return;
                }
                string name = node.TagInfo.Name;
                // These elements and everything inside them are skipped.
                if (name == "head" || name == "style" || name == "script" || name == "title")
                    return;
                // CSS is resolved for every element and applied to a clone, so changes reach only
                // this element and its descendants.
                Dictionary<string, string> css = this.GetCss(node.TagInfo);
                CharacterFormat format = inherited.Clone();
                ApplyCharacterCss(format, css, node.TagInfo);
                if (name == "br")
                {
                    // The paragraph BreakLine returns becomes the current one, so text after the
                    // break goes there.
                    this.paragraph = this.EnsureParagraph(owner, blocks).BreakLine(blocks);
                }
                else if (name == "table")
                {
                    // Clearing the paragraph makes text after the table start a new paragraph.
                    this.paragraph = null;
                    blocks.Add(this.CreateTable(node, owner, format, css));
                }
                else if (name == "ul" || name == "ol")
                {
                    this.AddList(node, owner, blocks, format, css);
                }
                else if (name == "li" || BlockTags.Contains(name))
                {
                    // The current paragraph is closed first so the block gets its own paragraph,
                    // list-formatted when inside a list. An align attribute, or a center tag, then
                    // sets the alignment after the CSS.
                    this.paragraph = null;
                    ParagraphAdv own = this.EnsureParagraph(owner, blocks);
                    ApplyParagraphCss(own.ParagraphFormat, css);
                    string align = node.TagInfo.GetAttribute("align");
                    if (align != null || name == "center")
                        ApplyParagraphCss(this.paragraph.ParagraphFormat, new Dictionary<string, string> { { "text-align", align ?? "center" } });
                    int count = blocks.Count;
                    this.AddChildren(node, owner, blocks, format);
                    // A block whose content went to blocks of their own, as in <div><p> or
                    // <li><p>, adds no empty paragraph before them.
                    if (own.Length == 0 && blocks.Count > count)
                        blocks.Remove(own);
                    // Reset again so text that follows this block starts a new paragraph.
                    this.paragraph = null;
                }
                else
                {
                    // Inline and unknown elements add nothing themselves; they only pass their
                    // format to their children.
                    this.AddChildren(node, owner, blocks, format);
                }
            }

            /// <summary>
            /// Inside a list, a new paragraph joins the list at the current level. It is indented
            /// 48 × (level + 1) pixels with a 24-pixel hanging first line, so level 1 gives 96 and
            /// −24. Any text placed directly in a ul or ol also becomes a list paragraph.
            /// </summary>
            private ParagraphAdv EnsureParagraph(object owner, List<BlockAdv> blocks)
            {
                if (this.paragraph == null)
                {
                    this.paragraph = new ParagraphAdv(owner);
                    if (this.list != null)
                    {
                        this.paragraph.ParagraphFormat.ListFormat.List = this.list;
                        this.paragraph.ParagraphFormat.ListFormat.ListLevelNumber = this.listLevel;
                        this.paragraph.ParagraphFormat.LeftIndent = 48 * (this.listLevel + 1);
                        this.paragraph.ParagraphFormat.FirstLineIndent = -24;
                    }
                    blocks.Add(this.paragraph);
                }
                return this.paragraph;
            }

            /// <summary>
            /// A ul or ol becomes a list of the model, its pattern from list-style-type or the type
            /// attribute; a nested one goes a level deeper.
            /// </summary>
            private void AddList(HtmlNode node, object owner, List<BlockAdv> blocks, CharacterFormat format, Dictionary<string, string> css)
            {
                // The outer list and level are saved and restored at the end, so items after a
                // nested list return to the outer one.
                ListAdv outerList = this.list;
                int outerLevel = this.listLevel;
                this.paragraph = null;
                this.listLevel++;
                string type;
                css.TryGetValue("list-style-type", out type);
                string typeAttribute = node.TagInfo.GetAttribute("type");
                ListLevelPattern pattern = ListLevelPattern.Bullet;
                // The bullet characters match those the serializer maps back to circle and square.
                // The type attribute is compared case-sensitively, so "I" and "i" give upper and
                // lower roman.
                string bullet = type == "circle" ? "○" : type == "square" ? "■" : "•";
                if (type == "upper-roman" || typeAttribute == "I") pattern = ListLevelPattern.UpRoman;
                else if (type == "lower-roman" || typeAttribute == "i") pattern = ListLevelPattern.LowRoman;
                else if (type == "upper-alpha" || type == "upper-latin" || typeAttribute == "A") pattern = ListLevelPattern.UpLetter;
                else if (type == "lower-alpha" || type == "lower-latin" || typeAttribute == "a") pattern = ListLevelPattern.LowLetter;
                else if (type == "decimal" || (node.TagInfo.Name == "ol" && type == null)) pattern = ListLevelPattern.Arabic;
                int start;
                // A missing or non-numeric start gives 1.
                if (!int.TryParse(node.TagInfo.GetAttribute("start"), out start))
                    start = 1;
                // Each ul or ol gets its own abstract list with levels 0 through the current
                // level, all with the same pattern, so the level number given to paragraphs
                // exists. A nested ol at level 1 gets "%1." and "%2." at indents 48 and 96.
                AbstractListAdv abstractList = new AbstractListAdv(null) { ListType = pattern == ListLevelPattern.Bullet ? ListType.Bullet : ListType.Numbering };
                for (int n = 0; n <= this.listLevel; n++)
                    abstractList.Levels.Add(new ListLevelAdv() { ListLevelPattern = pattern, NumberFormat = pattern == ListLevelPattern.Bullet ? bullet : "%" + (n + 1) + ".", LeftIndent = 48 * (n + 1), StartAt = start });
                this.list = new ListAdv(null) { AbstractList = abstractList };
                this.document.AbstractLists.Add(abstractList);
                this.document.Lists.Add(this.list);
                this.AddChildren(node, owner, blocks, format);
                this.paragraph = null;
                this.list = outerList;
                this.listLevel = outerLevel;
            }

            /// <summary>
            /// The list is cleared while the table is built, so paragraphs in cells do not join an
            /// outer list, and is restored before returning. Rows are every tr whose nearest table
            /// ancestor is this one, which includes rows under thead or tbody and leaves out those
            /// of nested tables. Only direct td and th children become cells.
            /// </summary>
            private TableAdv CreateTable(HtmlNode node, object owner, CharacterFormat format, Dictionary<string, string> css)
            {
                TableAdv table = new TableAdv(owner);
                ListAdv outerList = this.list;
                this.list = null;
                Border line = null;
                foreach (HtmlNode rowNode in Descendants(node).Where(item => item.TagInfo.Name == "tr" && NearestTable(item) == node))
                {
                    TableRowAdv row = new TableRowAdv(table);
                    foreach (HtmlNode cellNode in rowNode.ChildNodes.Where(item => item.TagInfo.Name == "td" || item.TagInfo.Name == "th"))
                    {
                        TableCellAdv cell = new TableCellAdv(row);
                        Dictionary<string, string> cellCss = this.GetCss(cellNode.TagInfo);
                        string value;
                        // Cell shading comes from background-color, or else background, when it
                        // parses as a colour.
                        if ((cellCss.TryGetValue("background-color", out value) || cellCss.TryGetValue("background", out value)) && ParseColor(value).HasValue)
                            cell.CellFormat.Shading.BackgroundColor = ParseColor(value).Value;
                        // The width in CSS, else the width attribute (pixels without a unit).
                        string cellWidth = cellCss.TryGetValue("width", out value) ? value : cellNode.TagInfo.GetAttribute("width");
                        // For example, "50%" gives 50, "1in" gives 96 pixels, and a width
                        // attribute of "120", which ToPixels cannot read, gives 120.
                        double number = cellWidth == null ? double.NaN : cellWidth.EndsWith("%") ? ParseNumber(cellWidth.TrimEnd('%')) : double.IsNaN(ToPixels(cellWidth)) ? ParseNumber(cellWidth) : ToPixels(cellWidth);
                        // NaN and values that are not positive are skipped, leaving the preferred
                        // width unset.
                        if (number > 0)
                        {
                            cell.CellFormat.PreferredWidthType = cellWidth.EndsWith("%") ? WidthType.Percent : WidthType.Pixel;
                            cell.CellFormat.PreferredWidth = number;
                        }
                        int span;
                        if (int.TryParse(cellNode.TagInfo.GetAttribute("colspan"), out span) && span > 1)
                            cell.CellFormat.ColumnSpan = span;
                        if (int.TryParse(cellNode.TagInfo.GetAttribute("rowspan"), out span) && span > 1)
                            cell.CellFormat.RowSpan = span;
                        if (cellCss.TryGetValue("vertical-align", out value))
                            cell.CellFormat.VerticalAlignment = value == "middle" ? CellVerticalAlignment.Center : value == "bottom" ? CellVerticalAlignment.Bottom : CellVerticalAlignment.Top;
                        // The first cell with a parsed border sets the border for the whole table;
                        // later cells do not change it.
                        line = line ?? ParseBorder(cellCss);
                        CharacterFormat cellFormat = format.Clone();
                        // Highlight is cleared, so runs in the cell do not carry a highlight from
                        // elements outside the table.
                        cellFormat.ClearPropertyValue(CharacterFormat.HighlightColorProperty);
                        if (cellNode.TagInfo.Name == "th")
                            cellFormat.Bold = true;
                        // Cleared before and after, so the cell's text goes into its own blocks
                        // and nothing after it continues the cell's last paragraph.
                        this.paragraph = null;
                        this.AddChildren(cellNode, cell, cell.Blocks, cellFormat);
                        this.paragraph = null;
                        // An empty cell still gets one paragraph.
                        if (cell.Blocks.Count == 0)
                            cell.Blocks.Add(new ParagraphAdv(cell));
                        row.Cells.Add(cell);
                    }
                    // Rows with no td or th are dropped.
                    if (row.Cells.Count > 0)
                        table.Rows.Add(row);
                }
                string border = node.TagInfo.GetAttribute("border");
                // A border attribute other than "0" gives a single 0.5 line, but only when no cell
                // CSS set a border.
                if (line == null && border != null && border != "0")
                    line = new Border() { LineStyle = LineStyle.Single, LineWidth = 0.5 };
                if (line != null)
                    foreach (DependencyProperty side in Borders.StraightSides)
                        table.TableFormat.Borders.SetValue(side, line.Clone());
                string width;
                // Only a percent width is taken for the table; other units are ignored.
                if (css.TryGetValue("width", out width) && width.EndsWith("%") && !double.IsNaN(ParseNumber(width.TrimEnd('%'))))
                {
                    table.TableFormat.PreferredWidthType = WidthType.Percent;
                    table.TableFormat.PreferredWidth = ParseNumber(width.TrimEnd('%'));
                }
                // A table with no rows gets one row with one empty cell.
                if (table.Rows.Count == 0)
                {
                    TableRowAdv row = new TableRowAdv(table);
                    TableCellAdv cell = new TableCellAdv(row);
                    cell.Blocks.Add(new ParagraphAdv(cell));
                    row.Cells.Add(cell);
                    table.Rows.Add(row);
                }
                this.list = outerList;
                return table;
            }

            private static HtmlNode NearestTable(HtmlNode node)
            {
                HtmlNode parent = node.Parent;
                while (parent != null && parent.TagInfo.Name != "table")
                    parent = parent.Parent;
                return parent;
            }

            /// <summary>
            /// Reads the border shorthand, or else border-top; any value containing "none" means no
            /// border. A length sets the width in points, otherwise a part that parses as a colour
            /// sets the colour. For example, "1px solid #000" gives a 0.75 single line, and with no
            /// length the width stays 0.5.
            /// </summary>
            private static Border ParseBorder(Dictionary<string, string> css)
            {
                string value;
                if ((!css.TryGetValue("border", out value) && !css.TryGetValue("border-top", out value)) || value.Contains("none"))
                    return null;
                Border border = new Border() { LineStyle = value.Contains("double") ? LineStyle.Double : value.Contains("dotted") ? LineStyle.Dot : value.Contains("dashed") ? LineStyle.DashSmallGap : LineStyle.Single, LineWidth = 0.5 };
                foreach (string part in value.Split(new[] { ' ' }, StringSplitOptions.RemoveEmptyEntries))
                {
                    double width = ToPixels(part);
                    Color? color = ParseColor(part);
                    if (!double.IsNaN(width))
                        border.LineWidth = width * 0.75;
                    else if (color.HasValue)
                        border.Color = color.Value;
                }
                return border;
            }

            /// <summary>
            /// The tag sets defaults first, and CSS then overrides them. A font tag's face and
            /// color are written into the CSS dictionary, replacing values of the same name from
            /// its style.
            /// </summary>
            private static void ApplyCharacterCss(CharacterFormat format, Dictionary<string, string> css, HTMLTagInfo tag)
            {
                switch (tag.Name)
                {
                    case "b": case "strong": format.Bold = true; break;
                    case "i": case "em": format.Italic = true; break;
                    case "u": case "ins": format.Underline = Underline.Single; break;
                    case "s": case "strike": case "del": format.StrikeThrough = StrikeThrough.SingleStrike; break;
                    case "sub": format.BaselineAlignment = BaselineAlignment.Subscript; break;
                    case "sup": format.BaselineAlignment = BaselineAlignment.Superscript; break;
                    case "h1": format.Bold = true; format.FontSize = 24; break;
                    case "h2": format.Bold = true; format.FontSize = 18; break;
                    case "h3": format.Bold = true; format.FontSize = 14; break;
                    case "h4": case "h5": case "h6": format.Bold = true; break;
                    case "font":
                        if (tag.GetAttribute("face") != null)
                            css["font-family"] = tag.GetAttribute("face");
                        if (tag.GetAttribute("color") != null)
                            css["color"] = tag.GetAttribute("color");
                        break;
                }
                string value;
                double number;
                int weight;
                // Only the first family in the list is used, with quotes and spaces stripped.
                if (css.TryGetValue("font-family", out value) && value.Trim('\'', '"', ' ').Length > 0)
                    format.FontFamily = new FontFamily(value.Split(',')[0].Trim('\'', '"', ' '));
                // Pixels become points rounded to half a point. For example, "16px" gives 12.
                // Math.Round rounds half to even, so "15px" gives 11.25 → 22.5 → 22 → 11. Keywords
                // and percents give NaN and are skipped.
                if (css.TryGetValue("font-size", out value) && (number = ToPixels(value)) > 0)
                    format.FontSize = Math.Round(number * 0.75 * 2) / 2;
                if (css.TryGetValue("color", out value) && ParseColor(value).HasValue)
                    format.FontColor = ParseColor(value).Value;
                // Numeric weights of 600 and above are bold; any other value, such as "normal",
                // clears bold.
                if (css.TryGetValue("font-weight", out value))
                    format.Bold = value == "bold" || value == "bolder" || (int.TryParse(value, out weight) && weight >= 600);
                if (css.TryGetValue("font-style", out value))
                    format.Italic = value == "italic" || value == "oblique";
                // Both decorations are reset, so "none" clears underline and strike-through.
                if (css.TryGetValue("text-decoration", out value) || css.TryGetValue("text-decoration-line", out value))
                {
                    format.Underline = value.Contains("underline") ? Underline.Single : Underline.None;
                    format.StrikeThrough = value.Contains("line-through") ? StrikeThrough.SingleStrike : StrikeThrough.None;
                }
                // Ignored on cells, where vertical-align sets the cell's alignment instead.
                if (css.TryGetValue("vertical-align", out value) && tag.Name != "td" && tag.Name != "th")
                    format.BaselineAlignment = value == "sub" ? BaselineAlignment.Subscript : value == "super" ? BaselineAlignment.Superscript : BaselineAlignment.Baseline;
                // The colour becomes the nearest highlight; table, row and cell backgrounds are
                // not used as highlights.
                if ((css.TryGetValue("background-color", out value) || css.TryGetValue("background", out value)) && ParseColor(value).HasValue && tag.Name != "td" && tag.Name != "th" && tag.Name != "table" && tag.Name != "tr")
                    format.HighlightColor = FlowDocumentBuilder.GetNearestHighlight(ParseColor(value).Value);
            }

            private static void ApplyParagraphCss(ParagraphFormat format, Dictionary<string, string> css)
            {
                string value;
                double number;
                // A list item's margin adds to its list's indent.
                if (css.TryGetValue("margin-left", out value) && !double.IsNaN(number = ToPixels(value)))
                    format.LeftIndent = (format.ListFormat.List != null ? format.LeftIndent : 0) + number;
                if (css.TryGetValue("margin-right", out value) && !double.IsNaN(number = ToPixels(value)))
                    format.RightIndent = number;
                if (css.TryGetValue("text-indent", out value) && !double.IsNaN(number = ToPixels(value)))
                    format.FirstLineIndent = number;
                // NaN and negative values fail this test, so unparseable and negative margins are
                // ignored.
                if (css.TryGetValue("margin-top", out value) && (number = ToPixels(value)) >= 0)
                    format.BeforeSpacing = number;
                if (css.TryGetValue("margin-bottom", out value) && (number = ToPixels(value)) >= 0)
                    format.AfterSpacing = number;
                if (css.TryGetValue("text-align", out value))
                    format.TextAlignment = value == "center" ? TextAlignment.Center : value == "right" ? TextAlignment.Right : value == "justify" ? TextAlignment.Justify : TextAlignment.Left;
                if (css.TryGetValue("direction", out value))
                    format.Bidi = value == "rtl";
                // A length sets exact spacing in pixels. A plain number or percent becomes
                // Multiple divided by 1.15, the reverse of the serializer: "1.15" gives 1 and
                // "150%" gives 1.3. "normal" parses to NaN and changes nothing.
                if (css.TryGetValue("line-height", out value))
                {
                    if (!double.IsNaN(number = ToPixels(value)))
                    {
                        format.LineSpacingType = LineSpacingType.Exactly;
                        format.LineSpacing = number;
                    }
                    else if ((number = ParseNumber(value.TrimEnd('%'))) > 0)
                    {
                        format.LineSpacingType = LineSpacingType.Multiple;
                        format.LineSpacing = Math.Round((value.EndsWith("%") ? number / 100 : number) / 1.15, 2);
                    }
                }
            }
        }
    }
}
