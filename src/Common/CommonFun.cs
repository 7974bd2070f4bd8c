/*
 * Helpers for reading a decoded query parameter from a URL and for unpacking a driver zip and
 * launching its installers.
 */
using System;
using System.Collections.Generic;
using System.Diagnostics;
using System.IO;
using System.IO.Compression;
using System.Web;

namespace Common
{
    public static class CommonFun
    {
        /// <summary>
        /// 读取地址中的参数值（已解码），没有时返回空串
        /// </summary>
        public static string GetParamByUrl(string url, string name)
        {
            if (string.IsNullOrEmpty(url) || url.IndexOf('?') < 0)
            {
                return "";
            }
            // Everything after the first ? is parsed and URL-decoded. For
            // …?appId=1001&versionCode=1, the name appId gives 1001 and a missing name gives an
            // empty string.
            string value = HttpUtility.ParseQueryString(url.Substring(url.IndexOf('?') + 1))[name];
            return value ?? "";
        }

        /// <summary>
        /// 解压驱动包到同名目录并运行其中的安装程序
        /// </summary>
        public static string ExtractAndInstall(string zip, string pid, string vid, out List<string> execList)
        {
            execList = new List<string>();
            try
            {
                // The zip unpacks into a sibling folder with the zip's name minus its extension. A
                // leftover folder is deleted first so that ExtractToDirectory does not fail on
                // existing files.
                string folder = Path.Combine(Path.GetDirectoryName(zip), Path.GetFileNameWithoutExtension(zip));
                if (Directory.Exists(folder))
                {
                    Directory.Delete(folder, true);
                }
                ZipFile.ExtractToDirectory(zip, folder);
                foreach (string file in Directory.GetFiles(folder, "*", SearchOption.AllDirectories))
                {
                    string extension = Path.GetExtension(file).ToLower();
                    // Every .exe or .msi at any depth, in any letter case, is started, and
                    // execList gets its name without extension.
                    if (extension == ".exe" || extension == ".msi")
                    {
                        RunExec(file);
                        execList.Add(Path.GetFileNameWithoutExtension(file));
                    }
                }
                return execList.Count > 0 ? "成功" : "驱动包中没有安装程序";
            }
            catch (Exception ex)
            {
                // On any exception the message is returned, and execList keeps the installers
                // already started.
                return ex.Message;
            }
        }

        public static void RunExec(string file)
        {
            // Starts the program with its own folder as working directory and returns without
            // waiting for it to exit.
            Process.Start(new ProcessStartInfo(file) { UseShellExecute = false, WorkingDirectory = Path.GetDirectoryName(file) });
        }
    }
}
