/*
 * Business layer over DALPhone for device records. It upserts a device keyed by vendor and product
 * id, and looks up devices and their screen skins by mapping the first returned row into entity
 * objects. It also reports unknown devices to a configured URL. The only state is the DALPhone
 * instance built in the constructor, and each overload without a transaction passes null to its
 * transactional counterpart. Lookup methods log failures and return null instead of throwing.
 */
using System;
using Common;
using Common.Log.Logger;
using CalrobexDAL;
using CalrobexDAL.DownLoad;
using Entity.WelCome;
using System.Data.Common;
using System.Data;
using Entity;
using System.Windows.Forms;
using Entity.ErrorNoteStruct;

namespace SymeVel.DownLoad
{
    /// <summary>
    /// 设备BLL层
    /// </summary>
    public class BLLPhone
    {
        /// <summary>
        /// Single data-access instance used by every method; created once per BLLPhone.
        /// </summary>
        private DALPhone dal = null;
        public BLLPhone()
        {
            dal = new DALPhone();   
        }
        /// <summary>
        /// 提交设备至服务器，如果服务器数据已存在，就更新，如果服务器数据中没有，则插入新数据
        /// </summary>
        /// <param name="entity"></param>
        /// <param name="skin"></param>
        /// <param name="InstallMethod"></param>
        /// <returns></returns>
        public bool InsertPhone(Phone entity, OuterSkinOfPhoneScreen skin, int InstallMethod)
        {
            // Runs the same upsert with no transaction.
            return this.InsertPhone(null, entity, skin, InstallMethod);
        }
        /// <summary>
        /// 提交设备至服务器，如果服务器数据已存在，就更新，如果服务器数据中没有，则插入新数据
        /// </summary>
        /// <param name="tran"></param>
        /// <param name="entity"></param>
        /// <param name="skin"></param>
        /// <param name="InstallMethod"></param>
        /// <returns></returns>
        public bool InsertPhone(DbTransaction tran, Phone entity, OuterSkinOfPhoneScreen skin, int InstallMethod)
        {
            // An existing record is found by VendorID plus ProductID. Its id replaces
            // entity.PhoneID so the update targets that row.
            String phoneID = dal.SelectPhoneByVendorIDandProductID(tran, entity.VendorID, entity.ProductID);
            if (!String.IsNullOrEmpty(phoneID))
            {
                entity.PhoneID = phoneID;
                if (skin == null)
                {
                    // With no skin, the skin columns are sent as empty strings and zeros.
                    return dal.UpdatePhone(tran, entity.PhoneID, entity.PhoneDeviceDriverID, entity.Brand, entity.PhoneUA, entity.Manufacturer, entity.Product, string.Empty, 0f, 0f, 0f, 0f, 0, 0, string.Empty);
                }
                return dal.UpdatePhone(tran, entity.PhoneID, entity.PhoneDeviceDriverID, entity.Brand, entity.PhoneUA, entity.Manufacturer, entity.Product, skin.ImgDownLoadUrl, skin.SkinWidth, skin.SkinHeight, skin.ScreenWidth, skin.ScreenHeight, skin.X, skin.Y, skin.ImgPath);

            }
            else
            {
                if (skin == null)
                {
                    // A new record keeps whatever PhoneID the caller put on the entity, since no
                    // stored id was found to copy.
                    return dal.InsertPhone(tran, entity.PhoneID, entity.PhoneDeviceDriverID, entity.Brand, entity.PhoneUA, entity.VendorID, entity.ProductID, entity.Manufacturer, entity.Product, string.Empty, 0f, 0f, 0f, 0f, 0, 0, string.Empty);
                }
                return dal.InsertPhone(tran, entity.PhoneID, entity.PhoneDeviceDriverID, entity.Brand, entity.PhoneUA, entity.VendorID, entity.ProductID, entity.Manufacturer, entity.Product, skin.ImgDownLoadUrl, skin.SkinWidth, skin.SkinHeight, skin.ScreenWidth, skin.ScreenHeight, skin.X, skin.Y, skin.ImgPath);
            }
        }

        public bool ExistPhoneID(string phoneId)
        {
            return this.ExistPhoneID(null, phoneId);
        }

        public bool ExistPhoneID(DbTransaction tran, string phoneId)
        {
            // A null result from the DAL means the id is absent; any other value counts as
            // present.
            if (dal.ExistPhoneID(tran, phoneId) == null)
            {
                return false;
            }
            return true;
        }

