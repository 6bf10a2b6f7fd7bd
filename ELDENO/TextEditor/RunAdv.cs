/*
 * Extends a WPF Run with a RunText dependency property, whose change callback copies each new
 * value into the Run's Text so the displayed text can be set through the property system.
 */
using System.Windows.Documents;
using System.Windows.Controls;
using System.Windows;

namespace ELDENO.TextEditor
{
    public class RunAdv : Run
    {
        /// <summary>
        /// The text assigned to the Run
        /// </summary>
        #region RunText
        public string RunText
        {
            get { return (string)this.GetValue(RunTextProperty); }
            set { this.SetValue(RunTextProperty, value); }
        }

        /// <summary>
        /// The empty-string default does not raise the callback, so Text changes only when RunText
        /// is actually set.
        /// </summary>
        public static readonly DependencyProperty RunTextProperty =
            DependencyProperty.Register("RunText", typeof(string), typeof(RunAdv), new PropertyMetadata(string.Empty, OnRunTextChanged));

        private static void OnRunTextChanged(DependencyObject d, DependencyPropertyChangedEventArgs e)
        {
            (d as RunAdv).OnRunTextChanged(e);
        }

        private void OnRunTextChanged(DependencyPropertyChangedEventArgs e)
        {
            // Sync is one-way: edits to Text are not copied back to RunText.
            this.Text = (string)e.NewValue;
        }
        #endregion
    }
}
