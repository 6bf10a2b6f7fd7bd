/*
 * Holds the brushes used to draw a comment (background, border and highlight) as a bindable
 * object. Each property setter stores the new brush and then raises PropertyChanged with that
 * property's name, so listeners bound to it can refresh.
 */
using System.Windows.Media;
using System.ComponentModel;
using System.Windows.Controls;
using System.Windows;


namespace SELREVEX.Win.Controls.RichTextBoxAdv
{
    internal class CommentVisualStyleInternal : INotifyPropertyChanged
    {
        #region Properties

        private Brush backgroundBrush;
        /// <summary>
        /// The setter does not compare with the old value, so every assignment raises
        /// PropertyChanged, even one that sets the same brush again.
        /// </summary>
        public Brush BackgroundBrush
        {
            get { return backgroundBrush; }
            set
            {
                backgroundBrush = value;
                NotifyPropertyChanged("BackgroundBrush");
            }
        }

        private Brush borderBrush;
        public Brush BorderBrush
        {
            get { return borderBrush; }
            set
            {
                borderBrush = value;
                NotifyPropertyChanged("BorderBrush");
            }
        }

        private Brush highlightColorBrush;
        public Brush HighlightColorBrush
        {
            get { return highlightColorBrush; }
            set
            {
                highlightColorBrush = value;
                NotifyPropertyChanged("HighlightColorBrush");
            }
        }

        #endregion

        #region Ctor

        public CommentVisualStyleInternal()
        {

        }

        #endregion

        #region INotifyPropertyChanged Members

        public event PropertyChangedEventHandler PropertyChanged;

        /// <summary>
        /// Does nothing when no handler is subscribed; the name passed in must match the property's
        /// own name for bindings to update.
        /// </summary>
        private void NotifyPropertyChanged(string propertyName)
        {
            if (this.PropertyChanged != null)
                this.PropertyChanged(this, new PropertyChangedEventArgs(propertyName));
        }

        #endregion

        #region Methods

        /// <summary>
        /// Clears the background and border backing fields directly, so no PropertyChanged event is
        /// raised for them.
        /// </summary>
        internal void Dispose()
        {
            this.backgroundBrush = null;
            this.borderBrush = null;
        }

        #endregion
    }
}
