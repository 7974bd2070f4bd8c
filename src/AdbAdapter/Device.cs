/*
 * Data holders: a USB device as read from its device folder, the same device after matching
 * against the phone catalogue, and the event payload that carries one device.
 */
using System;

namespace AdbAdapter
{
    /// <summary>
    /// USB 设备
    /// </summary>
    public class Device
    {
        public string Brand;
        public string Manufacturer;
        public string PhoneUA;
        public string Pid;
        public string Vid;
        public string Product;
        public string SerialNumber;
        /// <summary>
        /// 设备有 ADB 接口
        /// </summary>
        public bool Available;
    }

    /// <summary>
    /// 与手机库匹配后的设备
    /// </summary>
    public class DeviceEx : Device
    {
        public bool IsValid;
        public string PhoneID;
        public string DeviceDriverID;
    }

    public class DeviceEventArgs : EventArgs
    {
        /// <summary>
        /// Holds the removed device as well, for DeviceExtract.
        /// </summary>
        public Device NewDevice;
    }
}
