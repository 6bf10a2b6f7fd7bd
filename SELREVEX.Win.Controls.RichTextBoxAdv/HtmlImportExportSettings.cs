/*
 * Holds HTML import and export options as WPF dependency properties and lets callers observe image
 * nodes. ExecuteSaveImageEvent wraps a stream, a source string and a saving flag in event args. It
 * raises ImageNodeVisited when a handler is subscribed and returns that same args object either
 * way. Dispose reverts the three options to their registered defaults.
 */
using System.Windows;
using SELREVEX.DocIO.DLS;

namespace SELREVEX.Win.Controls.RichTextBoxAdv
{
    public class HtmlImportExportSettings : DependencyObject
    {
        public static readonly DependencyProperty IsOverwriteFontFamilyProperty = DependencyProperty.Register("IsOverwriteFontFamily", typeof(bool), typeof(HtmlImportExportSettings), new PropertyMetadata(false));
        /// <summary>
        /// No default value or change callback is registered, so FontFamily reads as null until it
        /// is set.
        /// </summary>
        public static readonly DependencyProperty FontFamilyProperty = DependencyProperty.Register("FontFamily", typeof(string), typeof(HtmlImportExportSettings), new PropertyMetadata((PropertyChangedCallback)null));
        public static readonly DependencyProperty ExportCssTypeProperty = DependencyProperty.Register("ExportCssType", typeof(CssType), typeof(HtmlImportExportSettings), new PropertyMetadata(CssType.Internal));
        public bool IsOverwriteFontFamily
        {
            get { return (bool)GetValue(IsOverwriteFontFamilyProperty); }
            set { SetValue(IsOverwriteFontFamilyProperty, value); }
        }

        public string FontFamily
        {
            get { return (string)GetValue(FontFamilyProperty); }
            set { SetValue(FontFamilyProperty, value); }
        }

        public CssType ExportCssType
        {
            get { return (CssType)GetValue(ExportCssTypeProperty); }
            set { SetValue(ExportCssTypeProperty, value); }
        }

        public delegate void ImageNodeVisitedEventHandler(object obj, ImageNodeVisitedEventArgs args);
        public event ImageNodeVisitedEventHandler ImageNodeVisited;
        internal ImageNodeVisitedEventArgs ExecuteSaveImageEvent(System.IO.Stream stream, string source, bool isSaving)
        {
            ImageNodeVisitedEventArgs imageNodeVisitedEventArgs = new ImageNodeVisitedEventArgs(stream, source, isSaving);
            // With no subscriber the newly built args are still returned, so callers never receive
            // null.
            if (ImageNodeVisited != null)
            {
                ImageNodeVisited(this, imageNodeVisitedEventArgs);
            }

            return imageNodeVisitedEventArgs;
        }

        /// <summary>
        /// ClearValue drops each local value, so later reads give the defaults false, null and
        /// CssType.Internal.
        /// </summary>
        internal void Dispose()
        {
            this.ClearValue(HtmlImportExportSettings.IsOverwriteFontFamilyProperty);
            this.ClearValue(HtmlImportExportSettings.FontFamilyProperty);
            this.ClearValue(HtmlImportExportSettings.ExportCssTypeProperty);
        }
    }
}
