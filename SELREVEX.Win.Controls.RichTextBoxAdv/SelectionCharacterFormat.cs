/*
 * Holds the character formatting reported for a selection, where null (or 0.0 for FontSize) means
 * the selected text has no single value for that property. Each public setter ignores an unchanged
 * value, raises PropertyChanged and, unless the selection is only reading formatting, passes the
 * new value to the selection through its On* methods. CopyFormat seeds the values from one
 * CharacterFormat, and repeated CombineFormat calls then null out every property that differs in
 * later formats, leaving only the values they all share. CopyToFormat writes the values that are
 * set back onto a CharacterFormat, and IsEqualFormat compares two instances property by property.
 */
using System;
using System.Windows;
using System.Windows.Media;
using System.ComponentModel;
using System.Runtime.CompilerServices;
using SELREVEX.SH.Ogl.Rehber;
using SELREVEX.Win.Helper.Rehber;
using SELREVEX.DIO.Helper.Rehber;

namespace SELREVEX.Win.Controls.RichTextBoxAdv
{
    public class SelectionCharacterFormat : INotifyPropertyChanged
    {
        /// <summary>
        /// Owning selection whose flags decide whether notifications are raised and forwarded; it
        /// is null after Dispose, and then setters only raise PropertyChanged.
        /// </summary>
        SelectionAdv selection;

        /// <summary>
        /// Tri-state flags: true or false when every combined run agrees, null when they differ or
        /// nothing has been set.
        /// </summary>
        bool? bold;
        bool? italic;

        Underline? underline;
        StrikeThrough? strikeThrough;
        BaselineAlignment? baselineAlignment;
        HighlightColor? highlightColor;

        /// <summary>
        /// FontSize is not nullable, so 0.0 stands in for "no single size": CombineFormat writes
        /// 0.0 on a mismatch, and CopyToFormat and NotifyPropertyChanged skip sizes that are not
        /// positive.
        /// </summary>
        double fontSize = 0.0;
        FontFamily fontFamily = null;
        Color? fontColor = null;

        /// <summary>
        /// The three language fields have setters that never notify, so changing them raises no
        /// PropertyChanged event and makes no call into the selection.
        /// </summary>
        LanguageID? lidBi;
        LanguageID? localeIdASCII;
        LanguageID? localeIdFarEast;

        bool? bidi;
        BiDirectionalOverride? biDirectionalOverride;

        bool? boldBidi;
        bool? italicBidi;

        /// <summary>
        /// Unlike fontSize, the bidi size is nullable, so null rather than 0.0 marks a mixed value
        /// here.
        /// </summary>
        double? fontSizeBidi = null;
        FontFamily fontFamilyBidi = null;

        public double FontSize
        {
            get
            {
                return fontSize;
            }
            set
            {
                // Returning early on an equal value stops both the event and the forwarded call to
                // the selection, so assigning the same size again, for example from a two-way
                // binding, applies nothing twice.
                if (value == fontSize)
                    return;
                fontSize = value;
                NotifyPropertyChanged("FontSize");
            }
        }

        public FontFamily FontFamily
        {
            get
            {
                return fontFamily;
            }
            set
            {
                if (value == fontFamily)
                    return;
                fontFamily = value;
                NotifyPropertyChanged("FontFamily");
            }
        }

        public Color? FontColor
        {
            get
            {
                return fontColor;
            }
            set
            {
                if (value == fontColor)
                    return;
                fontColor = value;
                NotifyPropertyChanged("FontColor");
            }
        }

        public bool? Bold
        {
            get
            {
                return bold;
            }
            // The same early-return pattern as FontSize; assigning null raises the event but,
            // because of the null check in NotifyPropertyChanged, does not call into the
            // selection.
            set
            {
                if (value == bold)
                    return;
                bold = value;
                NotifyPropertyChanged("Bold");
            }
        }

        public bool? Italic
        {
            get
            {
                return italic;
            }
            set
            {
                if (value == italic)
                    return;
                italic = value;
                NotifyPropertyChanged("Italic");
            }
        }

        public StrikeThrough? StrikeThrough
        {
            get
            {
                return strikeThrough;
            }
            set
            {
                if (value == strikeThrough)
                    return;
                strikeThrough = value;
                NotifyPropertyChanged("StrikeThrough");
            }
        }

        public BaselineAlignment? BaselineAlignment
        {
            get
            {
                return baselineAlignment;
            }
            set
            {
                if (value == baselineAlignment)
                    return;
                baselineAlignment = value;
                NotifyPropertyChanged("BaselineAlignment");
            }
        }

