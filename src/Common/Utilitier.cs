/*
 * Small stateless helpers. They cover adb install-error parsing, version comparison, value
 * parsing, struct-to-bytes marshalling, size formatting and process checks. GetAdbErrorInfo walks
 * the m_AdbErrors table and falls back to a device-missing check, then to UnknownError, so it
 * always returns a code and sets message.
 */
using System;
using System.Collections.Generic;
using System.Diagnostics;
using System.Net.NetworkInformation;
using System.Runtime.InteropServices;
using Common.EnumAndConsts;
using Entity;

namespace Common
{
    public static class Utilitier
    {
        /// <summary>
        /// Searched in order and the first contained reason wins, so entries whose texts overlap
        /// must be ordered with the more specific one first.
        /// </summary>
        private static readonly (string Reason, IntallErrorCode Code, string Message)[] m_AdbErrors =
        {
            ("INSTALL_FAILED_INVALID_APK", IntallErrorCode.InvalidApk, "安装包无效"),
            ("INSTALL_FAILED_INSUFFICIENT_STORAGE", IntallErrorCode.InsufficientStorage, "手机存储空间不足"),
            ("INSTALL_FAILED_ALREADY_EXISTS", IntallErrorCode.AlreadyExists, "应用已存在"),
            ("INSTALL_FAILED_UPDATE_INCOMPATIBLE", IntallErrorCode.UpdateIncompatible, "与已安装版本签名不一致"),
            ("INSTALL_FAILED_OLDER_SDK", IntallErrorCode.OlderSdk, "手机系统版本过低"),
            ("INSTALL_FAILED_INVALID_URI", IntallErrorCode.InvalidUri, "安装包路径无效"),
        };

        /// <summary>
        /// 第一块在用网卡的MAC地址
        /// </summary>
        public static string GetNetCardMacAddress()
        {
            // Returns the first interface that is up and not loopback and has a non-empty address;
            // PhysicalAddress.ToString gives hex digits without separators. Returns "" when
            // nothing qualifies.
            foreach (NetworkInterface nic in NetworkInterface.GetAllNetworkInterfaces())
            {
                if (nic.NetworkInterfaceType != NetworkInterfaceType.Loopback && nic.OperationalStatus == OperationalStatus.Up)
                {
                    string mac = nic.GetPhysicalAddress().ToString();
                    if (mac.Length > 0)
                    {
                        return mac;
                    }
                }
            }
            return "";
        }

        public static long convertStringToLong(string value)
        {
            long result;
            // Null, empty, non-numeric or out-of-range text all give 0, so 0 cannot be told apart
            // from a real "0".
            return long.TryParse(value, out result) ? result : 0;
        }

        /// <summary>
        /// 结构体转为字节数组
        /// </summary>
        public static byte[] StructConvertBytes<T>(T obj)
        {
            // The size comes from the marshalled layout, not the managed one; for a struct with
            // fixed-length strings this is the full padded record.
            int size = Marshal.SizeOf(typeof(T));
            IntPtr buffer = Marshal.AllocHGlobal(size);
            try
            {
                Marshal.StructureToPtr(obj, buffer, false);
                byte[] bytes = new byte[size];
                Marshal.Copy(buffer, bytes, 0, size);
                return bytes;
            }
            finally
            {
                // Freed in finally so the unmanaged buffer is released even if StructureToPtr
                // throws.
                Marshal.FreeHGlobal(buffer);
            }
        }

        public static bool isNumberic(string value, out int result)
        {
            return int.TryParse(value, out result);
        }

        /// <summary>
        /// 商店版本比缓存新或不同时需要更新
        /// </summary>
        public static bool GetNeedUpdateApp(CacheAppInfo cacheApp, string packageName, string versionName, int versionCode)
        {
            // cacheApp must not be null. A higher code or any difference in package or version
            // name counts as an update: cache 5/"1.0" against store 4/"1.1" gives true because the
            // names differ, while 4/"1.0" gives false.
            return versionCode > cacheApp.VersionCode || packageName != cacheApp.PackageName || versionName != cacheApp.VersionName;
        }

        /// <summary>
        /// 解析 adb 安装输出的失败原因
        /// </summary>
        public static IntallErrorCode GetAdbErrorInfo(string adbOutput, ref string message)
        {
            // Null output is treated as empty, which leads to UnknownError and "安装失败".
            adbOutput = adbOutput ?? "";
            foreach (var error in m_AdbErrors)
            {
                if (adbOutput.Contains(error.Reason))
                {
                    message = error.Message;
                    return error.Code;
                }
            }
            // Both words may appear anywhere in the output, not only as one phrase.
            if (adbOutput.Contains("device") && adbOutput.Contains("not found"))
            {
                message = "手机未连接";
                return IntallErrorCode.DeviceNotFound;
            }
            message = "安装失败";
            return IntallErrorCode.UnknownError;
        }

        /// <summary>
        /// 去掉文件名中不能使用的字符
        /// </summary>
        public static string Replace(string fileName)
        {
            // Removes the nine characters Windows forbids in file names, so "a:b?.apk" becomes
            // "ab.apk"; a null fileName throws.
            foreach (char c in "\\/:*?\"<>|")
            {
                fileName = fileName.Replace(c.ToString(), "");
            }
            return fileName;
        }

        public static string GetStorageSize(long size)
        {
            string[] units = { "B", "KB", "MB", "GB", "TB" };
            double value = size;
            int unit = 0;
            // Divides by 1024 until the value is below 1024 or the unit is TB: 1536 gives "1.5
            // KB", 1023 stays "1023 B", and negative sizes stay in B.
            while (value >= 1024 && unit < units.Length - 1)
            {
                value /= 1024;
                unit++;
            }
            return string.Format("{0:0.##} {1}", value, units[unit]);
        }

        /// <summary>
        /// 列表中是否有进程仍在运行
        /// </summary>
        public static bool GetProcessExist(List<string> names)
        {
            if (names == null)
            {
                return false;
            }
            foreach (string name in names)
            {
                // Process names are matched without the ".exe" extension.
                if (Process.GetProcessesByName(name).Length > 0)
                {
                    return true;
                }
            }
            return false;
        }
    }
}
