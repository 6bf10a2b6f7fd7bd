/*
 * Internal enum of list kinds, in which None (value 0) is the default.
 */
namespace SELREVEX.Win.Controls.RichTextBoxAdv
{
    internal enum ListType
    {
        None = 0,
        Bullet = 1,
        Numbering = 2,
        OutlineNumbering = 3,
    }
}
