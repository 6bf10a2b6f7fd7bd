/*
 * Keeps a font dialog's preview text and style name in step with a SelectionCharacterFormat,
 * raising PropertyChanged so a bound view can refresh. Setting FontStyle writes Bold and Italic
 * onto the format, and the format's change notifications come back through
 * CharacterFormat_PropertyChanged, which rebuilds the style name and re-raises PreviewText.
 * SetPreviewText pins the preview to caller text, after which font-family changes stop replacing
 * it. Dispose unhooks the handler and disposes the format.
 */
namespace SELREVEX.Win.Controls.RichTextBoxAdv
{
    using System.ComponentModel;
    using System;

    public class FontDialogViewModel : INotifyPropertyChanged
    {
        private string previewText;
        private string fontStyle = "";
        private SelectionCharacterFormat characterFormat;
        /// <summary>
        /// Set only by SetPreviewText and never cleared, so once it is true, font-family changes no
        /// longer overwrite the preview.
        /// </summary>
        private bool hasPreviewText;
        public string PreviewText
        {
            get
            {
                return previewText;
            }
            set
            {
                previewText = value;
                NotifyPropertyChanged("PreviewText");
            }
        }

        public SelectionCharacterFormat CharacterFormat
        {
            get { return characterFormat; }
            set {
                // The handler moves to the new format, so its changes still reach FontStyle and
                // the preview.
                if (characterFormat != null)
                    characterFormat.PropertyChanged -= CharacterFormat_PropertyChanged;
                characterFormat = value; 
                if (characterFormat != null)
                    characterFormat.PropertyChanged += CharacterFormat_PropertyChanged;
            }
        }

        public string FontStyle
        {
            get
            {
                return fontStyle;
            }
            set
            {
                fontStyle =value;
                // Any other value, including the empty string, leaves Bold and Italic untouched
                // but is still stored and announced.
                switch (fontStyle)
                {
                    case "Bold":
                        characterFormat.Bold = true;
                        characterFormat.Italic = false;
                        break;
                    case "Italic":
                        characterFormat.Bold = false;
                        characterFormat.Italic = true;
                        break;
                    case "BoldItalic":
                        characterFormat.Bold = true;
                        characterFormat.Italic = true;
                        break;
                    case "Regular":
                        characterFormat.Bold = false;
                        characterFormat.Italic = false;
                        break;
                }
                NotifyPropertyChanged("FontStyle");
            }
        }

        public FontDialogViewModel()
        {
            // The field is assigned directly rather than through CharacterFormat, so the handler
            // is attached by hand on the next line.
            characterFormat = new SelectionCharacterFormat(null);
            this.CharacterFormat.PropertyChanged += CharacterFormat_PropertyChanged;
        }

        public event PropertyChangedEventHandler PropertyChanged;

        private void CharacterFormat_PropertyChanged(object sender, PropertyChangedEventArgs e)
        {
            // Until caller text is supplied, the preview shows the family name itself.
            if (!hasPreviewText && e.PropertyName == "FontFamily" && this.CharacterFormat.FontFamily != null)
            {
                PreviewText = this.CharacterFormat.FontFamily.Source;
            }
            else
            {
                // The self-assignment only re-raises PreviewText, so a bound preview redraws with
                // the changed formatting.
                PreviewText = PreviewText;
            }

            if (e.PropertyName == "Bold" || e.PropertyName == "Italic")
            {
                // Writes the field, not the property, so rebuilding the name does not push Bold
                // and Italic back onto the format.
                fontStyle = string.Empty;
                if (characterFormat.Bold.HasValue && characterFormat.Bold.Value)
                {
                    fontStyle = "Bold";
                }
                if (characterFormat.Italic.HasValue && characterFormat.Italic.Value)
                {
                    // Appending builds the combined name: Bold and Italic both true gives "Bold" +
                    // "Italic" = "BoldItalic", and Italic alone gives "" + "Italic" = "Italic".
                    fontStyle += "Italic";
                }
                // "Regular" needs both flags known and false; if either is null, the name stays
                // empty.
                if (string.IsNullOrEmpty(fontStyle) && characterFormat.Bold.HasValue && characterFormat.Italic.HasValue)
                {
                    fontStyle = "Regular";
                }
                NotifyPropertyChanged("FontStyle");
            }
        }

        internal void NotifyPropertyChanged(string propertyName)
        {
            if (PropertyChanged != null)
            {
                PropertyChanged(this, new PropertyChangedEventArgs(propertyName));
            }
        }

        internal void SetPreviewText(string previewText)
        {
            // Empty or whitespace-only text is ignored, leaving the current preview and flag as
            // they were.
            if (!string.IsNullOrEmpty(previewText.Trim()))
            {
                // Only the first line is kept, so "Hello\rWorld" becomes "Hello".
                var enterIndex = previewText.IndexOf('\r');
                hasPreviewText = true;
                this.PreviewText = enterIndex < 0 ? previewText : previewText.Substring(0, enterIndex);
            }
        }

        internal void Dispose()
        {
            // The handler is removed before the format is disposed and the field cleared.
            this.CharacterFormat.PropertyChanged -= CharacterFormat_PropertyChanged;
            if (this.previewText != null)
            {
                this.previewText = null;
            }
            if (this.characterFormat != null)
            {
                this.characterFormat.Dispose();
                this.characterFormat = null;
            }
        }
    }
}
