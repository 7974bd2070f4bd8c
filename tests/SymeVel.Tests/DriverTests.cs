/*
 * Checks the driver update path: reading the store's driverupdate.xml into driver and phone rows,
 * and downloading and installing a zipped installer, a bare installer and an inf file. It also
 * covers failing a zip with no installer and cancelling a held download. Drivers are inserted into
 * the database before use so their download status can be read back: 1 once installed, 0
 * otherwise.
 */
using System.Collections.Generic;
using System.Data;
using System.IO;
using System.IO.Compression;
using System.Linq;
using System.Threading;
using System.Windows.Forms;
using Common.Enum;
using Entity;
using SymeVel.DownLoad;
using Xunit;

namespace SymeVel.Tests
{
    public class DriverTests
    {
        private readonly BLLPhoneDeviceDriver m_Drivers = new BLLPhoneDeviceDriver();
        private readonly string m_MainPath = Path.Combine(Application.StartupPath, "TestData", "drivers");
        /// <summary>
        /// Every status the progress callback reports, in order; the Instal and InstalFail checks
        /// are made against it.
        /// </summary>
        private readonly List<DownStatus> m_Progress = new List<DownStatus>();

        public DriverTests()
        {
            Env.Init();
        }

        private PhoneDeviceDriver Driver(string file, int installMethod)
        {
            PhoneDeviceDriver driver = new PhoneDeviceDriver { PhoneDeviceDriverID = "id-" + file, Version = "1", DownURL = Env.StoreUrl("drivers/" + file), InstallMethod = installMethod };
            m_Drivers.InsertPhoneDeviceDriver(driver);
            return driver;
        }

        private bool? Install(DriverUpdateManager manager, params PhoneDeviceDriver[] drivers)
        {
            bool? result = null;
            ManualResetEvent done = new ManualResetEvent(false);
            manager.BeginDownLoad(drivers.ToList(), m_MainPath, (count, index, progress, status) => m_Progress.Add(status), success => { result = success; done.Set(); });
            // The wait result is ignored. On timeout, result stays null, which fails both
            // Assert.True and Assert.False on a bool?.
            done.WaitOne(30000);
            return result;
        }

        [Fact]
        public void TheCheckStoresANewVersionOnceAndReturnsTheDriversNotInstalled()
        {
            Env.Serve("store/driverupdate.xml", "<HttpResponse><content>新驱动</content><vesion>2026.1</vesion><date>2026-12-18</date><phoneDevices><phoneDevice><vesion>3.0</vesion>"
                + "<DownURL>" + Env.StoreUrl("drivers/check.exe") + "</DownURL><InstallMethod>1</InstallMethod><phoneList><phone><brand>Check</brand><phoneUA>Check 1</phoneUA>"
                + "<vendorID>CCCC</vendorID><productID>0003</productID><manufacturer>Maker</manufacturer><product>C1</product></phone></phoneList></phoneDevice></phoneDevices></HttpResponse>");
            DriverUpdateManager manager = new DriverUpdateManager();

            List<PhoneDeviceDriver> drivers;
            Assert.True(manager.CheckDriverHasUpdate(out drivers));
            // The new driver is stored with version 3.0, install method 1 and status 0, and vendor
            // CCCC with product 0003 becomes a phone of brand Check.
            PhoneDeviceDriver driver = drivers.Single(d => d.DownURL.EndsWith("drivers/check.exe"));
            Assert.Equal(new object[] { "3.0", 1, 0 }, new object[] { driver.Version, driver.InstallMethod, driver.DownLoadStatus });
            Assert.Equal("Check", new BLLPhone().ExistPhone("CCCC", "0003").Brand);

            // A second check still reports drivers to install. The DataSet holds one row for this
            // URL and version 2026.1 is stored once, so repeated checks add no duplicates.
            Assert.True(manager.CheckDriverHasUpdate());
            DataSet set;
            Assert.True(manager.CheckDriverHasUpdate(out set));
            Assert.Single(set.Tables[0].Rows.Cast<DataRow>().Where(r => r["DownURL"].ToString().EndsWith("drivers/check.exe")));
            Assert.Equal(1L, Env.Scalar("SELECT count(*) FROM PhoneDeviceVesion WHERE Vesion = '2026.1'"));
        }

