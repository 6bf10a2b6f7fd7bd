/*
 * Defines the format objects the document model attaches to runs, paragraphs, lists, sections,
 * tables, rows, cells, borders and shading. Every class except SectionFormat derives from
 * FormatBase, a DependencyObject, and keeps each value as a dependency property with a registered
 * default. A locally set value can thus be told apart from the default, copied or cleared. Table
 * and cell formats each own a Borders and a Shading whose OwnerBase points back to them. A cell
 * margin with no local value is read from the owning table's format. Copies are made from local
 * values into new objects; Borders clones each Border so no side is shared.
 */
using System;
using System.Windows;
using System.Windows.Media;
using SELREVEX.SH.Ogl.Rehber;
using SELREVEX.Win.Helper.Rehber;
using SELREVEX.DIO.Helper.Rehber;

namespace SELREVEX.Win.Controls.RichTextBoxAdv
{
    /// <summary>
    /// Base of the document's format classes. A value counts as set only when it is a local value,
    /// so an unset property reads its default and HasPropertyValue tells the two apart.
    /// </summary>
    internal abstract class FormatBase : DependencyObject
    {
        /// <summary>
        /// The node or format that holds this format, or null for a detached one.
        /// </summary>
        internal object OwnerBase { get; set; }

        /// <summary>
        /// ReadLocalValue returns UnsetValue when no local value exists. A value set equal to its
        /// default still counts as set, so assigning FontSize = 11 makes HasPropertyValue true;
        /// FlowDocumentImporting skips default values for this reason.
        /// </summary>
        internal bool HasPropertyValue(DependencyProperty property)
        {
            return this.ReadLocalValue(property) != DependencyProperty.UnsetValue;
        }

        internal void ClearPropertyValue(DependencyProperty property)
        {
            // Removes the local value, so the getter returns the registered default again and
            // HasPropertyValue turns false. For a CellFormat margin this restores the fallback to
            // the table's margin.
            this.ClearValue(property);
        }

        /// <summary>
        /// Copies every local value of another format of the same kind onto this one.
        /// </summary>
        internal void CopyLocalValues(FormatBase format)
        {
            // A null source leaves this format unchanged.
            if (format == null)
                return;
            // Only the source's local values are enumerated. Values set on this format but not on
            // the source are kept, so the result is a merge. A reference value such as a Border is
            // stored as the same object, which is why Border and Borders provide Clone.
            LocalValueEnumerator values = format.GetLocalValueEnumerator();
            while (values.MoveNext())
                this.SetValue(values.Current.Property, values.Current.Value);
        }

        /// <summary>
        /// DependencyProperty.Register accepts a name only once per owner type, so names like Bidi
        /// and LeftMargin can repeat only across different format classes. The default must match
        /// the property type exactly, which is why doubles are written as 11d or 0d rather than 11
        /// or 0.
        /// </summary>
        internal static DependencyProperty Register(string name, Type type, Type owner, object defaultValue)
        {
            return DependencyProperty.Register(name, type, owner, new PropertyMetadata(defaultValue));
        }
    }

