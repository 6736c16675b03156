// Stand-in for the Control Service and the Agent, the two programs that the launcher starts and
// that are not part of this project. Published under either name, it logs its start in the form
// that LogReader looks for and runs until it is killed; a file named "fail" in its folder makes it
// log an error and exit with code 1 instead.
using System;
using System.IO;
using System.Reflection;
using System.Threading;

Assembly assembly = Assembly.GetEntryAssembly()!;
string log = Path.Combine(AppContext.BaseDirectory, assembly.GetName().Name + ".log");
string version = assembly.GetCustomAttribute<AssemblyFileVersionAttribute>()!.Version;
File.AppendAllText(log, $"{DateTime.Now:HH:mm:ss} [INF] Service - Version: {version}{Environment.NewLine}");

if (File.Exists(Path.Combine(AppContext.BaseDirectory, "fail")))
{
    File.AppendAllText(log, $"{DateTime.Now:HH:mm:ss} [ERR] Service - Failed to start: a file named fail stands in {AppContext.BaseDirectory}{Environment.NewLine}");
    return 1;
}
Thread.Sleep(Timeout.Infinite);
return 0;
