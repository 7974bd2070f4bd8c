/*
 * Wraps a BackgroundWorker that reports progress. It hooks the given work, progress and completion
 * handlers and passes Arguments to the work handler when Start is called.
 */
using System.ComponentModel;

namespace Common.DownloadClasses
{
    /// <summary>
    /// 后台任务，可报告进度
    /// </summary>
    public class BackWorker
    {
        public delegate void ProgressChangedHandler(object sender, ProgressChangedEventArgs e);
        public delegate void RunWorkerCompletedEventHandler(object sender, RunWorkerCompletedEventArgs e);

        private readonly BackgroundWorker m_Worker;

        public BackWorker(object args, DoWorkEventHandler doWork, ProgressChangedHandler progressChanged, RunWorkerCompletedEventHandler completed)
        {
            Arguments = args;
            m_Worker = new BackgroundWorker { WorkerReportsProgress = true, WorkerSupportsCancellation = true };
            m_Worker.DoWork += doWork;
            if (progressChanged != null)
            {
                // The progress and completion handlers are optional; a null one is simply not
                // attached.
                m_Worker.ProgressChanged += (sender, e) => progressChanged(sender, e);
            }
            if (completed != null)
            {
                m_Worker.RunWorkerCompleted += (sender, e) => completed(sender, e);
            }
        }

        /// <summary>
        /// Read by Start, so a change made before Start reaches the work handler inside
        /// BackWorkerArguments.Args.
        /// </summary>
        public object Arguments;

        /// <summary>
        /// 由主程序设置以取消
        /// </summary>
        public bool IsCanceled { get; set; }

        public void Start()
        {
            // BackgroundWorker throws on a second start while the first run is still busy.
            m_Worker.RunWorkerAsync(new BackWorkerArguments { Args = Arguments });
        }
    }

    public class BackWorkerArguments
    {
        public object Args;
    }

    public class DownArguments
    {
        public string ApkName;
        public bool NeedDown;
        public BackWorker Worker;
    }
}
