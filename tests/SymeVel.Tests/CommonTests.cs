/*
 * Covers shared helpers: the binary download note, URL parameters, Chinese initials, and resuming
 * a partial HTTP download.
 */
using System;
using System.IO;
using System.Runtime.InteropServices;
using System.Windows.Forms;
using Common;
using Common.DownloadClasses;
using Entity;
using Xunit;

namespace SymeVel.Tests
{
    public class CommonTests
    {
        public CommonTests()
        {
            Env.Init();
        }

        [Fact]
        public void DownloadNoteAppendsOneFixedSizeRecordToTheHoursFile()
        {
            string folder = Path.Combine(Application.StartupPath, Config.GetObj.DownLoadNote);
            DownLoadExecuteNote.DownloadNote.BegWriteNote("7", "笔记", "77", DownLoadNote.DwonStatus.DownTimesOne, DownLoadNote.InstallStatus.Success, DownLoadNote.InstallSource.Normal);
            DownLoadExecuteNote.DownloadNote.BegWriteNote("8", "音乐", "77", DownLoadNote.DwonStatus.DownTimesOne, DownLoadNote.InstallStatus.Failure, DownLoadNote.InstallSource.Normal);

            // Notes go to an hourly file named user_Note_yyyyMMddHH_MAC.dat. Two writes must make
            // it exactly two marshalled DownLoadNote structs long, one fixed-size record each.
            string file = Path.Combine(folder, string.Format("77_Note_{0:yyyyMMddHH}_{1}.dat", DateTime.Now, Utilitier.GetNetCardMacAddress()));
            using (FileStream stream = new FileStream(file, FileMode.Open, FileAccess.Read, FileShare.ReadWrite))
            {
                Assert.Equal(2 * Marshal.SizeOf(typeof(DownLoadNote)), stream.Length);
            }
        }

        [Fact]
        public void ParamsAndSpellingOfChineseNames()
        {
            string url = "http://store/cb?appId=12&appName=%E5%BE%AE%E4%BF%A1&packageName=com.tencent.mm";
            Assert.Equal("微信", CommonFun.GetParamByUrl(url, "appName"));
            Assert.Equal("12", CommonFun.GetParamByUrl(url, "appId"));
            // A missing parameter gives "" rather than null. Initials keep Latin letters and
            // digits and drop spaces and punctuation, so "QQ音乐 2!" gives QQYL2.
            Assert.Equal("", CommonFun.GetParamByUrl(url, "versionCode"));
            Assert.Equal("WX", ChineseSpell.GetChineseSpell("微信"));
            Assert.Equal("QQYL2", ChineseSpell.GetChineseSpell("QQ音乐 2!"));
        }

        [Fact]
        public void ResumedDownloadAsksOnlyForTheMissingRange()
        {
            Env.Serve("files/resume.bin", "0123456789");
            string folder = Path.Combine(Application.StartupPath, "TestData", "resume");
            Directory.CreateDirectory(folder);
            // The 4-byte .tmp counts as already downloaded, so only bytes from offset 4 on are
            // fetched. The result is abcd plus 456789, and the .tmp is removed.
            File.WriteAllText(Path.Combine(folder, "resume.bin.tmp"), "abcd");

            new HttpDownLoad(Env.StoreUrl("files/resume.bin"), folder, "resume.bin").DownloadFile();

            Assert.Equal("abcd456789", File.ReadAllText(Path.Combine(folder, "resume.bin")));
            Assert.False(File.Exists(Path.Combine(folder, "resume.bin.tmp")));
        }
    }
}