    /// <summary>
    /// Character format of a text run. Defaults: Calibri 11pt black.
    /// </summary>
    internal class CharacterFormat : FormatBase
    {
        internal static readonly DependencyProperty FontColorProperty = Register("FontColor", typeof(Color), typeof(CharacterFormat), Colors.Black);
        /// <summary>
        /// One FontFamily instance is created once and serves as the default for every
        /// CharacterFormat. FlowDocumentImporting compares the run's font by Source name rather
        /// than by object.
        /// </summary>
        internal static readonly DependencyProperty FontFamilyProperty = Register("FontFamily", typeof(FontFamily), typeof(CharacterFormat), new FontFamily("Calibri"));
        internal static readonly DependencyProperty FontSizeProperty = Register("FontSize", typeof(double), typeof(CharacterFormat), 11d);
        internal static readonly DependencyProperty BoldProperty = Register("Bold", typeof(bool), typeof(CharacterFormat), false);
        internal static readonly DependencyProperty ItalicProperty = Register("Italic", typeof(bool), typeof(CharacterFormat), false);
        internal static readonly DependencyProperty UnderlineProperty = Register("Underline", typeof(Underline), typeof(CharacterFormat), Underline.None);
        internal static readonly DependencyProperty StrikeThroughProperty = Register("StrikeThrough", typeof(StrikeThrough), typeof(CharacterFormat), StrikeThrough.None);
        internal static readonly DependencyProperty BaselineAlignmentProperty = Register("BaselineAlignment", typeof(BaselineAlignment), typeof(CharacterFormat), BaselineAlignment.Baseline);
        /// <summary>
        /// NoColor is the default, so text has no highlight unless one is set.
        /// </summary>
        internal static readonly DependencyProperty HighlightColorProperty = Register("HighlightColor", typeof(HighlightColor), typeof(CharacterFormat), HighlightColor.NoColor);
        internal static readonly DependencyProperty LocaleIdASCIIProperty = Register("LocaleIdASCII", typeof(LanguageID), typeof(CharacterFormat), LanguageID.EnglishUS);
        internal static readonly DependencyProperty LocaleIdFarEastProperty = Register("LocaleIdFarEast", typeof(LanguageID), typeof(CharacterFormat), LanguageID.EnglishUS);
        internal static readonly DependencyProperty LidBiProperty = Register("LidBi", typeof(LanguageID), typeof(CharacterFormat), LanguageID.Arabic);
        /// <summary>
        /// The Bidi-suffixed properties are separate values with their own defaults, mirroring
        /// Bold, Italic, FontFamily and FontSize. Setting Bold does not set BoldBidi.
        /// </summary>
        internal static readonly DependencyProperty BidiProperty = Register("Bidi", typeof(bool), typeof(CharacterFormat), false);
        internal static readonly DependencyProperty BiDirectionalOverrideProperty = Register("BiDirectionalOverride", typeof(BiDirectionalOverride), typeof(CharacterFormat), BiDirectionalOverride.None);
        internal static readonly DependencyProperty BoldBidiProperty = Register("BoldBidi", typeof(bool), typeof(CharacterFormat), false);
        internal static readonly DependencyProperty ItalicBidiProperty = Register("ItalicBidi", typeof(bool), typeof(CharacterFormat), false);
        internal static readonly DependencyProperty FontFamilyBidiProperty = Register("FontFamilyBidi", typeof(FontFamily), typeof(CharacterFormat), new FontFamily("Calibri"));
        internal static readonly DependencyProperty FontSizeBidiProperty = Register("FontSizeBidi", typeof(double), typeof(CharacterFormat), 11d);

        /// <summary>
        /// Each accessor casts GetValue to the registered type and returns the default when no
        /// local value exists. Use HasPropertyValue to tell whether a value was actually set.
        /// </summary>
        internal Color FontColor { get { return (Color)this.GetValue(FontColorProperty); } set { this.SetValue(FontColorProperty, value); } }
        internal FontFamily FontFamily { get { return (FontFamily)this.GetValue(FontFamilyProperty); } set { this.SetValue(FontFamilyProperty, value); } }
        internal double FontSize { get { return (double)this.GetValue(FontSizeProperty); } set { this.SetValue(FontSizeProperty, value); } }
        internal bool Bold { get { return (bool)this.GetValue(BoldProperty); } set { this.SetValue(BoldProperty, value); } }
        internal bool Italic { get { return (bool)this.GetValue(ItalicProperty); } set { this.SetValue(ItalicProperty, value); } }
        internal Underline Underline { get { return (Underline)this.GetValue(UnderlineProperty); } set { this.SetValue(UnderlineProperty, value); } }
        internal StrikeThrough StrikeThrough { get { return (StrikeThrough)this.GetValue(StrikeThroughProperty); } set { this.SetValue(StrikeThroughProperty, value); } }
        internal BaselineAlignment BaselineAlignment { get { return (BaselineAlignment)this.GetValue(BaselineAlignmentProperty); } set { this.SetValue(BaselineAlignmentProperty, value); } }
        internal HighlightColor HighlightColor { get { return (HighlightColor)this.GetValue(HighlightColorProperty); } set { this.SetValue(HighlightColorProperty, value); } }
        internal LanguageID LocaleIdASCII { get { return (LanguageID)this.GetValue(LocaleIdASCIIProperty); } set { this.SetValue(LocaleIdASCIIProperty, value); } }
        internal LanguageID LocaleIdFarEast { get { return (LanguageID)this.GetValue(LocaleIdFarEastProperty); } set { this.SetValue(LocaleIdFarEastProperty, value); } }
        internal LanguageID LidBi { get { return (LanguageID)this.GetValue(LidBiProperty); } set { this.SetValue(LidBiProperty, value); } }
        internal bool Bidi { get { return (bool)this.GetValue(BidiProperty); } set { this.SetValue(BidiProperty, value); } }
        internal BiDirectionalOverride BiDirectionalOverride { get { return (BiDirectionalOverride)this.GetValue(BiDirectionalOverrideProperty); } set { this.SetValue(BiDirectionalOverrideProperty, value); } }
        internal bool BoldBidi { get { return (bool)this.GetValue(BoldBidiProperty); } set { this.SetValue(BoldBidiProperty, value); } }
        internal bool ItalicBidi { get { return (bool)this.GetValue(ItalicBidiProperty); } set { this.SetValue(ItalicBidiProperty, value); } }
        internal FontFamily FontFamilyBidi { get { return (FontFamily)this.GetValue(FontFamilyBidiProperty); } set { this.SetValue(FontFamilyBidiProperty, value); } }
        internal double FontSizeBidi { get { return (double)this.GetValue(FontSizeBidiProperty); } set { this.SetValue(FontSizeBidiProperty, value); } }

