using System;
using System.Collections.Generic;
using System.Linq;
using System.Text;
using System.Windows;

namespace SELREVEX.Win.Controls.RichTextBoxAdv
{
    /// <summary>
    /// The document: sections of blocks, and the lists its paragraphs use.
    /// </summary>
    internal class DocumentAdv
    {
        private readonly List<SectionAdv> sections = new List<SectionAdv>();
        private readonly List<ListAdv> lists = new List<ListAdv>();
        private readonly List<AbstractListAdv> abstractLists = new List<AbstractListAdv>();

        /// <summary>
        /// A new document holds one section with one empty paragraph.
        /// </summary>
        internal DocumentAdv()
        {
            SectionAdv section = new SectionAdv(this);
            section.Blocks.Add(new ParagraphAdv(section));
            this.sections.Add(section);
        }

        internal List<SectionAdv> Sections { get { return this.sections; } }

        internal List<ListAdv> Lists { get { return this.lists; } }

        internal List<AbstractListAdv> AbstractLists { get { return this.abstractLists; } }

        /// <summary>
        /// The control that shows this document.
        /// </summary>
        internal SfRichTextBoxAdv Owner { get; set; }

        /// <summary>
        /// Every paragraph of the document in reading order, table cells included.
        /// </summary>
        internal List<ParagraphAdv> GetParagraphs()
        {
            List<ParagraphAdv> paragraphs = new List<ParagraphAdv>();
            foreach (SectionAdv section in this.sections)
                CollectParagraphs(section.Blocks, paragraphs);
            return paragraphs;
        }

        private static void CollectParagraphs(IEnumerable<BlockAdv> blocks, List<ParagraphAdv> paragraphs)
        {
            foreach (BlockAdv block in blocks)
            {
                if (block is ParagraphAdv)
                    paragraphs.Add((ParagraphAdv)block);
                else
                    foreach (TableRowAdv row in ((TableAdv)block).Rows)
                        foreach (TableCellAdv cell in row.Cells)
                            CollectParagraphs(cell.Blocks, paragraphs);
            }
        }

        /// <summary>
        /// Returns the abstract list already in the document whose levels match the given one, or
        /// null.
        /// </summary>
        internal AbstractListAdv GetAbstractListAdvIfExist(AbstractListAdv abstractList)
        {
            return this.abstractLists.FirstOrDefault(item => item.IsSame(abstractList));
        }

        /// <summary>
        /// Returns the list already in the document that uses the given abstract list and has as
        /// many level overrides, or null.
        /// </summary>
        internal ListAdv GetListAdvIfExist(ListAdv list, AbstractListAdv abstractList)
        {
            return this.lists.FirstOrDefault(item => item.AbstractList == abstractList && item.LevelOverrides.Count == list.LevelOverrides.Count);
        }

        /// <summary>
        /// Drops list references that no longer resolve to a list of this document, so a paragraph
        /// never points at a removed list.
        /// </summary>
        internal void UpdateListParagraphs()
        {
            foreach (ParagraphAdv paragraph in this.GetParagraphs())
            {
                ListFormat listFormat = paragraph.ParagraphFormat.ListFormat;
                if (listFormat.List != null && !this.lists.Contains(listFormat.List))
                    listFormat.List = null;
            }
        }

        /// <summary>
        /// Records on the undo record which levels were changed.
        /// </summary>
        internal void ApplyListChanges(BaseHistoryInfo historyInfo, ModifiedLevelCollection collection)
        {
            if (historyInfo != null && collection != null)
                historyInfo.ModifiedLevels = collection;
        }

        /// <summary>
        /// Lays the document out again: the owning control redraws its view.
        /// </summary>
        internal void LayoutItems()
        {
            if (this.Owner != null)
                this.Owner.OnDocumentChanged();
        }

        /// <summary>
        /// The document's text, a line a paragraph.
        /// </summary>
        internal string GetText()
        {
            StringBuilder builder = new StringBuilder();
            foreach (ParagraphAdv paragraph in this.GetParagraphs())
                builder.AppendLine(paragraph.Text);
            return builder.ToString();
        }
    }

