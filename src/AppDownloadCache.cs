/*
 * Keeps a background download queue that caches app packages locally, along with a list of app ids
 * being installed and a list of force-pushed apps waiting for their download to finish. Several
 * producers (GetNeedCacheAppListToUpdateList, YunGuanCacheApps, GetCalroBexNeedCacheApps and
 * GetNowAppHasData) build UpdateApp entries and pass them to AddUpdateAppInToDownLoadQueue, which
 * wakes the worker thread that StartDownLoad starts. RunDownLoad takes the first queued entry not
 * flagged for install, downloads it into Config.GetObj.AppLib and records it with CacheAppMgr. It
 * then raises DownLoadAppCompleted for a matching pending force-push entry.
 * SetDownLoadAppListToInstall and SetInstallAppToDownLoad toggle that install flag, which holds an
 * entry back from the worker while its app id is in the installing list, and each shared
 * collection has its own lock object.
 */
using System;
using System.Collections.Generic;
using System.Threading;
using Entity.WelCome;
using Common.Log;
using System.IO;
using Entity;
using Common;
using CalrobexDAL;
using Logger = Common.Log.Logger;
using ErrorNoteStruct = Entity.ErrorNoteStruct;
using DownloadClasses = Common.DownloadClasses;

namespace SymeVel
{
    public class AppDownloadCache
    {
        /// <summary>
        /// 当前应用下载缓存完毕后触发
        /// </summary>
        public event DownLoadCacheAppCompleted DownLoadAppCompleted;

        /// <summary>
        /// Pending download entries. The worker removes an entry when it starts downloading it, and
        /// an entry with BInstallApp set stays in place until the flag is cleared.
        /// </summary>
        private List<UpdateApp> m_UpdateAppList;            //每次更新的队列缓存
        /// <summary>
        /// App ids marked as being installed. AddUpdateAppInToDownLoadQueue copies membership in
        /// this list into the BInstallApp flag of each new entry.
        /// </summary>
        private List<string> m_InstallAppIdList;            //每次安装的应用Id列表
        /// <summary>
        /// Force-push or simulated-UI entries waiting for their download result. They are compared
        /// with InstallApp.Equals, so two entries match when appId, downloadUrl and install source
        /// are all equal.
        /// </summary>
        private List<InstallApp> m_ForepushNotInstallList;          //每次强推保存应用列表
        /// <summary>
        /// Auto-reset event. The worker waits on it when it finds nothing to download, and each
        /// enqueue sets it, so one Set releases one wait.
        /// </summary>
        private AutoResetEvent m_ResetEvent;                //线程等待对象
        private Thread m_DownLoadThread;                    //更新线程
        private object m_UpdateListLock;                    //更新队列锁
        private object m_UpdateNowDownLock;                 //正在下载的锁
        private object m_UpdateInstallAppListLock;          //安装队列锁
        private object m_UpdateForeoushAppDetailLock;       //强推列表队列锁
        /// <summary>
        /// Read by the worker at the top of each pass and after each download. StopDownLoad clears
        /// it and StartDownLoad sets it.
        /// </summary>
        private bool m_Run;                                 //更新线程运行状态
        /// <summary>
        /// The entry the worker has taken off the queue, or null when the worker is idle.
        /// GetInstallAppIsDownLoad reads it under m_UpdateNowDownLock so the same app is not queued
        /// again while it downloads.
        /// </summary>
        private UpdateApp m_NowDownLoadApp;                 //当前正在下载的应用
        /// <summary>
        /// Invoked by StopDownLoad to cancel transfers, and also handed to each HttpDownLoad
        /// through SetClose.
        /// </summary>
        public event CloseHttpRequest CloseHttp;            //取消下载

        /// <summary>
        /// 构造函数
        /// </summary>
        public AppDownloadCache()
        {
            this.m_UpdateAppList = new List<UpdateApp>();
            this.m_InstallAppIdList = new List<string>();
            this.m_ForepushNotInstallList = new List<InstallApp>();
            // Starts unsignalled, so the worker blocks on its first empty pass until something is
            // enqueued.
            this.m_ResetEvent = new AutoResetEvent(false);
            this.m_Run = true;
            this.m_UpdateListLock = new object();
            this.m_UpdateNowDownLock = new object();
            this.m_UpdateInstallAppListLock = new object();
            this.m_UpdateForeoushAppDetailLock = new object();
            this.m_NowDownLoadApp = null;
        }