        internal CharacterFormat Clone()
        {
            // Only local values are copied. OwnerBase is a plain property and is not carried over,
            // so the clone starts detached.
            CharacterFormat format = new CharacterFormat();
            format.CopyLocalValues(this);
            return format;
        }
    }

    /// <summary>
    /// Paragraph format. Defaults: no indents or spacing, left aligned, single (1 Multiple) line
    /// spacing, left to right, no list.
    /// </summary>
    internal class ParagraphFormat : FormatBase
    {
        internal static readonly DependencyProperty LeftIndentProperty = Register("LeftIndent", typeof(double), typeof(ParagraphFormat), 0d);
        internal static readonly DependencyProperty RightIndentProperty = Register("RightIndent", typeof(double), typeof(ParagraphFormat), 0d);
        internal static readonly DependencyProperty FirstLineIndentProperty = Register("FirstLineIndent", typeof(double), typeof(ParagraphFormat), 0d);
        internal static readonly DependencyProperty TextAlignmentProperty = Register("TextAlignment", typeof(TextAlignment), typeof(ParagraphFormat), TextAlignment.Left);
        internal static readonly DependencyProperty BeforeSpacingProperty = Register("BeforeSpacing", typeof(double), typeof(ParagraphFormat), 0d);
        internal static readonly DependencyProperty AfterSpacingProperty = Register("AfterSpacing", typeof(double), typeof(ParagraphFormat), 0d);
        /// <summary>
        /// LineSpacing and LineSpacingType are separate values; the default pair is 1 with
        /// Multiple. FlowDocumentImporting sets both together, as Exactly with the WPF line height.
        /// </summary>
        internal static readonly DependencyProperty LineSpacingProperty = Register("LineSpacing", typeof(double), typeof(ParagraphFormat), 1d);
        internal static readonly DependencyProperty LineSpacingTypeProperty = Register("LineSpacingType", typeof(LineSpacingType), typeof(ParagraphFormat), LineSpacingType.Multiple);
        internal static readonly DependencyProperty BidiProperty = Register("Bidi", typeof(bool), typeof(ParagraphFormat), false);

        /// <summary>
        /// Created together with the paragraph format and never replaced. It is not a dependency
        /// property value, so CopyLocalValues on a ParagraphFormat leaves it untouched.
        /// </summary>
        private readonly ListFormat listFormat = new ListFormat();

