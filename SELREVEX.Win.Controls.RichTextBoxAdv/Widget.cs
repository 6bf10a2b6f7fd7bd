using System.Collections.Generic;
using System.Windows;

namespace SELREVEX.Win.Controls.RichTextBoxAdv;

internal abstract class Widget : IWidget
{
    /// <summary>
    /// Specifies the location of this widget.
    /// </summary>
    internal Point Location = new Point(default(double), default(double));

    /// <summary>
    /// Specifies the width of this widget.
    /// </summary>
    internal double Width;

    /// <summary>
    /// Specifies the height of this widget.
    /// </summary>
    internal double Height;

    /// <summary>
    /// Collection of child widgets.
    /// </summary>
    internal List<IWidget> ChildWidgets = new List<IWidget>();

    /// <summary>
    /// Parent widget reference.
    /// </summary>
    internal Widget? ContainerWidget;

    /// <summary>
    /// Return the line widget for specified point.
    /// </summary>
    internal abstract LineWidget? GetLineWidget(Point point);

    /// <summary>
    /// Return the <see cref="T:SELREVEX.Win.Controls.RichTextBoxAdv.TableCellWidget" /> under the specified point.
    /// </summary>
    internal abstract TableCellWidget? GetTableCellWidget(Point point, bool pageLayout);

    /// <summary>
    /// Remove this body widget.
    /// </summary>
    internal abstract void RemoveWidget(LayoutViewer viewer);

    /// <summary>
    /// Gets page of the corresponding widget.
    /// </summary>
    internal PageAdv? GetPage()
    {
        PageAdv? result = null;
        // Stops at the nearest BodyWidget; returns null if the parent chain ends before one.
        if (ContainerWidget is BodyWidget)
        {
            result = (ContainerWidget as BodyWidget)!.Page;
        }
        else if (ContainerWidget != null)
        {
            result = ContainerWidget.GetPage();
        }

        return result;
    }

    /// <summary>
    /// Gets table cell widget of the corresponding widget.
    /// </summary>
    internal TableCellWidget? GetCellWidget()
    {
        TableCellWidget result;
        if (ContainerWidget is TableCellWidget)
        {
            result = (ContainerWidget as TableCellWidget)!;
        }
        else
        {
            // Callers must only use this inside a table cell, since every level up dereferences
            // ContainerWidget.
            result = ContainerWidget!.GetCellWidget();
        }

        return result;
    }

    /// <summary>
    /// Update down-level location of the widget.
    /// </summary>
    public void UpdateWidgetLocation(Rect area)
    {
        // Height is left unchanged; only position and width follow the area.
        Location = new Point(area.X, area.Y);
        Width = area.Width;
    }

    /// <summary>
    /// Update down-level location of the widget.
    /// </summary>
    public void UpdateWidgetLocation(Widget widget)
    {
        Location = widget.Location;
        Width = widget.Width;
    }

    /// <summary>
    /// Clears child widget selection highlight.
    /// </summary>
    internal void ClearChildSelectionHighlight(LayoutViewer viewer)
    {
        for (var i = 0; i < ChildWidgets.Count; i++)
        {
            // The line and cell checks come before the general Widget case, so those types use
            // their own clearing; any other widget recurses into its children.
            if (ChildWidgets[i] is LineWidget)
            {
                (ChildWidgets[i] as LineWidget)!.ClearSelectionHighlight(viewer);
            }
            else if (ChildWidgets[i] is TableCellWidget)
            {
                (ChildWidgets[i] as TableCellWidget)!.ClearSelectionHighlight(viewer);
            }
            else if (ChildWidgets[i] is Widget)
            {
                (ChildWidgets[i] as Widget)!.ClearChildSelectionHighlight(viewer);
            }
        }
    }

    /// <summary>
    /// Update the container widget.
    /// </summary>
    internal void UpdateContainerWidget(TableCellWidget cellWidget)
    {
        if (ContainerWidget != null)
        {
            // Detaching happens first, so a move within the same container also works, and an
            // emptied source cell other than the target is disposed.
            ContainerWidget.ChildWidgets.Remove(this);
            ContainerWidget.Height -= Height;
            if (ContainerWidget.ChildWidgets == null || ContainerWidget.ChildWidgets.Count == 0)
            {
                if (ContainerWidget is TableCellWidget && ContainerWidget != cellWidget)
                {
                    (ContainerWidget as TableCellWidget)!.Dispose();
                }
            }
        }

        cellWidget.ChildWidgets.Add(this);
        ContainerWidget = cellWidget;
        var tempY = cellWidget.Location.Y;
        if (cellWidget.ChildWidgets.Count > 1)
        {
            // After the Add, the previous sibling sits at Count - 2, and this widget is stacked
            // directly below it.
            var prevWidget = cellWidget.ChildWidgets[cellWidget.ChildWidgets.Count - 2] as Widget;
            Location = new Point(Location.X, prevWidget!.Location.Y + prevWidget.Height);
            // The cell height runs from the cell top to this widget's bottom, e.g. cell Y 100,
            // previous sibling at 120 with height 30, so this sits at 150; height 40 gives a cell
            // height of 90.
            cellWidget.Height = Location.Y + Height - tempY;
            // The table's rows are relaid from this widget's new top.
            tempY = Location.Y;
        }
        else
        {
            Location = new Point(Location.X, tempY);
            cellWidget.Height = Location.Y + Height - tempY;
        }

        if (this is TableWidget)
        {
            (this as TableWidget)!.UpdateChildLocation(tempY);
        }
    }

    /// <summary>
    /// Update the container widget.
    /// </summary>
    internal void UpdateContainerWidget(BodyWidget bodyWidget, int index)
    {
        if (ContainerWidget != null)
        {
            ContainerWidget.ChildWidgets.Remove(this);
            ContainerWidget.Height -= Height;
            if (ContainerWidget.ChildWidgets == null || ContainerWidget.ChildWidgets.Count == 0)
            {
                if (ContainerWidget is BodyWidget && ContainerWidget != bodyWidget)
                {
                    (ContainerWidget as BodyWidget)!.Dispose();
                }
            }
        }

        // index must be in 0..Count or Insert throws; Location is left unchanged here.
        bodyWidget.ChildWidgets.Insert(index, this);
        bodyWidget.Height += Height;
        ContainerWidget = bodyWidget;
    }
}
