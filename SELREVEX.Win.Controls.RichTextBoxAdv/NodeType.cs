/*
 * Internal enum that names four node kinds: comment, header, footer and section.
 */
using System.Windows;
using System.Windows.Documents;

namespace SELREVEX.Win.Controls.RichTextBoxAdv
{
    internal enum NodeType
    {
        Comment = 0,
        Header = 1,
        Footer = 2,
        Section = 3,
    }
}
