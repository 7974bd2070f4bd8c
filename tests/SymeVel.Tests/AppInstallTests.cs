/*
 * Runs single installs end to end through the install manager. It checks the result, the cache
 * record and file, the phone stub's JSON, the store's request log, the operator log table and the
 * last download note. Run returns once the completion callback fires, but store callbacks and the
 * app launch are polled because they may arrive later.
 */
using System;
using System.ComponentModel;
using System.IO;
using System.Linq;
using System.Threading;
using System.Web;
using System.Windows.Forms;
using CalrobexDAL;
using Common;
using Entity;
using Xunit;

namespace SymeVel.Tests
{
    public class AppInstallTests
    {
        /// <summary>
        /// Filled by the manager's error callback; the failure test compares it with the cached APK
        /// path.
        /// </summary>
        private string m_ErrorPath;

        public AppInstallTests()
        {
            Env.Init();
        }

        /// <summary>
        /// Only the two URLs are set. Id, name, package and version travel as callback query
        /// parameters, with the name URL-encoded, and the tests expect the manager to read them
        /// from there.
        /// </summary>
        private static AppDownLoadDetail Detail(int appId, string name, string package, string versionName, int versionCode, string apk)
        {
            return new AppDownLoadDetail
            {
                downloadUrl = Env.StoreUrl(apk),
                callBackUrl = Env.StoreUrl(string.Format("store/callback?appId={0}&appName={1}&packageName={2}&versionName={3}&versionCode={4}",
                    appId, HttpUtility.UrlEncode(name), package, versionName, versionCode))
            };
        }

        private AppDownLoadManager<object> Manager(object data, DownLoadNote.InstallSource source, Action<RunWorkerCompletedEventArgs> finished)
        {
            // Data that is not an AppDownLoadDetail, such as a forced InstallAppInfo or an offline
            // app id string, gets a fixed callback URL with forced=1. The brand, IMSI and IMEI
            // given match the phone identity Env sets.
            return new AppDownLoadManager<object>(data, new[] { ((data as AppDownLoadDetail)?.callBackUrl) ?? Env.StoreUrl("store/callback?forced=1") }, source,
                "SymePhone", "460000000000001", "860000000000001", Env.Serial, "99", (s, e) => { }, (s, e) => finished(e), path => m_ErrorPath = path);
        }

        private RunWorkerCompletedEventArgs Run(object data, DownLoadNote.InstallSource source)
        {
            RunWorkerCompletedEventArgs result = null;
            ManualResetEvent done = new ManualResetEvent(false);
            Manager(data, source, e => { result = e; done.Set(); }).BeginDownLoad();
            Assert.True(done.WaitOne(30000));
            return result;
        }

        private static bool Called(string appId, int status)
        {
            // Both parameters must be followed by "&", so appId=10 cannot match appId=101 and
            // status=1 cannot match status=12.
            return Env.WaitFor(() => Env.Requests().Split('\n').Any(l => l.Contains("appId=" + appId + "&") && l.Contains("status=" + status + "&")));
        }

        private static void Cache(string appId, string apkName, string package)
        {
            // Seeds the cache as if the APK had been downloaded: a record plus the file
            // AppLib\<id>_<apkName>, for the forced and offline installs that take the APK from
            // the cache.
            CacheAppMgr.SaveAppInfo(new CacheAppInfo { AppId = appId, ApkName = apkName, AppName = package, PackageName = package, VersionName = "1.0", VersionCode = 1 });
            Directory.CreateDirectory(Config.GetObj.AppLib);
            File.WriteAllText(string.Format("{0}\\{1}_{2}", Config.GetObj.AppLib, appId, apkName), "apk");
        }

        [Fact]
        public void StoreInstallDownloadsCachesInstallsOnSdCallsBackAndOpensTheApp()
        {
            Env.Serve("apps/wx.apk", new string('x', 5000));
            SystemInfo.OpenAppInfo = "1";

            RunWorkerCompletedEventArgs e = Run(Detail(101, "微信", "com.tencent.mm", "1.0", 3, "apps/wx.apk"), DownLoadNote.InstallSource.Normal);

            // A null Result is success. The 5000-byte APK is cached as 101_WX.apk and recorded on
            // the phone under WX, the stub's name for that file, with sd true.
            Assert.Null(e.Result);
            Assert.Equal(5000, new FileInfo(Path.Combine(Config.GetObj.AppLib, "101_WX.apk")).Length);
            Assert.Equal("com.tencent.mm", CacheAppMgr.GetApp("101").PackageName);
            Assert.True((bool)Env.Phone()["apps"].Single(a => (string)a["packageName"] == "WX")["sd"]);
            // Statuses 1, 2 and 3 must each reach the store. With OpenAppInfo at 1, the app is
            // expected to be launched, which shows up as a monkey shell command recorded by the
            // phone stub.
            Assert.True(Called("101", 1) && Called("101", 2) && Called("101", 3));
            Assert.True(Env.WaitFor(() => Env.Phone()["shell"].Any(c => ((string)c).Contains("monkey -p com.tencent.mm"))));
            Assert.Equal(DownLoadNote.InstallStatus.Success, Env.LastNote("99").InstallAppStatus);
        }

