/*
 * Parses a device-update XML document, given as a file path or as content, and stores
 * device-version, driver and phone records through the BLL classes. ReadPhoneDeviceUpdateXML walks
 * HttpResponse, then phoneDevices/phoneDevice, then phoneList/phone, using the Get*Info helpers to
 * build each record. Each record gets a fresh GUID not yet in the store, and ids link the records:
 * each driver takes the version id and each phone takes its driver's id. The version record is
 * inserted last, and only when no driver or phone step failed. Static helpers run a downloaded
 * driver package and check whether a version is already stored.
 */
using System;
using System.Collections.Generic;
using Common;
using AutoUpdate;
using System.Xml;
using Entity;
using Entity.WelCome;
using Common.Log;
using System.IO;
using Logger = Common.Log.Logger;
using ErrorNoteStruct = Entity.ErrorNoteStruct;

namespace SymeVel.DownLoad
{
    public class BLLPhoneDeviceUpdateHelper
    {
        /// <summary>
        /// Set to null when loading fails, and ReadPhoneDeviceUpdateXML then returns false.
        /// </summary>
        private XmlController updaterXmlFile = null;

        /// <summary>
        /// 构造函数
        /// </summary>
        /// <param name="localFile">本地文件名（绝对路径）-外部文件/流文件</param>
        /// <param name="isFilePath">=True表示localFile是本地文件名（绝对路径）；= False表示localFile是流文件</param>
        public BLLPhoneDeviceUpdateHelper(string localFile, bool isFilePath)
        {
            updaterXmlFile = new XmlController();

            bool status = updaterXmlFile.Load(localFile, isFilePath);
            if (!status)
            {
                // Dropping the controller on a failed load is how ReadPhoneDeviceUpdateXML tells a
                // bad document apart.
                updaterXmlFile = null;
            }
        }

        /// <summary>
        /// 读取在线升级XML文件
        /// </summary>
        /// <returns></returns>
        public bool ReadPhoneDeviceUpdateXML()
        {
            if (updaterXmlFile != null)
            {
                try
                {
                    BLLPhoneDeviceVesion deviceOperate = new BLLPhoneDeviceVesion();
                    BLLPhoneDeviceDriver driverOperate = new BLLPhoneDeviceDriver();
                    BLLPhone phoneOperate = new BLLPhone();

                    // The root element must be "HttpResponse", or the method returns false.
                    XmlNode responseNode = updaterXmlFile.FindNode("HttpResponse");
                    if (responseNode == null)
                    {
                        return false;
                    }

                    // The version record is built first so its id can tag each driver, but it is
                    // not inserted until all children are done.
                    PhoneDeviceVesion deviceVesion = this.GetDeviceVesionInfo(responseNode, deviceOperate);
                    // An empty or missing vesion element is logged and ends with false.
                    if (deviceVesion != null && !string.IsNullOrEmpty(deviceVesion.Vesion))
                    {
                        bool phoneDriversuccess = true;
                        // Without a phoneDevices element there are no drivers, and the version is
                        // inserted directly.
                        XmlNode node = responseNode.SelectSingleNode("phoneDevices");
                        if (node != null)
                        {
                            var nodes = node.SelectNodes("phoneDevice");
                            foreach (XmlNode item in nodes)
                            {
                                // Nodes that are not elements are skipped.
                                if (item.NodeType == XmlNodeType.Element)
                                {
                                    PhoneDeviceDriver driverDetail = this.GetDeviceDriverInfo(item, driverOperate, deviceVesion.PhoneDeviceVersionID);
                                    // A driver needs both DownURL and vesion. Otherwise it is
                                    // logged and the whole update is marked failed, but the
                                    // remaining drivers are still processed.
                                    if (driverDetail != null && !string.IsNullOrEmpty(driverDetail.DownURL) && !string.IsNullOrEmpty(driverDetail.Version))
                                    {
                                        if (driverOperate.InsertPhoneDeviceDriver(driverDetail))
                                        {
                                            // Reusing node for this driver's phoneList does not
                                            // affect the outer loop, which already holds its node
                                            // list.
                                            node = item.SelectSingleNode("phoneList");
                                            if (node != null)
                                            {
                                                var phonenodes = node.SelectNodes("phone");
                                                foreach (XmlNode phonenode in phonenodes)
                                                {
                                                    if (phonenode.NodeType == XmlNodeType.Element)
                                                    {
                                                        // Each phone is linked to the driver just inserted,
                                                        // and its skin data is read from the same phone
                                                        // element.
                                                        Phone phoneDetail = this.GetDevicePhoneInfo(phonenode, phoneOperate, driverDetail.PhoneDeviceDriverID);
                                                        OuterSkinOfPhoneScreen osphs = this.GetDeviceSkinInfo(phonenode);
                                                        // VendorID and ProductID are required. Without them
                                                        // the phone is logged and skipped, and the update is
                                                        // marked failed.
                                                        if (!string.IsNullOrEmpty(phoneDetail.VendorID) && !string.IsNullOrEmpty(phoneDetail.ProductID))
                                                        {
                                                            // InsertPhone also receives the driver's
                                                            // InstallMethod.
                                                            if (!phoneOperate.InsertPhone(phoneDetail, osphs, driverDetail.InstallMethod))
                                                            {
                                                                phoneDriversuccess = false;
                                                            }
                                                        }
                                                        else
                                                        {
                                                            Logger.LogManager.WriteLog(1504, ErrorNoteStruct.ErrorSource.Client, "SymeVel+DownLad+BLLPhoneDeviceUpdateHelper.cs", "Phone XML配置文件内容不正确。");
                                                            phoneDriversuccess = false;
                                                        }
                                                    }
                                                }
                                            }
                                        }
                                        else
                                        {
                                            phoneDriversuccess = false;
                                        }
                                    }
                                    else
                                    {
                                        Logger.LogManager.WriteLog(1504, ErrorNoteStruct.ErrorSource.Client, "SymeVel+DownLad+BLLPhoneDeviceUpdateHelper.cs", "PhoneDeviceDriver XML配置文件内容不正确。");
                                        phoneDriversuccess = false;
                                    }
                                }
                            }
                        }
                        // Drivers and phones are inserted as they are read. The version insert
                        // happens only when nothing failed, and its result becomes the return
                        // value; otherwise the method returns false.
                        if (phoneDriversuccess)
                        {
                            return deviceOperate.InsertPhoneDeviceVersion(deviceVesion);
                        }
                    }
                    else
                    {
                        Logger.LogManager.WriteLog(1504, ErrorNoteStruct.ErrorSource.Client, "SymeVel+DownLad+BLLPhoneDeviceUpdateHelper.cs", "PhoneDeviceVesion XML配置文件内容不正确。");
                    }

                }
                catch (Exception ex)
                {
                    // Exceptions, such as a non-numeric InstallMethod or skin value in Convert,
                    // are logged and give false.
                    Logger.LogManager.WriteLog(1504, ErrorNoteStruct.ErrorSource.Client, "SymeVel+DownLad+BLLPhoneDeviceUpdateHelper.cs", ex.Message);
                    return false;
                }
            }
            return false;
        }

