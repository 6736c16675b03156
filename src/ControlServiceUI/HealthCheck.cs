/*
 * Builds a health report for the installation. It measures the configured install folder and
 * formats that size for display. It also collects the versions installed under the current
 * process's name and under the control service and agent process names. GetReport drives the whole
 * path: it reads the install path from the settings and the version lists from LaunchModule, then
 * Analyze adds warnings to the finished report in place.
 */
using Ui.Settings;
using System;
using System.Diagnostics;
using System.IO;

namespace ControlServiceUI
{
    public class HealthCheck
    {
        public static HealthCheckReport GetReport()
        {        
            HealthCheckReport report = new HealthCheckReport(FormatSize(CalculateFolderSize(SettingsService.GetSettings().LCSInstallationPath)),
                LaunchModule.GetInstalledVersions(Process.GetCurrentProcess().ProcessName), 
                LaunchModule.GetInstalledVersions(MainWindow.ControlServiceProcName),
                LaunchModule.GetInstalledVersions(MainWindow.AgentProcName) );
            Analyze(report); 
            return report;
        }
        /// <summary>
        /// Sums the lengths of every file in the folder and all its subfolders. A missing folder
        /// yields 0.
        /// </summary>
        private static long CalculateFolderSize(string folderPath)
        {
            long folderSize = 0;
            DirectoryInfo dirInfo = new DirectoryInfo(folderPath);

            if (!dirInfo.Exists)
            {
                return folderSize;
            }

            foreach (FileInfo file in dirInfo.GetFiles("*", SearchOption.AllDirectories))
            {
                folderSize += file.Length;
            }

            return folderSize;
        }
        /// <summary>
        /// Picks the largest unit the size reaches and shows two decimals, with the decimal mark
        /// following the current culture. For example, 1536 bytes gives "1.50 KB", 2097152 gives
        /// "2.00 MB", and 500 stays "500 bytes".
        /// </summary>
        private static string FormatSize(long sizeInBytes)
        {
            int KB = 1024;
            int MB = 1024 * KB;

            return sizeInBytes >= MB
                ? $"{sizeInBytes / (double)MB:F2} MB"
                : sizeInBytes >= KB
                    ? $"{sizeInBytes / (double)KB:F2} KB"
                    : $"{sizeInBytes} bytes";
        }
        /// <summary>
        /// The limits are strict "greater than" checks: a fourth control service or agent version,
        /// or a third launcher version, raises the warning. Each warning pairs a message with a
        /// suggested action.
        /// </summary>
        private static void Analyze(HealthCheckReport report)
        {
            if (report.CSVersionsInstalled.Count > 3)
            {
                report.Warnings.Add("Too many Control Services installed.", "Remove unused versions, through Version Control Panel");
            }
            if (report.AgentVersionsInstalled.Count > 3)
            {
                report.Warnings.Add("Too many Agents installed.", "Remove unused versions, through Version Control Panel");
            }
            if (report.LauncherVersionsInstalled.Count > 2)
            {
                report.Warnings.Add("Too many Launchers installed.", "Remove unused versions, through Version Control Panel");
            }
        }
    }
}
