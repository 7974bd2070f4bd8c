/*
 * Plain data holders for phone models, driver downloads, driver versions, phone skin geometry,
 * operation logs and error sources. They carry no logic apart from the skin constructor, which
 * sets every property.
 */
namespace Entity
{
    public class Phone
    {
        public string PhoneID;
        /// <summary>
        /// Links a phone model to its driver record.
        /// </summary>
        public string PhoneDeviceDriverID;
        public string Brand;
        public string PhoneUA;
        /// <summary>
        /// Vendor and product ids as text; they pair with the Vid and Pid strings used elsewhere to
        /// identify a phone.
        /// </summary>
        public string VendorID;
        public string ProductID;
        public string Manufacturer;
        public string Product;
    }

    public class PhoneDeviceDriver
    {
        public string PhoneDeviceDriverID;
        public string PhoneDeviceVersionID;
        public string Version;
        public string DownURL;
        /// <summary>
        /// Updated through BLLPhoneDeviceDriver.UpdatePhoneDeviceDriverSavePath.
        /// </summary>
        public string SavePath;
        public int InstallMethod;
        /// <summary>
        /// Written through BLLPhoneDeviceDriver.UpdatePhoneDeviceDriverStatus as an int.
        /// </summary>
        public int DownLoadStatus;
    }

    public class PhoneDeviceVesion
    {
        public string PhoneDeviceVersionID;
        public string Content;
        public string Vesion;
        public string Date;
    }
}

namespace Entity.WelCome
{
    /// <summary>
    /// 手机外壳皮肤
    /// </summary>
    public class OuterSkinOfPhoneScreen
    {
        /// <summary>
        /// Keeps skin and screen sizes as floats and the screen offset X, Y as ints.
        /// </summary>
        public OuterSkinOfPhoneScreen(string imgDownLoadUrl, string imgPath, float skinWidth, float skinHeight, float screenWidth, float screenHeight, int x, int y)
        {
            ImgDownLoadUrl = imgDownLoadUrl;
            ImgPath = imgPath;
            SkinWidth = skinWidth;
            SkinHeight = skinHeight;
            ScreenWidth = screenWidth;
            ScreenHeight = screenHeight;
            X = x;
            Y = y;
        }

        public string ImgDownLoadUrl { get; set; }
        public string ImgPath { get; set; }
        public float SkinWidth { get; set; }
        public float SkinHeight { get; set; }
        public float ScreenWidth { get; set; }
        public float ScreenHeight { get; set; }
        public int X { get; set; }
        public int Y { get; set; }
    }
}

namespace Entity.ShareMemoryModel
{
    /// <summary>
    /// 操作日志
    /// </summary>
    public class OperatorLog
    {
        public int Status;
        public string PhoneUa;
        public string IMEI;
        public string IMIS;
        public int IntallTime;
        /// <summary>
        /// Holds the time twice: as ticks and as preformatted text.
        /// </summary>
        public long TimeTicks;
        public string Time;
        public string SectionId;
        public string AppId;
        public string AppName;
        public string PackageName;
        public int VersionCode;
        public string VersionName;
        public string UserId;
        /// <summary>
        /// Set from the same range as IntallErrorCode when an install fails.
        /// </summary>
        public int ErrorCode;
    }
}

namespace Entity.ErrorNoteStruct
{
    /// <summary>
    /// LogManager writes these members by name into log lines, so renaming one changes the logged
    /// text.
    /// </summary>
    public enum ErrorSource { Client, BLL, SymeVel }
}
