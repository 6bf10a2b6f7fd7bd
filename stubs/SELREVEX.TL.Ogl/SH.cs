// Stand-in for the toolkit's shared helpers (namespace SELREVEX.Win.SH): the skin name, the
// disabled look and a numeric up-down box.
using System.Windows;
using System.Windows.Controls;
using System.Windows.Controls.Primitives;
using System.Windows.Media.Effects;

namespace SELREVEX.Win.SH
{
    /// <summary>
    /// The visual style (skin) set on an element, inherited by its children; "Default" unless set.
    /// </summary>
    public static class SkinStorage
    {
        public static readonly DependencyProperty VisualStyleProperty = DependencyProperty.RegisterAttached("VisualStyle", typeof(string), typeof(SkinStorage), new FrameworkPropertyMetadata("Default", FrameworkPropertyMetadataOptions.Inherits));

        public static string GetVisualStyle(DependencyObject obj)
        {
            return (string)obj.GetValue(VisualStyleProperty);
        }

        public static void SetVisualStyle(DependencyObject obj, string value)
        {
            obj.SetValue(VisualStyleProperty, value);
        }
    }

    /// <summary>
    /// The effect the Office2010 skins put on a disabled ribbon bar. No pixel shader ships with
    /// this stand-in, so the bar is drawn as it is.
    /// </summary>
    public class DisableEffect : ShaderEffect
    {
    }

    /// <summary>
    /// A numeric box with up and down buttons that step Value by one.
    /// </summary>
    public class UpDown : Control
    {
        public static readonly DependencyProperty ValueProperty = DependencyProperty.Register("Value", typeof(double), typeof(UpDown), new FrameworkPropertyMetadata(0d, FrameworkPropertyMetadataOptions.BindsTwoWayByDefault));

        static UpDown()
        {
            DefaultStyleKeyProperty.OverrideMetadata(typeof(UpDown), new FrameworkPropertyMetadata(typeof(UpDown)));
        }

        public double Value
        {
            get { return (double)this.GetValue(ValueProperty); }
            set { this.SetValue(ValueProperty, value); }
        }

        public override void OnApplyTemplate()
        {
            base.OnApplyTemplate();
            ButtonBase up = this.GetTemplateChild("PART_Up") as ButtonBase;
            ButtonBase down = this.GetTemplateChild("PART_Down") as ButtonBase;
            if (up != null)
                up.Click += (sender, e) => this.Value += 1;
            if (down != null)
                down.Click += (sender, e) => this.Value -= 1;
        }
    }
}
