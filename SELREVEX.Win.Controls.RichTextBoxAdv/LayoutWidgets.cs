using System.Collections.Generic;
using System.Linq;
using System.Windows;

// Stand-ins for the layout engine's widgets, pages and comments: no layout is computed here. Each
// class holds what it is given and offers the members the widget code calls.
namespace SELREVEX.Win.Controls.RichTextBoxAdv
{
    /// <summary>
    /// A laid-out piece of the document.
    /// </summary>
    internal interface IWidget
    {
    }

    /// <summary>
    /// A header or footer of a section.
    /// </summary>
    internal class HeaderFooter
    {
        internal HeaderFooter(SectionAdv section)
        {
            this.Section = section;
        }

        internal SectionAdv Section { get; private set; }
    }

    /// <summary>
    /// A comment and the style its marker is drawn with.
    /// </summary>
    internal class CommentAdv
    {
        internal CommentAdv(CommentVisualStyleInternal commentVisualStyle)
        {
            this.CommentVisualStyle = commentVisualStyle;
        }

        internal CommentVisualStyleInternal CommentVisualStyle { get; private set; }
    }

    /// <summary>
    /// A laid-out page: its bounds, its review panel and the comment boxes in it.
    /// </summary>
    internal class PageAdv
    {
        private readonly List<CommentWidget> commentWidgets = new List<CommentWidget>();

        internal PageAdv(Rect boundingRectangle)
        {
            this.BoundingRectangle = boundingRectangle;
        }

        internal Rect BoundingRectangle { get; set; }

        internal ReviewPanelAdv ReviewPanel { get; set; }

        internal double ReviewPanelWidth { get; set; } = 312;

        internal double ReviewPanelMinimumHeight { get; set; } = 60;

        internal List<CommentWidget> CommentWidgets { get { return this.commentWidgets; } }

        /// <summary>
        /// The height the page's comment boxes take, one under another.
        /// </summary>
        internal double ReviewPanelContentHeight
        {
            get { return this.commentWidgets.Sum(widget => widget.VisibleHeight); }
        }

        /// <summary>
        /// Moves the comment boxes after the given one down by delta.
        /// </summary>
        internal void ShiftCommentWidgets(double delta, CommentWidget fromWidget)
        {
            for (int i = this.commentWidgets.IndexOf(fromWidget) + 1; i < this.commentWidgets.Count; i++)
                this.commentWidgets[i].Location = new Point(this.commentWidgets[i].Location.X, this.commentWidgets[i].Location.Y + delta);
        }
    }

    /// <summary>
    /// One laid-out line of a paragraph.
    /// </summary>
    internal class LineWidget : IWidget
    {
        internal bool IsSelectionHighlighted { get; set; }

        internal void ClearSelectionHighlight(LayoutViewer viewer)
        {
            this.IsSelectionHighlighted = false;
        }
    }

    /// <summary>
    /// The body of a page, or of a header or footer.
    /// </summary>
    internal class BodyWidget : Widget
    {
        internal BodyWidget(object node)
        {
            this.Node = node;
        }

        internal object Node { get; private set; }

        internal PageAdv Page { get; set; }

        internal override LineWidget GetLineWidget(Point point)
        {
            return this.ChildWidgets.OfType<Widget>().Select(child => child.GetLineWidget(point)).FirstOrDefault(line => line != null);
        }

        internal override TableCellWidget GetTableCellWidget(Point point, bool pageLayout)
        {
            return this.ChildWidgets.OfType<Widget>().Select(child => child.GetTableCellWidget(point, pageLayout)).FirstOrDefault(cell => cell != null);
        }

        internal override void RemoveWidget(LayoutViewer viewer)
        {
            this.ClearChildSelectionHighlight(viewer);
            this.ChildWidgets.Clear();
        }

        internal void Dispose()
        {
            this.ChildWidgets.Clear();
            this.ContainerWidget = null;
            this.Page = null;
        }
    }

    /// <summary>
    /// A laid-out table cell.
    /// </summary>
    internal class TableCellWidget : Widget
    {
        internal bool IsSelectionHighlighted { get; set; }

        internal override LineWidget GetLineWidget(Point point)
        {
            return this.ChildWidgets.OfType<Widget>().Select(child => child.GetLineWidget(point)).FirstOrDefault(line => line != null);
        }

        internal override TableCellWidget GetTableCellWidget(Point point, bool pageLayout)
        {
            return new Rect(this.Location, new Size(this.Width, this.Height)).Contains(point) ? this : null;
        }

        internal override void RemoveWidget(LayoutViewer viewer)
        {
            this.ClearSelectionHighlight(viewer);
            if (this.ContainerWidget != null)
                this.ContainerWidget.ChildWidgets.Remove(this);
        }

        internal void ClearSelectionHighlight(LayoutViewer viewer)
        {
            this.IsSelectionHighlighted = false;
            this.ClearChildSelectionHighlight(viewer);
        }

        internal void Dispose()
        {
            this.ChildWidgets.Clear();
            this.ContainerWidget = null;
        }
    }

    /// <summary>
    /// A laid-out table; its child widgets are its cells.
    /// </summary>
    internal class TableWidget : Widget
    {
        internal override LineWidget GetLineWidget(Point point)
        {
            return this.ChildWidgets.OfType<Widget>().Select(child => child.GetLineWidget(point)).FirstOrDefault(line => line != null);
        }

        internal override TableCellWidget GetTableCellWidget(Point point, bool pageLayout)
        {
            return this.ChildWidgets.OfType<Widget>().Select(child => child.GetTableCellWidget(point, pageLayout)).FirstOrDefault(cell => cell != null);
        }

        internal override void RemoveWidget(LayoutViewer viewer)
        {
            this.ClearChildSelectionHighlight(viewer);
            if (this.ContainerWidget != null)
                this.ContainerWidget.ChildWidgets.Remove(this);
        }

        /// <summary>
        /// Moves the table to a new top, its cells keeping their offsets from it.
        /// </summary>
        internal void UpdateChildLocation(double top)
        {
            double delta = top - this.Location.Y;
            this.Location = new Point(this.Location.X, top);
            foreach (Widget child in this.ChildWidgets.OfType<Widget>())
                child.Location = new Point(child.Location.X, child.Location.Y + delta);
        }
    }

    /// <summary>
    /// A comment's box in the review panel.
    /// </summary>
    internal class CommentWidget : Widget
    {
        internal CommentWidget(CommentAdv comment, PageAdv page)
        {
            this.Comment = comment;
            this.Page = page;
        }

        internal CommentAdv Comment { get; private set; }

        internal PageAdv Page { get; private set; }

        internal double VisibleHeight { get; set; }

        internal override LineWidget GetLineWidget(Point point)
        {
            return null;
        }

        internal override TableCellWidget GetTableCellWidget(Point point, bool pageLayout)
        {
            return null;
        }

        internal override void RemoveWidget(LayoutViewer viewer)
        {
            if (this.Page != null)
                this.Page.CommentWidgets.Remove(this);
        }
    }
}