        public Underline? Underline
        {
            get
            {
                return underline;
            }
            set
            {
                if (value == underline)
                    return;
                underline = value;
                NotifyPropertyChanged("Underline");
            }
        }

        public HighlightColor? HighlightColor
        {
            get
            {
                return highlightColor;
            }
            set
            {
                if (value == highlightColor)
                    return;
                highlightColor = value;
                NotifyPropertyChanged("HighlightColor");
            }
        }

        /// <summary>
        /// No NotifyPropertyChanged call: this value is only carried between CharacterFormat
        /// objects by CopyFormat, CombineFormat and CopyToFormat.
        /// </summary>
        internal LanguageID? LidBi
        {
            get
            {
                return lidBi;
            }
            set
            {
                if (value == lidBi)
                    return;
                lidBi = value;
            }
        }

        internal LanguageID? LocaleIdASCII
        {
            get
            {
                return localeIdASCII;
            }
            set
            {
                if (value == localeIdASCII)
                    return;
                localeIdASCII = value;
            }
        }

        internal LanguageID? LocaleIdFarEast
        {
            get
            {
                return localeIdFarEast;
            }
            set
            {
                if (value == localeIdFarEast)
                    return;
                localeIdFarEast = value;
            }
        }

        /// <summary>
        /// Notifies, but NotifyPropertyChanged has no switch case for Bidi or any other bidi
        /// property, so these changes only raise PropertyChanged and are never applied through the
        /// selection.
        /// </summary>
        internal bool? Bidi
        {
            get
            {
                return bidi;
            }
            set
            {
                if (value == bidi)
                    return;
                bidi = value;
                NotifyPropertyChanged("Bidi");
            }
        }

        internal BiDirectionalOverride? BiDirectionalOverride
        {
            get
            {
                return biDirectionalOverride;
            }
            set
            {
                if (value == biDirectionalOverride)
                    return;
                biDirectionalOverride = value;
                NotifyPropertyChanged("BiDirectionalOverride");
            }
        }

        internal bool? BoldBidi
        {
            get
            {
                return boldBidi;
            }
            set
            {
                if (value == boldBidi)
                    return;
                boldBidi = value;
                NotifyPropertyChanged("BoldBidi");
            }
        }

        internal bool? ItalicBidi
        {
            get
            {
                return italicBidi;
            }
            set
            {
                if (value == italicBidi)
                    return;
                italicBidi = value;
                NotifyPropertyChanged("ItalicBidi");
            }
        }

        internal FontFamily FontFamilyBidi
        {
            get
            {
                return fontFamilyBidi;
            }
            set
            {
                if (value == fontFamilyBidi)
                    return;
                fontFamilyBidi = value;
                NotifyPropertyChanged("FontFamilyBidi");
            }
        }

        /// <summary>
        /// Compared with == on double?, so null equals only null and 12.0 equals 12.0; any other
        /// pair counts as a change.
        /// </summary>
        internal double? FontSizeBidi
        {
            get
            {
                return fontSizeBidi;
            }
            set
            {
                if (value == fontSizeBidi)
                    return;
                fontSizeBidi = value;
                NotifyPropertyChanged("FontSizeBidi");
            }
        }

        /// <summary>
        /// The selection passed here is read on every notification; with null, the gating and
        /// forwarding in NotifyPropertyChanged are skipped and setters only raise the event.
        /// </summary>
        internal SelectionCharacterFormat(SelectionAdv selection)
        {
            this.selection = selection;
        }

        public event PropertyChangedEventHandler PropertyChanged;

