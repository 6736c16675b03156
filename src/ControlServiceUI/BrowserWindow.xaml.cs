using System.Windows;
using System.Windows.Controls;

namespace ControlServiceUI
{
    /// <summary>
    /// Interaction logic for BrowserWindow.xaml
    /// </summary>
    public partial class BrowserWindow : Window
    {
        public BrowserWindow()
        {
            // Builds the window from its XAML: a grid holding the WebBrowser that shows the page.
            InitializeComponent();
        }
    }
}