        /// <summary>
        /// 添加强推或模拟UI资源到未下载队列
        /// </summary>
        /// <param name="inAppDetail">应用首页应用显示详情</param>
        public void AddNotDownLoadAppToList(InstallAppInfo inAppDetail, Entity.DownLoadNote.InstallSource installSource)
        {
            if (this.m_ForepushNotInstallList == null)
            {
                return;
            }
            lock (this.m_UpdateForeoushAppDetailLock)
            {
                InstallApp inModel = new InstallApp();
                inModel.downDetail = inAppDetail;
                inModel.installSource = installSource;

                // Duplicates are skipped, using the appId, downloadUrl and install source equality
                // of InstallApp.
                if (!this.m_ForepushNotInstallList.Contains(inModel))
                {
                    this.m_ForepushNotInstallList.Add(inModel);
                }
            }
        }

        /// <summary>
        /// 标记强推应用已安装并从列表中删除
        /// </summary>
        /// <param name="inAppDetail">应用首页应用显示详情</param>
        public void RemoveNotDownLoadApp(InstallAppInfo inAppDetail, Entity.DownLoadNote.InstallSource installSource)
        {
            if (this.m_ForepushNotInstallList == null)
            {
                return;
            }
            lock (this.m_UpdateForeoushAppDetailLock)
            {
                InstallApp inModel = new InstallApp();
                inModel.downDetail = inAppDetail;
                inModel.installSource = installSource;
                // A new InstallApp is built only for comparison, so the entry removed is the one
                // with the same appId, downloadUrl and source.
                if (this.m_ForepushNotInstallList.Contains(inModel))
                {
                    this.m_ForepushNotInstallList.Remove(inModel);
                }
            }
        }

        /// <summary>
        /// 根据应用Id获取强推应用详细信息
        /// </summary>
        /// <param name="inAppId">应用Id</param>
        public InstallApp GetNotInatallAppByAppId(string inAppId)
        {
            if (this.m_ForepushNotInstallList == null)
            {
                return null;
            }
            lock (this.m_UpdateForeoushAppDetailLock)
            {
                foreach (InstallApp item in this.m_ForepushNotInstallList)
                {
                    // The numeric appId is turned into a string so it can be compared with the
                    // string ids used by the download queue.
                    string appId = item.downDetail.appId.ToString();
                    if (!string.IsNullOrEmpty(appId) && appId == inAppId)
                    {
                        // Returning straight after Remove means enumeration never continues over
                        // the changed list. Each pending entry is handed out once and then leaves
                        // the list.
                        this.m_ForepushNotInstallList.Remove(item);
                        return item;
                    }
                }
            }
            return null;
        }

        /// <summary>
        /// 清空应用强推未安装列表
        /// </summary>
        public void CleanNotInstallList()
        {
            if (this.m_ForepushNotInstallList == null)
            {
                return;
            }
            lock (this.m_UpdateForeoushAppDetailLock)
            {
                this.m_ForepushNotInstallList.Clear();
            }
        }
        /// <summary>
        /// 清空正在安装中应用列表
        /// </summary>
        public void CleanInstallingAppList()
        {
            if (this.m_InstallAppIdList == null)
            {
                return;
            }
            // Ids are copied under the lock and the lock is released before the loop, because
            // SetInstallAppToDownLoad takes the same lock and removes ids from this list.
            string[] InstallAppId;
            lock (this.m_UpdateInstallAppListLock)
            {
                InstallAppId = this.m_InstallAppIdList.ToArray();
            }
            foreach (string appId in InstallAppId)
            {
                this.SetInstallAppToDownLoad(appId);
            }
        }

        /// <summary>
        /// 根据用户ID是否可以获得需要缓存的应用列表,并添加到更新队列
        /// </summary>
        /// <param name="inUserId">用户ID</param>
        public void GetNeedCacheAppListToUpdateList(string inUserId)
        {
            // Uses the cloud-management app list when login info exists and YunGuanAppsHelper
            // returns one. Otherwise it falls back to the user-id based HTTP list.
            if(SystemInfo.LoginAttributeInfo!=null)
            {
                YunGuanApps yunguanApps = YunGuanAppsHelper.GetYunGuanApps(SystemInfo.LoginAttributeInfo);
                if(yunguanApps==null)
                {
                    GetCalroBexNeedCacheApps(inUserId);
                    return;
                }
                else
                {
                    this.YunGuanCacheApps(yunguanApps.Apps);
                    return;
                }
            }
            else
            {
               GetCalroBexNeedCacheApps(inUserId);
            }
        }

