using System;
using System.Globalization;
using System.Windows.Data;

namespace ELDENO.TextEditor
{
    /// <summary>
    /// Binds a ribbon toggle to one value of a selection format: it is on while the format holds
    /// On; turning it on sets On and turning it off sets Off. Without an Off (a button of a group,
    /// such as an alignment), turning it off sets On again, so the toggle shows the format.
    /// </summary>
    public class ToggleConverter : IValueConverter
    {
        public object On { get; set; }

        public object Off { get; set; }

        public object Convert(object value, Type targetType, object parameter, CultureInfo culture)
        {
            return Equals(value, this.On);
        }

        public object ConvertBack(object value, Type targetType, object parameter, CultureInfo culture)
        {
            return value is bool && !(bool)value && this.Off != null ? this.Off : this.On;
        }
    }
}
