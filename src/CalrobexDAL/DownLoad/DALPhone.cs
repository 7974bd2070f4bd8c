/*
 * Reads and writes the Phone catalogue table, where each row ties a vendor and product ID pair to
 * a PhoneID, a driver ID, brand and model text, and skin and screen geometry. Methods that take a
 * DbTransaction run on that transaction's connection and leave it open, so several calls can share
 * one transaction; a null transaction gives each call its own connection. DataSet lookups return
 * null rather than an empty set when nothing matches.
 */
using System.Data;
using System.Data.Common;

namespace CalrobexDAL.DownLoad
{
    /// <summary>
    /// 设备（手机）表 Phone
    /// </summary>
    public class DALPhone
    {
        /// <summary>
        /// Shared column list for the DataSet lookups. It ends with a space so that a WHERE clause
        /// can be appended.
        /// </summary>
        private const string PhoneColumns = "SELECT PhoneID, PhoneDeviceDriverID, Brand, PhoneUA, VendorID, ProductID, Manufacturer, Product FROM Phone ";

        // 没有时返回 null
        public string SelectPhoneByVendorIDandProductID(DbTransaction tran, string vid, string pid)
        {
            // Returns the first PhoneID only; as string also yields null if the column holds a
            // value that is not text.
            return SqliteHelper.ExecuteScalar(tran, "SELECT PhoneID FROM Phone WHERE VendorID = @p0 AND ProductID = @p1 LIMIT 1", vid, pid) as string;
        }

        public DataSet SelectPhoneByVendorIDandProductID(string vid, string pid)
        {
            return SqliteHelper.Query(PhoneColumns + "WHERE VendorID = @p0 AND ProductID = @p1", vid, pid);
        }

        /// <summary>
        /// Matches on vendor ID alone, so every model of that vendor is returned.
        /// </summary>
        public DataSet SelectPhoneByVendorIDandProductID(string vid)
        {
            return SqliteHelper.Query(PhoneColumns + "WHERE VendorID = @p0", vid);
        }

        /// <summary>
        /// Changes every column except the vendor and product IDs; returns false when no row has
        /// the PhoneID.
        /// </summary>
        public bool UpdatePhone(DbTransaction tran, string phoneID, string driverID, string brand, string phoneUA, string manufacturer, string product,
            string skinDownLoadUrl, float skinWidth, float skinHeight, float screenWidth, float screenHeight, int x, int y, string imgPath)
        {
            return SqliteHelper.ExecuteNonQuery(tran,
                "UPDATE Phone SET PhoneDeviceDriverID = @p1, Brand = @p2, PhoneUA = @p3, Manufacturer = @p4, Product = @p5, SkinDownLoadUrl = @p6, " +
                "SkinWidth = @p7, SkinHeight = @p8, ScreenWidth = @p9, ScreenHeight = @p10, X = @p11, Y = @p12, ImgPath = @p13 WHERE PhoneID = @p0",
                phoneID, driverID, brand, phoneUA, manufacturer, product, skinDownLoadUrl, skinWidth, skinHeight, screenWidth, screenHeight, x, y, imgPath) > 0;
        }

        public bool InsertPhone(DbTransaction tran, string phoneID, string driverID, string brand, string phoneUA, string vendorID, string productID,
            string manufacturer, string product, string skinDownLoadUrl, float skinWidth, float skinHeight, float screenWidth, float screenHeight, int x, int y, string imgPath)
        {
            // Values bind by position to @p0…@p15, so their order must match the column list.
            return SqliteHelper.ExecuteNonQuery(tran,
                "INSERT INTO Phone(PhoneID, PhoneDeviceDriverID, Brand, PhoneUA, VendorID, ProductID, Manufacturer, Product, SkinDownLoadUrl, SkinWidth, SkinHeight, ScreenWidth, ScreenHeight, X, Y, ImgPath) " +
                "VALUES(@p0, @p1, @p2, @p3, @p4, @p5, @p6, @p7, @p8, @p9, @p10, @p11, @p12, @p13, @p14, @p15)",
                phoneID, driverID, brand, phoneUA, vendorID, productID, manufacturer, product, skinDownLoadUrl, skinWidth, skinHeight, screenWidth, screenHeight, x, y, imgPath) > 0;
        }

        public object ExistPhoneID(DbTransaction tran, string phoneID)
        {
            // Null when the PhoneID is absent, non-null otherwise.
            return SqliteHelper.ExecuteScalar(tran, "SELECT 1 FROM Phone WHERE PhoneID = @p0", phoneID);
        }

        public DataSet SelectOuterSkinByID(string vid, string pid)
        {
            return SqliteHelper.Query("SELECT X, Y, ScreenHeight, ScreenWidth, SkinHeight, SkinWidth, ImgPath, SkinDownLoadUrl FROM Phone WHERE VendorID = @p0 AND ProductID = @p1", vid, pid);
        }

        public DataSet SelectPhonesByPhoneDeviceDriverID(string phoneDeviceDriverID)
        {
            return SqliteHelper.Query(PhoneColumns + "WHERE PhoneDeviceDriverID = @p0", phoneDeviceDriverID);
        }
    }
}