        /// <summary>
        /// 根据云管强制应该静默应用获得需要缓存应用，并添加到更新队列
        /// </summary>
        /// <param name="YunGuanList">云管应用</param>
        public void YunGuanCacheApps(List<ForcePushOrSilenceApp> YunGuanList)
        {
            if (YunGuanList == null)
            {
                return;
            }
            foreach (ForcePushOrSilenceApp app in YunGuanList)
            {
                // With no cache record, the app is queued with BUpdateDataBase false, so the
                // worker saves a new record instead of updating one.
                var cacheModel = CacheAppMgr.GetApp(app.appId.ToString());
                if (cacheModel != null)
                {
                    //判断是否存在缓存文件
                    string appPath = string.Format("{0}\\{1}_{2}", Config.GetObj.AppLib, cacheModel.AppId, cacheModel.ApkName);
                    // Re-downloads when the cached file "<AppLib>\<AppId>_<ApkName>" is missing or
                    // Utilitier.GetNeedUpdateApp reports a different version. For example, AppLib
                    // "C:\lib", AppId "12" and ApkName "abc.apk" give "C:\lib\12_abc.apk".
                    // BUpdateDataBase true makes the worker update the existing record.
                    if (!File.Exists(appPath) || Utilitier.GetNeedUpdateApp(cacheModel, app.packageName, app.versionName, app.versionCode))
                    {
                        UpdateApp uptemp = new UpdateApp();
                        uptemp.BInstallApp = false;
                        uptemp.AppInfo = app.ConvertAppRefresh();
                        uptemp.BUpdateDataBase = true;
                        this.AddUpdateAppInToDownLoadQueue(uptemp);
                    }
                }
                else
                {
                    UpdateApp uptemp = new UpdateApp();
                    uptemp.BInstallApp = false;
                    uptemp.AppInfo = app.ConvertAppRefresh();
                    uptemp.BUpdateDataBase = false;
                    this.AddUpdateAppInToDownLoadQueue(uptemp);
                }
            }
        }

        /// <summary>
        /// 天翼应用，根据用户ID是否可以获得需要缓存的应用列表，并添加到更新队列
        /// </summary>
        /// <param name="inUserId"></param>
        public void GetCalroBexNeedCacheApps(string inUserId)
        {
            // An empty user id fetches nothing.
            if (string.IsNullOrEmpty(inUserId))
            {
                return ;
            }
            // The user id is appended as a query string. For example, user "42" gives
            // "<AutoRefreshApp>?userid=42".
            string URL = string.Format("{0}?userid={1}", Common.Config.GetObj.AutoRefreshApp, inUserId);
            string response = "";
            string errormsg = "";
            // An HTTP failure logs errormsg. A parse or per-item exception is logged, and items
            // queued before it stay queued.
            if (HttpHelper.GetResponse(URL, ref response, ref errormsg))
            {
                try
                {
                    // The response is read as a JSON array of AppRefreshStruct. A null result
                    // queues nothing.
                    var lists = Newtonsoft.Json.JsonConvert.DeserializeObject<List<AppRefreshStruct>>(response);
                    if (lists != null)
                    {
                        foreach (AppRefreshStruct inDetail in lists)
                        {
                            // Same decision as YunGuanCacheApps: no record means queue a new save,
                            // and a missing file or a changed version means queue a record update.
                            var cacheModel=CacheAppMgr.GetApp(inDetail.AppId);
                            if (cacheModel != null)
                            {
                                //判断是否存在缓存文件
                                string appPath = string.Format("{0}\\{1}_{2}", Config.GetObj.AppLib, cacheModel.AppId, cacheModel.ApkName);
                                if (!File.Exists(appPath) ||Utilitier.GetNeedUpdateApp(cacheModel,inDetail.packageName,inDetail.versionName,inDetail.versionCode))
                                {
                                    UpdateApp uptemp = new UpdateApp();
                                    uptemp.BInstallApp = false;
                                    uptemp.AppInfo = inDetail;
                                    uptemp.BUpdateDataBase = true;
                                    this.AddUpdateAppInToDownLoadQueue(uptemp);
                                }
                            }
                            else
                            {
                                UpdateApp uptemp = new UpdateApp();
                                uptemp.BInstallApp = false;
                                uptemp.AppInfo = inDetail;
                                uptemp.BUpdateDataBase = false;
                                this.AddUpdateAppInToDownLoadQueue(uptemp);
                            }
                        }

                    }
                }
                catch (Exception ex)
                {
                    Logger.LogManager.WriteLog(1706, ErrorNoteStruct.ErrorSource.Client, "SymeVel+DownLoad+AppDownloadCache.cs", string.Format("{0}:{1}", ex.Message, ex.StackTrace));
                }
            }
            else
            {
                Logger.LogManager.WriteLog(1707, ErrorNoteStruct.ErrorSource.Client, "SymeVel+DownLoad+AppDownloadCache.cs", errormsg);
            }
           
        }

