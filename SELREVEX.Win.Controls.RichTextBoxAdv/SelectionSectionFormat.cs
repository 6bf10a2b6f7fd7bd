/*
 * Mirrors the section layout of the current selection (page size, margins, header and footer
 * distances, and first-page and odd/even flags) as bindable properties. Setters always raise
 * NotifyPropertyChanged, which uses the same gating as the paragraph format. Only page size and
 * page margin changes are written back to the selection. CopyFormat loads values from a
 * SectionFormat, and CombineFormat turns any value that differs across sections into a marker: 0
 * for size and distances, -1 for margins, null for flags.
 */
using System.ComponentModel;
using System.Windows;

namespace SELREVEX.Win.Controls.RichTextBoxAdv
{
    public class SelectionSectionFormat : INotifyPropertyChanged
    {
        SelectionAdv selection;
        bool? differentFirstPage;
        bool? differentOddAndEvenPages;
        double headerDistance;
        double footerDistance;
        Size pageSize;
        Thickness pageMargin;
        public Size PageSize
        {
            get
            {
                return pageSize;
            }
            set
            {
                // There is no equality check, so assigning the same size still notifies and
                // re-applies it.
                pageSize = value;
                NotifyPropertyChanged("PageSize");
            }
        }
        public Thickness PageMargin
        {
            get
            {
                return pageMargin;
            }
            set
            {
                pageMargin = value;
                NotifyPropertyChanged("PageMargin");
            }
        }
        internal double HeaderDistance
        {
            get
            {
                return headerDistance;
            }
            set
            {
                headerDistance = value;
                NotifyPropertyChanged("HeaderDistance");
            }
        }
        internal double FooterDistance
        {
            get
            {
                return footerDistance;
            }
            set
            {
                footerDistance = value;
                NotifyPropertyChanged("FooterDistance");
            }
        }
        internal bool? DifferentFirstPage
        {
            get
            {
                return differentFirstPage;
            }
            set
            {
                differentFirstPage = value;
                NotifyPropertyChanged("DifferentFirstPage");
            }
        }
        internal bool? DifferentOddAndEvenPages
        {
            get
            {
                return differentOddAndEvenPages;
            }
            set
            {
                differentOddAndEvenPages = value;
                NotifyPropertyChanged("DifferentOddAndEvenPages");
            }
        }
        internal SelectionSectionFormat(SelectionAdv selection)
        {
            this.selection = selection;
        }

        public event PropertyChangedEventHandler PropertyChanged;

        /// <summary>
        /// Drops changes without an event while the selection is cleared or read-only, no document
        /// is loaded, or content is being pasted, unless formatting is being retrieved. While
        /// retrieving, the change is announced but not written back.
        /// </summary>
        void NotifyPropertyChanged(string propertyName)
        {
            if (selection != null)
            {
                if (selection.IsCleared || selection.OwnerControl.IsReadOnlyMode || !selection.OwnerControl.IsDocumentLoaded || selection.OwnerControl.IsPastingContent)
                {
                    if (!selection.IsRetrieveFormatting)
                        return;
                }
            }
            if (PropertyChanged != null)
                PropertyChanged(this, new PropertyChangedEventArgs(propertyName));
            if (this.selection != null && this.selection.Start != null && !selection.IsRetrieveFormatting)
            {
                switch (propertyName)
                {
                    // Header and footer distances and the page flags are only announced; no case
                    // forwards them.
                    case "PageSize":
                        // A mixed height or width of 0 fails this check, so a partly mixed size is
                        // never applied.
                        if (pageSize.Height > 0 && pageSize.Width > 0)
                            selection.OnPageSizeChanged(pageSize);
                        break;
                    case "PageMargin":
                        // All four sides must be at least 0. A side set to -1 by CombineFormat
                        // blocks the whole margin from being applied.
                        if (pageMargin.Left >= 0 && pageMargin.Right >= 0 && PageMargin.Top >= 0 && pageMargin.Bottom >= 0)
                            selection.OnPageMarginChanged(pageMargin);
                        break;
                }
            }
        }
        internal void CopyFormat(SectionFormat format)
        {
            this.PageSize = format.PageSize;
            this.PageMargin = format.PageMargin;
            this.HeaderDistance = format.HeaderDistance;
            this.FooterDistance = format.FooterDistance;
            this.DifferentFirstPage = format.DifferentFirstPage;
            this.DifferentOddAndEvenPages = format.DifferentOddAndEvenPages;
        }

        /// <summary>
        /// Each differing dimension is replaced on its own. For example, widths 816 and 794 with
        /// equal heights give a size of (0, height). Each replacement goes through a setter and
        /// notifies.
        /// </summary>
        internal void CombineFormat(SectionFormat format)
        {
            if (PageSize.Height > 0 && PageSize.Height != format.PageSize.Height)
                PageSize = new Size(PageSize.Width, 0);
            if (PageSize.Width > 0 && PageSize.Width != format.PageSize.Width)
                PageSize = new Size(0, PageSize.Height);
            if (PageMargin.Left > -1 && PageMargin.Left != format.PageMargin.Left)
                PageMargin = new Thickness(-1, PageMargin.Top, PageMargin.Right, PageMargin.Bottom);
            if (PageMargin.Top > -1 && PageMargin.Top != format.PageMargin.Top)
                PageMargin = new Thickness(PageMargin.Left, -1, PageMargin.Right, PageMargin.Bottom);
            if (PageMargin.Right > -1 && PageMargin.Right != format.PageMargin.Right)
                PageMargin = new Thickness(PageMargin.Left, PageMargin.Top, -1, PageMargin.Bottom);
            if (PageMargin.Bottom > -1 && PageMargin.Bottom != format.PageMargin.Bottom)
                PageMargin = new Thickness(PageMargin.Left, PageMargin.Top, PageMargin.Right, -1);
            if (HeaderDistance != 0 && HeaderDistance != format.HeaderDistance)
                HeaderDistance = 0;
            if (FooterDistance != 0 && FooterDistance != format.FooterDistance)
                FooterDistance = 0;
            if (DifferentFirstPage != null && DifferentFirstPage != format.DifferentFirstPage)
                DifferentFirstPage = null;
            if (DifferentOddAndEvenPages != null && DifferentOddAndEvenPages != format.DifferentOddAndEvenPages)
                DifferentOddAndEvenPages = null;
        }
        /// <summary>
        /// Assigns fields directly with no events, resetting sizes and margins to zero values and
        /// flags to null.
        /// </summary>
        internal void ClearFormat()
        {
            this.headerDistance = 0;
            this.footerDistance = 0;
            this.pageSize = new Size();
            this.pageMargin = new Thickness();
            this.differentFirstPage = null;
            this.differentOddAndEvenPages = null;
        }
        /// <summary>
        /// After this, setters only raise PropertyChanged and forward nothing.
        /// </summary>
        internal void Dispose()
        {
            this.selection = null;
            this.differentFirstPage = null;
            this.differentOddAndEvenPages = null;
        }
    }
}
