/*
 * Internal enum of radial menu kinds, with Default as the zero value.
 */
using System.Windows;
using System.Windows.Controls;

namespace SELREVEX.Win.Controls.RichTextBoxAdv
{
    internal enum RadialMenuType
    {
        Default = 0,
        Text = 1,
        Table = 2,
    }
}
