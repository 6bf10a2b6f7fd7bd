using System;
using System.ComponentModel;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Automation;

namespace SELREVEX.Win.Controls.RichTextBoxAdv
{
    /// <summary>
    /// Represents a UI to manipulate the table options.
    /// </summary>
    public sealed class TableOptionsDialog : Dialog, INotifyPropertyChanged
    {
        #region Fields

        /// <summary>
        /// Set by the table properties dialog when it opens this one; decides where the options are
        /// written on apply.
        /// </summary>
        internal bool IsOpenedOnTableProperties;

        private bool allowCellSpacing;

        /// <summary>
        /// Auto fit starts enabled until a table that sets it explicitly is loaded.
        /// </summary>
        private bool allowAutoFit = true;

        private double cellSpacing;

        private double leftMargin;

        private double rightMargin;

        private double topMargin;

        private double bottomMargin;

        #endregion

        #region Properties

        #region Public Properties
        /// <summary>
        /// Gets or sets a value that indicates whether the table option dialog allows the cell spacing.
        /// </summary>
        public bool AllowCellSpacing
        {
            get { return allowCellSpacing; }
            set
            {
                allowCellSpacing = value;
                this.NotifyPropertyChanged("AllowCellSpacing");
            }
        }

        /// <summary>
        /// Gets or sets a value that indicates whether the table option dialog allows the auto fit.
        /// </summary>
        public bool AllowAutoFit
        {
            get
            {
                return allowAutoFit;
            }
            set
            {
                allowAutoFit = value;
                NotifyPropertyChanged("AllowAutoFit");
            }
        }


        /// <summary>
        /// Gets or sets the cell spacing for this table.
        /// </summary>
        public double CellSpacing
        {
            get { return cellSpacing; }
            set
            {
                cellSpacing = value;
                this.NotifyPropertyChanged("CellSpacing");
            }
        }

        /// <summary>
        /// Gets or sets the left margin for this table.
        /// </summary>
        public double LeftMargin
        {
            get { return leftMargin; }
            set
            {
                leftMargin = value;
                this.NotifyPropertyChanged("LeftMargin");
            }
        }

        /// <summary>
        /// Gets or sets the right margin for this table. 
        /// </summary>
        public double RightMargin
        {
            get { return rightMargin; }
            set
            {
                rightMargin = value;
                this.NotifyPropertyChanged("RightMargin");
            }
        }

        /// <summary>
        /// Gets or sets the top margin for this table.
        /// </summary>
        public double TopMargin
        {
            get { return topMargin; }
            set
            {
                topMargin = value;
                this.NotifyPropertyChanged("TopMargin");
            }
        }

        /// <summary>
        /// Gets or sets the bottom  margin of the selected table.
        /// </summary>
        public double BottomMargin
        {
            get { return bottomMargin; }
            set
            {
                bottomMargin = value;
                this.NotifyPropertyChanged("BottomMargin");
            }
        }
        #endregion

        #endregion

        #region Constructor

        /// <summary>
        ///Initializes a new instance of the <see cref="TableOptionsDialog" /> class.
        /// </summary>
        public TableOptionsDialog() : this(null) { }

        /// <summary>
        /// Initializes a new instance of the <see cref="TableOptionsDialog" /> class.
        /// </summary>
        /// <param name="owner">The rich text box.</param>
        internal TableOptionsDialog(SfRichTextBoxAdv owner)
            : base(owner)
        {
            
        }

        /// <summary>
        /// Initializes the <see cref="TableOptionsDialog" /> class.
        /// </summary>
        static TableOptionsDialog()
        {
            // Points the default style at this type so its template, with the named PART buttons,
            // is found.
            FrameworkElement.DefaultStyleKeyProperty.OverrideMetadata(typeof(TableOptionsDialog), new FrameworkPropertyMetadata(typeof(TableOptionsDialog)));
        }
        #endregion

        #region Event Handlers

        public event PropertyChangedEventHandler PropertyChanged;
        #endregion

