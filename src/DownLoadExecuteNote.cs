/*
 * Appends fixed-layout download and install notes to a per-user, per-hour .dat file under the
 * configured note folder. BegWriteNote fills a DownLoadNote from its arguments and the current
 * device info, turns it into bytes and calls WriteData. WriteData gets the open stream from
 * InitDownLoadFile, which reopens the file only when IsEqualPath reports a changed user or hour.
 * The static DownloadNote instance holds the open stream and the lock that callers of that
 * instance share.
 */
using System;
using System.Runtime.InteropServices;
using System.Threading;
using System.Net.NetworkInformation;
using Common;
using Common.Log.Logger;
using Entity.ErrorNoteStruct;
using System.IO;
using System.Windows.Forms;
using Entity;
using Entity.WelCome;
using Common.DownloadClasses;
using CalrobexDAL;

namespace SymeVel
{
    public class DownLoadExecuteNote
    {
        /// <summary>
        /// Fixed middle part of every note file name.
        /// </summary>
        private const string FileName = "Note";
        /// <summary>
        /// Path of the file m_Write currently has open; compared with a freshly built name on every
        /// write.
        /// </summary>
        private string m_FilePath;
        /// <summary>
        /// 标准输出管道
        /// </summary>
        private FileStream m_Write;
        private object objLock = new object();
        private string m_Mac;
        /// <summary>
        /// Created when the class is first used, so the MAC address lookup runs at that point.
        /// </summary>
        private static DownLoadExecuteNote m_DownloadNote = new DownLoadExecuteNote();
        public static DownLoadExecuteNote DownloadNote
        {
            get
            {
                return m_DownloadNote;
            }
        }
        public DownLoadExecuteNote()
        {
            // The MAC is read once and becomes the last part of every file name.
            m_Mac = Utilitier.GetNetCardMacAddress();
        }

        /// <summary>
        /// 初始化下载日志对象
        /// 文件名user_Note_yyyyMMddHH_mac
        /// </summary>
        public FileStream InitDownLoadFile(long UserId)
        {
            string newPath = string.Empty;
            string folderPath = string.Empty;
            try
            {
                //如果文件为空或者不等于 命名后文件同IESocket发送遇到阻塞
                if (!IsEqualPath(m_FilePath, UserId, out newPath, out folderPath))
                {
                    // Moving to a new file flushes and closes the previous one first, so earlier
                    // notes are not left buffered.
                    if (null != m_Write)
                    {
                        m_Write.Flush();
                        m_Write.Close();
                        m_Write = null;
                    }

                    if (!Directory.Exists(folderPath))
                        Directory.CreateDirectory(folderPath);

                    // OpenOrCreate reuses a file already written earlier in the same hour, and
                    // FileShare.Read lets other readers open it while this stream holds it.
                    m_Write = new FileStream(newPath, FileMode.OpenOrCreate, FileAccess.ReadWrite, FileShare.Read);
                    m_FilePath = newPath;

                    //必须是文件末尾。
                    m_Write.Seek(0, SeekOrigin.End);
                }

                return m_Write;
            }
            catch
            {
                // Any failure yields null, which WriteData treats as a failed write.
                return null;
            }

        }

