/*
 * Keeps one scan step per phone in the SQLite table ScanPhoneInfo, which ScanExistenceBlackList
 * creates if it is missing.
 */
using System.Data;
using Entity;

namespace CalrobexDAL
{
    /// <summary>
    /// 临时保存的手机扫描信息，每台手机（SerialNum + Brand + Imei）一条
    /// </summary>
    public static class AppBlackListMar
    {
        public static void ScanExistenceBlackList()
        {
            SqliteHelper.ExecuteNonQuery(null,
                "CREATE TABLE IF NOT EXISTS ScanPhoneInfo(SerialNum TEXT, Brand TEXT, Imei TEXT, Step TEXT, PRIMARY KEY(SerialNum, Brand, Imei))");
        }

        public static bool SaveScanPhoneInfo(ScanPhoneInfo info)
        {
            // INSERT OR REPLACE on the three-column primary key means saving the same phone again
            // overwrites its Step.
            return SqliteHelper.ExecuteNonQuery(null,
                "INSERT OR REPLACE INTO ScanPhoneInfo(SerialNum, Brand, Imei, Step) VALUES(@p0, @p1, @p2, @p3)",
                info.SerialNum, info.Brand, info.Imei, info.Step) > 0;
        }

        public static ScanPhoneInfo GetScanPhoneInfoByCondition(string serialNum, string brand, string imei)
        {
            DataSet ds = SqliteHelper.Query("SELECT * FROM ScanPhoneInfo WHERE SerialNum = @p0 AND Brand = @p1 AND Imei = @p2", serialNum, brand, imei);
            // Query returns null when no row matches, so null means the phone has no saved step;
            // the key allows at most one row.
            if (ds == null)
            {
                return null;
            }
            DataRow dr = ds.Tables[0].Rows[0];
            return new ScanPhoneInfo { SerialNum = serialNum, Brand = brand, Imei = imei, Step = dr["Step"] as string };
        }

        public static bool DeleteScanInfo()
        {
            // Returns true whether or not any rows were deleted.
            SqliteHelper.ExecuteNonQuery(null, "DELETE FROM ScanPhoneInfo");
            return true;
        }
    }
}
