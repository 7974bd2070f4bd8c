/*
 * Drives one app install request from start to finish. BeginDownLoad picks a path by install
 * source, and each path resolves app metadata and a cached-package record. It then hands the work
 * to a BackWorker whose DoWork delegate ends in FinishDownLoadWork or InstallOfflineAppWork.
 * Normal requests may download first through SurfingHttpWebClient, while force-push and offline
 * requests install a package that is already cached. Status reports go to every callback URL on
 * the thread pool, local notes go to DownLoadExecuteNote, and progress and completion go through
 * the delegates given to the constructor. The metadata and m_bNeed* fields are written by the
 * queue methods and read later during install, so BeginDownLoad must run before any worker starts.
 */
using System;
using Entity;
using Communication;
using System.Windows.Forms;
using Entity.WelCome;
using Common;
using System.Threading;
using CalrobexDAL;
using Entity.ShareMemoryModel;
using System.ComponentModel;
using Common.DownloadClasses;
using Common.Log.Logger;
using System.IO;
using Entity.ErrorNoteStruct;
using Common.Enum;
using System.Net.Sockets;
using System.Net.NetworkInformation;
using System.Runtime.CompilerServices;
using SymeVel.DownLoad;
using Common.EnumAndConsts;

namespace SymeVel
{
    /// <summary>
    /// T is the request payload; the runtime type it must have depends on the install source given
    /// to the constructor, and it is checked only through the as-casts in BeginDownLoad.
    /// </summary>
    public class AppDownLoadManager<T>
    {
        /// <summary>
        /// True when the package must be fetched before install. DownLoadNormalQueue sets it; the
        /// force-push and offline paths force it to false. FinishDownLoadWork reads it to decide
        /// whether a cache record is written.
        /// </summary>
        private bool m_bNeedDownload = true;

        /// <summary>
        /// Only meaningful together with m_bNeedDownload: true when a cache record already exists,
        /// so FinishDownLoadWork updates that record instead of saving a new one.
        /// </summary>
        private bool m_bNeedUpdate = false;

        /// <summary>
        /// Created anew by each queue method before Start; FinishDownLoadWork and
        /// InstallOfflineAppWork read its IsCanceled, so it must be assigned before the worker
        /// runs.
        /// </summary>
        private BackWorker _downLoadWorker = null;
        public BackWorker DownLoadWorker
        {
            set { _downLoadWorker = value; }
            get { return _downLoadWorker; }
        }

        private string m_AppName;
        private string m_AppId;
        private string m_UserId;

        private string m_PackageName;
        private int m_VersionCode;
        private string m_VersionName;

        private string m_SerialNum;
        private string m_Imei;
        private string m_Imis;
        private string m_PhoneDesc;
        private DownLoadNote.InstallSource m_InstallSource;
        private T m_InstallAppData;
        /// <summary>
        /// Every URL here receives each status report; extra parameters are appended with an
        /// ampersand, so each URL is expected to already carry a query string.
        /// </summary>
        public string[] m_CallBackUrlArray;

        /// <summary>
        /// Invoked directly with ProgressChangedEventArgs from the install methods, so it runs on
        /// whatever thread is executing the install work.
        /// </summary>
        public BackWorker.ProgressChangedHandler x_DataReceive;
        /// <summary>
        /// Called by the worker on completion. The force-push and offline paths also call it
        /// directly, with an empty, non-cancelled result, when they find no cached package.
        /// </summary>
        public BackWorker.RunWorkerCompletedEventHandler x_FinishDataReceive;
        /// <summary>
        /// Optional; receives the package path after a failed install so the caller can remove the
        /// file.
        /// </summary>
        private DownErrorDo ErrorDo;
        /// <summary>
        /// Only stores its arguments; nothing runs until BeginDownLoad. The app id, name and
        /// version fields are filled later by whichever queue method BeginDownLoad chooses.
        /// </summary>
        public AppDownLoadManager(T installData, string[] callbackUrlArray, DownLoadNote.InstallSource inSource,
            string pDesc, string imis, string imei, string serialNum, string userId,
            BackWorker.ProgressChangedHandler dataReceive, BackWorker.RunWorkerCompletedEventHandler finishDataReceive, DownErrorDo errorDo)
        {
            m_bNeedDownload = true;

            m_InstallAppData = installData;
            m_CallBackUrlArray = callbackUrlArray;
            m_InstallSource = inSource;
            m_PhoneDesc = pDesc;
            m_Imis = imis;
            m_Imei = imei;
            m_SerialNum = serialNum;
            m_UserId = userId;
            x_DataReceive = dataReceive;
            x_FinishDataReceive = finishDataReceive;
            ErrorDo = errorDo;
        }

