/*
 * Binds a line-spacing number to a toggle for one fixed spacing, with the binding parameter as the
 * spacing text. Convert checks the toggle when the value, rounded to two decimals, prints the same
 * as the parameter. ConvertBack reads the spacing from the parameter and clamps it to at least 1.
 */
using System;
using System.Windows.Data;

namespace SELREVEX.Win.Controls.RichTextBoxAdv
{
    public class LineSpacingToggleConverter : IValueConverter
    {
        #region IValueConverter Members

        public object Convert(object value, Type targetType, object parameter,
                              System.Globalization.CultureInfo culture)
        {
            // Matches only when the rounded value's invariant text equals the parameter text, so
            // 1.5 matches "1.5" but not "1.50" or "1,5".
            if (Math.Round((double)value, 2).ToString(System.Globalization.CultureInfo.InvariantCulture) == parameter.ToString())
                return true;
            return false;
        }

        public object ConvertBack(object value, Type targetType, object parameter,
                                  System.Globalization.CultureInfo culture)
        {
            // A parameter that is not a string leaves the default of 1.
            double param = 1;
            if (parameter is string)
            {
                param = double.Parse(parameter.ToString(), System.Globalization.CultureInfo.InvariantCulture);
            }
            // Parameters below 1, such as "0.5", come back as 1.
            return param >= 1 ? param : 1;
        }

        #endregion
}
}
