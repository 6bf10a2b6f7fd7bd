using System;
using System.Globalization;
using System.Windows.Data;

namespace ELDENO.TextEditor
{
    /// <summary>
    /// Binds a ribbon toggle to one value of a selection format: it is on while the format holds
    /// On; turning it on sets On and turning it off sets Off (Binding.DoNothing leaves the format
    /// as it is).
    /// </summary>
    public class ToggleConverter : IValueConverter
    {
        public object On { get; set; }

        public object Off { get; set; } = Binding.DoNothing;

        public object Convert(object value, Type targetType, object parameter, CultureInfo culture)
        {
            return Equals(value, this.On);
        }

        public object ConvertBack(object value, Type targetType, object parameter, CultureInfo culture)
        {
            return value is bool && (bool)value ? this.On : this.Off;
        }
    }
}
