/*
 * Checks a server for phone-driver updates, then downloads and installs them on a background
 * thread. CheckDriverHasUpdate requests the update XML, stores it through
 * BLLPhoneDeviceUpdateHelper when its version is not yet known, then reads undownloaded drivers
 * from the database; the list overload converts those rows into PhoneDeviceDriver objects.
 * BeginDownLoad stores the list, callbacks and main path in fields that DownLoadList and
 * ProgressChangedHandler read on the worker thread. Each driver is downloaded, optionally
 * installed, marked done in the database and reported through x_DataReceive, and
 * x_FinishDataReceive receives the overall result. CancelHttp fires CloseHttp, which every
 * HttpDownLoad receives, and aborts the worker.
 */
using System;
using System.Collections.Generic;
using System.Text;
using System.Threading;

using System.Data;


using Communication;
using SymeVel.DownLoad;
using Common;
using Common.Log.Logger;
using Common.DownloadClasses;
using Common.IO;
using Common.Enum;
using Entity;
using ErrorNoteStruct = Entity.ErrorNoteStruct;
namespace SymeVel
{
    /// <summary>
    /// 电话设备驱动更新管理类
    /// </summary>
    public class DriverUpdateManager : IDriverUpdateManager
    {
        private string m_DriverXmlName;

        private DownDriverProgressChanaged x_DataReceive;
        private DownDriverCompleted x_FinishDataReceive;
        private Thread m_StartDwonLoad;
        private string m_MainPath;
        private List<PhoneDeviceDriver> m_DownLoadList;
        /// <summary>
        /// 1-based position of the driver being processed, shared with ProgressChangedHandler so
        /// its progress reports carry the same index.
        /// </summary>
        private int m_DownIndex;
        public DriverUpdateManager()
        {
            m_DriverXmlName = @"\UpdateXML.xml";
        }

        /// <summary>
        /// 检查更新 将服务器返回的驱动更新XML 读取，并存储数据， 检查是否有更新并返回是否有更新
        /// </summary>
        /// <returns></returns>
        public bool CheckDriverHasUpdate( out DataSet UpdateList)
        {
            UpdateList = null;
            // KeyWord is the current time as text, Base64-encoded from its Encoding.Default bytes,
            // followed by the literal "$phonedevice".
            string url = string.Format("{0}?KeyWord={1}$phonedevice", Config.GetObj.DriverUpdateUrl, Convert.ToBase64String(System.Text.Encoding.Default.GetBytes(DateTime.Now.ToString())));

            string responseString = "";
            string errStr = "";
            // A failed request is only logged; responseString stays empty, so the XML step is
            // skipped but the database is still queried.
            if (!HttpHelper.GetResponse(url, ref responseString,ref errStr))
            {
                Common.Log.Logger.LogManager.WriteLog(1503,
                    ErrorNoteStruct.ErrorSource.BLL, "DowmLoadClasses+DriverUpdateManager.cs",errStr);  
            }
            try
            {
                if (responseString.IndexOf("<HttpResponse>") >= 0)
                {
                    string strLow = responseString.ToLower();
                    // The version is cut from a lowercased copy, so tag case does not matter; 8 is
                    // the length of "<vesion>". For " <Vesion> 2.1 </Vesion>" the result is "2.1".
                    // A missing tag makes Substring throw, which is logged below and leaves
                    // UpdateList null.
                    int vIndex = strLow.IndexOf("<vesion>") + 8;
                    int vLength = strLow.IndexOf("</vesion>") - vIndex;
                    string ves = strLow.Substring(vIndex, vLength).Trim();
                    // Only unseen versions are parsed and stored, so repeated checks do not import
                    // the same XML again.
                    bool Exist = BLLPhoneDeviceUpdateHelper.ExistVersion(ves);
                    if (!Exist)
                    {
                        //----------XML转换成对象--------
                        BLLPhoneDeviceUpdateHelper updateXml = new BLLPhoneDeviceUpdateHelper(responseString, false);
                        updateXml.ReadPhoneDeviceUpdateXML();
                    }
                }

                // The undownloaded drivers come from the database whether or not the server
                // replied.
                BLLPhoneDeviceDriver DriverHelper = new BLLPhoneDeviceDriver();
                //----------从数据库查询驱动--------
                UpdateList =DriverHelper.GetUnDownLoadDevices(); 
            }
            catch (Exception ex)
            {
                Common.Log.Logger.LogManager.WriteLog(1505, ErrorNoteStruct.ErrorSource.BLL,
                       "DownloadClasses+DriverUpdateManager.cs" , ex.Message);
                
            }
            //----------返回是否有更新--------
            return !(UpdateList == null);
        }


