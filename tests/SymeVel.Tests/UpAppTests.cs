/*
 * Tests BLLUpAppManager, the singleton that uploads a phone's app list, removes blacklisted scan
 * apps, reports phone scans and stores scan records. Every test starts from Env.Init and from a
 * login whose userid is 42. Store responses come from Env.Serve, and the outcome is read back from
 * the request log, the day list file and Env's phone state. Uploads started by BeginUpAppAnalyse
 * run in the background, so those tests poll with Env.WaitFor.
 */
using System;
using System.IO;
using System.Linq;
using System.Threading;
using System.Web;
using System.Windows.Forms;
using Common;
using Communication;
using Entity;
using Newtonsoft.Json;
using Newtonsoft.Json.Linq;
using Xunit;

namespace SymeVel.Tests
{
    public class UpAppTests
    {
        private readonly BLLUpAppManager m_Manager;

        public UpAppTests()
        {
            Env.Init();
            m_Manager = BLLUpAppManager.UpAppManager;
            // GetUserID is expected to read 42 from this string, and requests carry userId=42.
            SystemInfo.LoginInfo = "userid=42&name=tester";
        }

        private static string DayList()
        {
            // This file lists the IMEIs that have already been uploaded today.
            return File.ReadAllText(Path.Combine(Application.StartupPath, "Config", "XMLUpAppInfo.xml"));
        }

        private static string[] Uploads(string path)
        {
            // Lines are URL-decoded so that assertions can match plain JSON inside query strings.
            return Env.Requests().Split('\n').Where(l => l.StartsWith(path)).Select(HttpUtility.UrlDecode).ToArray();
        }

        /// <summary>Runs the action with the phone's state changed, then puts the state back.</summary>
        private static void WithPhone(Action<JObject> change, Action action)
        {
            // The original text is restored in the finally block, so later tests see the phone
            // unchanged even if the action throws.
            string saved = File.ReadAllText(Env.PhoneState);
            JObject phone = Env.Phone();
            change(phone);
            File.WriteAllText(Env.PhoneState, phone.ToString());
            try
            {
                action();
            }
            finally
            {
                File.WriteAllText(Env.PhoneState, saved);
            }
        }

        [Fact]
        public void TheAppListIsUploadedOncePerDayPerImei()
        {
            m_Manager.BeginUpAppAnalyse("IMEI-A");
            // The upload runs in the background; the IMEI is added to the day list and posted as
            // JSON.
            Assert.True(Env.WaitFor(() => Env.Requests().Contains("\"Imei\":\"IMEI-A\"")));
            string upload = Env.Requests().Split('\n').Single(l => l.Contains("IMEI-A"));
            Assert.StartsWith("POST /store/upapp param=", upload);
            Assert.Contains("\"name\":\"Music\",\"category\":0", upload);
            Assert.Contains("\"name\":\"Notes\",\"category\":1", upload);
            Assert.Contains("IMEI-A", DayList());

            Thread.Sleep(500);
            m_Manager.BeginUpAppAnalyse("IMEI-A");
            Thread.Sleep(500);
            // After the pauses, only one request may mention IMEI-A, which shows the second call
            // sent nothing.
            Assert.Single(Env.Requests().Split('\n').Where(l => l.Contains("IMEI-A")));
        }

        [Fact]
        public void AnImeiWhoseUploadFailsLeavesTheDayList()
        {
            // A null size in the first app makes the upload fail for IMEI-C.
            WithPhone(phone => phone["apps"][0]["size"] = null, () =>
            {
                m_Manager.BeginUpAppAnalyse("IMEI-C");
                // The IMEI is written to the day list before the upload finishes, and it must be
                // removed once the upload fails.
                Assert.Contains("IMEI-C", DayList());
                Assert.True(Env.WaitFor(() => !DayList().Contains("IMEI-C")));
            });

            string url = Config.GetObj.UpAppUrl;
            // Nothing listens on a free port, so the request fails. The URL is restored in finally
            // because Config.GetObj is shared.
            Config.GetObj.UpAppUrl = "http://localhost:" + Env.FreePort() + "/upapp";
            try
            {
                m_Manager.BeginUpAppAnalyse("IMEI-B");
                Assert.Contains("IMEI-B", DayList());
                // A longer wait limit is passed here because the request first has to fail to
                // connect.
                Assert.True(Env.WaitFor(() => !DayList().Contains("IMEI-B"), 20000));
                Thread.Sleep(500);
            }
            finally
            {
                Config.GetObj.UpAppUrl = url;
            }
        }

