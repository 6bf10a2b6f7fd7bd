/*
 * Public enums for table alignment and width units, with Left and Auto as the zero defaults.
 */
namespace SELREVEX.Win.Controls.RichTextBoxAdv
{
    public enum TableAlignment
    {
        Left = 0,
        Center = 1,
        Right = 2,
    }

    public enum WidthType
    {
        Auto = 0,
        Percent = 1,
        Pixel = 2,
    }
}