        /// <summary>
        /// 检查更新 将服务器返回的驱动更新XML 读取，并存储数据， 检查是否有更新并返回是否有更新，
        /// 列表是完整列表 区别于上一个方法
        /// </summary>
        /// <param name="PhoneDriverUpdateList"></param>
        /// <returns></returns>
        public bool CheckDriverHasUpdate(out List<PhoneDeviceDriver> PhoneDriverUpdateList)
        {
            PhoneDriverUpdateList = new List<PhoneDeviceDriver>();
            DataSet ds;
            if (CheckDriverHasUpdate(out ds))
            {
                try
                {
                    PhoneDeviceDriver temp;
                    // Only the first table is read; a row that fails to convert stops the loop and
                    // is logged, the drivers already added are kept, and true is still returned.
                    foreach (DataRow row in ds.Tables[0].Rows)
                    {
                        temp = new PhoneDeviceDriver();
                        temp.PhoneDeviceDriverID = row["PhoneDeviceDriverID"].ToString();
                        temp.DownURL = row["DownURL"].ToString();
                        temp.InstallMethod = Convert.ToInt32( row["InstallMethod"]);
                        temp.SavePath = row["SavePath"].ToString();
                        temp.Version = row["Vesion"].ToString();
                        temp.DownLoadStatus = 0;
                        PhoneDriverUpdateList.Add(temp);
                    }
                }catch(Exception e){
                    Common.Log.Logger.LogManager.WriteLog(1506,
                     ErrorNoteStruct.ErrorSource.BLL, "DownloadClasses+DriverUpdateManager.cs", e.Message);  
                }
                return true ;
            }
            return false;
        }

        public bool CheckDriverHasUpdate()
        {
            DataSet ds;
            return CheckDriverHasUpdate(out ds);
        }
        /// <summary>
        /// Multicast delegate handed to each HttpDownLoad through SetClose, so CancelHttp reaches
        /// the running request.
        /// </summary>
        private CloseHttpRequest m_CloseHttp;
        public event CloseHttpRequest CloseHttp
        {
            add
            {
                m_CloseHttp += value;
            }
            remove
            {
                m_CloseHttp -= value;
            }
        }

        public void CancelHttp()
        {
            // Handlers run synchronously first to close the open request, then the worker is
            // aborted and the field cleared.
            if (m_CloseHttp != null)
            {
                m_CloseHttp();
            }
            if (m_StartDwonLoad != null)
            {
                if (m_StartDwonLoad.IsAlive)
                {
                    m_StartDwonLoad.Abort();
                }
                m_StartDwonLoad = null;
            }
        }            


