/*
 * Keeps one kind of formatting as a dictionary keyed by small byte codes, where the kind (border,
 * character, paragraph, cell, shading, row, list, table or list level) is chosen by a type byte
 * from 1 to 9. GetPropertyType turns a DependencyProperty into the byte key for that kind, and
 * every read and write of PropertiesHash goes through that mapping, so each property has the same
 * key everywhere. IsEqual sends a comparison to the comparer for the kind, which checks every
 * mapped property through IsNotEqual and stops at the first difference. CloneItems,
 * CloneProperties and MergeProperties build new dictionaries from existing instances. Dispose
 * empties the dictionary and sets it to null, so it belongs after every other use of an instance.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Media;
using System.Windows.Controls.Primitives;


namespace SELREVEX.Win.Controls.RichTextBoxAdv
{
    /// <summary>
    /// Represents unique format used type.
    /// </summary>
    internal class UniqueFormat
    {
        #region Internal Members

        /// <summary>
        /// Specifies the format properties.
        /// </summary>
        internal Dictionary<byte, Object> PropertiesHash;

        /// <summary>
        ///  Specifies the reference count property.
        /// </summary>
        internal long ReferenceCount = 0;

        /// <summary>
        /// Specifies the unique format type.
        /// </summary>
        internal byte UniqueFormatType = 0;

        #endregion

        #region Constructor

        /// <summary>
        /// Initializes a new instance for <see cref="UniqueFormat"/> class.
        /// </summary>
        internal UniqueFormat(byte type)
        {
            // The type byte picks both the comparer used by IsEqual and the meaning of every key
            // in PropertiesHash, so it has to match the kind of properties the dictionary holds. A
            // type outside 1 to 9 leaves IsEqual always false.
            UniqueFormatType = type;
            // Starts empty, and an absent key compares the same as a stored null in IsNotEqual, so
            // a new instance matches any source that has no values for this kind.
            PropertiesHash = new Dictionary<byte, Object>();
        }

        #endregion

        #region Checking Properties Changed

        /// <summary>
        /// Determines whether the format is equal to the source.
        /// </summary>
        internal bool IsEqual(Dictionary<byte, object> source, DependencyProperty modifiedProperty, object modifiedValue)
        {
            // Stays false when UniqueFormatType is not 1 to 9 (including the default 0), so such a
            // format never counts as equal to any source.
            bool result = false;
            // Each case passes the dictionary and the pending change through unchanged; the
            // comparer checks this instance's stored values against the source with that one
            // change applied.
            switch (this.UniqueFormatType)
            {
                case 1:
                    result = IsBorderEqual(source, modifiedProperty, modifiedValue);
                    break;
                case 2:
                    result = IsCharacterFormatEqual(source, modifiedProperty, modifiedValue);
                    break;
                case 3:
                    result = IsParagraphFormatEqual(source, modifiedProperty, modifiedValue);
                    break;
                case 4:
                    result = IsCellFormatEqual(source, modifiedProperty, modifiedValue);
                    break;
                case 5:
                    result = IsShadingEqual(source, modifiedProperty, modifiedValue);
                    break;
                case 6:
                    result = IsRowFormatEqual(source, modifiedProperty, modifiedValue);
                    break;
                case 7:
                    result = IsListFormatEqual(source, modifiedProperty, modifiedValue);
                    break;
                case 8:
                    result = IsTableFormatEqual(source, modifiedProperty, modifiedValue);
                    break;
                case 9:
                    result = IsListLevelEqual(source, modifiedProperty, modifiedValue);
                    break;

            }
            return result;
        }

        /// <summary>
        /// Determines whether the current and source property values differ.
        /// </summary>
        private bool IsNotEqual(DependencyProperty property, Dictionary<byte, object> source, DependencyProperty modifiedProperty, object modifiedValue, byte uniqueFormatType)
        {
            // Defaults to null, so a key missing from PropertiesHash is handled the same as a
            // stored null value.
            object currentSource = null;
            // The kind is passed in by the caller, not read from UniqueFormatType, so the
            // comparers pass the number that matches their own property set. A property outside
            // that kind maps to key 0.
            byte propertyType = GetPropertyType(uniqueFormatType, property);
            //Gets current source.
            if (this.PropertiesHash.ContainsKey(propertyType))
                currentSource = this.PropertiesHash[propertyType];

            //Gets modified source.
            object modified = null;

            // For the property being changed, the pending value replaces whatever the source
            // dictionary holds, even when that value is null. Example: stored font size 12, source
            // holds 12, modifiedProperty is FontSize with 14; modified becomes 14, so the method
            // returns true.
            if (property == modifiedProperty)
                modified = modifiedValue;
            else if (source.ContainsKey(propertyType))
                modified = source[propertyType];

            //FontFamily is a reference type, so compare by its source.
            FontFamily modifiedFont = modified as FontFamily;
            // Two different FontFamily objects with the same Source string count as equal after
            // this step. The swap happens only when both sides are FontFamily; if just one side
            // is, the comparison below falls through to Equals on mixed types.
            FontFamily currentFont = currentSource as FontFamily;
            // When both are FontFamily, the Source strings replace the objects, so the Equals call
            // below compares family names instead of object identity.
            if (modifiedFont != null && currentFont != null)
            {
                modified = modifiedFont.Source;
                currentSource = currentFont.Source;
            }

            //Check and return whether both are not equal.
            if (currentSource != modified)
            {
                // The reference check above catches two nulls and shared instances. Boxed value
                // types such as two separately boxed 12.0 doubles are different references, so
                // Equals decides those. A single null side counts as a difference.
                if (currentSource == null || modified == null || !currentSource.Equals(modified))
                    return true;
            }
            // Reached when both sides are null, are the same reference, or are equal by Equals.
            return false;
        }

        /// <summary>
        /// Gets property type based on unique format type.
        /// </summary>
        internal static byte GetPropertyType(byte uniqueFormatType, DependencyProperty property)
        {
            // Keys are unique only within one kind: 1 means Color for a border but FontColor for
            // character format. A dictionary should therefore only ever be read with the kind that
            // filled it. An unknown kind or unmapped property gives 0, which no mapping uses as a
            // real key.
            switch (uniqueFormatType)
            {
                case 0x1:
                    return GetBorderPropertyType(property);
                case 0x2:
                    return GetCharacterFormatPropertyType(property);
                case 0x3:
                    return GetParaFormatPropertyType(property);
                case 0x4:
                    return GetCellFormatPropertyType(property);
                case 0x5:
                    return GetShadingPropertyType(property);
                case 0x6:
                    return GetRowFormatType(property);
                case 0x7:
                    return GetListFormatType(property);
                case 0x8:
                    return GetTableFormatType(property);
                case 0x9:
                    return GetListLevelType(property);
                default:
                    return 0;
            }
        }

        /// <summary>
        /// Maps the four row properties to 1 through 4 and anything else to 0. IsRowFormatEqual
        /// checks exactly these four properties, so any key added here also needs a check there.
        /// </summary>
        private static byte GetRowFormatType(DependencyProperty property)
        {

            if (property == RowFormat.AllowBreakAcrossPagesProperty)
                return 1;
            if (property == RowFormat.IsHeaderProperty)
                return 2;
            if (property == RowFormat.HeightProperty)
                return 3;
            if (property == RowFormat.HeightTypeProperty)
                return 4;
            return 0;
        }

        /// <summary>
        /// Only the list id and level number are keyed, as 1 and 2; IsListFormatEqual compares
        /// exactly these two.
        /// </summary>
        private static byte GetListFormatType(DependencyProperty property)
        {

            if (property == ListFormat.ListIdProperty)
                return 1;
            if (property == ListFormat.ListLevelNumberProperty)
                return 2;
            return 0;
        }
        /// <summary>
        /// Eleven table properties get keys 1 through 11 in a fixed order. The order does not
        /// matter, but a number must not repeat within this kind, or two properties would share one
        /// dictionary entry.
        /// </summary>
        private static byte GetTableFormatType(DependencyProperty property)
        {

            if (property == TableFormat.LeftMarginProperty)
                return 1;
            if (property == TableFormat.RightMarginProperty)
                return 2;
            if (property == TableFormat.TopMarginProperty)
                return 3;
            if (property == TableFormat.BottomMarginProperty)
                return 4;
            if (property == TableFormat.AllowAutoFitProperty)
                return 5;
            if (property == TableFormat.CellSpacingProperty)
                return 6;
            if (property == TableFormat.LeftIndentProperty)
                return 7;
            if (property == TableFormat.TableAlignmentProperty)
                return 8;
            if (property == TableFormat.PreferredWidthProperty)
                return 9;
            if (property == TableFormat.PreferredWidthTypeProperty)
                return 10;
            if (property == TableFormat.BidiProperty)
                return 11;
            return 0;
        }
        /// <summary>
        /// List level keys run from 1 to 5; an unmatched property returns 0, and CloneItems ignores
        /// 0 when deciding whether to add a new key.
        /// </summary>
        private static byte GetListLevelType(DependencyProperty property)
        {

            if (property == ListLevelAdv.ListLevelPatternProperty)
                return 1;
            if (property == ListLevelAdv.StartAtProperty)
                return 2;
            if (property == ListLevelAdv.FollowCharacterProperty)
                return 3;
            if (property == ListLevelAdv.NumberFormatProperty)
                return 4;
            if (property == ListLevelAdv.RestartLevelProperty)
                return 5;
            return 0;
        }
        /// <summary>
        /// Shading uses three keys: background 1, foreground 2, texture 3.
        /// </summary>
        private static byte GetShadingPropertyType(DependencyProperty property)
        {

            if (property == Shading.BackgroundColorProperty)
                return 1;
            if (property == Shading.ForegroundColorProperty)
                return 2;
            if (property == Shading.TextureProperty)
                return 3;
            return 0;
        }

        /// <summary>
        /// Cell format keys run from 1 to 10; the last is written as 0xa, which is 10.
        /// </summary>
        private static byte GetCellFormatPropertyType(DependencyProperty property)
        {

            if (property == CellFormat.LeftMarginProperty)
                return 1;
            if (property == CellFormat.RightMarginProperty)
                return 2;
            if (property == CellFormat.TopMarginProperty)
                return 3;
            if (property == CellFormat.BottomMarginProperty)
                return 4;
            if (property == CellFormat.ColumnSpanProperty)
                return 5;
            if (property == CellFormat.RowSpanProperty)
                return 6;
            if (property == CellFormat.VerticalAlignmentProperty)
                return 7;
            if (property == CellFormat.PreferredWidthTypeProperty)
                return 8;
            if (property == CellFormat.PreferredWidthProperty)
                return 9;
            // 0xa is the number 10, one past PreferredWidth at 9.
            if (property == CellFormat.CellWidthProperty)
                return 0xa;
            return 0;
        }

        /// <summary>
        /// Five border properties map to 1 through 5. Comparisons and clones of kind 1 look up
        /// values through these numbers.
        /// </summary>
        private static byte GetBorderPropertyType(DependencyProperty property)
        {
            if (property == Border.ColorProperty)
                return 1;
            if (property == Border.LineStyleProperty)
                return 2;
            if (property == Border.LineWidthProperty)
                return 3;
            if (property == Border.ShadowProperty)
                return 4;
            if (property == Border.SpaceProperty)
                return 5;
            return 0;
        }

        /// <summary>
        /// Character format has the largest set, keys 1 through 18, including separate bidi
        /// variants of bold, italic, font family and font size, each with its own key.
        /// </summary>
        private static byte GetCharacterFormatPropertyType(DependencyProperty property)
        {
            if (property == CharacterFormat.FontColorProperty)
                return 1;
            if (property == CharacterFormat.FontFamilyProperty)
                return 2;
            if (property == CharacterFormat.FontSizeProperty)
                return 3;
            if (property == CharacterFormat.BoldProperty)
                return 4;
            if (property == CharacterFormat.ItalicProperty)
                return 5;
            if (property == CharacterFormat.UnderlineProperty)
                return 6;
            if (property == CharacterFormat.StrikeThroughProperty)
                return 7;
            if (property == CharacterFormat.BaselineAlignmentProperty)
                return 8;
            if (property == CharacterFormat.HighlightColorProperty)
                return 9;
            if (property == CharacterFormat.LocaleIdASCIIProperty)
                return 10;
            if (property == CharacterFormat.LocaleIdFarEastProperty)
                return 11;
            if (property == CharacterFormat.LidBiProperty)
                return 12;
            if (property == CharacterFormat.BidiProperty)
                return 13;
            if (property == CharacterFormat.BiDirectionalOverrideProperty)
                return 14;
            if (property == CharacterFormat.BoldBidiProperty)
                return 15;
            if (property == CharacterFormat.ItalicBidiProperty)
                return 16;
            if (property == CharacterFormat.FontFamilyBidiProperty)
                return 17;
            if (property == CharacterFormat.FontSizeBidiProperty)
                return 18;
            return 0;
        }

        /// <summary>
        /// Paragraph keys run from 1 to 9, with Bidi written as 0x9.
        /// </summary>
        private static byte GetParaFormatPropertyType(System.Windows.DependencyProperty property)
        {
            if (property == ParagraphFormat.LeftIndentProperty)
                return 1;
            if (property == ParagraphFormat.RightIndentProperty)
                return 2;
            if (property == ParagraphFormat.FirstLineIndentProperty)
                return 3;
            if (property == ParagraphFormat.TextAlignmentProperty)
                return 4;
            if (property == ParagraphFormat.BeforeSpacingProperty)
                return 5;
            if (property == ParagraphFormat.AfterSpacingProperty)
                return 6;
            if (property == ParagraphFormat.LineSpacingProperty)
                return 7;
            if (property == ParagraphFormat.LineSpacingTypeProperty)
                return 8;
            if (property == ParagraphFormat.BidiProperty)
                return 0x9;
            return 0;
        }

        /// <summary>
        /// Compares all five border properties under kind 1 and returns false at the first one
        /// whose stored value differs from the source with the pending change applied.
        /// </summary>
        internal bool IsBorderEqual(Dictionary<byte, object> source, DependencyProperty modifiedProperty, object modifiedValue)
        {
            if (this.IsNotEqual(Border.ColorProperty, source, modifiedProperty, modifiedValue, 1))
                return false;
            if (this.IsNotEqual(Border.LineStyleProperty, source, modifiedProperty, modifiedValue, 1))
                return false;
            if (this.IsNotEqual(Border.LineWidthProperty, source, modifiedProperty, modifiedValue, 1))
                return false;
            if (this.IsNotEqual(Border.ShadowProperty, source, modifiedProperty, modifiedValue, 1))
                return false;
            if (this.IsNotEqual(Border.SpaceProperty, source, modifiedProperty, modifiedValue, 1))
                return false;
            return true;
        }

        /// <summary>
        /// Walks all 18 character properties under kind 2. Font family values are compared by their
        /// Source names inside IsNotEqual. Keys in source that are not mapped for this kind are
        /// never looked at.
        /// </summary>
        internal bool IsCharacterFormatEqual(Dictionary<byte, object> source, DependencyProperty modifiedProperty, object modifiedValue)
        {
            if (this.IsNotEqual(CharacterFormat.FontColorProperty, source, modifiedProperty, modifiedValue, 2))
                return false;

            if (this.IsNotEqual(CharacterFormat.FontFamilyProperty, source, modifiedProperty, modifiedValue, 2))
                return false;

            if (this.IsNotEqual(CharacterFormat.FontSizeProperty, source, modifiedProperty, modifiedValue, 2))
                return false;
            if (this.IsNotEqual(CharacterFormat.BoldProperty, source, modifiedProperty, modifiedValue, 2))
                return false;
            if (this.IsNotEqual(CharacterFormat.ItalicProperty, source, modifiedProperty, modifiedValue, 2))
                return false;
            if (this.IsNotEqual(CharacterFormat.UnderlineProperty, source, modifiedProperty, modifiedValue, 2))
                return false;
            if (this.IsNotEqual(CharacterFormat.StrikeThroughProperty, source, modifiedProperty, modifiedValue, 2))
                return false;
            if (this.IsNotEqual(CharacterFormat.BaselineAlignmentProperty, source, modifiedProperty, modifiedValue, 2))
                return false;
            if (this.IsNotEqual(CharacterFormat.HighlightColorProperty, source, modifiedProperty, modifiedValue, 2))
                return false;
            if (this.IsNotEqual(CharacterFormat.LocaleIdASCIIProperty, source, modifiedProperty, modifiedValue, 2))
                return false;
            if (this.IsNotEqual(CharacterFormat.LocaleIdFarEastProperty, source, modifiedProperty, modifiedValue, 2))
                return false;
            if (this.IsNotEqual(CharacterFormat.LidBiProperty, source, modifiedProperty, modifiedValue, 2))
                return false;
            if (this.IsNotEqual(CharacterFormat.BidiProperty, source, modifiedProperty, modifiedValue, 2))
                return false;
            if (this.IsNotEqual(CharacterFormat.BiDirectionalOverrideProperty, source, modifiedProperty, modifiedValue, 2))
                return false;
            if (this.IsNotEqual(CharacterFormat.BoldBidiProperty, source, modifiedProperty, modifiedValue, 2))
                return false;
            if (this.IsNotEqual(CharacterFormat.ItalicBidiProperty, source, modifiedProperty, modifiedValue, 2))
                return false;
            if (this.IsNotEqual(CharacterFormat.FontFamilyBidiProperty, source, modifiedProperty, modifiedValue, 2))
                return false;
            if (this.IsNotEqual(CharacterFormat.FontSizeBidiProperty, source, modifiedProperty, modifiedValue, 2))
                return false;
            return true;
        }

        /// <summary>
        /// Checks the nine paragraph properties under kind 3; every one must match for true.
        /// </summary>
        internal bool IsParagraphFormatEqual(Dictionary<byte, object> source, DependencyProperty modifiedProperty, object modifiedValue)
        {
            if (this.IsNotEqual(ParagraphFormat.LeftIndentProperty, source, modifiedProperty, modifiedValue, 3))
                return false;

            if (this.IsNotEqual(ParagraphFormat.RightIndentProperty, source, modifiedProperty, modifiedValue, 3))
                return false;

            if (this.IsNotEqual(ParagraphFormat.FirstLineIndentProperty, source, modifiedProperty, modifiedValue, 3))
                return false;
            if (this.IsNotEqual(ParagraphFormat.TextAlignmentProperty, source, modifiedProperty, modifiedValue, 3))
                return false;
            if (this.IsNotEqual(ParagraphFormat.BeforeSpacingProperty, source, modifiedProperty, modifiedValue, 3))
                return false;
            if (this.IsNotEqual(ParagraphFormat.AfterSpacingProperty, source, modifiedProperty, modifiedValue, 3))
                return false;
            if (this.IsNotEqual(ParagraphFormat.LineSpacingProperty, source, modifiedProperty, modifiedValue, 3))
                return false;
            if (this.IsNotEqual(ParagraphFormat.LineSpacingTypeProperty, source, modifiedProperty, modifiedValue, 3))
                return false;
            if (this.IsNotEqual(ParagraphFormat.BidiProperty, source, modifiedProperty, modifiedValue, 3))
                return false;
            return true;
        }

        /// <summary>
        /// Checks the ten cell properties under kind 4, in the same order as their key numbers.
        /// </summary>
        internal bool IsCellFormatEqual(Dictionary<byte, object> source, DependencyProperty modifiedProperty, object modifiedValue)
        {
            if (this.IsNotEqual(CellFormat.LeftMarginProperty, source, modifiedProperty, modifiedValue, 4))
                return false;

            if (this.IsNotEqual(CellFormat.RightMarginProperty, source, modifiedProperty, modifiedValue, 4))
                return false;

            if (this.IsNotEqual(CellFormat.TopMarginProperty, source, modifiedProperty, modifiedValue, 4))
                return false;
            if (this.IsNotEqual(CellFormat.BottomMarginProperty, source, modifiedProperty, modifiedValue, 4))
                return false;
            if (this.IsNotEqual(CellFormat.ColumnSpanProperty, source, modifiedProperty, modifiedValue, 4))
                return false;
            if (this.IsNotEqual(CellFormat.RowSpanProperty, source, modifiedProperty, modifiedValue, 4))
                return false;
            if (this.IsNotEqual(CellFormat.VerticalAlignmentProperty, source, modifiedProperty, modifiedValue, 4))
                return false;
            if (this.IsNotEqual(CellFormat.PreferredWidthTypeProperty, source, modifiedProperty, modifiedValue, 4))
                return false;
            if (this.IsNotEqual(CellFormat.PreferredWidthProperty, source, modifiedProperty, modifiedValue, 4))
                return false;
            if (this.IsNotEqual(CellFormat.CellWidthProperty, source, modifiedProperty, modifiedValue, 4))
                return false;
            return true;
        }

        /// <summary>
        /// Shading needs all three of its values to match under kind 5.
        /// </summary>
        internal bool IsShadingEqual(Dictionary<byte, object> source, DependencyProperty modifiedProperty, object modifiedValue)
        {
            if (this.IsNotEqual(Shading.BackgroundColorProperty, source, modifiedProperty, modifiedValue, 5))
                return false;

            if (this.IsNotEqual(Shading.ForegroundColorProperty, source, modifiedProperty, modifiedValue, 5))
                return false;

            if (this.IsNotEqual(Shading.TextureProperty, source, modifiedProperty, modifiedValue, 5))
                return false;
            return true;
        }
        /// <summary>
        /// Row format equality under kind 6 covers the four mapped row properties.
        /// </summary>
        internal bool IsRowFormatEqual(Dictionary<byte, object> source, DependencyProperty modifiedProperty, object modifiedValue)
        {
            if (this.IsNotEqual(RowFormat.AllowBreakAcrossPagesProperty, source, modifiedProperty, modifiedValue, 6))
                return false;
            if (this.IsNotEqual(RowFormat.IsHeaderProperty, source, modifiedProperty, modifiedValue, 6))
                return false;
            if (this.IsNotEqual(RowFormat.HeightProperty, source, modifiedProperty, modifiedValue, 6))
                return false;
            if (this.IsNotEqual(RowFormat.HeightTypeProperty, source, modifiedProperty, modifiedValue, 6))
                return false;
            return true;
        }
        /// <summary>
        /// List format equality under kind 7 needs both the list id and the level number to match.
        /// </summary>
        internal bool IsListFormatEqual(Dictionary<byte, object> source, DependencyProperty modifiedProperty, object modifiedValue)
        {
            if (this.IsNotEqual(ListFormat.ListIdProperty, source, modifiedProperty, modifiedValue, 7))
                return false;
            if (this.IsNotEqual(ListFormat.ListLevelNumberProperty, source, modifiedProperty, modifiedValue, 7))
                return false;
            return true;
        }
        /// <summary>
        /// Table equality under kind 8 checks all eleven mapped table properties.
        /// </summary>
        internal bool IsTableFormatEqual(Dictionary<byte, object> source, DependencyProperty modifiedProperty, object modifiedValue)
        {
            if (this.IsNotEqual(TableFormat.LeftMarginProperty, source, modifiedProperty, modifiedValue, 8))
                return false;
            if (this.IsNotEqual(TableFormat.RightMarginProperty, source, modifiedProperty, modifiedValue, 8))
                return false;
            if (this.IsNotEqual(TableFormat.TopMarginProperty, source, modifiedProperty, modifiedValue, 8))
                return false;
            if (this.IsNotEqual(TableFormat.BottomMarginProperty, source, modifiedProperty, modifiedValue, 8))
                return false;
            if (this.IsNotEqual(TableFormat.AllowAutoFitProperty, source, modifiedProperty, modifiedValue, 8))
                return false;
            if (this.IsNotEqual(TableFormat.CellSpacingProperty, source, modifiedProperty, modifiedValue, 8))
                return false;
            if (this.IsNotEqual(TableFormat.LeftIndentProperty, source, modifiedProperty, modifiedValue, 8))
                return false;
            if (this.IsNotEqual(TableFormat.TableAlignmentProperty, source, modifiedProperty, modifiedValue, 8))
                return false;
            if (this.IsNotEqual(TableFormat.PreferredWidthProperty, source, modifiedProperty, modifiedValue, 8))
                return false;
            if (this.IsNotEqual(TableFormat.PreferredWidthTypeProperty, source, modifiedProperty, modifiedValue, 8))
                return false;
            if (this.IsNotEqual(TableFormat.BidiProperty, source, modifiedProperty, modifiedValue, 8))
                return false;
            return true;
        }
        /// <summary>
        /// List level equality under kind 9 checks the five mapped properties.
        /// </summary>
        internal bool IsListLevelEqual(Dictionary<byte, object> source, DependencyProperty modifiedProperty, object modifiedValue)
        {
            if (this.IsNotEqual(ListLevelAdv.ListLevelPatternProperty, source, modifiedProperty, modifiedValue, 9))
                return false;
            if (this.IsNotEqual(ListLevelAdv.StartAtProperty, source, modifiedProperty, modifiedValue, 9))
                return false;
            if (this.IsNotEqual(ListLevelAdv.FollowCharacterProperty, source, modifiedProperty, modifiedValue, 9))
                return false;
            if (this.IsNotEqual(ListLevelAdv.NumberFormatProperty, source, modifiedProperty, modifiedValue, 9))
                return false;
            if (this.IsNotEqual(ListLevelAdv.RestartLevelProperty, source, modifiedProperty, modifiedValue, 9))
                return false;
            return true;
        }
        #endregion

        #region Clone unique format

        /// <summary>
        /// Clone properties from another unique format with similar type.
        /// </summary>
        internal void CloneItems(UniqueFormat format, DependencyProperty property, object value, byte uniqueFormatType)
        {
            // Resolves the key of the property being changed for the given kind. If the property
            // does not belong to that kind, type is 0 and the loop below copies the source entries
            // unchanged.
            byte type = UniqueFormat.GetPropertyType(uniqueFormatType, property);

            // Adds rather than sets, so this instance's dictionary must not already hold any of
            // the copied keys, or Add throws ArgumentException. In practice it is meant for a
            // freshly constructed, empty instance.
            foreach (KeyValuePair<byte, object> item in format.PropertiesHash)
            {
                // The changed property takes the new value and every other entry keeps its value
                // from format. Example: format holds {3: 12.0, 4: true} and FontSize (key 3)
                // changes to 14; the result is {3: 14, 4: true}.
                if (item.Key == type)
                    this.PropertiesHash.Add(type, value);
                else
                    this.PropertiesHash.Add(item.Key, item.Value);
            }
            //Adds the complete item when it start being changed/modified.
            if (type != 0 && !format.PropertiesHash.ContainsKey(type))
                this.PropertiesHash.Add(type, value);

        }

        /// <summary>
        /// Clone properties from current unique format.
        /// </summary>
        internal Dictionary<byte, Object> CloneProperties()
        {
            // Builds a new dictionary, but the values are the same object references as in
            // PropertiesHash. A disposed instance, with a null dictionary, returns an empty one.
            Dictionary<byte, Object> properties = new Dictionary<byte, object>();
            if (this.PropertiesHash != null)
            {
                foreach (byte key in this.PropertiesHash.Keys)
                {
                    // Copies key by key through the indexer; each key comes from the dictionary
                    // being enumerated, so the lookup always finds it.
                    properties.Add(key, this.PropertiesHash[key]);
                }
            }
            return properties;
        }

        /// <summary>
        /// Merge or Clones the properties.
        /// </summary>
        /// <param name="format">Merged properties.</param>
        /// <returns>Combined property</returns>
        internal Dictionary<byte, Object> MergeProperties(UniqueFormat format)
        {
            // The argument's values form the base and take priority. This instance only fills in
            // keys the argument lacks. Example: format {1: Red}, this {1: Blue, 3: 12} gives {1:
            // Red, 3: 12}.
            Dictionary<byte, Object> properties = format.CloneProperties();
            // A disposed instance adds nothing, so the result is just a copy of the argument's
            // entries.
            if (this.PropertiesHash != null)
            {
                foreach (byte key in this.PropertiesHash.Keys)
                {
                    // The check keeps Add from throwing on a key that came from the argument, and
                    // it is also what lets the argument's value win.
                    if (!properties.ContainsKey(key))
                        properties.Add(key, this.PropertiesHash[key]);
                }
            }
            return properties;
        }
        #endregion

        #region Dispose
        internal void Dispose()
        {
            // Clearing first empties the dictionary for any other holder of the same reference,
            // not just this field. IsEqual and CloneItems read PropertiesHash without a null
            // check, so neither should run on this instance once this completes.
            if (this.PropertiesHash != null)
                this.PropertiesHash.Clear();
            this.PropertiesHash = null;
        }
        #endregion
    }
}
