/*
 * Plain data classes for store and cached application records. InstallAppInfo converts to
 * AppRefreshStruct. Apps pushed from login attributes reuse InstallAppInfo's fields through
 * ForcePushOrSilenceApp. CacheAppInfo is what Utilitier.GetNeedUpdateApp compares against.
 */
using System.Collections.Generic;

namespace Entity
{
    /// <summary>
    /// 安装应用信息
    /// </summary>
    public class InstallAppInfo
    {
        public long appId;
        public string appName;
        public string packageName;
        public string versionName;
        public int versionCode;
        public string downloadUrl;

        public AppRefreshStruct ConvertAppRefresh()
        {
            // The numeric id becomes text: appId 1024 becomes AppId "1024". Every other field is
            // copied across unchanged.
            return new AppRefreshStruct { AppId = appId.ToString(), appName = appName, downloadUrl = downloadUrl, packageName = packageName, versionName = versionName, versionCode = versionCode };
        }
    }

    /// <summary>
    /// 商店返回的需要缓存的应用
    /// </summary>
    public class AppRefreshStruct
    {
        public string AppId;
        public string appName;
        public string downloadUrl;
        public string packageName;
        public string versionName;
        public int versionCode;
    }

    /// <summary>
    /// 云管强推或静默应用
    /// </summary>
    public class ForcePushOrSilenceApp : InstallAppInfo
    {
    }

    public class YunGuanApps
    {
        /// <summary>
        /// Filled by JSON deserialisation in YunGuanAppsHelper, which treats null or empty as no
        /// apps.
        /// </summary>
        public List<ForcePushOrSilenceApp> Apps;
    }

    public class AppDownLoadDetail
    {
        public string callBackUrl;
        public string downloadUrl;
    }

    public class CacheAppInfo
    {
        public string AppId;
        public string ApkName;
        public string AppName;
        public string PackageName;
        public string VersionName;
        public int VersionCode;
    }

    public class UpdateApp
    {
        public AppRefreshStruct AppInfo;
        /// <summary>
        /// Flags telling the consumer whether to install the app and whether to update the local
        /// record.
        /// </summary>
        public bool BInstallApp;
        public bool BUpdateDataBase;
    }
}
