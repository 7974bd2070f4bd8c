/*
 * Keeps a per-day XML record of which device IMEIs have had their installed-app list uploaded, and
 * runs that upload on a background thread. The upload runs at most once per IMEI per day unless it
 * fails. It also fetches an app blacklist from the server, uninstalls matching packages through
 * adb and reports the results. BeginUpAppAnalyse calls SetXL, which rebuilds the phone list when
 * the stored date is not today and returns true only when the IMEI was newly recorded; only then
 * does StartUpApp gather both app lists and post them with up to five attempts, removing the IMEI
 * again on failure so a later call retries. Uninstall results collect in the static UpList until
 * BlackUpInfo or UpAppInfo sends them and clears it.
 */
using System;
using System.Collections.Generic;
using System.Text;
using System.IO;
using System.Threading;
using System.Xml;
using System.Windows.Forms;
using Communication;
using Common;
using Common.IO;
using Entity;
using CalrobexDAL;
using Newtonsoft.Json;
using System.Web;

namespace SymeVel
{
    /// <summary>
    /// BLLUpAppManager
    /// </summary>
    public class BLLUpAppManager
    {
        /// <summary>
        /// Loaded config document; set to null when the file cannot be parsed.
        /// </summary>
        private XmlDocument m_Document;
        /// <summary>
        /// Document element of the config file; stays null when the file is missing or unreadable,
        /// which makes SetXL, AddOrAnalysePhone and DeleteIMEIPhone return without doing anything.
        /// </summary>
        private XmlNode m_RootNode;
		/// <summary>
		/// Shared instance, built when the type is first used; building it reads the XML file once.
		/// </summary>
		private static BLLUpAppManager m_UpManager = new BLLUpAppManager();
        private string m_XmlPath;
        /// <summary>
        /// Worker that runs StartUpApp; BeginUpAppAnalyse checks it so two uploads never overlap.
        /// </summary>
        private Thread m_Thread;

        public static BLLUpAppManager UpAppManager
        {
            get { return m_UpManager; }
        }

        public BLLUpAppManager()
        {
            // Save calls later write back to this same path under the Config folder of the startup
            // directory.
            m_XmlPath = string.Format("{0}\\Config\\XMLUpAppInfo.xml", Application.StartupPath);
            if (LoadXml(m_XmlPath))
            {
                m_RootNode = m_Document.DocumentElement;
            }
        }

        /// <summary>
        /// 加载XML
        /// </summary>
        /// <param name="path">XML路径</param>
        /// <returns></returns>
        private bool LoadXml(string path)
        {
            // A fresh document is created even when the file does not exist, but false is returned
            // then, so m_RootNode stays null.
            m_Document = new XmlDocument();
            if (File.Exists(path))
            {
                try
                {
                    m_Document.Load(path);
                    return true;
                }
                catch (XmlException ex)
                {
                    // Only XmlException is caught here; other I/O errors propagate out of the
                    // constructor.
                    m_Document = null;
                    Console.WriteLine("加载XML异常:" + ex.Message);
                }
            }
            return false;
        }

