/*
 * Converts between Word documents and the document model in both directions, with WordValues
 * holding the unit conversions and value tables that both sides use. Importing reads the numbering
 * part first so that paragraphs can resolve their numIds, then walks the body. Each paragraph
 * takes its format from the document defaults, then the table styles, then its style chain, then
 * its own properties, and merged table cells are rebuilt as spans. Exporting writes numbering only
 * for lists that paragraphs use, then every block, then one set of section properties. Both
 * directions recurse through table cells by way of AddBlocks.
 */
using System;
using System.Collections.Generic;
using System.Globalization;
using System.Linq;
using System.Windows;
using DocumentFormat.OpenXml;
using DocumentFormat.OpenXml.Wordprocessing;
using SELREVEX.SH.Ogl.Rehber;
using SELREVEX.Win.Controls.RichTextBoxAdv;
using Border = SELREVEX.Win.Controls.RichTextBoxAdv.Border;
using Borders = SELREVEX.Win.Controls.RichTextBoxAdv.Borders;
using Color = System.Windows.Media.Color;
using FontFamily = System.Windows.Media.FontFamily;
using Shading = SELREVEX.Win.Controls.RichTextBoxAdv.Shading;
using Style = DocumentFormat.OpenXml.Wordprocessing.Style;
using TextAlignment = System.Windows.TextAlignment;
using Underline = SELREVEX.SH.Ogl.Rehber.Underline;
using WP = DocumentFormat.OpenXml.Wordprocessing;

namespace SELREVEX.DocIO.DLS.Convertors
{
    /// <summary>
    /// Unit conversions and value tables shared by the Word importer and exporter. Word measures
    /// lengths in twips (1/1440 inch, 15 per pixel), font sizes in half points, line spacing in
    /// 240ths of a line and border widths in eighths of a point.
    /// </summary>
    internal static class WordValues
    {
        /// <summary>
        /// NoColor has no entry here. The exporter therefore writes no highlight for it, and the
        /// importer's reverse lookup turns any Word value not in the table, such as none, into
        /// NoColor.
        /// </summary>
        internal static readonly Dictionary<HighlightColor, HighlightColorValues> Highlights = new Dictionary<HighlightColor, HighlightColorValues>()
        {
            { HighlightColor.Yellow, HighlightColorValues.Yellow }, { HighlightColor.BrightGreen, HighlightColorValues.Green }, { HighlightColor.Turquoise, HighlightColorValues.Cyan },
            { HighlightColor.Pink, HighlightColorValues.Magenta }, { HighlightColor.Blue, HighlightColorValues.Blue }, { HighlightColor.Red, HighlightColorValues.Red },
            { HighlightColor.DarkBlue, HighlightColorValues.DarkBlue }, { HighlightColor.Teal, HighlightColorValues.DarkCyan }, { HighlightColor.Green, HighlightColorValues.DarkGreen },
            { HighlightColor.Violet, HighlightColorValues.DarkMagenta }, { HighlightColor.DarkRed, HighlightColorValues.DarkRed }, { HighlightColor.DarkYellow, HighlightColorValues.DarkYellow },
            { HighlightColor.DarkGray, HighlightColorValues.DarkGray }, { HighlightColor.LightGray, HighlightColorValues.LightGray }, { HighlightColor.Black, HighlightColorValues.Black },
        };

        /// <summary>
        /// Every ListLevelPattern has an entry, so the exporter's indexer finds each one. The
        /// importer looks the table up in reverse and falls back to Arabic for Word formats that
        /// are not listed.
        /// </summary>
        internal static readonly Dictionary<ListLevelPattern, NumberFormatValues> Patterns = new Dictionary<ListLevelPattern, NumberFormatValues>()
        {
            { ListLevelPattern.Arabic, NumberFormatValues.Decimal }, { ListLevelPattern.UpRoman, NumberFormatValues.UpperRoman }, { ListLevelPattern.LowRoman, NumberFormatValues.LowerRoman },
            { ListLevelPattern.UpLetter, NumberFormatValues.UpperLetter }, { ListLevelPattern.LowLetter, NumberFormatValues.LowerLetter }, { ListLevelPattern.Bullet, NumberFormatValues.Bullet },
            { ListLevelPattern.None, NumberFormatValues.None },
        };

        /// <summary>
        /// Pixels to a twips string, rounded to a whole number: 10 pixels gives "150". The
        /// invariant culture keeps the digits free of culture-specific formatting.
        /// </summary>
        internal static string Twips(double pixels)
        {
            return ((int)Math.Round(pixels * 15)).ToString(CultureInfo.InvariantCulture);
        }

        /// <summary>
        /// A twips string to pixels: "720" gives 48. Null or unparsable text gives 0 instead of
        /// throwing.
        /// </summary>
        internal static double Pixels(string twips)
        {
            double value;
            return double.TryParse(twips, NumberStyles.Float, CultureInfo.InvariantCulture, out value) ? value / 15 : 0;
        }

        /// <summary>
        /// A preferred width: Word's fiftieths of a percent (or "n%") and twips, to the model's
        /// percent and pixels.
        /// </summary>
        internal static bool ReadWidth(string width, TableWidthUnitValues type, out WidthType widthType, out double value)
        {
            double number;
            // A failed parse leaves number at 0. Trimming the percent sign lets both of Word's
            // percent forms parse.
            double.TryParse(width.TrimEnd('%'), NumberStyles.Float, CultureInfo.InvariantCulture, out number);
            widthType = type == TableWidthUnitValues.Pct ? WidthType.Percent : type == TableWidthUnitValues.Dxa ? WidthType.Pixel : WidthType.Auto;
            // Worked examples: pct "5000" gives 100 and pct "50%" gives 50. Dxa "1440" gives 96
            // pixels.
            value = type == TableWidthUnitValues.Pct ? (width.EndsWith("%") ? number : number / 50) : number / 15;
            // An auto or other unit returns false, so callers keep whatever width they already
            // had, for example one set by a style.
            return widthType != WidthType.Auto;
        }

        internal static string Hex(Color color)
        {
            // Six uppercase hex digits, red first, as Word's colour attributes hold them; the
            // alpha channel is dropped. For example, red 255, green 128, blue 0 gives "FF8000".
            return string.Format("{0:X2}{1:X2}{2:X2}", color.R, color.G, color.B);
        }

        internal static Color? ParseHex(string value)
        {
            int rgb;
            // Only exactly six hex digits parse. Anything else, including Word's auto, gives null,
            // and every caller then leaves the colour it had.
            if (value == null || value.Length != 6 || !int.TryParse(value, NumberStyles.HexNumber, CultureInfo.InvariantCulture, out rgb))
                return null;
            // The three bytes are shifted out and the byte casts drop the higher bits: "FF8000"
            // gives red 255, green 128, blue 0.
            return Color.FromRgb((byte)(rgb >> 16), (byte)(rgb >> 8), (byte)rgb);
        }
    }

