using System;
using System.Collections.Generic;
using System.ComponentModel;
using System.Globalization;
using System.Linq;
using System.Windows;
using System.Windows.Data;

namespace SELREVEX.Win.Controls.RichTextBoxAdv
{
    /// <summary>
    /// Names the list of the selection and applies a list by name. The names are the ribbon's:
    /// "_Bullet_Dot|Circle|Square|Flower|Arrow|Tick", "_Numbering_Number_Dot|Number_Brace|UpRoman|
    /// UpLetter|LowLetter_Brace|LowLetter_Dot|LowRoman" and "_List_Normal|Multilevel|Bullet";
    /// "NoList" means that no selected paragraph is in a list and, when set, removes the list.
    /// </summary>
    public class ListViewModel : INotifyPropertyChanged
    {
        private const int LevelCount = 9;
        private SfRichTextBoxAdv richTextBoxAdv;

        /// <summary>
        /// Each name's level definitions: pattern and text for level n (0 to 8).
        /// </summary>
        private static readonly Dictionary<string, Func<int, Tuple<ListLevelPattern, string>>> ListDefinitions = new Dictionary<string, Func<int, Tuple<ListLevelPattern, string>>>()
        {
            { "_Bullet_Dot", n => Bullet("•") },
            { "_Bullet_Circle", n => Bullet("○") },
            { "_Bullet_Square", n => Bullet("■") },
            { "_Bullet_Flower", n => Bullet("❀") },
            { "_Bullet_Arrow", n => Bullet("➢") },
            { "_Bullet_Tick", n => Bullet("✓") },
            { "_Numbering_Number_Dot", n => Number(ListLevelPattern.Arabic, "%" + (n + 1) + ".") },
            { "_Numbering_Number_Brace", n => Number(ListLevelPattern.Arabic, "%" + (n + 1) + ")") },
            { "_Numbering_UpRoman", n => Number(ListLevelPattern.UpRoman, "%" + (n + 1) + ".") },
            { "_Numbering_UpLetter", n => Number(ListLevelPattern.UpLetter, "%" + (n + 1) + ".") },
            { "_Numbering_LowLetter_Brace", n => Number(ListLevelPattern.LowLetter, "%" + (n + 1) + ")") },
            { "_Numbering_LowLetter_Dot", n => Number(ListLevelPattern.LowLetter, "%" + (n + 1) + ".") },
            { "_Numbering_LowRoman", n => Number(ListLevelPattern.LowRoman, "%" + (n + 1) + ".") },
            { "_List_Normal", n => Number(n % 3 == 0 ? ListLevelPattern.Arabic : n % 3 == 1 ? ListLevelPattern.LowLetter : ListLevelPattern.LowRoman, "%" + (n + 1) + (n % 3 == 0 ? "." : ")")) },
            { "_List_Multilevel", n => Number(ListLevelPattern.Arabic, string.Join(".", Enumerable.Range(1, n + 1).Select(level => "%" + level)) + ".") },
            { "_List_Bullet", n => Bullet(n % 3 == 0 ? "•" : n % 3 == 1 ? "○" : "■") },
        };

        /// <summary>
        /// Each name's abstract list, built once, to recognise the selection's list by.
        /// </summary>
        private static Dictionary<string, AbstractListAdv> listTemplates;

        public ListViewModel(SfRichTextBoxAdv richTextBoxAdv)
        {
            this.richTextBoxAdv = richTextBoxAdv;
            if (this.richTextBoxAdv != null)
                this.richTextBoxAdv.SelectionChanged += this.OnSelectionChanged;
        }

        public event PropertyChangedEventHandler PropertyChanged;

        /// <summary>
        /// The name of the selection's list: "NoList" when no selected paragraph is in a list,
        /// null for mixed lists, and "_Bullet" or "_Numbering", which no button names, for a list
        /// that is not one of the ribbon's.
        /// </summary>
        public string ListName
        {
            get
            {
                if (this.richTextBoxAdv == null || !this.richTextBoxAdv.Selection.GetParagraphs().Any(paragraph => paragraph.ParagraphFormat.ListFormat.List != null))
                    return "NoList";
                ListAdv list = this.richTextBoxAdv.Selection.ParagraphFormat.list;
                if (list == null || list.AbstractList == null)
                    return null;
                if (listTemplates == null)
                    listTemplates = ListDefinitions.Keys.ToDictionary(name => name, name => CreateAbstractList(name));
                foreach (KeyValuePair<string, AbstractListAdv> template in listTemplates)
                    if (template.Value.IsSame(list.AbstractList))
                        return template.Key;
                ListLevelAdv first = list.GetListLevel(0);
                return first != null && first.ListLevelPattern == ListLevelPattern.Bullet ? "_Bullet" : "_Numbering";
            }
            set
            {
                if (this.richTextBoxAdv == null || value == null || value == this.ListName)
                    return;
                if (value == "NoList")
                {
                    this.richTextBoxAdv.Selection.ParagraphFormat.SetList(null);
                }
                else if (ListDefinitions.ContainsKey(value))
                {
                    ListAdv list = new ListAdv(null);
                    list.AbstractList = CreateAbstractList(value);
                    this.richTextBoxAdv.Selection.ParagraphFormat.SetList(list);
                }
                this.NotifyPropertyChanged("ListName");
            }
        }

