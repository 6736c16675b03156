/*
 * Holds one health-check snapshot (folder size, three lists of installed software, warning and
 * error maps, connection IP and settings) and exposes it through properties that raise
 * PropertyChanged so bound UI can refresh. The constructor copies the passed lists into observable
 * collections, starts both maps empty and pulls the IP and settings from SettingsService. ToJson
 * and ToHTML then render the current property values, so entries added to Warnings or Errors after
 * construction appear in either output.
 */
using System.Collections.Generic;
using System.Collections.ObjectModel;
using System.ComponentModel;
using Newtonsoft.Json;
using Ui.Settings;
using System.Text;

namespace ControlServiceUI
{
    /// <summary>
    /// Every setter assigns the field and then raises PropertyChanged with nameof, so the event
    /// fires on each assignment, even when the new value equals the old one.
    /// </summary>
    public class HealthCheckReport : INotifyPropertyChanged
    {
        private string? _lcsFolderSize;
        private ObservableCollection<SoftwareInfo>? _launcherVersionsInstalled; 
        private ObservableCollection<SoftwareInfo>? _csVersionsInstalled;
        private ObservableCollection<SoftwareInfo>? _agentVersionsInstalled;
        private Dictionary<string, string>? _warnings;
        private Dictionary<string, string>? _errors;
        private string? _connectionIpAddress; // IP address of the connection
        private Settings _settings;
        public event PropertyChangedEventHandler? PropertyChanged; // Event for property changes (UI notification)

        // Property methods to notify the UI of changes
        // LCS Folder Size
        public string? LCSFolderSize
        {
            get { return _lcsFolderSize; }
            set
            {
                _lcsFolderSize = value;
                OnPropertyChanged(nameof(LCSFolderSize));
            }
        }
        // Launcher Versions Installed
        public ObservableCollection<SoftwareInfo>? LauncherVersionsInstalled
        {
            get { return _launcherVersionsInstalled; }
            set
            {
                _launcherVersionsInstalled = value;
                OnPropertyChanged(nameof(LauncherVersionsInstalled));
            }
        }
        public ObservableCollection<SoftwareInfo>? CSVersionsInstalled
        {
            get { return _csVersionsInstalled; }
            set
            {
                _csVersionsInstalled = value;
                OnPropertyChanged(nameof(CSVersionsInstalled));
            }
        }
        public ObservableCollection<SoftwareInfo>? AgentVersionsInstalled
        {
            get { return _agentVersionsInstalled; }
            set
            {
                _agentVersionsInstalled = value;
                OnPropertyChanged(nameof(AgentVersionsInstalled));
            }
        }

        // Warnings
        public Dictionary<string, string>? Warnings
        {
            get { return _warnings; }
            set
            {
                _warnings = value;
                OnPropertyChanged(nameof(Warnings));
            }
        }

        // Errors
        public Dictionary<string, string>? Errors
        {
            get { return _errors; }
            set
            {
                _errors = value;
                OnPropertyChanged(nameof(Errors));
            }
        }
        public string? ConnectionIpAddress
        {
            get { return _connectionIpAddress; }
            set
            {
                _connectionIpAddress = value;
                OnPropertyChanged(nameof(ConnectionIpAddress));
            }
        }

