using Communication;
using Entity;
using SymeVel;

namespace Common
{
    /// <summary>
    /// 登录信息，由主程序在登录时设置
    /// </summary>
    public static class SystemInfo
    {
        public static string Edition = Config.GetObj.Edition;
        /// <summary>
        /// "1"：安装后打开应用
        /// </summary>
        public static string OpenAppInfo = Config.GetObj.OpenAppInfo;
        /// <summary>
        /// userid=..&amp;...
        /// </summary>
        public static string LoginInfo;
        /// <summary>
        /// 登录返回的 JSON 属性
        /// </summary>
        public static string LoginAttributeInfo;
        /// <summary>
        /// 手机连接状态，-1 未知
        /// </summary>
        public static int Status = -1;
        public static bool ConnectSucess;

        public static string GetUserId()
        {
            return BLLUpAppManager.UpAppManager.GetUserID();
        }
    }

    /// <summary>
    /// 当前连接手机的信息，由主程序在手机连接时设置
    /// </summary>
    public static class CurrentDeviceDetailInfo
    {
        public static string Pid;
        public static string Vid;
        /// <summary>
        /// adb 序列号
        /// </summary>
        public static string DeviceNumber;
        public static PhoneInfo PhoneDetailInfo;
        public static ShortConect ShortConect = new ShortConect();
    }
}
