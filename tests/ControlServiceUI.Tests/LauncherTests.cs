/*
 * The tests check the launcher's settings file, its list of installed versions, the health check
 * report and the start and stop of processes, all in temporary folders. The static constructor
 * sends the settings to a new temporary data folder before their first use and keeps the file that
 * first use writes. Each later test calls NewInstallPath, which changes the shared cached settings
 * in place, and then Install copies existing assemblies so that their file versions serve as
 * installed versions. The process test runs only on Linux, where a shell script is named
 * ControlService.exe.
 */
using ControlServiceUI;
using Newtonsoft.Json;
using Newtonsoft.Json.Linq;
using System;
using System.Diagnostics;
using System.IO;
using System.Linq;
using System.Runtime.Versioning;
using System.Threading;
using System.Threading.Tasks;
using Ui.Settings;
using Xunit;

namespace ControlServiceUI.Tests
{
    /// <summary>
    /// One class, so that the tests, which share SettingsService's cached settings, run one at a time.
    /// </summary>
    public class LauncherTests
    {
        private static readonly string _dataHome = Directory.CreateTempSubdirectory().FullName;
        /// <summary>
        /// The file that SettingsService is expected to write under XDG_DATA_HOME; the tests read
        /// it straight from disk.
        /// </summary>
        private static readonly string _settingsFile = Path.Combine(_dataHome, "Talmetia", "Location Control System", "LauncherUI", "settings.json");
        /// <summary>
        /// The file's text from the first load, taken before any test changes the settings, so the
        /// defaults test sees the defaults whatever order the tests run in.
        /// </summary>
        private static readonly string _firstSettingsFile;

        static LauncherTests()
        {
            // Before SettingsService is first used, so that the real settings folder is never written.
            Environment.SetEnvironmentVariable("XDG_DATA_HOME", _dataHome);
            SettingsService.GetSettings();
            _firstSettingsFile = File.ReadAllText(_settingsFile);
        }

        /// <summary>
        /// Points the settings at a new install folder and returns it.
        /// </summary>
        private static string NewInstallPath()
        {
            string path = Directory.CreateTempSubdirectory().FullName;
            // The cached settings change without a save, so later calls that read the install path
            // look in this empty folder.
            SettingsService.GetSettings().LCSInstallationPath = path;
            return path;
        }

        /// <summary>
        /// Installs a managed assembly as installPath\name\folder\name.exe and returns that path.
        /// </summary>
        private static string Install(string installPath, string name, string folder, Type fromAssemblyOf)
        {
            string versionFolder = Directory.CreateDirectory(Path.Combine(installPath, name, folder)).FullName;
            string exe = Path.Combine(versionFolder, name + ".exe");
            // A copied assembly keeps its file version; the assertions below expect 13.0.3.27908
            // for Newtonsoft.Json and 2.9.3 for xunit.
            File.Copy(fromAssemblyOf.Assembly.Location, exe);
            return exe;
        }

        [Fact]
        public void SettingsStartWithDefaultsAndSaveChanges()
        {
            // Parsed as raw JSON so that the defaults are checked as they were written to disk,
            // not as the cache holds them.
            JObject first = JObject.Parse(_firstSettingsFile);
            Assert.Equal(@"C:\Program Files (x86)\Anvio\LocationControlSystem", (string?)first["LCSInstallationPath"]);
            Assert.Equal("127.0.0.1", (string?)first["ConnectionIpAddress"]);
            Assert.True((bool?)first["AutoOpenWeb"]);
            Assert.True((bool?)first["OpenWebInLauncher"]);

            Settings settings = SettingsService.GetSettings();
            settings.ConnectionIpAddress = "localhost:5000";
            settings.OpenWebInLauncher = false;
            SettingsService.SaveSettings(settings);

            // Reading the file back shows that SaveSettings wrote the changes, not just the cache.
            Settings saved = JsonConvert.DeserializeObject<Settings>(File.ReadAllText(_settingsFile))!;
            Assert.Equal("localhost:5000", saved.ConnectionIpAddress);
            Assert.False(saved.OpenWebInLauncher);
        }