        /// <summary>
        /// 开始进入下载队列，并跟踪数据输出
        /// </summary> 
        public void BeginDownLoad()
        {
            // Normal expects T to be AppDownLoadDetail, ForcePlan and ForceTime expect
            // InstallAppInfo, and OfflineOnlyPackage expects a string app id. Any other source
            // does nothing, and so does a Normal payload of the wrong type, because the cast
            // yields null.
            switch (m_InstallSource)
            {
                case DownLoadNote.InstallSource.Normal:
                    DownLoadNormalQueue(m_InstallAppData as AppDownLoadDetail);
                    break;
                case DownLoadNote.InstallSource.ForcePlan:
                    DownLoadForcePushQueue(m_InstallAppData as InstallAppInfo);
                    break;
                case DownLoadNote.InstallSource.ForceTime:
                    DownLoadForcePushQueue(m_InstallAppData as InstallAppInfo);
                    break;
                case DownLoadNote.InstallSource.OfflineOnlyPackage:
                    InstallOfflinePushQueue(m_InstallAppData as string);
                    break;
                default:
                    break;
            }
        }

        /// <summary>
        /// 上报下载和安装状态
        /// </summary>
        /// <param name="status"></param>
        /// <param name="addParams"></param>
        private void UpLoadDownAndInstallStatus(DownLoadStatus status, string addParams)
        {
            // Reporting is queued on the thread pool so network calls do not block the caller.
            // Because queued items can run concurrently, separate reports are not guaranteed to
            // reach the server in the order they were queued.
            ThreadPool.QueueUserWorkItem(new WaitCallback(UpLoad), new object[] { status, addParams });
        }

        private void UpLoad(object obj)
        {
            object[] objArray = obj as object[];
            // Guards against a malformed state object; UpLoadDownAndInstallStatus passes a
            // two-element array.
            if (null == objArray || objArray.Length < 2)
            {
                return;
            }

            DownLoadStatus status = (DownLoadStatus)objArray[0];
            // A null second element means no extra parameters, so each URL is sent unchanged.
            string addParams = "";
            if (null != objArray[1])
            {
                addParams = objArray[1].ToString();
            }

            if (null != m_CallBackUrlArray && m_CallBackUrlArray.Length > 0)
            {
                foreach (string url in m_CallBackUrlArray)
                {
                    if (!string.IsNullOrEmpty(addParams))
                    {
                        // For example, a callback URL ending in ?id=5 with addParams
                        // downTime=0&timeTicks=... is sent as ?id=5&downTime=0&timeTicks=...; the
                        // status goes as its integer value.
                        MsgUpLoad.DownLoadCallBack(url + "&" + addParams, (int)status, m_PhoneDesc, m_Imis, m_Imei);
                    }
                    else
                    {
                        MsgUpLoad.DownLoadCallBack(url, (int)status, m_PhoneDesc, m_Imis, m_Imei);
                    }
                }
            }

        }