        /// <summary>
        /// Runs after a setter has stored its new value, so the switch below reads the updated
        /// backing field rather than the argument.
        /// </summary>
        private void NotifyPropertyChanged(string propertyName)
        {
            // Suppresses the whole notification while the selection is cleared, its owner is
            // read-only, no document is loaded or content is being pasted; IsRetrieveFormatting
            // overrides this so formatting read from the document still reaches listeners.
            if (selection != null && (selection.IsCleared || selection.OwnerControl.IsReadOnlyMode || !selection.OwnerControl.IsDocumentLoaded || selection.OwnerControl.IsPastingContent) && !selection.IsRetrieveFormatting)
            {
                return;
            }
            // Raised before the value is pushed to the selection, so listeners see the new value
            // even when the switch below forwards nothing.
            if (PropertyChanged != null)
            {
                PropertyChanged(this, new PropertyChangedEventArgs(propertyName));
            }
            // Forwarding needs a start position, and is skipped while formatting is being
            // retrieved so that reading the current format does not write it back onto the text.
            if (selection != null && selection.Start != null && !selection.IsRetrieveFormatting)
            {
                switch (propertyName)
                {
                    case "Bold":
                        // A null Bold, such as one written by CombineFormat for a mixed selection,
                        // is reported but not applied; OnBold receives no argument.
                        if (bold != null)
                        {
                            selection.OnBold();
                        }
                        break;
                    case "Italic":
                        if (italic != null)
                        {
                            selection.OnItalic();
                        }
                        break;
                    case "FontSize":
                        // Sizes below 1.0 are not applied, which covers the 0.0 mixed marker:
                        // CombineFormat changing 12.0 to 0.0 raises the event but never calls
                        // OnFontSize.
                        if (fontSize >= 1.0)
                        {
                            selection.OnFontSize(fontSize);
                        }
                        break;
                    case "FontFamily":
                        if (fontFamily != null)
                        {
                            selection.OnFontFamily(fontFamily);
                        }
                        break;
                    case "StrikeThrough":
                        if (strikeThrough != null)
                        {
                            selection.OnStrikeThrough(strikeThrough.Value);
                        }
                        break;
                    case "BaselineAlignment":
                        if (baselineAlignment != null)
                        {
                            selection.OnBaselineAlignment(baselineAlignment.Value);
                        }
                        break;
                    case "HighlightColor":
                        if (highlightColor != null)
                        {
                            selection.OnHighlightColor(highlightColor.Value);
                        }
                        break;
                    case "Underline":
                        if (underline != null)
                        {
                            selection.OnUnderline(underline.Value);
                        }
                        break;
                    case "FontColor":
                        // Each case forwards only a non-null value, so clearing a property to null
                        // can never push an empty value into the document.
                        if (fontColor.HasValue)
                        {
                            selection.OnFontColor(fontColor.Value);
                        }
                        break;
                }
            }
        }

        /// <summary>
        /// Assigns through the public setters, so every value that differs from the current one
        /// raises PropertyChanged and may be applied to the selection; call it first to seed the
        /// values that CombineFormat then narrows.
        /// </summary>
        internal void CopyFormat(CharacterFormat format)
        {
            FontSize = format.FontSize;
            FontFamily = format.FontFamily;
            Bold = format.Bold;
            Italic = format.Italic;
            BaselineAlignment = format.BaselineAlignment;
            Underline = format.Underline;
            FontColor = format.FontColor;
            HighlightColor = format.HighlightColor;
            StrikeThrough = format.StrikeThrough;
            LidBi = format.LidBi;
            LocaleIdASCII = format.LocaleIdASCII;
            LocaleIdFarEast = format.LocaleIdFarEast;
            Bidi = format.Bidi;
            BiDirectionalOverride = format.BiDirectionalOverride;
            BoldBidi = format.BoldBidi;
            ItalicBidi = format.ItalicBidi;
            FontFamilyBidi = format.FontFamilyBidi;
            FontSizeBidi = format.FontSizeBidi;
        }

