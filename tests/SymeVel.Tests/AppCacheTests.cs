using System.IO;
using System.Linq;
using System.Threading;
using CalrobexDAL;
using Common;
using Entity;
using Newtonsoft.Json;
using Xunit;

namespace SymeVel.Tests
{
    public class AppCacheTests
    {
        private readonly AppDownloadCache m_Cache = new AppDownloadCache();

        public AppCacheTests()
        {
            Env.Init();
        }

        /// <summary>
        /// Serves a body for the id and builds its install record. Package and URL derive from the
        /// id, so 501 is served at apps/501.apk as com.syme.501.
        /// </summary>
        private static InstallAppInfo App(long appId, string name)
        {
            Env.Serve("apps/" + appId + ".apk", "apk " + appId);
            return new InstallAppInfo { appId = appId, appName = name, packageName = "com.syme." + appId, versionName = "1.0", versionCode = 1, downloadUrl = Env.StoreUrl("apps/" + appId + ".apk") };
        }

        private static bool Cached(long appId, string apkName)
        {
            // Waits up to 15 s for both the cache record and the file AppLib\<id>_<apkName>,
            // joined with a literal backslash. Callers pass the APK name they expect, such as
            // TQ.apk for 天气.
            return Env.WaitFor(() => CacheAppMgr.GetApp(appId.ToString()) != null && File.Exists(string.Format("{0}\\{1}_{2}", Config.GetObj.AppLib, appId, apkName)));
        }

        [Fact]
        public void TheStoresListAndTheCloudManagedAppsAreCached()
        {
            Env.Serve("store/cacheapps.json", JsonConvert.SerializeObject(new[] { App(501, "天气").ConvertAppRefresh() }));
            InstallAppInfo cloudApp = App(502, "地图");
            m_Cache.StartDownLoad();

            SystemInfo.LoginAttributeInfo = null;
            m_Cache.GetNeedCacheAppListToUpdateList("99");
            Assert.True(Cached(501, "TQ.apk"));
            Assert.Contains("GET /store/cacheapps.json?userid=99", Env.Requests());

            // A JSON round trip turns the install record into the push-app type, carrying over the
            // fields whose names match.
            SystemInfo.LoginAttributeInfo = JsonConvert.SerializeObject(new YunGuanApps { Apps = new[] { JsonConvert.DeserializeObject<ForcePushOrSilenceApp>(JsonConvert.SerializeObject(cloudApp)) }.ToList() });
            m_Cache.GetNeedCacheAppListToUpdateList("99");
            Assert.True(Cached(502, "DT.apk"));
            // SystemInfo is static, so the attributes are cleared again for the tests that follow.
            SystemInfo.LoginAttributeInfo = null;
            m_Cache.StopDownLoad();
        }

        [Fact]
        public void AForcedAppIsReportedOnceCachedAndAnInstallingAppWaits()
        {
            InstallAppInfo forced = App(503, "强推");
            InstallAppInfo installing = App(504, "安装");
            ManualResetEvent completed = new ManualResetEvent(false);
            m_Cache.DownLoadAppCompleted += (ok, detail, source) =>
            {
                Assert.True(ok && detail.appId == 503 && source == DownLoadNote.InstallSource.ForcePlan);
                completed.Set();
            };
            m_Cache.AddNotDownLoadAppToList(forced, DownLoadNote.InstallSource.ForcePlan);
            m_Cache.AddNotDownLoadAppToList(forced, DownLoadNote.InstallSource.ForcePlan);
            // App 504 is marked as installing, and the test expects it not to be fetched until
            // that list is cleared further down.
            m_Cache.SetDownLoadAppListToInstall("504");
            m_Cache.StartDownLoad();

            Assert.False(m_Cache.GetNowAppHasData(installing));
            Assert.False(m_Cache.GetNowAppHasData(forced));
            Assert.True(completed.WaitOne(15000));
            Assert.Null(m_Cache.GetNotInatallAppByAppId("503"));
            Assert.True(m_Cache.GetNowAppHasData(forced));
            Assert.DoesNotContain("GET /apps/504.apk", Env.Requests());

            m_Cache.CleanInstallingAppList();
            // With the installing list empty, asking for 504's data is expected to start its
            // caching, which Cached then waits for.
            m_Cache.GetNowAppHasData(installing);
            Assert.True(Cached(504, "AZ.apk"));
            m_Cache.StopDownLoad();
        }

        [Fact]
        public void TheForcedNotInstalledListKeepsOneEntryPerAppAndSource()
        {
            InstallAppInfo app = App(505, "列表");
            m_Cache.AddNotDownLoadAppToList(app, DownLoadNote.InstallSource.ForcePlan);
            m_Cache.AddNotDownLoadAppToList(app, DownLoadNote.InstallSource.ForceTime);
            m_Cache.RemoveNotDownLoadApp(app, DownLoadNote.InstallSource.ForcePlan);

            // With ForcePlan removed, only the ForceTime entry remains. The first lookup returns
            // it and the second gets null, so the lookup is expected to take the entry out.
            Assert.Equal(DownLoadNote.InstallSource.ForceTime, m_Cache.GetNotInatallAppByAppId("505").installSource);
            Assert.Null(m_Cache.GetNotInatallAppByAppId("505"));

            m_Cache.AddNotDownLoadAppToList(app, DownLoadNote.InstallSource.ForcePlan);
            m_Cache.CleanNotInstallList();
            Assert.Null(m_Cache.GetNotInatallAppByAppId("505"));
        }

        [Fact]
        public void StopDownLoadStopsTheCacheThreadMidDownload()
        {
            Env.GatedServer server = new Env.GatedServer();
            bool closed = false;
            m_Cache.CloseHttp += () => closed = true;
            m_Cache.StartDownLoad();
            // The gated server holds back its response, so the download is in flight when
            // StopDownLoad runs. A second after release, CloseHttp must have fired and 506 must
            // have no cache record.
            m_Cache.AddUpdateAppInToDownLoadQueue(new UpdateApp { AppInfo = new AppRefreshStruct { AppId = "506", appName = "停止", downloadUrl = server.Url } });
            Assert.True(server.Requested.WaitOne(15000));

            m_Cache.StopDownLoad();
            server.Release.Set();
            Thread.Sleep(1000);

            Assert.True(closed);
            Assert.Null(CacheAppMgr.GetApp("506"));
        }
    }
}