        internal double LeftIndent { get { return (double)this.GetValue(LeftIndentProperty); } set { this.SetValue(LeftIndentProperty, value); } }
        internal double RightIndent { get { return (double)this.GetValue(RightIndentProperty); } set { this.SetValue(RightIndentProperty, value); } }
        internal double FirstLineIndent { get { return (double)this.GetValue(FirstLineIndentProperty); } set { this.SetValue(FirstLineIndentProperty, value); } }
        internal TextAlignment TextAlignment { get { return (TextAlignment)this.GetValue(TextAlignmentProperty); } set { this.SetValue(TextAlignmentProperty, value); } }
        internal double BeforeSpacing { get { return (double)this.GetValue(BeforeSpacingProperty); } set { this.SetValue(BeforeSpacingProperty, value); } }
        internal double AfterSpacing { get { return (double)this.GetValue(AfterSpacingProperty); } set { this.SetValue(AfterSpacingProperty, value); } }
        internal double LineSpacing { get { return (double)this.GetValue(LineSpacingProperty); } set { this.SetValue(LineSpacingProperty, value); } }
        internal LineSpacingType LineSpacingType { get { return (LineSpacingType)this.GetValue(LineSpacingTypeProperty); } set { this.SetValue(LineSpacingTypeProperty, value); } }
        internal bool Bidi { get { return (bool)this.GetValue(BidiProperty); } set { this.SetValue(BidiProperty, value); } }

        /// <summary>
        /// The paragraph's list and level; its List is null when the paragraph is not in a list.
        /// </summary>
        internal ListFormat ListFormat { get { return this.listFormat; } }
    }

    /// <summary>
    /// Which list, and which of its levels, a paragraph belongs to.
    /// </summary>
    internal class ListFormat : FormatBase
    {
        /// <summary>
        /// -1 is both the default and the value the List setter writes for null, so either way
        /// means no list.
        /// </summary>
        internal static readonly DependencyProperty ListIdProperty = Register("ListId", typeof(int), typeof(ListFormat), -1);
        internal static readonly DependencyProperty ListLevelNumberProperty = Register("ListLevelNumber", typeof(int), typeof(ListFormat), 0);

        /// <summary>
        /// The list reference is a plain field, not a dependency property. CopyLocalValues
        /// therefore copies ListId and ListLevelNumber but not this reference, and clearing
        /// ListIdProperty leaves the field in place.
        /// </summary>
        private ListAdv list;

        /// <summary>
        /// Setting the list also records its id, or -1 when it is removed.
        /// </summary>
        internal ListAdv List
        {
            get { return this.list; }
            set
            {
                this.list = value;
                // A null list is stored as a local -1 rather than cleared. After removing a list,
                // HasPropertyValue(ListIdProperty) is still true.
                this.SetValue(ListIdProperty, value == null ? -1 : value.ListId);
            }
        }

        /// <summary>
        /// Zero-based. FlowDocumentImporting writes 0 for a top-level list and 1 for a list nested
        /// one deep.
        /// </summary>
        internal int ListLevelNumber { get { return (int)this.GetValue(ListLevelNumberProperty); } set { this.SetValue(ListLevelNumberProperty, value); } }
    }

    /// <summary>
    /// Section (page) format. Defaults: a 816x1056 page with 96 margins.
    /// </summary>
    internal class SectionFormat
    {
        /// <summary>
        /// Plain auto-properties with initializers rather than dependency properties. There is no
        /// set-or-unset tracking, and every new instance starts with these values.
        /// </summary>
        internal Size PageSize { get; set; } = new Size(816, 1056);
        /// <summary>
        /// The same margin applies on all four sides.
        /// </summary>
        internal Thickness PageMargin { get; set; } = new Thickness(96);
        internal double HeaderDistance { get; set; } = 48;
        internal double FooterDistance { get; set; } = 48;
        /// <summary>
        /// Both flags start false.
        /// </summary>
        internal bool DifferentFirstPage { get; set; }
        internal bool DifferentOddAndEvenPages { get; set; }
    }

    /// <summary>
    /// A format with borders and shading, which exist from the start: the table's and the cell's.
    /// </summary>
    internal abstract class BorderedFormat : FormatBase
    {
        /// <summary>
        /// Assigned only through the property setters, so the owner link is always updated along
        /// with the field.
        /// </summary>
        private Borders borders;
        private Shading shading;

        protected BorderedFormat()
        {
            // Goes through the setters, so both objects start with this format as their OwnerBase.
            // They stay non-null unless null is assigned later.
            this.Borders = new Borders();
            this.Shading = new Shading();
        }

        internal Borders Borders
        {
            get { return this.borders; }
            // Only the new object's OwnerBase is set; a replaced object keeps its old OwnerBase.
            set { this.borders = value; if (value != null) value.OwnerBase = this; }
        }

