// Stand-in for the document-format library's Word document (namespace SELREVEX.DocIO.DLS): it
// holds a document body and its list numbering as Open XML, hands .docx reading and writing on to
// the DocumentFormat.OpenXml package, and writes and reads the Word 2003 XML body itself, under
// the Word 2003 names of what the converters write and read. The binary .doc format is refused.
using System;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using System.Text.RegularExpressions;
using System.Xml.Linq;
using DocumentFormat.OpenXml.Packaging;
using DocumentFormat.OpenXml.Wordprocessing;

namespace SELREVEX.DocIO.DLS
{
    /// <summary>
    /// The Word file formats a WordDocument reads and writes.
    /// </summary>
    public enum FormatType
    {
        Docx = 0,
        Doc = 1,
        WordML = 2,
    }

    /// <summary>
    /// How HTML export writes styles: in a style block, or on each element.
    /// </summary>
    public enum CssType
    {
        Internal = 0,
        Inline = 1,
    }

    /// <summary>
    /// Raised for each image while HTML is read or written; the handler may supply or take the
    /// image stream.
    /// </summary>
    public class ImageNodeVisitedEventArgs : EventArgs
    {
        public ImageNodeVisitedEventArgs(Stream stream, string source, bool isSaving)
        {
            this.ImageStream = stream;
            this.Uri = source;
            this.IsSaving = isSaving;
        }

        public Stream ImageStream { get; set; }

        public string Uri { get; set; }

        public bool IsSaving { get; private set; }
    }

    /// <summary>
    /// A Word document: its body, list numbering and styles.
    /// </summary>
    public class WordDocument
    {
        /// <summary>
        /// The message given when a .doc file is opened or saved.
        /// </summary>
        public const string DocNotSupported = "Word 97-2003 documents (.doc) cannot be opened or saved. Use Word Document (.docx) instead.";

        private const string WordML2003Namespace = "http://schemas.microsoft.com/office/word/2003/wordml";
        private const string OpenXmlNamespace = "http://schemas.openxmlformats.org/wordprocessingml/2006/main";
        private const string AuxHintNamespace = "http://schemas.microsoft.com/office/word/2003/auxHint";
        private const string AnnotationNamespace = "http://schemas.microsoft.com/aml/2001/core";
        private const string SmartTagNamespace = "urn:schemas-microsoft-com:office:smarttags";

        /// <summary>
        /// Open XML names and their Word 2003 XML names: elements, attributes, and the number
        /// formats, which Word 2003 gives as numbers.
        /// </summary>
        private static readonly string[,] ElementNames = { { "numbering", "lists" }, { "abstractNum", "listDef" }, { "num", "list" }, { "numFmt", "nfc" }, { "numPr", "listPr" }, { "numId", "ilfo" }, { "abstractNumId", "ilst" }, { "vMerge", "vmerge" }, { "hMerge", "hmerge" } };
        private static readonly string[,] AttributeNames = { { "abstractNumId", "listDefId" }, { "numId", "ilfo" }, { "firstLine", "first-line" }, { "hAnsi", "h-ansi" }, { "lineRule", "line-rule" }, { "hRule", "h-rule" }, { "eastAsia", "fareast" } };
        private static readonly string[,] NumberFormats = { { "decimal", "0" }, { "upperRoman", "1" }, { "lowerRoman", "2" }, { "upperLetter", "3" }, { "lowerLetter", "4" }, { "ordinal", "5" }, { "cardinalText", "6" }, { "ordinalText", "7" }, { "decimalZero", "22" }, { "bullet", "23" }, { "none", "255" } };

        /// <summary>
        /// A new, empty document.
        /// </summary>
        public WordDocument()
        {
            this.Body = new Body();
        }