    /// <summary>
    /// Maps a Word document's body to the document model: paragraphs with their formats and list
    /// numbering, runs with their character formats, and tables with their widths, borders,
    /// shading, margins and cell formats.
    /// </summary>
    internal static class DocxImporting
    {
        internal static DocumentAdv ConvertToDocumentAdv(WordDocument document)
        {
            // A new DocumentAdv starts with one empty paragraph, and the next two lines clear it
            // so the body's blocks alone fill the section.
            DocumentAdv documentAdv = new DocumentAdv();
            SectionAdv section = documentAdv.Sections[0];
            section.Blocks.Clear();
            // Numbering is read before the body so that every paragraph's numId can be looked up
            // in the map this returns.
            Dictionary<int, ListAdv> lists = ReadNumbering(document.Numbering, documentAdv);
            // The whole body goes into the one section. The empty style list marks these blocks as
            // lying outside any table.
            AddBlocks(document.Body.ChildElements, section, section.Blocks, lists, document.Styles, new List<Style>());
            // An empty body still yields one paragraph, as a new document holds.
            if (section.Blocks.Count == 0)
                section.Blocks.Add(new ParagraphAdv(section));
            // Only a sectPr that is a direct child of the body is read, and its page size and
            // margins go to the single section.
            SectionProperties sectionProperties = document.Body.Elements<SectionProperties>().FirstOrDefault();
            if (sectionProperties != null)
            {
                PageSize size = sectionProperties.GetFirstChild<PageSize>();
                PageMargin margin = sectionProperties.GetFirstChild<PageMargin>();
                // Twips to pixels: a page width of 12240 gives 816.
                if (size != null && size.Width != null && size.Height != null)
                    section.SectionFormat.PageSize = new Size(size.Width.Value / 15d, size.Height.Value / 15d);
                // Margins are taken only when all four sides are present; otherwise the section
                // keeps its default margins.
                if (margin != null && margin.Left != null && margin.Right != null && margin.Top != null && margin.Bottom != null)
                    section.SectionFormat.PageMargin = new Thickness(margin.Left.Value / 15d, margin.Top.Value / 15d, margin.Right.Value / 15d, margin.Bottom.Value / 15d);
            }
            return documentAdv;
        }

        private static Dictionary<int, ListAdv> ReadNumbering(Numbering numbering, DocumentAdv document)
        {
            // Maps numId to list. With no numbering part the map is empty, and no paragraph gets a
            // list.
            Dictionary<int, ListAdv> lists = new Dictionary<int, ListAdv>();
            if (numbering == null)
                return lists;
            // Abstract lists are keyed by their abstractNumId so that the instances read below can
            // find theirs.
            Dictionary<int, AbstractListAdv> abstractLists = new Dictionary<int, AbstractListAdv>();
            foreach (AbstractNum abstractNum in numbering.Elements<AbstractNum>())
            {
                AbstractListAdv abstractList = new AbstractListAdv(null);
                foreach (Level level in abstractNum.Elements<Level>())
                {
                    ListLevelAdv levelAdv = new ListLevelAdv();
                    // A level without a numFmt counts as decimal.
                    NumberFormatValues format = level.NumberingFormat != null && level.NumberingFormat.Val != null ? level.NumberingFormat.Val.Value : NumberFormatValues.Decimal;
                    // A reverse lookup in Patterns, falling back to Arabic for Word formats the
                    // model has no pattern for.
                    levelAdv.ListLevelPattern = WordValues.Patterns.Where(item => item.Value == format).Select(item => item.Key).DefaultIfEmpty(ListLevelPattern.Arabic).First();
                    if (level.LevelText != null && level.LevelText.Val != null)
                        levelAdv.NumberFormat = ReadableBullet(level.LevelText.Val.Value);
                    if (level.StartNumberingValue != null && level.StartNumberingValue.Val != null)
                        levelAdv.StartAt = level.StartNumberingValue.Val.Value;
                    Indentation indentation = level.PreviousParagraphProperties != null ? level.PreviousParagraphProperties.Indentation : null;
                    // A level's left indent comes from its pPr indentation. Without one it is 48
                    // pixels times the level's position: 48 for the first level, 96 for the
                    // second.
                    levelAdv.LeftIndent = indentation != null && indentation.Left != null ? WordValues.Pixels(indentation.Left.Value) : 48 * (abstractList.Levels.Count + 1);
                    abstractList.Levels.Add(levelAdv);
                }
                // AddListLevel is called for an abstract list with no levels before Levels[0] is
                // read to set the list type.
                if (abstractList.Levels.Count == 0)
                    abstractList.AddListLevel();
                // The whole list counts as a bullet list only when its first level is a bullet.
                abstractList.ListType = abstractList.Levels[0].ListLevelPattern == ListLevelPattern.Bullet ? ListType.Bullet : ListType.Numbering;
                // An abstract list without an id is still added to the document, but no instance
                // below can reach it.
                if (abstractNum.AbstractNumberId != null)
                    abstractLists[abstractNum.AbstractNumberId.Value] = abstractList;
                document.AbstractLists.Add(abstractList);
            }
            foreach (NumberingInstance instance in numbering.Elements<NumberingInstance>())
            {
                AbstractListAdv abstractList;
                // Instances that lack either id, or that name an abstract list not read above, are
                // skipped. A paragraph naming such a numId then gets no list from it.
                if (instance.NumberID == null || instance.AbstractNumId == null || instance.AbstractNumId.Val == null || !abstractLists.TryGetValue(instance.AbstractNumId.Val.Value, out abstractList))
                    continue;
                ListAdv list = new ListAdv(null) { AbstractList = abstractList };
                // A later instance with the same numId replaces the earlier one in the map,
                // although both are added to the document's lists.
                lists[instance.NumberID.Value] = list;
                document.Lists.Add(list);
            }
            return lists;
        }

        /// <summary>
        /// Word's bullets in the Symbol and Wingdings fonts are characters of the private use
        /// area, which read as boxes in any other font: they become the Unicode bullets they show.
        /// </summary>
        private static string ReadableBullet(string text)
        {
            switch (text)
            {
                case "\uF0B7": return "•";
                case "\uF0A7": return "■";
                case "\uF0D8": return "➢";
                case "\uF0FC": return "✓";
                case "\uF076": return "❖";
                // Any other level text, including number templates, is returned unchanged.
                default: return text;
            }
        }

        /// <summary>
        /// Adds the paragraphs and tables; tableStyles is the style chain of the table that holds
        /// them, empty outside tables.
        /// </summary>
        private static void AddBlocks(IEnumerable<OpenXmlElement> elements, object owner, List<BlockAdv> blocks, Dictionary<int, ListAdv> lists, Styles styles, List<Style> tableStyles)
        {
            foreach (OpenXmlElement element in elements)
            {
                // Other body elements, such as the sectPr, are skipped.
                if (element is WP.Paragraph)
                    AddParagraph((WP.Paragraph)element, owner, blocks, lists, styles, tableStyles);
                else if (element is WP.Table)
                    blocks.Add(CreateTable((WP.Table)element, owner, lists, styles));
                else if (element is SdtBlock)
                    AddBlocks(element.Descendants<SdtContentBlock>().SelectMany(content => content.ChildElements), owner, blocks, lists, styles, tableStyles);
            }
        }

        /// <summary>
        /// A style and the styles it is based on, the base first; with no id, the default style
        /// of the type. Empty without a style sheet.
        /// </summary>
        private static List<Style> GetStyleChain(Styles styles, string styleId, StyleValues type)
        {
            List<Style> chain = new List<Style>();
            if (styles == null)
                return chain;
            // With an id, this finds the style of that id, whatever its type. Without an id, it
            // finds the style of the given type that is marked default.
            Style style = styles.Elements<Style>().FirstOrDefault(item => styleId != null ? item.StyleId == styleId : item.Type != null && item.Type.Value == type && item.Default != null && item.Default.Value);
            // The Contains check stops on a basedOn loop. Each style is inserted at the front, so
            // the chain runs base first: Heading1 based on Normal gives [Normal, Heading1].
            // Callers apply the chain in order, so the most derived style wins.
            while (style != null && !chain.Contains(style))
            {
                chain.Insert(0, style);
                string basedOn = style.BasedOn != null ? style.BasedOn.Val : null;
                // A basedOn id that matches no style ends the chain there.
                style = basedOn == null ? null : styles.Elements<Style>().FirstOrDefault(item => item.StyleId == basedOn);
            }
            return chain;
        }

