/*
 * Tests the phone catalogue (BLLPhone and the driver and version stores) and the BLLUSB device
 * tracker against the fake environment that Env.Init prepares. Plug fakes a USB device by writing
 * attribute files under Env.UsbPath, and Insert adds matching catalogue rows. USB tests then call
 * InitDevice or WndProc so the tracker rescans those folders. Upload checks read Env.Requests() or
 * poll it with Env.WaitFor, because some uploads finish on another thread. BLLUSB.Usb and
 * SystemInfo are static, so values set in one test can still be there in the next.
 */
using System;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using System.Windows.Forms;
using AdbAdapter;
using Common;
using Entity;
using Entity.WelCome;
using SymeVel.DownLoad;
using Xunit;

namespace SymeVel.Tests
{
    public class PhoneTests
    {
        private readonly BLLPhone m_Phones = new BLLPhone();

        /// <summary>
        /// xUnit builds a new instance for every test, so Env.Init runs before each test.
        /// </summary>
        public PhoneTests()
        {
            Env.Init();
        }

        /// <summary>
        /// The device folder holds one file per attribute and an interface subfolder named folder +
        /// ":1.0" with class, subclass and protocol files; each value is written with a trailing
        /// newline.
        /// </summary>
        private static void Plug(string folder, string vid, string pid, string serial)
        {
            string device = Path.Combine(Env.UsbPath, folder);
            Directory.CreateDirectory(Path.Combine(device, folder + ":1.0"));
            foreach (var file in new Dictionary<string, string> { { "idVendor", vid }, { "idProduct", pid }, { "manufacturer", "Maker, Inc" }, { "product", "Phone " + pid }, { "serial", serial },
                { folder + ":1.0/bInterfaceClass", "ff" }, { folder + ":1.0/bInterfaceSubClass", "42" }, { folder + ":1.0/bInterfaceProtocol", "01" } })
            {
                File.WriteAllText(Path.Combine(device, file.Key), file.Value + "\n");
            }
        }

        private bool Insert(string vid, string pid, string brand, OuterSkinOfPhoneScreen skin = null)
        {
            // Each call makes a new GUID, and the driver ID is "drv-" plus the vendor ID, which
            // the driver lookup test relies on. The return value is InsertPhone's result.
            return m_Phones.InsertPhone(new Phone { PhoneID = Guid.NewGuid().ToString(), PhoneDeviceDriverID = "drv-" + vid, Brand = brand, PhoneUA = brand + " UA", VendorID = vid, ProductID = pid, Manufacturer = "Maker", Product = "P" }, skin, 0);
        }

        [Fact]
        public void TheCatalogueInsertsUpdatesAndFindsPhones()
        {
            Assert.True(Insert("AAAA", "0001", "Alpha"));
            string id = m_Phones.ExistPhone("AAAA", "0001").PhoneID;
            // A second insert for the same vendor and product must update the row: the PhoneID
            // stays the first one and the brand becomes Beta.
            Assert.True(Insert("AAAA", "0001", "Beta", new OuterSkinOfPhoneScreen("http://skin/a.png", "a.png", 300, 600, 280, 500, 10, 50)));

            Phone phone = m_Phones.ExistPhone("AAAA", "0001");
            Assert.Equal(id, phone.PhoneID);
            Assert.Equal("Beta", phone.Brand);
            Assert.True(m_Phones.ExistPhoneID(id));
            Assert.False(m_Phones.ExistPhoneID("none"));
            Assert.Null(m_Phones.ExistPhone("FFFF", "0000"));
            Assert.Equal("Beta", m_Phones.GetDevicesIsEncourage("AAAA").Brand);
            Assert.Null(m_Phones.GetDevicesIsEncourage("FFFF"));
            Assert.Equal(1, m_Phones.SelectPhonesByPhoneDeviceDriverID("drv-AAAA").Tables[0].Rows.Count);

            OuterSkinOfPhoneScreen skin = m_Phones.GetOuterSkinByID("AAAA", "0001");
            Assert.Equal("http://skin/a.png", skin.ImgDownLoadUrl);
            Assert.Equal(string.Format("{0}\\{1}\\a.png", Application.StartupPath, Config.GetObj.SkinSavePath), skin.ImgPath);
            // Sizes are compared as floats and X and Y as ints, because boxed object equality also
            // compares types.
            Assert.Equal(new object[] { 300f, 600f, 280f, 500f, 10, 50 }, new object[] { skin.SkinWidth, skin.SkinHeight, skin.ScreenWidth, skin.ScreenHeight, skin.X, skin.Y });

            Assert.Equal("1", m_Phones.UploadPhoneDetail("AAAA", "0009", "Maker", "New"));
            // The unknown phone's details are sent as a GET query to the store.
            Assert.Contains("GET /store/unknowcell?VendorID=AAAA&ProductID=0009&Manufacturer=Maker&Product=New", Env.Requests());

            BLLPhoneDeviceVesion versions = new BLLPhoneDeviceVesion();
            Assert.True(versions.InsertPhoneDeviceVersion(new PhoneDeviceVesion { PhoneDeviceVersionID = "ver-1", Content = "c", Vesion = "1.0", Date = "2026-12-18" }));
            Assert.True(versions.ExistPhoneDeviceVesionID("ver-1"));
            Assert.False(versions.ExistPhoneDeviceVesionID("ver-2"));
        }