        /// <summary>
        /// 根据vendorID和Product确定客户端对应的设备信息
        /// </summary>
        /// <param name="vid"></param>
        /// <param name="pid"></param>
        /// <returns></returns>
        public Phone ExistPhone(string vid, string pid)
        {
            try
            {
                // The DAL returns null when nothing matches. Only the first row of the first table
                // is used; an empty table throws, and the catch turns that into a log entry and a
                // null result.
                DataSet ds = dal.SelectPhoneByVendorIDandProductID(vid, pid);
                if (ds != null)
                {
                    Phone phone = new Phone();

                    DataRow dr = ds.Tables[0].Rows[0];
                    phone.Brand = dr["Brand"].ToString();
                    phone.Manufacturer = dr["Manufacturer"].ToString();
                    phone.PhoneDeviceDriverID = dr["PhoneDeviceDriverID"].ToString();
                    phone.PhoneID = dr["PhoneID"].ToString();
                    phone.PhoneUA = dr["PhoneUA"].ToString();
                    phone.Product = dr["Product"].ToString();
                    phone.ProductID = dr["ProductID"].ToString();
                    phone.VendorID = dr["VendorID"].ToString();

                    return phone;
                }
            }
            catch (Exception ex)
            {
                // Code 1507 is shared with GetDevicesIsEncourage; the message here includes the
                // product id, which tells the two apart.
                LogManager.WriteLog(1507, ErrorSource.Client, "SymeVel+DownLoad+BLLPhone.cs", 
                    "Vid:" + vid+ "Pid:" + pid + ";" + ex.Message);
            }
            return null;
        }
        /// <summary>
        /// 根据vendorID确定客户端对应的设备信息
        /// </summary>
        /// <param name="vid"></param>
        /// <returns></returns>
        public Phone GetDevicesIsEncourage(string vid)
        {
            try
            {
                // Matches on vendor id only, so when several devices share a vendor the first
                // returned row wins.
                DataSet ds = dal.SelectPhoneByVendorIDandProductID(vid);
                if (ds != null)
                {
                    Phone phone = new Phone();

                    DataRow dr = ds.Tables[0].Rows[0];
                    phone.Brand = dr["Brand"].ToString();
                    phone.Manufacturer = dr["Manufacturer"].ToString();
                    phone.PhoneDeviceDriverID = dr["PhoneDeviceDriverID"].ToString();
                    phone.PhoneID = dr["PhoneID"].ToString();
                    phone.PhoneUA = dr["PhoneUA"].ToString();
                    phone.Product = dr["Product"].ToString();
                    phone.ProductID = dr["ProductID"].ToString();
                    phone.VendorID = dr["VendorID"].ToString();

                    return phone;
                }
            }
            catch (Exception ex)
            {
                LogManager.WriteLog(1507, ErrorSource.Client, "SymeVel+DownLoad+BLLPhone.cs", 
                    "Vid:" + vid + ";" + ex.Message);
            }
            return null;
        }

        /// <summary>
        /// 根据vendorID和Product确定客户端对应的设备信息
        /// </summary>
        /// <param name="vid"></param>
        /// <param name="pid"></param>
        /// <returns></returns>
        public OuterSkinOfPhoneScreen GetOuterSkinByID(string vid, string pid)
        {
            try
            {
                DataSet ds = dal.SelectOuterSkinByID(vid, pid);
                if (ds != null)
                {
                    DataRow dr = ds.Tables[0].Rows[0];
                    // X and Y are converted to integers, and the sizes use float.Parse, which
                    // follows the current culture's number format. Any bad value throws and ends
                    // in the 1509 log entry with a null result.
                    int x = Convert.ToInt32(dr["X"]);
                    int y = Convert.ToInt32(dr["Y"]);
                    float tmpScreenHeight = float.Parse(dr["ScreenHeight"].ToString());
                    float tmpScreenWidth = float.Parse(dr["ScreenWidth"].ToString());
                    float tmpSkinHeight = float.Parse(dr["SkinHeight"].ToString());
                    float tmpSkinWidth =float.Parse(dr["SkinWidth"].ToString());
                    // The local image path is StartupPath\SkinSavePath\ImgPath, while the download
                    // URL comes from the SkinDownLoadUrl column.
                    string tmpLocalFilePath = string.Format("{0}\\{1}\\{2}", Application.StartupPath,Config.GetObj.SkinSavePath,dr["ImgPath"].ToString());
                    string tmpImgDownLoadUrl = dr["SkinDownLoadUrl"].ToString();
                    OuterSkinOfPhoneScreen skin = new OuterSkinOfPhoneScreen(tmpImgDownLoadUrl, tmpLocalFilePath, tmpSkinWidth,
                        tmpSkinHeight, tmpScreenWidth, tmpScreenHeight, x, y);
                    return skin;
                }
            }
            catch (Exception ex)
            {
                LogManager.WriteLog(1509, ErrorSource.Client, "SymeVel+DownLoad+BLLPhone.cs",
                    "Vid:" + vid + "Pid:" + pid + ";" + ex.Message);
            }
            return null;
        }
        /// <summary>
        /// 提交未知设备信息
        /// </summary>
        /// <param name="vid"></param>
        /// <param name="pid"></param>
        /// <param name="manufacturer"></param>
        /// <param name="product"></param>
        /// <returns></returns>
        public string UploadPhoneDetail(string vid, string pid, string manufacturer, string product)
        {
            string tmpUrl = Common.Config.GetObj.UrlUnknowCell;
            // Only Manufacturer and Product are URL-encoded; the vendor and product ids go into
            // the query as given.
            string tmpCompleteUrl = String.Format("{0}?VendorID={1}&ProductID={2}&Manufacturer={3}&Product={4}",
                tmpUrl, vid, pid, System.Web.HttpUtility.UrlEncode(manufacturer), System.Web.HttpUtility.UrlEncode(product));
            string responseResult = "";
            string errorMessage = "";
            // On a failed request the error is logged, and the method still returns
            // responseResult, which starts as an empty string.
            if (!HttpHelper.GetResponse(tmpCompleteUrl, ref responseResult, ref errorMessage))
            {
                LogManager.WriteLog(1508, ErrorSource.Client, "SymeVel+DownLoad+BLLPhone.cs", 
                    "Vid:" + vid + "Pid:" + pid + ";" + errorMessage);
            }
            return responseResult;
        }

        /// <summary>
        /// Passes straight through to the DAL with no transaction and no error handling.
        /// </summary>
        public DataSet SelectPhonesByPhoneDeviceDriverID(string phoneDeviceDriverID)
        {
            return dal.SelectPhonesByPhoneDeviceDriverID(phoneDeviceDriverID);
        }
    }
}