        internal Shading Shading
        {
            get { return this.shading; }
            set { this.shading = value; if (value != null) value.OwnerBase = this; }
        }
    }

    /// <summary>
    /// Table format.
    /// </summary>
    internal class TableFormat : BorderedFormat
    {
        /// <summary>
        /// These margins are the defaults for cells: CellFormat.MarginOf reads them for any side a
        /// cell has not set. Left and right default to 7.2; top and bottom default to 0.
        /// </summary>
        internal static readonly DependencyProperty LeftMarginProperty = Register("LeftMargin", typeof(double), typeof(TableFormat), 7.2);
        internal static readonly DependencyProperty RightMarginProperty = Register("RightMargin", typeof(double), typeof(TableFormat), 7.2);
        internal static readonly DependencyProperty TopMarginProperty = Register("TopMargin", typeof(double), typeof(TableFormat), 0d);
        internal static readonly DependencyProperty BottomMarginProperty = Register("BottomMargin", typeof(double), typeof(TableFormat), 0d);
        internal static readonly DependencyProperty AllowAutoFitProperty = Register("AllowAutoFit", typeof(bool), typeof(TableFormat), true);
        /// <summary>
        /// FlowDocumentImporting sets CellSpacing only when the WPF value is positive, so zero
        /// spacing stays unset.
        /// </summary>
        internal static readonly DependencyProperty CellSpacingProperty = Register("CellSpacing", typeof(double), typeof(TableFormat), 0d);
        internal static readonly DependencyProperty LeftIndentProperty = Register("LeftIndent", typeof(double), typeof(TableFormat), 0d);
        internal static readonly DependencyProperty TableAlignmentProperty = Register("TableAlignment", typeof(TableAlignment), typeof(TableFormat), TableAlignment.Left);
        /// <summary>
        /// PreferredWidth is paired with PreferredWidthType; the default is 0 with Auto.
        /// </summary>
        internal static readonly DependencyProperty PreferredWidthProperty = Register("PreferredWidth", typeof(double), typeof(TableFormat), 0d);
        internal static readonly DependencyProperty PreferredWidthTypeProperty = Register("PreferredWidthType", typeof(WidthType), typeof(TableFormat), WidthType.Auto);
        internal static readonly DependencyProperty BidiProperty = Register("Bidi", typeof(bool), typeof(TableFormat), false);

        internal double LeftMargin { get { return (double)this.GetValue(LeftMarginProperty); } set { this.SetValue(LeftMarginProperty, value); } }
        internal double RightMargin { get { return (double)this.GetValue(RightMarginProperty); } set { this.SetValue(RightMarginProperty, value); } }
        internal double TopMargin { get { return (double)this.GetValue(TopMarginProperty); } set { this.SetValue(TopMarginProperty, value); } }
        internal double BottomMargin { get { return (double)this.GetValue(BottomMarginProperty); } set { this.SetValue(BottomMarginProperty, value); } }
        internal bool AllowAutoFit { get { return (bool)this.GetValue(AllowAutoFitProperty); } set { this.SetValue(AllowAutoFitProperty, value); } }
        internal double CellSpacing { get { return (double)this.GetValue(CellSpacingProperty); } set { this.SetValue(CellSpacingProperty, value); } }
        internal double LeftIndent { get { return (double)this.GetValue(LeftIndentProperty); } set { this.SetValue(LeftIndentProperty, value); } }
        internal TableAlignment TableAlignment { get { return (TableAlignment)this.GetValue(TableAlignmentProperty); } set { this.SetValue(TableAlignmentProperty, value); } }
        internal double PreferredWidth { get { return (double)this.GetValue(PreferredWidthProperty); } set { this.SetValue(PreferredWidthProperty, value); } }
        internal WidthType PreferredWidthType { get { return (WidthType)this.GetValue(PreferredWidthTypeProperty); } set { this.SetValue(PreferredWidthTypeProperty, value); } }
        internal bool Bidi { get { return (bool)this.GetValue(BidiProperty); } set { this.SetValue(BidiProperty, value); } }
    }

