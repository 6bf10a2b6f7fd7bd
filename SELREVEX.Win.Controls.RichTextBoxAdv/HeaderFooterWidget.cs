namespace SELREVEX.Win.Controls.RichTextBoxAdv;

/// <summary>
/// Represents the container for header and footer widgets.
/// </summary>
internal sealed class HeaderFooterWidget : BodyWidget
{
    /// <summary>
    /// Gets <see cref="P:SELREVEX.Win.Controls.RichTextBoxAdv.BodyWidget.Node" /> as <see cref="T:SELREVEX.Win.Controls.RichTextBoxAdv.HeaderFooter" />
    /// </summary>
    internal HeaderFooter HeaderFooter => Node as HeaderFooter;

    /// <summary>
    /// Initializes a new instance of the <see cref="T:SELREVEX.Win.Controls.RichTextBoxAdv.HeaderFooterWidget" /> class.
    /// </summary>
    /// <param name="ownerHeaderFooter">Corresponding headerFooter model for the widget instance.</param>
    internal HeaderFooterWidget(HeaderFooter ownerHeaderFooter)
        : base(ownerHeaderFooter)
    {
    }
}
