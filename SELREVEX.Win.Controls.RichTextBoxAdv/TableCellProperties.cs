using System.Windows;

namespace SELREVEX.Win.Controls.RichTextBoxAdv
{
}
