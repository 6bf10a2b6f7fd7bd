/*
 * Mirrors the paragraph formatting of the current selection as bindable properties and writes user
 * changes back to the selection. Each setter stores the value and calls NotifyPropertyChanged.
 * That method raises PropertyChanged and, unless the selection is only retrieving formatting,
 * forwards the new value to the matching selection handler. CopyFormat, CombineFormat and
 * CopyToFormat move values between this object and ParagraphFormat instances. CombineFormat swaps
 * any value that differs between paragraphs for a sentinel (NaN, -1, 0 or null), and CopyToFormat
 * skips those sentinels. GetList and SetList hand out a detached copy of the current list and
 * apply an edited or new list back to the document.
 */
using System;
using System.ComponentModel;
using System.Windows;

namespace SELREVEX.Win.Controls.RichTextBoxAdv
{
    public class SelectionParagraphFormat : INotifyPropertyChanged
    {
        /// <summary>
        /// Starts at -1, the same value ClearFormat and CombineFormat use when no single list level
        /// applies.
        /// </summary>
        private int listLevelNumber = -1;
        SelectionAdv selection;
        double leftIndent;
        double rightIndent;
        double beforeSpacing;
        double afterSpacing;
        TextAlignment? textAlignment;
        double firstLineIndent;
        double lineSpacing;
        LineSpacingType? lineSpacingType;
        /// <summary>
        /// Assigned directly by CopyFormat, CombineFormat and ClearFormat, so changing it never
        /// raises a notification by itself; it is only read when ListLevelNumber changes and by
        /// GetList and SetList.
        /// </summary>
        internal ListAdv list;
        bool? bidi;

        public double LeftIndent
        {
            get
            {
                return leftIndent;
            }
            set
            {
                // Assigning the stored value again is ignored, so nothing is re-applied to the
                // selection. Because NaN never equals itself, assigning NaN over NaN still
                // notifies.
                if (value == leftIndent)
                {
                    return;
                }
                leftIndent = value;
                NotifyPropertyChanged("LeftIndent");
            }
        }
        public double RightIndent
        {
            get
            {
                return rightIndent;
            }
            set
            {
                if (value == rightIndent)
                {
                    return;
                }
                rightIndent = value;
                NotifyPropertyChanged("RightIndent");
            }
        }
        public double FirstLineIndent
        {
            get
            {
                return firstLineIndent;
            }
            set
            {
                if (value == firstLineIndent)
                {
                    return;
                }
                firstLineIndent = value;
                NotifyPropertyChanged("FirstLineIndent");
            }
        }
        public TextAlignment? TextAlignment
        {
            get
            {
                return textAlignment;
            }
            set
            {
                if (value == textAlignment)
                {
                    return;
                }
                textAlignment = value;
                NotifyPropertyChanged("TextAlignment");
            }
        }
        public double AfterSpacing
        {
            get
            {
                return afterSpacing;
            }
            set
            {
                if (value == afterSpacing)
                {
                    return;
                }
                afterSpacing = value;
                NotifyPropertyChanged("AfterSpacing");
            }
        }
        public double BeforeSpacing
        {
            get
            {
                return beforeSpacing;
            }
            set
            {
                if (value == beforeSpacing)
                {
                    return;
                }
                beforeSpacing = value;
                NotifyPropertyChanged("BeforeSpacing");
            }
        }
        public double LineSpacing
        {
            get
            {
                return lineSpacing;
            }
            set
            {
                if (value == lineSpacing)
                {
                    return;
                }
                lineSpacing = value;
                NotifyPropertyChanged("LineSpacing");
            }
        }
        public LineSpacingType? LineSpacingType
        {
            get
            {
                return lineSpacingType;
            }
            set
            {
                if (value == lineSpacingType)
                {
                    return;
                }
                lineSpacingType = value;
                NotifyPropertyChanged("LineSpacingType");
            }
        }
        /// <summary>
        /// Changing this re-applies the list held in the list field at the new level, as long as
        /// that field is not null.
        /// </summary>
        public int ListLevelNumber
        {
            get
            {
                return listLevelNumber;
            }
            set
            {
                if (value == listLevelNumber)
                {
                    return;
                }
                listLevelNumber = value;
                NotifyPropertyChanged("ListLevelNumber");
            }
        }
        public bool? Bidi
        {
            get
            {
                return bidi;
            }
            set
            {
                if (value == bidi)
                {
                    return;
                }
                bidi = value;
                NotifyPropertyChanged("Bidi");
            }
        }

