using System.Windows;

namespace Editor
{
    /// <summary>
    /// Interaction logic for MainWindow.xaml: the window that holds the editor.
    /// </summary>
    public partial class MainWindow : Window
    {
        public MainWindow()
        {
            this.InitializeComponent();
        }
    }
}