    /// <summary>
    /// A section: page format and blocks.
    /// </summary>
    internal class SectionAdv
    {
        internal SectionAdv(DocumentAdv document)
        {
            this.Document = document;
            this.SectionFormat = new SectionFormat();
            this.Blocks = new List<BlockAdv>();
        }

        internal DocumentAdv Document { get; set; }

        internal SectionFormat SectionFormat { get; private set; }

        internal List<BlockAdv> Blocks { get; private set; }
    }

    /// <summary>
    /// A paragraph or a table; its owner is a section or a table cell.
    /// </summary>
    internal abstract class BlockAdv
    {
        internal object Owner { get; set; }

        /// <summary>
        /// The cell that holds this block, or null for a block of a section.
        /// </summary>
        internal TableCellAdv AssociatedCell { get { return this.Owner as TableCellAdv; } }

        /// <summary>
        /// The section that holds this block, through any cells around it.
        /// </summary>
        internal SectionAdv Section
        {
            get
            {
                object owner = this.Owner;
                while (owner is TableCellAdv)
                    owner = ((TableCellAdv)owner).OwnerTable.Owner;
                return owner as SectionAdv;
            }
        }
    }

    /// <summary>
    /// A paragraph: its format and its text runs.
    /// </summary>
    internal class ParagraphAdv : BlockAdv
    {
        internal ParagraphAdv(object owner)
        {
            this.Owner = owner;
            this.ParagraphFormat = new ParagraphFormat();
            this.ParagraphFormat.OwnerBase = this;
            this.Inlines = new List<SpanAdv>();
        }

        internal ParagraphFormat ParagraphFormat { get; private set; }

        internal List<SpanAdv> Inlines { get; private set; }

        internal bool Bidi { get { return this.ParagraphFormat.Bidi; } }

        internal string Text { get { return string.Concat(this.Inlines.Select(span => span.Text)); } }

        internal int Length { get { return this.Inlines.Sum(span => span.Text.Length); } }

        internal SpanAdv AddSpan(string text, CharacterFormat format)
        {
            SpanAdv span = new SpanAdv(this, text, format);
            this.Inlines.Add(span);
            return span;
        }

        /// <summary>
        /// A line break read from a file: the text after it goes on in a new paragraph of this
        /// one's format, added to the blocks after this one, as an HTML &lt;br&gt; does. The two
        /// read as lines of one paragraph: no space between them, and the next line has no
        /// first-line indent and no bullet or number of its own.
        /// </summary>
        internal ParagraphAdv BreakLine(List<BlockAdv> blocks)
        {
            ParagraphAdv next = new ParagraphAdv(this.Owner);
            next.ParagraphFormat.CopyLocalValues(this.ParagraphFormat);
            this.ParagraphFormat.AfterSpacing = 0;
            next.ParagraphFormat.BeforeSpacing = 0;
            next.ParagraphFormat.FirstLineIndent = 0;
            blocks.Insert(blocks.IndexOf(this) + 1, next);
            return next;
        }

        /// <summary>
        /// Splits the run that crosses the offset, so a run boundary falls exactly on it.
        /// </summary>
        internal void SplitAt(int offset)
        {
            int start = 0;
            for (int i = 0; i < this.Inlines.Count; i++)
            {
                SpanAdv span = this.Inlines[i];
                int end = start + span.Text.Length;
                if (offset > start && offset < end)
                {
                    SpanAdv tail = new SpanAdv(this, span.Text.Substring(offset - start), span.CharacterFormat.Clone());
                    span.Text = span.Text.Substring(0, offset - start);
                    this.Inlines.Insert(i + 1, tail);
                    return;
                }
                start = end;
            }
        }

        /// <summary>
        /// The runs that overlap the text between two offsets; split at both first, they lie
        /// within it. Reading without splitting leaves the runs as they are.
        /// </summary>
        internal List<SpanAdv> GetSpans(int startOffset, int endOffset, bool split)
        {
            if (split)
            {
                this.SplitAt(startOffset);
                this.SplitAt(endOffset);
            }
            List<SpanAdv> spans = new List<SpanAdv>();
            int start = 0;
            foreach (SpanAdv span in this.Inlines)
            {
                int end = start + span.Text.Length;
                if (start < endOffset && end > startOffset)
                    spans.Add(span);
                start = end;
            }
            return spans;
        }

