using System;
using System.ComponentModel;
using System.Windows;
using System.Windows.Controls;

namespace SELREVEX.Win.Controls.RichTextBoxAdv
{
    /// <summary>
    /// Asks for the number of columns and rows of a new table. OK inserts it at the selection
    /// through SfRichTextBoxAdv.InsertTableCommand, as the ribbon's table picker does.
    /// </summary>
    public sealed class InsertTableDialog : Dialog, INotifyPropertyChanged
    {
        #region Fields
        /// <summary>
        /// Defaults give a table of 5 columns and 2 rows if the user changes nothing.
        /// </summary>
        private int columns = 5;
        private int rows = 2;
        #endregion

        #region Constructor
        internal InsertTableDialog(SfRichTextBoxAdv owner)
            : base(owner)
        {
        }

        static InsertTableDialog()
        {
            // Keys the default style to this type, so its own style supplies the template rather
            // than the base dialog's.
            FrameworkElement.DefaultStyleKeyProperty.OverrideMetadata(typeof(InsertTableDialog), new FrameworkPropertyMetadata(typeof(InsertTableDialog)));
        }
        #endregion

        #region Properties
        public event PropertyChangedEventHandler PropertyChanged;

        /// <summary>
        /// The number of columns, a whole number from 1.
        /// </summary>
        public int Columns
        {
            get { return this.columns; }
            // Clamped to at least 1, so 0 or -3 is stored as 1. The change is still raised, so
            // bound inputs show the stored value.
            set { this.columns = Math.Max(1, value); this.NotifyPropertyChanged("Columns"); }
        }

        /// <summary>
        /// The number of rows, a whole number from 1.
        /// </summary>
        public int Rows
        {
            get { return this.rows; }
            set { this.rows = Math.Max(1, value); this.NotifyPropertyChanged("Rows"); }
        }
        #endregion

        #region Methods
        public override void OnApplyTemplate()
        {
            base.OnApplyTemplate();
            Button apply = this.GetTemplateChild("PART_ApplyInsertTableButton") as Button;
            if (apply != null)
                apply.Click += this.ApplyInsertTableButton_Click;
            Button cancel = this.GetTemplateChild("PART_CancelButton") as Button;
            if (cancel != null)
                cancel.Click += this.CancelButton_Click;
        }

        private void ApplyInsertTableButton_Click(object sender, RoutedEventArgs e)
        {
            SfRichTextBoxAdv richTextBoxAdv = this.RichTextBoxAdv;
            this.Hide();
            // The command takes rows first, so the defaults send {2, 5}. With no owner the dialog
            // only closes.
            if (richTextBoxAdv != null)
                SfRichTextBoxAdv.InsertTableCommand.Execute(new int[] { this.rows, this.columns }, richTextBoxAdv);
        }

        private void CancelButton_Click(object sender, RoutedEventArgs e)
        {
            this.Hide();
        }

        private void NotifyPropertyChanged(string propertyName)
        {
            if (this.PropertyChanged != null)
                this.PropertyChanged(this, new PropertyChangedEventArgs(propertyName));
        }
        #endregion
    }
}
