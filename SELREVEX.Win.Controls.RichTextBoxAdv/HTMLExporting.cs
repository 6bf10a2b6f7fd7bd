using System.Linq;
using System.IO;
using System.Xml;
using SELREVEX.DocIO.DLS.Convertors;
using SELREVEX.DocIO.DLS;
using System.Windows.Ink;
using System.Windows;
using SELREVEX.DocIO.DLS.Convertors.DocIO.RTF;

namespace SELREVEX.Win.Controls.RichTextBoxAdv
{
    /// <summary>
    /// Each call builds its own serializer, so no state carries over between exports.
    /// </summary>
    internal class HTMLExporting
    {
        /// <summary>
        /// Converts the HTML from provided formatting document to HTML.
        /// </summary>
        /// <param name="document">The Formatting document.</param>
        /// <returns>HTML string content.</returns>
        internal static string ConvertToHTML(DocumentAdv document, Stream htmlStream)
        {
            HTMLSerializator htmlSerializator = new HTMLSerializator();
            htmlSerializator.SerializeDocument(document);
            return htmlSerializator.SaveAsHTML(htmlStream);
        }

        /// <summary>
        /// Converts the HTML from provided formatting document to HTML.
        /// </summary>
        /// <param name="document">The Formatting document.</param>
        /// <returns>HTML string content.</returns>
        internal static string ConvertToHTML(DocumentAdv document)
        {
            HTMLSerializator htmlSerializator = new HTMLSerializator();
            htmlSerializator.SerializeDocument(document);
            return htmlSerializator.SaveAsHTML();
        }

        /// <summary>
        /// Converts the HTML from provided Word document to HTML which can be placed in clipboard.
        /// </summary>
        /// <param name="document">The Word document.</param>
        /// <returns>HTML string content.</returns>
        internal static string ConvertToClipboardHTML(WordDocument document)
        {
            // Style writing is turned off for clipboard output. The initializer sets the flag
            // before SerializeDocument runs.
            HTMLSerializator htmlSerializator = new HTMLSerializator() { WriteStyles = false };
            // The serializer works on DocumentAdv, so the Word document is converted first.
            DocumentAdv convertedDocument = DocxImporting.ConvertToDocumentAdv(document);
            htmlSerializator.SerializeDocument(convertedDocument);
            return htmlSerializator.SaveAsClipBoardHTML();
        }
    }
}
