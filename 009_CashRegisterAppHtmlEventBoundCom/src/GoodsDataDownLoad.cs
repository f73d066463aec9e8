/*
 * Fetches the full goods data package. It waits until the URL reports the file exists, downloads
 * the zip into the application's zipfile folder, extracts it to zipfile\goods and reads the text
 * files back. The first element of the returned list gives the outcome. "000000" is followed by
 * the info.txt content and then the numbered page files in numeric order; "nofile" or "error" is
 * followed by a message. GetGoodsPageNumber supplies the page order and filters out files that are
 * not pages.
 */
using CashRegisterApp.Common.AppConfig;
using CashRegisterApp.Common.DataAccess;
using CashRegisterApp.Common.LogManager;
using CashRegisterApp.Common.NetWork;
using CashRegisterApp.Common.Tools;
using System;
using System.Collections.Generic;
using System.IO;
using System.IO.Compression;
using System.Linq;
using System.Text;
using System.Threading;
using System.Web;


namespace CashRegisterApp.HtmlEventBound.Components
{
    /// <summary>
    /// 商品-图片下载
    /// </summary>
    class GoodsDataDownLoad
    {
        /// <summary>
        /// 下载压缩包
        /// </summary>
        /// <param name="url"></param>
        /// <param name="timeout">秒</param>
        /// <returns></returns>
        public static List<string> DownloadGoodsZipFile(string url, int timeout, bool forceReZip)
        {
            try
            {
                // The previous zip is deleted first so the later extraction never reads a package
                // left from an earlier run.
                string dir = AppDomain.CurrentDomain.BaseDirectory + "\\zipfile";
                if (!Directory.Exists(dir))
                {
                    Directory.CreateDirectory(dir);
                }
                string fileName = dir + "\\goods.zip";
                if (File.Exists(fileName))
                {
                    File.Delete(fileName);
                }
                Log.Write(LogType.GOODS_DOWNLOAD, "更新全部商品", $"下载地址{url}");
                bool isFileExists = false;
                DateTime currentTime = DateTime.Now;
                // With forceReZip the first check is delayed by 2 seconds, and this wait counts
                // against the timeout because currentTime is taken before it.
                if (forceReZip)
                {
                    Thread.Sleep(2000);
                }
                Log.Write(LogType.GOODS_DOWNLOAD, "更新全部商品", "检测商品是否已下载");
                // Polls once a second until DownLoadHelper.CheckFileExist returns true. Once more
                // than timeout seconds have passed since currentTime, it gives up with "nofile";
                // with timeout 10 that is about ten checks.
                while (!isFileExists)
                {
                    if (currentTime.AddSeconds(timeout) < DateTime.Now)
                    {
                        Log.Write(LogType.GOODS_DOWNLOAD, "地址检测", $"检测已超时，商品更新失败！");
                        return new List<string>() { "nofile", RenriTecConfig.zh("商品数据更新失败，请重试") };
                    }
                    Thread.Sleep(1000);
                    isFileExists = DownLoadHelper.CheckFileExist(url);
                    if (isFileExists)
                    {
                        Log.Write(LogType.GOODS_DOWNLOAD,$"{RenriTecConfig.zh("地址检测") }", $"检测结果{isFileExists}");
                    }
                }
                Log.Write(LogType.GOODS_DOWNLOAD, "下载文件", "开始下载文件");
                DateTime downLoadStart = DateTime.Now;
                DownLoadHelper.DownLoadFile(url, fileName);
                Log.Write(LogType.GOODS_DOWNLOAD, "下载文件", $"下载完成，耗时{DateTime.Now.Subtract(downLoadStart).TotalSeconds}秒");
                string unZipDir = AppDomain.CurrentDomain.BaseDirectory + "\\zipfile\\goods";
                // The extraction folder is removed first because ZipFile.ExtractToDirectory throws
                // when a file it extracts already exists in the target.
                if (Directory.Exists(unZipDir))
                {
                    Directory.Delete(unZipDir, true);
                }
                Log.Write(LogType.GOODS_DOWNLOAD, "解压文件", $"开始解压文件");
                //解压缩
                ZipFile.ExtractToDirectory(fileName, unZipDir);
                Log.Write(LogType.GOODS_DOWNLOAD, "解压文件", $"文件解压完成");
                string info_file = unZipDir + "\\info.txt";
                // A package without info.txt is reported as "nofile", the same as a file that
                // never appeared.
                if (!File.Exists(info_file))
                {
                    Log.Write(LogType.GOODS_DOWNLOAD, "解压文件", $"文件解压成功，info.txt文件不存在");
                    return new List<string>() { "nofile", RenriTecConfig.zh("商品数据更新失败，请重试") };
                }
                Log.Write(LogType.GOODS_DOWNLOAD, "读取文件", $"开始读取文件数据");
                List<string> allFiles = Directory.GetFiles(unZipDir).ToList<string>();
                // Sorts by the numeric file-name stem so that 2.txt comes before 10.txt; info.txt
                // and other non-numeric names sort last.
                allFiles.Sort((string a, string b) => { return GetGoodsPageNumber(a) - GetGoodsPageNumber(b); });
                List<string> unZiptxts = new List<string>();
                unZiptxts.Add("000000");
                unZiptxts.Add(new Request().TimeZoneTransRspData("", File.ReadAllText(info_file, Encoding.UTF8)));
                Log.Write(LogType.GOODS_DOWNLOAD, "读取文件", $"文件[info]读取完成");
                for (int i = 0; i < allFiles.Count; i++)
                {
                    // Only numerically named files are read here, so info.txt, already added
                    // through TimeZoneTransRspData, is not added twice.
                    if (GetGoodsPageNumber(allFiles[i]) < int.MaxValue)
                    {
                        string unZiptxt = File.ReadAllText(allFiles[i], Encoding.UTF8);
                        unZiptxts.Add(unZiptxt);
                        Log.Write(LogType.GOODS_DOWNLOAD, "读取文件", "文件[" + GetGoodsPageNumber(allFiles[i]) + "]读取完成");
                    }
                }
                Log.Write(LogType.GOODS_DOWNLOAD, "更新全部商品", $"文件读取完成，下载执行耗时{DateTime.Now.Subtract(downLoadStart).TotalSeconds},总耗时{DateTime.Now.Subtract(currentTime).TotalSeconds}秒");
                return unZiptxts;
            }
            catch (Exception ex)
            {
                // Any exception from checking, downloading, extracting or reading is logged and
                // returned as "error" with its message instead of being thrown.
                Log.Write(LogType.GOODS_DOWNLOAD, "商品下载失败", $"下载地址{url},失败原因：{ex.Message}");
                return new List<string>() { "error", ex.Message };
            }
        }
        /// <summary>
        /// Returns the file-name stem as an int, e.g. "goods\12.txt" gives 12, or int.MaxValue when
        /// the stem is not a number.
        /// </summary>
        private static int GetGoodsPageNumber(string fileName)
        {
            try
            {
                // A non-numeric stem lands in the catch.
                return int.Parse(Path.GetFileNameWithoutExtension(fileName.Replace('\\', '/')));
            }
            catch
            {
                return int.MaxValue;
            }
        }
    }
}
