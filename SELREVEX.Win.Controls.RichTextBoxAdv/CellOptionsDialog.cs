/*
 * A dialog that edits the four inner margins of a table cell. The cell is either the one picked in
 * the table dialog or the one at the caret, depending on IsOpenedOnTableProperties.
 * WireUpEventsAndBindings loads the margins into bindable properties through CloneFormat; if the
 * cell sets none of its own margins, the owning table's margins are used instead. The apply button
 * compares the edited values with the cell's current format and writes them back when any differ.
 * UnwireEventsAndBindings clears the flag, so it must be set again before each opening from the
 * table dialog.
 */
using System.ComponentModel;
using System.Windows;
using System.Windows.Controls;

namespace SELREVEX.Win.Controls.RichTextBoxAdv
{
    public sealed class CellOptionsDialog : Dialog, INotifyPropertyChanged
    {
        #region Properties

        #region Public Properties

        /// <summary>
        /// When true, the margins are read from and written to TableDialog's selected cell; when
        /// false, they come from the cell at the selection's leading position.
        /// </summary>
        internal bool IsOpenedOnTableProperties;
        bool sameAsTable;
        double leftMargin;
        double rightMargin;
        double topMargin;
        double bottomMargin;
        public bool SameAsTable
        {
            get { return sameAsTable; }
            // HasCellMargin is also raised because it is derived from sameAsTable; without that,
            // bindings on it would not refresh when this property changes.
            set { sameAsTable = value; NotifyPropertyChanged("SameAsTable");NotifyPropertyChanged("HasCellMargin"); }
        }
        public bool HasCellMargin
        {
            get
            {
                // This is the inverse of SameAsTable and has no backing field, so the SameAsTable
                // setter raises its notification.
                return !sameAsTable;
            }
        }
        public double LeftMargin
        {
            get { return leftMargin; }
            set { leftMargin = value; NotifyPropertyChanged("LeftMargin"); }
        }
        public double RightMargin
        {
            get { return rightMargin; }
            set { rightMargin = value; NotifyPropertyChanged("RightMargin"); }
        }
        public double TopMargin
        {
            get { return topMargin; }
            set { topMargin = value; NotifyPropertyChanged("TopMargin"); }
        }
        public double BottomMargin
        {
            get { return bottomMargin; }
            set { bottomMargin = value; NotifyPropertyChanged("BottomMargin"); }
        }
        #endregion

        #endregion

        #region Constructor
        public CellOptionsDialog()
            : this(null)
        {

        }
        internal CellOptionsDialog(SfRichTextBoxAdv owner)
            : base(owner)
        {
            // Together with the static override below, this makes the control look up the style
            // keyed by its own type.
            DefaultStyleKey = typeof(CellOptionsDialog);
        }
        static CellOptionsDialog()
        {
            DefaultStyleKeyProperty.OverrideMetadata(typeof(CellOptionsDialog), new FrameworkPropertyMetadata(typeof(CellOptionsDialog)));
        }
        #endregion

        #region Events
        public event PropertyChangedEventHandler PropertyChanged;
        #endregion

        #region Methods

        #region Public Methods
        /// <summary>
        /// When overridden in a derived class, is invoked 
        /// whenever application code or internal processes (such as a rebuilding layout pass) call 
        /// <see cref="M:System.Windows.Controls.Control.ApplyTemplate" />. In simplest terms, this means the method is called 
        /// just before a UI element displays in an application. For more information, see Remarks.
        /// </summary>
        public override void OnApplyTemplate()
        {
            base.OnApplyTemplate();
            Button applyCellOptionsButton = GetTemplateChild("PART_ApplyCellOptionsButton") as Button;
            if (applyCellOptionsButton != null)
            {
                applyCellOptionsButton.Click += ApplyCellOptionsButton_Click;
            }
            Button cancelButton = GetTemplateChild("PART_CancelButton") as Button;
            if (cancelButton != null)
            {
                cancelButton.Click += CancelButton_Click;
            }
            // The margins are loaded after the buttons are hooked, so the template's bindings show
            // the current cell's values.
            WireUpEventsAndBindings();
        }


        #endregion

        #region Internal Methods
        internal void ApplyCellOptions(CellFormat cellFormat,TableCellAdv selectedCell)
        {
            // When SameAsTable is true, nothing is written, and cellFormat keeps whatever margins
            // it already holds.
            if (!SameAsTable)
            {
                cellFormat.LeftMargin = leftMargin;
                cellFormat.TopMargin = topMargin;
                cellFormat.BottomMargin = bottomMargin;
                cellFormat.RightMargin = rightMargin;
            }
        }
        #endregion

