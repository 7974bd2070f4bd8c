// Stand-in for the Windows phone driver installer: logs its run to DriverSetup.log beside the exe.
using System;
using System.IO;
using System.Reflection;

internal static class Program
{
    private static int Main(string[] args)
    {
        string dir = Path.GetDirectoryName(Assembly.GetEntryAssembly().Location);
        string line = "DriverSetup ran " + string.Join(" ", args) + " at " + DateTime.Now.ToString("yyyy-MM-dd HH:mm:ss");
        File.AppendAllText(Path.Combine(dir, "DriverSetup.log"), line + Environment.NewLine);
        return 0;
    }
}
