/*
 * Reads [saas] network from saas_cfg.ini in the program folder. A value of "0" stores true in
 * Config.DisabledTestNetWork and skips the check. Otherwise a thread-pool item tries a TCP
 * connection to the host and port of Config.url. If that fails within 5 seconds, the failure is
 * logged and ncpa.cpl is opened. An unparsable url skips the check silently, and exceptions are
 * logged.
 */
using CashRegisterApp.Common.AppConfig;
using CashRegisterApp.Common.LogManager;
using CashRegisterApp.Common.Tools;
using System;
using System.Diagnostics;
using System.Net.Sockets;
using System.Threading;

namespace CashRegisterApp
{
    /// <summary>
    /// 启动时检查能否连上 SaaS 服务器，连不上时打开系统的网络连接页面。
    /// saas_cfg.ini [saas] network=0 关闭此检查。
    /// </summary>
    public class CheckSaasNet
    {
        public void Start()
        {
            IniHelper ini = new IniHelper(AppDomain.CurrentDomain.BaseDirectory + "\\saas_cfg.ini");
            // Any other value read from the file leaves the check on.
            Config.DisabledTestNetWork = ini.ReadIniFile("saas", "network") == "0";
            if (Config.DisabledTestNetWork)
                return;
            ThreadPool.QueueUserWorkItem(Check);
        }

        private void Check(object state)
        {
            try
            {
                Uri uri;
                if (!Uri.TryCreate(Config.url, UriKind.Absolute, out uri))
                    return;
                if (Connected(uri))
                    return;
                Log.Write(LogType.正常, "网络检测", "无法连接服务器[" + uri.Host + "]，打开网络连接");
                Process.Start("ncpa.cpl");
            }
            catch (Exception ex)
            {
                Log.Write(LogType.异常, "网络检测", ex.Message);
            }
        }

        private static bool Connected(Uri uri)
        {
            using (TcpClient client = new TcpClient())
            {
                try
                {
                    // Uri.Port comes from the scheme when the url has none, for example 443 for
                    // https.
                    IAsyncResult ar = client.BeginConnect(uri.Host, uri.Port, null, null);
                    // 5 秒内连不上即视为断网
                    return ar.AsyncWaitHandle.WaitOne(5000) && client.Connected;
                }
                catch (SocketException)
                {
                    return false;
                }
            }
        }
    }
}