        /// <summary>
        /// 检查当前应用在缓存中是否存在
        /// </summary>
        /// <param name="appDownloadDetail">应用首页应用显示详情</param>
        /// <returns>True:表示在缓存文件中存在，False:表示在缓存文件中不存在</returns>
        public bool GetNowAppHasData(InstallAppInfo appDownloadDetail)
        {
            // A null detail returns false and queues nothing.
            if (appDownloadDetail == null)
            {
                return false;
            }
            string id = appDownloadDetail.appId.ToString();
            CacheAppInfo craccheinfo = CacheAppMgr.GetApp(id);
            //数据库里没有就下载
            if (craccheinfo == null)
            {
                UpdateApp uptemp = new UpdateApp();
                uptemp.AppInfo = appDownloadDetail.ConvertAppRefresh();
                uptemp.BUpdateDataBase = false;
                uptemp.BInstallApp = false;
                this.AddUpdateAppInToDownLoadQueue(uptemp);
                return false;
            }
            else
            {
                string appPath = string.Format("{0}\\{1}_{2}", Config.GetObj.AppLib, craccheinfo.AppId, craccheinfo.ApkName);
                // The record exists but the file is gone, so the app is downloaded again.
                // BUpdateDataBase stays false here, so the worker calls SaveAppInfo.
                if (!File.Exists(appPath))
                {
                    //缓存文件没有
                    UpdateApp uptemp = new UpdateApp();
                    uptemp.AppInfo = appDownloadDetail.ConvertAppRefresh();
                    uptemp.BUpdateDataBase = false;
                    uptemp.BInstallApp = false;
                    this.AddUpdateAppInToDownLoadQueue(uptemp);
                    return false;
                }
            }
            // A file that exists is still reported as unavailable while the worker is downloading
            // the same app.
            if (GetInstallAppIsDownLoad(id))
            {
                return false;
            }
            //此时表示界面应用已经有缓存文件
            this.SetDownLoadAppListToInstall(id);
            return true;
        }

        /// <summary>
        /// 根据应用Id检查应用是否正在下载应用
        /// </summary>
        /// <param name="appId">应用Id</param>
        /// <returns>true:正在下载指定应用正在下载</returns>
        public bool GetInstallAppIsDownLoad(string appId)
        {
            lock (this.m_UpdateNowDownLock)
            {
                // Null means the worker is idle or waiting, so no app counts as downloading.
                if (this.m_NowDownLoadApp == null)
                {
                    return false;
                }
                if (this.m_NowDownLoadApp.AppInfo.AppId.Equals(appId))
                {
                    return true;
                }
            }
            return false;
        }

        /// <summary>
        /// 根据应用Id检查应用是否正在安装
        /// </summary>
        /// <param name="appId">应用Id</param>
        /// <returns>true:正在安装指定应用</returns>
        private bool GetDownLoadAppIsInstall(string appId)
        {
            if (this.m_InstallAppIdList == null)
            {
                return false;
            }
            lock (this.m_UpdateInstallAppListLock)
            {
                return this.m_InstallAppIdList.Contains(appId);
            }
        }