        /// <summary>
        /// 设置XML
        /// </summary>
        /// <param name="Imei">Imei</param>
        /// <returns></returns>
        private bool SetXL(string Imei)
        {
            // Without a loaded root there is nothing to record, so false also stops
            // BeginUpAppAnalyse from starting an upload.
            if (m_RootNode==null)
            {
                return false;
            }

            XmlAttribute newAttr = null;
            XmlNode newNode = null;

            bool write = false;
            bool bFlag=false;

            // The date child holds the day the phone list belongs to; a missing element or value
            // attribute is handled like a new day, so the phone list is replaced by this IMEI
            // alone.
            newNode = m_RootNode["date"];
            if (newNode == null)
            {
                newNode = m_Document.CreateElement("date");
                newAttr = m_Document.CreateAttribute("value");
                newAttr.Value = DateTime.Now.ToString("yyyy-MM-dd");
                newNode.Attributes.Append(newAttr);
                m_RootNode.AppendChild(newNode);
                // With Rewrite true the phone list is cleared and this IMEI added, so true is
                // returned; write is forced true because the date node itself changed.
                bFlag = AddOrAnalysePhone(Imei, true, ref write);
                write = true;    
            }
            else
            {
                newAttr = newNode.Attributes["value"];
                if (newAttr == null)
                {
                    newAttr = m_Document.CreateAttribute("value");
                    newAttr.Value = DateTime.Now.ToString("yyyy-MM-dd");
                    newNode.Attributes.Append(newAttr);
                    bFlag = AddOrAnalysePhone(Imei, true, ref write);
                    write = true;    
                }
                else
                {
                    string val = DateTime.Now.ToString("yyyy-MM-dd");
                    // Same day: the IMEI is appended only if absent, so a second call for an IMEI
                    // already uploaded today returns false and no upload starts.
                    if (newAttr.Value.Equals(val))
                    {
                        bFlag = AddOrAnalysePhone(Imei, false, ref write);
                    }
                    else
                    {
                        // A stored date from an earlier day is overwritten with today's, and the
                        // list restarts with this IMEI.
                        newAttr.Value = val;
                        bFlag = AddOrAnalysePhone(Imei, true, ref write);
                        write = true;
                    }
                }
            }
            // The file is written only when a node or attribute was added or changed.
            if (write)
            {
                m_Document.Save(m_XmlPath);
            }
            return bFlag;
        }

        /// <summary>
        /// Returns true only when the IMEI was newly stored; write is only ever set to true here,
        /// never reset, so the caller's earlier value survives.
        /// </summary>
        private bool AddOrAnalysePhone(string Imei, bool Rewrite, ref bool write)
        {
            if (m_RootNode == null)
            {
                return false;
            }

            XmlNode newNode = null;
            XmlNode childNode = null;
            XmlAttribute newAttr = null;

             // A missing phones element is created holding this IMEI regardless of Rewrite.
             newNode = m_RootNode["phones"];
             if (newNode == null)
             {
                 newNode = m_Document.CreateElement("phones");
                 childNode = m_Document.CreateElement("phone");
                 newAttr = m_Document.CreateAttribute("value");
                 newAttr.Value = Imei;
                 childNode.Attributes.Append(newAttr);
                 newNode.AppendChild(childNode);
                 m_RootNode.AppendChild(newNode);
                 write = true;
                 return true;
             }
             if (Rewrite)
             {
                 // RemoveAll drops every phone child (and any attributes on phones) before the
                 // single new entry is added.
                 newNode.RemoveAll();
                 childNode = m_Document.CreateElement("phone");
                 newAttr = m_Document.CreateAttribute("value");
                 newAttr.Value = Imei;
                 childNode.Attributes.Append(newAttr);
                 newNode.AppendChild(childNode);
                 write = true;
                 return true;
             }
             else
             {
                 bool falg = false;
                 // Linear scan with case-sensitive ordinal comparison of each child's value
                 // attribute; children without that attribute are passed over.
                 foreach (XmlNode node in newNode.ChildNodes)
                 {
                     newAttr = node.Attributes["value"];
                     if (newAttr != null && newAttr.Value.Equals(Imei))
                     {
                         falg = true;
                         break;
                     }
                     
                 }
                 if (!falg)
                 {
                     childNode = m_Document.CreateElement("phone");
                     newAttr = m_Document.CreateAttribute("value");
                     newAttr.Value = Imei;
                     childNode.Attributes.Append(newAttr);
                     newNode.AppendChild(childNode);
                     write = true;
                     return true;
                 }
             }
             // Reached only when the IMEI is already listed; the document is left unchanged.
             return false;    
        }

        /// <summary>
        /// 删除XML中Imei对应的记录
        /// </summary>
        /// <param name="imei">imei</param>
        private void DeleteIMEIPhone(string imei)
        {
            if (m_RootNode == null)
            {
                return ;
            }
            XmlNode phones = null;
            XmlNode phone = null;
            phones = m_RootNode["phones"];
            if (phones==null)
            {
                return;
            }
            // Finds the first phone whose value attribute equals the IMEI; the file is saved right
            // away, so the next SetXL today treats the IMEI as new and allows a retry.
            phone = phones.SelectSingleNode("phone[@value='" + imei + "']");
            if (phone!=null)
            {
                phones.RemoveChild(phone);
                m_Document.Save(m_XmlPath);
            }
        }