        /// <summary>
        /// Reads a document. The .doc format cannot be read and throws NotSupportedException.
        /// </summary>
        public WordDocument(Stream stream, FormatType formatType)
        {
            if (formatType == FormatType.Doc)
                throw new NotSupportedException(DocNotSupported);
            MemoryStream buffer = new MemoryStream();
            stream.CopyTo(buffer);
            buffer.Position = 0;
            if (formatType == FormatType.WordML)
            {
                XDocument xml = XDocument.Load(buffer);
                XElement body = xml.Descendants(XName.Get("body", WordML2003Namespace)).FirstOrDefault();
                if (body == null)
                    throw new InvalidDataException("The file is not a Word 2003 XML document.");
                this.Body = new Body(Translate(body, false).ToString(SaveOptions.DisableFormatting));
                XElement lists = xml.Root.Element(XName.Get("lists", WordML2003Namespace));
                if (lists != null)
                    this.Numbering = new Numbering(Translate(lists, false).ToString(SaveOptions.DisableFormatting));
                XElement styles = xml.Root.Element(XName.Get("styles", WordML2003Namespace));
                if (styles != null)
                    this.Styles = new Styles(Translate(styles, false).ToString(SaveOptions.DisableFormatting));
                // The fonts of text without its own are the document's default run fonts.
                XElement fonts = xml.Root.Element(XName.Get("fonts", WordML2003Namespace));
                XElement defaultFonts = fonts != null ? fonts.Element(XName.Get("defaultFonts", WordML2003Namespace)) : null;
                if (defaultFonts != null)
                {
                    RunFonts runFonts = new RunFonts()
                    {
                        Ascii = (string)defaultFonts.Attribute(XName.Get("ascii", WordML2003Namespace)),
                        HighAnsi = (string)defaultFonts.Attribute(XName.Get("h-ansi", WordML2003Namespace)),
                        EastAsia = (string)defaultFonts.Attribute(XName.Get("fareast", WordML2003Namespace)),
                        ComplexScript = (string)defaultFonts.Attribute(XName.Get("cs", WordML2003Namespace)),
                    };
                    this.Styles = this.Styles ?? new Styles();
                    this.Styles.PrependChild(new DocDefaults(new RunPropertiesDefault(new RunPropertiesBaseStyle(runFonts))));
                }
                return;
            }
            // Markup compatibility is processed as Word 2007 reads it, so content that Word writes
            // twice (a choice and its fallback, as text boxes are) is read once.
            OpenSettings settings = new OpenSettings() { MarkupCompatibilityProcessSettings = new MarkupCompatibilityProcessSettings(MarkupCompatibilityProcessMode.ProcessAllParts, DocumentFormat.OpenXml.FileFormatVersions.Office2007) };
            using (WordprocessingDocument document = WordprocessingDocument.Open(buffer, false, settings))
            {
                MainDocumentPart part = document.MainDocumentPart;
                if (part == null || part.Document == null || part.Document.Body == null)
                    throw new InvalidDataException("The file is not a Word document.");
                this.Body = (Body)part.Document.Body.CloneNode(true);
                if (part.NumberingDefinitionsPart != null && part.NumberingDefinitionsPart.Numbering != null)
                    this.Numbering = (Numbering)part.NumberingDefinitionsPart.Numbering.CloneNode(true);
                if (part.StyleDefinitionsPart != null && part.StyleDefinitionsPart.Styles != null)
                    this.Styles = (Styles)part.StyleDefinitionsPart.Styles.CloneNode(true);
                // Theme fonts (minorHAnsi, majorHAnsi) are named by the theme part: they are
                // resolved to the font they stand for.
                DocumentFormat.OpenXml.Drawing.FontScheme scheme = part.ThemePart != null && part.ThemePart.Theme != null && part.ThemePart.Theme.ThemeElements != null ? part.ThemePart.Theme.ThemeElements.FontScheme : null;
                if (scheme != null)
                {
                    foreach (RunFonts fonts in this.Body.Descendants<RunFonts>().Concat(this.Styles != null ? this.Styles.Descendants<RunFonts>() : Enumerable.Empty<RunFonts>()))
                    {
                        if (fonts.AsciiTheme != null)
                            fonts.Ascii = ThemeFont(scheme, fonts.AsciiTheme.Value);
                        if (fonts.HighAnsiTheme != null)
                            fonts.HighAnsi = ThemeFont(scheme, fonts.HighAnsiTheme.Value);
                    }
                }
            }
        }

        public Body Body { get; set; }

        private static string ThemeFont(DocumentFormat.OpenXml.Drawing.FontScheme scheme, ThemeFontValues font)
        {
            bool major = font == ThemeFontValues.MajorAscii || font == ThemeFontValues.MajorHighAnsi || font == ThemeFontValues.MajorEastAsia || font == ThemeFontValues.MajorBidi;
            DocumentFormat.OpenXml.Drawing.FontCollectionType fonts = major ? (DocumentFormat.OpenXml.Drawing.FontCollectionType)scheme.MajorFont : scheme.MinorFont;
            return fonts != null && fonts.LatinFont != null && fonts.LatinFont.Typeface != null ? fonts.LatinFont.Typeface.Value : null;
        }

        /// <summary>
        /// The list definitions the body's paragraphs refer to, or null.
        /// </summary>
        public Numbering Numbering { get; set; }

        /// <summary>
        /// The style sheet with the document defaults, or null; read from a file, not written.
        /// </summary>
        public Styles Styles { get; set; }

        /// <summary>
        /// Writes the document. The .doc format cannot be written and throws NotSupportedException.
        /// </summary>
        public void Save(Stream stream, FormatType formatType)
        {
            if (formatType == FormatType.Doc)
                throw new NotSupportedException(DocNotSupported);
            if (formatType == FormatType.WordML)
            {
                XElement root = new XElement(XName.Get("wordDocument", WordML2003Namespace), new XAttribute(XNamespace.Xmlns + "w", WordML2003Namespace));
                if (this.Numbering != null)
                    root.Add(Translate(XElement.Parse(this.Numbering.OuterXml), true));
                root.Add(Translate(XElement.Parse(this.Body.OuterXml), true));
                new XDocument(new XDeclaration("1.0", "utf-8", "yes"), new XProcessingInstruction("mso-application", "progid=\"Word.Document\""), root).Save(stream);
                return;
            }
            MemoryStream buffer = new MemoryStream();
            using (WordprocessingDocument document = WordprocessingDocument.Create(buffer, DocumentFormat.OpenXml.WordprocessingDocumentType.Document))
            {
                MainDocumentPart part = document.AddMainDocumentPart();
                part.Document = new Document((Body)this.Body.CloneNode(true));
                if (this.Numbering != null)
                    part.AddNewPart<NumberingDefinitionsPart>().Numbering = (Numbering)this.Numbering.CloneNode(true);
            }
            buffer.Position = 0;
            buffer.CopyTo(stream);
        }