        [Fact]
        public void InstalledVersionsListEachFoldersExeWithItsFileVersion()
        {
            string installPath = NewInstallPath();
            string json = Install(installPath, "Agent", "13", typeof(JsonConvert));
            string xunit = Install(installPath, "Agent", "2", typeof(FactAttribute));
            // A file that is not the program in a version folder must not show up in the list.
            File.WriteAllText(Path.Combine(installPath, "Agent", "2", "notes.txt"), "not a program");

            // Sorted by Version, since the listing order is not relied on; as text the folder "13"
            // would sort before "2", but 2.9.3 sorts before 13.0.3.27908.
            var versions = LaunchModule.GetInstalledVersions("Agent").OrderBy(i => i.Version).ToList();

            Assert.Equal(new[] { xunit, json }, versions.Select(i => i.Path));
            Assert.Equal(new Version(2, 9, 3), versions[0].Version);
            Assert.Equal(new Version(13, 0, 3, 27908), versions[1].Version);
            // A version that is not installed is not started.
            Assert.Null(LaunchModule.StartVersion(new Version(1, 0), "Agent"));
        }

        [Fact]
        public void HealthCheckWarnsAboutTooManyVersionsAndReportsThem()
        {
            string installPath = NewInstallPath();
            // The test expects four Control Services to draw a warning and three Agents not to.
            for (int i = 1; i <= 4; i++) Install(installPath, "ControlService", "1." + i, typeof(JsonConvert));
            for (int i = 1; i <= 3; i++) Install(installPath, "Agent", "2." + i, typeof(FactAttribute));
            // The expected size adds up every file under the install path; 3,145,728 bytes, for
            // example, gives 3.00 MB.
            long bytes = Directory.GetFiles(installPath, "*", SearchOption.AllDirectories).Sum(f => new FileInfo(f).Length);

            HealthCheckReport report = HealthCheck.GetReport();

            Assert.Contains("Too many Control Services installed.", report.Warnings!.Keys);
            Assert.DoesNotContain("Too many Agents installed.", report.Warnings.Keys);
            Assert.Equal($"{bytes / (1024.0 * 1024):F2} MB", report.LCSFolderSize);
            // The report's JSON carries the current settings, so it shows the path that
            // NewInstallPath set.
            Assert.Equal(installPath, (string?)JObject.Parse(report.ToJson())["Settings"]!["LCSInstallationPath"]);
            string html = report.ToHTML();
            foreach (SoftwareInfo info in report.CSVersionsInstalled!.Concat(report.AgentVersionsInstalled!))
            {
                Assert.Contains($"<li>{info.Version} - {info.Path}</li>", html);
            }
        }

        [Fact]
        [SupportedOSPlatform("linux")]
        public async Task StartProcessRunsTheProgramInItsFolderAndStopProcessEndsIt()
        {
            NewInstallPath();
            string folder = Directory.CreateTempSubdirectory().FullName;
            string script = Path.Combine(folder, "ControlService.exe");
            // The script writes its arguments to a file in its working directory, so that file
            // appears in the script's folder only when the script runs there; exec turns the shell
            // into sleep, so stopping the process ends the sleep.
            File.WriteAllText(script, "#!/bin/sh\necho \"$@\" > arguments\nexec sleep 60\n");
            File.SetUnixFileMode(script, UnixFileMode.UserRead | UnixFileMode.UserWrite | UnixFileMode.UserExecute);
            string arguments = Path.Combine(folder, "arguments");

            Process process = LaunchModule.StartProcess("ControlService", new SoftwareInfo() { Version = new Version(1, 0), Path = script });
            // Waits at most 100 times 100 ms, so 10 seconds, for the script to write its
            // arguments.
            for (int i = 0; i < 100 && !File.Exists(arguments); i++) Thread.Sleep(100);

            Assert.Equal("-startup", File.ReadAllText(arguments).Trim());
            // StopProcess returns null once it has stopped the process.
            Assert.Null(LaunchModule.StopProcess(process));
            Assert.True(process.HasExited);

            // With nothing installed, a restart of a version that is not installed, a start and a
            // fallback from a process this class did not start all start nothing.
            process = LaunchModule.StartProcess("ControlService", new SoftwareInfo() { Version = new Version(1, 0), Path = script });
            Assert.Null(await LaunchModule.Restart(process, "ControlService"));
            Assert.True(process.HasExited);
            Assert.Null(LaunchModule.StartStop(null!, "ControlService", false));
            Assert.Null(LaunchModule.StartStop(Process.GetCurrentProcess(), "ControlService", true));
        }
    }
}