        private static Tuple<ListLevelPattern, string> Bullet(string bullet)
        {
            return Tuple.Create(ListLevelPattern.Bullet, bullet);
        }

        private static Tuple<ListLevelPattern, string> Number(ListLevelPattern pattern, string format)
        {
            return Tuple.Create(pattern, format);
        }

        private static AbstractListAdv CreateAbstractList(string name)
        {
            AbstractListAdv abstractList = new AbstractListAdv(null);
            abstractList.ListType = name.StartsWith("_Bullet") ? ListType.Bullet : ListType.Numbering;
            for (int n = 0; n < LevelCount; n++)
            {
                Tuple<ListLevelPattern, string> definition = ListDefinitions[name](n);
                ListLevelAdv level = new ListLevelAdv();
                level.ListLevelPattern = definition.Item1;
                level.NumberFormat = definition.Item2;
                // Set as the readers set it, so an opened list compares equal.
                level.StartAt = 1;
                level.LeftIndent = 48 * (n + 1);
                abstractList.Levels.Add(level);
            }
            return abstractList;
        }

        private void OnSelectionChanged(object sender, SelectionChangedEventArgs args)
        {
            this.NotifyPropertyChanged("ListName");
        }

        private void NotifyPropertyChanged(string propertyName)
        {
            if (this.PropertyChanged != null)
                this.PropertyChanged(this, new PropertyChangedEventArgs(propertyName));
        }

        /// <summary>
        /// Stops following the editor's selection.
        /// </summary>
        public void Dispose()
        {
            if (this.richTextBoxAdv != null)
                this.richTextBoxAdv.SelectionChanged -= this.OnSelectionChanged;
            this.richTextBoxAdv = null;
        }
    }

    /// <summary>
    /// Checks a button when the bound name equals the converter parameter. A click sets the name
    /// to the parameter: one on the checked button sets the name it has, and the button shows it
    /// checked again.
    /// </summary>
    public class ListToggleConverter : IValueConverter
    {
        public object Convert(object value, Type targetType, object parameter, CultureInfo culture)
        {
            return value != null && parameter != null && value.ToString() == parameter.ToString();
        }

        public object ConvertBack(object value, Type targetType, object parameter, CultureInfo culture)
        {
            return parameter;
        }
    }

    /// <summary>
    /// The nine-position alignment of the selected cells' content, "TopLeft" to "BottomRight": the
    /// cells' vertical alignment and the paragraphs' text alignment. Null outside a table or when
    /// either is mixed; setting it applies both.
    /// </summary>
    public class CellContentAlignmentViewModel : INotifyPropertyChanged
    {
        private readonly SfRichTextBoxAdv richTextBoxAdv;

        public CellContentAlignmentViewModel(SfRichTextBoxAdv richTextBoxAdv)
        {
            this.richTextBoxAdv = richTextBoxAdv;
            if (this.richTextBoxAdv != null)
                this.richTextBoxAdv.SelectionChanged += this.OnSelectionChanged;
        }

        public event PropertyChangedEventHandler PropertyChanged;

        public string CellContentAlignment
        {
            get
            {
                if (this.richTextBoxAdv == null || this.richTextBoxAdv.Selection.EditingContext.Type != EditingContextType.Table)
                    return null;
                CellVerticalAlignment? vertical = this.richTextBoxAdv.Selection.CellFormat.VerticalAlignment;
                TextAlignment? horizontal = this.richTextBoxAdv.Selection.ParagraphFormat.TextAlignment;
                if (vertical == null || horizontal == null)
                    return null;
                string column = horizontal == TextAlignment.Center ? "Center" : horizontal == TextAlignment.Right ? "Right" : "Left";
                return vertical.Value.ToString() + column;
            }
            set
            {
                if (this.richTextBoxAdv == null || string.IsNullOrEmpty(value) || this.richTextBoxAdv.Selection.EditingContext.Type != EditingContextType.Table)
                    return;
                string row = value.StartsWith("Top") ? "Top" : value.StartsWith("Bottom") ? "Bottom" : "Center";
                string column = value.Substring(row.Length);
                this.richTextBoxAdv.Selection.CellFormat.VerticalAlignment = (CellVerticalAlignment)Enum.Parse(typeof(CellVerticalAlignment), row);
                this.richTextBoxAdv.Selection.ParagraphFormat.TextAlignment = (TextAlignment)Enum.Parse(typeof(TextAlignment), column);
                this.NotifyPropertyChanged("CellContentAlignment");
            }
        }

        private void OnSelectionChanged(object sender, SelectionChangedEventArgs args)
        {
            this.NotifyPropertyChanged("CellContentAlignment");
        }

        private void NotifyPropertyChanged(string propertyName)
        {
            if (this.PropertyChanged != null)
                this.PropertyChanged(this, new PropertyChangedEventArgs(propertyName));
        }
    }

    /// <summary>
    /// Selects an alignment button when the bound alignment equals the converter parameter;
    /// selecting it sets the alignment, and unselecting it changes nothing.
    /// </summary>
    public class CellContentAlignmentBooleanConverter : ListToggleConverter
    {
    }
}