        public PhoneDeviceVesion GetDeviceVesionInfo(XmlNode inNode, BLLPhoneDeviceVesion inDeviceOperate)
        {
            if (inNode == null)
            {
                return null;
            }

            PhoneDeviceVesion diverversion = new PhoneDeviceVesion();

            // New GUIDs are drawn until one does not already exist as a version id.
            do
            {
                diverversion.PhoneDeviceVersionID = Guid.NewGuid().ToString();
            }
            while (inDeviceOperate.ExistPhoneDeviceVesionID(diverversion.PhoneDeviceVersionID));

            XmlNode node = null;

            node = inNode.SelectSingleNode("content");
            // A missing element becomes an empty string, and element text is trimmed.
            diverversion.Content = (node == null ? "" : node.InnerText.Trim());

            node = inNode.SelectSingleNode("vesion");
            diverversion.Vesion = (node == null ? "" : node.InnerText.Trim());

            node = inNode.SelectSingleNode("date");
            diverversion.Date = (node == null ? "" : node.InnerText.Trim());

            return diverversion;
        }

        public PhoneDeviceDriver GetDeviceDriverInfo(XmlNode inNode, BLLPhoneDeviceDriver inDriverOperate, string inDeviceVesionID)
        {
            if (inNode == null)
            {
                return null;
            }

            PhoneDeviceDriver deviceDriver = new PhoneDeviceDriver();

            // New GUIDs are drawn until one is not already used as a driver id.
            do
            {
                deviceDriver.PhoneDeviceDriverID = Guid.NewGuid().ToString();
            }
            while (inDriverOperate.ExistDeviceDriverID(deviceDriver.PhoneDeviceDriverID));
            deviceDriver.PhoneDeviceVersionID = inDeviceVesionID;

            XmlNode node = inNode.SelectSingleNode("vesion");
            deviceDriver.Version = (node == null ? "" : node.InnerText.Trim());

            node = inNode.SelectSingleNode("DownURL");
            deviceDriver.DownURL = (node == null ? "" : node.InnerText.Trim());

            node = inNode.SelectSingleNode("InstallMethod");
            // InstallMethod defaults to 1 when the element is absent. Non-numeric text throws to
            // the caller's catch.
            deviceDriver.InstallMethod = (node == null ? 1 : Convert.ToInt32(node.InnerText.Trim()));

            deviceDriver.SavePath = "";
            return deviceDriver;
        }