        private void DownLoadNormalQueue(AppDownLoadDetail appDownloadDetail)
        {
            // A payload that was not an AppDownLoadDetail arrives here as null and is dropped
            // without any report or completion callback.
            if (null == appDownloadDetail)
            {
                return;
            }

            UpLoadDownAndInstallStatus(DownLoadStatus.StatusStart, null);

            //从回调地址中读取版本名、版本code、包名
            m_AppId = CommonFun.GetParamByUrl(appDownloadDetail.callBackUrl, Config.GetObj.AppId);
            m_AppName = CommonFun.GetParamByUrl(appDownloadDetail.callBackUrl, Config.GetObj.AppName);
            m_PackageName = CommonFun.GetParamByUrl(appDownloadDetail.callBackUrl, Config.GetObj.PackageName);
            //版本号为int类型
            string versionCode = CommonFun.GetParamByUrl(appDownloadDetail.callBackUrl, Config.GetObj.VersionCode);
            // The version code must be an integer. If parsing fails, only a log entry is written
            // and processing continues with whatever m_VersionCode holds after the parse attempt.
            if (!Utilitier.isNumberic(versionCode, out m_VersionCode))
            {
                LogManager.WriteLog(1705, ErrorSource.Client, "DownloadClasses+AppDownLoadManager.cs", "解析服务器返回版本号错误，不为Int形");
            }
            m_VersionName = CommonFun.GetParamByUrl(appDownloadDetail.callBackUrl, Config.GetObj.VersionName);

            // A cache record means the package was fetched before; the record alone does not prove
            // the file is still on disk, which is checked next.
            CacheAppInfo cacheApp = CacheAppMgr.GetApp(m_AppId);

            // 是否需要下载
            m_bNeedDownload = cacheApp == null ? true : false;
            m_bNeedUpdate = false;

            //如果应用存在，先检查更新
            string localAPKPath;
            if (!m_bNeedDownload)
            {
                // Cached packages live at AppLib\<AppId>_<ApkName>. FinishDownLoadWork and
                // InstallOfflineAppWork build the same path, so the three formats must stay in
                // step.
                localAPKPath = string.Format(@"{0}\{1}_{2}", Config.GetObj.AppLib, cacheApp.AppId, cacheApp.ApkName);
                //先判断本地是否存在该应用,如果存在，则检查更新
                if (!File.Exists(localAPKPath) || Utilitier.GetNeedUpdateApp(cacheApp, m_PackageName, m_VersionName, m_VersionCode))
                {
                    // Either a missing file or a newer server version forces a fresh download.
                    // Setting m_bNeedUpdate makes FinishDownLoadWork overwrite the existing cache
                    // record rather than add a second one.
                    m_bNeedDownload = true;
                    m_bNeedUpdate = true;
                }
            }

            //添加断点续传功能
            SurfingHttpWebClient handler = new SurfingHttpWebClient(appDownloadDetail.downloadUrl, m_AppId);
            // The download client calls back into FinishDownLoadWork once the file is in place,
            // and that method continues with the install.
            handler.FinishDownLoadWork = FinishDownLoadWork;
            //取消http请求
            handler.SetClose(m_CloseHttp);
            // SetClose above receives m_CloseHttp as it is at that moment; because delegates are
            // immutable, handlers subscribed to CloseHttp after BeginDownLoad are not part of what
            // it got. The worker is given the m_bNeedDownload decision made above.
            _downLoadWorker = new BackWorker(m_bNeedDownload, handler.DownloadFileAndOtherWorks, x_DataReceive, x_FinishDataReceive);

            DownArguments arg = new DownArguments();
            //cacheApp为null时用应用名字中文首字母命名
            arg.ApkName = cacheApp == null ? ChineseSpell.GetChineseSpell(m_AppName) + ".apk" : cacheApp.ApkName;
            arg.NeedDown = m_bNeedDownload;
            arg.Worker = this._downLoadWorker;
            _downLoadWorker.Arguments = arg;

            //开始下载
            _downLoadWorker.Start();
        }

        private void DownLoadForcePushQueue(InstallAppInfo appDownloadDetail)
        {
            // Start is reported before the cache lookup, so a missing package still produces a
            // start report, followed only by the direct completion call below. The payload must be
            // a non-null InstallAppInfo, because it is dereferenced straight away.
            UpLoadDownAndInstallStatus(DownLoadStatus.StatusStart, null);

            m_AppId = appDownloadDetail.appId.ToString();
            m_AppName = appDownloadDetail.appName;
            m_PackageName = appDownloadDetail.packageName;
            m_VersionName = appDownloadDetail.versionName;
            m_VersionCode = appDownloadDetail.versionCode;

            //为强制安装找到安装文件路径
            CacheAppInfo cacheApp = CacheAppMgr.GetApp(m_AppId);

            if (null == cacheApp)   //如果存储本地的文件找不到，则直接结束
            {
                // No worker is created on this path, so DownLoadWorker keeps its earlier value and
                // the completion handler runs on the calling thread.
                x_FinishDataReceive(null, new RunWorkerCompletedEventArgs(null, null, false));
                return;
            }

            // 是否需要下载
            m_bNeedDownload = false;
            // With m_bNeedDownload false, FinishDownLoadWork leaves the cache untouched. The
            // cached record is handed to the worker as its argument, and InstallForcePushApp reads
            // it back from there.
            _downLoadWorker = new BackWorker(cacheApp, InstallForcePushApp, x_DataReceive, x_FinishDataReceive);
            //开始下载
            _downLoadWorker.Start();
        }