        /// <summary>
        /// The selection may be null, and Dispose sets it to null. In that case setters only raise
        /// PropertyChanged and nothing is forwarded.
        /// </summary>
        internal SelectionParagraphFormat(SelectionAdv selection)
        {
            this.selection = selection;
        }

        public event PropertyChangedEventHandler PropertyChanged;
        /// <summary>
        /// Raises PropertyChanged first, then pushes the changed value to the selection through the
        /// matching On* handler.
        /// </summary>
        void NotifyPropertyChanged(string propertyName)
        {
            if (selection != null)
            {
                // While the selection is cleared, the owner control is read-only, no document is
                // loaded, or content is being pasted, changes are dropped without any event. The
                // exception is when IsRetrieveFormatting is set.
                if (selection.IsCleared || selection.OwnerControl.IsReadOnlyMode || !selection.OwnerControl.IsDocumentLoaded || selection.OwnerControl.IsPastingContent)
                {
                    if (!selection.IsRetrieveFormatting)
                        return;
                }
            }
            if (PropertyChanged != null)
                PropertyChanged(this, new PropertyChangedEventArgs(propertyName));
            // While IsRetrieveFormatting is true, listeners are still notified but nothing is
            // written back, so loading values from the document does not re-apply them to it.
            if (this.selection != null && this.selection.Start != null && !selection.IsRetrieveFormatting)
            {
                switch (propertyName)
                {
                    case "LeftIndent":
                        // Only values in [-1056, 1056) are applied. For example, 1056 is stored
                        // and announced but never reaches OnLeftIndent. NaN also fails both
                        // comparisons and is not applied.
                        if (leftIndent >= -1056 && leftIndent < 1056)
                            selection.OnLeftIndent(leftIndent);
                        break;
                    case "RightIndent":
                        if (rightIndent >= -1056 && rightIndent < 1056)
                            selection.OnRightIndent(rightIndent);
                        break;
                    case "FirstLineIndent":
                        if (firstLineIndent >= -1056 && firstLineIndent < 1056)
                            selection.OnFirstLineIndent(firstLineIndent);
                        break;
                    case "BeforeSpacing":
                        // Spacing and line spacing are forwarded with no range check here;
                        // ValidateSpacing and ValidateLineSpacing are separate and not called on
                        // this path.
                        selection.OnBeforeSpacing(beforeSpacing);
                        break;
                    case "AfterSpacing":
                        selection.OnAfterSpacing(afterSpacing);
                        break;
                    case "TextAlignment":
                        // A null alignment means the paragraphs disagree, so there is nothing to
                        // apply.
                        if (textAlignment != null)
                            selection.OnTextAlignment((TextAlignment)textAlignment);
                        break;
                    case "LineSpacing":
                        selection.OnLineSpacing(lineSpacing);
                        break;
                    case "LineSpacingType":
                        if (lineSpacingType != null)
                            selection.OnLineSpacingType((LineSpacingType)lineSpacingType);
                        break;
                    case "ListLevelNumber":
                        if (list != null)
                            selection.OnApplyList(list, listLevelNumber);
                        break;
                    case "Bidi":
                        if (bidi != null)
                            selection.OnParagraphBidi((bool)bidi);
                        break;

                }
            }
        }