    /// <summary>
    /// Row format. Defaults: auto height, may break across pages, not a header.
    /// </summary>
    internal class RowFormat : FormatBase
    {
        /// <summary>
        /// RowFormat derives from FormatBase directly, so a row has no borders or shading of its
        /// own.
        /// </summary>
        internal static readonly DependencyProperty AllowBreakAcrossPagesProperty = Register("AllowBreakAcrossPages", typeof(bool), typeof(RowFormat), true);
        internal static readonly DependencyProperty IsHeaderProperty = Register("IsHeader", typeof(bool), typeof(RowFormat), false);
        /// <summary>
        /// Height is paired with HeightType; the default is 0 with Auto.
        /// </summary>
        internal static readonly DependencyProperty HeightProperty = Register("Height", typeof(double), typeof(RowFormat), 0d);
        internal static readonly DependencyProperty HeightTypeProperty = Register("HeightType", typeof(HeightType), typeof(RowFormat), HeightType.Auto);

        internal bool AllowBreakAcrossPages { get { return (bool)this.GetValue(AllowBreakAcrossPagesProperty); } set { this.SetValue(AllowBreakAcrossPagesProperty, value); } }
        internal bool IsHeader { get { return (bool)this.GetValue(IsHeaderProperty); } set { this.SetValue(IsHeaderProperty, value); } }
        internal double Height { get { return (double)this.GetValue(HeightProperty); } set { this.SetValue(HeightProperty, value); } }
        internal HeightType HeightType { get { return (HeightType)this.GetValue(HeightTypeProperty); } set { this.SetValue(HeightTypeProperty, value); } }
    }

    /// <summary>
    /// Cell format; a margin that is not set falls back to the table's default cell margin.
    /// </summary>
    internal class CellFormat : BorderedFormat
    {
        /// <summary>
        /// The cell's own margin defaults equal the table's. They are returned only when no owning
        /// table can be reached or the cell has set a margin.
        /// </summary>
        internal static readonly DependencyProperty LeftMarginProperty = Register("LeftMargin", typeof(double), typeof(CellFormat), 7.2);
        internal static readonly DependencyProperty RightMarginProperty = Register("RightMargin", typeof(double), typeof(CellFormat), 7.2);
        internal static readonly DependencyProperty TopMarginProperty = Register("TopMargin", typeof(double), typeof(CellFormat), 0d);
        internal static readonly DependencyProperty BottomMarginProperty = Register("BottomMargin", typeof(double), typeof(CellFormat), 0d);
        /// <summary>
        /// Spans default to 1; FlowDocumentImporting writes only spans greater than 1.
        /// </summary>
        internal static readonly DependencyProperty ColumnSpanProperty = Register("ColumnSpan", typeof(int), typeof(CellFormat), 1);
        internal static readonly DependencyProperty RowSpanProperty = Register("RowSpan", typeof(int), typeof(CellFormat), 1);
        internal static readonly DependencyProperty VerticalAlignmentProperty = Register("VerticalAlignment", typeof(CellVerticalAlignment), typeof(CellFormat), CellVerticalAlignment.Top);
        internal static readonly DependencyProperty PreferredWidthTypeProperty = Register("PreferredWidthType", typeof(WidthType), typeof(CellFormat), WidthType.Auto);
        internal static readonly DependencyProperty PreferredWidthProperty = Register("PreferredWidth", typeof(double), typeof(CellFormat), 0d);
        internal static readonly DependencyProperty CellWidthProperty = Register("CellWidth", typeof(double), typeof(CellFormat), 0d);

        /// <summary>
        /// Getters go through MarginOf, while setters write a local value. Once a side is set, the
        /// table's margin no longer affects that side.
        /// </summary>
        internal double LeftMargin { get { return this.MarginOf(LeftMarginProperty, TableFormat.LeftMarginProperty); } set { this.SetValue(LeftMarginProperty, value); } }
        internal double RightMargin { get { return this.MarginOf(RightMarginProperty, TableFormat.RightMarginProperty); } set { this.SetValue(RightMarginProperty, value); } }
        internal double TopMargin { get { return this.MarginOf(TopMarginProperty, TableFormat.TopMarginProperty); } set { this.SetValue(TopMarginProperty, value); } }
        internal double BottomMargin { get { return this.MarginOf(BottomMarginProperty, TableFormat.BottomMarginProperty); } set { this.SetValue(BottomMarginProperty, value); } }
        internal int ColumnSpan { get { return (int)this.GetValue(ColumnSpanProperty); } set { this.SetValue(ColumnSpanProperty, value); } }
        internal int RowSpan { get { return (int)this.GetValue(RowSpanProperty); } set { this.SetValue(RowSpanProperty, value); } }
        internal CellVerticalAlignment VerticalAlignment { get { return (CellVerticalAlignment)this.GetValue(VerticalAlignmentProperty); } set { this.SetValue(VerticalAlignmentProperty, value); } }
        internal WidthType PreferredWidthType { get { return (WidthType)this.GetValue(PreferredWidthTypeProperty); } set { this.SetValue(PreferredWidthTypeProperty, value); } }
        internal double PreferredWidth { get { return (double)this.GetValue(PreferredWidthProperty); } set { this.SetValue(PreferredWidthProperty, value); } }

