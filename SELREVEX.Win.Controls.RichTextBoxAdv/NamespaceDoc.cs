/*
 * Declares an empty internal class with no members or behavior.
 */
using System.Runtime.CompilerServices;

namespace SELREVEX.Win.Controls.RichTextBoxAdv
{
    internal class NamespaceDoc
    {
    }
}
