/*
 * Data classes exchanged with the store and with the phone agent. appinfoNamedata and PhoneInfo
 * are what ShortConect deserialises from the phone's JSON replies. Json.NET matches fields to JSON
 * keys by name, ignoring case, so renaming a field breaks the mapping.
 */
using System.Collections.Generic;

namespace Entity
{
    public class UpAppInfo
    {
        public string Imei;
        /// <summary>
        /// The app list sent together with the phone's IMEI.
        /// </summary>
        public List<AppInfo> Item;
    }

    public class AppInfo
    {
        public string name;
        public int category;
        public string version;
        public long size;
    }

    /// <summary>
    /// 手机端返回的应用信息
    /// </summary>
    public class appinfoNamedata
    {
        /// <summary>
        /// One entry of the GetAppListInfo reply; packageName is what adb uninstall and launch
        /// commands take.
        /// </summary>
        public string name;
        public string packageName;
        public string appVersionName;
        public long size;
    }

    public class PhoneInfo
    {
        public string Brand;
        public string IMEI;
        public string IMSI;
        public string manifacture;
        /// <summary>
        /// Storage figures as reported by the phone agent, held as longs.
        /// </summary>
        public long sd_rom;
        public long use_sd_rom;
    }

    public class AppBlackListInfo
    {
        public string appId;
        public string packageName;
        /// <summary>
        /// A card type number that travels with the blacklisted package.
        /// </summary>
        public int cardType;
    }

    public class AppBlackUpList
    {
        /// <summary>
        /// Removal status text sent up together with the phone's identifiers.
        /// </summary>
        public string delStatus;
        public string packageName;
        public string phoneFac;
        public string phoneUa;
        public string pid;
        public string vid;
        public string userId;
    }

    public class CacheAppBlackList
    {
        public string appId;
        public string AppName;
        public long AppUsageSize;
        public string packageName;
    }

    public class ScanPhoneInfo
    {
        public string SerialNum;
        public string Brand;
        public string Imei;
        public string Step;
    }

    public class PhoneScanInfo
    {
        /// <summary>
        /// A scan result score paired with its text.
        /// </summary>
        public int score;
        public string content;
    }

    public class ScanAppList
    {
        public string appId;
        public string appName;
        public string packageName;
    }

    public class ScanAppInfo
    {
        public string appId;
        public string packageName;
        public string status;
    }

    public enum EnumAppType
    {
        /// <summary>
        /// The only member, fixed at 1.
        /// </summary>
        SCANAPP = 1
    }
}
