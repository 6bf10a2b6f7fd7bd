/*
 * Builds the canvas strip to the right of a page that holds the page's comment boxes, and tears it
 * down again. The canvas takes the page's review panel width and the page's height. It starts at
 * the page's right edge and has a faint vertical divider along its left side.
 */
using System.Windows.Controls;
using System.Windows.Media;
using System.Windows.Shapes;

namespace SELREVEX.Win.Controls.RichTextBoxAdv
{
    internal class ReviewPanelAdv
    {
        #region Fields & Properties

        internal Canvas Container;
        #endregion

        #region Constructor
        internal ReviewPanelAdv(PageAdv page)
        {
            // With no page, Container stays null, and Dispose then does nothing.
            if (page == null)
                return;

            Container = new Canvas();
            Container.Width = page.ReviewPanelWidth;
            Container.Height = page.BoundingRectangle.Height;

            var panelLine = new Line
            {
                Stroke = new SolidColorBrush(Color.FromArgb(255, 0xC6, 0xC6, 0xC6)),
                StrokeThickness = 0.2,
                Stretch = Stretch.None
            };
            panelLine.X1 = 0;
            panelLine.X2 = 0;
            panelLine.Y1 = 0;
            panelLine.Y2 = page.BoundingRectangle.Height;
            Container.Children.Add(panelLine);

            Canvas.SetTop(Container, 0);
            // Left equals the page width, so the strip starts right where the page area ends.
            Canvas.SetLeft(Container, page.BoundingRectangle.Width);
        }
        #endregion

        #region Methods

        internal void Dispose()
        {
            if (Container != null)
            {
                // Removes the divider and any comment boxes that TextBoxContainerAdv added, before
                // the canvas itself leaves its parent.
                Container.Children.Clear();
                if (Container.Parent is Panel)
                    (Container.Parent as Panel).Children.Remove(Container);

                Container.ClearValue(Canvas.LeftProperty);
                Container.ClearValue(Canvas.TopProperty);
                Container.ClearValue(Canvas.WidthProperty);
                Container.ClearValue(Canvas.HeightProperty);

                Container = null;
            }
        }
        #endregion
    }
}
