/*
 * Controls the connected phone by running the adb executable found on PATH, through one shared
 * instance. Each public call builds an argument string targeted with "-s serial" and runs it
 * through Run. Success is judged from the combined text adb prints, because Run does not look at
 * the exit code.
 */
using System;
using System.Diagnostics;
using CalrobexDAL;
using Entity;

namespace Communication
{
    /// <summary>
    /// 通过 PATH 中的 adb 程序操作手机
    /// </summary>
    public class BLLAdb
    {
        /// <summary>
        /// Eagerly created singleton; the class holds no state, so concurrent calls only share the
        /// adb executable.
        /// </summary>
        private static readonly BLLAdb m_Adb = new BLLAdb();

        public static BLLAdb GetInstance()
        {
            return m_Adb;
        }

        /// <summary>
        /// 运行 adb，返回标准输出和错误输出；adb 无法运行时返回 false
        /// </summary>
        private bool Run(string arguments, out string output)
        {
            try
            {
                ProcessStartInfo info = new ProcessStartInfo("adb", arguments)
                {
                    UseShellExecute = false,
                    RedirectStandardOutput = true,
                    RedirectStandardError = true,
                    CreateNoWindow = true
                };
                using (Process process = Process.Start(info))
                {
                    // Stderr is read asynchronously while stdout is read synchronously, so neither
                    // pipe can fill and stall adb.
                    var error = process.StandardError.ReadToEndAsync();
                    // The output is stdout followed by stderr. false is returned only when adb
                    // could not be started or reading threw.
                    output = process.StandardOutput.ReadToEnd() + error.Result;
                    process.WaitForExit();
                    return true;
                }
            }
            catch (Exception ex)
            {
                output = ex.Message;
                return false;
            }
        }

        public bool InstallToPhoneSD(string serial, string apk, out string output)
        {
            // "-r" reinstalls over an existing app and "-s" installs to the SD card. Success needs
            // "Success" in the output, and the quoted path allows spaces.
            return Run(string.Format("-s {0} install -r -s \"{1}\"", serial, apk), out output) && output.Contains("Success");
        }

        public bool InstallToPhoneRAM(string serial, string apk, out string output)
        {
            // The same as the SD install without "-s", so the app goes to internal storage.
            return Run(string.Format("-s {0} install -r \"{1}\"", serial, apk), out output) && output.Contains("Success");
        }

        /// <summary>
        /// 卸载应用，adb 运行成功返回 true，卸载失败时 error 为 adb 的输出
        /// </summary>
        public bool UnInstall(string serial, string package, out string error)
        {
            string output;
            bool ran = Run(string.Format("-s {0} uninstall {1}", serial, package), out output);
            // The return value tells only whether adb ran; callers must check for an empty error
            // to know the uninstall succeeded.
            error = output.Contains("Success") ? "" : output;
            return ran;
        }

        /// <summary>
        /// 端口转发：本机 localPort 到手机 phonePort
        /// </summary>
        public bool OpenPipe(string serial, string localPort, string phonePort, out string error)
        {
            string output;
            bool ran = Run(string.Format("-s {0} forward tcp:{1} tcp:{2}", serial, localPort, phonePort), out output);
            error = output.Trim();
            // adb forward prints nothing on success, so any trimmed output text counts as failure
            // and is returned as the error.
            return ran && error.Length == 0;
        }

        /// <summary>
        /// 打开应用所需的信息：缓存中的包名
        /// </summary>
        public string GetOpenAppInfo(string userId, string appId)
        {
            CacheAppInfo app = CacheAppMgr.GetApp(appId);
            // Returns "" when the app is not in the cache, which makes OpenApp return false.
            return app == null ? "" : app.PackageName;
        }

        public bool OpenApp(string appId, string appName, string userId, string phoneUa, string imsi, string imei, string serial, string openAppInfo)
        {
            if (string.IsNullOrEmpty(openAppInfo))
            {
                return false;
            }
            string output;
            // monkey sends one launcher event to the package; the result reflects only that adb
            // ran, not that the app opened.
            return Run(string.Format("-s {0} shell monkey -p {1} -c android.intent.category.LAUNCHER 1", serial, openAppInfo), out output);
        }
    }
}