        /// <summary>
        /// Adds the paragraph; a line break in it goes on in a new paragraph of the same format.
        /// Its format is read from the document defaults, then the table's styles, then its style
        /// and the styles that one is based on, then its own properties, each setting only what
        /// it holds. Its own numId 0 removes the list that a style gives.
        /// </summary>
        private static void AddParagraph(WP.Paragraph element, object owner, List<BlockAdv> blocks, Dictionary<int, ListAdv> lists, Styles styles, List<Style> tableStyles)
        {
            ParagraphAdv paragraph = new ParagraphAdv(owner);
            // The paragraph is added before its runs are read, so a line break can insert the next
            // paragraph right after it in blocks.
            blocks.Add(paragraph);
            ParagraphProperties ownProperties = element.ParagraphProperties;
            NumberingProperties ownNumbering = ownProperties != null ? ownProperties.NumberingProperties : null;
            // When the paragraph's own numId is 0, the defaults and styles are read against an
            // empty map, so none of them can set a list. Its own properties are still read against
            // the full map.
            Dictionary<int, ListAdv> styleLists = ownNumbering != null && ownNumbering.NumberingId != null && ownNumbering.NumberingId.Val != null && ownNumbering.NumberingId.Val.Value == 0 ? new Dictionary<int, ListAdv>() : lists;
            // Table styles come first. Then comes the paragraph style chain, or, without a pStyle,
            // the default paragraph style and its bases.
            List<Style> chain = tableStyles.Concat(GetStyleChain(styles, ownProperties != null && ownProperties.ParagraphStyleId != null ? ownProperties.ParagraphStyleId.Val : null, StyleValues.Paragraph)).ToList();
            DocDefaults defaults = styles != null ? styles.DocDefaults : null;
            ReadParagraphProperties(paragraph.ParagraphFormat, defaults != null && defaults.ParagraphPropertiesDefault != null ? defaults.ParagraphPropertiesDefault.ParagraphPropertiesBaseStyle : null, styleLists);
            foreach (Style style in chain)
                ReadParagraphProperties(paragraph.ParagraphFormat, style.StyleParagraphProperties, styleLists);
            // Own properties are read last, so they override everything read before them.
            ReadParagraphProperties(paragraph.ParagraphFormat, ownProperties, lists);
            // Descendants also reaches runs nested inside other inline elements of the paragraph,
            // such as hyperlinks.
            foreach (WP.Run run in element.Descendants<WP.Run>())
            {
                // Each run gets a fresh format, layered in the same order as the paragraph format.
                CharacterFormat format = new CharacterFormat();
                ReadRunProperties(format, defaults != null && defaults.RunPropertiesDefault != null ? defaults.RunPropertiesDefault.RunPropertiesBaseStyle : null);
                foreach (Style style in chain)
                    ReadRunProperties(format, style.StyleRunProperties);
                // A run's character style sits between the paragraph's styles and the run's own
                // properties.
                if (run.RunProperties != null && run.RunProperties.RunStyle != null)
                    foreach (Style style in GetStyleChain(styles, run.RunProperties.RunStyle.Val, StyleValues.Character))
                        ReadRunProperties(format, style.StyleRunProperties);
                ReadRunProperties(format, run.RunProperties);
                string text = string.Empty;
                foreach (OpenXmlElement child in run.ChildElements)
                {
                    if (child is WP.Text)
                        text += ((WP.Text)child).Text;
                    else if (child is TabChar)
                        text += "\t";
                    else if (child is Break || child is CarriageReturn)
                    {
                        // Text before a break is flushed with a clone of the format. The format
                        // goes on to serve the text after the break, and each span takes its
                        // format as its own.
                        if (text.Length > 0)
                            paragraph.AddSpan(text, format.Clone());
                        text = string.Empty;
                        // Later text of this run, and all later runs, go into the new paragraph. A
                        // run of two lines with a break between them yields two paragraphs.
                        paragraph = paragraph.BreakLine(blocks);
                    }
                }
                // Runs with no text add no span.
                if (text.Length > 0)
                    paragraph.AddSpan(text, format);
            }
        }

        private static void ReadParagraphProperties(ParagraphFormat format, OpenXmlElement properties, Dictionary<int, ListAdv> lists)
        {
            if (properties != null)
            {
                // Numbering is read first, so that explicit indentation read below overrides the
                // indent the list level gives.
                NumberingProperties numbering = properties.GetFirstChild<NumberingProperties>();
                ListAdv list;
                // A numId missing from the map leaves the list as it was. Under the empty map,
                // that holds for every numId.
                if (numbering != null && numbering.NumberingId != null && numbering.NumberingId.Val != null && lists.TryGetValue(numbering.NumberingId.Val.Value, out list))
                {
                    // A missing ilvl means level 0.
                    int level = numbering.NumberingLevelReference != null && numbering.NumberingLevelReference.Val != null ? numbering.NumberingLevelReference.Val.Value : 0;
                    format.ListFormat.List = list;
                    format.ListFormat.ListLevelNumber = level;
                    ListLevelAdv levelAdv = list.GetListLevel(level);
                    // The paragraph takes the level's left indent, or 48 if GetListLevel returns
                    // null, and a 24-pixel hanging first line.
                    format.LeftIndent = levelAdv != null ? levelAdv.LeftIndent : 48;
                    format.FirstLineIndent = -24;
                }
                Indentation indentation = properties.GetFirstChild<Indentation>();
                if (indentation != null)
                {
                    // Left or its Start counterpart is read, and Left wins when both are set; the
                    // same holds for Right and End below.
                    if (indentation.Left != null || indentation.Start != null)
                        format.LeftIndent = WordValues.Pixels((indentation.Left ?? indentation.Start).Value);
                    if (indentation.Right != null || indentation.End != null)
                        format.RightIndent = WordValues.Pixels((indentation.Right ?? indentation.End).Value);
                    // firstLine wins over hanging. A hanging of 360 twips gives a first-line
                    // indent of -24.
                    if (indentation.FirstLine != null)
                        format.FirstLineIndent = WordValues.Pixels(indentation.FirstLine.Value);
                    else if (indentation.Hanging != null)
                        format.FirstLineIndent = -WordValues.Pixels(indentation.Hanging.Value);
                }
                SpacingBetweenLines spacing = properties.GetFirstChild<SpacingBetweenLines>();
                if (spacing != null)
                {
                    if (spacing.Before != null)
                        format.BeforeSpacing = WordValues.Pixels(spacing.Before.Value);
                    if (spacing.After != null)
                        format.AfterSpacing = WordValues.Pixels(spacing.After.Value);
                    double line;
                    // Line spacing changes only when line parses; otherwise a style's value stays.
                    if (spacing.Line != null && double.TryParse(spacing.Line.Value, NumberStyles.Float, CultureInfo.InvariantCulture, out line))
                    {
                        LineSpacingRuleValues rule = spacing.LineRule != null ? spacing.LineRule.Value : LineSpacingRuleValues.Auto;
                        format.LineSpacingType = rule == LineSpacingRuleValues.Exact ? LineSpacingType.Exactly : rule == LineSpacingRuleValues.AtLeast ? LineSpacingType.AtLeast : LineSpacingType.Multiple;
                        // The auto rule means 240ths of a line, so 360 gives 1.5 lines. Exact and
                        // atLeast values are twips, so 300 gives 20 pixels.
                        format.LineSpacing = format.LineSpacingType == LineSpacingType.Multiple ? line / 240 : line / 15;
                    }
                }
                Justification justificationElement = properties.GetFirstChild<Justification>();
                if (justificationElement != null && justificationElement.Val != null)
                {
                    JustificationValues justification = justificationElement.Val.Value;
                    // End maps to Right, and Both and Distribute map to Justify. Left, Start and
                    // any other value map to Left.
                    if (justification == JustificationValues.Center)
                        format.TextAlignment = TextAlignment.Center;
                    else if (justification == JustificationValues.Right || justification == JustificationValues.End)
                        format.TextAlignment = TextAlignment.Right;
                    else if (justification == JustificationValues.Both || justification == JustificationValues.Distribute)
                        format.TextAlignment = TextAlignment.Justify;
                    else
                        format.TextAlignment = TextAlignment.Left;
                }
                // A bidi element present with its value off sets Bidi to false, so a paragraph can
                // turn off the bidi that a style turned on.
                if (properties.GetFirstChild<BiDi>() != null)
                    format.Bidi = IsOn(properties.GetFirstChild<BiDi>());
            }
        }

