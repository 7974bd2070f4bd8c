/*
 * Reads USB devices from sysfs-style folders, caches the list, and turns device-change window
 * messages into insert and extract events. GetConnectedDevices returns the cached array unless a
 * reread is forced or nothing has been read yet. WndProc forces that reread and compares it with
 * the previous array. A device is identified by vendor ID, product ID and serial number together.
 */
using System;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using System.Windows.Forms;
using Common;

namespace AdbAdapter
{
    public interface IUsb
    {
        event EventHandler<DeviceEventArgs> DeviceInsert;
        event EventHandler<DeviceEventArgs> DeviceExtract;
        Device[] GetConnectedDevices(bool reFlash);
        void WndProc(Message m);
    }

    /// <summary>
    /// 读取 Config.UsbDevicePath 下 sysfs 格式的 USB 设备
    /// </summary>
    public class Usb : IUsb
    {
        private const int WM_DEVICECHANGE = 0x0219;
        /// <summary>
        /// Last list read. It is null until the first read and is replaced, not edited, on each
        /// reread.
        /// </summary>
        private Device[] m_Devices;

        public event EventHandler<DeviceEventArgs> DeviceInsert;
        public event EventHandler<DeviceEventArgs> DeviceExtract;

        public Device[] GetConnectedDevices(bool reFlash)
        {
            if (reFlash || m_Devices == null)
            {
                m_Devices = ReadDevices();
            }
            return m_Devices;
        }

        private static Device[] ReadDevices()
        {
            List<Device> devices = new List<Device>();
            if (!Directory.Exists(Config.GetObj.UsbDevicePath))
            {
                return devices.ToArray();
            }
            // Folders are visited in name order, so the array order stays stable between reads;
            // only folders with an idVendor file become devices.
            foreach (string folder in Directory.GetDirectories(Config.GetObj.UsbDevicePath).OrderBy(f => f))
            {
                if (!File.Exists(Path.Combine(folder, "idVendor")))
                {
                    continue;
                }
                Device device = new Device();
                // IDs are uppercased, so a file holding 1a2b gives Vid 1A2B.
                device.Vid = Read(folder, "idVendor").ToUpperInvariant();
                device.Pid = Read(folder, "idProduct").ToUpperInvariant();
                device.Manufacturer = Read(folder, "manufacturer");
                device.Product = Read(folder, "product");
                device.SerialNumber = Read(folder, "serial");
                device.Brand = device.Manufacturer;
                device.PhoneUA = device.Product;
                // Available is true when any child folder reports class ff, subclass 42 and
                // protocol 01; missing files read as empty and never match.
                device.Available = Directory.GetDirectories(folder).Any(i => Read(i, "bInterfaceClass") == "ff"
                    && Read(i, "bInterfaceSubClass") == "42" && Read(i, "bInterfaceProtocol") == "01");
                devices.Add(device);
            }
            return devices.ToArray();
        }

        /// <summary>
        /// Returns the trimmed file text, or an empty string when the file is absent, so a device
        /// without a serial file gets an empty SerialNumber.
        /// </summary>
        private static string Read(string folder, string name)
        {
            string path = Path.Combine(folder, name);
            return File.Exists(path) ? File.ReadAllText(path).Trim() : "";
        }

        private static string Key(Device device)
        {
            return device.Vid + "|" + device.Pid + "|" + device.SerialNumber;
        }

        /// <summary>
        /// 设备变化消息：重新读取设备，对新增和移除的设备发出事件
        /// </summary>
        public void WndProc(Message m)
        {
            if (m.Msg != WM_DEVICECHANGE)
            {
                return;
            }
            // Before any read, old is empty, so every device found now raises DeviceInsert.
            Device[] old = m_Devices ?? new Device[0];
            Device[] now = GetConnectedDevices(true);
            // Devices with equal keys count as the same device, so a device whose IDs and serial
            // match one in the other list raises no event.
            foreach (Device device in now.Where(d => !old.Any(o => Key(o) == Key(d))))
            {
                DeviceInsert?.Invoke(this, new DeviceEventArgs { NewDevice = device });
            }
            foreach (Device device in old.Where(o => !now.Any(d => Key(o) == Key(d))))
            {
                DeviceExtract?.Invoke(this, new DeviceEventArgs { NewDevice = device });
            }
        }
    }
}
