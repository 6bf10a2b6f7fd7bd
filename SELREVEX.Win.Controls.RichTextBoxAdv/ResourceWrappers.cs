/*
 * Exposes localized strings as static properties, each getter passing a key that spells its own
 * name to SR.GetString on every read, so no value is cached here. The ribbon strings are public
 * and the dialog strings internal. SfRichTextRibbon adds no members to Control.
 */
using System.Windows.Controls;

namespace SELREVEX.Win.Controls.RichTextBoxAdv
{
    /// <summary>
    /// The ribbon's localized strings, read from the resources through SR.
    /// </summary>
    public static class SfRichTextRibbonResourceWrapper
    {
        /// <summary>
        /// Keys are string literals that match the property names. Renaming a property does not
        /// rename its key, so the resource entry must be renamed separately.
        /// </summary>
        public static string Clipboard { get { return SR.GetString("Clipboard"); } }

        public static string Copy { get { return SR.GetString("Copy"); } }

        public static string Editing { get { return SR.GetString("Editing"); } }

        public static string Replace { get { return SR.GetString("Replace"); } }

        public static string Comments { get { return SR.GetString("Comments"); } }

        public static string ShowCommentsToolTipHeader { get { return SR.GetString("ShowCommentsToolTipHeader"); } }

        public static string Views { get { return SR.GetString("Views"); } }

        public static string Zoom { get { return SR.GetString("Zoom"); } }
    }

    /// <summary>
    /// The editor dialogs' localized strings, read from the resources through SR.
    /// </summary>
    internal static class SfRichTextBoxAdvResourceWrapper
    {
        /// <summary>
        /// These are looked up the same way as the ribbon strings but are visible only inside this
        /// assembly.
        /// </summary>
        internal static string Cell { get { return SR.GetString("Cell"); } }

        internal static string Table { get { return SR.GetString("Table"); } }

        internal static string TableDialogTitle { get { return SR.GetString("TableDialogTitle"); } }

        internal static string InsertTableDialogTitle { get { return SR.GetString("InsertTableDialogTitle"); } }

        internal static string TableOptionsDialogTitle { get { return SR.GetString("TableOptionsDialogTitle"); } }

        internal static string BordersShadingDialogTitle { get { return SR.GetString("BordersShadingDialogTitle"); } }

        internal static string CellOptionsDialogTitle { get { return SR.GetString("CellOptionsDialogTitle"); } }

        internal static string TableDialogRightIndent { get { return SR.GetString("TableDialogRightIndent"); } }

        internal static string TableDialogLeftIndent { get { return SR.GetString("TableDialogLeftIndent"); } }
    }

    /// <summary>
    /// The ribbon control type whose default style key the editor registers.
    /// </summary>
    public class SfRichTextRibbon : Control
    {
    }
}