        private static bool IsOn(OnOffType value)
        {
            // An on/off element is on when it is present with no val or with val true. A missing
            // element counts as off.
            return value != null && (value.Val == null || value.Val.Value);
        }

        /// <summary>
        /// Sets the character values that run properties, a style's or the defaults', hold.
        /// </summary>
        private static void ReadRunProperties(CharacterFormat format, OpenXmlElement properties)
        {
            if (properties == null)
                return;
            RunFonts fonts = properties.GetFirstChild<RunFonts>();
            // The font name comes from ascii, else hAnsi; the other font slots are not read.
            if (fonts != null && (fonts.Ascii != null || fonts.HighAnsi != null))
                format.FontFamily = new FontFamily((fonts.Ascii ?? fonts.HighAnsi).Value);
            double halfPoints;
            FontSize size = properties.GetFirstChild<FontSize>();
            // Half points: sz 24 gives 12.
            if (size != null && double.TryParse(size.Val, NumberStyles.Float, CultureInfo.InvariantCulture, out halfPoints))
                format.FontSize = halfPoints / 2;
            WP.Color colorElement = properties.GetFirstChild<WP.Color>();
            // A colour that does not parse, such as auto, gives null and leaves the inherited
            // colour in place.
            Color? color = colorElement != null && colorElement.Val != null ? WordValues.ParseHex(colorElement.Val.Value) : null;
            if (color.HasValue)
                format.FontColor = color.Value;
            if (properties.GetFirstChild<WP.Bold>() != null)
                format.Bold = IsOn(properties.GetFirstChild<WP.Bold>());
            if (properties.GetFirstChild<WP.Italic>() != null)
                format.Italic = IsOn(properties.GetFirstChild<WP.Italic>());
            WP.Underline underline = properties.GetFirstChild<WP.Underline>();
            // None and Double map across. Every other Word underline style, wavy or dotted for
            // example, becomes Single.
            if (underline != null && underline.Val != null)
                format.Underline = underline.Val.Value == UnderlineValues.None ? Underline.None : underline.Val.Value == UnderlineValues.Double ? Underline.Double : Underline.Single;
            // A strike element present but off clears StrikeThrough. dstrike is read after it, so
            // when both are on, double wins.
            if (properties.GetFirstChild<Strike>() != null)
                format.StrikeThrough = IsOn(properties.GetFirstChild<Strike>()) ? StrikeThrough.SingleStrike : StrikeThrough.None;
            // Only a dstrike that is on changes the value, so a dstrike that is off leaves a
            // single strike in place.
            if (IsOn(properties.GetFirstChild<DoubleStrike>()))
                format.StrikeThrough = StrikeThrough.DoubleStrike;
            VerticalTextAlignment baseline = properties.GetFirstChild<VerticalTextAlignment>();
            if (baseline != null && baseline.Val != null)
                format.BaselineAlignment = baseline.Val.Value == VerticalPositionValues.Subscript ? BaselineAlignment.Subscript : baseline.Val.Value == VerticalPositionValues.Superscript ? BaselineAlignment.Superscript : BaselineAlignment.Baseline;
            Highlight highlight = properties.GetFirstChild<Highlight>();
            // A reverse lookup in Highlights; Word values not in the table, including none, give
            // NoColor.
            if (highlight != null && highlight.Val != null)
                format.HighlightColor = WordValues.Highlights.Where(item => item.Value == highlight.Val.Value).Select(item => item.Key).DefaultIfEmpty(HighlightColor.NoColor).First();
            if (properties.GetFirstChild<RightToLeftText>() != null)
                format.Bidi = IsOn(properties.GetFirstChild<RightToLeftText>());
        }

        /// <summary>
        /// Reads a table: its style and the styles that one is based on give their properties
        /// first, its own properties then set what they hold. Merged cells become one cell with
        /// ColumnSpan (gridSpan, or cells merged across) and RowSpan (cells merged down), and the
        /// cells they cover are left out.
        /// </summary>
        private static TableAdv CreateTable(WP.Table element, object owner, Dictionary<int, ListAdv> lists, Styles styles)
        {
            TableAdv table = new TableAdv(owner);
            TableProperties properties = element.GetFirstChild<TableProperties>();
            // This is the table's own style chain, or the default table style and its bases. The
            // chain is passed to AddBlocks for every cell, so the cells' paragraphs and runs take
            // the table styles' properties before their own style's.
            List<Style> tableStyles = GetStyleChain(styles, properties != null && properties.TableStyle != null ? properties.TableStyle.Val : null, StyleValues.Table);
            foreach (Style style in tableStyles)
                ReadTableProperties(table.TableFormat, style.StyleTableProperties);
            ReadTableProperties(table.TableFormat, properties);
            // Cells that start a vertical merge, keyed by the grid column they start at. An entry
            // is replaced when a new restarting cell starts at that column, and it is removed when
            // a cell there does not restart a merge.
            Dictionary<int, TableCellAdv> mergedDown = new Dictionary<int, TableCellAdv>();
            foreach (WP.TableRow rowElement in element.Elements<WP.TableRow>())
            {
                TableRowAdv row = new TableRowAdv(table);
                TableRowProperties rowProperties = rowElement.TableRowProperties;
                if (rowProperties != null)
                {
                    TableRowHeight height = rowProperties.GetFirstChild<TableRowHeight>();
                    if (height != null && height.Val != null)
                    {
                        // Row height is in twips: 360 gives 24 pixels. Any rule other than exact
                        // becomes Atleast.
                        row.RowFormat.Height = height.Val.Value / 15d;
                        row.RowFormat.HeightType = height.HeightType != null && height.HeightType.Value == HeightRuleValues.Exact ? HeightType.Exactly : HeightType.Atleast;
                    }
                    if (rowProperties.GetFirstChild<TableHeader>() != null)
                        row.RowFormat.IsHeader = true;
                    if (rowProperties.GetFirstChild<CantSplit>() != null)
                        row.RowFormat.AllowBreakAcrossPages = false;
                }
                // column holds the grid column just past the current cell, so column - span is the
                // column where the cell starts.
                int column = 0;
                TableCellAdv above;
                foreach (WP.TableCell cellElement in rowElement.Elements<WP.TableCell>())
                {
                    TableCellProperties cellProperties = cellElement.TableCellProperties;
                    int span = cellProperties != null && cellProperties.GridSpan != null && cellProperties.GridSpan.Val != null ? Math.Max(1, cellProperties.GridSpan.Val.Value) : 1;
                    VerticalMerge down = cellProperties != null ? cellProperties.VerticalMerge : null;
                    HorizontalMerge across = cellProperties != null ? cellProperties.HorizontalMerge : null;
                    column += span;
                    // A continuing vMerge (no val counts as continue) at a column with an open
                    // merge adds a row to the cell above and drops this cell, content and all. For
                    // example, a restart at column 0 in row 1, followed by continues at column 0
                    // in rows 2 and 3, raises the row-1 cell's RowSpan by two.
                    if (down != null && (down.Val == null || down.Val.Value == MergedCellValues.Continue) && mergedDown.TryGetValue(column - span, out above))
                    {
                        above.CellFormat.RowSpan++;
                        continue;
                    }
                    // A continuing hMerge widens the previous cell of this row by this cell's
                    // span. The first cell of a row has no previous cell, so it is kept as a cell
                    // of its own.
                    if (across != null && (across.Val == null || across.Val.Value == MergedCellValues.Continue) && row.Cells.Count > 0)
                    {
                        row.Cells[row.Cells.Count - 1].CellFormat.ColumnSpan += span;
                        continue;
                    }
                    TableCellAdv cell = new TableCellAdv(row);
                    ReadCellProperties(cell.CellFormat, cellProperties);
                    // ColumnSpan is set only above 1, so a single-column cell keeps its default.
                    if (span > 1)
                        cell.CellFormat.ColumnSpan = span;
                    // A restarting cell opens a merge at its start column. Any other cell closes a
                    // merge left open there, so a later continue at that column makes a cell of
                    // its own.
                    if (down != null && down.Val != null && down.Val.Value == MergedCellValues.Restart)
                        mergedDown[column - span] = cell;
                    else
                        mergedDown.Remove(column - span);
                    AddBlocks(cellElement.ChildElements, cell, cell.Blocks, lists, styles, tableStyles);
                    // A cell with no paragraphs gets an empty one, as every cell built by TableAdv
                    // holds one.
                    if (cell.Blocks.Count == 0)
                        cell.Blocks.Add(new ParagraphAdv(cell));
                    row.Cells.Add(cell);
                }
                // A row whose cells were all merged away into cells above or beside them is
                // dropped.
                if (row.Cells.Count > 0)
                    table.Rows.Add(row);
            }
            return table;
        }