        private double MarginOf(DependencyProperty cellProperty, DependencyProperty tableProperty)
        {
            // The fallback needs OwnerBase to be a TableCellAdv. Any other owner, or none, reads
            // the cell's own value.
            TableCellAdv cell = this.OwnerBase as TableCellAdv;
            // Suppose the table's LeftMargin is 5.4. An unset cell margin returns 5.4, and a cell
            // margin set to 0 returns 0. If the table has no local value, its default of 7.2 is
            // returned.
            if (!this.HasPropertyValue(cellProperty) && cell != null && cell.OwnerTable != null)
                return (double)cell.OwnerTable.TableFormat.GetValue(tableProperty);
            return (double)this.GetValue(cellProperty);
        }
    }

    /// <summary>
    /// One border line. HasNoneStyle tells a border explicitly set to no line from one left unset.
    /// </summary>
    internal class Border : FormatBase
    {
        /// <summary>
        /// A new Border is black with LineStyle None and width 0.
        /// </summary>
        internal static readonly DependencyProperty ColorProperty = Register("Color", typeof(Color), typeof(Border), Colors.Black);
        internal static readonly DependencyProperty LineStyleProperty = Register("LineStyle", typeof(LineStyle), typeof(Border), LineStyle.None);
        internal static readonly DependencyProperty LineWidthProperty = Register("LineWidth", typeof(double), typeof(Border), 0d);
        internal static readonly DependencyProperty ShadowProperty = Register("Shadow", typeof(bool), typeof(Border), false);
        internal static readonly DependencyProperty SpaceProperty = Register("Space", typeof(double), typeof(Border), 0d);

        internal Color Color { get { return (Color)this.GetValue(ColorProperty); } set { this.SetValue(ColorProperty, value); } }
        internal LineStyle LineStyle { get { return (LineStyle)this.GetValue(LineStyleProperty); } set { this.SetValue(LineStyleProperty, value); } }
        internal double LineWidth { get { return (double)this.GetValue(LineWidthProperty); } set { this.SetValue(LineWidthProperty, value); } }

        internal bool HasNoneStyle
        {
            // A new Border reads None but returns false here. After LineStyle = None is assigned,
            // it returns true.
            get { return this.HasPropertyValue(LineStyleProperty) && this.LineStyle == LineStyle.None; }
        }

        internal Border Clone()
        {
            // Copies only local values, giving a separate object that can be changed without
            // affecting the source.
            Border border = new Border();
            border.CopyLocalValues(this);
            return border;
        }
    }

    /// <summary>
    /// The borders of a table or cell; a side with no local value has no border.
    /// </summary>
    internal class Borders : FormatBase
    {
        /// <summary>
        /// Each side defaults to null, so the getter of an unset side returns null.
        /// </summary>
        internal static readonly DependencyProperty TopProperty = Register("Top", typeof(Border), typeof(Borders), null);
        internal static readonly DependencyProperty BottomProperty = Register("Bottom", typeof(Border), typeof(Borders), null);
        internal static readonly DependencyProperty LeftProperty = Register("Left", typeof(Border), typeof(Borders), null);
        internal static readonly DependencyProperty RightProperty = Register("Right", typeof(Border), typeof(Borders), null);
        internal static readonly DependencyProperty HorizontalProperty = Register("Horizontal", typeof(Border), typeof(Borders), null);
        internal static readonly DependencyProperty VerticalProperty = Register("Vertical", typeof(Border), typeof(Borders), null);
        internal static readonly DependencyProperty DiagonalDownProperty = Register("DiagonalDown", typeof(Border), typeof(Borders), null);
        internal static readonly DependencyProperty DiagonalUpProperty = Register("DiagonalUp", typeof(Border), typeof(Borders), null);