        /// <summary>
        /// The run whose format applies at an offset: the one ending there or holding it.
        /// </summary>
        internal SpanAdv GetSpanAt(int offset)
        {
            int start = 0;
            foreach (SpanAdv span in this.Inlines)
            {
                int end = start + span.Text.Length;
                if (offset <= end && (offset > start || start == 0))
                    return span;
                start = end;
            }
            return this.Inlines.LastOrDefault();
        }
    }

    /// <summary>
    /// A run of text with one character format.
    /// </summary>
    internal class SpanAdv
    {
        internal SpanAdv(ParagraphAdv owner, string text, CharacterFormat format)
        {
            this.Owner = owner;
            this.Text = text ?? string.Empty;
            this.CharacterFormat = format ?? new CharacterFormat();
            this.CharacterFormat.OwnerBase = this;
        }

        internal ParagraphAdv Owner { get; set; }

        internal string Text { get; set; }

        internal CharacterFormat CharacterFormat { get; private set; }
    }

    /// <summary>
    /// A table: rows of cells.
    /// </summary>
    internal class TableAdv : BlockAdv
    {
        internal TableAdv(object owner)
        {
            this.Owner = owner;
            this.TableFormat = new TableFormat();
            this.TableFormat.OwnerBase = this;
            this.Rows = new List<TableRowAdv>();
        }

        /// <summary>
        /// Builds a table of empty cells with single borders.
        /// </summary>
        internal TableAdv(object owner, int rows, int columns)
            : this(owner)
        {
            for (int r = 0; r < rows; r++)
            {
                TableRowAdv row = new TableRowAdv(this);
                for (int c = 0; c < columns; c++)
                {
                    TableCellAdv cell = new TableCellAdv(row);
                    cell.Blocks.Add(new ParagraphAdv(cell));
                    row.Cells.Add(cell);
                }
                this.Rows.Add(row);
            }
            Border single = new Border() { LineStyle = LineStyle.Single, LineWidth = 0.5 };
            foreach (DependencyProperty side in Borders.StraightSides)
                this.TableFormat.Borders.SetValue(side, single.Clone());
        }

        internal TableFormat TableFormat { get; set; }

        internal List<TableRowAdv> Rows { get; private set; }

        /// <summary>
        /// The width the table is laid out in: the section's text width, or the cell's for a nested
        /// table.
        /// </summary>
        internal double ContainerWidth
        {
            get
            {
                if (this.AssociatedCell != null)
                    return Math.Max(1, this.AssociatedCell.Width);
                SectionAdv section = this.Section;
                SectionFormat format = section != null ? section.SectionFormat : new SectionFormat();
                return Math.Max(1, format.PageSize.Width - format.PageMargin.Left - format.PageMargin.Right);
            }
        }

        internal double ConvertPixelToPercent(double value)
        {
            return value / this.ContainerWidth * 100;
        }

        internal double ConvertPercentToPixel(double value)
        {
            return value * this.ContainerWidth / 100;
        }

        /// <summary>
        /// The table's laid-out width: its preferred width, else the container's.
        /// </summary>
        internal double Width
        {
            get
            {
                if (this.TableFormat.PreferredWidthType == WidthType.Percent)
                    return this.ConvertPercentToPixel(this.TableFormat.PreferredWidth);
                if (this.TableFormat.PreferredWidthType == WidthType.Pixel && this.TableFormat.PreferredWidth > 0)
                    return this.TableFormat.PreferredWidth;
                return this.ContainerWidth;
            }
        }

        /// <summary>
        /// The grid column each row's cells start at: a cell takes ColumnSpan columns, and a cell
        /// spanning rows holds its columns in the rows below, where no cell stands for it.
        /// </summary>
        internal List<int[]> GetGridColumns()
        {
            List<int[]> grid = new List<int[]>();
            List<int> rowsLeft = new List<int>();
            foreach (TableRowAdv row in this.Rows)
            {
                int[] columns = new int[row.Cells.Count];
                int column = 0;
                for (int c = 0; c < row.Cells.Count; c++)
                {
                    while (column < rowsLeft.Count && rowsLeft[column] > 0)
                        column++;
                    columns[c] = column;
                    for (int i = 0; i < Math.Max(1, row.Cells[c].CellFormat.ColumnSpan); i++, column++)
                    {
                        if (column == rowsLeft.Count)
                            rowsLeft.Add(0);
                        rowsLeft[column] = Math.Max(1, row.Cells[c].CellFormat.RowSpan);
                    }
                }
                grid.Add(columns);
                for (int i = 0; i < rowsLeft.Count; i++)
                    rowsLeft[i] = Math.Max(0, rowsLeft[i] - 1);
            }
            return grid;
        }