        /// <summary>
        /// A copy of the element under the other format's names: to Word 2003 XML, or back to Open
        /// XML. Namespace declarations are dropped. Reading, Word's section and sub-section
        /// wrappers give their content, and its other layout hints are left out; smart tags,
        /// hyperlinks and tracked insertions give their text, other annotations stay out.
        /// </summary>
        private static XElement Translate(XElement element, bool toWordML)
        {
            string from = toWordML ? OpenXmlNamespace : WordML2003Namespace;
            string to = toWordML ? WordML2003Namespace : OpenXmlNamespace;
            bool isWordElement = element.Name.NamespaceName == from;
            string name = isWordElement ? Rename(ElementNames, element.Name.LocalName, toWordML) : element.Name.LocalName;
            string wordMLName = toWordML ? name : element.Name.LocalName;
            XElement copy = new XElement(isWordElement ? XName.Get(name, to) : element.Name);
            foreach (XAttribute attribute in element.Attributes().Where(attribute => !attribute.IsNamespaceDeclaration))
            {
                if (attribute.Name.NamespaceName != from)
                {
                    copy.Add(new XAttribute(attribute.Name, attribute.Value));
                    continue;
                }
                string attributeName = Rename(AttributeNames, attribute.Name.LocalName, toWordML);
                if (toWordML && wordMLName == "ind" && (attributeName == "start" || attributeName == "end"))
                    attributeName = attributeName == "start" ? "left" : "right";
                string wordMLAttribute = toWordML ? attributeName : attribute.Name.LocalName;
                string value = attribute.Value;
                // A number format the table lacks reads as decimal. Values are camelCase in Open
                // XML and hyphenated in Word 2003 (dottedHeavy, dotted-heavy; pct10, pct-10).
                if (isWordElement && wordMLName == "nfc" && wordMLAttribute == "val")
                    value = !toWordML && Rename(NumberFormats, value, false) == value ? "decimal" : Rename(NumberFormats, value, toWordML);
                else if (toWordML && Regex.IsMatch(value, "^[a-z]+([A-Z0-9][a-z0-9]*)+$"))
                    value = Regex.Replace(value, "(?<!^)(?=[A-Z])|(?<=[a-z])(?=[0-9])", "-").ToLowerInvariant();
                else if (!toWordML && Regex.IsMatch(value, "^[a-z]+(-[a-z0-9]+)+$"))
                    value = Regex.Replace(value, "-([a-z0-9])", match => match.Groups[1].Value.ToUpperInvariant());
                copy.Add(new XAttribute(XName.Get(attributeName, to), value));
            }
            copy.Add(TranslateNodes(element, toWordML));
            return copy;
        }

        private static IEnumerable<XNode> TranslateNodes(XElement element, bool toWordML)
        {
            foreach (XNode node in element.Nodes())
            {
                XElement child = node as XElement;
                if (child == null)
                    yield return node;
                else if (!toWordML && (child.Name.NamespaceName == SmartTagNamespace || child.Name == XName.Get("hlink", WordML2003Namespace)))
                    foreach (XNode content in TranslateNodes(child, toWordML))
                        yield return content;
                else if (!toWordML && child.Name == XName.Get("annotation", AnnotationNamespace) && (string)child.Attribute(XName.Get("type", WordML2003Namespace)) == "Word.Insertion")
                    foreach (XElement content in child.Elements(XName.Get("content", AnnotationNamespace)))
                        foreach (XNode run in TranslateNodes(content, toWordML))
                            yield return run;
                else if (child.Name.NamespaceName != AuxHintNamespace)
                    yield return Translate(child, toWordML);
                else if (child.Name.LocalName == "sect" || child.Name.LocalName == "sub-section" || child.Name.LocalName == "pBdrGroup")
                    foreach (XNode content in TranslateNodes(child, toWordML))
                        yield return content;
            }
        }

        /// <summary>
        /// The other name of a pair, Open XML's first and Word 2003's second; a name without a
        /// pair stays as it is.
        /// </summary>
        private static string Rename(string[,] names, string name, bool toWordML)
        {
            for (int i = 0; i < names.GetLength(0); i++)
                if (names[i, toWordML ? 0 : 1] == name)
                    return names[i, toWordML ? 1 : 0];
            return name;
        }
    }
}
