// Stand-in for the ribbon toolkit's buttons: WPF buttons and items controls with the members the
// editor uses.
using System.Windows;
using System.Windows.Controls;
using System.Windows.Controls.Primitives;
using System.Windows.Input;
using System.Windows.Media;

namespace SELREVEX.Win.TL.Controls
{
    /// <summary>
    /// A ribbon button showing its Label. With IsToggle set, a click flips IsSelected, which
    /// raises IsSelectedChanged; Command runs as for any button.
    /// </summary>
    public class RibbonButton : Button
    {
        public static readonly DependencyProperty LabelProperty = DependencyProperty.Register("Label", typeof(string), typeof(RibbonButton), new PropertyMetadata(null, (d, e) => ((RibbonButton)d).Content = e.NewValue));

        public static readonly DependencyProperty SizeFormProperty = DependencyProperty.Register("SizeForm", typeof(SizeForm), typeof(RibbonButton), new PropertyMetadata(SizeForm.Large));

        public static readonly DependencyProperty IsToggleProperty = DependencyProperty.Register("IsToggle", typeof(bool), typeof(RibbonButton), new PropertyMetadata(false));

        public static readonly DependencyProperty IsSelectedProperty = DependencyProperty.Register("IsSelected", typeof(bool), typeof(RibbonButton), new FrameworkPropertyMetadata(false, FrameworkPropertyMetadataOptions.BindsTwoWayByDefault, OnIsSelectedChanged));

        public static readonly DependencyProperty LargeIconProperty = DependencyProperty.Register("LargeIcon", typeof(ImageSource), typeof(RibbonButton), new PropertyMetadata(null));

        public static readonly DependencyProperty SmallIconProperty = DependencyProperty.Register("SmallIcon", typeof(ImageSource), typeof(RibbonButton), new PropertyMetadata(null));

        public RibbonButton()
        {
            this.Margin = new Thickness(1);
            this.Padding = new Thickness(4, 1, 4, 1);
        }

        public event PropertyChangedCallback IsSelectedChanged;

        public string Label
        {
            get { return (string)this.GetValue(LabelProperty); }
            set { this.SetValue(LabelProperty, value); }
        }

        public SizeForm SizeForm
        {
            get { return (SizeForm)this.GetValue(SizeFormProperty); }
            set { this.SetValue(SizeFormProperty, value); }
        }

        public bool IsToggle
        {
            get { return (bool)this.GetValue(IsToggleProperty); }
            set { this.SetValue(IsToggleProperty, value); }
        }

        public bool IsSelected
        {
            get { return (bool)this.GetValue(IsSelectedProperty); }
            set { this.SetValue(IsSelectedProperty, value); }
        }

        protected override void OnClick()
        {
            if (this.IsToggle)
                this.IsSelected = !this.IsSelected;
            base.OnClick();
        }

        private static void OnIsSelectedChanged(DependencyObject d, DependencyPropertyChangedEventArgs e)
        {
            RibbonButton button = (RibbonButton)d;
            if ((bool)e.NewValue)
                button.Background = Brushes.LightSkyBlue;
            else
                button.ClearValue(BackgroundProperty);
            if (button.IsSelectedChanged != null)
                button.IsSelectedChanged(d, e);
        }
    }

    /// <summary>
    /// What DropDownButton and SplitButton share: a label, a size, icons and a drop-down of their
    /// items, which stay their logical children.
    /// </summary>
    public abstract class DropDownBase : ItemsControl
    {
        public static readonly DependencyProperty LabelProperty = DependencyProperty.Register("Label", typeof(string), typeof(DropDownBase), new PropertyMetadata(null));

        public static readonly DependencyProperty SizeFormProperty = DependencyProperty.Register("SizeForm", typeof(SizeForm), typeof(DropDownBase), new PropertyMetadata(SizeForm.Large));

        public static readonly DependencyProperty LargeIconProperty = DependencyProperty.Register("LargeIcon", typeof(ImageSource), typeof(DropDownBase), new PropertyMetadata(null));

        public static readonly DependencyProperty SmallIconProperty = DependencyProperty.Register("SmallIcon", typeof(ImageSource), typeof(DropDownBase), new PropertyMetadata(null));

        public static readonly DependencyProperty IsDropDownOpenProperty = DependencyProperty.Register("IsDropDownOpen", typeof(bool), typeof(DropDownBase), new FrameworkPropertyMetadata(false, FrameworkPropertyMetadataOptions.BindsTwoWayByDefault));

        public string Label
        {
            get { return (string)this.GetValue(LabelProperty); }
            set { this.SetValue(LabelProperty, value); }
        }

        public SizeForm SizeForm
        {
            get { return (SizeForm)this.GetValue(SizeFormProperty); }
            set { this.SetValue(SizeFormProperty, value); }
        }

        public bool IsDropDownOpen
        {
            get { return (bool)this.GetValue(IsDropDownOpenProperty); }
            set { this.SetValue(IsDropDownOpenProperty, value); }
        }
    }

    /// <summary>
    /// A drop-down of its items under a labelled arrow button.
    /// </summary>
    public class DropDownButton : DropDownBase
    {
        static DropDownButton()
        {
            DefaultStyleKeyProperty.OverrideMetadata(typeof(DropDownButton), new FrameworkPropertyMetadata(typeof(DropDownButton)));
        }
    }

    /// <summary>
    /// A drop-down button whose labelled face raises Click and runs Command, while its arrow opens
    /// the drop-down of its items.
    /// </summary>
    public class SplitButton : DropDownBase
    {
        public static readonly RoutedEvent ClickEvent = EventManager.RegisterRoutedEvent("Click", RoutingStrategy.Bubble, typeof(RoutedEventHandler), typeof(SplitButton));

        public static readonly DependencyProperty CommandProperty = DependencyProperty.Register("Command", typeof(ICommand), typeof(SplitButton), new PropertyMetadata(null));

        static SplitButton()
        {
            DefaultStyleKeyProperty.OverrideMetadata(typeof(SplitButton), new FrameworkPropertyMetadata(typeof(SplitButton)));
        }

        public event RoutedEventHandler Click
        {
            add { this.AddHandler(ClickEvent, value); }
            remove { this.RemoveHandler(ClickEvent, value); }
        }

        public ICommand Command
        {
            get { return (ICommand)this.GetValue(CommandProperty); }
            set { this.SetValue(CommandProperty, value); }
        }

        public override void OnApplyTemplate()
        {
            base.OnApplyTemplate();
            ButtonBase face = this.GetTemplateChild("PART_Button") as ButtonBase;
            if (face != null)
                face.Click += this.OnFaceClick;
        }

        private void OnFaceClick(object sender, RoutedEventArgs e)
        {
            e.Handled = true;
            this.RaiseEvent(new RoutedEventArgs(ClickEvent, this));
            if (this.Command != null && this.Command.CanExecute(null))
                this.Command.Execute(null);
        }
    }

    /// <summary>
    /// An editable combo box of the ribbon.
    /// </summary>
    public class RibbonComboBox : ComboBox
    {
    }

    /// <summary>
    /// A group of menu items inside a drop-down.
    /// </summary>
    public class RibbonMenuGroup : ItemsControl
    {
    }
}
