/*
 * Finds, starts, stops and restarts versioned executables kept under the configured install path.
 * Each program has a folder named after its process, with one subfolder per installed version.
 * GetInstalledVersions scans those folders and reads each executable's file version. The other
 * helpers pick a version from that list (the latest, the one matching a running process, or the
 * one just below it) and pass it to StartProcess. StartStop and Restart return the new Process, or
 * null after a stop or when nothing was started.
 */
using Ui.Settings;
using System;
using System.Collections.Generic;
using System.Diagnostics;
using System.IO;
using System.Linq;
using System.Threading.Tasks;
using System.Windows.Documents;

namespace ControlServiceUI
{
    public class LaunchModule
    {
        /// <summary>
        /// Starts nothing and returns null when no version is given, as when none is installed.
        /// </summary>
        static public Process StartProcess(string processName, SoftwareInfo info)
        {
            if (info == null) return null;
            // Runs the executable from its own folder, without a shell or console window, and
            // passes "-startup".
            Process process = new Process();
            process.StartInfo = new ProcessStartInfo()
            {
                FileName = info.Path,
                WorkingDirectory = Path.GetDirectoryName(info.Path),
                RedirectStandardOutput = false,
                UseShellExecute = false,
                CreateNoWindow = true,
                Arguments = "-startup"
            };
            process.Start();
            return process;
        }

        /// <summary>
        /// Sorts ascending and takes the last entry, so the highest Version wins. Returns null when
        /// nothing is installed.
        /// </summary>
        private static SoftwareInfo GetLatestVersion(string processName)
        {
            return GetInstalledVersions(processName).OrderBy(x => x.Version).LastOrDefault();
        }

        /// <summary>
        /// Tries the path the process was started with first, then its main module's path. If the
        /// process is null, or both lookups fail (including a file version that cannot be parsed),
        /// the result is 0.0.
        /// </summary>
        public static Version GetProcessVersion(Process? process)
        {
            if (process == null) return new Version();

            try
            {
                FileVersionInfo fvi = FileVersionInfo.GetVersionInfo(process.StartInfo.FileName);
                return new Version(fvi.FileVersion);
            }
            catch
            {
                try
                {
                    FileVersionInfo fvi = FileVersionInfo.GetVersionInfo(process.MainModule.FileName);
                    return new Version(fvi.FileVersion);
                }
                catch
                {
                    return new Version();
                }
            }

        }

        /// <summary>
        /// Matches on exact Version equality. Returns null when the running file's version is not
        /// among the installed folders.
        /// </summary>
        public static SoftwareInfo GetCurrentVersion(Process process, string processName)
        {
            Version version = GetProcessVersion(process);

            return GetInstalledVersions(processName).Where(i => i.Version == version).FirstOrDefault();
        }

        /// <summary>
        /// Walks the versions newest first and returns the first one strictly older than
        /// latestLaunched. For example, with 1.0, 1.2 and 2.0 installed and 2.0 running, it returns
        /// 1.2. When nothing is older, it returns the last entry of the list as passed in, or null
        /// for an empty list.
        /// </summary>
        private static SoftwareInfo GetPreviousVersion(List<SoftwareInfo> list, Version latestLaunched)
        {
            foreach (SoftwareInfo i in list.OrderByDescending(i => i.Version))
            {
                if (i.Version < latestLaunched)
                {
                    return i;
                }
            }
            return list.LastOrDefault();
        }

        /// <summary>
        /// Starts only an exact version match. Returns null without starting anything when that
        /// version is not installed.
        /// </summary>
        static public Process StartVersion(Version version, string processName)
        {
            var info = GetInstalledVersions(processName).Where(i => i.Version == version).FirstOrDefault();
            if (info == null)
            {
                return null;
            }
            return StartProcess(processName, info);
        }

        /// <summary>
        /// The process must not be null. Waiting for the exit means the process is gone before the
        /// caller goes on to start anything. Returning null lets a caller clear its handle in the
        /// same assignment.
        /// </summary>
        static public Process StopProcess(Process process)
        {
            process.Kill();
            process.WaitForExit();
            return null;
        }

        /// <summary>
        /// Cases are checked in order. A live handle without an error is stopped and null is
        /// returned. An error starts the version just below the handle's version; with a null
        /// handle that version reads as 0.0, nothing is older, so the last scanned entry starts.
        /// Otherwise, the latest version is started.
        /// </summary>
        static public Process StartStop(Process process, string processName, bool error)
        {
            if (process != null && !error)
            {
                return StopProcess(process);
            }
            else if (error)
            {
                Version ver = GetProcessVersion(process);

                return StartProcess(processName, GetPreviousVersion(GetInstalledVersions(processName), ver));
            }
            else return StartProcess(processName, GetLatestVersion(processName));
        }

        static public async Task<Process> Restart(Process process, string processName)
        {
            // Read before stopping, because the version comes from the live process. When that
            // version is no longer installed, the latest one is started.
            SoftwareInfo version = GetCurrentVersion(process, processName);

            // With no handle, nothing is stopped or started.
            if (process == null)
            {
                return null;
            }
            StopProcess(process);

            return StartProcess(processName, version ?? GetLatestVersion(processName));
        }

        /// <summary>
        /// Expects the layout install path, then processName, then one folder per version
        /// containing an .exe. The install root is created if it is missing. A missing program
        /// folder, a version folder without an .exe, or an unparseable FileVersion sends control to
        /// the catch. That catch returns an empty list and drops any versions already found.
        /// </summary>
        public static List<SoftwareInfo> GetInstalledVersions(string? processName)
        {
            string mainPath = SettingsService.GetSettings().LCSInstallationPath;
            // A null processName makes Path.Combine throw here, outside the try.
            string currentPath = Path.Combine(mainPath, processName);

            List<SoftwareInfo> infoList = new();
            if (!Directory.Exists(mainPath)) Directory.CreateDirectory(mainPath);

            try
            {
                foreach (string versionDirectory in Directory.GetDirectories(currentPath))
                {
                    // Takes the first .exe in the folder, comparing the extension
                    // case-insensitively. The version comes from that file, not from the folder
                    // name.
                    string exe = Directory.GetFiles(versionDirectory).Where(f => Path.GetExtension(f).Equals(".exe", StringComparison.OrdinalIgnoreCase)).FirstOrDefault();
                    FileVersionInfo fvi = FileVersionInfo.GetVersionInfo(exe);
                    Version ver = new Version(fvi.FileVersion);

                    infoList.Add(new SoftwareInfo() { Version = ver, Path = exe});
                   
                }
            }
            catch
            {
                return new List <SoftwareInfo>();
            }

            return infoList;
        }

        public LaunchModule()
        {
        }
    }
}