        /// <summary>
        /// 移动设备应用软件
        /// </summary>
        /// <param name="Imei">Imei</param>
        public void BeginUpAppAnalyse(string Imei)
        {
            // A call arriving while an upload is still running is dropped without recording its
            // IMEI.
            if (m_Thread != null && m_Thread.IsAlive)
            {
                return;
            }

            // The IMEI is recorded before the upload starts; false means it was already recorded
            // today or the XML is unavailable.
            if (!SetXL(Imei))
            {
                return;
            }

            // Background thread so it does not keep the process alive; the IMEI travels as the
            // start argument.
            m_Thread = new Thread(new ParameterizedThreadStart(StartUpApp));
            m_Thread.IsBackground = true;
            m_Thread.Start(Imei);
        }

        /// <summary>
        /// 上传设备应用信息
        /// </summary>
        /// <param name="obj"></param>
        private void StartUpApp(object obj)
        {
            if (obj == null)
            {
                return;
            }
            try
            {
                BLLAdb adb = BLLAdb.GetInstance();
                string errStr = "";
                string data = "";
                // Opens the adb pipe to the current device before the ShortConect queries; the
                // error text it returns is not checked.
                adb.OpenPipe(CurrentDeviceDetailInfo.DeviceNumber, "10328", "5021", out errStr);
                UpAppInfo upInfo = new UpAppInfo();
                upInfo.Imei = obj.ToString();
                upInfo.Item = new List<AppInfo>();
                List<appinfoNamedata> appDatas = null;
                // List 0 then list 1 are fetched, and each number is passed through as the
                // category of its entries so the server can tell them apart.
                appDatas = CurrentDeviceDetailInfo.ShortConect.GetAppListInfo(0);
                if (appDatas != null)
                {
                    upInfo.Item.AddRange(AppInfoListToUpAppInfoList(appDatas, 0));
                }
                appDatas=null;
                appDatas = CurrentDeviceDetailInfo.ShortConect.GetAppListInfo(1);
                if (appDatas != null)
                {
                    upInfo.Item.AddRange(AppInfoListToUpAppInfoList(appDatas, 1));
                }
                // When both lists are empty nothing is sent and the IMEI stays recorded for the
                // day.
                if (upInfo.Item.Count>0)
                {
                    int i = 0;
                    string url = Config.GetObj.UpAppUrl;
                    // Body is the literal "param=" followed by raw JSON, encoded as UTF-8 without
                    // URL encoding.
                    string param = "param=" + JsonConvert.SerializeObject(upInfo);
                    byte[] bArray = Encoding.UTF8.GetBytes(param);
                    // Retries while the request fails or the reply is "0", sleeping one second
                    // each time; i counts failed attempts, so success on the first try leaves 0,
                    // success on the fifth leaves 4, and five failures leave 5.
                    while (i < 5 && (!HttpHelper.GetResponse(url, bArray, ref data, ref errStr) || data.Equals("0")))
                    {
                        Thread.Sleep(1000);
                        i++;
                    }
                    // After five failed attempts the IMEI is removed from the XML so a later call
                    // the same day uploads again.
                    if (i>=5)
                    {
                        DeleteIMEIPhone(obj.ToString());
                    }
                }
            }
            catch (Exception e)
            {
                // Any exception, including the ThreadAbortException raised by CancelUpAndColse,
                // also removes the IMEI so the upload can be repeated.
                DeleteIMEIPhone(obj.ToString());
                Common.Log.Logger.LogManager.WriteLog(Entity.ErrorNoteStruct.ErrorSource.Client, "SymeVel+BLLUpAppManager.cs", string.Format("{0}:{1}", e.Message, e.StackTrace));
            }

        }

