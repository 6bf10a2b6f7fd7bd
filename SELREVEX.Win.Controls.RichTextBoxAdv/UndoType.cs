/*
 * Internal enum with two undo kinds, Normal (the zero default) and SelectionBased.
 */
namespace SELREVEX.Win.Controls.RichTextBoxAdv
{
    internal enum UndoType
    {
        Normal = 0,
        SelectionBased = 1,
    }
}
