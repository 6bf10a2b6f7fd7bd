/*
 * Maps a nullable font color to a non-null Color and back, using fully transparent white to mark
 * "no color". Convert passes any Color through and replaces any other value with that marker.
 * ConvertBack turns the marker, or any non-Color value, back into null.
 */
using System;
using System.Windows.Data;
using System.Windows.Media;

namespace SELREVEX.Win.Controls.RichTextBoxAdv
{
    public class FontColorConverter : IValueConverter
    {
        public object Convert(object value, Type targetType, object parameter,
                              System.Globalization.CultureInfo culture)
        {
            if (value is Color)
                return value;
            // Alpha 0 with full red, green and blue is the marker that ConvertBack recognises.
            return Color.FromArgb(0, 255, 255, 255);
        }

        public object ConvertBack(object value, Type targetType, object parameter,
                                  System.Globalization.CultureInfo culture)
        {
            Color? col = null;
            if (value is Color)
                col = (Color)value;
            if (col != null)
            {
                // Only an exact match on all four channels counts as the marker, so transparent
                // black comes back as a Color.
                return (col.Value.A == 0 && col.Value.R == 255 && col.Value.G == 255 &&
                        col.Value.B == 255) ? null : (Color?)col.Value;
            }
            return null;
        }
    }
}
