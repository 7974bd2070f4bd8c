// Stand-in for an Android phone: answers adb commands against a JSON state file
// (PHONE_STATE, default stubs/phone.json); "serve" runs the phone's TCP agent.
using System;
using System.IO;
using System.Linq;
using System.Net;
using System.Net.Sockets;
using System.Text;
using System.Text.RegularExpressions;
using System.Threading;
using Newtonsoft.Json;
using Newtonsoft.Json.Linq;

/// <summary>
/// Imitates adb and the phone's agent against a JSON state file rather than a device. Install only
/// checks that the APK file is non-empty and fits the free space before recording it. Shell stores
/// the command text in the state instead of running it.
/// </summary>
internal static class Program
{
    private static string statePath;

    private static int Main(string[] args)
    {
        statePath = Environment.GetEnvironmentVariable("PHONE_STATE");
        if (string.IsNullOrEmpty(statePath))
        {
            statePath = Path.GetFullPath(Path.GetDirectoryName(typeof(Program).Assembly.Location) + "/../../../../phone.json");
        }

        int at = 0;
        if (args.Length >= 2 && args[0] == "-s")
        {
            if (args[1] != (string)Change(s => false)["serial"])
            {
                Console.Error.WriteLine("error: device '" + args[1] + "' not found");
                return 1;
            }
            at = 2;
        }
        string cmd = at < args.Length ? args[at] : "";
        string[] rest = args.Skip(at + 1).ToArray();
        switch (cmd)
        {
            case "install":
                return Install(rest);
            case "uninstall":
                bool removed = false;
                Change(s => removed = RemoveApp(s, rest.LastOrDefault()));
                Console.WriteLine(removed ? "Success" : "Failure [DELETE_FAILED_INTERNAL_ERROR]");
                return 0;
            case "forward":
                // Unlike adb, forward sets up no port forwarding here and just succeeds.
                return 0;
            case "shell":
                Change(s =>
                {
                    ((JArray)s["shell"]).Add(string.Join(" ", rest));
                    return true;
                });
                return 0;
            case "devices":
                Console.WriteLine("List of devices attached");
                Console.WriteLine(Change(s => false)["serial"] + "\tdevice");
                return 0;
            case "serve":
                Serve(rest.Length == 2 && rest[0] == "--port" ? int.Parse(rest[1]) : 10328);
                return 0;
            default:
                Console.WriteLine("error: unknown command");
                return 1;
        }
    }

    private static int Install(string[] rest)
    {
        bool sd = rest.Contains("-s");
        string apk = rest.LastOrDefault(a => !a.StartsWith("-")) ?? "";
        var file = new FileInfo(File.Exists(apk) ? apk : apk.Replace('\\', '/'));
        if (!file.Exists || file.Length == 0)
        {
            Console.WriteLine("Failure [INSTALL_FAILED_INVALID_APK]");
            return 1;
        }
        // The package name comes from the file name with a leading digits-and-underscore prefix
        // removed, not from the APK as a real install reads it, so 101_WX.apk is recorded as WX.
        string name = Path.GetFileNameWithoutExtension(apk.Substring(apk.LastIndexOfAny(new[] { '/', '\\' }) + 1));
        name = Regex.Replace(name, @"^\d+_", "");
        string total = sd ? "sd_rom" : "mem_rom", used = "use_" + total;
        bool ok = false;
        Change(s =>
        {
            var apps = (JArray)s["apps"];
            var old = apps.FirstOrDefault(a => (string)a["packageName"] == name);
            long freed = old != null && (bool)old["sd"] == sd ? (long)old["size"] : 0;
            if (file.Length > (long)s[total] - (long)s[used] + freed)
            {
                return false;
            }
            RemoveApp(s, name);
            apps.Add(JObject.FromObject(new { name, packageName = name, appVersionName = "", size = file.Length, sd }));
            s[used] = (long)s[used] + file.Length;
            return ok = true;
        });
        Console.WriteLine(ok ? "Success" : "Failure [INSTALL_FAILED_INSUFFICIENT_STORAGE]");
        return ok ? 0 : 1;
    }

    private static bool RemoveApp(JObject s, string pkg)
    {
        var app = s["apps"].FirstOrDefault(a => (string)a["packageName"] == pkg);
        if (app == null)
        {
            return false;
        }
        string used = (bool)app["sd"] ? "use_sd_rom" : "use_mem_rom";
        s[used] = (long)s[used] - (long)app["size"];
        app.Remove();
        return true;
    }

    private static JObject Change(Func<JObject, bool> action)
    {
        string lockPath = statePath + ".lock";
        FileStream held = null;
        for (int i = 0; held == null; i++)
        {
            try
            {
                held = new FileStream(lockPath, FileMode.CreateNew, FileAccess.Write, FileShare.None, 1, FileOptions.DeleteOnClose);
            }
            catch (IOException)
            {
                if (i == 100)
                {
                    File.Delete(lockPath); // stale
                }
                Thread.Sleep(20);
            }
        }
        using (held)
        {
            var state = JObject.Parse(File.ReadAllText(statePath));
            if (action(state))
            {
                File.WriteAllText(statePath, state.ToString(Formatting.Indented) + "\n");
            }
            return state;
        }
    }

    private static void Serve(int port)
    {
        var listener = new TcpListener(IPAddress.Loopback, port);
        listener.Start();
        Console.WriteLine("listening on " + port);
        while (true)
        {
            TcpClient client = listener.AcceptTcpClient();
            new Thread(() => Answer(client)) { IsBackground = true }.Start();
        }
    }

    private static void Answer(TcpClient client)
    {
        try
        {
            using (client)
            using (var stream = client.GetStream())
            {
                string request = (new StreamReader(stream, Encoding.UTF8).ReadLine() ?? "").Trim();
                var state = Change(s => false);
                JToken reply = null;
                if (request == "GetAppListInfo 0" || request == "GetAppListInfo 1")
                {
                    bool sd = request.EndsWith("0");
                    reply = new JArray(state["apps"].Where(a => (bool)a["sd"] == sd)
                        .Select(a => Pick((JObject)a, "name", "packageName", "appVersionName", "size")));
                }
                else if (request == "GetPhoneDetailInfo")
                {
                    reply = Pick(state, "Brand", "IMEI", "IMSI", "manifacture", "sd_rom", "use_sd_rom");
                }
                byte[] bytes = new UTF8Encoding(false).GetBytes((reply ?? JValue.CreateNull()).ToString(Formatting.None) + "\n");
                stream.Write(bytes, 0, bytes.Length);
            }
        }
        catch (Exception ex)
        {
            Console.Error.WriteLine("connection failed: " + ex.Message);
        }
    }

    private static JObject Pick(JObject source, params string[] keys)
    {
        return new JObject(keys.Select(k => source.Property(k)));
    }
}
