/*
 * Reads and writes CacheAppInfo records in the SQLite table CacheApp, looked up and updated by
 * AppId.
 */
using System;
using System.Data;
using Entity;

namespace CalrobexDAL
{
    /// <summary>
    /// 已缓存应用
    /// </summary>
    public static class CacheAppMgr
    {
        public static CacheAppInfo GetApp(string appId)
        {
            DataSet ds = SqliteHelper.Query("SELECT * FROM CacheApp WHERE AppId = @p0", appId);
            // Null means there is no row for the AppId; otherwise only the first row is read.
            if (ds == null)
            {
                return null;
            }
            DataRow dr = ds.Tables[0].Rows[0];
            return new CacheAppInfo
            {
                AppId = dr["AppId"] as string,
                ApkName = dr["ApkName"] as string,
                AppName = dr["AppName"] as string,
                PackageName = dr["PackageName"] as string,
                VersionName = dr["VersionName"] as string,
                VersionCode = Convert.ToInt32(dr["VersionCode"])
            };
        }

        public static bool SaveAppInfo(CacheAppInfo info)
        {
            // True when SQLite reports a changed row; whether an existing row is replaced depends
            // on the table's unique constraints.
            return SqliteHelper.ExecuteNonQuery(null,
                "INSERT OR REPLACE INTO CacheApp(AppId, ApkName, AppName, PackageName, VersionName, VersionCode) VALUES(@p0, @p1, @p2, @p3, @p4, @p5)",
                info.AppId, info.ApkName, info.AppName, info.PackageName, info.VersionName, info.VersionCode) > 0;
        }

        /// <summary>
        /// 按 AppId 更新，没有该记录时插入
        /// </summary>
        public static bool UpDateAppInfo(CacheAppInfo info)
        {
            // When the UPDATE matches no row it returns 0, and || then falls through to
            // SaveAppInfo; when it matches, SaveAppInfo is not called. Example: an unknown AppId 7
            // is inserted, while a known AppId 7 is updated in place.
            return SqliteHelper.ExecuteNonQuery(null,
                "UPDATE CacheApp SET ApkName = @p1, AppName = @p2, PackageName = @p3, VersionName = @p4, VersionCode = @p5 WHERE AppId = @p0",
                info.AppId, info.ApkName, info.AppName, info.PackageName, info.VersionName, info.VersionCode) > 0 || SaveAppInfo(info);
        }
    }
}
