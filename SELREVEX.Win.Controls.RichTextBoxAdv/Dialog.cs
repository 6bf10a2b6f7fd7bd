using System;
using System.ComponentModel;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Media;

namespace SELREVEX.Win.Controls.RichTextBoxAdv
{
    /// <summary>
    /// Base of the editor's dialogs: a templated control shown in a DialogWindow over the editor.
    /// </summary>
    public class Dialog : Control
    {
        internal Dialog(SfRichTextBoxAdv owner)
        {
            this.RichTextBoxAdv = owner;
        }

        /// <summary>
        /// The editor the dialog reads from and applies to.
        /// </summary>
        internal SfRichTextBoxAdv RichTextBoxAdv { get; private set; }

        /// <summary>
        /// The window showing the dialog, while it is shown.
        /// </summary>
        internal DialogWindow Window { get; set; }

        /// <summary>
        /// Ends the dialog by closing its window.
        /// </summary>
        internal void Hide()
        {
            if (this.Window != null)
                this.Window.Close();
        }

        /// <summary>
        /// Loads the dialog's values when it is shown.
        /// </summary>
        internal virtual void WireUpEventsAndBindings()
        {
        }

        /// <summary>
        /// Resets the dialog when it is closed.
        /// </summary>
        internal virtual void UnwireEventsAndBindings()
        {
        }

        internal virtual void Dispose()
        {
            this.Hide();
            this.RichTextBoxAdv = null;
        }
    }

    /// <summary>
    /// The modal window a Dialog is shown in, owned by the editor's window. One window serves
    /// every showing: ending a dialog hides it, and CloseWindow closes it for good.
    /// </summary>
    internal class DialogWindow : Window
    {
        private readonly SfRichTextBoxAdv owner;

        private bool isClosed;

        internal DialogWindow(SfRichTextBoxAdv owner)
        {
            this.owner = owner;
            this.SizeToContent = SizeToContent.WidthAndHeight;
            this.ResizeMode = ResizeMode.NoResize;
            this.ShowInTaskbar = false;
            this.WindowStartupLocation = WindowStartupLocation.CenterOwner;
        }

        /// <summary>
        /// Shows the dialog modally in this window with the title. The dialog is wired when shown
        /// (by its template on the first showing, here on later ones) and unwired when it ends.
        /// </summary>
        internal void ShowDialogWindow(Dialog dialog, string title)
        {
            this.Title = title;
            this.Owner = this.owner == null ? null : Window.GetWindow(this.owner);
            bool isTemplateApplied = VisualTreeHelper.GetChildrenCount(dialog) > 0;
            this.Content = dialog;
            dialog.Window = this;
            if (isTemplateApplied)
                dialog.WireUpEventsAndBindings();
            try
            {
                this.ShowDialog();
            }
            finally
            {
                dialog.Window = null;
                this.Content = null;
                dialog.UnwireEventsAndBindings();
            }
        }

        /// <summary>
        /// Closes the window for good, unless it is closed already (as its owner window closes
        /// the windows it owns).
        /// </summary>
        internal void CloseWindow()
        {
            if (!this.isClosed)
                this.Close();
        }

        /// <summary>
        /// Closing while a dialog is shown (its OK or Cancel, or the title bar) only hides the
        /// window, which ends ShowDialog and keeps the window for the next showing.
        /// </summary>
        protected override void OnClosing(CancelEventArgs e)
        {
            base.OnClosing(e);
            if (this.Content != null)
            {
                e.Cancel = true;
                this.Hide();
            }
        }

        protected override void OnClosed(EventArgs e)
        {
            this.isClosed = true;
            base.OnClosed(e);
        }
    }
}