        /// <summary>
        /// Sets the table values that table properties, a table style's or the table's own, hold.
        /// </summary>
        private static void ReadTableProperties(TableFormat format, OpenXmlElement properties)
        {
            if (properties == null)
                return;
            WidthType widthType;
            double width;
            TableWidth tableWidth = properties.GetFirstChild<TableWidth>();
            // Only an explicit width sets the preferred width; an auto width keeps what a style
            // gave.
            if (tableWidth != null && tableWidth.Type != null && tableWidth.Width != null && WordValues.ReadWidth(tableWidth.Width.Value, tableWidth.Type.Value, out widthType, out width))
            {
                format.PreferredWidthType = widthType;
                format.PreferredWidth = width;
            }
            TableJustification justification = properties.GetFirstChild<TableJustification>();
            if (justification != null && justification.Val != null)
            {
                TableRowAlignmentValues alignment = justification.Val.Value;
                // Center and Right map across, and any other value becomes Left.
                format.TableAlignment = alignment == TableRowAlignmentValues.Center ? TableAlignment.Center : alignment == TableRowAlignmentValues.Right ? TableAlignment.Right : TableAlignment.Left;
            }
            TableIndentation indentation = properties.GetFirstChild<TableIndentation>();
            // tblInd's width is an integer of twips, so it is divided directly: 120 gives 8
            // pixels.
            if (indentation != null && indentation.Width != null)
                format.LeftIndent = indentation.Width.Value / 15d;
            // Presence alone sets Bidi. Its val is not read, and nothing here sets Bidi to false.
            if (properties.GetFirstChild<BiDiVisual>() != null)
                format.Bidi = true;
            TableCellSpacing spacing = properties.GetFirstChild<TableCellSpacing>();
            if (spacing != null && spacing.Width != null)
                format.CellSpacing = WordValues.Pixels(spacing.Width.Value);
            TableCellMarginDefault margins = properties.GetFirstChild<TableCellMarginDefault>();
            if (margins != null)
            {
                // The left and right default margins are integer twips divided directly. Top and
                // bottom are strings and go through Pixels.
                if (margins.TableCellLeftMargin != null && margins.TableCellLeftMargin.Width != null)
                    format.LeftMargin = margins.TableCellLeftMargin.Width.Value / 15d;
                if (margins.TableCellRightMargin != null && margins.TableCellRightMargin.Width != null)
                    format.RightMargin = margins.TableCellRightMargin.Width.Value / 15d;
                if (margins.TopMargin != null && margins.TopMargin.Width != null)
                    format.TopMargin = WordValues.Pixels(margins.TopMargin.Width.Value);
                if (margins.BottomMargin != null && margins.BottomMargin.Width != null)
                    format.BottomMargin = WordValues.Pixels(margins.BottomMargin.Width.Value);
            }
            TableBorders borders = properties.GetFirstChild<TableBorders>();
            if (borders != null)
            {
                // Left falls back to start and right to end. The casts give both operands of ??
                // the common BorderType.
                ReadOuterBorders(format.Borders, borders.TopBorder, borders.BottomBorder, (BorderType)borders.LeftBorder ?? borders.StartBorder, (BorderType)borders.RightBorder ?? borders.EndBorder);
                // The inside borders go to the Horizontal and Vertical sides, which only a table
                // has.
                ReadBorder(format.Borders, Borders.HorizontalProperty, borders.InsideHorizontalBorder);
                ReadBorder(format.Borders, Borders.VerticalProperty, borders.InsideVerticalBorder);
            }
            // A table's own shading is read after its styles' shading, so it wins.
            ReadShading(format.Shading, properties.GetFirstChild<WP.Shading>());
        }

        private static void ReadCellProperties(CellFormat format, TableCellProperties properties)
        {
            if (properties == null)
                return;
            WidthType widthType;
            double width;
            // The cell width is read as for a table: percent in fiftieths, dxa in twips, and auto
            // keeps the current value.
            if (properties.TableCellWidth != null && properties.TableCellWidth.Type != null && properties.TableCellWidth.Width != null && WordValues.ReadWidth(properties.TableCellWidth.Width.Value, properties.TableCellWidth.Type.Value, out widthType, out width))
            {
                format.PreferredWidthType = widthType;
                format.PreferredWidth = width;
            }
            if (properties.TableCellVerticalAlignment != null && properties.TableCellVerticalAlignment.Val != null)
            {
                TableVerticalAlignmentValues alignment = properties.TableCellVerticalAlignment.Val.Value;
                // Center and Bottom map across, and any other value becomes Top.
                format.VerticalAlignment = alignment == TableVerticalAlignmentValues.Center ? CellVerticalAlignment.Center : alignment == TableVerticalAlignmentValues.Bottom ? CellVerticalAlignment.Bottom : CellVerticalAlignment.Top;
            }
            TableCellMargin margin = properties.TableCellMargin;
            if (margin != null)
            {
                if (margin.LeftMargin != null && margin.LeftMargin.Width != null)
                    format.LeftMargin = WordValues.Pixels(margin.LeftMargin.Width.Value);
                if (margin.RightMargin != null && margin.RightMargin.Width != null)
                    format.RightMargin = WordValues.Pixels(margin.RightMargin.Width.Value);
                if (margin.TopMargin != null && margin.TopMargin.Width != null)
                    format.TopMargin = WordValues.Pixels(margin.TopMargin.Width.Value);
                if (margin.BottomMargin != null && margin.BottomMargin.Width != null)
                    format.BottomMargin = WordValues.Pixels(margin.BottomMargin.Width.Value);
            }
            // Only the four outer sides are read, because a cell has no inside borders here.
            if (properties.TableCellBorders != null)
            {
                TableCellBorders borders = properties.TableCellBorders;
                ReadOuterBorders(format.Borders, borders.TopBorder, borders.BottomBorder, (BorderType)borders.LeftBorder ?? borders.StartBorder, (BorderType)borders.RightBorder ?? borders.EndBorder);
            }
            // A missing shading element gives no fill and leaves the cell's background as it was.
            ReadShading(format.Shading, properties.Shading);
        }

