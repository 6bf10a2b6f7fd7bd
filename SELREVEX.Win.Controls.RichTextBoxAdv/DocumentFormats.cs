/*
 * Picks the reader or writer for a FormatType and moves the whole document through it in one pass.
 * Loading builds a new DocumentAdv from the stream, and saving returns the bytes of the document
 * in that format. Plain text is handled here, a paragraph per line: it is read with byte order
 * mark detection and written as UTF-8 without a mark. HTML, RTF, XAML and the Word formats are
 * passed to their own importers and exporters.
 */
using System.IO;
using System.Text;
using System.Windows;
using System.Windows.Documents;
using SELREVEX.DocIO.DLS;
using SELREVEX.DocIO.DLS.Convertors;
using SELREVEX.DocIO.DLS.Convertors.DocIO.RTF;

namespace SELREVEX.Win.Controls.RichTextBoxAdv
{
    /// <summary>
    /// Reads and writes the document in each FormatType: plain text a paragraph a line, HTML
    /// through the HTML serializer and importer, RTF and XAML through WPF's TextRange on the
    /// FlowDocument, .docx and Word 2003 XML through WordDocument, which refuses .doc.
    /// </summary>
    internal static class DocumentFormats
    {
        internal static DocumentAdv Load(Stream stream, FormatType formatType, HtmlImportExportSettings settings)
        {
            switch (formatType)
            {
                case FormatType.Txt:
                    // The text is read as UTF-8 unless a byte order mark at the start names
                    // another encoding.
                    return LoadText(new StreamReader(stream, Encoding.UTF8, true).ReadToEnd());
                case FormatType.Html:
                    return HtmlImporting.ConvertToDocumentAdv(HtmlImporting.Decode(stream), settings);
                case FormatType.Rtf:
                case FormatType.Xaml:
                    // TextRange.Load fills the empty FlowDocument from the RTF or XAML markup, and
                    // FlowDocumentImporting then maps that FlowDocument to the model.
                    FlowDocument flowDocument = new FlowDocument();
                    TextRange range = new TextRange(flowDocument.ContentStart, flowDocument.ContentEnd);
                    range.Load(stream, formatType == FormatType.Rtf ? DataFormats.Rtf : DataFormats.Xaml);
                    return FlowDocumentImporting.ConvertToDocumentAdv(flowDocument);
                default:
                    // Word2007, Word2003 and WordML all land here, and ToWordFormat picks the
                    // format that WordDocument is told to read.
                    return DocxImporting.ConvertToDocumentAdv(new WordDocument(stream, ToWordFormat(formatType)));
            }
        }

        internal static byte[] Save(DocumentAdv document, FormatType formatType, HtmlImportExportSettings settings)
        {
            MemoryStream stream = new MemoryStream();
            switch (formatType)
            {
                case FormatType.Txt:
                    // The bytes carry no byte order mark, and GetText ends every paragraph, the
                    // last one included, with a line break.
                    return new UTF8Encoding(false).GetBytes(document.GetText());
                case FormatType.Html:
                    HTMLExporting.ConvertToHTML(document, stream);
                    return stream.ToArray();
                case FormatType.Rtf:
                case FormatType.Xaml:
                    FlowDocument flowDocument = FlowDocumentBuilder.Build(document, false);
                    TextRange range = new TextRange(flowDocument.ContentStart, flowDocument.ContentEnd);
                    range.Save(stream, formatType == FormatType.Rtf ? DataFormats.Rtf : DataFormats.Xaml);
                    return stream.ToArray();
                default:
                    WordDocument wordDocument = DocxExporting.ConvertToWordDocument(document);
                    wordDocument.Save(stream, ToWordFormat(formatType));
                    return stream.ToArray();
            }
        }

        private static DocIO.DLS.FormatType ToWordFormat(FormatType formatType)
        {
            // WordML maps to WordML and Word2003 maps to Doc. Word2007, and any other value that
            // reaches here, maps to Docx.
            switch (formatType)
            {
                case FormatType.WordML:
                    return DocIO.DLS.FormatType.WordML;
                case FormatType.Word2003:
                    return DocIO.DLS.FormatType.Doc;
                default:
                    return DocIO.DLS.FormatType.Docx;
            }
        }

        /// <summary>
        /// A paragraph for every line of the text.
        /// </summary>
        private static DocumentAdv LoadText(string text)
        {
            DocumentAdv document = new DocumentAdv();
            SectionAdv section = document.Sections[0];
            section.Blocks.Clear();
            // CRLF and lone CR become LF first, so each kind of line end splits exactly once:
            // "a\r\nb" gives two lines, not three.
            foreach (string line in text.Replace("\r\n", "\n").Replace('\r', '\n').Split('\n'))
            {
                ParagraphAdv paragraph = new ParagraphAdv(section);
                if (line.Length > 0)
                    paragraph.AddSpan(line, null);
                section.Blocks.Add(paragraph);
            }
            // A trailing line end leaves an empty last line, which is dropped so that text written
            // by GetText reads back with the same number of paragraphs: "a\nb\n" gives two
            // paragraphs. Empty text keeps its single empty paragraph, because the count is then
            // 1.
            if (section.Blocks.Count > 1 && ((ParagraphAdv)section.Blocks[section.Blocks.Count - 1]).Length == 0)
                section.Blocks.RemoveAt(section.Blocks.Count - 1);
            return document;
        }
    }
}
