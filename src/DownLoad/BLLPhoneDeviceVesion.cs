/*
 * Thin wrapper that passes protocol-version records and lookups to DALPhoneDeviceVesion.
 */
using CalrobexDAL.DownLoad;
using Entity;
namespace SymeVel.DownLoad
{ 
    /// <summary>
    /// 协议 的类
    /// </summary>  
    public class BLLPhoneDeviceVesion
    {
        private DALPhoneDeviceVesion dal;
        public BLLPhoneDeviceVesion()
        {
            dal = new DALPhoneDeviceVesion();
        }

        /// <summary>
        /// 插入一个新协议
        /// </summary>
        /// <param name="entity"></param>
        /// <returns></returns>
        public bool InsertPhoneDeviceVersion(PhoneDeviceVesion entity)
        {
            return dal.InsertPhoneDeviceVesion(entity.PhoneDeviceVersionID, entity.Content, entity.Vesion, entity.Date);
        }

        public bool ExistPhoneDeviceVesionID(string deviceVesionID)
        {
            // Any non-null result from the data layer counts as existing, whatever it holds.
            if (dal.ExistPhoneDeviceVesionID(deviceVesionID) == null)
            { return false; }
            else
            {
                return true; 
            }
        }

 
    }
}