        private static void ReadOuterBorders(Borders borders, BorderType top, BorderType bottom, BorderType left, BorderType right)
        {
            ReadBorder(borders, Borders.TopProperty, top);
            ReadBorder(borders, Borders.BottomProperty, bottom);
            ReadBorder(borders, Borders.LeftProperty, left);
            ReadBorder(borders, Borders.RightProperty, right);
        }

        private static void ReadBorder(Borders borders, DependencyProperty side, BorderType element)
        {
            // A missing side, or one without val, leaves that side as it was.
            if (element == null || element.Val == null)
                return;
            BorderValues value = element.Val.Value;
            Border border = new Border();
            // Nil and none give None, and double, dotted, dashed and thick map across. Every other
            // Word border style becomes Single.
            border.LineStyle = value == BorderValues.Nil || value == BorderValues.None ? LineStyle.None : value == BorderValues.Double ? LineStyle.Double : value == BorderValues.Dotted ? LineStyle.Dot : value == BorderValues.Dashed ? LineStyle.DashSmallGap : value == BorderValues.Thick ? LineStyle.Thick : LineStyle.Single;
            // sz is in eighths of a point: 4 gives 0.5 and 12 gives 1.5. Without sz the width is
            // 0.5, matching the single border that TableAdv builds.
            border.LineWidth = element.Size != null ? element.Size.Value / 8d : 0.5;
            Color? color = element.Color != null ? WordValues.ParseHex(element.Color.Value) : null;
            if (color.HasValue)
                border.Color = color.Value;
            // A new Border replaces whatever the side held, so a table's own border overrides its
            // style's border.
            borders.SetValue(side, border);
        }

        private static void ReadShading(Shading shading, WP.Shading element)
        {
            // Only the fill is read. The pattern is ignored, and a fill such as auto that does not
            // parse keeps the current background.
            Color? fill = element != null && element.Fill != null ? WordValues.ParseHex(element.Fill.Value) : null;
            if (fill.HasValue)
                shading.BackgroundColor = fill.Value;
        }
    }

    /// <summary>
    /// Maps the document model to a Word document: the counterpart of DocxImporting.
    /// </summary>
    internal static class DocxExporting
    {
        internal static WordDocument ConvertToWordDocument(DocumentAdv document)
        {
            WordDocument wordDocument = new WordDocument();
            Dictionary<ListAdv, int> numberIds = new Dictionary<ListAdv, int>();
            // These are the lists that paragraphs use, distinct by reference. Lists that no
            // paragraph refers to, or that have no abstract list, are not written.
            List<ListAdv> usedLists = document.GetParagraphs().Select(paragraph => paragraph.ParagraphFormat.ListFormat.List).Where(list => list != null && list.AbstractList != null).Distinct().ToList();
            if (usedLists.Count > 0)
            {
                Numbering numbering = new Numbering();
                // Each used list gets its own abstractNum, numbered from 0, even when two lists
                // share one abstract list.
                for (int i = 0; i < usedLists.Count; i++)
                    numbering.Append(CreateAbstractNum(usedLists[i].AbstractList, i));
                for (int i = 0; i < usedLists.Count; i++)
                {
                    // numIds run from 1, so none of them is the 0 that the importer reads as
                    // removing a list. List i points at abstractNum i.
                    numbering.Append(new NumberingInstance(new AbstractNumId() { Val = i }) { NumberID = i + 1 });
                    numberIds[usedLists[i]] = i + 1;
                }
                wordDocument.Numbering = numbering;
            }
            // The blocks of every section go into the one body. Only the first section's format is
            // written, as a single sectPr appended last.
            foreach (SectionAdv section in document.Sections)
                AddBlocks(wordDocument.Body, section.Blocks, numberIds);
            SectionFormat format = document.Sections[0].SectionFormat;
            // Pixels to twips: an 816-pixel width gives 12240. The casts follow each attribute's
            // type, signed for top and bottom and unsigned for the rest.
            wordDocument.Body.Append(new SectionProperties(
                new PageSize() { Width = (uint)Math.Round(format.PageSize.Width * 15), Height = (uint)Math.Round(format.PageSize.Height * 15) },
                new PageMargin() { Left = (uint)Math.Round(format.PageMargin.Left * 15), Right = (uint)Math.Round(format.PageMargin.Right * 15), Top = (int)Math.Round(format.PageMargin.Top * 15), Bottom = (int)Math.Round(format.PageMargin.Bottom * 15), Header = (uint)Math.Round(format.HeaderDistance * 15), Footer = (uint)Math.Round(format.FooterDistance * 15) }));
            return wordDocument;
        }

        private static AbstractNum CreateAbstractNum(AbstractListAdv abstractList, int id)
        {
            AbstractNum abstractNum = new AbstractNum() { AbstractNumberId = id };
            // Every level is written with a 24-pixel (360-twip) hanging indent, the inverse of the
            // -24 first-line indent the importer gives list paragraphs.
            for (int n = 0; n < abstractList.Levels.Count; n++)
            {
                ListLevelAdv level = abstractList.Levels[n];
                // LevelIndex n makes each level's ilvl its position in Levels, which is the number
                // paragraphs refer to.
                abstractNum.Append(new Level(
                    new StartNumberingValue() { Val = level.StartAt },
                    new NumberingFormat() { Val = WordValues.Patterns[level.ListLevelPattern] },
                    new LevelText() { Val = level.NumberFormat },
                    new PreviousParagraphProperties(new Indentation() { Left = WordValues.Twips(level.LeftIndent), Hanging = WordValues.Twips(24) })) { LevelIndex = n });
            }
            return abstractNum;
        }

        private static void AddBlocks(OpenXmlCompositeElement target, List<BlockAdv> blocks, Dictionary<ListAdv, int> numberIds)
        {
            foreach (BlockAdv block in blocks)
            {
                // Any block that is not a paragraph is cast to a table.
                if (block is ParagraphAdv)
                    target.Append(CreateParagraph((ParagraphAdv)block, numberIds));
                else
                    target.Append(CreateTable((TableAdv)block, numberIds));
            }
        }