        /// <summary>
        /// The getters return the stored Border object itself, so changing it changes the border
        /// everywhere that object is referenced.
        /// </summary>
        internal Border Top { get { return (Border)this.GetValue(TopProperty); } set { this.SetValue(TopProperty, value); } }
        internal Border Bottom { get { return (Border)this.GetValue(BottomProperty); } set { this.SetValue(BottomProperty, value); } }
        internal Border Left { get { return (Border)this.GetValue(LeftProperty); } set { this.SetValue(LeftProperty, value); } }
        internal Border Right { get { return (Border)this.GetValue(RightProperty); } set { this.SetValue(RightProperty, value); } }
        internal Border Horizontal { get { return (Border)this.GetValue(HorizontalProperty); } set { this.SetValue(HorizontalProperty, value); } }
        internal Border Vertical { get { return (Border)this.GetValue(VerticalProperty); } set { this.SetValue(VerticalProperty, value); } }
        internal Border DiagonalDown { get { return (Border)this.GetValue(DiagonalDownProperty); } set { this.SetValue(DiagonalDownProperty, value); } }
        internal Border DiagonalUp { get { return (Border)this.GetValue(DiagonalUpProperty); } set { this.SetValue(DiagonalUpProperty, value); } }

        /// <summary>
        /// The four outer and the two inner sides.
        /// </summary>
        internal static DependencyProperty[] StraightSides
        {
            // Returns a new array on every call, so callers cannot change the set of sides. The
            // two diagonals are left out.
            get { return new[] { TopProperty, BottomProperty, LeftProperty, RightProperty, HorizontalProperty, VerticalProperty }; }
        }

        /// <summary>
        /// Replaces every side with a copy of the other borders' side, so no Border is shared.
        /// </summary>
        internal void CopyFormat(Borders borders)
        {
            // A null source leaves every side as it is.
            if (borders == null)
                return;
            foreach (DependencyProperty side in new[] { TopProperty, BottomProperty, LeftProperty, RightProperty, HorizontalProperty, VerticalProperty, DiagonalDownProperty, DiagonalUpProperty })
            {
                // ReadLocalValue yields UnsetValue, not a Border, for a side the source has not
                // set, and that side is cleared here. Unlike CopyLocalValues, this makes the sides
                // match the source exactly.
                Border border = borders.ReadLocalValue(side) as Border;
                if (border != null)
                    this.SetValue(side, border.Clone());
                else
                    this.ClearValue(side);
            }
        }
    }

    /// <summary>
    /// Background shading of a table or cell. The default background is transparent white, the
    /// "no colour" value.
    /// </summary>
    internal class Shading : FormatBase
    {
        /// <summary>
        /// Both colours default to white with alpha 0. FlowDocumentImporting sets BackgroundColor
        /// only when the WPF alpha is above 0.
        /// </summary>
        internal static readonly DependencyProperty BackgroundColorProperty = Register("BackgroundColor", typeof(Color), typeof(Shading), Color.FromArgb(0, 255, 255, 255));
        internal static readonly DependencyProperty ForegroundColorProperty = Register("ForegroundColor", typeof(Color), typeof(Shading), Color.FromArgb(0, 255, 255, 255));
        /// <summary>
        /// Registered as object with a null default, so any value type can be stored.
        /// </summary>
        internal static readonly DependencyProperty TextureProperty = Register("Texture", typeof(object), typeof(Shading), null);

        internal Color BackgroundColor { get { return (Color)this.GetValue(BackgroundColorProperty); } set { this.SetValue(BackgroundColorProperty, value); } }
        internal Color ForegroundColor { get { return (Color)this.GetValue(ForegroundColorProperty); } set { this.SetValue(ForegroundColorProperty, value); } }
        internal object Texture { get { return this.GetValue(TextureProperty); } set { this.SetValue(TextureProperty, value); } }

        internal void CopyFormat(Shading shading)
        {
            // Merges the source's local values. A null source changes nothing, and values set here
            // but not on the source are kept.
            if (shading != null)
                this.CopyLocalValues(shading);
        }
    }
}
