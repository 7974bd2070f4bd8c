// Example: the host program's part in SymeVel, run against the stand-ins in stubs/ (README "Example"):
// list the USB phones, install the store's driver updates, read the phone's details, install an app.
using System;
using System.Collections.Generic;
using System.IO;
using System.Threading;
using System.Windows.Forms;
using AdbAdapter;
using Common;
using Communication;
using Entity;
using SymeVel;

internal static class Program
{
    private static void Main()
    {
        string root = Application.StartupPath;
        while (!File.Exists(Path.Combine(root, "SymeVel.sln")))
        {
            root = Path.GetDirectoryName(root);
        }
        Config.GetObj.UsbDevicePath = Path.Combine(root, "stubs", "usb");

        // 1. The phones on USB, before the catalogue knows them.
        BLLUSB.Usb.InitDevice();
        PrintPhones("USB phones:");

        // 2. Driver updates: check, download and install, then list the phones again.
        DriverUpdateManager drivers = new DriverUpdateManager();
        List<PhoneDeviceDriver> list;
        drivers.CheckDriverHasUpdate(out list);
        Console.WriteLine("Driver updates: " + list.Count);
        ManualResetEvent done = new ManualResetEvent(false);
        drivers.BeginDownLoad(list, Application.StartupPath,
            (count, index, progress, status) => Console.WriteLine("  driver {0}/{1}: {2} {3}%", index, count, status, progress),
            success => { Console.WriteLine("Drivers installed: " + success); done.Set(); });
        done.WaitOne();
        PrintPhones("USB phones after the driver update:");

        // 3. The connected phone: forward the agent's port and ask it for the phone's details.
        DeviceEx phone = BLLUSB.Usb.GetDeviceList(false)[0];
        string error;
        BLLAdb.GetInstance().OpenPipe(phone.SerialNumber, "10328", "5021", out error);
        CurrentDeviceDetailInfo.DeviceNumber = phone.SerialNumber;
        CurrentDeviceDetailInfo.Vid = phone.Vid;
        CurrentDeviceDetailInfo.Pid = phone.Pid;
        CurrentDeviceDetailInfo.PhoneDetailInfo = CurrentDeviceDetailInfo.ShortConect.GetPhoneDetailInfo();
        PhoneInfo info = CurrentDeviceDetailInfo.PhoneDetailInfo;
        if (info == null)
        {
            Console.WriteLine("No answer from the phone's agent on port 10328 " + error);
            return;
        }
        Console.WriteLine("Phone {0}: {1} by {2}, IMEI {3}, IMSI {4}", phone.SerialNumber, info.Brand, info.manifacture, info.IMEI, info.IMSI);

        // 4. Install one store app; the library reports each step to the callback URL.
        string callback = "http://localhost:8080/store/callback?appId=1001&appName=" + Uri.EscapeDataString("天气")
            + "&packageName=com.syme.weather&versionName=1.0&versionCode=1";
        AppDownLoadDetail detail = new AppDownLoadDetail { callBackUrl = callback, downloadUrl = "http://localhost:8080/apps/weather.apk" };
        done.Reset();
        AppDownLoadManager<AppDownLoadDetail> app = new AppDownLoadManager<AppDownLoadDetail>(detail, new[] { callback },
            DownLoadNote.InstallSource.Normal, phone.PhoneUA, info.IMSI, info.IMEI, phone.SerialNumber, "example",
            (s, e) => Console.WriteLine("  app {0}%: {1}", e.ProgressPercentage, e.UserState),
            (s, e) =>
            {
                Console.WriteLine(e.Result == null ? "App installed" : "App not installed: " + ((Exception)e.Result).Message);
                done.Set();
            },
            path => Console.WriteLine("  failed package: " + path));
        app.BeginDownLoad();
        done.WaitOne();
        Thread.Sleep(1000); // the callbacks go out on thread-pool threads
    }

    private static void PrintPhones(string title)
    {
        Console.WriteLine(title);
        foreach (DeviceEx device in BLLUSB.Usb.GetDeviceList(false) ?? new List<DeviceEx>())
        {
            Console.WriteLine("  {0} {1}:{2} brand={3} phoneUA={4} valid={5}",
                device.SerialNumber, device.Vid, device.Pid, device.Brand, device.PhoneUA, device.IsValid);
        }
    }
}