        /// <summary>
        /// Narrows each property to the value shared with format: a set value that differs becomes
        /// null (0.0 for FontSize), and a value already null stays null because its check is
        /// skipped. Example: Bold true combined with a false run gives null, and a later true run
        /// leaves it null; FontSize 12.0 with 14.0 gives 0.0.
        /// </summary>
        internal void CombineFormat(CharacterFormat format)
        {
            if (Bold != null && Bold != format.Bold)
            {
                Bold = null;
            }
            if (Italic != null && Italic != format.Italic)
            {
                Italic = null;
            }
            if (FontSize != 0.0 && FontSize != format.FontSize)
            {
                FontSize = 0.0;
            }
            // Families are compared by their Source string, case-sensitively, so two FontFamily
            // instances with the same Source count as equal here.
            if (FontFamily != null && FontFamily.Source != format.FontFamily.Source)
            {
                FontFamily = null;
            }
            if (HighlightColor != null && HighlightColor != format.HighlightColor)
            {
                HighlightColor = null;
            }
            if (BaselineAlignment != null && BaselineAlignment != format.BaselineAlignment)
            {
                BaselineAlignment = null;
            }
            // The colour is compared channel by channel; one differing value in A, R, G or B
            // clears it, for example opaque red against half-transparent red.
            if (FontColor.HasValue)
            {
                Color fontColor = FontColor.Value;
                if (fontColor.A != format.FontColor.A || fontColor.R != format.FontColor.R || fontColor.G != format.FontColor.G || fontColor.B != format.FontColor.B)
                {
                    FontColor = null;
                }
            }
            if (Underline != null && Underline != format.Underline)
            {
                Underline = null;
            }
            if (StrikeThrough != null && StrikeThrough != format.StrikeThrough)
            {
                StrikeThrough = null;
            }
            if (LocaleIdFarEast != null && LocaleIdFarEast != format.LocaleIdFarEast)
            {
                LocaleIdFarEast = null;
            }
            if (LocaleIdASCII != null && LocaleIdASCII != format.LocaleIdASCII)
            {
                LocaleIdASCII = null;
            }
            if (LidBi != null && LidBi != format.LidBi)
            {
                LidBi = null;
            }
            if (Bidi != null && Bidi != format.Bidi)
            {
                Bidi = null;
            }
            if (BiDirectionalOverride != null && BiDirectionalOverride != format.BiDirectionalOverride)
            {
                BiDirectionalOverride = null;
            }
            if (BoldBidi != null && BoldBidi != format.BoldBidi)
            {
                BoldBidi = null;
            }
            if (ItalicBidi != null && ItalicBidi != format.ItalicBidi)
            {
                ItalicBidi = null;
            }
            if (FontSizeBidi != null && FontSizeBidi != format.FontSizeBidi)
            {
                FontSizeBidi = null;
            }
            // As with FontFamily, a set FontFamilyBidi is kept only while format's Source string
            // is identical.
            if (FontFamilyBidi != null && FontFamilyBidi.Source != format.FontFamilyBidi.Source)
            {
                FontFamilyBidi = null;
            }
        }

        /// <summary>
        /// Applies only the properties that hold a single value, leaving the rest of format
        /// unchanged; a null format is ignored.
        /// </summary>
        internal void CopyToFormat(CharacterFormat format)
        {
            if (format == null)
                return;
            if (Bold != null)
            {
                format.Bold = Bold.Value;
            }
            if (Italic != null)
            {
                format.Italic = Italic.Value;
            }
            // Requires a positive size, so the 0.0 mixed marker never overwrites the target's
            // size.
            if (FontSize > 0.0)
            {
                format.FontSize = FontSize;
            }
            if (FontFamily != null)
            {
                format.FontFamily = FontFamily;
            }
            if (HighlightColor != null)
            {
                format.HighlightColor = HighlightColor.Value;
            }
            if (BaselineAlignment != null)
            {
                format.BaselineAlignment = BaselineAlignment.Value;
            }
            if (FontColor.HasValue)
            {
                format.FontColor = FontColor.Value;
            }
            if (Underline != null)
            {
                format.Underline = Underline.Value;
            }
            if (StrikeThrough != null)
            {
                format.StrikeThrough = StrikeThrough.Value;
            }
            if (LocaleIdFarEast != null)
            {
                format.LocaleIdFarEast = LocaleIdFarEast.Value;
            }
            // LocaleIdASCII, LidBi and Bidi are written only when they differ from the target, so
            // the target's setter is not called with its current value.
            if (LocaleIdASCII != null && LocaleIdASCII != format.LocaleIdASCII)
            {
                format.LocaleIdASCII = LocaleIdASCII.Value;
            }
            if (LidBi != null && LidBi != format.LidBi)
            {
                format.LidBi = LidBi.Value;
            }
            if (Bidi != null && Bidi != format.Bidi)
            {
                format.Bidi = Bidi.Value;
            }
            if (BiDirectionalOverride.HasValue)
            {
                format.BiDirectionalOverride = BiDirectionalOverride.Value;
            }
            if (BoldBidi != null)
            {
                format.BoldBidi = BoldBidi.Value;
            }
            if (ItalicBidi != null)
            {
                format.ItalicBidi = ItalicBidi.Value;
            }
            if (FontSizeBidi.HasValue)
            {
                format.FontSizeBidi = FontSizeBidi.Value;
            }
            // The bidi family is copied only when it also has a non-null Source, unlike
            // FontFamily, which is copied whenever it is not null.
            if (FontFamilyBidi != null && FontFamilyBidi.Source != null)
            {
                format.FontFamilyBidi = FontFamilyBidi;
            }
        }

