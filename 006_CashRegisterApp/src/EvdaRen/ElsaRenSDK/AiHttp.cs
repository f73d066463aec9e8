// Stand-in for the EvdaRen ElsaRenSDK's process host (not in the tree, not served): Run starts the
// recognition service found in the given folder, AiClient talks to it over HTTP on this machine.
using System;
using System.Diagnostics;
using System.IO;
using System.Linq;
using EvdaRen.ElsaRenSDK.Client;
using EvdaRen.ElsaRenSDK.Model;

namespace EvdaRen.ElsaRenSDK
{
    public class AiHttp
    {
        /// <summary>
        /// Address of the local recognition service when none is given.
        /// </summary>
        public const string DefaultBaseURL = "http://127.0.0.1:18181";

        private Process process;

        public HttpClient AiClient { get; private set; }

        public AiHttp(string baseURL)
        {
            AiClient = new HttpClient(baseURL ?? DefaultBaseURL);
        }

        /// <summary>
        /// Starts the first executable in dir (relative to the program folder); the goods source is
        /// read again by the caller's PluSync, so it is not kept here.
        /// </summary>
        public PublicReply Run(string vendorCode, string vendorKey, Func<PluSyncRequest> getPluData, string dir)
        {
            string path = Path.Combine(AppDomain.CurrentDomain.BaseDirectory, dir);
            string exe = Directory.Exists(path) ? Directory.GetFiles(path, "*.exe").FirstOrDefault() : null;
            if (exe == null)
            {
                return new PublicReply { Code = ReplyCodeType.ErrNotLoadSo, Msg = "AI识别服务不存在：" + path };
            }
            if (process == null || process.HasExited)
            {
                process = Process.Start(new ProcessStartInfo(exe) { WorkingDirectory = path, UseShellExecute = false });
            }
            return new PublicReply { Code = ReplyCodeType.Success, Msg = "" };
        }

        public void Exit()
        {
            AiClient.UnInit();
            if (process != null && !process.HasExited)
            {
                process.Kill();
                process.WaitForExit();
            }
            process = null;
        }
    }
}