        public Phone GetDevicePhoneInfo(XmlNode inNode, BLLPhone inPhoneOperate, string inDriverVesionID)
        {
            if (inNode == null)
            {
                return null;
            }

            Phone phoneObj = new Phone();

            // New GUIDs are drawn until one is not already used as a phone id.
            do
            {
                phoneObj.PhoneID = Guid.NewGuid().ToString();
            }
            while (inPhoneOperate.ExistPhoneID(phoneObj.PhoneID));

            phoneObj.PhoneDeviceDriverID = inDriverVesionID;

            XmlNode node = inNode.SelectSingleNode("brand");
            phoneObj.Brand = (node == null ? "" : node.InnerText.Trim());

            node = inNode.SelectSingleNode("phoneUA");
            phoneObj.PhoneUA = (node == null ? "" : node.InnerText.Trim());

            node = inNode.SelectSingleNode("vendorID");
            phoneObj.VendorID = (node == null ? "" : node.InnerText.Trim());

            node = inNode.SelectSingleNode("productID");
            phoneObj.ProductID = (node == null ? "" : node.InnerText.Trim());

            node = inNode.SelectSingleNode("manufacturer");
            phoneObj.Manufacturer = (node == null ? "" : node.InnerText.Trim());

            node = inNode.SelectSingleNode("product");
            phoneObj.Product = (node == null ? "" : node.InnerText.Trim());
            return phoneObj;
        }

        public OuterSkinOfPhoneScreen GetDeviceSkinInfo(XmlNode inNode)
        {
            if (inNode == null)
            {
                return null;
            }

            XmlNode node = inNode.SelectSingleNode("skindownurl");
            string urlPath = (node == null ? "" : node.InnerText.Trim());

            node = inNode.SelectSingleNode("skinwidth");
            // Each missing numeric element defaults to -1. The element names "xpiont" and "ypiont"
            // are read as written.
            float skinwidth = (node == null ? -1 : Convert.ToSingle(node.InnerText.Trim()));

            node = inNode.SelectSingleNode("skinheight");
            float skinheight = (node == null ? -1 : Convert.ToSingle(node.InnerText.Trim()));

            node = inNode.SelectSingleNode("screenwidth");
            float screenwidth = (node == null ? -1 : Convert.ToSingle(node.InnerText.Trim()));

            node = inNode.SelectSingleNode("screenheight");
            float screenheight = (node == null ? -1 : Convert.ToSingle(node.InnerText.Trim()));

            node = inNode.SelectSingleNode("xpiont");
            int xpiont = (node == null ? -1 : Convert.ToInt32(node.InnerText.Trim()));

            node = inNode.SelectSingleNode("ypiont");
            int ypiont = (node == null ? -1 : Convert.ToInt32(node.InnerText.Trim()));
            // The second constructor argument is passed as an empty string.
            OuterSkinOfPhoneScreen outerskin = new OuterSkinOfPhoneScreen(urlPath, "", skinwidth, skinheight, screenwidth, screenheight, xpiont, ypiont);
            return outerskin;
        }



        #region 用于安装驱动相关方法
        /// <summary>
        /// 下载完后及时安装并且执行
        /// </summary>
        /// <param name="file">压缩包路径</param>
        /// <param name="pid">PID</param>
        /// <param name="vid">VID</param>
        /// <returns></returns>
        public static bool SetupDevice(string file, string pid, string vid, ref string errorMsg, out List<string> execList)
        {
            // The file extension, compared case-insensitively, decides the path: .zip is extracted
            // and installed, .exe or .msi is run, and any other type returns false.
            string ex = Path.GetExtension(file);
            execList = null;

            if (ex.ToLower().Trim() == ".zip")
            {
                errorMsg = CommonFun.ExtractAndInstall(file, pid, vid, out execList);

                // Success only when the returned message is exactly "成功". Any other text stays in
                // errorMsg and the method returns false.
                if (errorMsg.Equals("成功"))
                {
                    return true;
                }
            }
            else if (ex.ToLower().Trim() == ".exe" || ex.ToLower().Trim() == ".msi")
            {
                // execList holds only the file name without its extension. True is returned once
                // RunExec has been called, without checking its outcome.
                execList = new List<string>();
                string fileName = System.IO.Path.GetFileNameWithoutExtension(file);
                execList.Add(fileName);
                CommonFun.RunExec(file);
                return true;
            }
            return false;
        }

        /// <summary>
        /// 判断该版本号是否已存在
        /// </summary>
        /// <param name="version">版本号</param>
        /// <returns>返回true表示已存在</returns>
        public static bool ExistVersion(string version)
        {
            CalrobexDAL.DownLoad.DALPhoneDeviceVesion dalDeviceVersion = new CalrobexDAL.DownLoad.DALPhoneDeviceVesion();

            // True whenever the DAL returns a record for this version.
            PhoneDeviceVesion deviceVersion = dalDeviceVersion.ExistVersion(version);
            if (deviceVersion == null)
                return false;
            return true;
        }
        #endregion
    }
}