        /// <summary>
        /// 取消上传线程
        /// </summary>
        public void CancelUpAndColse()
        {
            if (m_Thread != null)
            {
                if (m_Thread.IsAlive)
                {
                    // Abort raises ThreadAbortException inside StartUpApp, whose catch removes the
                    // IMEI; clearing the field lets BeginUpAppAnalyse start a new worker.
                    m_Thread.Abort();
                }
                m_Thread = null;
            }
        }

        /// <summary>
        /// 将appinfoNamedata 转化为AppInfo 便于转化为Json 
        /// </summary>
        /// <param name="list"></param>
        /// <param name="type">1 为内存数据 0为SD卡数据</param>
        /// <returns></returns>
        public List<AppInfo> AppInfoListToUpAppInfoList(List<appinfoNamedata> list, int type)
        {
            List<AppInfo> upAppInfoList = new List<AppInfo>();
            // Null or empty input yields an empty list, never null, so callers can AddRange the
            // result directly.
            if (list == null || list.Count <= 0)
            {
                return upAppInfoList;
            }
            AppInfo upInfo;
            foreach (appinfoNamedata data in list)
            {
                upInfo =new AppInfo();
                upInfo.name =data.name; 
                upInfo.category= type;
                upInfo.version=data.appVersionName;
                upInfo.size=data.size;
                upAppInfoList.Add(upInfo);
            }
            return upAppInfoList;
        
        }

        /// <summary>
        /// 获取设备是否已经登陆.如果已经登陆得到用户ID
        /// </summary>
        /// <returns></returns>
        public string GetUserID()
        {
            string id = string.Empty;
            try
            {
                // LoginInfo is read as key=value pairs joined by '&'; for example "userid=42&x=y"
                // yields "42" after passing through Utilitier.convertStringToLong and back to
                // text.
                string[] strInfo = SystemInfo.LoginInfo.Split('&');
                if (strInfo.Length != 0)
                {
                    Dictionary<string, string> dic = new Dictionary<string, string>();
                    for (int i = 0; i < strInfo.Length; i++)
                    {
                        string[] strInfo1 = strInfo[i].Split('=');
                        // Pieces without exactly one '=' are skipped; a repeated key makes Add
                        // throw, and the catch below then returns an empty string.
                        if (strInfo1.Length == 2)
                        {
                            dic.Add(strInfo1[0], strInfo1[1]);
                        }
                    }

                    if (dic.ContainsKey("userid"))
                    {
                        id = Utilitier.convertStringToLong(dic["userid"]).ToString();
                    }
                }
            }
            catch
            {
            }
            return id;
        }

        /// <summary>
        /// 获取Json 转化为BlackInfoList
        /// </summary>
        /// <returns></returns>
        public List<AppBlackListInfo> GetBlackList()
        {
            MemoryStream stream = null;
            try
            {
                // The user ID goes into the query as is, and is empty when no login info is
                // available.
                stream = HttpHelper.Download(string.Format("{0}?userId={1}", Config.GetObj.AppBlackListUrl, GetUserID()));
                if (null == stream || stream.Length <= 0)
                {
                    return null;
                }
                // Returns null for an empty or failed download and for unparsable JSON, since
                // every exception is swallowed.
                return JsonConvert.DeserializeObject<List<AppBlackListInfo>>(System.Text.Encoding.UTF8.GetString(stream.ToArray()));
            }
            catch
            {
                return null;
            }
        }

        /// <summary>
        /// 删除设备AppBlack应用
        /// </summary>
        public void DeleteApp()
        {
            try
            {
                bool falg = false;
                List<AppBlackListInfo> listBlackList = GetBlackList();
                if (listBlackList == null)
                    return;
                // A single entry with an empty packageName is treated as nothing to delete, so the
                // method returns before uninstalling or reporting.
                if (listBlackList.Count == 1)
                {
                    foreach (AppBlackListInfo info in listBlackList)
                    {
                        if (string.IsNullOrEmpty(info.packageName))
                        {
                            falg = true;
                            break;
                        }
                    }

                }
                if (falg)
                {
                    return;
                }
                int i = 0;
                foreach (AppBlackListInfo info in listBlackList)
                {
                    // Only entries whose cardType equals EnumAppType.SCANAPP are uninstalled; the
                    // others are counted but skipped.
                    if (info != null && info.cardType == Convert.ToInt32(EnumAppType.SCANAPP))
                    {
                        DeleteApp(info.packageName);
                    }
                    i++;
                }
                // i counts every entry, so it equals Count whenever the loop completes; an
                // exception from DeleteApp jumps to the catch and no report is sent.
                if (i == listBlackList.Count)
                {
                    BlackUpInfo();
                }
            }
            catch
            {
            }
        }
    

