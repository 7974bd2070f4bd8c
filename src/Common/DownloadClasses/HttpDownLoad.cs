/*
 * DownloadFile builds the target path, measures the partial file and sends the request. It then
 * appends to or rewrites the partial file while reporting whole-percent progress, and finally
 * moves it into place. The close callback runs after every attempt.
 */
using System;
using System.IO;
using System.Net;

namespace Common.DownloadClasses
{
    /// <summary>
    /// 断点续传下载：未完成的部分保存在 .tmp 文件中，下次用 Range 请求续传
    /// </summary>
    public class HttpDownLoad
    {
        public delegate void ProgressChanged(int percent);

        private readonly string m_Url;
        private readonly string m_Folder;
        private CloseHttpRequest m_Close;

        public HttpDownLoad(string url, string folder, string fileName)
        {
            m_Url = url;
            m_Folder = folder;
            FileName = fileName;
        }

        public ProgressChanged ProgressChangedWork;

        public string FileName { get; private set; }

        public void SetClose(CloseHttpRequest close)
        {
            m_Close = close;
        }

        public void DownloadFile()
        {
            Directory.CreateDirectory(m_Folder);
            string path = string.Format("{0}\\{1}", m_Folder, FileName);
            string partPath = path + ".tmp";
            // The partial file's length is the resume offset; AddRange asks for the bytes from
            // that offset to the end.
            long done = File.Exists(partPath) ? new FileInfo(partPath).Length : 0;
            HttpWebRequest request = (HttpWebRequest)WebRequest.Create(m_Url);
            if (done > 0)
            {
                request.AddRange(done);
            }
            try
            {
                using (HttpWebResponse response = (HttpWebResponse)request.GetResponse())
                using (Stream stream = response.GetResponseStream())
                {
                    // Any answer other than 206 is treated as the full file, so the partial file
                    // is rewritten from the start.
                    if (response.StatusCode != HttpStatusCode.PartialContent)
                    {
                        done = 0;
                    }
                    // Example: 300 bytes kept and a 206 reply of 700 bytes give a total of 1000,
                    // and after 200 more bytes the callback gets 50. Progress is reported only
                    // while the total is positive and only when the whole percent changes.
                    long total = done + response.ContentLength;
                    using (FileStream file = new FileStream(partPath, done > 0 ? FileMode.Append : FileMode.Create))
                    {
                        byte[] buffer = new byte[8192];
                        int read;
                        int percent = -1;
                        while ((read = stream.Read(buffer, 0, buffer.Length)) > 0)
                        {
                            file.Write(buffer, 0, read);
                            done += read;
                            if (ProgressChangedWork != null && total > 0 && (int)(done * 100 / total) != percent)
                            {
                                percent = (int)(done * 100 / total);
                                ProgressChangedWork(percent);
                            }
                        }
                    }
                }
                // Any existing file at the final path is replaced. This runs only after the whole
                // body has been written, so a failed attempt leaves the .tmp file for the next
                // call.
                File.Delete(path);
                File.Move(partPath, path);
            }
            finally
            {
                // Runs on success and on failure alike.
                m_Close?.Invoke();
            }
        }
    }
}