        #region Override Methods
        /// <summary>
        /// When over ridden in a derived class, is invoked whenever application code or internal processes (such as a rebuilding layout pass) call ApplyTemplate. In simplest terms, this means the method is called just before a UI element displays in an application. For more information, see Remarks.
        /// </summary>
        public override void OnApplyTemplate()
        {
            base.OnApplyTemplate();
            // The template parts are optional; a missing button is skipped without error.
            Button applyTableOptionsButton = this.GetTemplateChild("PART_ApplyTableOptionsButton") as Button;
            if (applyTableOptionsButton != null)
            {
                applyTableOptionsButton.Click += new RoutedEventHandler(ApplyTableOptionsButton_Click);
            }

            Button cancelButton = this.GetTemplateChild("PART_CancelButton") as Button;
            if (cancelButton != null)
            {
                cancelButton.Click += new RoutedEventHandler(CancelButton_Click);
            }
            // Runs after the template is applied, so the current table values are loaded each time
            // the template is applied.
            WireUpEventsAndBindings();
        }
        #endregion

        #region Private Methods

        /// <summary>
        /// Handles the Click event of the ApplyTableOptionsButton control.
        /// </summary>
        /// <param name="sender">The source of the event.</param>
        /// <param name="e">The <see cref="System.Windows.RoutedEventArgs" /> instance containing the event data.</param>
        private void ApplyTableOptionsButton_Click(object sender, RoutedEventArgs e)
        {
            if (RichTextBoxAdv != null )
            {
                var tableFormat = RichTextBoxAdv.Selection.TableFormat.Table.TableFormat;
                // True when the table holds an explicit cell spacing value, so turning the cell
                // spacing option on or off counts as a change even if the spacing numbers match.
                bool isCellSpacingChanged = tableFormat.HasPropertyValue(TableFormat.CellSpacingProperty);

                // Nothing is written when every value equals the table's current one, so an
                // unchanged dialog adds no formatting. Doubles are compared exactly.
                if ((tableFormat.BottomMargin != bottomMargin ||
                  tableFormat.LeftMargin != leftMargin ||
                  tableFormat.RightMargin != rightMargin ||
                  tableFormat.TopMargin != topMargin ||
                  isCellSpacingChanged != AllowCellSpacing ||
                  allowAutoFit != tableFormat.AllowAutoFit || 
                  cellSpacing != tableFormat.CellSpacing))
                {
                    // When opened from the table properties dialog, the options go into that
                    // dialog's format and its flag is raised, instead of being applied to the
                    // selection here.
                    if (IsOpenedOnTableProperties)
                    {
                        RichTextBoxAdv.TableDialog.IsTableOptionsUpdated = true;
                        ApplyTableOptions(RichTextBoxAdv.TableDialog.TableFormat);
                    }
                    else
                    {
                        // A fresh format is filled in, then applied to the selection in one step.
                        TableFormat tableFormatElement = new TableFormat();
                        ApplyTableOptions(tableFormatElement);
                        RichTextBoxAdv.Selection.OnTableFormat(tableFormatElement);
                    }
                }
            }
            // The dialog hides whether or not anything was applied.
            this.Hide();
        }

        /// <summary>
        /// Handles the Click event of the CancelButton control.
        /// </summary>
        /// <param name="sender">The source of the event.</param>
        /// <param name="e">The <see cref="System.Windows.RoutedEventArgs" /> instance containing the event data.</param>
        private void CancelButton_Click(object sender, RoutedEventArgs e)
        {
            this.Hide();
        }

        /// <summary>
        /// Notifies the property changed event.
        /// </summary>
        /// <param name="propertyName">Name of the property.</param>
        private void NotifyPropertyChanged(string propertyName)
        {
            if (PropertyChanged != null)
            {
                PropertyChanged(this, new PropertyChangedEventArgs(propertyName));
            }
        }