        /// <summary>
        /// 删除指定的应用
        /// </summary>
        /// <param name="pagekeName"></param>
        public void DeleteApp(string pagekeName)
        {
            if (string.IsNullOrEmpty(pagekeName))
            {
                return;
            }
            string errStr = "";
            BLLAdb adb = BLLAdb.GetInstance();
            // UpList is static, so results from every instance accumulate here until a report
            // method sends and clears them.
            if (UpList == null)
            {
                UpList = new List<AppBlackUpList>();
            }
            // Only uninstall calls that return true are recorded; the status is "1" when no error
            // text came back and "0" otherwise.
            if (adb.UnInstall(CurrentDeviceDetailInfo.DeviceNumber, pagekeName, out errStr))
            {
                AppBlackUpList appinfo = new AppBlackUpList();
                string status = "0";
                if (string.IsNullOrEmpty(errStr))
                {
                    status = "1";
                }
                appinfo.delStatus = status;
                appinfo.packageName = pagekeName;
                appinfo.phoneFac = CurrentDeviceDetailInfo.PhoneDetailInfo.Brand;
                appinfo.phoneUa = CurrentDeviceDetailInfo.DeviceNumber;
                appinfo.pid = CurrentDeviceDetailInfo.Pid;
                appinfo.vid = CurrentDeviceDetailInfo.Vid;
                appinfo.userId = GetUserID();
                UpList.Add(appinfo);
            }
        }
        /// <summary>
        /// 上传结果到服务器
        /// </summary>
        public void UpAppInfo()
        {
            try
            {
                if (UpList != null)
                {
                    // The whole list is serialized to JSON, URL-encoded as UTF-8 and sent in the
                    // blackList query parameter; the response is ignored.
                    string upApp = System.Web.HttpUtility.UrlEncode(JsonConvert.SerializeObject(UpList), Encoding.UTF8);
                    string responseString = "";
                    string errStr = "";
                    HttpHelper.GetResponse(string.Format("{0}?blackList={1}", Config.GetObj.AppBlackUPListUrl, upApp), ref responseString, ref errStr);
                    // Cleared after the request whatever its result; if serialization throws
                    // first, the list is kept for the next attempt.
                    UpList = null;
                }
            }
            catch
            {
            }
        }
        /// <summary>
        /// 获得手机扫描综合数据
        /// </summary>
        /// <returns>手机综合扫描实体</returns>
        public PhoneScanInfo GetPhoneScanInfo()
        {
            // The download runs outside the try, so its exceptions reach the caller; only the JSON
            // parsing errors are swallowed, giving null.
            MemoryStream stream = HttpHelper.Download(string.Format("{0}?userId={1}&phoneUa={2}", Config.GetObj.PhoneScanUrl, GetUserID(), CurrentDeviceDetailInfo.PhoneDetailInfo.Brand));
            if (null == stream || stream.Length <= 0)
            {
                return null;
            }
            PhoneScanInfo info = null;
            try
            {
                info = JsonConvert.DeserializeObject<PhoneScanInfo>(System.Text.Encoding.UTF8.GetString(stream.ToArray()));
            }
            catch
            {
            }
            return info;
        }
        /// <summary>
        /// 扫描应用列表 第一次扫描
        /// </summary>
        /// <returns></returns>
        public List<ScanAppList> GetScanAppList()
        {
            // Null for an empty download or unparsable JSON.
            MemoryStream stream = HttpHelper.Download(string.Format("{0}?userId={1}", Config.GetObj.PhoneScanAppUrl, GetUserID()));
            if (null == stream || stream.Length <= 0)
            {
                return null;
            }
            List<ScanAppList> info = null;
            try
            {
                info = JsonConvert.DeserializeObject<List<ScanAppList>>(System.Text.Encoding.UTF8.GetString(stream.ToArray()));
            }
            catch
            {
            }
            return info;
        }

