using System.Collections.Generic;

// Stand-in for the undo engine's record: it holds what the list editing code gives it. No undo or
// redo is performed.
namespace SELREVEX.Win.Controls.RichTextBoxAdv
{
    /// <summary>
    /// Undo record stand-in: keeps the action, the selection it applied to and the levels it
    /// changed.
    /// </summary>
    internal class BaseHistoryInfo
    {
        private readonly List<ListLevelAdv> modifiedProperties = new List<ListLevelAdv>();

        internal BaseHistoryInfo(SfRichTextBoxAdv owner)
        {
            this.Owner = owner;
        }

        internal SfRichTextBoxAdv Owner { get; private set; }

        internal Actions Action { get; set; }

        internal TextPosition SelectionStart { get; private set; }

        internal TextPosition SelectionEnd { get; private set; }

        internal ModifiedLevelCollection ModifiedLevels { get; set; }

        internal void UpdateSelection(SelectionAdv selection)
        {
            this.SelectionStart = selection.Start;
            this.SelectionEnd = selection.End;
        }

        /// <summary>
        /// Keeps a copy of a level as it was before the change.
        /// </summary>
        internal void AddModifiedProperties(ListLevelAdv level)
        {
            this.modifiedProperties.Add(level.Clone());
        }
    }

    /// <summary>
    /// A changed list level: the level and the values it was given.
    /// </summary>
    internal class ModifiedLevel
    {
        internal ModifiedLevel(ListLevelAdv ownerListLevel, ListLevelAdv modifiedListLevel)
        {
            this.OwnerListLevel = ownerListLevel;
            this.ModifiedListLevel = modifiedListLevel;
        }

        internal ListLevelAdv OwnerListLevel { get; private set; }

        internal ListLevelAdv ModifiedListLevel { get; private set; }
    }

    /// <summary>
    /// The changed levels of a list, by level index.
    /// </summary>
    internal class ModifiedLevelCollection
    {
        private readonly Dictionary<int, ModifiedLevel> modifiedLevels = new Dictionary<int, ModifiedLevel>();

        internal Dictionary<int, ModifiedLevel> ModifiedLevels { get { return this.modifiedLevels; } }
    }
}
