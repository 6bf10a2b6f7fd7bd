using System.Collections.Generic;

namespace SELREVEX.Win.Controls.RichTextBoxAdv
{
    /// <summary>
    /// A tag's name and attributes as read from HTML. Names are lower case.
    /// </summary>
    internal class HTMLTagInfo
    {
        internal HTMLTagInfo(string name, Dictionary<string, string> attributes)
        {
            this.Name = name;
            this.Attributes = attributes ?? new Dictionary<string, string>();
        }

        internal string Name { get; private set; }

        internal Dictionary<string, string> Attributes { get; private set; }

        internal string GetAttribute(string name)
        {
            string value;
            return this.Attributes.TryGetValue(name, out value) ? value : null;
        }
    }

    /// <summary>
    /// An element of the HTML tree read by HtmlImporting; text is held by HtmlTextNode.
    /// </summary>
    internal class HtmlNode
    {
        private readonly List<HtmlNode> childNodes = new List<HtmlNode>();

        internal HtmlNode()
        {
        }

        internal HtmlNode(HtmlNode parent, HTMLTagInfo tagname)
        {
            this.Parent = parent;
            this.TagInfo = tagname;
            if (parent != null)
                parent.childNodes.Add(this);
        }

        internal HtmlNode Parent { get; private set; }

        internal HTMLTagInfo TagInfo { get; private set; }

        internal List<HtmlNode> ChildNodes { get { return this.childNodes; } }

        /// <summary>
        /// The text of a text node; null for an element.
        /// </summary>
        internal string Text { get; set; }
    }
}
