namespace SELREVEX.Win.Controls.RichTextBoxAdv
{
    using System.ComponentModel;

    /// <summary>
    /// Represents the row format information of the current selection.
    /// </summary>
    public sealed class SelectionRowFormat : INotifyPropertyChanged
    {
        #region Fields

        /// <summary>
        /// Selection instance.
        /// </summary>
        private SelectionAdv selection;
        /// <summary>
        /// The height of the row.
        /// </summary>
        private double height = 0.0;

        /// <summary>
        /// The height type of the row.
        /// </summary>
        private HeightType? heightType = null;

        /// <summary>
        /// Set the row as header row.
        /// </summary>
        private bool? isHeader = null;

        /// <summary>
        /// To allow the row breaks accross pages.
        /// </summary>
        private bool? allowRowBreakAcrossPages = null;

        #endregion

        #region Public Properties
        /// <summary>
        /// Gets or sets height of the current selected row.
        /// </summary>
        /// <value>The height.</value>
        public double Height
        {
            get { return this.height; }
            set
            {
                if (value == height)
                    return;
                this.height = value;
                this.NotifyPropertyChanged("Height");
            }
        }

        /// <summary>
        /// Gets or sets height type of the current selected row.
        /// </summary>
        /// <value>The type of the height.</value>
        public HeightType? HeightType
        {
            get { return this.heightType; }
            set
            {
                if (value == this.heightType)
                    return;
                this.heightType = value;
                this.NotifyPropertyChanged("HeightType");
            }
        }

        /// <summary>
        /// Gets or sets a value indicating whether this row is header row.
        /// </summary>
        /// <value><c>true</c> if this instance is header; otherwise, <c>false</c>.</value>
        public bool? IsHeader
        {
            get { return this.isHeader; }
            set
            {
                if (value == isHeader)
                    return;
                this.isHeader = value;
                this.NotifyPropertyChanged("IsHeader");
            }
        }

        /// <summary>
        /// Gets or sets a value indicating whether this instance allow row to break across pages when table spans are multiple pages.
        /// </summary>
        /// <value><c>true</c> if allow break across pages; otherwise, <c>false</c>.</value>
        public bool? AllowBreakAcrossPages
        {
            get { return this.allowRowBreakAcrossPages; }
            set
            {
                if (value == allowRowBreakAcrossPages)
                    return;
                this.allowRowBreakAcrossPages = value;
                this.NotifyPropertyChanged("AllowBreakAcrossPages");
            }
        }
        #endregion

        #region Constructor
        /// <summary>
        /// Initializes a new instance of the <see cref="SelectionRowFormat"/> class.
        /// </summary>
        /// <param name="selection">The selection.</param>
        internal SelectionRowFormat(SelectionAdv selection)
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

        #region Methods
        /// <summary>
        /// Notifies a property changed.
        /// </summary>
        /// <param name="propertyName">Name of the property.</param>
        private void NotifyPropertyChanged(string propertyName)
        {
            if (this.selection != null)
            {
                // Same suppression rule as the table and cell formats. Notifications are skipped
                // while the selection is cleared, read-only, unloaded or pasting, except during
                // formatting retrieval.
                if ((this.selection.IsCleared || this.selection.OwnerControl.IsReadOnlyMode || !this.selection.OwnerControl.IsDocumentLoaded || this.selection.OwnerControl.IsPastingContent)
                    && !this.selection.IsRetrieveFormatting)
                    return;
            }
            if (this.PropertyChanged != null)
                this.PropertyChanged(this, new PropertyChangedEventArgs(propertyName));
            // Row values reach the selection only outside retrieval and when it has a start
            // position.
            if (this.selection != null && this.selection.Start != null && !this.selection.IsRetrieveFormatting)
            {
                if (propertyName != null)
                    switch (propertyName)
                    {
                        case "Height":
                            this.selection.OnRowHeight(this.height);
                            break;
                        case "HeightType":
                            // Outside retrieval, HeightType, IsHeader and AllowBreakAcrossPages
                            // must be set to non-null values here. Value on null throws
                            // InvalidOperationException.
                            this.selection.OnRowHeightType(this.heightType.Value);
                            break;
                        case "IsHeader":
                            this.selection.OnHeader(this.isHeader.Value);
                            break;
                        case "AllowBreakAcrossPages":
                            this.selection.OnAllowBreakAcrossPages(this.allowRowBreakAcrossPages.Value);
                            break;
                    }
            }
        }

        /// <summary>
        /// Copies the format.
        /// </summary>
        /// <param name="format">The format.</param>
        internal void CopyFormat(RowFormat format)
        {
            // Each property notifies separately when its value changes.
            this.Height = format.Height;
            this.HeightType = format.HeightType;
            this.AllowBreakAcrossPages = format.AllowBreakAcrossPages;
            this.IsHeader = format.IsHeader;
        }

        /// <summary>
        /// Combines the format for multiple selection rows.
        /// </summary>
        /// <param name="format">The format.</param>
        internal void CombineFormat(RowFormat format)
        {
            // NaN height and null values mean the selected rows differ and stay that way for the
            // remaining rows. Example: heights 20, 20, 30 give 20, 20, then NaN. Without the IsNaN
            // test, every later row would notify again, since NaN never equals itself.
            if (!double.IsNaN(this.Height) && this.Height != format.Height)
                this.Height = double.NaN;
            if (this.HeightType != null && this.HeightType != format.HeightType)
                this.HeightType = null;
            if (this.AllowBreakAcrossPages != null && this.AllowBreakAcrossPages != format.AllowBreakAcrossPages)
                this.AllowBreakAcrossPages = null;
            if (this.IsHeader != null && this.IsHeader != format.IsHeader)
                this.IsHeader = null;
        }
        /// <summary>
        /// Clears the row format.
        /// </summary>
        internal void ClearRowFormat()
        {
            // The blank starting state for combining rows. Assigning NaN always notifies, even if
            // Height is already NaN.
            this.Height = double.NaN;
            this.HeightType = null;
            this.AllowBreakAcrossPages = null;
            this.IsHeader = null;
        }

        /// <summary>
        /// Clears the format.
        /// </summary>
        internal void ClearFormat()
        {
            // Resets the fields to zero and null silently, unlike ClearRowFormat, which notifies
            // and uses NaN.
            this.height = 0.0;
            this.heightType = null;
            this.allowRowBreakAcrossPages = null;
            this.isHeader = null;
        }

        /// <summary>
        /// Height is left as it is. Later setter calls only raise PropertyChanged.
        /// </summary>
        internal void Dispose()
        {
            this.selection = null;
            this.heightType = null;
            this.allowRowBreakAcrossPages = null;
            this.isHeader = null;
        }
        #endregion
    }
}