        /// <summary>
        /// 扫描应用列表 提交第一步扫描结果
        /// </summary>
        /// <returns></returns>
        public List<ScanAppInfo> GetScanAppInfos()
        {
            MemoryStream stream = HttpHelper.Download(string.Format("{0}?userId={1}", Config.GetObj.PhoneScanAppInfoUrl, GetUserID()));
            if (null == stream || stream.Length <= 0)
            {
                return null;
            }
            // An empty download returns null, but a parse error returns this empty list because
            // the assignment below never completes.
            List<ScanAppInfo> info = new List<ScanAppInfo>();
            try
            {
                info = JsonConvert.DeserializeObject<List<ScanAppInfo>>(System.Text.Encoding.UTF8.GetString(stream.ToArray()));
            }
            catch
            {
            }
            return info;
        }

        /// <summary>
        /// 从服务器端获取特定扫描阶段 的应用列表 
        /// </summary>
        /// <param name="step">扫描阶段 0--全部，1--C,2--D,3--P</param>
        /// <returns></returns>
        public List<AppDownLoadDetail> GetScanAppInfosByStep(string step)
        {
            List<AppDownLoadDetail> list = new List<AppDownLoadDetail>();
            // As in GetScanAppInfos, an empty download gives null while a parse error gives an
            // empty list.
            MemoryStream stream = HttpHelper.Download(string.Format("{0}?userId={1}&scanId={2}", Config.GetObj.PhoneScanStepAppUrl, GetUserID(), step));
            if (null == stream || stream.Length <= 0)
            {
                return null;
            }
            try
            {
                list = JsonConvert.DeserializeObject<List<AppDownLoadDetail>>(System.Text.Encoding.UTF8.GetString(stream.ToArray()));
            }
            catch
            {
            }
            return list;
        }

        /// <summary>
        /// 获取用户安装应用列表
        /// </summary>
        /// <returns></returns>
        public List<appinfoNamedata> GetUserAppInfos()
        {
            BLLAdb adb = BLLAdb.GetInstance();
            //  Adb连接
            string errStr = "";
            // Same adb pipe setup as StartUpApp; only list 0 is returned.
            adb.OpenPipe(CurrentDeviceDetailInfo.DeviceNumber, "10328", "5021", out errStr);

            return CurrentDeviceDetailInfo.ShortConect.GetAppListInfo(0);
        }

        /// <summary>
        /// 获得空间大小
        /// </summary>
        /// <returns></returns>
        public string GetPhoneSize()
        {
            long size =0;
            PhoneInfo info = CurrentDeviceDetailInfo.ShortConect.GetPhoneDetailInfo();
            if (null != info)
            {
                // Free space is total minus used, for example 8000 - 6000 = 2000; zero when no
                // phone info is returned.
                size = info.sd_rom - info.use_sd_rom;
            }
            return Utilitier.GetStorageSize(size);
        }


        /// <summary>
        /// 获取清理界面应用列表
        /// </summary>
        /// <returns></returns>
        public List<CacheAppBlackList> GetCleanAppInfos()
        {
            List<CacheAppBlackList> list = new List<CacheAppBlackList>();
            try
            {
                List<appinfoNamedata> infoList = GetUserAppInfos();
                if (infoList == null || infoList.Count <= 0)
                {
                    // Null when either the installed list or the blacklist is empty; an exception
                    // after matching began returns the rows gathered so far.
                    return null;
                }
                List<AppBlackListInfo> blackList = GetBlackList();
                if (blackList == null || blackList.Count <= 0)
                {
                    return null;
                }
                CacheAppBlackList cache;
                foreach (AppBlackListInfo black in blackList)
                {
                    // For each blacklist entry only the first installed app with the same
                    // packageName is taken, so results follow blacklist order and repeated
                    // blacklist entries give repeated rows.
                    foreach (appinfoNamedata info in infoList)
                    {
                        if (info!=null&& black!=null&&info.packageName == black.packageName)
                        {
                            cache = new CacheAppBlackList();
                            cache.appId = black.appId;
                            cache.AppName = info.name;
                            cache.AppUsageSize = info.size;
                            cache.packageName = info.packageName;
                            list.Add(cache);
                            break;
                        }
                    }
                }
            }
            catch
            {
            }
            return list;
        }