        private void InstallOfflinePushQueue(string appId)
        {
            // Offline installs start from an app id alone; all metadata comes from the cache
            // record below rather than from the server.
            m_AppId = appId;

            //为离线安装找到安装文件路径
            CacheAppInfo cacheApp = CacheAppMgr.GetApp(m_AppId);

            if (null == cacheApp)   //如果存储本地的文件找不到，则直接结束
            {
                x_FinishDataReceive(null, new RunWorkerCompletedEventArgs(null, null, false));
                return;
            }

            m_AppName = cacheApp.AppName;
            m_PackageName = cacheApp.PackageName;
            m_VersionName = cacheApp.VersionName;
            m_VersionCode = cacheApp.VersionCode;

            //记录UMS评级操作日志
            DateTime now = System.DateTime.Now;
            // Status 1 opens the operator-log sequence that InstallOfflineAppWork continues with
            // 2, then 3 or 4. Unlike the other paths, offline installs send no callback URL
            // reports at any stage.
            OperatorLog tmpOperatorLog = new OperatorLog();
            tmpOperatorLog.Status = 1;
            tmpOperatorLog.PhoneUa = m_PhoneDesc;
            tmpOperatorLog.IMEI = m_Imei;
            tmpOperatorLog.IMIS = m_Imis;
            tmpOperatorLog.IntallTime = 0;
            tmpOperatorLog.TimeTicks = now.Ticks;
            tmpOperatorLog.Time = now.ToString("yyyy-MM-dd HH:mm:ss");
            tmpOperatorLog.SectionId = "-2";
            tmpOperatorLog.AppId = m_AppId;
            tmpOperatorLog.AppName = m_AppName;
            tmpOperatorLog.PackageName = m_PackageName;
            tmpOperatorLog.VersionCode = m_VersionCode;
            tmpOperatorLog.VersionName = m_VersionName;
            tmpOperatorLog.UserId = m_UserId;
            tmpOperatorLog.ErrorCode = 0;

            OperatorLogManager.Instance.SaveOperatorLog(tmpOperatorLog);

            // 是否需要下载
            m_bNeedDownload = false;
            // The cached record becomes the worker's argument, and InstallOfflineApp installs from
            // it.
            _downLoadWorker = new BackWorker(cacheApp, InstallOfflineApp, x_DataReceive, x_FinishDataReceive);
            //开始下载
            _downLoadWorker.Start();
        }

        /// <summary>
        /// 安装离线包线程
        /// </summary>
        /// <param name="sender"></param>
        /// <param name="workerArgs"></param>
        public void InstallOfflineApp(object sender, DoWorkEventArgs workerArgs)
        {
            String ret = "";
            try
            {
                BackgroundWorker busyWorker = (BackgroundWorker)sender;
                BackWorkerArguments args = (BackWorkerArguments)workerArgs.Argument;
                CacheAppInfo localCacheAppInfo = args.Args as CacheAppInfo;
                //需要考虑需要下载的情况，不需要下载APK文件的情况
                if (null == localCacheAppInfo)
                {
                    return;
                }

                String errorMessage = null;

                if (busyWorker.CancellationPending == false)
                {
                    // ApkName is the object that InstallOfflineAppWork formats into the package
                    // path. ret receives the error text, which is also what gets returned.
                    errorMessage = InstallOfflineAppWork(localCacheAppInfo.ApkName, ref ret);
                }

                if (!String.IsNullOrEmpty(errorMessage))
                {
                    workerArgs.Result = new ApplicationException(errorMessage);
                }

            }
            catch (Exception)
            {
                workerArgs.Result = new ApplicationException("安装失败");
            }
        }