        /// <summary>
        /// 开始写下载日志
        /// </summary>
        /// <param name="appId"></param>
        /// <param name="appName"></param>
        /// <param name="downStatus"></param>
        ///  <param name="UserId"></param>
        public void BegWriteNote(string appId, string appName, string UserId,
            DownLoadNote.DwonStatus downStatus, DownLoadNote.InstallStatus installStatus,
            DownLoadNote.InstallSource installSource)
        {
            DownLoadNote DownNote = new DownLoadNote();
            DownNote.Time = DateTime.Now.Ticks;
            DownNote.AppId = Utilitier.convertStringToLong(appId);
            DownNote.AppName = appName;
            DownNote.DownDateTime = System.DateTime.Now.ToString("yyyyMMddHHmmss");
            DownNote.Edition = SystemInfo.Edition;
            DownNote.OS = Environment.OSVersion.ToString();
            DownNote.Pid = CurrentDeviceDetailInfo.Pid;
            DownNote.Product = CurrentDeviceDetailInfo.PhoneDetailInfo.Brand;
            DownNote.Source = DownLoadNote.DownSource.DownSourceSoft;
            DownNote.UserId = Utilitier.convertStringToLong(UserId);
            DownNote.UserIMEI = CurrentDeviceDetailInfo.PhoneDetailInfo.IMEI;
            DownNote.UserIMIS = CurrentDeviceDetailInfo.PhoneDetailInfo.IMSI;
            DownNote.UserPhone = "";
            DownNote.Vender = CurrentDeviceDetailInfo.PhoneDetailInfo.manifacture;
            DownNote.Vid = CurrentDeviceDetailInfo.Vid;
            DownNote.DownLoadStatus = downStatus;
            DownNote.InstallAppStatus = installStatus;
            DownNote.InstallAppSource = installSource;
            byte[] bData = null;
            int i = 0;
            bool bRet = false;
            // Up to six attempts: i is 0 on the first pass and the loop continues while i++ < 5,
            // giving passes with i from 0 to 5. Each retry waits 10 seconds first, 50 seconds in
            // all at worst. The sleep is outside the lock so other writers are not held up.
            do
            {
                if (i != 0)
                {
                    //写之前 10s 休眠时间
                    Thread.Sleep(10 * 1000);
                }


                lock (objLock)
                {
                    // The struct is converted once and the same bytes are reused across retries.
                    if (null == bData)
                    {
                        bData = Utilitier.StructConvertBytes<DownLoadNote>(DownNote);
                    }

                    if (null != bData)
                    {
                        // Writing under the lock keeps whole records from interleaving and stops
                        // two threads from reopening the stream at once.
                        bRet = WriteData(bData, DownNote.UserId);
                    }
                }

                if (bRet)
                {
                    break;
                }
            } while (i++ < 5);  //如果写日志失败就重写


        }

        /// <summary>
        /// 执行写入日志操作
        /// </summary>
        /// <param name="data"></param>
        /// <param name="UserId"></param>
        /// <returns></returns>
        public bool WriteData(byte[] data, long UserId)
        {
            FileStream stream = InitDownLoadFile(UserId);
            if (null == stream)
            {
                return false;
            }
            try
            {
                // Each note is written whole and flushed at once, so it leaves the stream's buffer
                // before the call returns.
                stream.Write(data, 0, data.Length);
                stream.Flush();
                return true;

            }
            catch
            {
                return false;
            }
        }

        /// <summary>
        /// 判断 上次写入路径与当前命名路径是否一致
        /// </summary>
        /// <param name="inPath"></param>
        /// <param name="UserId"></param>
        /// <param name="newPath"></param>
        /// <param name="folderPath"></param>
        /// <returns></returns>
        public bool IsEqualPath(string inPath, long UserId, out string newPath, out string folderPath)
        {
            //命名规则   user_Note_yyyyMMddHH_mac
            string curDate = System.DateTime.Now.ToString("yyyyMMddHH");
            // For user 42 the path is <StartupPath>\<DownLoadNote
            // folder>\42_Note_<yyyyMMddHH>_<mac>.dat, so a new file starts for each hour and each
            // user.
            folderPath = string.Format("{0}\\{1}", Application.StartupPath, Common.Config.GetObj.DownLoadNote);
            newPath = string.Format("{0}\\{1}_{2}_{3}_{4}.dat", folderPath, UserId, FileName, curDate, m_Mac);

            // A null or empty stored path, as before the first write, counts as different, so the
            // file gets opened.
            if (string.IsNullOrEmpty(inPath))
                return false;

            return inPath.Equals(newPath);
        }
    }
}
