// Stand-in for the ribbon toolkit (assembly SELREVEX.TL.Ogl) that the editor's XAML names: small
// working ribbon controls built on WPF's own, with the members the editor uses.
using System.Collections.ObjectModel;
using System.Collections.Specialized;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Data;
using System.Windows.Markup;

[assembly: ThemeInfo(ResourceDictionaryLocation.None, ResourceDictionaryLocation.SourceAssembly)]

namespace SELREVEX.Win.TL.Controls
{
    /// <summary>
    /// Size of a ribbon button.
    /// </summary>
    public enum SizeForm
    {
        Large = 0,
        Small = 1,
        ExtraSmall = 2,
    }

    /// <summary>
    /// A tab strip of RibbonTabs, with its application menu and quick access toolbar beside the
    /// tabs. The tabs of a ContextTabGroup join the strip while the group is visible.
    /// </summary>
    public class Ribbon : TabControl
    {
        public static readonly DependencyProperty QuickAccessToolBarProperty = DependencyProperty.Register("QuickAccessToolBar", typeof(QuickAccessToolBar), typeof(Ribbon), new PropertyMetadata(null));

        public static readonly DependencyProperty ApplicationMenuProperty = DependencyProperty.Register("ApplicationMenu", typeof(ApplicationMenu), typeof(Ribbon), new PropertyMetadata(null));

        private readonly ObservableCollection<ContextTabGroup> contextTabGroups = new ObservableCollection<ContextTabGroup>();

        static Ribbon()
        {
            DefaultStyleKeyProperty.OverrideMetadata(typeof(Ribbon), new FrameworkPropertyMetadata(typeof(Ribbon)));
        }

        public Ribbon()
        {
            this.contextTabGroups.CollectionChanged += this.OnContextTabGroupsChanged;
        }

        public QuickAccessToolBar QuickAccessToolBar
        {
            get { return (QuickAccessToolBar)this.GetValue(QuickAccessToolBarProperty); }
            set { this.SetValue(QuickAccessToolBarProperty, value); }
        }

        public ApplicationMenu ApplicationMenu
        {
            get { return (ApplicationMenu)this.GetValue(ApplicationMenuProperty); }
            set { this.SetValue(ApplicationMenuProperty, value); }
        }

        public ObservableCollection<ContextTabGroup> ContextTabGroups { get { return this.contextTabGroups; } }

        private void OnContextTabGroupsChanged(object sender, NotifyCollectionChangedEventArgs e)
        {
            if (e.NewItems != null)
                foreach (ContextTabGroup group in e.NewItems)
                    group.Ribbon = this;
        }

        /// <summary>
        /// Adds a shown group's tabs at the end of the strip and selects the first; removes a
        /// hidden group's tabs.
        /// </summary>
        internal void UpdateContextTabs(ContextTabGroup group)
        {
            foreach (RibbonTab tab in group.Tabs)
            {
                if (group.IsGroupVisible && !this.Items.Contains(tab))
                    this.Items.Add(tab);
                else if (!group.IsGroupVisible)
                    this.Items.Remove(tab);
            }
            if (group.IsGroupVisible && group.Tabs.Count > 0)
                this.SelectedItem = group.Tabs[0];
            else if (this.SelectedIndex < 0 && this.Items.Count > 0)
                this.SelectedIndex = 0;
        }

        protected override void PrepareContainerForItemOverride(DependencyObject element, object item)
        {
            base.PrepareContainerForItemOverride(element, item);
            TabItem tabItem = element as TabItem;
            if (tabItem != null && item is RibbonTab)
                tabItem.SetBinding(HeaderedContentControl.HeaderProperty, new Binding("Caption") { Source = item });
        }

        /// <summary>
        /// Lets go of the tabs, the context groups and the menus.
        /// </summary>
        public void Dispose()
        {
            foreach (ContextTabGroup group in this.contextTabGroups)
                group.Ribbon = null;
            this.contextTabGroups.Clear();
            this.Items.Clear();
            this.ClearValue(QuickAccessToolBarProperty);
            this.ClearValue(ApplicationMenuProperty);
        }
    }

    /// <summary>
    /// One tab of the ribbon: its bars side by side.
    /// </summary>
    public class RibbonTab : ItemsControl
    {
        public static readonly DependencyProperty CaptionProperty = DependencyProperty.Register("Caption", typeof(string), typeof(RibbonTab), new PropertyMetadata(string.Empty));

        static RibbonTab()
        {
            DefaultStyleKeyProperty.OverrideMetadata(typeof(RibbonTab), new FrameworkPropertyMetadata(typeof(RibbonTab)));
        }