        /// <summary>
        /// 安装离线包处理函数
        /// </summary>
        /// <param name="args"></param>
        /// <param name="errorMessage"></param>
        /// <returns></returns>
        private string InstallOfflineAppWork(object args, ref string errorMessage)
        {

            x_DataReceive(this, new ProgressChangedEventArgs(80, "下载完成，等待安装.."));

            //记录UMS评级操作日志-准备安装
            DateTime now = System.DateTime.Now;
            OperatorLog tmpOperatorLog = new OperatorLog();
            tmpOperatorLog.Status = 2;  //准备安装
            tmpOperatorLog.PhoneUa = m_PhoneDesc;
            tmpOperatorLog.IMEI = m_Imei;
            tmpOperatorLog.IMIS = m_Imis;
            tmpOperatorLog.IntallTime = 0;
            tmpOperatorLog.TimeTicks = now.Ticks;
            tmpOperatorLog.Time = now.ToString("yyyy-MM-dd HH:mm:ss");
            tmpOperatorLog.SectionId = "-2";
            tmpOperatorLog.AppId = m_AppId;
            tmpOperatorLog.AppName = m_AppName;
            tmpOperatorLog.PackageName = m_PackageName;
            tmpOperatorLog.VersionCode = m_VersionCode;
            tmpOperatorLog.VersionName = m_VersionName;
            tmpOperatorLog.UserId = m_UserId;
            tmpOperatorLog.ErrorCode = 0;

            OperatorLogManager.Instance.SaveOperatorLog(tmpOperatorLog);

            // args is the APK file name, giving AppLib\<AppId>_<ApkName>, the same layout the
            // normal path checks for.
            string packagePath = string.Format(@"{0}\{1}_{2}", Config.GetObj.AppLib, m_AppId, args);

            //如果安装时客户端取消后续安装过程，不进行提交
            if (_downLoadWorker.IsCanceled)
            {
                // A cancelled install returns null, so the caller sets no error Result; only this
                // failure note records the cancellation.
                DownLoadExecuteNote.DownloadNote.BegWriteNote(m_AppId, m_AppName, m_UserId, DownLoadNote.DwonStatus.DownTimesOne, DownLoadNote.InstallStatus.Failure, m_InstallSource);
                return null;
            }

            x_DataReceive(this, new ProgressChangedEventArgs(80, "正在安装"));

            string x_AppStdOut = "";
            BLLAdb bllAdb = BLLAdb.GetInstance();

            int installBegTick = Environment.TickCount;

            bool bInstallSuccess = bllAdb.InstallToPhoneSD(m_SerialNum, packagePath, out x_AppStdOut);

            // TickCount is in milliseconds and the integer division truncates, so an install
            // taking 4500 ms is logged as 4 seconds.
            int installSpentTime = (Environment.TickCount - installBegTick) / 1000; //以秒为单位_installSpentTime字段

            if (bInstallSuccess)
            {
                //记录UMS评级操作日志-安装成功
                now = System.DateTime.Now;
                tmpOperatorLog.Status = 3;  //安装成功
                tmpOperatorLog.IntallTime = installSpentTime;
                tmpOperatorLog.TimeTicks = now.Ticks;
                tmpOperatorLog.Time = now.ToString("yyyy-MM-dd HH:mm:ss");
                tmpOperatorLog.ErrorCode = 0;

                OperatorLogManager.Instance.SaveOperatorLog(tmpOperatorLog);

                DownLoadExecuteNote.DownloadNote.BegWriteNote(m_AppId, m_AppName, m_UserId, DownLoadNote.DwonStatus.DownTimesOne,
                    DownLoadNote.InstallStatus.Success, m_InstallSource);
    
                return null;
            }

            // errorMessage is filled from the captured install output; it becomes the return value
            // and, through InstallOfflineApp, the exception text.
            IntallErrorCode errorCode = Utilitier.GetAdbErrorInfo(x_AppStdOut, ref errorMessage);

            //记录UMS评级操作日志-安装失败
            now = System.DateTime.Now;
            tmpOperatorLog.Status = 4;  //安装失败
            tmpOperatorLog.IntallTime = installSpentTime;
            tmpOperatorLog.TimeTicks = now.Ticks;
            tmpOperatorLog.Time = now.ToString("yyyy-MM-dd HH:mm:ss");
            tmpOperatorLog.SectionId = "-2";
            tmpOperatorLog.ErrorCode = (int)errorCode;

            OperatorLogManager.Instance.SaveOperatorLog(tmpOperatorLog);

            LogManager.WriteLog(ErrorSource.Client, "SymeVel+DownLoad+AppDownLoadManager.cs", x_AppStdOut);
            if (null != ErrorDo)
            {
                ErrorDo(packagePath);
            }

            return errorMessage;
        }
        /// <summary>
        /// 强制Push安装
        /// </summary>
        /// <param name="sender"></param>
        /// <param name="workerArgs"></param>
        public void InstallForcePushApp(object sender, DoWorkEventArgs workerArgs)
        {
            String ret = "";
            int i = 0;
            try
            {
                BackgroundWorker busyWorker = (BackgroundWorker)sender;
                BackWorkerArguments args = (BackWorkerArguments)workerArgs.Argument;
                CacheAppInfo localCacheAppInfo = args.Args as CacheAppInfo;
                //需要考虑需要下载的情况，不需要下载APK文件的情况
                if (null == localCacheAppInfo)
                {
                    return;
                }

                String errorMessage = null;

                if (busyWorker.CancellationPending == false)
                {
                    errorMessage = FinishDownLoadWork(localCacheAppInfo.ApkName, i, true, ref ret);
                }

                if (!String.IsNullOrEmpty(errorMessage))
                {
                    workerArgs.Result = new ApplicationException(errorMessage);
                }
            }
            catch (Exception)
            {
                workerArgs.Result = new ApplicationException("安装失败");
            }



        }