        /// <summary>
        /// 获得手机内存剩余百分比
        /// </summary>
        /// <returns></returns>
        public double RemainingSpacePercentage()
        {
            long size =0;
            PhoneInfo info = CurrentDeviceDetailInfo.ShortConect.GetPhoneDetailInfo();
            if (null != info)
            {
                size =info.sd_rom-info.use_sd_rom;
            }
            // Free fraction rounded to four decimals, then scaled: 2000 / 8000 gives 0.25, hence
            // 25; 1 / 3 gives 0.3333, hence about 33.33. Zero when info is missing or the total is
            // not positive, which avoids dividing by zero.
            return null == info || info.sd_rom <= 0 ? 0 : Math.Round((double)size / (double)info.sd_rom,4)*100;
        }

        /// <summary>
        /// 扫描 -- 自动删除上传
        /// </summary>
        public void BlackUpInfo()
        {
            try
            {
                // Same request as UpAppInfo; DeleteApp() calls this one once its loop completes.
                if (UpList != null)
                {
                    string upApp = System.Web.HttpUtility.UrlEncode(JsonConvert.SerializeObject(UpList), Encoding.UTF8);
                    string responseString="";
                    string errStr="";
                    HttpHelper.GetResponse(string.Format("{0}?blackList={1}", Config.GetObj.AppBlackUPListUrl, upApp), ref responseString, ref errStr);
                    UpList = null;
                }
            }
            catch
            {
            }
        }

        /// <summary>
        /// 扫描 -- 安装扫描应用结果
        /// </summary>
        /// <param name="list"></param>
        public void ScanUpInfo(List<ScanAppInfo> list)
        {
            try
            {
                // Sends the given list to the same blacklist report URL and parameter; UpList is
                // not touched, and every error is swallowed.
                string upApp = System.Web.HttpUtility.UrlEncode(JsonConvert.SerializeObject(list), Encoding.UTF8);
                string responseString = "";
                string errStr = "";
                HttpHelper.GetResponse(string.Format("{0}?blackList={1}", Config.GetObj.AppBlackUPListUrl, upApp), ref responseString, ref errStr);
            }
            catch
            {
            }
        }

        /// <summary>
        /// 查询保存的临停扫描信息
        /// </summary>
        /// <param name="SerialNum"></param>
        /// <param name="Brand"></param>
        /// <param name="Imei"></param>
        /// <returns></returns>
        public ScanPhoneInfo GetScanPhoneInfoByCondition(string SerialNum, string Brand, string Imei)
        {
            // Pass-through to the data layer; none of these wrappers add checks.
            return CalrobexDAL.AppBlackListMar.GetScanPhoneInfoByCondition(SerialNum, Brand, Imei);
        }

        /// <summary>
        /// 扫描阶段 临时保存的扫描app信息
        /// </summary>
        public void ScanExistenceBlackList()
        {
            CalrobexDAL.AppBlackListMar.ScanExistenceBlackList();
        }

        /// <summary>
        ///保存手机扫描信息
        /// </summary>
        /// <returns></returns>
        public bool SaveScanPhoneInfo(ScanPhoneInfo info)
        {
            return CalrobexDAL.AppBlackListMar.SaveScanPhoneInfo(info);
        }
        /// <summary>
        /// 删除扫描应用信息
        /// </summary>
        /// <returns></returns>
        public bool DeletePhoneScanInfo()
        {
            return CalrobexDAL.AppBlackListMar.DeleteScanInfo();
        }

        /// <summary>
        /// Shared by all instances and filled by DeleteApp(string); null means nothing is waiting
        /// to be reported.
        /// </summary>
        public static List<AppBlackUpList> UpList = null;
    }

}