        /// <summary>
        /// The number of grid columns.
        /// </summary>
        internal int GetGridCount(List<int[]> grid)
        {
            int count = 0;
            for (int r = 0; r < grid.Count; r++)
                for (int c = 0; c < grid[r].Length; c++)
                    count = Math.Max(count, grid[r][c] + Math.Max(1, this.Rows[r].Cells[c].CellFormat.ColumnSpan));
            return count;
        }

        /// <summary>
        /// The width of each grid column: a cell of one column gives its width, else a spanning
        /// cell gives an equal share of its width.
        /// </summary>
        internal double[] GetGridWidths(List<int[]> grid)
        {
            double[] widths = new double[this.GetGridCount(grid)];
            foreach (bool single in new[] { true, false })
                for (int r = 0; r < grid.Count; r++)
                    for (int c = 0; c < grid[r].Length; c++)
                    {
                        TableCellAdv cell = this.Rows[r].Cells[c];
                        int span = Math.Max(1, cell.CellFormat.ColumnSpan);
                        for (int i = grid[r][c]; i < grid[r][c] + span; i++)
                            if (widths[i] == 0 && (span == 1) == single)
                                widths[i] = cell.Width / span;
                    }
            return widths;
        }
    }

    /// <summary>
    /// A table row.
    /// </summary>
    internal class TableRowAdv
    {
        internal TableRowAdv(TableAdv owner)
        {
            this.OwnerTable = owner;
            this.RowFormat = new RowFormat();
            this.RowFormat.OwnerBase = this;
            this.Cells = new List<TableCellAdv>();
        }

        internal TableAdv OwnerTable { get; set; }

        internal RowFormat RowFormat { get; private set; }

        internal List<TableCellAdv> Cells { get; private set; }
    }

    /// <summary>
    /// A table cell: its format and its blocks.
    /// </summary>
    internal class TableCellAdv
    {
        internal TableCellAdv(TableRowAdv owner)
        {
            this.OwnerRow = owner;
            this.CellFormat = new CellFormat();
            this.CellFormat.OwnerBase = this;
            this.Blocks = new List<BlockAdv>();
        }

        internal TableRowAdv OwnerRow { get; set; }

        internal TableAdv OwnerTable { get { return this.OwnerRow == null ? null : this.OwnerRow.OwnerTable; } }

        internal CellFormat CellFormat { get; private set; }

        internal List<BlockAdv> Blocks { get; private set; }

        /// <summary>
        /// The cell's width: its preferred width, else an equal share of the table for each grid
        /// column it spans.
        /// </summary>
        internal double Width
        {
            get
            {
                if (this.CellFormat.PreferredWidthType == WidthType.Percent)
                    return this.ConvertPercentToPixel(this.CellFormat.PreferredWidth);
                if (this.CellFormat.PreferredWidthType == WidthType.Pixel && this.CellFormat.PreferredWidth > 0)
                    return this.CellFormat.PreferredWidth;
                TableAdv table = this.OwnerTable;
                return table.Width / Math.Max(1, table.GetGridCount(table.GetGridColumns())) * Math.Max(1, this.CellFormat.ColumnSpan);
            }
        }

        internal double ConvertPixelToPercent(double value)
        {
            return value / this.OwnerTable.Width * 100;
        }

        internal double ConvertPercentToPixel(double value)
        {
            return value * this.OwnerTable.Width / 100;
        }
    }

    /// <summary>
    /// A place in the text: a paragraph and a character offset in it.
    /// </summary>
    internal class TextPosition
    {
        internal TextPosition(ParagraphAdv paragraph, int offset)
        {
            this.Paragraph = paragraph;
            this.Offset = offset;
        }

        internal ParagraphAdv Paragraph { get; private set; }

        internal int Offset { get; private set; }
    }
}