        /// <summary>
        /// Returns an error message for a value outside the range allowed by the current
        /// LineSpacingType, or null if the value is acceptable or the type is null. For example,
        /// Multiple with 0.05 fails because it is below 0.06, while AtLeast with 1.0 passes.
        /// </summary>
        internal string ValidateLineSpacing(double value)
        {
            if (LineSpacingType != null)
            {
                switch (LineSpacingType)
                {
                    case Controls.RichTextBoxAdv.LineSpacingType.AtLeast:
                        if (value < 0.9 || value > 2112)
                            return "The measurement must be between 0.9px to 2112px";
                        break;
                    case Controls.RichTextBoxAdv.LineSpacingType.Exactly:
                        if (value < 0.9 || value > 2112)
                            return "The measurement must be between 0.9px to 2112px";
                        break;
                    case Controls.RichTextBoxAdv.LineSpacingType.Multiple:
                        if (value < 0.06 || value > 132)
                            return "The measurement must be between 0.06 to 132";
                        break;
                }
            }
            return null;
        }

        /// <summary>
        /// Accepts 0 through 2112 inclusive and returns null. Anything outside that range returns
        /// the message.
        /// </summary>
        internal string ValidateSpacing(double value)
        {
            if (value < 0 || value > 2112)
                return "The measurement must be between 0px to 2112px.";
            return null;
        }
        /// <summary>
        /// Each property assignment goes through its setter and can therefore notify and forward.
        /// The list fields are set directly, so loading a list does not trigger OnApplyList.
        /// </summary>
        internal void CopyFormat(ParagraphFormat format)
        {
            this.LeftIndent = format.LeftIndent;
            this.RightIndent = format.RightIndent;
            this.FirstLineIndent = format.FirstLineIndent;
            this.AfterSpacing = format.AfterSpacing;
            this.BeforeSpacing = format.BeforeSpacing;
            this.LineSpacing = format.LineSpacing;
            this.LineSpacingType = format.LineSpacingType;
            this.Bidi = format.Bidi;
            this.TextAlignment = format.TextAlignment;
            if (format.ListFormat != null && format.ListFormat.List != null)
            {
                this.list = format.ListFormat.List;
                this.listLevelNumber = format.ListFormat.ListLevelNumber;
            }
            else
            {
                // With no list, the level is reset to 0, not the -1 that ClearFormat uses.
                this.list = null;
                this.listLevelNumber = 0;
            }
        }

