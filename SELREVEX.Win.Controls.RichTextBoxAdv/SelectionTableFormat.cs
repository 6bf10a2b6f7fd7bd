namespace SELREVEX.Win.Controls.RichTextBoxAdv
{
    using System.Windows.Media;
    using System.ComponentModel;

    /// <summary>
    /// Represents the table format information of the current selection.
    /// </summary>
    public sealed class SelectionTableFormat : INotifyPropertyChanged
    {
        #region Fields

        /// <summary>
        /// Selection instance.
        /// </summary>
        private SelectionAdv selection;

        /// <summary>
        /// The current table.
        /// </summary>
        private TableAdv table;

        /// <summary>
        /// The left indent of the table.
        /// </summary>
        private double leftIndent = 0.0;

        /// <summary>
        /// The background color of the table.
        /// </summary>
        private Color? background = null;

        /// <summary>
        /// The table alignment.
        /// </summary>
        private TableAlignment? tableAlignment = null;

        /// <summary>
        /// The cell spacing of the table.
        /// </summary>
        private double cellSpacing = 0.0;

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
        /// The preferred width of the table.
        /// </summary>
        private double preferredWidth = 0.0;

        /// <summary>
        /// Specifies the type of preferred width of the table.
        /// </summary>
        private WidthType preferredWidthType;

        /// <summary>
        /// The Rigt To left direction property.
        /// </summary>
        private bool? bidi = null;

        #endregion                

        #region Internal Properties

        /// <summary>
        /// Gets the current selected table.
        /// </summary>
        /// <value>The table.</value>
        internal TableAdv Table
        {
            get { return this.table; }
            set { this.table = value; }
        }

        #endregion

        #region Public Properties
        /// <summary>
        /// Gets or sets left indent value of the current selected table.
        /// </summary>
        /// <value>The left indent.</value>
        public double LeftIndent
        {
            get { return this.leftIndent; }
            set
            {
                // The equality check stops repeated notifications and repeated writes to the
                // selection when the value is unchanged. NaN never equals itself, so assigning NaN
                // always notifies.
                if (value == leftIndent)
                    return;
                this.leftIndent = value;
                this.NotifyPropertyChanged("LeftIndent");
            }
        }

        /// <summary>
        /// Gets or sets formatting of the current selected table.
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
        /// Gets or sets alignment of the table.
        /// </summary>
        /// <value>The table alignment.</value>
        public TableAlignment? TableAlignment
        {
            get { return this.tableAlignment; }
            set
            {
                if (value == this.tableAlignment)
                    return;
                this.tableAlignment = value;
                this.NotifyPropertyChanged("TableAlignment");
            }
        }

        /// <summary>
        /// Gets or sets the cell spacing for the current selected table.
        /// </summary>
        /// <value>The cell spacing.</value>
        public double CellSpacing
        {
            get { return this.cellSpacing; }
            set
            {
                if (value == cellSpacing)
                    return;
                this.cellSpacing = value;
                this.NotifyPropertyChanged("CellSpacing");
            }
        }

        /// <summary>
        /// Gets or sets left margin of the content in the cells.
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
        /// Gets or sets Right margin of the content in the cells.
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
        /// Gets or sets the top margin of the content in the cells.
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
        /// Gets or sets the bottom margin of the content in the cells.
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
        /// Gets or sets preferred width of the table.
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
        public WidthType PreferredWidthType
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

        /// <summary>
        /// Gets or sets right to left direction of the table.
        /// </summary>
        /// <value>
        /// True if Bidi is present.
        /// </value>
        public bool? Bidi
        {
            get { return this.bidi; }
            set
            {
                if (value == this.bidi)
                    return;
                bidi = value;
                this.NotifyPropertyChanged("Bidi");
            }
        }

        #endregion

        #region Constructor
        /// <summary>
        /// Initializes a new instance of the <see cref="SelectionTableFormat"/> class.
        /// </summary>
        /// <param name="selection">The selection.</param>
        internal SelectionTableFormat(SelectionAdv selection)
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
            // Notifications are dropped while the selection is cleared, the control is read-only,
            // no document is loaded or content is being pasted. The exception is formatting
            // retrieval, which still has to reach bound views. The setter has already stored the
            // value, so a dropped notification leaves the field changed but unreported.
            if (this.selection != null)
            {
                if ((this.selection.IsCleared || this.selection.OwnerControl.IsReadOnlyMode || !this.selection.OwnerControl.IsDocumentLoaded || this.selection.OwnerControl.IsPastingContent)
                    && !this.selection.IsRetrieveFormatting)
                    return;
            }
            // Bound views hear of the change before the value is passed to the selection.
            if (this.PropertyChanged != null)
                this.PropertyChanged(this, new PropertyChangedEventArgs(propertyName));
            // Values go back to the selection only when it has a start position and formatting is
            // not being retrieved. Filling this object from the document therefore never writes
            // those values back into it.
            if (this.selection != null && this.selection.Start != null && !this.selection.IsRetrieveFormatting)
            {
                // Background, PreferredWidth and PreferredWidthType have no case here. Changing
                // them only updates bound views.
                if (propertyName != null)
                    switch (propertyName)
                    {
                        case "TableAlignment":
                            // Outside retrieval, TableAlignment must be set to a non-null value.
                            // Reading Value on a null nullable throws InvalidOperationException.
                            this.selection.OnTableAlignment(this.tableAlignment.Value);
                            break;
                        case "LeftIndent":
                            this.selection.OnTableLeftIndent(this.leftIndent);
                            break;
                        case "CellSpacing":
                            this.selection.OnCellSpacing(this.cellSpacing);
                            break;
                        case "LeftMargin":
                            this.selection.OnDefaultCellLeftMargin(this.leftMargin);
                            break;
                        case "RightMargin":
                            this.selection.OnDefaultCellRightMargin(this.rightMargin);
                            break;
                        case "TopMargin":
                            this.selection.OnDefaultCellTopMargin(this.topMargin);
                            break;
                        case "BottomMargin":
                            this.selection.OnDefaultCellBottomMargin(this.bottomMargin);
                            break;
                        // A null Bidi stands for an unknown or mixed direction and is not passed
                        // to the selection.
                        case "Bidi":
                            if (this.bidi != null)
                                this.selection.OnTableBidi(this.bidi.Value);
                            break;
                    }
            }
        }

        /// <summary>
        /// Copies the format to the current selection.
        /// </summary>
        /// <param name="format">The selection format.</param>
        internal void CopyFormat(TableFormat format)
        {
            // These are set through the properties, so each value that changes raises its own
            // notification. Outside retrieval, it also reaches the selection.
            this.LeftIndent = format.LeftIndent;
            // With no shading on the format, the previous background is kept rather than cleared.
            if (format.Shading != null)
                this.Background = format.Shading.BackgroundColor;
            this.TableAlignment = format.TableAlignment;
            this.LeftMargin = format.LeftMargin;
            this.RightMargin = format.RightMargin;
            this.TopMargin = format.TopMargin;
            this.BottomMargin = format.BottomMargin;
            this.CellSpacing = format.CellSpacing;
            this.Bidi = format.Bidi;
        }

        /// <summary>
        /// Clones the format.
        /// </summary>
        /// <param name="format">Selection format instance.</param>
        internal void CloneFormat(SelectionTableFormat format)
        {
            // Copies values from another selection format through the properties, so changed
            // values notify as in CopyFormat. PreferredWidth and PreferredWidthType are not
            // copied.
            this.LeftIndent = format.LeftIndent;
            this.Background = format.Background;
            this.TableAlignment = format.TableAlignment;
            this.LeftMargin = format.LeftMargin;
            this.RightMargin = format.RightMargin;
            this.TopMargin = format.TopMargin;
            this.BottomMargin = format.BottomMargin;
            this.CellSpacing = format.CellSpacing;
            this.Bidi = format.Bidi;
        }

        /// <summary>
        /// Clears the format.
        /// </summary>
        internal void ClearFormat()
        {
            // Writes the fields directly, so nothing is raised and nothing is passed to the
            // selection. Bound views keep showing the old values until the next notification.
            // PreferredWidth and PreferredWidthType keep their values.
            this.Table = null;
            this.background = null;
            this.leftIndent = 0.0;
            this.leftMargin = 0.0;
            this.rightMargin = 0.0;
            this.topMargin = 0.0;
            this.bottomMargin = 0.0;
            this.cellSpacing = 0.0;
            this.tableAlignment = null;
            this.bidi = null;
        }

        /// <summary>
        /// After this, selection is null. Any later setter call then skips both the suppression
        /// check and the write-back, and only raises PropertyChanged.
        /// </summary>
        internal void Dispose()
        {
            this.selection = null;
            this.table = null;
            this.background = null;
            this.tableAlignment = null;
            this.bidi = null;
        }
        #endregion

    }
}
