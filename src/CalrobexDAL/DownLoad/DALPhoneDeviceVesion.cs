/*
 * Stores driver protocol versions in PhoneDeviceVesion and looks them up by ID or by version text.
 */
using System.Data;
using Entity;

namespace CalrobexDAL.DownLoad
{
    /// <summary>
    /// 驱动协议版本表 PhoneDeviceVesion
    /// </summary>
    public class DALPhoneDeviceVesion
    {
        public bool InsertPhoneDeviceVesion(string id, string content, string vesion, string date)
        {
            // Date is stored as text, exactly as passed.
            return SqliteHelper.ExecuteNonQuery(null,
                "INSERT INTO PhoneDeviceVesion(PhoneDeviceVersionID, Content, Vesion, Date) VALUES(@p0, @p1, @p2, @p3)",
                id, content, vesion, date) > 0;
        }

        public object ExistPhoneDeviceVesionID(string id)
        {
            // Null when the ID is absent, non-null otherwise.
            return SqliteHelper.ExecuteScalar(null, "SELECT 1 FROM PhoneDeviceVesion WHERE PhoneDeviceVersionID = @p0", id);
        }

        /// <summary>
        /// 按版本号查找（调用方传入的是小写版本号，故不区分大小写），没有时返回 null
        /// </summary>
        public PhoneDeviceVesion ExistVersion(string vesion)
        {
            // COLLATE NOCASE folds only ASCII letters, so V2.0 and v2.0 match. LIMIT 1 keeps the
            // first row when several rows share a version.
            DataSet ds = SqliteHelper.Query("SELECT * FROM PhoneDeviceVesion WHERE Vesion = @p0 COLLATE NOCASE LIMIT 1", vesion);
            if (ds == null)
            {
                return null;
            }
            DataRow dr = ds.Tables[0].Rows[0];
            return new PhoneDeviceVesion
            {
                PhoneDeviceVersionID = dr["PhoneDeviceVersionID"] as string,
                Content = dr["Content"] as string,
                Vesion = dr["Vesion"] as string,
                Date = dr["Date"] as string
            };
        }
    }
}