        /// <summary>
        /// Folds one more paragraph into the values already collected. Any property that differs is
        /// replaced by a marker meaning "mixed": NaN for indents, 0 for LineSpacing, -1 for
        /// spacings, null for the nullable values. For example, BeforeSpacing 6 merged with 12
        /// becomes -1.
        /// </summary>
        internal void CombineFormat(ParagraphFormat format)
        {
            if (LeftIndent != double.NaN && LeftIndent != format.LeftIndent)
                LeftIndent = double.NaN;
            if (RightIndent != double.NaN && RightIndent != format.RightIndent)
                RightIndent = double.NaN;
            if (FirstLineIndent != double.NaN && FirstLineIndent != format.FirstLineIndent)
                FirstLineIndent = double.NaN;
            if (LineSpacing != 0 && LineSpacing != format.LineSpacing)
                LineSpacing = 0;
            if (BeforeSpacing != -1 && BeforeSpacing != format.BeforeSpacing)
                BeforeSpacing = -1;
            if (AfterSpacing != -1 && AfterSpacing != format.AfterSpacing)
                AfterSpacing = -1;
            if (this.LineSpacingType != null && this.LineSpacingType != format.LineSpacingType)
                this.LineSpacingType = null;
            if (this.Bidi != null && this.Bidi != format.Bidi)
                this.Bidi = null;

            // A null Bidi means the paragraphs are mixed or undetermined, and alignment is then
            // merged more loosely. A Left/Right disagreement keeps the current value instead of
            // clearing it.
            if (this.Bidi == null)
            {
                // When the alignments agree, or no alignment is held yet, the start paragraph's
                // Bidi is compared with the incoming one. If it differs, the alignment is cleared.
                // This path reads selection.Start.Paragraph, so it needs a selection with a start
                // position.
                if (TextAlignment != null && TextAlignment != format.TextAlignment)
                {
                    if(TextAlignment == System.Windows.TextAlignment.Left && format.TextAlignment == System.Windows.TextAlignment.Right)
                    {
                    }
                    else if (TextAlignment == System.Windows.TextAlignment.Right && format.TextAlignment == System.Windows.TextAlignment.Left)
                    {
                    }
                    else
                        this.TextAlignment = null;

                }
                else if (selection.Start.Paragraph.Bidi == format.Bidi)
                {
                    // Only a shared Left or Right alignment survives this branch; every other case
                    // becomes null.
                    if(TextAlignment == format.TextAlignment)
                    {
                        if (TextAlignment == System.Windows.TextAlignment.Left)
                        {
                        }
                        else if (TextAlignment == System.Windows.TextAlignment.Right)
                        {
                        }
                        else
                            this.TextAlignment = null;
                    }
                    else
                        this.TextAlignment = null;

                }
                else
                    TextAlignment = null;
            }
            else
            {
                // When Bidi is known, any alignment difference makes the alignment mixed.
                if (TextAlignment != null && TextAlignment != format.TextAlignment)
                    this.TextAlignment = null;

            }


            // A level mismatch sets ListLevelNumber to -1 through its setter, which raises a
            // notification. The list field itself is cleared just below.
            if (ListLevelNumber >= 0 && list != null)
            {
                if (format.ListFormat == null || format.ListFormat.ListLevelNumber != ListLevelNumber)
                    ListLevelNumber = -1;
            }
            // The list is dropped when the incoming paragraph has no list or a different one. A
            // list that is already null stays null.
            if (format.ListFormat == null || format.ListFormat.List == null || (list != null && list != format.ListFormat.List))
                list = null;
        }
        /// <summary>
        /// Copies every property through its setter, so each change can notify and forward. The
        /// list field is not copied, only the level number.
        /// </summary>
        internal void CloneFormat(SelectionParagraphFormat selectionParagraphFormat)
        {
            this.LeftIndent = selectionParagraphFormat.LeftIndent;
            this.RightIndent = selectionParagraphFormat.RightIndent;
            this.FirstLineIndent = selectionParagraphFormat.FirstLineIndent;
            this.AfterSpacing = selectionParagraphFormat.AfterSpacing;
            this.BeforeSpacing = selectionParagraphFormat.BeforeSpacing;
            this.LineSpacing = selectionParagraphFormat.LineSpacing;
            this.LineSpacingType = selectionParagraphFormat.LineSpacingType;
            this.Bidi = selectionParagraphFormat.Bidi;
            this.TextAlignment = selectionParagraphFormat.TextAlignment;
            this.ListLevelNumber = selectionParagraphFormat.ListLevelNumber;
        }

        /// <summary>
        /// Uses Equals, which treats NaN as equal to NaN, so two formats carrying the same mixed
        /// markers compare equal. List and level are not compared.
        /// </summary>
        internal bool IsEqualFormat(SelectionParagraphFormat format)
        {
            if (this.LeftIndent.Equals(format.LeftIndent) &&
                this.RightIndent.Equals(format.RightIndent) &&
                this.FirstLineIndent.Equals(format.FirstLineIndent) &&
                this.AfterSpacing.Equals(format.AfterSpacing) &&
                this.BeforeSpacing.Equals(format.BeforeSpacing) &&
                this.LineSpacing.Equals(format.LineSpacing) &&
                this.LineSpacingType.Equals(format.LineSpacingType) &&
                this.TextAlignment.Equals(format.TextAlignment) && this.Bidi.Equals(format.Bidi))
                return true;
            else
                return false;
        }

