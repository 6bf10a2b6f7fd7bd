/*
 * Runs a table properties dialog that loads the formatting of the table, row and cell holding the
 * selection into bindable properties, lets the user edit them, and applies only what changed. When
 * the template is applied, OnApplyTemplate hooks up the template parts. WireUpEventsAndBindings
 * then finds the selected cell and copies its table, cell and row formats in with skipUpdating
 * raised, so loading triggers none of the change side effects. While the user edits,
 * NotifyPropertyChanged raises PropertyChanged and then, unless skipUpdating is set, converts
 * widths between pixels and percent, picks height and width types, and enables or disables the
 * indent box. The apply button compares the edited values with the document, builds TableFormat,
 * RowFormat and CellFormat objects only where needed, and hands them to the selection in one call;
 * UnwireEventsAndBindings then clears the per-session state.
 */
using System.Windows;
using System.Windows.Controls;
using System.ComponentModel;
using System;

namespace SELREVEX.Win.Controls.RichTextBoxAdv
{    public sealed class TableDialog : Dialog, INotifyPropertyChanged
    {
        #region Fields
        /// <summary>
        /// Raised while values are loaded or while a follow-up sets a dependent property, so
        /// NotifyPropertyChanged still raises PropertyChanged but skips its conversions and
        /// follow-up settings; the width type setters restore the earlier value afterwards instead
        /// of clearing it.
        /// </summary>
        private bool skipUpdating = false;

        /// <summary>
        /// When false, applying copies the table's current shading and borders into the new table
        /// format; when true, the reset and shading state of the borders and shading dialog goes
        /// with the change instead.
        /// </summary>
        internal bool IsTableBordersAndShadingUpdated = false;

        /// <summary>
        /// When false, applying sets Borders and Shading of the pending cell format to null, so
        /// each selected cell keeps its own.
        /// </summary>
        internal bool IsCellBordersAndShadingUpdated = false;

        /// <summary>
        /// When false, applying copies cell spacing, AllowAutoFit and margins from the current
        /// table into the new table format.
        /// </summary>
        internal bool IsTableOptionsUpdated = false;

        /// <summary>
        /// Window hosting the table options, borders and shading, and cell options dialogs; created
        /// on first use through OptionDialogWindow and closed in Dispose.
        /// </summary>
        private DialogWindow optionDialogWindow;

        /// <summary>
        /// Pending table format; null means no table change is pending. The TableFormat property
        /// creates it on first read, and applying also creates it when the edited values differ
        /// from the table.
        /// </summary>
        private TableFormat tableFormat;

        /// <summary>
        /// Pending cell format, following the same null rule as tableFormat.
        /// </summary>
        private CellFormat cellFormat;
        #endregion

        #region Internal properties
        /// <summary>
        /// Creates the window on first access for the owning editor, then returns that same
        /// instance until Dispose drops it.
        /// </summary>
        internal DialogWindow OptionDialogWindow
        {
            get
            {
                if (optionDialogWindow == null)
                    optionDialogWindow = new DialogWindow(this.RichTextBoxAdv);
                return optionDialogWindow;
            }
        }

        /// <summary>
        /// Reading this property creates the pending table format, which makes applying send a
        /// table format even when no table value on this dialog changed.
        /// </summary>
        internal TableFormat TableFormat
        {
            get
            {
                if (tableFormat == null)
                    tableFormat = new TableFormat();
                return tableFormat;
            }
        }

        /// <summary>
        /// Reading this property likewise creates the pending cell format, so applying then sends a
        /// cell format.
        /// </summary>
        internal CellFormat CellFormat
        {
            get
            {
                if (cellFormat == null)
                    cellFormat = new CellFormat();
                return cellFormat;
            }
        }

        /// <summary>
        /// Cell whose table is the selection's table, found by WireUpEventsAndBindings and cleared
        /// by UnwireEventsAndBindings; width conversions and applying read it, so both need it set.
        /// </summary>
        internal TableCellAdv SelectedCell;
        #endregion

        #region Public properties
        /// <summary>
        /// Holds either pixels or percent, as chosen by TablePreferredWidthType; a change of that
        /// type converts it in NotifyPropertyChanged.
        /// </summary>
        private double tablePreferredWidth = 0;
		/// <summary>
		/// Gets or sets the table preferred width.
		/// </summary>
		/// <value>The table preferred width.</value>
        public double TablePreferredWidth
        {
            get { return tablePreferredWidth; }
            set 
            {
                tablePreferredWidth = value;
                NotifyPropertyChanged("TablePreferredWidth");
            }
        }

        private WidthType tablePreferredWidthType = WidthType.Auto;
		/// <summary>
		/// Gets or sets the type of the table preferred width.
		/// </summary>
		/// <value>The type of the table preferred width.</value>
        public WidthType TablePreferredWidthType
        {
            get { return tablePreferredWidthType; }
            set
            {
                // As the cell's: switching from or to Auto keeps the number as it is.
                bool wasSkipping = skipUpdating;
                // The earlier skip state is kept, so a change made while loading or inside another
                // follow-up stays guarded. For example, Pixel to Percent with no outer guard
                // leaves this false and the width is converted, while Auto to Pixel sets it and
                // the number stays.
                skipUpdating = wasSkipping || tablePreferredWidthType == WidthType.Auto || value == WidthType.Auto;
                tablePreferredWidthType = value;
                NotifyPropertyChanged("TablePreferredWidthType");
                // Restoring rather than clearing keeps an outer guard in place, as when the
                // HasTableWidth follow-up sets this type.
                skipUpdating = wasSkipping;
            }
        }

        /// <summary>
        /// Alignment as shown in the dialog; with Bidi set, Left and Right are mirrored from the
        /// document's alignment, and GetLogicalTableAlignment maps them back.
        /// </summary>
        private TableAlignment tableAlignment = TableAlignment.Left;
		/// <summary>
		/// Gets or sets the table alignment.
		/// </summary>
		/// <value>The table alignment.</value>
        public TableAlignment TableAlignment
        {
            get { return tableAlignment; }
            set 
            {
                tableAlignment = value;
                NotifyPropertyChanged("TableAlignment");
            }
        }

        /// <summary>
        /// Applied only when the logical alignment is Left; otherwise the indent is cleared from
        /// the pending table format.
        /// </summary>
        private double leftIndent = 0;
		/// <summary>
		/// Gets or sets the left indent.
		/// </summary>
		/// <value>The left indent.</value>
        public double LeftIndent
        {
            get { return leftIndent; }
            set 
            {
                leftIndent = value;
                NotifyPropertyChanged("LeftIndent");
            }
        }

        /// <summary>
        /// Setting this to true switches TablePreferredWidthType to Pixel in NotifyPropertyChanged
        /// under skipUpdating, so the number is not converted.
        /// </summary>
        private bool hasTableWidth = false;
		/// <summary>
		/// Gets or sets a value indicating whether this instance has table width.
		/// </summary>
		/// <value>
		/// 	<c>true</c> if this instance has table width; otherwise, <c>false</c>.
		/// </value>
        public bool HasTableWidth
        {
            get { return hasTableWidth; }
            set 
            {
                hasTableWidth = value;
                NotifyPropertyChanged("HasTableWidth");
            }
        }

		/// <summary>
		/// Right-to-left flag for the table; it decides how TableAlignment maps to the document and
		/// which indent label RefreshDialog shows.
		/// </summary>
		private bool bidi = false;

		/// <summary>
		/// Gets or sets the bidi.
		/// </summary>
		/// <value>The bidi.</value>
        public bool Bidi
        {
            get { return bidi; }
            set 
            {
                bidi = value;
                NotifyPropertyChanged("Bidi");
            }
        }

        /// <summary>
        /// Applied only when HasRowHeight is true and the value is at least 1.33; a smaller value
        /// makes applying set an Auto height.
        /// </summary>
        private double rowHeight = 0;
		/// <summary>
		/// Gets or sets the height of the row.
		/// </summary>
		/// <value>The height of the row.</value>
        public double RowHeight
        {
            get { return rowHeight; }
            set 
            {
                rowHeight = value;
                NotifyPropertyChanged("RowHeight");
            }
        }

        /// <summary>
        /// Set to Atleast by NotifyPropertyChanged when HasRowHeight becomes true outside loading.
        /// </summary>
        private HeightType rowHeightType = HeightType.Auto;
		/// <summary>
		/// Gets or sets the type of the row height.
		/// </summary>
		/// <value>The type of the row height.</value>
        public HeightType RowHeightType
        {
            get { return rowHeightType; }
            set 
            {
                rowHeightType = value;
                NotifyPropertyChanged("RowHeightType");
            }
        }

        /// <summary>
        /// A null value is left out of the new RowFormat when applying, so this dialog does not set
        /// it on the row format.
        /// </summary>
        private bool? allowRowBreakAcrossPages = null;
		/// <summary>
		/// Gets or sets the allow breaking row across pages.
		/// </summary>
		/// <value>The allow breaking row across pages.</value>
        public bool? AllowBreakAcrossPages
        {
            get { return allowRowBreakAcrossPages; }
            set
            {
                allowRowBreakAcrossPages = value;
                NotifyPropertyChanged("AllowBreakAcrossPages");
            }
        }

        /// <summary>
        /// As with AllowBreakAcrossPages, a null value is not written into the new RowFormat.
        /// </summary>
        private bool? isHeader = null;
		/// <summary>
		/// Gets or sets a value indicating whether this instance is header.
		/// </summary>
		/// <value><c>true</c> if this instance is header; otherwise, <c>false</c>.</value>
        public bool? IsHeader
        {
            get { return isHeader; }
            set
            {
                isHeader = value;
                NotifyPropertyChanged("IsHeader");
            }
        }

        /// <summary>
        /// Loaded as true whenever the row's height type is not Auto. When it is set to true
        /// outside loading, NotifyPropertyChanged sets RowHeightType to Atleast, while false or
        /// null leaves the type alone.
        /// </summary>
        private bool? hasRowHeight = null;
		/// <summary>
		/// Gets or sets a value indicating whether this instance has row height.
		/// </summary>
		/// <value><c>true</c> if this instance has row height; otherwise, <c>false</c>.</value>
        public bool? HasRowHeight
        {
            get { return hasRowHeight; }
            set
            {
                hasRowHeight = value;
                NotifyPropertyChanged("HasRowHeight");
            }
        }

        /// <summary>
        /// Holds pixels or percent, as chosen by CellPreferredWidthType; it is converted through
        /// SelectedCell when that type changes between units.
        /// </summary>
        private double cellPreferredWidth = 0;
		/// <summary>
		/// Gets or sets the preferred width of the cell.
		/// </summary>
		/// <value>The preferred width of the cell.</value>
        public double CellPreferredWidth
        {
            get { return cellPreferredWidth; }
            set 
            {
                cellPreferredWidth = value;
                NotifyPropertyChanged("CellPreferredWidth");
            }
        }

        /// <summary>
        /// Has no initializer, so it starts at the enum's default value, whereas the table's width
        /// type starts at Auto.
        /// </summary>
        private WidthType cellPreferredWidthType;
		/// <summary>
		/// Gets or sets the type of the cell preferred width.
		/// </summary>
		/// <value>The type of the cell preferred width.</value>
        public WidthType CellPreferredWidthType
        {
            get { return cellPreferredWidthType; }
            set
            {
                // An Auto width has no unit, so switching from or to Auto keeps the number as it
                // is.
                bool wasSkipping = skipUpdating;
                skipUpdating = wasSkipping || cellPreferredWidthType == WidthType.Auto || value == WidthType.Auto;
                cellPreferredWidthType = value;
                NotifyPropertyChanged("CellPreferredWidthType");
                skipUpdating = wasSkipping;
            }
        }

        /// <summary>
        /// Applying writes this value into the pending cell format whenever one exists.
        /// </summary>
        private CellVerticalAlignment? cellContentAlignment = null;
		/// <summary>
		/// Gets or sets the content alignment of the cell.
		/// </summary>
		/// <value>The cell content alignment.</value>
        public CellVerticalAlignment? CellContentAlignment
        {
            get { return cellContentAlignment; }
            set
            {
                cellContentAlignment = value;
                NotifyPropertyChanged("CellContentAlignment");
            }
        }

        /// <summary>
        /// Loaded from whether the cell sets a preferred width at all, even an Auto one; turning it
        /// on while the type is Auto switches the type to Pixel.
        /// </summary>
        private bool? hasCellWidth = null;
		/// <summary>
		/// Gets or sets a value indicating whether this instance has cell width.
		/// </summary>
		/// <value><c>true</c> if this instance has cell width; otherwise, <c>false</c>.</value>
        public bool? HasCellWidth
        {
            get { return hasCellWidth; }
            set
            {
                hasCellWidth = value;
                NotifyPropertyChanged("HasCellWidth");
            }
        }
        #endregion

        #region Constructor
        /// <summary>
        /// Initializes a new instance of the TableDialog.
        /// </summary>
        public TableDialog()
            : this(null)
        {
        }

        /// <summary>
        /// Sets DefaultStyleKey so the control looks up the style keyed by TableDialog instead of a
        /// base class style.
        /// </summary>
        internal TableDialog(SfRichTextBoxAdv owner)
            : base(owner)
        {
            this.DefaultStyleKey = typeof(TableDialog);
        }
        #endregion

        #region Static constructor
        static TableDialog()
        {
            // Overrides the metadata once for the type, matching the per-instance DefaultStyleKey
            // set in the constructor.
            FrameworkElement.DefaultStyleKeyProperty.OverrideMetadata(typeof(TableDialog), new FrameworkPropertyMetadata(typeof(TableDialog)));
        }
        #endregion

        #region Events
		/// <summary>
		/// Occurs when a property value changes.
		/// </summary>
        public event PropertyChangedEventHandler PropertyChanged;
        #endregion

        #region Overrides
		/// <summary>
		/// When overridden in a derived class, is invoked whenever application code or internal processes (such as a rebuilding layout pass) call <see cref="M:System.Windows.Controls.Control.ApplyTemplate"/>. In simplest terms, this means the method is called just before a UI element displays in an application. For more information, see Remarks.
		/// </summary>
        public override void OnApplyTemplate()
        {
            // Each part is optional: a template without a given part just lacks that behavior.
            base.OnApplyTemplate();

            // Both direction radio buttons share the same handlers; Checked also refreshes the
            // indent label and indent box, while Click only swaps the alignment.
            RadioButton PART_RtlRadioButton = (this.GetTemplateChild("PART_RtlRadioButton") as RadioButton);
            if (PART_RtlRadioButton != null)
            {
                PART_RtlRadioButton.Checked += new RoutedEventHandler(RadioButton_Checked);
                PART_RtlRadioButton.Click   += new RoutedEventHandler(RadioButton_Click);
            }

            RadioButton PART_LtrRadioButton = (this.GetTemplateChild("PART_LtrRadioButton") as RadioButton);
            if (PART_LtrRadioButton != null)
            {
                PART_LtrRadioButton.Checked += new RoutedEventHandler(RadioButton_Checked);
                PART_LtrRadioButton.Click   += new RoutedEventHandler(RadioButton_Click);
            }

            Button PART_BordersShadingButton = (this.GetTemplateChild("PART_BordersShadingButton") as Button);
            if (PART_BordersShadingButton != null)
            {
                PART_BordersShadingButton.Click += new RoutedEventHandler(BordersShadingButton_Click);
            }

            Button PART_CellOptionsButton = (this.GetTemplateChild("PART_CellOptionsButton") as Button);
            if (PART_CellOptionsButton != null)
            {
                PART_CellOptionsButton.Click += new RoutedEventHandler(CellOptionsButton_Click);
            }

            Button PART_TableOptionsButton = (this.GetTemplateChild("PART_TableOptionsButton") as Button);
            if (PART_TableOptionsButton != null)
            {
                PART_TableOptionsButton.Click += new RoutedEventHandler(TableOptionsButton_Click);
            }

            Button PART_ApplyTablePropertiesButton = (this.GetTemplateChild("PART_ApplyTablePropertiesButton") as Button);
            if (PART_ApplyTablePropertiesButton != null)
            {
                PART_ApplyTablePropertiesButton.Click += new RoutedEventHandler(ApplyTablePropertiesButton_Click);
            }

            Button PART_CancelButton = (this.GetTemplateChild("PART_CancelButton") as Button);
            if (PART_CancelButton != null)
            {
                PART_CancelButton.Click += new RoutedEventHandler(CancelButton_Click);
            }

            // Runs after the handlers are attached and loads the current selection into the
            // dialog; its refresh of the label and indent box needs the template to be applied.
            WireUpEventsAndBindings();
        }
        #endregion

        #region Events handling (Private)
        /// <summary>
        /// Compares the edited values with the selected table, row and cell, fills a format object
        /// for each part that differs, and carries forward settings the sub-dialogs did not touch.
        /// It then passes all three formats to Selection.OnTableProperties; an argument stays null
        /// when its part showed no difference and nothing was pending.
        /// </summary>
        private void ApplyTablePropertiesButton_Click(object sender, RoutedEventArgs e)
        {
            if (this.RichTextBoxAdv != null)
            {
                // Whether the table sets a preferred width at all; a table without one counts as
                // differing on width only when HasTableWidth is now true.
                bool hasTableWidth = SelectedCell.OwnerTable.TableFormat.HasPropertyValue(TableFormat.PreferredWidthProperty);
                // Checked only when no pending format exists yet: a new one is made if the width
                // was removed, changed or added, or if alignment, indent or direction differ. For
                // example, a table with no width, Left alignment, indent 0 and Bidi false, left as
                // loaded, keeps tableFormat null.
                if (tableFormat == null && ((hasTableWidth && (this.HasTableWidth == false ||
                    SelectedCell.OwnerTable.TableFormat.PreferredWidth != this.TablePreferredWidth ||
                    SelectedCell.OwnerTable.TableFormat.PreferredWidthType != this.TablePreferredWidthType))
                    || this.HasTableWidth != hasTableWidth
                    || SelectedCell.OwnerTable.TableFormat.TableAlignment != GetLogicalTableAlignment() ||
                    SelectedCell.OwnerTable.TableFormat.LeftIndent != this.LeftIndent ||
                    SelectedCell.OwnerTable.TableFormat.Bidi != this.Bidi))
                {
                    tableFormat = new TableFormat();
                }

                if (tableFormat != null)
                {
                    // Every table setting of the dialog is written, not only the changed ones,
                    // since the whole format is passed on.
                    tableFormat.Bidi = this.Bidi;

                    tableFormat.TableAlignment = GetLogicalTableAlignment();

                    // A zero or negative width counts as no width, and then both the width and its
                    // type are cleared.
                    if (this.HasTableWidth && this.TablePreferredWidth > 0)
                    {
                        tableFormat.PreferredWidth = this.TablePreferredWidth;
                        tableFormat.PreferredWidthType = this.TablePreferredWidthType;
                    }
                    else
                    {
                        tableFormat.ClearPropertyValue(TableFormat.PreferredWidthProperty);
                        tableFormat.ClearPropertyValue(TableFormat.PreferredWidthTypeProperty);
                    }

                    // The indent applies only to a logically left-aligned table; for example, a
                    // Bidi table shown as Right is logically Left and keeps its indent.
                    if (tableFormat.TableAlignment == TableAlignment.Left)
                        tableFormat.LeftIndent = this.LeftIndent;
                    else
                        tableFormat.ClearPropertyValue(TableFormat.LeftIndentProperty);
                }

                // Same scheme for the cell: a pending cell format is made only when the width was
                // removed, changed or added, or when the vertical alignment differs.
                bool hasCellWidth = SelectedCell.CellFormat.HasPropertyValue(CellFormat.PreferredWidthProperty);
                if (this.cellFormat == null)
                {
                    if ((hasCellWidth && (this.HasCellWidth == false ||
                        SelectedCell.CellFormat.PreferredWidth != this.CellPreferredWidth ||
                        SelectedCell.CellFormat.PreferredWidthType != this.CellPreferredWidthType)) ||
                        (!hasCellWidth && this.HasCellWidth != hasCellWidth) ||
                        SelectedCell.CellFormat.VerticalAlignment != this.CellContentAlignment)
                        this.cellFormat = new CellFormat();
                }
                if (this.cellFormat != null)
                {
                    this.cellFormat.VerticalAlignment = this.CellContentAlignment.Value;

                    // The width is written only when the box is checked and the value is positive;
                    // otherwise width and type are cleared, so the pending format carries neither.
                    if (this.HasCellWidth.HasValue && this.HasCellWidth.Value && this.CellPreferredWidth > 0)
                    {
                        this.cellFormat.PreferredWidth = this.CellPreferredWidth;
                        this.cellFormat.PreferredWidthType = this.CellPreferredWidthType;
                    }
                    else
                    {
                        this.cellFormat.ClearPropertyValue(CellFormat.PreferredWidthProperty);
                        this.cellFormat.ClearPropertyValue(CellFormat.PreferredWidthTypeProperty); 
                    }
                }

                // Unlike the table and cell formats, the row format is always built fresh here,
                // and only when the row's height, height type, break or header setting differs
                // from the dialog.
                RowFormat rowFormat = null;
                bool isHeight = SelectedCell.OwnerRow.RowFormat.HasPropertyValue(RowFormat.HeightProperty);
                if (isHeight && (SelectedCell.OwnerRow.RowFormat.Height != this.RowHeight || SelectedCell.OwnerRow.RowFormat.HeightType != this.RowHeightType) ||
                    this.HasRowHeight != isHeight ||
                    (SelectedCell.OwnerRow.RowFormat.AllowBreakAcrossPages != AllowBreakAcrossPages) ||
                    (SelectedCell.OwnerRow.RowFormat.IsHeader != IsHeader))
                {
                    rowFormat = new RowFormat();

                    if (this.AllowBreakAcrossPages.HasValue)
                        rowFormat.AllowBreakAcrossPages = this.AllowBreakAcrossPages.Value;

                    if (this.IsHeader.HasValue)
                        rowFormat.IsHeader = this.IsHeader.Value;

                    // Heights below 1.33 count as none: a checked box with 1.0 makes the row Auto,
                    // while 20 with Atleast keeps both values.
                    if (this.HasRowHeight.HasValue && this.HasRowHeight.Value &&
                        this.RowHeight >= 1.33)
                    {
                        rowFormat.HeightType = this.RowHeightType;
                        rowFormat.Height = this.RowHeight;
                    }
                    else
                    {
                        rowFormat.HeightType = HeightType.Auto;
                    }
                }

                if (tableFormat != null)
                {
                    // Current table of the selection; its values are carried into the new format
                    // so that format holds the table's existing settings that this dialog does not
                    // edit.
                    TableFormat currentTableFormat = this.RichTextBoxAdv.Selection.TableFormat.Table.TableFormat;
                    // When the table options dialog made no change, spacing, auto-fit and margins
                    // come from the table. Cell spacing is copied only if it is set, and all four
                    // margins are copied together if any one of them is set.
                    if (!this.IsTableOptionsUpdated)
                    {
                        if (currentTableFormat.HasPropertyValue(TableFormat.CellSpacingProperty))
                            tableFormat.CellSpacing = currentTableFormat.CellSpacing;
                        
                        tableFormat.AllowAutoFit = currentTableFormat.AllowAutoFit;
                        
                        if (currentTableFormat.HasPropertyValue(TableFormat.LeftMarginProperty) ||
                            currentTableFormat.HasPropertyValue(TableFormat.RightMarginProperty) ||
                            currentTableFormat.HasPropertyValue(TableFormat.TopMarginProperty) ||
                            currentTableFormat.HasPropertyValue(TableFormat.BottomMarginProperty))
                        {
                            tableFormat.LeftMargin   = currentTableFormat.LeftMargin;
                            tableFormat.RightMargin  = currentTableFormat.RightMargin;
                            tableFormat.TopMargin    = currentTableFormat.TopMargin;
                            tableFormat.BottomMargin = currentTableFormat.BottomMargin;
                        }
                    }

                    // Likewise, the table's shading and borders are copied in when the borders and
                    // shading dialog did not update them.
                    if (!IsTableBordersAndShadingUpdated)
                    {
                        if (currentTableFormat.Shading != null)
                            tableFormat.Shading.CopyFormat(currentTableFormat.Shading);
                        if (currentTableFormat.Borders != null)
                            tableFormat.Borders.CopyFormat(currentTableFormat.Borders);
                    }
                }

                // Each selected cell keeps its own borders and shading unless the cell borders
                // dialog updated them.
                if (cellFormat != null && !IsCellBordersAndShadingUpdated)
                {
                    cellFormat.Borders = null;
                    cellFormat.Shading = null;
                }

                // These defaults pass no reset and no shading change; only an update from the
                // borders and shading dialog replaces them with that dialog's state.
                bool resetTableBorders = false;
                bool hasTableShading = false;
                byte resetTableBorderFlags = 0;
                if (this.IsTableBordersAndShadingUpdated)
                {
                    resetTableBorders = !this.RichTextBoxAdv.BordersAndShadingDialog.CustomBorder;
                    hasTableShading = this.RichTextBoxAdv.BordersAndShadingDialog.IsShadingModified;
                    resetTableBorderFlags = this.RichTextBoxAdv.BordersAndShadingDialog.BorderResetFlags;
                }

                // Hands all three formats, any of which may be null, together with the border
                // reset state, to the selection in one call.
                this.RichTextBoxAdv.Selection.OnTableProperties(tableFormat, rowFormat, cellFormat, resetTableBorders, hasTableShading, resetTableBorderFlags);
            }

            // Reached also when there is no owner, so apply closes the dialog in that case too.
            this.Hide();
        }

        /// <summary>
        /// Closes without applying; the pending formats are not sent anywhere.
        /// </summary>
        private void CancelButton_Click(object sender, RoutedEventArgs e)
        {
            this.Hide();
        }

        /// <summary>
        /// Marks the table options dialog as opened from this dialog, then shows it in the shared
        /// option window with the title from the resource wrapper.
        /// </summary>
        private void TableOptionsButton_Click(object sender, RoutedEventArgs e)
        {
            if (this.RichTextBoxAdv != null)
            {
                this.RichTextBoxAdv.TableOptionsDialog.IsOpenedOnTableProperties = true;
                this.OptionDialogWindow.ShowDialogWindow(this.RichTextBoxAdv.TableOptionsDialog, SfRichTextBoxAdvResourceWrapper.TableOptionsDialogTitle);
            }
        }

        /// <summary>
        /// Same pattern for the borders and shading dialog, whose state applying later reads when
        /// IsTableBordersAndShadingUpdated is set.
        /// </summary>
        private void BordersShadingButton_Click(object sender, RoutedEventArgs e)
        {
            if (this.RichTextBoxAdv != null)
            {
                this.RichTextBoxAdv.BordersAndShadingDialog.IsOpenedOnTableProperties = true;
                this.OptionDialogWindow.ShowDialogWindow(this.RichTextBoxAdv.BordersAndShadingDialog, SfRichTextBoxAdvResourceWrapper.BordersShadingDialogTitle);
            }
        }

        /// <summary>
        /// Same pattern for the cell options dialog, shown in the same shared window.
        /// </summary>
        private void CellOptionsButton_Click(object sender, RoutedEventArgs e)
        {
            if (this.RichTextBoxAdv != null)
            {
                this.RichTextBoxAdv.CellOptionsDialog.IsOpenedOnTableProperties = true;
                this.OptionDialogWindow.ShowDialogWindow(this.RichTextBoxAdv.CellOptionsDialog, SfRichTextBoxAdvResourceWrapper.CellOptionsDialogTitle);
            }
        }
        
        /// <summary>
        /// Keeps the logical alignment when the direction changes. With Bidi true, a shown Left
        /// becomes Right, which GetLogicalTableAlignment maps back to Left; with Bidi false, a
        /// shown Right becomes Left. Center is left alone, and the indent label and indent box are
        /// then refreshed.
        /// </summary>
        private void RadioButton_Checked(object sender, RoutedEventArgs e)
        {
            if (this.Bidi && this.TableAlignment == TableAlignment.Left)
                this.TableAlignment = TableAlignment.Right;

            else if (!this.Bidi && this.TableAlignment == TableAlignment.Right)
                this.TableAlignment = TableAlignment.Left;

            RefreshDialog();
        }

        /// <summary>
        /// Applies the same swap on click without refreshing the label or indent box; if Checked
        /// already swapped it, neither branch matches and nothing changes.
        /// </summary>
        private void RadioButton_Click(object sender, RoutedEventArgs e)
        {
            if (this.Bidi && this.TableAlignment == TableAlignment.Left)
            {
                this.TableAlignment = TableAlignment.Right;
            }
            else if (!this.Bidi && this.TableAlignment == TableAlignment.Right)
            {
                this.TableAlignment = TableAlignment.Left;
            }
        }
        #endregion

        #region Methods
        /// <summary>
        /// Raises PropertyChanged first, so bindings see the new value, then runs the follow-up for
        /// that property unless skipUpdating is set. Follow-ups that set another property keep that
        /// property's own follow-up from running, either through skipUpdating or, for HasCellWidth,
        /// through the width type setter's Auto rule.
        /// </summary>
        private void NotifyPropertyChanged(string propertyName)
        {
            if (PropertyChanged != null)
                PropertyChanged(this, new PropertyChangedEventArgs(propertyName));

            if (skipUpdating)
                return;

            switch (propertyName)
            {
                // Converts the width to the new unit through the owner table: Pixel to Percent
                // replaces it with ConvertPixelToPercent of the current number. Switches to or
                // from Auto never reach here, because the setter raises skipUpdating for them.
                case "TablePreferredWidthType":
                    {
                        skipUpdating = true;
                        if (this.TablePreferredWidthType == WidthType.Percent)
                            this.TablePreferredWidth = this.SelectedCell.OwnerTable.ConvertPixelToPercent(this.TablePreferredWidth);
                        else
                            this.TablePreferredWidth = this.SelectedCell.OwnerTable.ConvertPercentToPixel(this.TablePreferredWidth);
                        skipUpdating = false;
                        break;
                    }
                // Same conversion for the cell, done through SelectedCell itself.
                case "CellPreferredWidthType":
                    {
                        skipUpdating = true;
                        if (this.CellPreferredWidthType == WidthType.Percent)
                            this.CellPreferredWidth = this.SelectedCell.ConvertPixelToPercent(this.CellPreferredWidth);
                        else
                            this.CellPreferredWidth = this.SelectedCell.ConvertPercentToPixel(this.CellPreferredWidth);                        
                        skipUpdating = false;
                        break;
                    }
                // Checking the row height box picks an at-least height; unchecking it, or setting
                // it to null, leaves the height type as it is.
                case "HasRowHeight":
                    {
                        skipUpdating = true;
                        if (this.HasRowHeight.HasValue)
                        {
                            if (this.HasRowHeight.Value)
                                this.RowHeightType = HeightType.Atleast;
                        }
                        skipUpdating = false;
                        break;
                    }

                // The logical alignment, not the shown one, decides whether the indent box is
                // enabled.
                case "TableAlignment":
                    ShowOrHideLeftIndentButton(this.GetLogicalTableAlignment());
                    break;

                // Checking the cell width box gives an Auto width a unit, Pixel, so the number
                // entered is the width.
                case "HasCellWidth":
                    {
                        if (this.HasCellWidth == true && this.CellPreferredWidthType == WidthType.Auto)
                            this.CellPreferredWidthType = WidthType.Pixel;
                        break;
                    }

                // Checking the table width box gives the width pixels; unchecking leaves the type,
                // and applying then clears width and type anyway.
                case "HasTableWidth":
                    {
                        skipUpdating = true;
                        if (this.HasTableWidth)
                            this.TablePreferredWidthType = WidthType.Pixel;
                        skipUpdating = false;
                        break;
                    }

            }
        }

        /// <summary>
        /// Maps the shown alignment back to the document's: under Bidi, Left and Right swap and any
        /// other value passes through; without Bidi the value is returned unchanged.
        /// </summary>
        private TableAlignment GetLogicalTableAlignment()
        {
            TableAlignment tableAlignment = this.TableAlignment;
            if (this.Bidi)
            {
                if (tableAlignment == TableAlignment.Left)
                        return TableAlignment.Right;
                else if (tableAlignment == TableAlignment.Right)
                        return TableAlignment.Left;
            }
            return tableAlignment;
        }

        /// <summary>
        /// Enables the indent box only for Left; without that template part this does nothing.
        /// </summary>
        private void ShowOrHideLeftIndentButton(TableAlignment alignment)
        {
            SH.UpDown PART_LeftIndentButton = (this.GetTemplateChild("PART_LeftIndentButton") as SH.UpDown);
            if (PART_LeftIndentButton != null)
            {
                if (alignment == TableAlignment.Left)
                    PART_LeftIndentButton.IsEnabled = true;
                else
                    PART_LeftIndentButton.IsEnabled = false;
            }
        }

        /// <summary>
        /// Shows the right indent label under Bidi and the left indent label otherwise, then syncs
        /// the indent box with the logical alignment.
        /// </summary>
        private void RefreshDialog()
        {
            Label PART_IndentLabel = (this.GetTemplateChild("PART_IndentLabel") as Label);
            if (PART_IndentLabel != null)
            {
                if (this.Bidi)
                    PART_IndentLabel.Content = SfRichTextBoxAdvResourceWrapper.TableDialogRightIndent;
                else
                    PART_IndentLabel.Content = SfRichTextBoxAdvResourceWrapper.TableDialogLeftIndent;
            }

            ShowOrHideLeftIndentButton(this.GetLogicalTableAlignment());
        }

        /// <summary>
        /// Loads table values. It runs under skipUpdating from WireUpEventsAndBindings, so setting
        /// the width and then its type triggers no conversion.
        /// </summary>
        private void CloneTableFormat(TableFormat tableFormat)
        {
            if (tableFormat != null)
            {
                // A width whose type is Auto counts as no width, and the dialog then shows 0.
                this.HasTableWidth = tableFormat.HasPropertyValue(TableFormat.PreferredWidthProperty) && (tableFormat.PreferredWidthType != WidthType.Auto);

                if (this.HasTableWidth)
                {
                    this.TablePreferredWidth = tableFormat.PreferredWidth;
                    this.TablePreferredWidthType = tableFormat.PreferredWidthType;
                }
                else
                    this.TablePreferredWidth = 0;

                this.LeftIndent = tableFormat.LeftIndent;

                // Bidi is set before the alignment so the mirroring below uses the table's
                // direction; for example, a right-to-left table aligned Left in the document shows
                // as Right.
                this.Bidi = tableFormat.Bidi;

                if (this.Bidi)
                {
                    if (tableFormat.TableAlignment == TableAlignment.Left)
                        this.TableAlignment = TableAlignment.Right;
                    else if (tableFormat.TableAlignment == TableAlignment.Right)
                        this.TableAlignment = TableAlignment.Left;
                    else
                        this.TableAlignment = tableFormat.TableAlignment;
                }
                else
                    this.TableAlignment = tableFormat.TableAlignment;
            }
        }
        
        /// <summary>
        /// Loads row values. For a row whose height type is Auto, only HasRowHeight changes to
        /// false; RowHeight and RowHeightType keep their earlier values in the dialog.
        /// </summary>
        private void CloneRowFormat(RowFormat rowFormat)
        {
            if (rowFormat != null)
            {
                this.AllowBreakAcrossPages = rowFormat.AllowBreakAcrossPages;
                this.IsHeader = rowFormat.IsHeader;
                this.HasRowHeight = rowFormat.HeightType != HeightType.Auto;
                if (this.HasRowHeight.HasValue && this.HasRowHeight.Value)
                {
                    this.RowHeight = rowFormat.Height;
                    this.RowHeightType = rowFormat.HeightType;
                }
            }
        }

        /// <summary>
        /// Loads cell values; the width is loaded only when the cell sets one, otherwise the
        /// earlier width values remain.
        /// </summary>
        private void CloneCellFormat(CellFormat cellFormat)
        {
            if (cellFormat != null)
            {
                this.CellContentAlignment = cellFormat.VerticalAlignment;
                this.HasCellWidth = cellFormat.HasPropertyValue(CellFormat.PreferredWidthProperty);
                if (this.HasCellWidth.Value == true)
                {
                    this.CellPreferredWidth = cellFormat.PreferredWidth;
                    this.CellPreferredWidthType = cellFormat.PreferredWidthType;
                }
            }
        }

        /// <summary>
        /// Does nothing unless the selection is in a table context. It takes the selection start,
        /// or its end when the selection runs backward, and uses the cell of that paragraph.
        /// </summary>
        internal override void WireUpEventsAndBindings()
        {
            if (this.RichTextBoxAdv != null && this.RichTextBoxAdv.Selection.EditingContext.Type == EditingContextType.Table)
            {
                var position = this.RichTextBoxAdv.Selection.Start;
                if (!this.RichTextBoxAdv.Selection.IsForward)
                    position = this.RichTextBoxAdv.Selection.End;
                
                this.SelectedCell = position.Paragraph.AssociatedCell;
                // Climbs out of nested tables: while the cell belongs to an inner table, it moves
                // to the cell holding that table, until it reaches the selection's table.
                while (this.SelectedCell.OwnerTable != this.RichTextBoxAdv.Selection.TableFormat.Table)
                {
                    this.SelectedCell = this.SelectedCell.OwnerTable.AssociatedCell;
                }

                // Loading under skipUpdating keeps the setters from converting widths or forcing
                // Pixel and Atleast types while the values are copied in.
                skipUpdating = true;
                CloneTableFormat(this.RichTextBoxAdv.Selection.TableFormat.Table.TableFormat);
                CloneCellFormat(this.SelectedCell.CellFormat);
                CloneRowFormat(this.SelectedCell.OwnerRow.RowFormat);
                skipUpdating = false;

                RefreshDialog();
            }
        }

        /// <summary>
        /// Ends a session by clearing the update flags, the selected cell and the pending formats,
        /// which the next apply then treats as nothing pending.
        /// </summary>
        internal override void UnwireEventsAndBindings()
        {
            this.IsCellBordersAndShadingUpdated = false;
            this.IsTableBordersAndShadingUpdated = false;
            this.IsTableOptionsUpdated = false;
            this.cellFormat = null;
            this.tableFormat = null;
            this.SelectedCell = null;
        }

        /// <summary>
        /// Closes the shared option window, detaches the handlers attached in OnApplyTemplate, then
        /// disposes the base. Removing with new delegate instances works because delegates for the
        /// same method and target compare equal.
        /// </summary>
        internal override void Dispose()
        {
            if (this.optionDialogWindow != null)
            {
                optionDialogWindow.CloseWindow();
                optionDialogWindow = null;
            }

            RadioButton PART_RtlRadioButton = (this.GetTemplateChild("PART_RtlRadioButton") as RadioButton);
            if (PART_RtlRadioButton != null)
            {
                PART_RtlRadioButton.Checked  -= new RoutedEventHandler(RadioButton_Checked);
                PART_RtlRadioButton.Click -= new RoutedEventHandler(RadioButton_Click);
            }

            RadioButton PART_LtrRadioButton = (this.GetTemplateChild("PART_LtrRadioButton") as RadioButton);
            if (PART_LtrRadioButton != null)
            {
                PART_LtrRadioButton.Checked  -= new RoutedEventHandler(RadioButton_Checked);
                PART_LtrRadioButton.Click -= new RoutedEventHandler(RadioButton_Click);
            }

            Button PART_BordersShadingButton = (this.GetTemplateChild("PART_BordersShadingButton") as Button);
            if (PART_BordersShadingButton != null)
            {
                PART_BordersShadingButton.Click -= new RoutedEventHandler(BordersShadingButton_Click);
            }

            Button PART_CellOptionsButton = (this.GetTemplateChild("PART_CellOptionsButton") as Button);
            if (PART_CellOptionsButton != null)
            {
                PART_CellOptionsButton.Click -= new RoutedEventHandler(CellOptionsButton_Click);
            }

            Button PART_TableOptionsButton = (this.GetTemplateChild("PART_TableOptionsButton") as Button);
            if (PART_TableOptionsButton != null)
            {
                PART_TableOptionsButton.Click -= new RoutedEventHandler(TableOptionsButton_Click);
            }

            Button PART_ApplyTablePropertiesButton = (this.GetTemplateChild("PART_ApplyTablePropertiesButton") as Button);
            if (PART_ApplyTablePropertiesButton != null)
            {
                PART_ApplyTablePropertiesButton.Click -= new RoutedEventHandler(ApplyTablePropertiesButton_Click);
            }

            Button PART_CancelButton = (this.GetTemplateChild("PART_CancelButton") as Button);
            if (PART_CancelButton != null)
            {
                PART_CancelButton.Click -= new RoutedEventHandler(CancelButton_Click);
            }

            base.Dispose();
        }
        #endregion
    }
}