        private static WP.Paragraph CreateParagraph(ParagraphAdv paragraph, Dictionary<ListAdv, int> numberIds)
        {
            ParagraphFormat format = paragraph.ParagraphFormat;
            ParagraphProperties properties = new ParagraphProperties();
            int numberId;
            // A list that got no numId writes no numbering, and the paragraph reads back without a
            // list.
            if (format.ListFormat.List != null && numberIds.TryGetValue(format.ListFormat.List, out numberId))
                properties.Append(new NumberingProperties(new NumberingLevelReference() { Val = format.ListFormat.ListLevelNumber }, new NumberingId() { Val = numberId }));
            if (format.Bidi)
                properties.Append(new BiDi());
            // Spacing, indentation and alignment are always written, so on import the paragraph's
            // own values override any style.
            SpacingBetweenLines spacing = new SpacingBetweenLines() { Before = WordValues.Twips(format.BeforeSpacing), After = WordValues.Twips(format.AfterSpacing) };
            if (format.LineSpacingType == LineSpacingType.Multiple)
            {
                // Multiple spacing is written in 240ths: 1.5 gives 360. Exact and at-least spacing
                // is written as twips, so 20 pixels gives 300.
                spacing.Line = ((int)Math.Round(format.LineSpacing * 240)).ToString(CultureInfo.InvariantCulture);
                spacing.LineRule = LineSpacingRuleValues.Auto;
            }
            else
            {
                spacing.Line = WordValues.Twips(format.LineSpacing);
                spacing.LineRule = format.LineSpacingType == LineSpacingType.Exactly ? LineSpacingRuleValues.Exact : LineSpacingRuleValues.AtLeast;
            }
            properties.Append(spacing);
            Indentation indentation = new Indentation() { Left = WordValues.Twips(format.LeftIndent), Right = WordValues.Twips(format.RightIndent) };
            // A negative first-line indent is written as a hanging indent: -24 gives hanging 360.
            if (format.FirstLineIndent >= 0)
                indentation.FirstLine = WordValues.Twips(format.FirstLineIndent);
            else
                indentation.Hanging = WordValues.Twips(-format.FirstLineIndent);
            properties.Append(indentation);
            // Center, Right and Justify map to center, right and both, and anything else goes as
            // left.
            properties.Append(new Justification() { Val = format.TextAlignment == TextAlignment.Center ? JustificationValues.Center : format.TextAlignment == TextAlignment.Right ? JustificationValues.Right : format.TextAlignment == TextAlignment.Justify ? JustificationValues.Both : JustificationValues.Left });
            WP.Paragraph element = new WP.Paragraph(properties);
            // Spans with no text write no run. Preserve keeps leading and trailing spaces that
            // Word would otherwise trim.
            foreach (SpanAdv span in paragraph.Inlines.Where(span => span.Text.Length > 0))
                element.Append(new WP.Run(CreateRunProperties(span.CharacterFormat), new WP.Text(span.Text) { Space = SpaceProcessingModeValues.Preserve }));
            return element;
        }

        private static RunProperties CreateRunProperties(CharacterFormat format)
        {
            RunProperties properties = new RunProperties();
            // Fonts, colour and size are always written, so a re-imported run takes them from its
            // own properties rather than from styles.
            properties.Append(new RunFonts() { Ascii = format.FontFamily.Source, HighAnsi = format.FontFamily.Source, ComplexScript = format.FontFamilyBidi.Source });
            if (format.Bold)
                properties.Append(new WP.Bold());
            if (format.Italic)
                properties.Append(new WP.Italic());
            if (format.StrikeThrough == StrikeThrough.SingleStrike)
                properties.Append(new Strike());
            else if (format.StrikeThrough == StrikeThrough.DoubleStrike)
                properties.Append(new DoubleStrike());
            properties.Append(new WP.Color() { Val = WordValues.Hex(format.FontColor) });
            // Half points: 12 gives 24 and 10.5 gives 21.
            properties.Append(new FontSize() { Val = ((int)Math.Round(format.FontSize * 2)).ToString(CultureInfo.InvariantCulture) });
            HighlightColorValues highlight;
            // NoColor has no entry in Highlights, so no highlight element is written for it.
            if (WordValues.Highlights.TryGetValue(format.HighlightColor, out highlight))
                properties.Append(new Highlight() { Val = highlight });
            // Double stays double, and every other underline goes as single.
            if (format.Underline != Underline.None)
                properties.Append(new WP.Underline() { Val = format.Underline == Underline.Double ? UnderlineValues.Double : UnderlineValues.Single });
            if (format.BaselineAlignment == BaselineAlignment.Subscript || format.BaselineAlignment == BaselineAlignment.Superscript)
                properties.Append(new VerticalTextAlignment() { Val = format.BaselineAlignment == BaselineAlignment.Subscript ? VerticalPositionValues.Subscript : VerticalPositionValues.Superscript });
            if (format.Bidi)
                properties.Append(new RightToLeftText());
            return properties;
        }

        private static WP.Table CreateTable(TableAdv table, Dictionary<ListAdv, int> numberIds)
        {
            TableFormat format = table.TableFormat;
            TableProperties properties = new TableProperties();
            // The schema puts bidiVisual before the width and the rest of the table properties.
            if (format.Bidi)
                properties.Append(new BiDiVisual());
            // Percent is written in fiftieths, so 100 gives pct 5000. A positive pixel width goes
            // as twips; anything else goes as auto with width 0.
            if (format.PreferredWidthType == WidthType.Percent)
                properties.Append(new TableWidth() { Type = TableWidthUnitValues.Pct, Width = ((int)Math.Round(format.PreferredWidth * 50)).ToString(CultureInfo.InvariantCulture) });
            else if (format.PreferredWidthType == WidthType.Pixel && format.PreferredWidth > 0)
                properties.Append(new TableWidth() { Type = TableWidthUnitValues.Dxa, Width = WordValues.Twips(format.PreferredWidth) });
            else
                properties.Append(new TableWidth() { Type = TableWidthUnitValues.Auto, Width = "0" });
            properties.Append(new TableJustification() { Val = format.TableAlignment == TableAlignment.Center ? TableRowAlignmentValues.Center : format.TableAlignment == TableAlignment.Right ? TableRowAlignmentValues.Right : TableRowAlignmentValues.Left });
            // Cell spacing is written only when it is positive.
            if (format.CellSpacing > 0)
                properties.Append(new TableCellSpacing() { Type = TableWidthUnitValues.Dxa, Width = WordValues.Twips(format.CellSpacing) });
            // The indent is written as integer twips: 8 pixels gives 120.
            properties.Append(new TableIndentation() { Type = TableWidthUnitValues.Dxa, Width = (int)Math.Round(format.LeftIndent * 15) });
            // All six borders are written, and a missing or None side becomes nil.
            properties.Append(new TableBorders(
                CreateBorder<TopBorder>(format.Borders.Top), CreateBorder<LeftBorder>(format.Borders.Left), CreateBorder<BottomBorder>(format.Borders.Bottom),
                CreateBorder<RightBorder>(format.Borders.Right), CreateBorder<InsideHorizontalBorder>(format.Borders.Horizontal), CreateBorder<InsideVerticalBorder>(format.Borders.Vertical)));
            // Shading is written only for a background that is not fully transparent.
            if (format.Shading.BackgroundColor.A > 0)
                properties.Append(new WP.Shading() { Val = ShadingPatternValues.Clear, Fill = WordValues.Hex(format.Shading.BackgroundColor) });
            // The left and right margins take a short of twips, and top and bottom take a string,
            // matching the types of those elements.
            properties.Append(new TableCellMarginDefault(
                new TopMargin() { Type = TableWidthUnitValues.Dxa, Width = WordValues.Twips(format.TopMargin) },
                new TableCellLeftMargin() { Type = TableWidthValues.Dxa, Width = (short)Math.Round(format.LeftMargin * 15) },
                new BottomMargin() { Type = TableWidthUnitValues.Dxa, Width = WordValues.Twips(format.BottomMargin) },
                new TableCellRightMargin() { Type = TableWidthValues.Dxa, Width = (short)Math.Round(format.RightMargin * 15) }));
            WP.Table element = new WP.Table(properties);
            // One gridCol is written for each grid column, sized by GetGridWidths from the same
            // grid positions that place the cells below.
            TableGrid grid = new TableGrid();
            List<int[]> columns = table.GetGridColumns();
            foreach (double width in table.GetGridWidths(columns))
                grid.Append(new GridColumn() { Width = WordValues.Twips(width) });
            element.Append(grid);
            for (int r = 0; r < table.Rows.Count; r++)
            {
                TableRowAdv row = table.Rows[r];
                WP.TableRow rowElement = new WP.TableRow();
                TableRowProperties rowProperties = new TableRowProperties();
                // A height is written only for a rule other than Auto with a positive value; 24
                // pixels gives 360.
                if (row.RowFormat.HeightType != HeightType.Auto && row.RowFormat.Height > 0)
                    rowProperties.Append(new TableRowHeight() { Val = (uint)Math.Round(row.RowFormat.Height * 15), HeightType = row.RowFormat.HeightType == HeightType.Exactly ? HeightRuleValues.Exact : HeightRuleValues.AtLeast });
                if (row.RowFormat.IsHeader)
                    rowProperties.Append(new TableHeader());
                if (!row.RowFormat.AllowBreakAcrossPages)
                    rowProperties.Append(new CantSplit());
                // trPr is written only when it holds something.
                if (rowProperties.HasChildren)
                    rowElement.Append(rowProperties);
                // Word writes a cell that spans rows again in each row below, as a cell that
                // continues the merge; they stand in grid order among the row's own cells.
                List<Tuple<int, TableCellAdv, bool>> cells = new List<Tuple<int, TableCellAdv, bool>>();
                for (int c = 0; c < row.Cells.Count; c++)
                    cells.Add(Tuple.Create(columns[r][c], row.Cells[c], false));
                // A cell in an earlier row reaches row r when above + RowSpan > r. A cell in row 0
                // with RowSpan 3 adds continuation cells to rows 1 and 2.
                for (int above = 0; above < r; above++)
                    for (int c = 0; c < table.Rows[above].Cells.Count; c++)
                        if (above + table.Rows[above].Cells[c].CellFormat.RowSpan > r)
                            cells.Add(Tuple.Create(columns[above][c], table.Rows[above].Cells[c], true));
                // Sorting by grid column puts each continuation where the merged cell stands. For
                // example, one at column 0 comes before the row's own cells starting at column 1.
                foreach (Tuple<int, TableCellAdv, bool> cell in cells.OrderBy(item => item.Item1))
                    rowElement.Append(cell.Item3 ? CreateMergedCell(cell.Item2) : CreateCell(cell.Item2, numberIds));
                element.Append(rowElement);
            }
            return element;
        }

