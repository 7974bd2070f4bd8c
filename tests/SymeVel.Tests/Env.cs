using System;
using System.Diagnostics;
using System.IO;
using System.Linq;
using System.Net;
using System.Net.Sockets;
using System.Text;
using System.Threading;
using System.Windows.Forms;
using Common;
using Entity;
using System.Runtime.InteropServices;
using Mono.Data.Sqlite;
using Newtonsoft.Json.Linq;
using Xunit;

[assembly: CollectionBehavior(DisableTestParallelization = true)]

namespace SymeVel.Tests
{
    /// <summary>
    /// The tests' world: a fresh database and folders, the store stand-in on its own data folder, the phone
    /// agent on its own state, stubs/ first on PATH for adb, and the USB device folder of the tests.
    /// </summary>
    public static class Env
    {
        public const string Serial = "SV2026A001";
        public static readonly string Root, Store, PhoneState, UsbPath;

        static Env()
        {
            string dir = Application.StartupPath;
            Root = dir;
            while (!File.Exists(Path.Combine(Root, "SymeVel.sln")))
            {
                Root = Path.GetDirectoryName(Root);
            }
            foreach (string folder in new[] { "AppLib", "DownLoadNote", "Driver", "TestData" })
            {
                if (Directory.Exists(Path.Combine(dir, folder)))
                {
                    Directory.Delete(Path.Combine(dir, folder), true);
                }
            }
            // File.Delete does nothing when the database is absent, so a first run needs no
            // special case.
            File.Delete(Path.Combine(dir, "CalroBex.db"));
            File.WriteAllText(Path.Combine(dir, "Config", "XMLUpAppInfo.xml"), "<UpAppInfo />");
            Store = Directory.CreateDirectory(Path.Combine(dir, "TestData", "store")).FullName;
            UsbPath = Directory.CreateDirectory(Path.Combine(dir, "TestData", "usb")).FullName;
            PhoneState = Path.Combine(dir, "TestData", "phone.json");
            // File.Copy without overwrite works because TestData was just deleted.
            File.Copy(Path.Combine(Root, "stubs", "phone.json"), PhoneState);
            Environment.SetEnvironmentVariable("PHONE_STATE", PhoneState);
            // Both variables are set in this process before the stubs start, so they and any adb
            // the app runs inherit them; the colon is the Unix PATH separator.
            Environment.SetEnvironmentVariable("PATH", Path.Combine(Root, "stubs") + ":" + Environment.GetEnvironmentVariable("PATH"));
            int port = FreePort();
            foreach (var property in typeof(Config).GetProperties().Where(p => p.PropertyType == typeof(string)))
            {
                property.SetValue(Config.GetObj, ((string)property.GetValue(Config.GetObj)).Replace("localhost:8080", "localhost:" + port));
            }
            Config.GetObj.UsbDevicePath = UsbPath;
            CurrentDeviceDetailInfo.DeviceNumber = Serial;
            CurrentDeviceDetailInfo.Vid = "18D1";
            CurrentDeviceDetailInfo.Pid = "4EE2";
            CurrentDeviceDetailInfo.PhoneDetailInfo = new PhoneInfo { Brand = "SymePhone", IMEI = "860000000000001", IMSI = "460000000000001", manifacture = "Syme" };
            // Both stubs start after Config is rewritten, and Start blocks until each prints its
            // listening line. The phone agent keeps port 10328, the default its serve command also
            // uses.
            Start("StoreServer", "--port " + port + " --data \"" + Store + "\"");
            Start("Phone", "serve --port 10328");
        }

        public static Message DeviceChange = Message.Create(IntPtr.Zero, 0x0219, IntPtr.Zero, IntPtr.Zero);

        /// <summary>Runs the static constructor.</summary>
        public static void Init()
        {
        }

        /// <summary>
        /// Reads the current hour's note file for the user with ReadWrite sharing and marshals its
        /// last struct-sized block. With two records of size bytes, data.Length is 2×size and the
        /// struct at offset size is returned.
        /// </summary>
        public static DownLoadNote LastNote(string user)
        {
            string file = Path.Combine(Application.StartupPath, Config.GetObj.DownLoadNote,
                string.Format("{0}_Note_{1:yyyyMMddHH}_{2}.dat", user, DateTime.Now, Utilitier.GetNetCardMacAddress()));
            byte[] data;
            using (FileStream stream = new FileStream(file, FileMode.Open, FileAccess.Read, FileShare.ReadWrite))
            {
                data = new byte[stream.Length];
                stream.Read(data, 0, data.Length);
            }
            int size = Marshal.SizeOf(typeof(DownLoadNote));
            GCHandle handle = GCHandle.Alloc(data, GCHandleType.Pinned);
            try
            {
                return Marshal.PtrToStructure<DownLoadNote>(handle.AddrOfPinnedObject() + data.Length - size);
            }
            finally
            {
                handle.Free();
            }
        }