        [Fact]
        public void UsbPhonesAreMatchedToTheCatalogueAndFollowedThroughWndProc()
        {
            Insert("18D1", "4EE2", "SymePhone");
            new BLLPhoneDeviceDriver().InsertPhoneDeviceDriver(new PhoneDeviceDriver { PhoneDeviceDriverID = "drv-18D1", Version = "1", DownURL = "http://drivers/adb.zip" });
            // The folder uses lowercase IDs, but the device is expected to report the uppercase
            // IDs stored in the catalogue.
            Plug("1-1", "18d1", "4ee2", Env.Serial);
            BLLUSB usb = BLLUSB.Usb;
            usb.InitDevice();

            DeviceEx known = usb.GetDeviceList(false).Single();
            Assert.True(known.IsValid && known.Available);
            Assert.Equal(new[] { "SymePhone", "18D1", "4EE2", "Maker" }, new[] { known.Brand, known.Vid, known.Pid, known.Manufacturer });
            Assert.Equal("http://drivers/adb.zip", usb.GetPhoneDeviceDriver(known.DeviceDriverID).DownURL);

            List<DeviceEx> inserted = new List<DeviceEx>(), extracted = new List<DeviceEx>();
            usb.USBInset += inserted.Add;
            usb.USBExtract += extracted.Add;
            Plug("1-2", "18d1", "9999", "SAME-VENDOR");
            Plug("1-3", "12d1", "1234", "UNKNOWN");
            usb.WndProc(ref Env.DeviceChange);
            Assert.Equal(new[] { "SAME-VENDOR", "UNKNOWN" }, inserted.Select(d => d.SerialNumber));
            // A device whose product ID is not in the catalogue but whose vendor is still counts
            // as valid and takes that vendor's brand.
            Assert.True(inserted[0].IsValid);
            Assert.Equal("SymePhone", inserted[0].Brand);
            Assert.False(inserted[1].IsValid);
            usb.UpLoadOnKonwPhone(inserted[1]);
            // This upload finishes on another thread, so the test polls the request log.
            Assert.True(Env.WaitFor(() => Env.Requests().Contains("GET /store/unknowcell?VendorID=12D1&ProductID=1234&Manufacturer=Maker&Product=Phone")));

            // The status and login are set before the removal because the extract upload is
            // expected to carry userId=7 and status=2, URL-encoded, and then to reset Status to
            // -1.
            SystemInfo.Status = 2;
            SystemInfo.LoginInfo = "userid=7";
            Directory.Delete(Path.Combine(Env.UsbPath, "1-3"), true);
            usb.WndProc(ref Env.DeviceChange);
            Assert.Equal("UNKNOWN", extracted.Single().SerialNumber);
            Assert.True(Env.WaitFor(() => Env.Requests().Contains("GET /store/unknowcell?userId=7&VendorID=12D1&ProductID=1234&Manufacturer=Maker%2c+Inc&Product=Phone+1234&status=2")));
            Assert.True(Env.WaitFor(() => SystemInfo.Status == -1));
            // Folders 1-1 and 1-2 are still plugged, so two devices are expected.
            Assert.Equal(2, usb.GetDeviceList(true).Count);
        }
    }
}
