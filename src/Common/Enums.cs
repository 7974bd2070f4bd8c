/*
 * Declares the shared delegates and status enums used by the download, driver and install code.
 * IntallErrorCode is the result type of Utilitier.GetAdbErrorInfo. The DownLoadStatus values start
 * at 1.
 */
namespace Common
{
    /// <summary>
    /// 取消HTTP请求
    /// </summary>
    public delegate void CloseHttpRequest();
}

namespace Common.Enum
{
    /// <summary>
    /// 驱动下载安装状态
    /// </summary>
    public enum DownStatus { Downloading, Dowlaod, DownFail, Instal, InstalFail }
}

namespace Common.EnumAndConsts
{
    /// <summary>
    /// 上报商店的下载安装状态
    /// </summary>
    public enum DownLoadStatus { StatusStart = 1, StatusSucess = 2, InstallSucess = 3, InstallFailture = 4 }

    /// <summary>
    /// 安装错误码，对应 adb 的 INSTALL_FAILED_ 原因
    /// </summary>
    public enum IntallErrorCode
    {
        /// <summary>
        /// Returned by GetAdbErrorInfo when no known adb reason or device-missing text is found.
        /// </summary>
        UnknownError = 1,
        /// <summary>
        /// Chosen when the adb output contains both "device" and "not found".
        /// </summary>
        DeviceNotFound = 2,
        InvalidApk = 3,
        InsufficientStorage = 4,
        AlreadyExists = 5,
        UpdateIncompatible = 6,
        OlderSdk = 7,
        InvalidUri = 8
    }
}

namespace Common.IO
{
    /// <summary>
    /// Progress for a batch of drivers: count is the total and index is the current item.
    /// </summary>
    public delegate void DownDriverProgressChanaged(int count, int index, int progress, Common.Enum.DownStatus status);
    public delegate void DownDriverCompleted(bool success);
}
