/*
 * A thin business layer over DALPhoneDeviceDriver for phone driver records. Each method forwards
 * to the data layer, and only ExistDeviceDriverID changes the result. Each instance creates its
 * own DAL object.
 */
using System.Data;
using CalrobexDAL.DownLoad;
using Entity;

namespace SymeVel.DownLoad
{
    /// <summary>
    /// 手机驱动
    /// </summary>
    public class BLLPhoneDeviceDriver
    {
        private DALPhoneDeviceDriver dal;

        public BLLPhoneDeviceDriver()
        {
            dal = new DALPhoneDeviceDriver();
        }

        public bool InsertPhoneDeviceDriver(PhoneDeviceDriver entity)
        {
            return dal.InsertPhoneDeviceDriver(entity);
        }

        public bool ExistDeviceDriverID(string deviceDriverID)
        {
            // Any non-null result from the data layer counts as existing.
            return dal.ExistDeviceDriverID(deviceDriverID) != null;
        }

        /// <summary>
        /// 未下载的驱动，没有时返回 null
        /// </summary>
        public DataSet GetUnDownLoadDevices()
        {
            return dal.GetUnDownLoadDevices();
        }

        public bool UpdatePhoneDeviceDriverSavePath(string deviceDriverID, string savePath)
        {
            return dal.UpdatePhoneDeviceDriverSavePath(deviceDriverID, savePath);
        }

        /// <summary>
        /// Status is stored as a plain int, which matches PhoneDeviceDriver.DownLoadStatus.
        /// </summary>
        public bool UpdatePhoneDeviceDriverStatus(string deviceDriverID, int status)
        {
            return dal.UpdatePhoneDeviceDriverStatus(deviceDriverID, status);
        }

        public PhoneDeviceDriver GetPhoneDeviceDriver(string deviceDriverID)
        {
            return dal.GetPhoneDeviceDriver(deviceDriverID);
        }
    }
}
