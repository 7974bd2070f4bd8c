/*
 * Reads and writes driver rows in PhoneDeviceDriver, each with a download URL, save path, install
 * method and download status. A status of 0 marks a driver that still needs downloading.
 * GetUnDownLoadDevices lists those rows, and UpdatePhoneDeviceDriverStatus removes a driver from
 * that list once it sets any other value.
 */
using System;
using System.Data;
using Entity;

namespace CalrobexDAL.DownLoad
{
    /// <summary>
    /// 驱动表 PhoneDeviceDriver
    /// </summary>
    public class DALPhoneDeviceDriver
    {
        public bool InsertPhoneDeviceDriver(PhoneDeviceDriver driver)
        {
            // The entity's Version goes into the column spelled Vesion; the seven values bind to
            // @p0…@p6 in column order.
            return SqliteHelper.ExecuteNonQuery(null,
                "INSERT INTO PhoneDeviceDriver(PhoneDeviceDriverID, PhoneDeviceVersionID, Vesion, DownURL, SavePath, InstallMethod, DownLoadStatus) " +
                "VALUES(@p0, @p1, @p2, @p3, @p4, @p5, @p6)",
                driver.PhoneDeviceDriverID, driver.PhoneDeviceVersionID, driver.Version, driver.DownURL, driver.SavePath, driver.InstallMethod, driver.DownLoadStatus) > 0;
        }

        public object ExistDeviceDriverID(string id)
        {
            // Null when the driver ID is absent, non-null otherwise.
            return SqliteHelper.ExecuteScalar(null, "SELECT 1 FROM PhoneDeviceDriver WHERE PhoneDeviceDriverID = @p0", id);
        }

        // 未下载的驱动，没有时返回 null
        public DataSet GetUnDownLoadDevices()
        {
            return SqliteHelper.Query("SELECT PhoneDeviceDriverID, DownURL, InstallMethod, SavePath, Vesion FROM PhoneDeviceDriver WHERE DownLoadStatus = 0");
        }

        public bool UpdatePhoneDeviceDriverSavePath(string id, string path)
        {
            // False when no row has the ID; nothing is created for an unknown driver.
            return SqliteHelper.ExecuteNonQuery(null, "UPDATE PhoneDeviceDriver SET SavePath = @p1 WHERE PhoneDeviceDriverID = @p0", id, path) > 0;
        }

        public bool UpdatePhoneDeviceDriverStatus(string id, int status)
        {
            return SqliteHelper.ExecuteNonQuery(null, "UPDATE PhoneDeviceDriver SET DownLoadStatus = @p1 WHERE PhoneDeviceDriverID = @p0", id, status) > 0;
        }

        public PhoneDeviceDriver GetPhoneDeviceDriver(string id)
        {
            DataSet ds = SqliteHelper.Query("SELECT * FROM PhoneDeviceDriver WHERE PhoneDeviceDriverID = @p0", id);
            // Null when no driver has the ID. Otherwise the Vesion column is mapped back to
            // Version, and both integer columns are converted from the stored values.
            if (ds == null)
            {
                return null;
            }
            DataRow dr = ds.Tables[0].Rows[0];
            return new PhoneDeviceDriver
            {
                PhoneDeviceDriverID = dr["PhoneDeviceDriverID"] as string,
                PhoneDeviceVersionID = dr["PhoneDeviceVersionID"] as string,
                Version = dr["Vesion"] as string,
                DownURL = dr["DownURL"] as string,
                SavePath = dr["SavePath"] as string,
                InstallMethod = Convert.ToInt32(dr["InstallMethod"]),
                DownLoadStatus = Convert.ToInt32(dr["DownLoadStatus"])
            };
        }
    }
}