        [Fact]
        public void BlacklistedScanAppsAreUninstalledAndReported()
        {
            string output;
            foreach (string name in new[] { "BL", "BL2" })
            {
                string apk = Path.Combine(Env.Store, name + ".apk");
                // The file holds 3000 ASCII characters, so it is 3000 bytes, the AppUsageSize
                // expected below.
                File.WriteAllText(apk, new string('b', 3000));
                Assert.True(BLLAdb.GetInstance().InstallToPhoneSD(Env.Serial, apk, out output));
            }
            // Two entries are scan apps and one has card type 2, so DeleteApp should remove only
            // BL and BL2.
            Env.Serve("store/blacklist.json", JsonConvert.SerializeObject(new[]
            {
                new AppBlackListInfo { appId = "1", packageName = "BL", cardType = (int)EnumAppType.SCANAPP },
                new AppBlackListInfo { appId = "3", packageName = "BL2", cardType = (int)EnumAppType.SCANAPP },
                new AppBlackListInfo { appId = "2", packageName = "com.syme.notes", cardType = 2 }
            }));
            Assert.Equal("42", m_Manager.GetUserID());

            CacheAppBlackList clean = m_Manager.GetCleanAppInfos().First();
            Assert.Equal("BL", clean.packageName);
            Assert.Equal(3000, clean.AppUsageSize);

            m_Manager.DeleteApp();
            Assert.False(Env.HasApp("BL") || Env.HasApp("BL2"));
            Assert.True(Env.HasApp("com.syme.notes"));
            string upload = Uploads("GET /store/blackup").Last();
            // Deleted apps are reported with delStatus 1 and the phone's brand.
            Assert.Contains("\"delStatus\":\"1\",\"packageName\":\"BL\",\"phoneFac\":\"SymePhone\"", upload);
            Assert.Contains("\"packageName\":\"BL2\"", upload);
            Assert.Contains("GET /store/blacklist.json?userId=42", Env.Requests());

            m_Manager.DeleteApp("com.syme.none");
            m_Manager.UpAppInfo();
            // A package that is not installed is reported with delStatus 0, and the last upload no
            // longer lists BL.
            Assert.Contains("\"delStatus\":\"0\",\"packageName\":\"com.syme.none\"", Uploads("GET /store/blackup").Last());
            Assert.DoesNotContain("\"packageName\":\"BL\"", Uploads("GET /store/blackup").Last());
        }

        [Fact]
        public void PhoneScanReadsTheStoreAndThePhoneAndKeepsTheSavedScan()
        {
            Env.Serve("store/phonescan.json", "{\"score\":80,\"content\":\"良好\"}");
            Env.Serve("store/scanapps.json", "[{\"appId\":\"7\",\"appName\":\"清理\",\"packageName\":\"com.syme.clean\"}]");
            Env.Serve("store/scanappinfos.json", "[{\"appId\":\"7\",\"packageName\":\"com.syme.clean\",\"status\":\"1\"}]");
            Env.Serve("store/scanstepapps.json", "[{\"callBackUrl\":\"cb\",\"downloadUrl\":\"http://apps/7.apk\"}]");

            Assert.Equal(80, m_Manager.GetPhoneScanInfo().score);
            Assert.Equal("com.syme.clean", m_Manager.GetScanAppList().Single().packageName);
            Assert.Equal("1", m_Manager.GetScanAppInfos().Single().status);
            Assert.Equal("http://apps/7.apk", m_Manager.GetScanAppInfosByStep("2").Single().downloadUrl);
            // The step is sent as scanId with the user ID.
            Assert.Contains("GET /store/scanstepapps.json?userId=42&scanId=2", Env.Requests());
            m_Manager.ScanUpInfo(m_Manager.GetScanAppInfos());
            Assert.Contains("\"packageName\":\"com.syme.clean\",\"status\":\"1\"", Uploads("GET /store/blackup").Last());

            Assert.Equal(Env.Phone()["apps"].Count(a => (bool)a["sd"]), m_Manager.GetUserAppInfos().Count);
            long sd = (long)Env.Phone()["sd_rom"], free = sd - (long)Env.Phone()["use_sd_rom"];
            Assert.Equal(Utilitier.GetStorageSize(free), m_Manager.GetPhoneSize());
            // Free space is sd_rom minus use_sd_rom; for example, 1000 total and 250 used gives
            // 0.75, shown as 75.
            Assert.Equal(Math.Round((double)free / sd, 4) * 100, m_Manager.RemainingSpacePercentage());
            // A zero total must give 0 rather than dividing by zero.
            WithPhone(phone => phone["sd_rom"] = 0, () => Assert.Equal(0, m_Manager.RemainingSpacePercentage()));

            m_Manager.ScanExistenceBlackList();
            Assert.True(m_Manager.SaveScanPhoneInfo(new ScanPhoneInfo { SerialNum = Env.Serial, Brand = "SymePhone", Imei = "860000000000001", Step = "2" }));
            Assert.Equal("2", m_Manager.GetScanPhoneInfoByCondition(Env.Serial, "SymePhone", "860000000000001").Step);
            // A record is found only when serial, brand and IMEI all match.
            Assert.Null(m_Manager.GetScanPhoneInfoByCondition(Env.Serial, "SymePhone", "other"));
            Assert.True(m_Manager.DeletePhoneScanInfo());
            Assert.Null(m_Manager.GetScanPhoneInfoByCondition(Env.Serial, "SymePhone", "860000000000001"));
        }
    }
}
