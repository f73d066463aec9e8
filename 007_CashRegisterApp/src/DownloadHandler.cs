/*
 * Downloads each file on a thread-pool thread with WebClient into a download folder under the
 * program directory, creating the folder when it is missing. Success and failures are logged.
 */
using CashRegisterApp.Common.LogManager;
using CefSharp;
using System;
using System.IO;
using System.Net;
using System.Threading;

namespace CashRegisterApp
{
    /// <summary>
    /// 页面发起的下载保存到程序目录的 download 文件夹。
    /// </summary>
    public class DownloadHandler : IDownloadHandler
    {
        public void OnBeforeDownload(IWebBrowser browserControl, IBrowser browser, string url, string suggestedFileName)
        {
            ThreadPool.QueueUserWorkItem(state =>
            {
                try
                {
                    string dir = Path.Combine(AppDomain.CurrentDomain.BaseDirectory, "download");
                    Directory.CreateDirectory(dir);
                    // Only the file-name part is kept, e.g. "a\\b.pdf" becomes "b.pdf". A file of
                    // the same name is overwritten.
                    string file = Path.Combine(dir, Path.GetFileName(suggestedFileName));
                    using (WebClient client = new WebClient())
                    {
                        client.DownloadFile(url, file);
                    }
                    Log.Write(LogType.正常, "下载文件", file);
                }
                catch (Exception ex)
                {
                    Log.Write(LogType.异常, "下载文件", url + " " + ex.Message);
                }
            });
        }
    }
}
