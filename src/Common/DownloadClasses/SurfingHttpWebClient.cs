/*
 * Runs as a BackgroundWorker DoWork handler that downloads one application package into the
 * configured app library and then hands it to the FinishDownLoadWork callback. The callback must
 * be assigned before the worker starts. SetClose is optional and passes a close hook through to
 * the HttpDownLoad instance. Cancellation is checked inside the progress callback. Failures never
 * escape the handler: they come back to the caller as an ApplicationException stored in e.Result.
 */
using System;
using System.ComponentModel;
using System.Diagnostics;

namespace Common.DownloadClasses
{
    /// <summary>
    /// 下载应用到应用库，完成后交给 FinishDownLoadWork 安装
    /// </summary>
    public class SurfingHttpWebClient
    {
        /// <summary>
        /// Returns an error text, and null or empty means success; message is an extra output the
        /// callee may fill.
        /// </summary>
        public delegate string FinishDownLoad(object apkName, int downSeconds, bool installToPhone, ref string message);

        private readonly string m_Url;
        private readonly string m_AppId;
        private CloseHttpRequest m_Close;

        public SurfingHttpWebClient(string url, string appId)
        {
            m_Url = url;
            m_AppId = appId;
        }

        public FinishDownLoad FinishDownLoadWork;

        public void SetClose(CloseHttpRequest close)
        {
            m_Close = close;
        }

        /// <summary>
        /// e.Argument must be a BackWorkerArguments whose Args is a DownArguments, or the cast
        /// throws and ends up as the Result error.
        /// </summary>
        public void DownloadFileAndOtherWorks(object sender, DoWorkEventArgs e)
        {
            try
            {
                DownArguments args = (DownArguments)((BackWorkerArguments)e.Argument).Args;
                // Started before any download, so the seconds passed on include download time;
                // with NeedDown false they are about zero.
                Stopwatch watch = Stopwatch.StartNew();
                if (args.NeedDown)
                {
                    // The saved file name joins the app id and apk name, so appId "42" and ApkName
                    // "game.apk" give "42_game.apk".
                    HttpDownLoad download = new HttpDownLoad(m_Url, Config.GetObj.AppLib, string.Format("{0}_{1}", m_AppId, args.ApkName));
                    download.SetClose(m_Close);
                    download.ProgressChangedWork = percent =>
                    {
                        if (args.Worker.IsCanceled)
                        {
                            // A cancel surfaces as an exception out of the progress callback; if
                            // it comes out of DownloadFile, the catch below absorbs it.
                            throw new OperationCanceledException();
                        }
                        ((BackgroundWorker)sender).ReportProgress(percent);
                    };
                    try
                    {
                        download.DownloadFile();
                    }
                    catch (OperationCanceledException)
                    {
                    }
                }
                string message = "";
                // The cast truncates, so 12.9 seconds is passed as 12; installToPhone is always
                // false from here.
                string error = FinishDownLoadWork(args.ApkName, (int)watch.Elapsed.TotalSeconds, false, ref message);
                if (!string.IsNullOrEmpty(error))
                {
                    e.Result = new ApplicationException(error);
                }
            }
            catch (Exception ex)
            {
                e.Result = new ApplicationException(ex.Message);
            }
        }
    }
}