        private static WP.TableCell CreateCell(TableCellAdv cell, Dictionary<ListAdv, int> numberIds)
        {
            CellFormat format = cell.CellFormat;
            TableCellProperties properties = new TableCellProperties();
            // A percent width is written in fiftieths. Every other cell writes its laid-out width
            // in twips, so a cell with no preferred width gets a fixed one.
            if (format.PreferredWidthType == WidthType.Percent)
                properties.Append(new TableCellWidth() { Type = TableWidthUnitValues.Pct, Width = ((int)Math.Round(format.PreferredWidth * 50)).ToString(CultureInfo.InvariantCulture) });
            else
                properties.Append(new TableCellWidth() { Type = TableWidthUnitValues.Dxa, Width = WordValues.Twips(cell.Width) });
            // gridSpan is written only above 1.
            if (format.ColumnSpan > 1)
                properties.Append(new GridSpan() { Val = format.ColumnSpan });
            // A cell spanning rows opens the merge, and CreateTable gives the rows below it
            // continuation cells.
            if (format.RowSpan > 1)
                properties.Append(new VerticalMerge() { Val = MergedCellValues.Restart });
            TableCellBorders borders = new TableCellBorders();
            // Only the sides the cell sets are written, so the other sides take the table's
            // borders.
            if (format.Borders.Top != null)
                borders.Append(CreateBorder<TopBorder>(format.Borders.Top));
            if (format.Borders.Left != null)
                borders.Append(CreateBorder<LeftBorder>(format.Borders.Left));
            if (format.Borders.Bottom != null)
                borders.Append(CreateBorder<BottomBorder>(format.Borders.Bottom));
            if (format.Borders.Right != null)
                borders.Append(CreateBorder<RightBorder>(format.Borders.Right));
            if (borders.HasChildren)
                properties.Append(borders);
            if (format.Shading.BackgroundColor.A > 0)
                properties.Append(new WP.Shading() { Val = ShadingPatternValues.Clear, Fill = WordValues.Hex(format.Shading.BackgroundColor) });
            // Margins are written only when at least one is set locally. All four are then
            // written, the unset ones with their current values.
            if (format.HasPropertyValue(CellFormat.LeftMarginProperty) || format.HasPropertyValue(CellFormat.RightMarginProperty) || format.HasPropertyValue(CellFormat.TopMarginProperty) || format.HasPropertyValue(CellFormat.BottomMarginProperty))
                properties.Append(new TableCellMargin(
                    new TopMargin() { Type = TableWidthUnitValues.Dxa, Width = WordValues.Twips(format.TopMargin) },
                    new LeftMargin() { Type = TableWidthUnitValues.Dxa, Width = WordValues.Twips(format.LeftMargin) },
                    new BottomMargin() { Type = TableWidthUnitValues.Dxa, Width = WordValues.Twips(format.BottomMargin) },
                    new RightMargin() { Type = TableWidthUnitValues.Dxa, Width = WordValues.Twips(format.RightMargin) }));
            properties.Append(new TableCellVerticalAlignment() { Val = format.VerticalAlignment == CellVerticalAlignment.Center ? TableVerticalAlignmentValues.Center : format.VerticalAlignment == CellVerticalAlignment.Bottom ? TableVerticalAlignmentValues.Bottom : TableVerticalAlignmentValues.Top });
            WP.TableCell element = new WP.TableCell(properties);
            AddBlocks(element, cell.Blocks, numberIds);
            // Word needs a cell's content to end with a paragraph, so a cell with no blocks, or
            // one ending in a nested table, gets an empty paragraph.
            if (!(element.LastChild is WP.Paragraph))
                element.Append(new WP.Paragraph());
            return element;
        }

        /// <summary>
        /// The cell that continues a merged cell in a row below it.
        /// </summary>
        private static WP.TableCell CreateMergedCell(TableCellAdv cell)
        {
            // The same width and gridSpan as the merged cell keep the grid lined up. A vMerge with
            // no val continues the merge, and the cell holds only an empty paragraph.
            TableCellProperties properties = new TableCellProperties(new TableCellWidth() { Type = TableWidthUnitValues.Dxa, Width = WordValues.Twips(cell.Width) });
            if (cell.CellFormat.ColumnSpan > 1)
                properties.Append(new GridSpan() { Val = cell.CellFormat.ColumnSpan });
            properties.Append(new VerticalMerge());
            return new WP.TableCell(properties, new WP.Paragraph());
        }

        private static T CreateBorder<T>(Border border) where T : BorderType, new()
        {
            T element = new T();
            // A missing side, or one whose style is None, is written as nil so that nothing is
            // drawn.
            if (border == null || border.LineStyle == LineStyle.None)
            {
                element.Val = BorderValues.Nil;
                return element;
            }
            // Every Dash style becomes dashed by its name, and Double, Dot and Thick map across.
            // Any other style, such as Triple or a wavy line, becomes single.
            element.Val = border.LineStyle == LineStyle.Double ? BorderValues.Double : border.LineStyle == LineStyle.Dot ? BorderValues.Dotted : border.LineStyle.ToString().StartsWith("Dash") ? BorderValues.Dashed : border.LineStyle == LineStyle.Thick ? BorderValues.Thick : BorderValues.Single;
            // The size is in eighths of a point, at least 2: 0.5 gives 4, and 0.1 rounds to 1 and
            // is raised to 2.
            element.Size = (uint)Math.Max(2, Math.Round(border.LineWidth * 8));
            // The colour is written as six hex digits, and its alpha channel is dropped.
            element.Color = WordValues.Hex(border.Color);
            return element;
        }
    }
}