        /// <summary>
        /// Clones the specified format.
        /// </summary>
        /// <param name="format">The format.</param>
        private void CloneFormat(SelectionTableFormat format)
        {
            this.LeftMargin = format.LeftMargin;
            this.RightMargin = format.RightMargin;
            this.TopMargin = format.TopMargin;
            this.BottomMargin = format.BottomMargin;
            this.CellSpacing = format.CellSpacing;
            // Without a table, only the margins and spacing are refreshed; both allow flags keep
            // their previous values.
            if (format.Table != null)
            {
                this.AllowCellSpacing = format.Table.TableFormat.HasPropertyValue(TableFormat.CellSpacingProperty);

                // Auto fit is taken only when the table sets it explicitly; otherwise the dialog
                // keeps its previous value, which starts as true.
                if (format.Table.TableFormat.HasPropertyValue(TableFormat.AllowAutoFitProperty))
                {
                    this.AllowAutoFit = format.Table.TableFormat.AllowAutoFit;
                }
            }
        }

        /// <summary>
        /// Applies the options.
        /// </summary>
        /// <param name="tableFormat">The table format.</param>
        internal void ApplyTableOptions(TableFormat tableFormat)
        {
            tableFormat.LeftMargin = leftMargin;
            tableFormat.TopMargin = topMargin;
            tableFormat.BottomMargin = bottomMargin;
            tableFormat.RightMargin = rightMargin;
            // With cell spacing off, the target's cell spacing is left untouched.
            if (allowCellSpacing)
            {
                tableFormat.CellSpacing = cellSpacing;
            }

            // Auto fit is assigned only when it differs from the value the target reports, so a
            // matching value is not written.
            if (allowAutoFit != tableFormat.AllowAutoFit)
            {
                tableFormat.AllowAutoFit = allowAutoFit;
            }

            // A fresh format only carries what is set on it, so the table's current width, indent,
            // direction, alignment, shading and borders are copied over before it is applied. This
            // is skipped for the table properties dialog, whose own format already holds them.
            if (!IsOpenedOnTableProperties && RichTextBoxAdv != null)
            {
                var tableElement = RichTextBoxAdv.Selection.TableFormat.Table.TableFormat;
                tableFormat.PreferredWidth = tableElement.PreferredWidth;
                tableFormat.PreferredWidthType = tableElement.PreferredWidthType;
                tableFormat.LeftIndent = tableElement.LeftIndent;
                tableFormat.Bidi = tableElement.Bidi;
                tableFormat.TableAlignment = tableElement.TableAlignment;

                if (tableElement.Shading != null)
                {
                    tableFormat.Shading.CopyFormat(tableElement.Shading);
                }

                if (tableElement.Borders != null)
                {
                    tableFormat.Borders.CopyFormat(tableElement.Borders);
                }
            }
        }
        #endregion
        #region Internal Methods

        /// <summary>
        /// Wires up events and bindings.
        /// </summary>
        internal override void WireUpEventsAndBindings()
        {
            // Values are loaded only when the selection is inside a table; otherwise the dialog
            // shows what it held from its last use.
            if (RichTextBoxAdv != null && RichTextBoxAdv.Selection.EditingContext.Type == EditingContextType.Table)
            {
                this.CloneFormat(RichTextBoxAdv.Selection.TableFormat);
            }
        }

        /// <summary>
        /// Unwires the events and bindings.
        /// </summary>
        internal override void UnwireEventsAndBindings()
        {
            // Cleared on close so that a later opening from elsewhere applies to the selection
            // rather than to the table properties dialog.
            this.IsOpenedOnTableProperties = false;
        }

        /// <summary>
        /// Disposes the instance.
        /// </summary>
        internal override void Dispose()
        {
            // Detaches the button handlers attached in OnApplyTemplate before the base cleanup.
            Button applyTableOptionsButton = this.GetTemplateChild("PART_ApplyTableOptionsButton") as Button;
            if (applyTableOptionsButton != null)
            {
                applyTableOptionsButton.Click -= new RoutedEventHandler(ApplyTableOptionsButton_Click);
            }

            Button cancelButton = this.GetTemplateChild("PART_CancelButton") as Button;
            if (cancelButton != null)
            {
                cancelButton.Click -= new RoutedEventHandler(CancelButton_Click);
            }
            base.Dispose();
        }

        #endregion
    }
}