        [Fact]
        public void DriversAreDownloadedInstalledAndMarkedInstalled()
        {
            // The built DriverSetup stub is served both inside pack.zip and on its own. The test
            // expects a DriverSetup.log beside each copy under Driver once it has run.
            string setup = Path.Combine(Env.Root, "stubs", "DriverSetup", "bin", "Debug", "net48", "DriverSetup.exe");
            Directory.CreateDirectory(Path.Combine(Env.Store, "drivers", "pack"));
            File.Copy(setup, Path.Combine(Env.Store, "drivers", "pack", "DriverSetup.exe"), true);
            File.Copy(setup, Path.Combine(Env.Store, "drivers", "DriverSetup.exe"), true);
            // The old zip is deleted first because ZipFile.CreateFromDirectory throws when the
            // target file exists.
            File.Delete(Path.Combine(Env.Store, "drivers", "pack.zip"));
            ZipFile.CreateFromDirectory(Path.Combine(Env.Store, "drivers", "pack"), Path.Combine(Env.Store, "drivers", "pack.zip"));
            Env.Serve("drivers/usb.inf", "inf");

            Assert.True(Install(new DriverUpdateManager(), Driver("pack.zip", 0), Driver("DriverSetup.exe", 0), Driver("usb.inf", 1)));

            Assert.True(Env.WaitFor(() => File.Exists(Path.Combine(m_MainPath, "Driver", "pack", "DriverSetup.log"))));
            Assert.True(Env.WaitFor(() => File.Exists(Path.Combine(m_MainPath, "Driver", "DriverSetup.log"))));
            Assert.Equal(3, m_Progress.Count(s => s == DownStatus.Instal));
            Assert.Equal(new[] { 1, 1, 1 }, new[] { "pack.zip", "DriverSetup.exe", "usb.inf" }.Select(f => m_Drivers.GetPhoneDeviceDriver("id-" + f).DownLoadStatus));
        }

        [Fact]
        public void AZipWithoutInstallerFailsAndStaysNotInstalled()
        {
            Directory.CreateDirectory(Path.Combine(Env.Store, "drivers", "empty"));
            File.WriteAllText(Path.Combine(Env.Store, "drivers", "empty", "readme.txt"), "no installer");
            File.Delete(Path.Combine(Env.Store, "drivers", "empty.zip"));
            ZipFile.CreateFromDirectory(Path.Combine(Env.Store, "drivers", "empty"), Path.Combine(Env.Store, "drivers", "empty.zip"));

            Assert.False(Install(new DriverUpdateManager(), Driver("empty.zip", 0)));

            // With only a readme in the archive, the last progress status must be InstalFail and
            // the row keeps status 0.
            Assert.Equal(DownStatus.InstalFail, m_Progress.Last());
            Assert.Equal(0, m_Drivers.GetPhoneDeviceDriver("id-empty.zip").DownLoadStatus);
        }

        [Fact]
        public void CancelHttpStopsTheDownloadThread()
        {
            Env.GatedServer server = new Env.GatedServer();
            DriverUpdateManager manager = new DriverUpdateManager();
            bool closed = false, completed = false;
            manager.CloseHttp += () => closed = true;
            PhoneDeviceDriver driver = new PhoneDeviceDriver { PhoneDeviceDriverID = "id-gated", Version = "1", DownURL = server.Url, InstallMethod = 1 };
            m_Drivers.InsertPhoneDeviceDriver(driver);
            // The progress callback is null here. The gated server keeps the download in flight
            // while CancelHttp runs, after which CloseHttp must have fired, completion must never
            // run and the status stays 0.
            manager.BeginDownLoad(new List<PhoneDeviceDriver> { driver }, m_MainPath, null, success => completed = true);
            Assert.True(server.Requested.WaitOne(15000));

            manager.CancelHttp();
            server.Release.Set();
            Thread.Sleep(1000);

            Assert.True(closed);
            Assert.False(completed);
            Assert.Equal(0, m_Drivers.GetPhoneDeviceDriver("id-gated").DownLoadStatus);
        }
    }
}