        #region CloseHttp Delegate
        /// <summary>
        /// Backing delegate for CloseHttp; its current value is handed to the download client in
        /// DownLoadNormalQueue.
        /// </summary>
        private CloseHttpRequest m_CloseHttp;
        public event CloseHttpRequest CloseHttp
        {
            // Synchronized locks on this instance, so concurrent subscribe and unsubscribe calls
            // run one at a time.
            [MethodImpl(MethodImplOptions.Synchronized)]
            add
            {
                m_CloseHttp += value;
            }
            [MethodImpl(MethodImplOptions.Synchronized)]
            remove
            {
                m_CloseHttp -= value;
            }
        }


        /// <summary>
        /// 退出HTTP操作
        /// </summary>
        public void CancelHttp()
        {
            // Does nothing when no handler is subscribed.
            if (null != m_CloseHttp)
            {
                m_CloseHttp();
            }
        }

        #endregion

        /// <summary>
        /// 完成下载操作后的所作工作___urlbase 安装文件名    downTime  下载耗时
        /// </summary>
        /// <param name="args"></param>
        ///   <param name="errorMessage"></param>
        /// <returns></returns>
        private string FinishDownLoadWork(object args, int downTime, bool bInstallPhone, ref string errorMessage)
        {
            x_DataReceive(this, new ProgressChangedEventArgs(80, "下载完成，等待安装.."));

            //提交下载成功状态
            string paramString = string.Format(@"downTime={0}&timeTicks={1}&time={2}",
                downTime, DateTime.Now.Ticks, DateTime.Now.ToString("yyyy-MM-dd HH:mm:ss"));
            // The two DateTime.Now reads are separate, so timeTicks and time can differ slightly.
            // With downTime 0 the added query reads downTime=0&timeTicks=<ticks>&time=<yyyy-MM-dd
            // HH:mm:ss>.
            UpLoadDownAndInstallStatus(DownLoadStatus.StatusSucess, paramString);

            //原始文件存储目录
            string packagePath = string.Format(@"{0}\{1}_{2}", Config.GetObj.AppLib, m_AppId, args);

            //下载完成后，更新缓存信息
            CacheAppInfo localCacheAppInfo = new CacheAppInfo();
            // The cache record is built from the metadata the queue method stored in the fields.
            localCacheAppInfo.ApkName = args.ToString();
            localCacheAppInfo.AppId = m_AppId;
            localCacheAppInfo.AppName = m_AppName;
            localCacheAppInfo.PackageName = m_PackageName;
            localCacheAppInfo.VersionCode = m_VersionCode;
            localCacheAppInfo.VersionName = m_VersionName;
            // Skipped for force-push installs and for cached packages that were already current,
            // since m_bNeedDownload is false in both cases.
            if (m_bNeedDownload)
            {
                if (m_bNeedUpdate)
                {
                    CacheAppMgr.UpDateAppInfo(localCacheAppInfo);
                }
                else
                {
                    CacheAppMgr.SaveAppInfo(localCacheAppInfo);
                }
            }

            //假如安装时客户端取消后续安装过程，不进行提交
            if (_downLoadWorker.IsCanceled)
            {
                // The cache was already updated above, so a cancelled install still leaves the new
                // package recorded. No install-failure report goes to the callback URLs in this
                // case.
                DownLoadExecuteNote.DownloadNote.BegWriteNote(m_AppId, m_AppName, m_UserId, DownLoadNote.DwonStatus.DownTimesOne, DownLoadNote.InstallStatus.Failure, m_InstallSource);
                return null;
            }

            x_DataReceive(this, new ProgressChangedEventArgs(80, "正在安装"));

            string x_AppStdOut = "";
            BLLAdb bllAdb = BLLAdb.GetInstance();

            int installBegTick = Environment.TickCount;

            bool bInstallSuccess = false;
            if (bInstallPhone)
            {
                bInstallSuccess = bllAdb.InstallToPhoneRAM(m_SerialNum, packagePath, out x_AppStdOut);
            }
            else
            {
                bInstallSuccess = bllAdb.InstallToPhoneSD(m_SerialNum, packagePath, out x_AppStdOut);
            }
            
            // Whole seconds, truncated the same way as in InstallOfflineAppWork.
            int installSpentTime = (Environment.TickCount - installBegTick) / 1000; //以秒为单位_installSpentTime字段

            if (bInstallSuccess)
            {
                //提交安装成功
                string installParamString = string.Format(@"intallTime={0}&timeTicks={1}&time={2}",
                    installSpentTime, DateTime.Now.Ticks, DateTime.Now.ToString("yyyy-MM-dd HH:mm:ss"));
                UpLoadDownAndInstallStatus(DownLoadStatus.InstallSucess, installParamString);
                DownLoadExecuteNote.DownloadNote.BegWriteNote(m_AppId, m_AppName, m_UserId, DownLoadNote.DwonStatus.DownTimesOne,
                    DownLoadNote.InstallStatus.Success, m_InstallSource);

                //开启安装并打开
                if (!String.IsNullOrEmpty(SystemInfo.OpenAppInfo) && SystemInfo.OpenAppInfo == "1")
                {
                    // The app is opened on a background thread so this worker can finish without
                    // waiting, and that thread does not keep the process alive. Opening only
                    // happens when SystemInfo.OpenAppInfo is exactly "1".
                    ThreadStart start = () =>
                    {
                        bllAdb.OpenApp(m_AppId, m_AppName, m_UserId, m_PhoneDesc, m_Imis, m_Imei, m_SerialNum, bllAdb.GetOpenAppInfo(m_UserId, m_AppId));
                    };
                    Thread thread = new Thread(start);
                    thread.IsBackground = true;
                    thread.Start();
                }
                return null;
            }

            // On failure, the error code and message both come from the captured install output.
            IntallErrorCode errorCode = Utilitier.GetAdbErrorInfo(x_AppStdOut, ref errorMessage);

            //输出安装调试信息
            string paramString1 = string.Format(@"intallTime={0}&errorCode={1}&timeTicks={2}&time={3}",
                installSpentTime, errorCode, DateTime.Now.Ticks, DateTime.Now.ToString("yyyy-MM-dd HH:mm:ss"));
            // errorCode is an enum, so string.Format writes its name, not its number, after
            // errorCode=.
            UpLoadDownAndInstallStatus(DownLoadStatus.InstallFailture, paramString1);
            DownLoadExecuteNote.DownloadNote.BegWriteNote(m_AppId, m_AppName, m_UserId, DownLoadNote.DwonStatus.DownTimesOne, DownLoadNote.InstallStatus.Failure, m_InstallSource);


            LogManager.WriteLog(ErrorSource.Client, "SymeVel+DownLoad+AppDownLoadManager.cs", x_AppStdOut);

            //发生错误后通知上一层对文件进行删除操作
            if (null!=ErrorDo)
            {
                ErrorDo(packagePath);
            }

            return errorMessage;
        }

    }
}
