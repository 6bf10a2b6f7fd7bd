/*
 * Holds a document selection as two text positions, Start and End, that may lie in either order,
 * with First and Last giving reading order. Select stores the positions and calls
 * RetrieveFormatting. That method copies the format of the first selected run, paragraph, cell,
 * row, table and section into the shared Selection*Format objects, combines the rest in, and then
 * notifies the owner control. Each On... method checks CanEdit, directly or through an Apply
 * helper. It then writes values into the document's formats, or into a pending caret format for an
 * empty selection, and calls OnFormatChanged, which notifies the control and reads the formatting
 * back. Nothing can be edited until a first Select or Reset has placed the positions.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.Windows;
using System.Windows.Media;
using SELREVEX.SH.Ogl.Rehber;

namespace SELREVEX.Win.Controls.RichTextBoxAdv
{
    /// <summary>
    /// Whether the selection starts in plain text or in a table.
    /// </summary>
    public class EditingContext
    {
        /// <summary>
        /// The selection this context reads. Type is computed on every get, so it follows later
        /// Select calls without being refreshed.
        /// </summary>
        private readonly SelectionAdv selection;

        internal EditingContext(SelectionAdv selection)
        {
            this.selection = selection;
        }

        /// <summary>
        /// Table while Start lies in a table cell, else Text.
        /// </summary>
        public EditingContextType Type
        {
            get
            {
                // Only Start decides. A selection whose Start is in a cell and whose End is
                // outside counts as Table, and the reverse counts as Text. With no Start yet, the
                // result is Text.
                return this.selection.Start != null && this.selection.Start.Paragraph.AssociatedCell != null ? EditingContextType.Table : EditingContextType.Text;
            }
        }
    }

    /// <summary>
    /// The selection of a document: two text positions, the formatting found between them and the
    /// On... methods that write formatting back to the document.
    /// </summary>
    public class SelectionAdv
    {
        #region Fields
        private readonly SfRichTextBoxAdv owner;
        private readonly SelectionCharacterFormat characterFormat;
        private readonly SelectionParagraphFormat paragraphFormat;
        private readonly SelectionTableFormat tableFormat;
        private readonly SelectionRowFormat rowFormat;
        private readonly SelectionCellFormat cellFormat;
        private readonly SelectionSectionFormat sectionFormat;
        private readonly EditingContext editingContext;
        /// <summary>
        /// Both are null until the first Select. End can come before Start, and First and Last give
        /// reading order.
        /// </summary>
        private TextPosition start;
        private TextPosition end;

        /// <summary>
        /// The format an empty selection was given, used for the next text at the caret.
        /// </summary>
        private CharacterFormat nextTextFormat;
        #endregion

        #region Constructor
        internal SelectionAdv(SfRichTextBoxAdv owner)
        {
            this.owner = owner;
            // The format objects are created once and refilled in place by RetrieveFormatting, so
            // the same instances stay valid across selection changes.
            this.characterFormat = new SelectionCharacterFormat(this);
            this.paragraphFormat = new SelectionParagraphFormat(this);
            this.tableFormat = new SelectionTableFormat(this);
            this.rowFormat = new SelectionRowFormat(this);
            this.cellFormat = new SelectionCellFormat(this);
            this.sectionFormat = new SelectionSectionFormat(this);
            this.editingContext = new EditingContext(this);
            // Start stays null until Select runs, so IsEmpty and IsForward report true and CanEdit
            // refuses every edit.
            this.IsCleared = true;
        }
        #endregion

        #region Properties
        public SelectionCharacterFormat CharacterFormat { get { return this.characterFormat; } }

        public SelectionParagraphFormat ParagraphFormat { get { return this.paragraphFormat; } }

        public SelectionTableFormat TableFormat { get { return this.tableFormat; } }

        public SelectionRowFormat RowFormat { get { return this.rowFormat; } }

        public SelectionCellFormat CellFormat { get { return this.cellFormat; } }

        public SelectionSectionFormat SectionFormat { get { return this.sectionFormat; } }

        public EditingContext EditingContext { get { return this.editingContext; } }

        internal SfRichTextBoxAdv OwnerControl { get { return this.owner; } }

        internal TextPosition Start { get { return this.start; } }

        internal TextPosition End { get { return this.end; } }

        /// <summary>
        /// True until the selection is first placed in a document.
        /// </summary>
        internal bool IsCleared { get; private set; }

        /// <summary>
        /// Set while formatting is read from the document into the Selection*Format objects, so
        /// nothing is written back.
        /// </summary>
        internal bool IsRetrieveFormatting { get; private set; }

        internal BaseHistoryInfo CurrentBaseHistoryInfo { get; set; }

        internal bool IsEmpty
        {
            // A null Start counts as empty. Otherwise both positions must share paragraph and
            // offset: (p, 3) and (p, 3) is a caret, while (p, 3) and (q, 3) is not.
            get { return this.start == null || (this.start.Paragraph == this.end.Paragraph && this.start.Offset == this.end.Offset); }
        }

        /// <summary>
        /// True when Start comes before End, or at it, in reading order.
        /// </summary>
        internal bool IsForward
        {
            // Equal positions count as forward, and so does a null Start.
            get { return this.start == null || Compare(this.owner.Document.GetParagraphs(), this.start, this.end) <= 0; }
        }

        /// <summary>
        /// First and Last order the two positions, so range code need not care which way the
        /// selection was made.
        /// </summary>
        private TextPosition First { get { return this.IsForward ? this.start : this.end; } }

        private TextPosition Last { get { return this.IsForward ? this.end : this.start; } }
        #endregion

        #region Selecting
        /// <summary>
        /// Moves the selection and reads the formatting found there.
        /// </summary>
        internal void Select(TextPosition start, TextPosition end)
        {
            // A pending caret format is dropped whenever either position moves, but selecting the
            // very same positions again keeps it. Reset and UpdateSelectionTextPosition null Start
            // first, so through them it is always dropped.
            if (this.start == null || start.Paragraph != this.start.Paragraph || start.Offset != this.start.Offset || end.Paragraph != this.end.Paragraph || end.Offset != this.end.Offset)
                this.nextTextFormat = null;
            this.start = start;
            this.end = end;
            this.IsCleared = false;
            // Formatting is read only after both positions and IsCleared are set, because
            // RetrieveFormatting does nothing while Start is null.
            this.RetrieveFormatting();
        }

        /// <summary>
        /// Puts the caret at the start of the document.
        /// </summary>
        internal void Reset()
        {
            // The document must have at least one paragraph, because First() throws on an empty
            // list.
            ParagraphAdv first = this.owner.Document.GetParagraphs().First();
            this.start = null;
            this.Select(new TextPosition(first, 0), new TextPosition(first, 0));
        }

        /// <summary>
        /// Keeps both positions inside the document after its content changed, collapsing to Start
        /// when asked, and reads the formatting again.
        /// </summary>
        internal void UpdateSelectionTextPosition(bool collapse)
        {
            List<ParagraphAdv> paragraphs = this.owner.Document.GetParagraphs();
            TextPosition newStart = Clamp(paragraphs, this.start);
            // Each position is clamped on its own. With collapse, End takes the clamped Start,
            // giving a caret.
            TextPosition newEnd = collapse ? newStart : Clamp(paragraphs, this.end);
            this.start = null;
            this.Select(newStart, newEnd);
        }

        /// <summary>
        /// A null position, or one whose paragraph is no longer in the document, moves to the start
        /// of the first paragraph. An offset past the paragraph's end is pulled back: for a
        /// paragraph of length 5, offset 9 becomes 5 and offset 2 stays 2.
        /// </summary>
        private static TextPosition Clamp(List<ParagraphAdv> paragraphs, TextPosition position)
        {
            if (position == null || !paragraphs.Contains(position.Paragraph))
                return new TextPosition(paragraphs[0], 0);
            return new TextPosition(position.Paragraph, Math.Min(position.Offset, position.Paragraph.Length));
        }

        /// <summary>
        /// The result is negative when first comes earlier. Paragraph index in the list decides,
        /// and offsets break ties: (p2, 7) against (p2, 3) gives 1, and (p1, 9) against (p2, 0)
        /// gives -1.
        /// </summary>
        private static int Compare(List<ParagraphAdv> paragraphs, TextPosition first, TextPosition second)
        {
            int order = paragraphs.IndexOf(first.Paragraph).CompareTo(paragraphs.IndexOf(second.Paragraph));
            return order != 0 ? order : first.Offset.CompareTo(second.Offset);
        }

        /// <summary>
        /// The selected paragraphs in reading order. A selection that ends at the start of a
        /// later paragraph does not take that paragraph in.
        /// </summary>
        internal List<ParagraphAdv> GetParagraphs()
        {
            // With no selection yet the list is empty. Callers that index [0] rely on Start being
            // set.
            if (this.start == null)
                return new List<ParagraphAdv>();
            List<ParagraphAdv> paragraphs = this.owner.Document.GetParagraphs();
            int from = paragraphs.IndexOf(this.First.Paragraph);
            int to = paragraphs.IndexOf(this.Last.Paragraph);
            // Example: a selection from (p1, 4) to (p3, 0) yields p1 and p2. A caret at offset 0
            // has from equal to to, so its paragraph is still kept.
            if (to > from && this.Last.Offset == 0)
                to--;
            return paragraphs.GetRange(from, to - from + 1);
        }

        /// <summary>
        /// The selected runs, split at the selection's ends when they are to be formatted; read
        /// without splitting, the runs the selection overlaps. An empty selection has none.
        /// </summary>
        private List<SpanAdv> GetSpans(bool split)
        {
            List<SpanAdv> spans = new List<SpanAdv>();
            TextPosition first = this.First;
            TextPosition last = this.Last;
            foreach (ParagraphAdv paragraph in this.GetParagraphs())
            {
                // Inner paragraphs are taken whole, and only the first and last are cut at the
                // selection's offsets. Within a single paragraph both cuts apply, for example
                // offsets 2 to 6.
                int from = paragraph == first.Paragraph ? first.Offset : 0;
                int to = paragraph == last.Paragraph ? last.Offset : paragraph.Length;
                spans.AddRange(paragraph.GetSpans(from, to, split));
            }
            return spans;
        }

        /// <summary>
        /// The table of the selection: the innermost table around its first position.
        /// </summary>
        private TableAdv GetTable()
        {
            // The result is null when nothing is selected yet or the first position is in body
            // text, so a selection starting in body text and ending in a table has no table.
            if (this.start == null || this.First.Paragraph.AssociatedCell == null)
                return null;
            return this.First.Paragraph.AssociatedCell.OwnerTable;
        }

        private static TableCellAdv GetCellIn(TableAdv table, ParagraphAdv paragraph)
        {
            // Walks outward through nested tables until it reaches the cell that belongs to the
            // given table, or returns null if the paragraph is not inside that table at any depth.
            // For a paragraph in a table nested in cell C of table T, the first step moves from
            // the inner cell to C.
            TableCellAdv cell = paragraph.AssociatedCell;
            while (cell != null && cell.OwnerTable != table)
                cell = cell.OwnerTable.AssociatedCell;
            return cell;
        }

        /// <summary>
        /// The selected cells of the table: in the rows between the cells of the two positions, those
        /// whose grid columns meet the columns from the first cell to the last.
        /// </summary>
        internal List<TableCellAdv> GetCells()
        {
            TableAdv table = this.GetTable();
            if (table == null)
                return new List<TableCellAdv>();
            TableCellAdv firstCell = GetCellIn(table, this.First.Paragraph);
            // If the last position lies outside the table, the selection is treated as ending in
            // the first cell.
            TableCellAdv lastCell = GetCellIn(table, this.Last.Paragraph) ?? firstCell;
            int firstRow = table.Rows.IndexOf(firstCell.OwnerRow), lastRow = table.Rows.IndexOf(lastCell.OwnerRow);
            // grid[r][c] is used as the grid column where cell c of row r starts, so rows with
            // differently sized cells are compared by grid position rather than by cell index.
            List<int[]> grid = table.GetGridColumns();
            int firstColumn = grid[firstRow][firstCell.OwnerRow.Cells.IndexOf(firstCell)], lastColumn = grid[lastRow][lastCell.OwnerRow.Cells.IndexOf(lastCell)];
            int left = Math.Min(firstColumn, lastColumn);
            // left and right bound a half-open column range [left, right), and a span below 1
            // counts as 1. Example: the first cell starts at column 1 with span 2 and the last at
            // column 0 with span 1, so left = 0 and right = max(3, 1) = 3.
            int right = Math.Max(firstColumn + Math.Max(1, firstCell.CellFormat.ColumnSpan), lastColumn + Math.Max(1, lastCell.CellFormat.ColumnSpan));
            List<TableCellAdv> cells = new List<TableCellAdv>();
            for (int r = Math.Min(firstRow, lastRow); r <= Math.Max(firstRow, lastRow); r++)
            {
                List<TableCellAdv> rowCells = table.Rows[r].Cells;
                for (int c = 0; c < rowCells.Count; c++)
                    if (grid[r][c] < right && grid[r][c] + Math.Max(1, rowCells[c].CellFormat.ColumnSpan) > left)
                        cells.Add(rowCells[c]);
            }
            return cells;
        }

        private List<TableRowAdv> GetRows()
        {
            // Gives the rows of the selected cells, each once, in the order the cells were found,
            // which runs from the top row down.
            return this.GetCells().Select(cell => cell.OwnerRow).Distinct().ToList();
        }

        /// <summary>
        /// Reads the formatting of the selection into the Selection*Format objects: the first run,
        /// paragraph, cell, row, table and section are copied and the rest combined in. Nothing is
        /// written back while this runs. Raises SelectionChanged.
        /// </summary>
        internal void RetrieveFormatting()
        {
            // Without a selection nothing is read and the control is not notified.
            if (this.start == null)
                return;
            // The finally block clears the flag even if reading throws.
            this.IsRetrieveFormatting = true;
            try
            {
                List<CharacterFormat> characterFormats = new List<CharacterFormat>();
                if (this.IsEmpty)
                {
                    // For a caret, the pending format wins. Otherwise the run at the caret is
                    // used, or a default format when the paragraph has no run there.
                    SpanAdv span = this.start.Paragraph.GetSpanAt(this.start.Offset);
                    characterFormats.Add(this.nextTextFormat ?? (span != null ? span.CharacterFormat : new CharacterFormat()));
                }
                else
                {
                    characterFormats.AddRange(this.GetSpans(false).Select(span => span.CharacterFormat));
                    // A range over no runs still yields one default format, so index 0 below
                    // always exists.
                    if (characterFormats.Count == 0)
                        characterFormats.Add(new CharacterFormat());
                }
                this.characterFormat.CopyFormat(characterFormats[0]);
                for (int i = 1; i < characterFormats.Count; i++)
                    this.characterFormat.CombineFormat(characterFormats[i]);

                List<ParagraphAdv> paragraphs = this.GetParagraphs();
                // paragraphs is not empty here because Start is set, and a caret still yields its
                // own paragraph.
                this.paragraphFormat.CopyFormat(paragraphs[0].ParagraphFormat);
                for (int i = 1; i < paragraphs.Count; i++)
                    this.paragraphFormat.CombineFormat(paragraphs[i].ParagraphFormat);

                TableAdv table = this.GetTable();
                if (table != null)
                {
                    // Table is assigned before CopyFormat, so the table format object already
                    // refers to the current table when it is filled.
                    this.tableFormat.Table = table;
                    this.tableFormat.CopyFormat(table.TableFormat);
                    List<TableCellAdv> cells = this.GetCells();
                    // cells[0] exists because the first position lies in this table, so the first
                    // cell is always found.
                    this.cellFormat.CopyFormat(cells[0].CellFormat);
                    for (int i = 1; i < cells.Count; i++)
                        this.cellFormat.CombineFormat(cells[i].CellFormat);
                    List<TableRowAdv> rows = this.GetRows();
                    this.rowFormat.CopyFormat(rows[0].RowFormat);
                    for (int i = 1; i < rows.Count; i++)
                        this.rowFormat.CombineFormat(rows[i].RowFormat);
                }
                else
                {
                    // Outside a table, the three table-level formats are cleared rather than left
                    // holding the previous table's values.
                    this.tableFormat.ClearFormat();
                    this.cellFormat.ClearFormat();
                    this.rowFormat.ClearFormat();
                }

                // A selection that crosses sections combines the formats of every section it
                // touches, each taken once.
                List<SectionAdv> sections = paragraphs.Select(paragraph => paragraph.Section).Distinct().ToList();
                this.sectionFormat.CopyFormat(sections[0].SectionFormat);
                for (int i = 1; i < sections.Count; i++)
                    this.sectionFormat.CombineFormat(sections[i].SectionFormat);
            }
            finally
            {
                this.IsRetrieveFormatting = false;
            }
            // The control is notified after the flag is cleared and only once all formats are
            // filled.
            this.owner.OnSelectionChanged();
        }
        #endregion

        #region Applying formats
        /// <summary>
        /// Edits are refused while the control is read-only or has no selection.
        /// </summary>
        private bool CanEdit()
        {
            return this.start != null && !this.owner.IsReadOnlyMode;
        }

        /// <summary>
        /// Tells the control the document changed, then reads the formatting again.
        /// </summary>
        private void OnFormatChanged()
        {
            // The control is told first and the formats are read afterwards, so anyone notified on
            // selection change sees the values just written.
            this.owner.OnDocumentChanged();
            this.RetrieveFormatting();
        }

        private void ApplyCharacterFormat(DependencyProperty property, object value)
        {
            if (!this.CanEdit())
                return;
            if (this.IsEmpty)
            {
                // A caret has no text to change, so the value goes to the pending format. That
                // format is cloned from the run at the caret the first time, which leaves the run
                // itself unchanged and lets several settings in a row add up. RetrieveFormatting
                // then shows the pending format because the selection is still empty and unmoved.
                if (this.nextTextFormat == null)
                {
                    SpanAdv span = this.start.Paragraph.GetSpanAt(this.start.Offset);
                    this.nextTextFormat = span != null ? span.CharacterFormat.Clone() : new CharacterFormat();
                }
                this.nextTextFormat.SetValue(property, value);
            }
            else
            {
                // Splitting at the ends keeps text just outside the selection unchanged.
                foreach (SpanAdv span in this.GetSpans(true))
                    span.CharacterFormat.SetValue(property, value);
            }
            this.OnFormatChanged();
        }

        private void ApplyParagraphFormat(DependencyProperty property, object value)
        {
            if (!this.CanEdit())
                return;
            foreach (ParagraphAdv paragraph in this.GetParagraphs())
                paragraph.ParagraphFormat.SetValue(property, value);
            this.OnFormatChanged();
        }

        private void ApplyTableFormat(DependencyProperty property, object value)
        {
            // Only the innermost table at the first position is changed, even if the selection
            // reaches other tables.
            TableAdv table = this.GetTable();
            if (!this.CanEdit() || table == null)
                return;
            table.TableFormat.SetValue(property, value);
            this.OnFormatChanged();
        }

        private void ApplyRowFormat(DependencyProperty property, object value)
        {
            if (!this.CanEdit() || this.GetTable() == null)
                return;
            foreach (TableRowAdv row in this.GetRows())
                row.RowFormat.SetValue(property, value);
            this.OnFormatChanged();
        }

        private void ApplyCellFormat(DependencyProperty property, object value)
        {
            if (!this.CanEdit() || this.GetTable() == null)
                return;
            foreach (TableCellAdv cell in this.GetCells())
                cell.CellFormat.SetValue(property, value);
            this.OnFormatChanged();
        }

        internal void OnBold()
        {
            // Applies the value Bold already holds. A null Bold applies nothing.
            if (this.characterFormat.Bold.HasValue)
                this.ApplyCharacterFormat(RichTextBoxAdv.CharacterFormat.BoldProperty, this.characterFormat.Bold.Value);
        }

        internal void OnItalic()
        {
            if (this.characterFormat.Italic.HasValue)
                this.ApplyCharacterFormat(RichTextBoxAdv.CharacterFormat.ItalicProperty, this.characterFormat.Italic.Value);
        }

        internal void OnFontSize(double fontSize)
        {
            this.ApplyCharacterFormat(RichTextBoxAdv.CharacterFormat.FontSizeProperty, fontSize);
        }

        internal void OnFontFamily(FontFamily fontFamily)
        {
            this.ApplyCharacterFormat(RichTextBoxAdv.CharacterFormat.FontFamilyProperty, fontFamily);
        }

        internal void OnStrikeThrough(StrikeThrough strikeThrough)
        {
            this.ApplyCharacterFormat(RichTextBoxAdv.CharacterFormat.StrikeThroughProperty, strikeThrough);
        }

        internal void OnBaselineAlignment(BaselineAlignment baselineAlignment)
        {
            this.ApplyCharacterFormat(RichTextBoxAdv.CharacterFormat.BaselineAlignmentProperty, baselineAlignment);
        }

        internal void OnHighlightColor(HighlightColor highlightColor)
        {
            this.ApplyCharacterFormat(RichTextBoxAdv.CharacterFormat.HighlightColorProperty, highlightColor);
        }

        internal void OnUnderline(Underline underline)
        {
            this.ApplyCharacterFormat(RichTextBoxAdv.CharacterFormat.UnderlineProperty, underline);
        }

        internal void OnFontColor(Color fontColor)
        {
            this.ApplyCharacterFormat(RichTextBoxAdv.CharacterFormat.FontColorProperty, fontColor);
        }

        internal void OnLeftIndent(double value)
        {
            this.ApplyParagraphFormat(RichTextBoxAdv.ParagraphFormat.LeftIndentProperty, value);
        }

        internal void OnRightIndent(double value)
        {
            this.ApplyParagraphFormat(RichTextBoxAdv.ParagraphFormat.RightIndentProperty, value);
        }

        internal void OnFirstLineIndent(double value)
        {
            this.ApplyParagraphFormat(RichTextBoxAdv.ParagraphFormat.FirstLineIndentProperty, value);
        }

        /// <summary>
        /// Spacing outside the range SelectionParagraphFormat.ValidateSpacing allows, such as the
        /// -1 "mixed" marker, is not applied.
        /// </summary>
        internal void OnBeforeSpacing(double value)
        {
            // Only a null result from ValidateSpacing lets the value through.
            if (this.paragraphFormat.ValidateSpacing(value) == null)
                this.ApplyParagraphFormat(RichTextBoxAdv.ParagraphFormat.BeforeSpacingProperty, value);
        }

        internal void OnAfterSpacing(double value)
        {
            if (this.paragraphFormat.ValidateSpacing(value) == null)
                this.ApplyParagraphFormat(RichTextBoxAdv.ParagraphFormat.AfterSpacingProperty, value);
        }

        internal void OnTextAlignment(TextAlignment alignment)
        {
            this.ApplyParagraphFormat(RichTextBoxAdv.ParagraphFormat.TextAlignmentProperty, alignment);
        }

        /// <summary>
        /// Line spacing of 0 (the "mixed" marker) or outside what ValidateLineSpacing allows for
        /// the current spacing type is not applied.
        /// </summary>
        internal void OnLineSpacing(double value)
        {
            // value > 0 is tested first, so ValidateLineSpacing never sees zero or negative
            // values.
            if (value > 0 && this.paragraphFormat.ValidateLineSpacing(value) == null)
                this.ApplyParagraphFormat(RichTextBoxAdv.ParagraphFormat.LineSpacingProperty, value);
        }

        internal void OnLineSpacingType(LineSpacingType type)
        {
            this.ApplyParagraphFormat(RichTextBoxAdv.ParagraphFormat.LineSpacingTypeProperty, type);
        }

        internal void OnParagraphBidi(bool bidi)
        {
            this.ApplyParagraphFormat(RichTextBoxAdv.ParagraphFormat.BidiProperty, bidi);
        }

        /// <summary>
        /// Applies a list to the selected paragraphs, each keeping its level when it already is in
        /// a list; null removes the list.
        /// </summary>
        internal void OnApplyList(ListAdv list)
        {
            this.OnApplyList(list, -1);
        }

        /// <summary>
        /// Applies a list at a level to the selected paragraphs and indents them as the level
        /// says; null removes the list and its indents. A level of -1 keeps each paragraph's level.
        /// </summary>
        internal void OnApplyList(ListAdv list, int listLevelNumber)
        {
            if (!this.CanEdit())
                return;
            DocumentAdv document = this.owner.Document;
            // A list from outside is registered with the document, together with its abstract
            // list, before any paragraph refers to it. A list already in the document is not added
            // twice.
            if (list != null && !document.Lists.Contains(list))
            {
                document.Lists.Add(list);
                if (list.AbstractList != null && !document.AbstractLists.Contains(list.AbstractList))
                    document.AbstractLists.Add(list.AbstractList);
            }
            foreach (ParagraphAdv paragraph in this.GetParagraphs())
            {
                RichTextBoxAdv.ParagraphFormat format = paragraph.ParagraphFormat;
                if (list == null)
                {
                    // Removing clears the local values, so each paragraph falls back to the value
                    // it has without a local setting.
                    format.ListFormat.List = null;
                    format.ListFormat.ClearPropertyValue(ListFormat.ListLevelNumberProperty);
                    format.ClearPropertyValue(RichTextBoxAdv.ParagraphFormat.LeftIndentProperty);
                    format.ClearPropertyValue(RichTextBoxAdv.ParagraphFormat.FirstLineIndentProperty);
                    continue;
                }
                // An explicit level wins. Otherwise a paragraph already in any list keeps its
                // level, and any other paragraph gets level 0. With -1, a paragraph at level 2 of
                // another list moves to level 2 of this one.
                int level = listLevelNumber >= 0 ? listLevelNumber : (format.ListFormat.List != null ? format.ListFormat.ListLevelNumber : 0);
                format.ListFormat.List = list;
                format.ListFormat.ListLevelNumber = level;
                ListLevelAdv listLevel = list.GetListLevel(level);
                // If the list has no such level, the list is still applied but the indents are
                // left as they were.
                if (listLevel != null)
                {
                    format.LeftIndent = listLevel.LeftIndent;
                    // -24 gives a hanging first line that starts 24 units left of LeftIndent.
                    format.FirstLineIndent = -24;
                }
            }
            this.OnFormatChanged();
        }

        internal void OnTableAlignment(TableAlignment alignment)
        {
            this.ApplyTableFormat(RichTextBoxAdv.TableFormat.TableAlignmentProperty, alignment);
        }

        internal void OnTableLeftIndent(double value)
        {
            this.ApplyTableFormat(RichTextBoxAdv.TableFormat.LeftIndentProperty, value);
        }

        internal void OnCellSpacing(double value)
        {
            this.ApplyTableFormat(RichTextBoxAdv.TableFormat.CellSpacingProperty, value);
        }

        internal void OnDefaultCellLeftMargin(double value)
        {
            this.ApplyTableFormat(RichTextBoxAdv.TableFormat.LeftMarginProperty, value);
        }

        internal void OnDefaultCellRightMargin(double value)
        {
            this.ApplyTableFormat(RichTextBoxAdv.TableFormat.RightMarginProperty, value);
        }

        internal void OnDefaultCellTopMargin(double value)
        {
            this.ApplyTableFormat(RichTextBoxAdv.TableFormat.TopMarginProperty, value);
        }

        internal void OnDefaultCellBottomMargin(double value)
        {
            this.ApplyTableFormat(RichTextBoxAdv.TableFormat.BottomMarginProperty, value);
        }

        internal void OnTableBidi(bool bidi)
        {
            this.ApplyTableFormat(RichTextBoxAdv.TableFormat.BidiProperty, bidi);
        }

        internal void OnRowHeight(double height)
        {
            this.ApplyRowFormat(RichTextBoxAdv.RowFormat.HeightProperty, height);
        }

        internal void OnRowHeightType(HeightType heightType)
        {
            this.ApplyRowFormat(RichTextBoxAdv.RowFormat.HeightTypeProperty, heightType);
        }

        internal void OnHeader(bool isHeader)
        {
            this.ApplyRowFormat(RichTextBoxAdv.RowFormat.IsHeaderProperty, isHeader);
        }

        internal void OnAllowBreakAcrossPages(bool allow)
        {
            this.ApplyRowFormat(RichTextBoxAdv.RowFormat.AllowBreakAcrossPagesProperty, allow);
        }

        internal void OnCellContentVerticalAlignment(CellVerticalAlignment alignment)
        {
            this.ApplyCellFormat(RichTextBoxAdv.CellFormat.VerticalAlignmentProperty, alignment);
        }

        internal void OnCellLeftMargin(double value)
        {
            this.ApplyCellFormat(RichTextBoxAdv.CellFormat.LeftMarginProperty, value);
        }

        internal void OnCellRightMargin(double value)
        {
            this.ApplyCellFormat(RichTextBoxAdv.CellFormat.RightMarginProperty, value);
        }

        internal void OnCellTopMargin(double value)
        {
            this.ApplyCellFormat(RichTextBoxAdv.CellFormat.TopMarginProperty, value);
        }

        internal void OnCellBottomMargin(double value)
        {
            this.ApplyCellFormat(RichTextBoxAdv.CellFormat.BottomMarginProperty, value);
        }

        internal void OnPageSizeChanged(Size pageSize)
        {
            // A width or height of zero or less is ignored. Only the section of the first selected
            // paragraph changes, even when the selection crosses sections.
            if (!this.CanEdit() || pageSize.Width <= 0 || pageSize.Height <= 0)
                return;
            this.First.Paragraph.Section.SectionFormat.PageSize = pageSize;
            this.OnFormatChanged();
        }

        internal void OnPageMarginChanged(Thickness pageMargin)
        {
            // Any one negative side rejects the whole margin.
            if (!this.CanEdit() || pageMargin.Left < 0 || pageMargin.Top < 0 || pageMargin.Right < 0 || pageMargin.Bottom < 0)
                return;
            this.First.Paragraph.Section.SectionFormat.PageMargin = pageMargin;
            this.OnFormatChanged();
        }

        /// <summary>
        /// Applies the table properties dialog: the table format replaces the table's, the row
        /// format goes to the selected rows and the cell format to the selected cells. A null
        /// format, or a cell format's null borders or shading, leaves its part unchanged.
        /// </summary>
        internal void OnTableProperties(TableFormat tableFormat, RowFormat rowFormat, CellFormat cellFormat, bool resetTableBorders, bool hasTableShading, byte resetTableBorderFlags)
        {
            TableAdv table = this.GetTable();
            if (!this.CanEdit() || table == null)
                return;
            if (tableFormat != null)
            {
                // ReplaceLocalValues drops every local value first, so a property the dialog left
                // unset loses its old local value instead of keeping it.
                ReplaceLocalValues(table.TableFormat, tableFormat);
                ApplyBorders(table.TableFormat.Borders, tableFormat.Borders, resetTableBorders, resetTableBorderFlags);
                if (hasTableShading || tableFormat.Shading != null)
                    table.TableFormat.Shading.CopyFormat(tableFormat.Shading);
            }
            // Rows are replaced the same way as the table, one by one for every selected row.
            if (rowFormat != null)
                foreach (TableRowAdv row in this.GetRows())
                    ReplaceLocalValues(row.RowFormat, rowFormat);
            if (cellFormat != null)
            {
                foreach (TableCellAdv cell in this.GetCells())
                {
                    // Cells are merged instead, so properties the dialog left unset keep their old
                    // values. Preferred width is the exception: it is cleared together with its
                    // type when the dialog gives none.
                    cell.CellFormat.CopyLocalValues(cellFormat);
                    if (!cellFormat.HasPropertyValue(RichTextBoxAdv.CellFormat.PreferredWidthProperty))
                    {
                        cell.CellFormat.ClearPropertyValue(RichTextBoxAdv.CellFormat.PreferredWidthProperty);
                        cell.CellFormat.ClearPropertyValue(RichTextBoxAdv.CellFormat.PreferredWidthTypeProperty);
                    }
                    if (cellFormat.Borders != null)
                        ApplyBorders(cell.CellFormat.Borders, cellFormat.Borders, true, 0);
                    if (cellFormat.Shading != null)
                        cell.CellFormat.Shading.CopyFormat(cellFormat.Shading);
                }
            }
            this.OnFormatChanged();
        }

        /// <summary>
        /// Applies the table options dialog: its margins, spacing and autofit go to the table.
        /// </summary>
        internal void OnTableFormat(TableFormat tableFormat)
        {
            TableAdv table = this.GetTable();
            if (!this.CanEdit() || table == null || tableFormat == null)
                return;
            table.TableFormat.CopyLocalValues(tableFormat);
            // CopyLocalValues merges, so cell spacing is cleared explicitly when the dialog has
            // none; otherwise the old spacing would remain.
            if (!tableFormat.HasPropertyValue(RichTextBoxAdv.TableFormat.CellSpacingProperty))
                table.TableFormat.ClearPropertyValue(RichTextBoxAdv.TableFormat.CellSpacingProperty);
            this.OnFormatChanged();
        }

        /// <summary>
        /// Applies the cell options dialog's margins to a cell.
        /// </summary>
        internal void OnCellFormat(CellFormat cellFormat, TableCellAdv cell)
        {
            // The cell comes from the caller rather than from the selection, and only that cell
            // changes. The selection only has to exist and allow editing.
            if (!this.CanEdit() || cell == null || cellFormat == null)
                return;
            cell.CellFormat.CopyLocalValues(cellFormat);
            this.OnFormatChanged();
        }

        /// <summary>
        /// Applies the borders and shading dialog to the table. A preset (resetBorders) replaces
        /// every side; a custom choice changes only the sides whose bit is set in the flags: 0x01
        /// top, 0x02 bottom, 0x04 left, 0x08 right, 0x10 vertical, 0x20 horizontal, 0x40 diagonal
        /// up, 0x80 diagonal down. The shading is applied when it was modified.
        /// </summary>
        internal void OnTableBordersAndShading(Borders borders, Shading shading, bool resetBorders, bool isShadingModified, byte borderResetFlags)
        {
            TableAdv table = this.GetTable();
            if (!this.CanEdit() || table == null)
                return;
            ApplyBorders(table.TableFormat.Borders, borders, resetBorders, borderResetFlags);
            // Shading is copied only when it is marked modified and is present.
            if (isShadingModified && shading != null)
                table.TableFormat.Shading.CopyFormat(shading);
            this.OnFormatChanged();
        }

        /// <summary>
        /// The order fixes the bit for each side: index i matches bit 1 &lt;&lt; i. Reordering the
        /// array would change which side each flag bit selects.
        /// </summary>
        private static readonly DependencyProperty[] FlaggedSides =
        {
            Borders.TopProperty, Borders.BottomProperty, Borders.LeftProperty, Borders.RightProperty,
            Borders.VerticalProperty, Borders.HorizontalProperty, Borders.DiagonalUpProperty, Borders.DiagonalDownProperty
        };

        private static void ApplyBorders(Borders target, Borders source, bool reset, byte flags)
        {
            for (int i = 0; i < FlaggedSides.Length; i++)
            {
                // Without reset, only flagged sides are touched. For example, flags 0x05 sets bits
                // 0 and 2, so only top and left change.
                if (!reset && (flags & (1 << i)) == 0)
                    continue;
                // Only a side set locally on the source counts. Any other chosen side, or every
                // chosen side when source is null, is cleared on the target. The clone keeps
                // target and source from sharing one Border object.
                Border border = source == null ? null : source.ReadLocalValue(FlaggedSides[i]) as Border;
                if (border != null)
                    target.SetValue(FlaggedSides[i], border.Clone());
                else
                    target.ClearValue(FlaggedSides[i]);
            }
        }

        private static void ReplaceLocalValues(FormatBase target, FormatBase source)
        {
            // The target's local properties are collected first and cleared afterwards, and then
            // the source's local values are copied onto the emptied target.
            List<DependencyProperty> properties = new List<DependencyProperty>();
            LocalValueEnumerator values = target.GetLocalValueEnumerator();
            while (values.MoveNext())
                properties.Add(values.Current.Property);
            foreach (DependencyProperty property in properties)
                target.ClearValue(property);
            target.CopyLocalValues(source);
        }

        /// <summary>
        /// Inserts an empty table after the paragraph at the selection and moves the selection into
        /// its first cell. A paragraph is added after the table when it would end its container.
        /// </summary>
        internal void InsertTable(int rows, int columns)
        {
            if (!this.CanEdit() || rows < 1 || columns < 1)
                return;
            // The table goes after the last selected paragraph, in that paragraph's own block
            // list, whether that list belongs to a cell or to the section.
            ParagraphAdv paragraph = this.Last.Paragraph;
            List<BlockAdv> blocks = paragraph.AssociatedCell != null ? paragraph.AssociatedCell.Blocks : paragraph.Section.Blocks;
            TableAdv table = new TableAdv(paragraph.Owner, rows, columns);
            int index = blocks.IndexOf(paragraph) + 1;
            blocks.Insert(index, table);
            // If the table became the last block, a paragraph is appended after it. Example: with
            // blocks [p0], the table goes to index 1, the count becomes 2, and a new paragraph is
            // added at index 2.
            if (index + 1 == blocks.Count)
                blocks.Add(new ParagraphAdv(paragraph.Owner));
            ParagraphAdv first = (ParagraphAdv)table.Rows[0].Cells[0].Blocks[0];
            // The control is notified before Select, which then reads the formatting of the new
            // first cell.
            this.owner.OnDocumentChanged();
            this.Select(new TextPosition(first, 0), new TextPosition(first, 0));
        }
        #endregion
    }
}
