using Microsoft.Win32;
using System;
using System.Collections.Generic;
using System.Diagnostics;
using System.IO;
using System.Linq;
using System.Threading.Tasks;
using System.Windows;
using System.Windows.Controls;
using Ui.Settings;

namespace ControlServiceUI
{
    /// <summary>
    /// Interaction logic for MainWindow.xaml: one row for each service, the web page, the health
    /// check, the log reader and the settings.
    /// </summary>
    public partial class MainWindow : Window
    {
        /// <summary>
        /// Process names, and the folder names under LCSInstallationPath.
        /// </summary>
        public const string ControlServiceProcName = "ControlService";
        public const string AgentProcName = "Agent";

        /// <summary>
        /// The process of each service, null while it is stopped.
        /// </summary>
        private Dictionary<string, Process?> _processes = new Dictionary<string, Process?>();

        public MainWindow()
        {
            InitializeComponent();
            DataContext = SettingsService.GetSettings();
            foreach (string name in new[] { ControlServiceProcName, AgentProcName })
            {
                // A service that already runs is taken, so that it can be stopped or restarted.
                _processes[name] = Process.GetProcessesByName(name).FirstOrDefault();
                Try(() => Refresh(name));
            }
        }

        private async void Window_Loaded(object sender, RoutedEventArgs e)
        {
            if (((App)Application.Current).Parameters.Contains("-startup"))
            {
                foreach (string name in new[] { ControlServiceProcName, AgentProcName })
                {
                    if (_processes[name] == null) await StartStop(name);
                }
            }
            if (SettingsService.GetSettings().AutoOpenWeb) Try(OpenWeb);
        }

        /// <summary>
        /// Shows the service's running version or that it is stopped, and its installed versions.
        /// </summary>
        private void Refresh(string name)
        {
            Process? process = _processes[name];
            ((TextBlock)FindName(name + "State")).Text = process == null ? "Stopped" : "Running " + LaunchModule.GetProcessVersion(process);
            ((ComboBox)FindName(name + "Versions")).ItemsSource = LaunchModule.GetInstalledVersions(name);
        }

        /// <summary>
        /// Shows the message of an action that throws, and the window stays open.
        /// </summary>
        private static void Try(Action action)
        {
            try
            {
                action();
            }
            catch (Exception ex)
            {
                MessageBox.Show(ex.Message, "Error", MessageBoxButton.OK, MessageBoxImage.Error);
            }
        }

        /// <summary>
        /// Runs an action on a service's process and keeps the process it returns. A process that
        /// the window started falls back to a lower version when it exits with an error; the
        /// window's own stop unhooks that first, since StopProcess can raise Exited before it
        /// returns.
        /// </summary>
        private async Task Run(string name, Func<Process?, Task<Process?>> action)
        {
            Process? process = _processes[name];
            if (process != null) process.Exited -= Service_Exited;
            try
            {
                process = await action(process);
                if (process != null)
                {
                    process.Exited += Service_Exited;
                    process.EnableRaisingEvents = true;
                }
            }
            catch (Exception ex)
            {
                MessageBox.Show(ex.Message, "Error", MessageBoxButton.OK, MessageBoxImage.Error);
                // A started process that the failed action has already stopped is no longer kept.
                if (process != null && process.EnableRaisingEvents)
                {
                    if (process.HasExited) process = null;
                    else process.Exited += Service_Exited;
                }
            }
            _processes[name] = process;
            Try(() => Refresh(name));
        }

        private void Service_Exited(object? sender, EventArgs e)
        {
            Process process = (Process)sender!;
            Dispatcher.BeginInvoke(async () =>
            {
                // A process that the window has already stopped or replaced is no longer kept.
                string? name = _processes.FirstOrDefault(p => p.Value == process).Key;
                if (name == null) return;
                await Run(name, p => Task.FromResult<Process?>(process.ExitCode == 0 ? null : LaunchModule.StartStop(process, name, true)));
            });
        }

        private Task StartStop(string name)
        {
            return Run(name, p => Task.FromResult<Process?>(LaunchModule.StartStop(p!, name, false)));
        }

        private async void StartStop_Click(object sender, RoutedEventArgs e)
        {
            await StartStop((string)((Button)sender).Tag);
        }

        private async void Restart_Click(object sender, RoutedEventArgs e)
        {
            string name = (string)((Button)sender).Tag;
            await Run(name, async p => await LaunchModule.Restart(p!, name));
        }

        private async void StartVersion_Click(object sender, RoutedEventArgs e)
        {
            string name = (string)((Button)sender).Tag;
            await Run(name, p =>
            {
                Version version = ((SoftwareInfo)((ComboBox)FindName(name + "Versions")).SelectedItem).Version;
                if (p != null) LaunchModule.StopProcess(p);
                return Task.FromResult<Process?>(LaunchModule.StartVersion(version, name));
            });
        }

        private void OpenWeb()
        {
            string url = "http://" + SettingsService.GetSettings().ConnectionIpAddress;
            if (SettingsService.GetSettings().OpenWebInLauncher)
            {
                BrowserWindow browser = new BrowserWindow();
                browser.Show();
                browser.Browser.Navigate(url);
            }
            else Process.Start(new ProcessStartInfo(url) { UseShellExecute = true });
        }

        private void OpenWeb_Click(object sender, RoutedEventArgs e)
        {
            Try(OpenWeb);
        }

        private void HealthCheck_Click(object sender, RoutedEventArgs e)
        {
            Try(() =>
            {
                HealthCheckReport report = HealthCheck.GetReport();
                BrowserWindow browser = new BrowserWindow();
                browser.Show();
                browser.Browser.NavigateToString(report.ToHTML());
            });
        }

        private void SaveReport_Click(object sender, RoutedEventArgs e)
        {
            Try(() =>
            {
                SaveFileDialog sfd = new SaveFileDialog();
                sfd.FileName = "HealthCheck.json";
                sfd.DefaultExt = ".json";
                if (sfd.ShowDialog() == true)
                {
                    File.WriteAllText(sfd.FileName, HealthCheck.GetReport().ToJson());
                }
            });
        }

        private void OpenLog_Click(object sender, RoutedEventArgs e)
        {
            Try(() =>
            {
                OpenFileDialog ofd = new OpenFileDialog();
                if (ofd.ShowDialog() == true)
                {
                    new LogReader(ofd.FileName).Show();
                }
            });
        }

        private void SaveSettings_Click(object sender, RoutedEventArgs e)
        {
            Try(() =>
            {
                SettingsService.SaveSettings(SettingsService.GetSettings());
                Refresh(ControlServiceProcName);
                Refresh(AgentProcName);
            });
        }
    }
}
