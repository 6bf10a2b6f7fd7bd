// Stand-in for the document-format library's Word document (namespace SELREVEX.DocIO.DLS): it
// holds a document body and its list numbering as Open XML, hands .docx reading and writing on to
// the DocumentFormat.OpenXml package, and writes and reads the Word 2003 XML body itself. The
// binary .doc format is refused.
using System;
using System.IO;
using System.Linq;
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
                this.Body = new Body(ChangeNamespace(body, WordML2003Namespace, OpenXmlNamespace).ToString(SaveOptions.DisableFormatting));
                XElement numbering = xml.Descendants(XName.Get("numbering", WordML2003Namespace)).FirstOrDefault();
                if (numbering != null)
                    this.Numbering = new Numbering(ChangeNamespace(numbering, WordML2003Namespace, OpenXmlNamespace).ToString(SaveOptions.DisableFormatting));
                return;
            }
            using (WordprocessingDocument document = WordprocessingDocument.Open(buffer, false))
            {
                MainDocumentPart part = document.MainDocumentPart;
                if (part == null || part.Document == null || part.Document.Body == null)
                    throw new InvalidDataException("The file is not a Word document.");
                this.Body = (Body)part.Document.Body.CloneNode(true);
                if (part.NumberingDefinitionsPart != null && part.NumberingDefinitionsPart.Numbering != null)
                    this.Numbering = (Numbering)part.NumberingDefinitionsPart.Numbering.CloneNode(true);
                if (part.StyleDefinitionsPart != null && part.StyleDefinitionsPart.Styles != null)
                    this.Styles = (Styles)part.StyleDefinitionsPart.Styles.CloneNode(true);
            }
        }

        public Body Body { get; set; }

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
                    root.Add(ChangeNamespace(XElement.Parse(this.Numbering.OuterXml), OpenXmlNamespace, WordML2003Namespace));
                root.Add(ChangeNamespace(XElement.Parse(this.Body.OuterXml), OpenXmlNamespace, WordML2003Namespace));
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
        /// A copy of the element with every element and attribute of one namespace moved to
        /// another; namespace declarations are dropped.
        /// </summary>
        private static XElement ChangeNamespace(XElement element, string from, string to)
        {
            XElement copy = new XElement(element.Name.NamespaceName == from ? XName.Get(element.Name.LocalName, to) : element.Name);
            foreach (XAttribute attribute in element.Attributes().Where(attribute => !attribute.IsNamespaceDeclaration))
                copy.Add(new XAttribute(attribute.Name.NamespaceName == from ? XName.Get(attribute.Name.LocalName, to) : attribute.Name, attribute.Value));
            foreach (XNode node in element.Nodes())
                copy.Add(node is XElement ? ChangeNamespace((XElement)node, from, to) : node);
            return copy;
        }
    }
}