        public static string StoreUrl(string path)
        {
            return Config.GetObj.UrlUnknowCell.Replace("store/unknowcell", path);
        }

        private static void Start(string name, string arguments)
        {
            // Runs a stub's net48 exe under mono. Reading one output line waits for its listening
            // message, and the child is killed when this process exits.
            Process process = Process.Start(new ProcessStartInfo("mono", string.Format("\"{0}/stubs/{1}/bin/Debug/net48/{1}.exe\" {2}", Root, name, arguments))
            { UseShellExecute = false, RedirectStandardOutput = true });
            process.StandardOutput.ReadLine();
            AppDomain.CurrentDomain.ProcessExit += (s, e) => process.Kill();
        }

        public static int FreePort()
        {
            // Port 0 lets the OS pick a free port, which is read and then released for the caller
            // to bind.
            TcpListener listener = new TcpListener(IPAddress.Loopback, 0);
            listener.Start();
            int port = ((IPEndPoint)listener.LocalEndpoint).Port;
            listener.Stop();
            return port;
        }

        /// <summary>Writes a file that the store serves.</summary>
        public static void Serve(string path, string content)
        {
            string file = Path.Combine(Store, path);
            Directory.CreateDirectory(Path.GetDirectoryName(file));
            File.WriteAllText(file, content);
        }

        public static string Requests()
        {
            string log = Path.Combine(Store, "requests.log");
            if (!File.Exists(log))
            {
                return "";
            }
            // ReadWrite sharing lets the read go ahead while the store process may be appending to
            // the log.
            using (StreamReader reader = new StreamReader(new FileStream(log, FileMode.Open, FileAccess.Read, FileShare.ReadWrite)))
            {
                return reader.ReadToEnd();
            }
        }

        public static JObject Phone()
        {
            return JObject.Parse(File.ReadAllText(PhoneState));
        }

        public static bool HasApp(string package)
        {
            return Phone()["apps"].Any(a => (string)a["packageName"] == package);
        }

        /// <summary>
        /// Polls every 50 ms and returns true as soon as the condition holds, or false once the
        /// time limit has passed with it still false.
        /// </summary>
        public static bool WaitFor(Func<bool> condition, int milliseconds = 15000)
        {
            Stopwatch watch = Stopwatch.StartNew();
            while (!condition())
            {
                if (watch.ElapsedMilliseconds > milliseconds)
                {
                    return false;
                }
                Thread.Sleep(50);
            }
            return true;
        }

        /// <summary>An HTTP server that answers its one request only when released: a download held half way.</summary>
        public sealed class GatedServer
        {
            public readonly string Url;
            public readonly ManualResetEvent Requested = new ManualResetEvent(false);
            public readonly ManualResetEvent Release = new ManualResetEvent(false);

            /// <summary>
            /// Accepts one connection on an OS-chosen loopback port and takes the request in one
            /// read. It then signals Requested and blocks on Release before sending a 3-byte body
            /// and closing.
            /// </summary>
            public GatedServer()
            {
                TcpListener listener = new TcpListener(IPAddress.Loopback, 0);
                listener.Start();
                Url = string.Format("http://localhost:{0}/gated.apk", ((IPEndPoint)listener.LocalEndpoint).Port);
                new Thread(() =>
                {
                    using (TcpClient client = listener.AcceptTcpClient())
                    {
                        NetworkStream stream = client.GetStream();
                        stream.Read(new byte[4096], 0, 4096);
                        Requested.Set();
                        Release.WaitOne();
                        byte[] response = Encoding.ASCII.GetBytes("HTTP/1.1 200 OK\r\nContent-Length: 3\r\nConnection: close\r\n\r\napk");
                        stream.Write(response, 0, response.Length);
                    }
                    listener.Stop();
                }) { IsBackground = true }.Start();
            }
        }

        public static object Scalar(string sql)
        {
            // Opens the app's CalroBex.db directly; SQLite integers come back as long, hence the
            // 1L comparisons.
            using (SqliteConnection connection = new SqliteConnection("Data Source=" + Path.Combine(Application.StartupPath, "CalroBex.db")))
            {
                connection.Open();
                return new SqliteCommand(sql, connection).ExecuteScalar();
            }
        }
    }
}
