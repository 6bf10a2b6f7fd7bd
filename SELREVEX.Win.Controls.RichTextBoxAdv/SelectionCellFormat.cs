namespace SELREVEX.Win.Controls.RichTextBoxAdv
{
    using System.Windows.Media;
    using System.ComponentModel;

    /// <summary>
    /// Represents the cell format information of the current selection.
    /// </summary>
    public sealed class SelectionCellFormat : INotifyPropertyChanged
    {
        #region Fields
        /// <summary>
        /// Selection instance.
        /// </summary>
        private SelectionAdv selection;
        /// <summary>
        /// The vertical alignment content in the cell.
        /// </summary>
        private CellVerticalAlignment? verticalAlignment = null;

        /// <summary>
        /// The left margin.
        /// </summary>
        private double leftMargin = 0.0;

        /// <summary>
        /// The right margin.
        /// </summary>
        private double rightMargin = 0.0;

        /// <summary>
        /// The top margin.
        /// </summary>
        private double topMargin = 0.0;

        /// <summary>
        /// The bottom margin.
        /// </summary>
        private double bottomMargin = 0.0;

        /// <summary>
        /// The background color of the cell.        
        /// </summary>
        private Color? background = null;

        /// <summary>
        /// The preferred width of the cell.
        /// </summary>
        private double preferredWidth = 0.0;

        /// <summary>
        /// Specifies the type of preferred width of the cell.
        /// </summary>
        private WidthType? preferredWidthType = null;

        #endregion
        #region Public Properties
        /// <summary>
        /// Gets or sets the alignment position of the cell.
        /// </summary>
        /// <value>The cell vertical alignment.</value>
        public CellVerticalAlignment? VerticalAlignment
        {
            get { return this.verticalAlignment; }
            set
            {
                if (this.verticalAlignment == value)
                    return;
                this.verticalAlignment = value;
                this.NotifyPropertyChanged("VerticalAlignment");
            }
        }

        /// <summary>
        /// Gets or sets left margin of the cell.
        /// </summary>
        /// <value>The left margin.</value>
        public double LeftMargin
        {
            get { return this.leftMargin; }
            set
            {
                if (value == leftMargin)
                    return;
                this.leftMargin = value;
                this.NotifyPropertyChanged("LeftMargin");
            }
        }

        /// <summary>
        /// Gets or sets Right margin of the cell.
        /// </summary>
        /// <value>The right margin.</value>
        public double RightMargin
        {
            get { return this.rightMargin; }
            set
            {
                if (value == rightMargin)
                    return;
                this.rightMargin = value;
                this.NotifyPropertyChanged("RightMargin");
            }
        }

        /// <summary>
        /// Gets or sets the top margin of the cell.
        /// </summary>
        /// <value>The top margin.</value>
        public double TopMargin
        {
            get { return this.topMargin; }
            set
            {
                if (value == topMargin)
                    return;
                this.topMargin = value;
                this.NotifyPropertyChanged("TopMargin");
            }
        }

        /// <summary>
        /// Gets or sets the bottom margin of the cell.
        /// </summary>
        /// <value>The bottom margin.</value>
        public double BottomMargin
        {
            get { return this.bottomMargin; }
            set
            {
                if (value == bottomMargin)
                    return;
                this.bottomMargin = value;
                this.NotifyPropertyChanged("BottomMargin");
            }
        }

        /// <summary>
        /// Gets or sets the background.
        /// </summary>
        /// <value>The background.</value>
        internal Color? Background
        {
            get { return this.background; }
            set
            {
                if (this.background == value)
                    return;
                this.background = value;
                this.NotifyPropertyChanged("Background");
            }
        }

        /// <summary>
        /// Gets or sets the width of the preferred cell.
        /// </summary>
        /// <value>The width of the preferred.</value>
        public double PreferredWidth
        {
            get { return this.preferredWidth; }
            set
            {
                if (value == this.preferredWidth)
                    return;
                this.preferredWidth = value;
                this.NotifyPropertyChanged("PreferredWidth");
            }
        }

        /// <summary>
        /// Gets or sets the type of the preferred width.
        /// </summary>
        /// <value>The type of the preferred width.</value>
        public WidthType? PreferredWidthType
        {
            get { return this.preferredWidthType; }
            set
            {
                if (value == this.preferredWidthType)
                    return;
                this.preferredWidthType = value;
                this.NotifyPropertyChanged("PreferredWidthType");
            }
        }
        #endregion
        #region Constructor
        /// <summary>
        /// Initializes a new instance of the <see cref="SelectionCellFormat"/> class.
        /// </summary>
        /// <param name="selection">The selection.</param>
        internal SelectionCellFormat(SelectionAdv selection)
        {
            this.selection = selection;
        }
        #endregion

        #region Events

        /// <summary>
        /// Occurs when a property value changes. 
        /// </summary>
        public event PropertyChangedEventHandler PropertyChanged;

        #endregion

        #region  Methods
        /// <summary>
        /// Notifies a property changed.
        /// </summary>
        /// <param name="propertyName">Name of the property.</param>
        private void NotifyPropertyChanged(string propertyName)
        {
            if (this.selection != null)
            {
                // Same suppression rule as the other selection formats. While the selection is
                // cleared, read-only, unloaded or pasting, nothing is raised unless formatting is
                // being retrieved.
                if ((this.selection.IsCleared || this.selection.OwnerControl.IsReadOnlyMode || !this.selection.OwnerControl.IsDocumentLoaded || this.selection.OwnerControl.IsPastingContent)
                    && !this.selection.IsRetrieveFormatting)
                    return;
            }
            if (this.PropertyChanged != null)
                this.PropertyChanged(this, new PropertyChangedEventArgs(propertyName));
            if (this.selection != null && this.selection.Start != null && !this.selection.IsRetrieveFormatting)
            {
                // Background, PreferredWidth and PreferredWidthType have no case here, so changes
                // to them reach bound views only.
                if (propertyName != null)
                    switch (propertyName)
                    {
                        case "VerticalAlignment":
                            // Outside retrieval, VerticalAlignment must be set to a non-null
                            // value. Value on a null nullable throws InvalidOperationException.
                            this.selection.OnCellContentVerticalAlignment(this.verticalAlignment.Value);
                            break;
                        case "LeftMargin":
                            this.selection.OnCellLeftMargin(this.leftMargin);
                            break;
                        case "RightMargin":
                            this.selection.OnCellRightMargin(this.rightMargin);
                            break;
                        case "TopMargin":
                            this.selection.OnCellTopMargin(this.topMargin);
                            break;
                        case "BottomMargin":
                            this.selection.OnCellBottomMargin(this.bottomMargin);
                            break;
                    }
            }
        }

        /// <summary>
        /// Copies the format.
        /// </summary>
        /// <param name="format">The format.</param>
        internal void CopyFormat(CellFormat format)
        {
            this.LeftMargin = format.LeftMargin;
            this.RightMargin = format.RightMargin;
            this.TopMargin = format.TopMargin;
            this.BottomMargin = format.BottomMargin;
            // format.Shading is read without a null check, so the cell format passed in needs
            // shading.
            this.Background = format.Shading.BackgroundColor;
            this.VerticalAlignment = format.VerticalAlignment;
        }

        /// <summary>
        /// Clears the cell format.
        /// </summary>
        internal void ClearCellFormat()
        {
            // Sets the blank state through the setters: NaN for margins and null for the rest.
            // Because NaN never equals the stored value, each margin notifies even when it is
            // already NaN.
            this.LeftMargin = double.NaN;
            this.RightMargin = double.NaN;
            this.TopMargin = double.NaN;
            this.BottomMargin = double.NaN;
            this.Background = null;
            this.VerticalAlignment = null;
        }

        /// <summary>
        /// Combines the format for multiple selection cells.
        /// </summary>
        /// <param name="format">The format.</param>
        internal void CombineFormat(CellFormat format)
        {
            // NaN marks a value that differs across the selected cells. The IsNaN test keeps it
            // sticky and avoids a fresh notification for every later cell, since assigning NaN
            // always notifies. Example: left margins 5, 5, 7 give 5, then 5, then NaN, and further
            // cells leave NaN alone.
            if (!double.IsNaN(this.LeftMargin) && this.LeftMargin != format.LeftMargin)
                this.LeftMargin = double.NaN;
            if (!double.IsNaN(this.TopMargin) && this.TopMargin != format.TopMargin)
                this.TopMargin = double.NaN;
            if (!double.IsNaN(this.RightMargin) && this.RightMargin != format.RightMargin)
                this.RightMargin = double.NaN;
            if (!double.IsNaN(this.BottomMargin) && this.BottomMargin != format.BottomMargin)
                this.BottomMargin = double.NaN;
            // A null background or vertical alignment likewise means the cells disagree. Once
            // null, later cells are not compared.
            if (this.Background != null && this.Background != format.Shading.BackgroundColor)
                this.Background = null;
            if (this.VerticalAlignment != null && this.VerticalAlignment != format.VerticalAlignment)
                this.VerticalAlignment = null;
        }

        /// <summary>
        /// Clears the format.
        /// </summary>
        internal void ClearFormat()
        {
            // Resets the fields to zero and null without raising notifications or writing to the
            // selection. This differs from ClearCellFormat, which uses the NaN blank state and
            // notifies. Preferred width fields are not reset.
            this.background = null;
            this.bottomMargin = 0.0;
            this.leftMargin = 0.0;
            this.rightMargin = 0.0;
            this.topMargin = 0.0;
            this.verticalAlignment = null;
        }

        /// <summary>
        /// Releases the selection so later setter calls only raise PropertyChanged.
        /// </summary>
        internal void Dispose()
        {
            this.selection = null;
            this.background = null;
            this.verticalAlignment = null;
        }
        #endregion
    }
}