        /// <summary>
        /// Returns true only when all eighteen properties match; format is dereferenced without a
        /// null check, so it must not be null.
        /// </summary>
        internal bool IsEqualFormat(SelectionCharacterFormat format)
        {
            // FontSize is compared with exact double equality, so 12.0 and 12.000001 are different
            // and two 0.0 mixed markers are equal.
            if (FontSize == format.FontSize)
            {
                // Two null families match, one null and one set do not, and set families are
                // compared by Source after ToLower, so "Arial" equals "arial", unlike the
                // case-sensitive check in CombineFormat.
                if ((FontFamily == null && format.FontFamily == null) || (FontFamily != null && format.FontFamily != null && FontFamily.Source.ToLower() == format.FontFamily.Source.ToLower()))
                {
                    if (Bold == format.Bold && Italic == format.Italic && BaselineAlignment == format.BaselineAlignment && Underline == format.Underline)
                    {
                        // Nullable values compare with lifted ==, so two nulls are equal here and
                        // a null never equals a set value.
                        if (FontColor == format.FontColor && StrikeThrough == format.StrikeThrough && HighlightColor == format.HighlightColor && LidBi == format.LidBi && LocaleIdASCII == format.LocaleIdASCII && LocaleIdFarEast == format.LocaleIdFarEast && Bidi == format.Bidi && BiDirectionalOverride == format.BiDirectionalOverride && BoldBidi == format.BoldBidi && ItalicBidi == format.ItalicBidi && FontSizeBidi == format.FontSizeBidi && ((FontFamilyBidi == null && format.FontFamilyBidi == null) || (FontFamilyBidi != null && format.FontFamilyBidi != null && FontFamilyBidi.Source.ToLower() == format.FontFamilyBidi.Source.ToLower())))
                        {
                            return true;
                        }
                    }
                }
            }
            return false;
        }

        /// <summary>
        /// Copies every property from another selection format through the setters, so each changed
        /// value raises PropertyChanged and may be forwarded to the selection, as in CopyFormat.
        /// </summary>
        internal void CloneFormat(SelectionCharacterFormat selectionCharacterFormat)
        {
            Bold = selectionCharacterFormat.Bold;
            Italic = selectionCharacterFormat.Italic;
            Underline = selectionCharacterFormat.Underline;
            StrikeThrough = selectionCharacterFormat.StrikeThrough;
            BaselineAlignment = selectionCharacterFormat.BaselineAlignment;
            HighlightColor = selectionCharacterFormat.HighlightColor;
            FontSize = selectionCharacterFormat.FontSize;
            FontFamily = selectionCharacterFormat.FontFamily;
            FontColor = selectionCharacterFormat.FontColor;
            LidBi = selectionCharacterFormat.LidBi;
            LocaleIdASCII = selectionCharacterFormat.LocaleIdASCII;
            LocaleIdFarEast = selectionCharacterFormat.LocaleIdFarEast;
            Bidi = selectionCharacterFormat.Bidi;
            BiDirectionalOverride = selectionCharacterFormat.BiDirectionalOverride;
            BoldBidi = selectionCharacterFormat.BoldBidi;
            ItalicBidi = selectionCharacterFormat.ItalicBidi;
            FontFamilyBidi = selectionCharacterFormat.FontFamilyBidi;
            FontSizeBidi = selectionCharacterFormat.FontSizeBidi;
        }

        /// <summary>
        /// Writes the backing fields directly, bypassing the setters, so no PropertyChanged is
        /// raised and nothing is applied to the selection; listeners keep the old values until a
        /// later setter call notifies them.
        /// </summary>
        internal void ClearFormat()
        {
            fontSize = 0.0;
            bold = null;
            italic = null;
            fontFamily = null;
            fontColor = null;
            underline = null;
            strikeThrough = null;
            baselineAlignment = null;
            lidBi = null;
            localeIdASCII = null;
            localeIdFarEast = null;
            bidi = null;
            biDirectionalOverride = null;
            boldBidi = null;
            italicBidi = null;
            fontSizeBidi = null;
            fontFamilyBidi = null;
            highlightColor = null;
        }

        /// <summary>
        /// Drops the selection reference first, so any later setter call only raises
        /// PropertyChanged, and resets most formatting fields directly without notification.
        /// </summary>
        internal void Dispose()
        {
            selection = null;
            bold = null;
            italic = null;
            fontFamily = null;
            fontColor = null;
            underline = null;
            strikeThrough = null;
            baselineAlignment = null;
            lidBi = null;
            localeIdASCII = null;
            localeIdFarEast = null;
            bidi = null;
            biDirectionalOverride = null;
            boldBidi = null;
            italicBidi = null;
            fontSizeBidi = null;
            fontFamilyBidi = null;
        }
    }
}