        /// <summary>
        /// 开始下载，传入要下载的列表，主目录， 下载进度委托， 以及下载完成
        /// </summary>
        /// <param name="downLoadList"></param>
        /// <param name="mainPath"></param>
        /// <param name="dataReceive"></param>
        /// <param name="finishDataReceive"></param>
        public void BeginDownLoad(List<PhoneDeviceDriver> downLoadList, String mainPath, DownDriverProgressChanaged dataReceive, DownDriverCompleted finishDataReceive)
        {
            // These fields are read by the worker thread, so they are assigned before Start.
            x_DataReceive = dataReceive;
            x_FinishDataReceive = finishDataReceive;
            m_MainPath = mainPath;
            m_DownLoadList = downLoadList;
            m_DownIndex = 0;
            m_StartDwonLoad = new Thread(new ParameterizedThreadStart(DownLoadList));
            m_StartDwonLoad.IsBackground = true;
            m_StartDwonLoad.Start();
        }
        private void DownLoadList(object obj)
        {
            // A null list ends the run at once and reports success.
            if (m_DownLoadList == null)
            {
                if (x_FinishDataReceive != null)
                {
                    x_FinishDataReceive(true);
                }
                return;
            }
            BLLPhoneDeviceDriver driverHelper = new BLLPhoneDeviceDriver();
            bool RetValue = true;
            for (int i = 0; i < m_DownLoadList.Count; i++)
            {
                try
                {
                    m_DownIndex = i + 1;

                    //---获取当前进度条顺序---
                    PhoneDeviceDriver temp = m_DownLoadList[i];
                    // Drivers already marked 1 are skipped, so running the same list again retries
                    // only the unfinished ones; m_DownIndex still advances for them.
                    if (temp.DownLoadStatus == 1)
                    {
                        continue;
                    }
                    // An empty SavePath is replaced by the configured default and saved to the
                    // database before the download.
                    if (string.IsNullOrEmpty(temp.SavePath))
                    {
                        temp.SavePath = Config.GetObj.DriverSavePath;
                        driverHelper.UpdatePhoneDeviceDriverSavePath(temp.PhoneDeviceDriverID, temp.SavePath);
                    }
                    // The file name is the text after the last '/', e.g. ".../drivers/a.zip" gives
                    // "a.zip"; the target folder is mainPath\SavePath, and the final path uses
                    // Http.FileName as reported after the download.
                    string fileName = temp.DownURL.Substring(temp.DownURL.LastIndexOf('/') + 1);
                    String path = string.Format("{0}\\{1}", m_MainPath, temp.SavePath);
                    HttpDownLoad Http = new HttpDownLoad(temp.DownURL, path, fileName);
                    Http.ProgressChangedWork = ProgressChangedHandler;
                    Http.SetClose(m_CloseHttp);
                    Http.DownloadFile();
                    fileName = Http.FileName;
                    path = string.Format("{0}\\{1}",path,fileName);
                    // ------下载完成
                      if (x_DataReceive != null)
                      {
                          // Each driver gets a 100 Dowlaod report, then Instal or InstalFail; one
                          // failure sets RetValue false but the loop goes on.
                          x_DataReceive(m_DownLoadList.Count, m_DownIndex, 100, DownStatus.Dowlaod);
                    }
                    if (!FinishDownLoadInstall(temp, path, driverHelper))
                    {
                        RetValue = false;
                        if (x_DataReceive != null)
                        {
                            x_DataReceive(m_DownLoadList.Count, m_DownIndex, 100, DownStatus.InstalFail);
                        }
                    }
                    else
                    {
                        if (x_DataReceive != null)
                        {
                            x_DataReceive(m_DownLoadList.Count, m_DownIndex, 100, DownStatus.Instal);
                        }
                    }
                    m_DownLoadList[i] = temp;
                }
                catch (Exception e)
                {
                    // An exception reports DownFail for this index, marks the run failed, and
                    // moves on to the next driver.
                    Common.Log.Logger.LogManager.WriteLog(1500,
                          ErrorNoteStruct.ErrorSource.BLL, "DownloadClasses+DriverUpdateManager.cs", e.Message);
                    if (x_DataReceive != null)
                    {
                        x_DataReceive(m_DownLoadList.Count, m_DownIndex, 100, DownStatus.DownFail);
                    }
                    RetValue = false;
                }
            }
            //当全部完成时，通知外部安装完成
            if (x_FinishDataReceive != null)
            {
                x_FinishDataReceive(RetValue);
            }
        }

        /// <summary>
        /// 完成各个驱动的安装
        /// </summary>
        /// <param name="inDriverInfo">驱动实体信息</param>
        /// <param name="filePath">下载文件路径</param>
        /// <param name="inDriverHelper">驱动辅助类</param>
        /// <returns></returns>
        private bool FinishDownLoadInstall(PhoneDeviceDriver inDriverInfo, String filePath, BLLPhoneDeviceDriver inDriverHelper)
        {
            try
            {
                //---为0时执行安装程序，否则直接更新状态---
                if (inDriverInfo.InstallMethod == 0)
                {
                    String ErrStr = "";
                    List<string> strInstallFiles;
                    if (BLLPhoneDeviceUpdateHelper.SetupDevice(filePath, "", "", ref ErrStr, out strInstallFiles))
                    {
                        while (Utilitier.GetProcessExist(strInstallFiles))
                        {
                            System.Threading.Thread.Sleep(2000);
                            continue;
                        }

                        // The in-memory status changes only after the database update succeeds; a
                        // failed update returns false.
                        if (inDriverHelper.UpdatePhoneDeviceDriverStatus(inDriverInfo.PhoneDeviceDriverID, 1))
                        {
                            inDriverInfo.DownLoadStatus = 1;
                            return true;
                        }
                    }
                    else
                    {
                        Common.Log.Logger.LogManager.WriteLog(1501,
                           ErrorNoteStruct.ErrorSource.BLL, "DownloadClasses+DriverUpdateManager.cs", ErrStr);  
                    }

                }
                else
                {
                    if (inDriverHelper.UpdatePhoneDeviceDriverStatus(inDriverInfo.PhoneDeviceDriverID, 1))
                    {
                        inDriverInfo.DownLoadStatus = 1;
                        return true;
                    }
                }
                return false;
            }
            catch (Exception e)
            {
                Common.Log.Logger.LogManager.WriteLog(1501,
                     ErrorNoteStruct.ErrorSource.BLL, "DownloadClasses+DriverUpdateManager.cs", e.Message);  
                return false;
            }
        }

        /// <summary>
        /// Download progress for the current driver, tagged with the list size and 1-based index.
        /// </summary>
        private void ProgressChangedHandler(int process)
        {
            if (x_DataReceive != null)
            {
                x_DataReceive(m_DownLoadList.Count, m_DownIndex, process, DownStatus.Downloading);
            }
        }
    }
}