        /// <summary>
        /// Writes only values that are not mixed markers, leaving the target's own value otherwise.
        /// For example, after CombineFormat set AfterSpacing to -1, the target keeps its
        /// AfterSpacing.
        /// </summary>
        internal void CopyToFormat(ParagraphFormat format)
        {
            if (!double.IsNaN(LeftIndent))
                format.LeftIndent = LeftIndent;
            if (!double.IsNaN(RightIndent))
                format.RightIndent = RightIndent;
            if (!double.IsNaN(FirstLineIndent))
                format.FirstLineIndent = FirstLineIndent;
            if (AfterSpacing >= 0)
                format.AfterSpacing = AfterSpacing;
            if (BeforeSpacing >= 0)
                format.BeforeSpacing = BeforeSpacing;
            if (this.LineSpacingType != null)
                format.LineSpacingType = (LineSpacingType)this.LineSpacingType;
            // LineSpacing 0 is the mixed marker, so only positive values are copied.
            if (LineSpacing > 0)
                format.LineSpacing = LineSpacing;
            if (Bidi != null)
                format.Bidi = (bool)Bidi;
            if (TextAlignment != null)
                format.TextAlignment = (TextAlignment)TextAlignment;
        }
        /// <summary>
        /// Returns null without a list. Otherwise it builds a new ListAdv whose levels and level
        /// overrides are clones, so editing it leaves the document untouched until SetList is
        /// called.
        /// </summary>
        public ListAdv GetList()
        {
            if (this.list == null)
                return null;
            ListAdv list = new ListAdv(null);//Create a new listAdv with new List Id to avoid incorrect listformat in before copy
            AbstractListAdv abstractList = new AbstractListAdv(null);
            if (this.list.AbstractList != null)
            {
                for (int index = 0; index < this.list.AbstractList.Levels.Count; index++)
                {
                    ListLevelAdv listLevel = this.list.AbstractList.Levels[index].Clone();
                    abstractList.Levels.Add(listLevel);
                    this.list.AbstractList.Levels[index].UpdateUniqueList();
                }
            }
            else
                abstractList.AddListLevel();
            if (this.list.LevelOverrides != null)
                for (int index = 0; index < this.list.LevelOverrides.Count; index++)
                {
                    LevelOverrideAdv levelOverrideAdv = this.list.LevelOverrides[index].Clone();
                    list.LevelOverrides.Add(levelOverrideAdv);
                }
            list.AbstractList = abstractList;
            // SourceListId links the copy back to its origin; SetList compares it to decide
            // between editing the existing list and applying a new one.
            list.SourceListId = this.list.ListId;
            return list;
        }
        /// <summary>
        /// Has two paths. A list from GetList that still matches the current list is copied level
        /// by level into that list, with undo history. Any other list is matched to or added into
        /// the document and then applied to the selection. Null is passed on to OnApplyList(null).
        /// </summary>
        public void SetList(ListAdv listAdv)
        {
            if (list != null && listAdv != null && listAdv.AbstractList != null && listAdv.SourceListId == this.list.ListId)
            {
                list.GetListLevel(1);
                // Layout stays off while levels are rewritten, then is re-enabled and run once
                // after ApplyListChanges.
                selection.OwnerControl.IsLayoutEnabled = false;
                BaseHistoryInfo baseHistoryInfo = new BaseHistoryInfo(selection.OwnerControl);
                this.selection.CurrentBaseHistoryInfo = baseHistoryInfo;
                baseHistoryInfo.Action = Actions.List;
                baseHistoryInfo.UpdateSelection(selection);
                ModifiedLevelCollection collection = new ModifiedLevelCollection();
                // Bounded by the incoming list's level count but indexing the current list's
                // levels, so the current list needs at least as many levels. Each level's
                // properties are recorded and paired with its replacement before CopyLevel
                // overwrites it.
                for (int i = 0; i < listAdv.AbstractList.Levels.Count; i++)
                {
                    baseHistoryInfo.AddModifiedProperties(list.AbstractList.Levels[i]);
                    ModifiedLevel modifiedLevel = new ModifiedLevel(list.AbstractList.Levels[i], listAdv.AbstractList.Levels[i]);
                    list.AbstractList.Levels[i].CopyLevel(listAdv.AbstractList.Levels[i]);
                    collection.ModifiedLevels.Add(i, modifiedLevel);
                }
                // List paragraphs are updated before the collected level changes are applied and
                // laid out. Afterward, the selection's text position is refreshed.
                selection.OwnerControl.Document.UpdateListParagraphs();
                selection.OwnerControl.Document.ApplyListChanges(baseHistoryInfo, collection);
                selection.OwnerControl.IsLayoutEnabled = true;
                selection.OwnerControl.Document.LayoutItems();
                this.selection.UpdateSelectionTextPosition(false);
            }
            else
            {
                if (listAdv == null)
                {
                    selection.OnApplyList(null);
                    return;
                }
                DocumentAdv document = selection.OwnerControl.Document;
                // Returns before layout is disabled, so no re-enable is needed on this exit.
                if (document == null)
                    return;
                selection.OwnerControl.IsLayoutEnabled = false;
                ListAdv list = null;
                AbstractListAdv abstractList = null;
                if (listAdv.AbstractList != null)
                {
                    // Reuses an equivalent abstract list or list already in the document, and
                    // clones and registers one only when none exists. A list with no abstract
                    // list gets a new one with a single level.
                    abstractList = document.GetAbstractListAdvIfExist(listAdv.AbstractList);
                }
                if (abstractList == null)
                {
                    abstractList = new AbstractListAdv(null);
                    if (listAdv.AbstractList != null)
                    {
                        for (int index = 0; index < listAdv.AbstractList.Levels.Count; index++)
                        {
                            ListLevelAdv listLevel = listAdv.AbstractList.Levels[index].Clone();
                            abstractList.Levels.Add(listLevel);
                        }
                    }
                    else
                        abstractList.AddListLevel();
                    document.AbstractLists.Add(abstractList);
                }
                list = document.GetListAdvIfExist(listAdv, abstractList);
                if (list == null)
                {
                    list = new ListAdv(null);
                    if (listAdv.LevelOverrides != null)
                    {
                        for (int index = 0; index < listAdv.LevelOverrides.Count; index++)
                        {
                            LevelOverrideAdv levelOverrideAdv = listAdv.LevelOverrides[index].Clone();
                            list.LevelOverrides.Add(levelOverrideAdv);
                        }
                    }
                    list.AbstractList = abstractList;
                    document.Lists.Add(list);
                }

                // Whatever list is chosen, reused or new, its abstract list is marked as Numbering
                // before it is applied.
                list.AbstractList.ListType = ListType.Numbering;
                selection.OwnerControl.IsLayoutEnabled = true;
                selection.OnApplyList(list);
            }
        }
        /// <summary>
        /// Assigns the fields directly, so no events fire and nothing is forwarded. Line spacing
        /// resets to 1, the level to -1, and nullable values to null.
        /// </summary>
        internal void ClearFormat()
        {
            this.leftIndent = 0;
            this.rightIndent = 0;
            this.beforeSpacing = 0;
            this.afterSpacing = 0;
            this.firstLineIndent = 0;
            this.lineSpacing = 1;
            this.textAlignment = null;
            this.lineSpacingType = null;
            this.list = null;
            this.listLevelNumber = -1;
            this.bidi = null;
        }
        /// <summary>
        /// Drops the selection reference, so later setters only raise PropertyChanged.
        /// </summary>
        internal void Dispose()
        {
            this.selection = null;
            this.textAlignment = null;
            this.lineSpacingType = null;
            this.list = null;
            this.bidi = null;
        }
    }
}