        [Fact]
        public void CachedCurrentAppIsNotDownloadedAgainButANewerVersionIs()
        {
            Env.Serve("apps/qq.apk", "qq-apk");
            Func<int> downloads = () => Env.Requests().Split('\n').Count(l => l.StartsWith("GET /apps/qq.apk"));

            // The second identical run must be served from the cache with no new request. Raising
            // versionCode to 2 brings a second download and updates the cached version.
            Run(Detail(102, "QQ", "com.tencent.qq", "1.0", 1, "apps/qq.apk"), DownLoadNote.InstallSource.Normal);
            Run(Detail(102, "QQ", "com.tencent.qq", "1.0", 1, "apps/qq.apk"), DownLoadNote.InstallSource.Normal);
            Assert.Equal(1, downloads());

            Run(Detail(102, "QQ", "com.tencent.qq", "1.1", 2, "apps/qq.apk"), DownLoadNote.InstallSource.Normal);
            Assert.Equal(2, downloads());
            Assert.Equal(2, CacheAppMgr.GetApp("102").VersionCode);
        }

        [Fact]
        public void AdbFailureGivesItsErrorCodeFailureCallbackAndErrorDo()
        {
            Env.Serve("apps/empty.apk", "");

            // The empty APK makes the phone stub fail with INSTALL_FAILED_INVALID_APK. The test
            // expects this to become an ApplicationException, errorCode=InvalidApk with status 4
            // sent to the store, and the cached 103_K.apk path handed to the error callback.
            RunWorkerCompletedEventArgs e = Run(Detail(103, "空", "com.syme.empty", "1.0", 1, "apps/empty.apk"), DownLoadNote.InstallSource.Normal);

            Assert.Equal("安装包无效", ((ApplicationException)e.Result).Message);
            Assert.True(Env.WaitFor(() => Env.Requests().Contains("errorCode=InvalidApk")) && Called("103", 4));
            Assert.Equal(string.Format("{0}\\103_K.apk", Config.GetObj.AppLib), m_ErrorPath);
            Assert.Equal(DownLoadNote.InstallStatus.Failure, Env.LastNote("99").InstallAppStatus);
        }

        [Fact]
        public void ForcedInstallPutsTheCachedApkInPhoneMemoryAndAnUncachedAppEndsAtOnce()
        {
            Cache("201", "JZ.apk", "JZ");

            RunWorkerCompletedEventArgs e = Run(new InstallAppInfo { appId = 201, appName = "记账", packageName = "JZ", versionName = "1.0", versionCode = 1 }, DownLoadNote.InstallSource.ForcePlan);

            Assert.Null(e.Result);
            // Forced installs are expected to go to phone memory, with sd false. App 202 has
            // nothing cached, so BeginDownLoad must finish before it returns, since ended is
            // checked without waiting.
            Assert.False((bool)Env.Phone()["apps"].Single(a => (string)a["packageName"] == "JZ")["sd"]);

            bool ended = false;
            Manager(new InstallAppInfo { appId = 202, appName = "无", packageName = "NONE" }, DownLoadNote.InstallSource.ForceTime, r => ended = true).BeginDownLoad();
            Assert.True(ended);
        }

        [Fact]
        public void OfflinePackageLogsOperatorRowsAndInstallsToSd()
        {
            Cache("301", "LX.apk", "LX");

            // The offline package starts from the app id string alone. The operator log rows for
            // 301 must read 1, 2, 3 in insertion order.
            RunWorkerCompletedEventArgs e = Run("301", DownLoadNote.InstallSource.OfflineOnlyPackage);

            Assert.Null(e.Result);
            Assert.True((bool)Env.Phone()["apps"].Single(a => (string)a["packageName"] == "LX")["sd"]);
            Assert.Equal("1,2,3", Env.Scalar("SELECT group_concat(Status) FROM (SELECT Status FROM OperatorLog WHERE AppId = '301' ORDER BY Id)"));
            Assert.Equal(DownLoadNote.InstallSource.OfflineOnlyPackage, Env.LastNote("99").InstallAppSource);
        }

        [Fact]
        public void CancellingRaisesCloseHttpAndACanceledWorkerInstallsNothing()
        {
            Env.Serve("apps/cancel.apk", new string('c', 100000));
            ManualResetEvent done = new ManualResetEvent(false);
            AppDownLoadManager<object> manager = Manager(Detail(104, "取消", "com.syme.cancel", "1.0", 1, "apps/cancel.apk"), DownLoadNote.InstallSource.Normal, e => done.Set());
            bool closed = false;
            manager.CloseHttp += () => closed = true;

            manager.BeginDownLoad();
            // Cancel is requested while the 100000-byte download runs. CloseHttp must have fired
            // by the time CancelHttp returns, and QX, the name the phone stub would give this app,
            // must not be installed.
            manager.DownLoadWorker.IsCanceled = true;
            manager.CancelHttp();

            Assert.True(closed);
            Assert.True(done.WaitOne(30000));
            Assert.False(Env.HasApp("QX"));
            Assert.Equal(DownLoadNote.InstallStatus.Failure, Env.LastNote("99").InstallAppStatus);
        }
    }
}
