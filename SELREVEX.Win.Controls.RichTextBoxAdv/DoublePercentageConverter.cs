/*
 * Converts between a percentage and a whole-number factor: Convert divides a boxed double by 100
 * and casts to int, and ConvertBack multiplies a boxed double by 100.
 */
using System;
using System.Windows.Data;
using System.Globalization;

namespace SELREVEX.Win.Controls.RichTextBoxAdv
{
    class DoublePercentageConverter: IValueConverter
    {
        
    public object Convert(object value, Type targetType, object parameter, CultureInfo language)
    {
        // The int cast truncates toward zero, so 150.0 gives 1 and 99.0 gives 0.
        return (int)(( (double )value)/100);
    }
   // ConvertBack method
    public object ConvertBack(object value, Type targetType,
        object parameter, CultureInfo language)
        {
            return ((double)value ) * 100;
     
        }
    }
}