        #region Private Methods
        private void ApplyCellOptionsButton_Click(object sender,RoutedEventArgs e)
        {
            if (this.RichTextBoxAdv != null)
            {
                CellFormat format =null;
                // The format read here is only the reference for the change check below, and it is
                // the source of the owning cell.
                if(IsOpenedOnTableProperties)
                {
                   format = this.RichTextBoxAdv.TableDialog.SelectedCell.CellFormat;                    
                }
                else
                {
                    TextPosition position = this.RichTextBoxAdv.Selection.Start;
                    // For a backward selection, End is used, so the cell is taken from the same
                    // end as in WireUpEventsAndBindings.
                    if (!this.RichTextBoxAdv.Selection.IsForward)
                        position = this.RichTextBoxAdv.Selection.End;
                    format = position.Paragraph.AssociatedCell.CellFormat;
                }
                // The format is written only if at least one margin differs. For example, if all
                // four margins equal the cell's current values, the dialog just hides.
                if (format.BottomMargin != this.BottomMargin || format.LeftMargin != this.LeftMargin || format.RightMargin != this.RightMargin || format.TopMargin != this.TopMargin)
                {
                    // On the table-dialog path, the margins go into TableDialog.CellFormat rather
                    // than straight into the cell's own format.
                    if(IsOpenedOnTableProperties)
                        ApplyCellOptions(this.RichTextBoxAdv.TableDialog.CellFormat, this.RichTextBoxAdv.TableDialog.SelectedCell);
                    else
                    {
                        // A fresh CellFormat carries only the edited margins, and it is passed to
                        // Selection.OnCellFormat together with the owning cell.
                        CellFormat copyFormat = new CellFormat();
                        this.ApplyCellOptions(copyFormat,format.OwnerBase as TableCellAdv);
                        this.RichTextBoxAdv.Selection.OnCellFormat(copyFormat, format.OwnerBase as TableCellAdv);
                    }                   
                        
                }
            }
            // The dialog hides even when RichTextBoxAdv is null or no margin changed.
            this.Hide();
        }

        private void CancelButton_Click(object sender,RoutedEventArgs e)
        {
            this.Hide();
        }

        private void NotifyPropertyChanged(string propertyName)
        {
            // The null check avoids invoking the event when no handler is subscribed.
            if (PropertyChanged != null)
                this.PropertyChanged.Invoke(this, new PropertyChangedEventArgs(propertyName));
        }

        private void CloneFormat(CellFormat format)
        {
            TableCellAdv cellAdv = format.OwnerBase as TableCellAdv;
            // This is true only when none of the four margin properties is set locally on the
            // cell; if even one is set, all four are read from the cell's format.
            SameAsTable = (!format.HasPropertyValue(CellFormat.LeftMarginProperty) && !format.HasPropertyValue(CellFormat.TopMarginProperty) && !format.HasPropertyValue(CellFormat.RightMarginProperty) && !format.HasPropertyValue(CellFormat.BottomMarginProperty));
            if (SameAsTable)
            {
                // The cell's owner must be a TableCellAdv with an OwnerTable so that the
                // table-level margins can be shown.
                TableFormat tableFormat = cellAdv.OwnerTable.TableFormat;
                LeftMargin = tableFormat.LeftMargin;RightMargin = tableFormat.RightMargin;
                TopMargin = tableFormat.TopMargin; BottomMargin = tableFormat.BottomMargin;
            }
            else
            {
                LeftMargin = format.LeftMargin; RightMargin = format.RightMargin;
                TopMargin = format.TopMargin; BottomMargin = format.BottomMargin;
            }
        }


        #endregion

        #region Internal Override Methods

        internal override void WireUpEventsAndBindings()
        {
            // Margins load only while the editing context is a table; otherwise the properties
            // keep the values from the last opening.
            if (this.RichTextBoxAdv != null && this.RichTextBoxAdv.Selection.EditingContext.Type == EditingContextType.Table)
            {
                if (IsOpenedOnTableProperties)
                    CloneFormat(this.RichTextBoxAdv.TableDialog.SelectedCell.CellFormat);
                else
                {
                    TextPosition position = this.RichTextBoxAdv.Selection.Start;
                    if (!this.RichTextBoxAdv.Selection.IsForward)
                        position = this.RichTextBoxAdv.Selection.End;
                    CloneFormat(position.Paragraph.AssociatedCell.CellFormat);
                }
            }
        }


        internal override void UnwireEventsAndBindings()
        {
            // Resetting here makes the next opening fall back to the caret cell unless the table
            // dialog sets the flag again.
            this.IsOpenedOnTableProperties = false;
        }

        internal override void Dispose()
        {
            // The template parts are looked up again to detach the same handlers that
            // OnApplyTemplate attached.
            Button applyCellOptionsButton = GetTemplateChild("PART_ApplyCellOptionsButton") as Button;
            if (applyCellOptionsButton != null)
            {
                applyCellOptionsButton.Click -= ApplyCellOptionsButton_Click;
            }
            Button cancelButton = GetTemplateChild("PART_CancelButton") as Button;
            if (cancelButton != null)
            {
                cancelButton.Click -= CancelButton_Click;
            }
            base.Dispose();
        }
        #endregion

        #endregion
    }
}