        /// <summary>
        /// 根据明确Id将应用设置为需要安装的应用
        /// </summary>
        /// <param name="appId">应用Id</param>
        public void SetDownLoadAppListToInstall(string appId)
        {
            //设置未安装的应用下载安装位置
            if (this.m_UpdateAppList != null)
            {
                lock (this.m_UpdateListLock)
                {
                    // Only the first queued entry with this app id is flagged.
                    for (int i = 0; i < this.m_UpdateAppList.Count; i++)
                    {
                        UpdateApp tmp = this.m_UpdateAppList[i];
                        if (tmp.AppInfo != null && tmp.AppInfo.AppId.Equals(appId))
                        {
                            tmp.BInstallApp = true;
                            this.m_UpdateAppList[i] = tmp;
                            break;
                        }
                    }
                }
            }
            //添加已安装的应用到正在安装状态中
            if (this.m_InstallAppIdList != null)
            {
                lock (this.m_UpdateInstallAppListLock)
                {
                    // The id is added even if no queued entry matched, so later enqueues of the
                    // app start out flagged for install.
                    if (!this.m_InstallAppIdList.Contains(appId))
                    {
                        this.m_InstallAppIdList.Add(appId);
                    }
                }
            }
        }

        /// <summary>
        /// 设置安装完毕应用到更新缓存队列
        /// </summary>
        /// <param name="appId"></param>
        public void SetInstallAppToDownLoad(string appId)
        {
            //设置未安装的应用下载安装位置
            if (this.m_UpdateAppList != null)
            {
                lock (this.m_UpdateListLock)
                {
                    // The first matching entry has its flag cleared so the worker may take it
                    // again. Nothing wakes the worker here; it picks the entry up on its next
                    // pass.
                    for (int i = 0; i < this.m_UpdateAppList.Count; i++)
                    {
                        UpdateApp tmp = this.m_UpdateAppList[i];
                        if (tmp.AppInfo != null && tmp.AppInfo.AppId.Equals(appId))
                        {
                            tmp.BInstallApp = false;
                            this.m_UpdateAppList[i] = tmp;
                            break;
                        }
                    }
                }
            }
            //从正在安装状态中移除安装完毕的应用
            if (this.m_InstallAppIdList != null)
            {
                lock (this.m_UpdateInstallAppListLock)
                {
                    // The id is removed so that new entries for this app are no longer held back.
                    if (this.m_InstallAppIdList.Contains(appId))
                    {
                        this.m_InstallAppIdList.Remove(appId);
                    }
                }
            }
        }


        /// <summary>
        /// 添加需要更新的应用工程到更新队列
        /// </summary>
        /// <param name="app">应用首页显示应用详情</param>
        public void AddUpdateAppInToDownLoadQueue(UpdateApp app)
        {
            // An entry with no app info is ignored.
            if (app == null || app.AppInfo == null)
            {
                return;
            }
            //如果正在下载中，就不加入下载队列
            if (GetInstallAppIsDownLoad(app.AppInfo.AppId))
            {
                return;
            }
            // The entry inherits the install state, so an app being installed is queued but held
            // back from the worker.
            app.BInstallApp = GetDownLoadAppIsInstall(app.AppInfo.AppId);
            lock (this.m_UpdateListLock)
            {
                //添加入下载队列
                if (!this.m_UpdateAppList.Contains(app))
                {
                    this.m_UpdateAppList.Add(app);
                }
            }
            // Set even when the entry was a duplicate. The worker then just rescans the queue.
            this.m_ResetEvent.Set();
        }

        /// <summary>
        /// 开始应用列表更新
        /// </summary>
        public bool StartDownLoad()
        {
            try
            {
                // The flag is set before the alive check, so a repeated call returns true and
                // reuses the running thread.
                this.m_Run = true;
                if (this.m_DownLoadThread != null && this.m_DownLoadThread.IsAlive)
                {
                    return true;
                }
                this.m_DownLoadThread = new Thread(RunDownLoad);
                // A background thread does not keep the process alive on exit.
                this.m_DownLoadThread.IsBackground = true;
                this.m_DownLoadThread.Start();
                return true;
            }
            catch (Exception ex)
            {
                Logger.LogManager.WriteLog(1708, ErrorNoteStruct.ErrorSource.Client, "SymeVel+DownLoad+AppDownloadCache.cs", string.Format("{0}:{1}", ex.Message, ex.StackTrace));
                return false;
            }
        }

        /// <summary>
        /// 停止应用列表更新
        /// </summary>
        public void StopDownLoad()
        {
            // First the flag is cleared and HTTP transfers are cancelled, then the thread is
            // aborted. The reference is dropped so the next StartDownLoad creates a fresh thread.
            this.m_Run = false;
            if (CloseHttp != null)
            {
                CloseHttp();
            }
            if (this.m_DownLoadThread != null)
            {
                if (this.m_DownLoadThread.IsAlive)
                {
                    this.m_DownLoadThread.Abort();
                }
                this.m_DownLoadThread = null;
            }
        }

