/*
 * Copies the process command-line arguments into the public Parameters property, then runs the
 * normal WPF startup.
 */
using System.Windows;

namespace ControlServiceUI
{
    /// <summary>
    /// Interaction logic for App.xaml
    /// </summary>
    public partial class App : Application
    {
        public string[] Parameters { get; set; }
        protected override void OnStartup(StartupEventArgs e)
        {
            Parameters = e.Args;
            base.OnStartup(e);
        }
    }
}