        public string Caption
        {
            get { return (string)this.GetValue(CaptionProperty); }
            set { this.SetValue(CaptionProperty, value); }
        }
    }

    /// <summary>
    /// A group of controls in a tab, with its header under them. Header is text, so comparing it
    /// with == compares the text.
    /// </summary>
    public class RibbonBar : HeaderedItemsControl
    {
        public static readonly DependencyProperty IsLargeButtonPanelProperty = DependencyProperty.Register("IsLargeButtonPanel", typeof(bool), typeof(RibbonBar), new PropertyMetadata(false));

        public static readonly DependencyProperty IsLauncherButtonVisibleProperty = DependencyProperty.Register("IsLauncherButtonVisible", typeof(bool), typeof(RibbonBar), new PropertyMetadata(false));

        public static readonly DependencyProperty LauncherCommandProperty = DependencyProperty.Register("LauncherCommand", typeof(System.Windows.Input.ICommand), typeof(RibbonBar), new PropertyMetadata(null));

        static RibbonBar()
        {
            DefaultStyleKeyProperty.OverrideMetadata(typeof(RibbonBar), new FrameworkPropertyMetadata(typeof(RibbonBar)));
        }

        public new string Header
        {
            get { return base.Header as string; }
            set { base.Header = value; }
        }
    }

    /// <summary>
    /// A row of small ribbon buttons.
    /// </summary>
    public class ButtonPanel : StackPanel
    {
        public static readonly DependencyProperty SeparatorVisibilityProperty = DependencyProperty.Register("SeparatorVisibility", typeof(Visibility), typeof(ButtonPanel), new PropertyMetadata(Visibility.Visible));

        public ButtonPanel()
        {
            this.Orientation = Orientation.Horizontal;
            this.Margin = new Thickness(2);
        }
    }

    /// <summary>
    /// The application menu, shown before the tabs.
    /// </summary>
    public class ApplicationMenu : ItemsControl
    {
        static ApplicationMenu()
        {
            DefaultStyleKeyProperty.OverrideMetadata(typeof(ApplicationMenu), new FrameworkPropertyMetadata(typeof(ApplicationMenu)));
        }
    }

    /// <summary>
    /// A button of the application menu showing its Label.
    /// </summary>
    public class SimpleMenuButton : Button
    {
        public static readonly DependencyProperty LabelProperty = DependencyProperty.Register("Label", typeof(string), typeof(SimpleMenuButton), new PropertyMetadata(null, (d, e) => ((SimpleMenuButton)d).Content = e.NewValue));

        public string Label
        {
            get { return (string)this.GetValue(LabelProperty); }
            set { this.SetValue(LabelProperty, value); }
        }
    }

    /// <summary>
    /// The quick access toolbar, shown beside the application menu.
    /// </summary>
    public class QuickAccessToolBar : ItemsControl
    {
        static QuickAccessToolBar()
        {
            DefaultStyleKeyProperty.OverrideMetadata(typeof(QuickAccessToolBar), new FrameworkPropertyMetadata(typeof(QuickAccessToolBar)));
        }
    }

    /// <summary>
    /// Tabs that join the ribbon only while IsGroupVisible, such as Table Tools. The tabs are not
    /// its logical children, so the ribbon can hold them while they are shown.
    /// </summary>
    [ContentProperty("Tabs")]
    public class ContextTabGroup : FrameworkElement
    {
        public static readonly DependencyProperty IsGroupVisibleProperty = DependencyProperty.Register("IsGroupVisible", typeof(bool), typeof(ContextTabGroup), new PropertyMetadata(false, OnIsGroupVisibleChanged));

        public static readonly DependencyProperty LabelProperty = DependencyProperty.Register("Label", typeof(string), typeof(ContextTabGroup), new PropertyMetadata(null));

        private readonly Collection<RibbonTab> tabs = new Collection<RibbonTab>();

        public Collection<RibbonTab> Tabs { get { return this.tabs; } }

        public bool IsGroupVisible
        {
            get { return (bool)this.GetValue(IsGroupVisibleProperty); }
            set { this.SetValue(IsGroupVisibleProperty, value); }
        }

        public string Label
        {
            get { return (string)this.GetValue(LabelProperty); }
            set { this.SetValue(LabelProperty, value); }
        }

        internal Ribbon Ribbon { get; set; }

        private static void OnIsGroupVisibleChanged(DependencyObject d, DependencyPropertyChangedEventArgs e)
        {
            ContextTabGroup group = (ContextTabGroup)d;
            if (group.Ribbon != null)
                group.Ribbon.UpdateContextTabs(group);
        }
    }
}