        private void RunDownLoad(object obj)
        {
            try
            {
                // Each pass picks an entry, publishes it as current, and then either waits or
                // downloads.
                for (; ; )
                {
                    if (!this.m_Run)
                    {
                        break;
                    }
                    int downLoadIndex = -1;
                    UpdateApp nowdown;
                    lock (this.m_UpdateListLock)
                    {
                        // Takes the first entry whose BInstallApp is false. For example, the queue
                        // [A(install), B, C] yields B, and A stays queued.
                        for (int i = 0; i < this.m_UpdateAppList.Count; i++)
                        {
                            if (!m_UpdateAppList[i].BInstallApp)
                            {
                                downLoadIndex = i;
                                break;
                            }
                        }
                        if (downLoadIndex != -1)
                        {
                            nowdown = m_UpdateAppList[downLoadIndex];
                            this.m_UpdateAppList.RemoveAt(downLoadIndex);
                        }
                        else
                        {
                            nowdown = null;
                        }
                    }
                    // Published under its own lock, and set to null when nothing was picked, so
                    // GetInstallAppIsDownLoad always reflects this pass.
                    lock (this.m_UpdateNowDownLock)
                    {
                        this.m_NowDownLoadApp = nowdown;
                    }
                    if (downLoadIndex == -1)
                    {
                        // Blocks until the next AddUpdateAppInToDownLoadQueue. Entries still
                        // flagged for install are not retried before then.
                        this.m_ResetEvent.WaitOne();
                    }
                    else
                    {
                        bool succ = false;
                        try
                        {
                            // The file saved is "<AppId>_<spelling of appName>.apk" after
                            // Utilitier.Replace. CacheAppInfo.ApkName stores only the
                            // "<spelling>.apk" part.
                            string name = string.Format("{0}.apk", ChineseSpell.GetChineseSpell(nowdown.AppInfo.appName));
                            string appName = string.Format("{0}_{1}", nowdown.AppInfo.AppId, name);
                            appName = Utilitier.Replace(appName);
                            DownloadClasses.HttpDownLoad downhttp = new DownloadClasses.HttpDownLoad(nowdown.AppInfo.downloadUrl, Config.GetObj.AppLib, appName);
                            downhttp.SetClose(CloseHttp);
                            downhttp.DownloadFile();
                            // If a stop happened during the transfer, the loop exits without
                            // recording cache info. The finally block still runs.
                            if(!m_Run)
                            {
                                break;
                            }
                            CacheAppInfo info = new CacheAppInfo();
                            info.ApkName = name;
                            info.AppId = nowdown.AppInfo.AppId;
                            info.AppName = nowdown.AppInfo.appName;
                            info.PackageName = nowdown.AppInfo.packageName;
                            info.VersionCode = nowdown.AppInfo.versionCode;
                            info.VersionName=nowdown.AppInfo.versionName;
                            // BUpdateDataBase, set by the producer, chooses between updating an
                            // existing record and saving a new one.
                            if (nowdown.BUpdateDataBase)
                            {
                                CacheAppMgr.UpDateAppInfo(info);
                            }
                            else
                            {
                                CacheAppMgr.SaveAppInfo(info);
                            }
                            // The current entry is cleared only on success. After an exception it
                            // stays set until the next pass replaces it.
                            lock (this.m_UpdateNowDownLock)
                            {
                                this.m_NowDownLoadApp = null;
                            }
                            succ = true;
                        }
                        catch (Exception ex)
                        {
                            Logger.LogManager.WriteLog(1709, ErrorNoteStruct.ErrorSource.Client, "SymeVel+DownLoad+AppDownloadCache.cs", string.Format("{0}:{1}", ex.Message, ex.StackTrace));
                        }
                        finally
                        {

                            // Runs after both success and failure. A matching pending force-push
                            // entry is taken off its list and reported asynchronously with the
                            // success flag.
                            if (DownLoadAppCompleted != null)
                            {
                                InstallApp inapp = GetNotInatallAppByAppId(nowdown.AppInfo.AppId);
                                if (inapp != null)
                                {
                                    DownLoadAppCompleted.BeginInvoke(succ, inapp.downDetail, inapp.installSource, null, null);
                                }
                            }
                        }
                    }
                }
            }
            catch (Exception)
            {
            }
        }
    }
}
