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
    /// The modal window a Dialog is shown in, owned by the editor's window.
    /// </summary>
    internal class DialogWindow : Window
    {
        private readonly SfRichTextBoxAdv owner;

        internal DialogWindow(SfRichTextBoxAdv owner)
        {
            this.owner = owner;
            this.SizeToContent = SizeToContent.WidthAndHeight;
            this.ResizeMode = ResizeMode.NoResize;
            this.ShowInTaskbar = false;
            this.WindowStartupLocation = WindowStartupLocation.CenterOwner;
        }

        /// <summary>
        /// Shows the dialog modally with the title. The dialog is wired when shown (by its
        /// template on the first showing, here on later ones) and unwired when the window closes.
        /// A window cannot be shown again once closed, so each showing uses a new one.
        /// </summary>
        internal void ShowDialogWindow(Dialog dialog, string title)
        {
            DialogWindow window = new DialogWindow(this.owner);
            window.Title = title;
            window.Owner = this.owner == null ? null : Window.GetWindow(this.owner);
            bool isTemplateApplied = VisualTreeHelper.GetChildrenCount(dialog) > 0;
            window.Content = dialog;
            dialog.Window = window;
            if (isTemplateApplied)
                dialog.WireUpEventsAndBindings();
            try
            {
                window.ShowDialog();
            }
            finally
            {
                dialog.Window = null;
                window.Content = null;
                dialog.UnwireEventsAndBindings();
            }
        }
    }
}
