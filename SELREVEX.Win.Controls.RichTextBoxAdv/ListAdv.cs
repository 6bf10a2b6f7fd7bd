using System.Collections.Generic;
using System.Linq;
using System.Windows;

namespace SELREVEX.Win.Controls.RichTextBoxAdv
{
    /// <summary>
    /// A list that paragraphs belong to: an abstract list (its level definitions) and any level
    /// overrides.
    /// </summary>
    public class ListAdv
    {
        private static int nextListId = 1;
        private readonly List<LevelOverrideAdv> levelOverrides = new List<LevelOverrideAdv>();

        /// <summary>
        /// Each list gets a new id, starting at 1. SourceListId starts at -1, so a new list never
        /// counts as a copy of another.
        /// </summary>
        internal ListAdv(object owner)
        {
            this.Owner = owner;
            this.ListId = nextListId++;
            this.SourceListId = -1;
        }

        internal object Owner { get; private set; }

        internal int ListId { get; private set; }

        /// <summary>
        /// The id of the list this one was copied from by SelectionParagraphFormat.GetList.
        /// </summary>
        internal int SourceListId { get; set; }

        internal AbstractListAdv AbstractList { get; set; }

        internal List<LevelOverrideAdv> LevelOverrides { get { return this.levelOverrides; } }

        /// <summary>
        /// The level definition for a level number; numbers past the last level use the last one.
        /// </summary>
        internal ListLevelAdv GetListLevel(int levelNumber)
        {
            LevelOverrideAdv levelOverride = this.levelOverrides.FirstOrDefault(item => item.LevelNumber == levelNumber && item.OverrideListLevel != null);
            if (levelOverride != null)
                return levelOverride.OverrideListLevel;
            if (this.AbstractList == null || this.AbstractList.Levels.Count == 0)
                return null;
            if (levelNumber < 0)
                levelNumber = 0;
            return this.AbstractList.Levels[System.Math.Min(levelNumber, this.AbstractList.Levels.Count - 1)];
        }
    }

    /// <summary>
    /// The level definitions shared by lists.
    /// </summary>
    internal class AbstractListAdv
    {
        private readonly List<ListLevelAdv> levels = new List<ListLevelAdv>();

        internal AbstractListAdv(object owner)
        {
            this.Owner = owner;
        }

        internal object Owner { get; private set; }

        internal List<ListLevelAdv> Levels { get { return this.levels; } }

        internal ListType ListType { get; set; }

        /// <summary>
        /// Adds the next level as a plain "n." number indented a step further.
        /// </summary>
        internal void AddListLevel()
        {
            int levelNumber = this.levels.Count;
            ListLevelAdv level = new ListLevelAdv();
            level.ListLevelPattern = ListLevelPattern.Arabic;
            level.NumberFormat = "%" + (levelNumber + 1) + ".";
            level.LeftIndent = 48 * (levelNumber + 1);
            this.levels.Add(level);
        }

        /// <summary>
        /// Two abstract lists are the same when their levels match one for one.
        /// </summary>
        internal bool IsSame(AbstractListAdv abstractList)
        {
            if (abstractList == null || abstractList.levels.Count != this.levels.Count)
                return false;
            for (int i = 0; i < this.levels.Count; i++)
                if (!this.levels[i].IsSame(abstractList.levels[i]))
                    return false;
            return true;
        }
    }

    /// <summary>
    /// One level of a list: number or bullet style, its text and where numbering starts.
    /// </summary>
    internal class ListLevelAdv : FormatBase
    {
        internal static readonly DependencyProperty ListLevelPatternProperty = Register("ListLevelPattern", typeof(ListLevelPattern), typeof(ListLevelAdv), ListLevelPattern.Arabic);
        internal static readonly DependencyProperty StartAtProperty = Register("StartAt", typeof(int), typeof(ListLevelAdv), 1);
        internal static readonly DependencyProperty FollowCharacterProperty = Register("FollowCharacter", typeof(FollowCharacterType), typeof(ListLevelAdv), FollowCharacterType.Tab);
        internal static readonly DependencyProperty NumberFormatProperty = Register("NumberFormat", typeof(string), typeof(ListLevelAdv), "%1.");
        internal static readonly DependencyProperty RestartLevelProperty = Register("RestartLevel", typeof(int), typeof(ListLevelAdv), 0);

        private UniqueFormat uniqueListLevel;

        internal ListLevelPattern ListLevelPattern { get { return (ListLevelPattern)this.GetValue(ListLevelPatternProperty); } set { this.SetValue(ListLevelPatternProperty, value); } }
        internal int StartAt { get { return (int)this.GetValue(StartAtProperty); } set { this.SetValue(StartAtProperty, value); } }

        /// <summary>
        /// The level's text, with %1 to %9 standing for the numbers of levels 1 to 9; a bullet
        /// level holds its bullet character.
        /// </summary>
        internal string NumberFormat { get { return (string)this.GetValue(NumberFormatProperty); } set { this.SetValue(NumberFormatProperty, value); } }

        /// <summary>
        /// Indent of the paragraphs at this level.
        /// </summary>
        internal double LeftIndent { get; set; } = 48;

        internal ListLevelAdv Clone()
        {
            ListLevelAdv level = new ListLevelAdv();
            level.CopyLevel(this);
            return level;
        }

        internal void CopyLevel(ListLevelAdv level)
        {
            this.CopyLocalValues(level);
            this.LeftIndent = level.LeftIndent;
            this.UpdateUniqueList();
        }

        /// <summary>
        /// Refreshes the level's unique-format record from its current values, so levels with the
        /// same values compare equal through it.
        /// </summary>
        internal void UpdateUniqueList()
        {
            UniqueFormat format = new UniqueFormat(9);
            LocalValueEnumerator values = this.GetLocalValueEnumerator();
            while (values.MoveNext())
            {
                byte key = UniqueFormat.GetPropertyType(9, values.Current.Property);
                if (key != 0)
                    format.PropertiesHash[key] = values.Current.Value;
            }
            if (this.uniqueListLevel != null)
                this.uniqueListLevel.Dispose();
            this.uniqueListLevel = format;
        }

        internal bool IsSame(ListLevelAdv level)
        {
            this.UpdateUniqueList();
            level.UpdateUniqueList();
            return this.uniqueListLevel.IsEqual(level.uniqueListLevel.PropertiesHash, null, null) && this.LeftIndent == level.LeftIndent;
        }
    }

    /// <summary>
    /// Replaces one level of an abstract list for a single list.
    /// </summary>
    internal class LevelOverrideAdv
    {
        internal int LevelNumber { get; set; }

        internal ListLevelAdv OverrideListLevel { get; set; }

        internal LevelOverrideAdv Clone()
        {
            return new LevelOverrideAdv()
            {
                LevelNumber = this.LevelNumber,
                OverrideListLevel = this.OverrideListLevel == null ? null : this.OverrideListLevel.Clone()
            };
        }
    }
}
