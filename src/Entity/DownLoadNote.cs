/*
 * A fixed-layout download record whose marshalled form is a constant-size byte block, for example
 * through Utilitier.StructConvertBytes. Field order sets the byte offsets, so reordering, resizing
 * or inserting fields changes the record format.
 */
using System.Runtime.InteropServices;

namespace Entity
{
    /// <summary>
    /// 下载日志记录，按固定长度写入文件
    /// </summary>
    [StructLayout(LayoutKind.Sequential, CharSet = CharSet.Unicode)]
    public struct DownLoadNote
    {
        /// <summary>
        /// Each nested enum is marshalled as a 4-byte integer at the end of the record.
        /// </summary>
        public enum InstallSource { Normal, ForcePlan, ForceTime, OfflineOnlyPackage }
        public enum DwonStatus { DownTimesOne }
        public enum InstallStatus { Success, Failure }
        public enum DownSource { DownSourceSoft }

        /// <summary>
        /// The three longs take the first 24 bytes. With the eleven Unicode strings and four enums,
        /// the record marshals to 904 bytes.
        /// </summary>
        public long Time;
        public long AppId;
        public long UserId;
        /// <summary>
        /// With ByValTStr, SizeConst counts characters including the terminator, so a longer name
        /// is cut to 63 characters; under CharSet.Unicode this field takes 128 bytes.
        /// </summary>
        [MarshalAs(UnmanagedType.ByValTStr, SizeConst = 64)]
        public string AppName;
        [MarshalAs(UnmanagedType.ByValTStr, SizeConst = 16)]
        public string DownDateTime;
        [MarshalAs(UnmanagedType.ByValTStr, SizeConst = 32)]
        public string Edition;
        [MarshalAs(UnmanagedType.ByValTStr, SizeConst = 64)]
        public string OS;
        [MarshalAs(UnmanagedType.ByValTStr, SizeConst = 16)]
        public string Pid;
        [MarshalAs(UnmanagedType.ByValTStr, SizeConst = 64)]
        public string Product;
        [MarshalAs(UnmanagedType.ByValTStr, SizeConst = 32)]
        public string UserIMEI;
        [MarshalAs(UnmanagedType.ByValTStr, SizeConst = 32)]
        public string UserIMIS;
        [MarshalAs(UnmanagedType.ByValTStr, SizeConst = 32)]
        public string UserPhone;
        [MarshalAs(UnmanagedType.ByValTStr, SizeConst = 64)]
        public string Vender;
        [MarshalAs(UnmanagedType.ByValTStr, SizeConst = 16)]
        public string Vid;
        public DownSource Source;
        public DwonStatus DownLoadStatus;
        public InstallStatus InstallAppStatus;
        public InstallSource InstallAppSource;
    }
}
