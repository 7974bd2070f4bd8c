/*
 * Appends timestamped lines to daily log files in a Log folder under the application's startup
 * directory. Each WriteLog overload formats a line and passes it to Write. Write chooses the file
 * name prefix: "Error" for the first two overloads, and the LogFile member name for the third.
 */
using System;
using System.IO;
using System.Windows.Forms;
using Entity.ErrorNoteStruct;

namespace Common.Log.Logger
{
    public enum LogFile { CalroBexProgram }

    /// <summary>
    /// 日志：启动目录下 Log 文件夹，每行一条带时间的记录
    /// </summary>
    public static class LogManager
    {
        /// <summary>
        /// Serialises appends from different threads in this process so lines are not interleaved.
        /// </summary>
        private static readonly object m_Lock = new object();

        public static void WriteLog(int code, ErrorSource source, string file, string message)
        {
            Write("Error", string.Format("[{0}] {1} {2}: {3}", code, source, file, message));
        }

        public static void WriteLog(ErrorSource source, string file, string message)
        {
            Write("Error", string.Format("{0} {1}: {2}", source, file, message));
        }

        public static void WriteLog(LogFile logFile, ErrorSource source, string file, string message)
        {
            Write(logFile.ToString(), string.Format("{0} {1}: {2}", source, file, message));
        }

        /// <summary>
        /// The target file is "{name}_yyyyMMdd.log", so each prefix gets a new file every day. Only
        /// IOException is absorbed; any other exception from creating the folder or appending
        /// reaches the caller.
        /// </summary>
        private static void Write(string name, string line)
        {
            try
            {
                lock (m_Lock)
                {
                    string folder = string.Format("{0}\\Log", Application.StartupPath);
                    Directory.CreateDirectory(folder);
                    File.AppendAllText(string.Format("{0}\\{1}_{2:yyyyMMdd}.log", folder, name, DateTime.Now),
                        string.Format("{0:yyyy-MM-dd HH:mm:ss} {1}{2}", DateTime.Now, line, Environment.NewLine));
                }
            }
            catch (IOException)
            {
            }
        }
    }
}
