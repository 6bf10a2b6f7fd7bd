/*
 * A text node variant of HtmlNode with no members of its own; its constructors only call the base.
 */
using System.Printing;
using System.Windows;
using System.Windows.Controls;

namespace SELREVEX.Win.Controls.RichTextBoxAdv
{
    internal class HtmlTextNode : HtmlNode
    {
        internal HtmlTextNode(HtmlNode parent, HTMLTagInfo tagname) : base(parent, tagname) { }
        /// <summary>
        /// Calls HtmlNode's parameterless constructor, so no parent or tag info is passed.
        /// </summary>
        internal HtmlTextNode() { }
    }
}