        public Settings Settings
        {
            get { return _settings; }
            set
            {
                _settings = value;
                OnPropertyChanged(nameof(Settings));
            }
        }
        /// <summary>
        /// Constructor for HealthCheckReport
        /// </summary>
        /// <param name="folderSize"> LCS Folder Size </param>
        /// <param name="launcherVersions"> Launcher versions installed </param>
        /// <param name="csVersions"> Control Service versions installed </param>
        /// <param name="agentVersions"> Agent versions installed </param>
        public HealthCheckReport(string folderSize, List<SoftwareInfo> launcherVersions, List<SoftwareInfo> csVersions, List<SoftwareInfo> agentVersions)
        {
            // These assignments go through the setters, but no handler can be attached yet inside
            // the constructor, so PropertyChanged is null and each notification does nothing.
            LCSFolderSize = folderSize;
            // The ObservableCollection constructor copies the items, so later changes to the
            // caller's List are not reflected here, and a null list throws ArgumentNullException.
            LauncherVersionsInstalled = new ObservableCollection<SoftwareInfo>(launcherVersions);
            CSVersionsInstalled = new ObservableCollection<SoftwareInfo>(csVersions);
            AgentVersionsInstalled = new ObservableCollection<SoftwareInfo>(agentVersions);
            // Both maps start empty, so ToHTML shows empty lists for them until entries are added.
            Warnings = new Dictionary<string, string>();
            Errors = new Dictionary<string, string>();
            // Set the IP address of the connection
            ConnectionIpAddress = SettingsService.GetSettings().ConnectionIpAddress;
            // GetSettings is called a second time here rather than reusing the value read for
            // ConnectionIpAddress on the line above.
            Settings = SettingsService.GetSettings();

        }

        protected void OnPropertyChanged(string propertyName)
        {
            // The null-conditional call skips raising the event when no handler is subscribed.
            PropertyChanged?.Invoke(this, new PropertyChangedEventArgs(propertyName));
        }

        public string ToJson()
        {
            
            // Json.NET writes the public properties, so the nested Settings object and the three
            // collections appear in the output, indented one member per line.
            return JsonConvert.SerializeObject(this, Formatting.Indented);
        }
        public string ToHTML()
        {
            var sb = new StringBuilder();
            // One two-column row per section, in this order: folder size, warnings, errors, then
            // launcher, Control Service and Agent versions.
            sb.Append("<table border='1'>");

            // LCS Folder Size
            sb.Append($"<tr><td>LCS Folder Size</td><td>{LCSFolderSize}</td></tr>");

            // Warnings
            sb.Append("<tr><td>Warnings</td><td>");
            sb.Append("<ul>");
            // Warnings has a nullable type and its setter accepts null; a null value here makes
            // this foreach throw NullReferenceException, and the same holds for the other four
            // loops below.
            foreach (var warning in Warnings)
            {
                // For example, an entry with key "Disk" and value "Low space" renders as <li>Disk:
                // Low space</li>.
                sb.Append($"<li>{warning.Key}: {warning.Value}</li>");
            }
            sb.Append("</ul></td></tr>");

            // Errors
            sb.Append("<tr><td>Errors</td><td>");
            sb.Append("<ul>");
            // Dictionary enumeration order is not guaranteed, so list items may not follow
            // insertion order.
            foreach (var error in Errors)
            {
                sb.Append($"<li>{error.Key}: {error.Value}</li>");
            }
            sb.Append("</ul></td></tr>");

            // Launcher Versions Installed
            sb.Append("<tr><td>Launcher Versions Installed</td><td>");
            sb.Append("<ul>");
            foreach (var installedSoftware  in LauncherVersionsInstalled)
            {
                // Each item renders as "Version - Path", for example Version 1.2 with Path C:\App
                // gives <li>1.2 - C:\App</li>.
                sb.Append($"<li>{installedSoftware.Version} - {installedSoftware.Path}</li>");
            }
            sb.Append("</ul></td></tr>");

            // CS Versions Installed
            sb.Append("<tr><td>CS Versions Installed</td><td>");
            sb.Append("<ul>");
            foreach (var installedSoftware in CSVersionsInstalled)
            {
                sb.Append($"<li>{installedSoftware.Version} - {installedSoftware.Path}</li>");
            }
            sb.Append("</ul></td></tr>");

            // Agent Versions Installed
            sb.Append("<tr><td>Agent Versions Installed</td><td>");
            sb.Append("<ul>");
            foreach (var installedSoftware in AgentVersionsInstalled)
            {
                sb.Append($"<li>{installedSoftware.Version} - {installedSoftware.Path}</li>");
            }
            sb.Append("</ul></td></tr>");

            // The result is a bare table fragment with no html or body element around it, meant to
            // be embedded in a larger page.
            sb.Append("</table>");
            return sb.ToString();
        }
    }
}
