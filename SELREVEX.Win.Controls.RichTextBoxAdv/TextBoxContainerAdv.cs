/*
 * Draws one comment box inside a page's review panel and switches it between a resting look and a
 * highlighted look. The constructor places a fixed-width canvas that takes no input at the
 * widget's vertical position, then InitBorder adds a thick left bar and top and bottom rules that
 * start hidden. ShowBorder and HideBorder restyle those lines. They then either change the
 * widget's visible height and have the page shift the other boxes, or call UpdateVisibleArea to
 * resize and clip the canvas.
 */
using System.Windows;
using System.Windows.Controls;
using System.Windows.Media;
using System.Windows.Shapes;

namespace SELREVEX.Win.Controls.RichTextBoxAdv
{
    internal class TextBoxContainerAdv
    {
        #region Fields & Properties

        internal CommentWidget LayoutedWidget;
        internal Canvas Container;
        Line Left;
        Line Top;
        Line Bottom;
        #endregion

        #region Constructor

        internal TextBoxContainerAdv(CommentWidget commentWidget)
        {
            Container = new Canvas();
            Container.Focusable = false;
            Container.Width = 312;
            Container.IsHitTestVisible = false;
            LayoutedWidget = commentWidget;
            Canvas.SetTop(Container, LayoutedWidget.Location.Y);

            // If the page has no review panel, the canvas is built but never attached, so it is
            // not shown.
            if (commentWidget.Page.ReviewPanel != null)
                commentWidget.Page.ReviewPanel.Container.Children.Add(Container);

            InitBorder();
        }
        #endregion

        #region Methods

        internal void InitBorder()
        {
            // Default border colour, used unless the comment has a visual style.
            Brush brush = new SolidColorBrush(Color.FromArgb(255, 0x00, 0xA7, 0xCC));
            if (LayoutedWidget != null && LayoutedWidget.Comment != null && LayoutedWidget.Comment.CommentVisualStyle != null)
                brush = LayoutedWidget.Comment.CommentVisualStyle.BorderBrush;

            Left = new Line { Stroke = brush, StrokeThickness = 2, Stretch = Stretch.None };
            Left.X1 = 0;
            Left.X2 = 0;
            Left.Y1 = 2;
            Container.Children.Add(Left);

            Top = new Line { Stroke = brush, StrokeThickness = 0.5, Stretch = Stretch.None };
            Top.X1 = 0;
            // The rules run to 316, past the 312 canvas width. The clip set in UpdateVisibleArea
            // cuts them at the canvas edge.
            Top.X2 = 316;
            Top.Y1 = 1;
            Top.Y2 = 1;

            Top.Visibility = Visibility.Hidden;
            Container.Children.Add(Top);

            Bottom = new Line { Stroke = brush, StrokeThickness = 0.5, Stretch = Stretch.None };
            Bottom.X1 = 0;
            Bottom.X2 = 316;
            Bottom.Visibility = Visibility.Hidden;
            Container.Children.Add(Bottom);
        }

        internal void ShowBorder()
        {
            Container.Background = LayoutedWidget == null || LayoutedWidget.Comment == null || LayoutedWidget.Comment.CommentVisualStyle == null ? Container.Background : LayoutedWidget.Comment.CommentVisualStyle.BackgroundBrush;
            // In the highlighted look, the left bar thins to match the rules and starts at the
            // very top.
            Left.StrokeThickness = 0.5;
            Left.Y1 = 0;
            Top.Visibility = Visibility.Visible;
            Bottom.Visibility = Visibility.Visible;
            // Dropping any render transform draws the box at its plain Canvas position.
            Container.ClearValue(UIElement.RenderTransformProperty);

            PageAdv page = LayoutedWidget.Page;
            // Grows only a clipped box whose visible part is at least the panel minimum. The new
            // visible height is capped at 300, and the boxes below shift by the growth. For
            // example, Height 450 and visible 60 give 300 and a shift of 240.
            if (LayoutedWidget.VisibleHeight < LayoutedWidget.Height && LayoutedWidget.VisibleHeight >= page.ReviewPanelMinimumHeight)
            {
                var delta = -LayoutedWidget.VisibleHeight;
                LayoutedWidget.VisibleHeight = LayoutedWidget.Height < 300 ? LayoutedWidget.Height : 300;
                page.ShiftCommentWidgets(delta + LayoutedWidget.VisibleHeight, LayoutedWidget);
            }
            else
                UpdateVisibleArea();
        }

        internal void HideBorder()
        {
            Container.ClearValue(Canvas.BackgroundProperty);
            Left.StrokeThickness = 2;
            Left.Y1 = 2;
            Top.Visibility = Visibility.Hidden;
            Bottom.Visibility = Visibility.Hidden;
            Container.ClearValue(UIElement.RenderTransformProperty);

            PageAdv page = LayoutedWidget.Page;
            // Shrinks the box back to the panel minimum only when the panel's content is taller
            // than the page and the box is above that minimum. For example, a minimum of 60 and a
            // visible height of 300 give a delta of -240 for ShiftCommentWidgets.
            if (page.ReviewPanelContentHeight > page.BoundingRectangle.Height && LayoutedWidget.VisibleHeight > page.ReviewPanelMinimumHeight)
            {
                var delta = page.ReviewPanelMinimumHeight - LayoutedWidget.VisibleHeight;
                LayoutedWidget.VisibleHeight = page.ReviewPanelMinimumHeight;
                page.ShiftCommentWidgets(delta, LayoutedWidget);
            }
            else
                UpdateVisibleArea();
        }

        internal void UpdateVisibleArea()
        {
            Container.Height = LayoutedWidget.VisibleHeight;
            // The lines sit just inside VisibleHeight so their strokes stay within the clip. For a
            // height of 100, the left bar ends at 99.5 and the bottom rule sits at 99.
            Left.Y2 = LayoutedWidget.VisibleHeight - 0.5;
            Bottom.Y1 = LayoutedWidget.VisibleHeight - 1;
            Bottom.Y2 = LayoutedWidget.VisibleHeight - 1;

            var rect = new System.Windows.Media.RectangleGeometry();
            rect.Rect = new Rect(0, 0, Container.Width, Container.Height);
            // The clip is rebuilt on every call, so content taller than VisibleHeight is cut off.
            Container.Clip = rect;
        }

        internal void Dispose()
        {
            if (Container != null)
            {
                if (Container.Parent is Panel)
                    (Container.Parent as Panel).Children.Remove(Container);

                Container.ClearValue(UIElement.RenderTransformProperty);
                Container.Children.Clear();

                Container = null;
            }

            // These references are cleared even when Container was already null.
            LayoutedWidget = null;
            Left = null;
            Top = null;
            Bottom = null;
        }
        #endregion
    }
}
