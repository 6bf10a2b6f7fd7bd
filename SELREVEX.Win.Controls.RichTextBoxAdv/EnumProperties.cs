/*
 * Public enums for text, paragraph, page, layout, table and export options, with each member given
 * an explicit integer value.
 */
namespace SELREVEX.Win.Controls.RichTextBoxAdv
{
    public enum StrikeThrough
    {
        None = 0,
        SingleStrike = 1,
        DoubleStrike = 2,
    }

    public enum LineSpacingType
    {
        AtLeast = 0,
        Exactly = 1,
        Multiple = 2,
    }

    public enum PageFitType
    {
        None = 0,
        FitFullPage = 1,
        FitMultiplePages = 2,
        FitPageWidth = 3,
    }

    public enum LayoutType
    {
        Pages = 0,
        Continuous = 1,
        Block = 2,
    }

    public enum TextWrapping
    {
        Wrap = 0,
        NoWrap = 1,
    }

    public enum RowPlacement
    {
        Above = 0,
        Below = 1,
    }

    /// <summary>
    /// None is 3, not 0, so an uninitialized field or default(UIContainerExportType) holds Xaml
    /// rather than None.
    /// </summary>
    public enum UIContainerExportType
    {
        Xaml = 0,
        Image = 1,
        Text = 2,
        None = 3,
    }

    public enum ResizingMode
    {
        Live = 0,
        Delayed = 1,
    }
}
