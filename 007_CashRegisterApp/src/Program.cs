/*
 * Starts the cash register client as a single instance and prepares the machine before the main
 * window opens. Main brings an already running copy forward and exits unless arguments were
 * passed. It then stops helper processes, waits for the previous instance recorded in
 * saas_cfg.ini, applies files staged in _update_dir and checks free disk space. Next it installs
 * bundled certificates and fonts, requires the machine serial and app name lookups to succeed,
 * runs one-time and per-start file housekeeping, and runs MainFrm. Global handlers log exceptions
 * that escape the UI thread or the app domain.
 */
using CashRegisterApp.Common.AppConfig;
using CashRegisterApp.Common.DataAccess;
using CashRegisterApp.Common.Entity;
using CashRegisterApp.Common.LogManager;
using CashRegisterApp.Common.Tools;
using System;
using System.Diagnostics;
using System.IO;
using System.Linq;
using System.Net;
using System.Runtime.InteropServices;
using System.Text;
using System.Threading;
using System.Windows.Forms;

namespace CashRegisterApp
{
    static class Program
    {
        /// <summary>
        /// Win32 imports used by HandleRunningInstance to restore and raise another instance's main
        /// window.
        /// </summary>
        [DllImport("User32.dll", CharSet = CharSet.Auto)]

        private static extern bool ShowWindowAsync(IntPtr hWnd, int cmdShow);



        [DllImport("User32.dll", CharSet = CharSet.Auto)]

        private static extern bool SetForegroundWindow(IntPtr hWnd);



        /// <summary>
        /// Win32 show command 1 (normal window), passed to ShowWindowAsync.
        /// </summary>
        private const int SW_SHOWNOMAL = 1;


        /// <summary>
        /// 应用程序的主入口点。
        /// </summary>
        [STAThread]
        static void Main(string[] args)
        {
            var process = RunningInstance();
            if (process != null)
            {
                // Starting with any arguments skips the single-instance exit, so a second copy
                // continues alongside the first.
                if (args == null || args.Length == 0)
                {
                    HandleRunningInstance(process);
                    // Exits with code 1 after raising the existing window; nothing below runs.
                    Environment.Exit(1);
                    return;
                }
            }
            // Name prefixes, matched case-insensitively; each matching process is killed and
            // waited on for up to 3 s before the next step.
            KillProcess("CefSharp.BrowserSubprocess");
            KillProcess("CashRegisterAppUpdate");
            KillProcess("CashRegisterAppMealService");

            // 等待上次退出的旧进程真正退出（确保端口/驱动等资源释放）
            EnsureLastProcessExited();
            // Runs after the helpers are killed and the previous instance is waited on; update
            // failures are only logged, so startup continues.
            CopyUpdateApp();
            try
            {
                // start.bat in the base directory is removed on each launch; File.Delete does not
                // throw when the file is absent.
                string startSh = System.AppDomain.CurrentDomain.BaseDirectory + @"\start.bat";
                File.Delete(startSh);
                // CatchException routes UI-thread exceptions to Application_ThreadException
                // instead of ending the process, while other threads' failures reach
                // CurrentDomain_UnhandledException; this must be set before any form is created.
                Application.SetUnhandledExceptionMode(UnhandledExceptionMode.CatchException);
                Application.ThreadException += Application_ThreadException;
                AppDomain.CurrentDomain.UnhandledException += CurrentDomain_UnhandledException;
                string spStr = Path.GetPathRoot(AppDomain.CurrentDomain.BaseDirectory);
                DriveInfo firstDrive = new DriveInfo(spStr == null ? null : spStr[0].ToString());
                // Only a ready fixed drive is checked; bytes are scaled to GiB, e.g. 536,870,912
                // bytes gives 0.5, which is below 1, so startup stops with a message.
                if (firstDrive.IsReady && firstDrive.DriveType == DriveType.Fixed && (firstDrive.AvailableFreeSpace / 1024.0 / 1024 / 1024) < 1)
                {
                    MessageBox.Show(RenriTecConfig.zh("磁盘空间不足，请清理磁盘后重试"), RenriTecConfig.zh("系统错误"), MessageBoxButtons.OK, MessageBoxIcon.Error);
                    return;
                }
                UpdateG2();
                InstallRootR46();
                InstallFont();
                try
                {

                    // A failure here stops startup; when the upper-cased message contains FIPS
                    // past its first character, the hint names the registry value that disables
                    // the FIPS algorithm policy.
                    ComputerHelper.GetAppSn();

                }
                catch (Exception ex)
                {
                    string msg = RenriTecConfig.zh("获取机器序列号失败");
                    if (ex.Message.ToUpper().IndexOf("FIPS") > 0)
                    {
                        msg += "，";
                        msg += RenriTecConfig.zh("可修改注册表");
                        msg += "：";
                        msg += @"HKEY_LOCAL_MACHINE\SYSTEM\CurrentControlSet\Control\Lsa\FipsAlgorithmPolicy\Enabled = 0";
                    }
                    Log.Write(LogType.Error, "主程序启动异常", ex.Message);
                    MessageBox.Show(msg, RenriTecConfig.zh("系统错误"), MessageBoxButtons.OK, MessageBoxIcon.Error);
                    return;
                }
                try
                {
                    // Any failure is reported as a network error and stops startup; the dialog
                    // title comes from appname in skin/skin.ini, or else the default name.
                    RenriTecConfig.getAppName();
                }
                catch
                {
                    string appname = RenriTecConfig.zh("富掌柜收银");
                    string skinPath = System.AppDomain.CurrentDomain.BaseDirectory + @"\skin";
                    if (Directory.Exists(skinPath))
                    {
                        IniHelper iniHelper = new IniHelper((skinPath + @"\skin.ini"));
                        appname = iniHelper.ReadIniFile("config", "appname");
                        if (string.IsNullOrEmpty(appname)) { appname = RenriTecConfig.zh("富掌柜收银"); }

                    }
                    string msg = RenriTecConfig.zh("网络错误，请检查网络！");
                    Log.Write(LogType.Error, "主程序启动异常", "序列号异常，检查序列号是否存在时，网络错误！");
                    MessageBox.Show(msg, appname, MessageBoxButtons.OK, MessageBoxIcon.Error);
                    return;
                }
                FileHelper.UpdateLoadingImage();
                // Both steps catch and log their own errors, so neither can stop startup.
                ChcekNetPrintExe();
                CreateChangeFile();
                Application.EnableVisualStyles();
                Application.SetCompatibleTextRenderingDefault(false);
                // Blocks until the main form closes; exceptions from constructing MainFrm, or from
                // earlier steps not caught locally, land in the catch below.
                Application.Run(new MainFrm());
                
            }
            catch (Exception ex)
            {
                // The dialog shows the formatted type, message and stack trace, but only the
                // message is logged.
                string str = GetExceptionMsg(ex, string.Empty);
                Log.Write(LogType.Error, "主程序启动异常", ex.Message);
                MessageBox.Show(str, RenriTecConfig.zh("系统错误"), MessageBoxButtons.OK, MessageBoxIcon.Error);

            }
        }


        static void CheckDiskInfo()
        {
            
        }

        /// <summary>
        /// Installs each bundled font from the Install folder that is present; missing files are
        /// skipped one by one.
        /// </summary>
        static void InstallFont()
        {
            //思源
            string file = Path.Combine(AppDomain.CurrentDomain.BaseDirectory, "Install\\SourceHanSans.otf");
            if (File.Exists(file))
            {
                FileHelper.InstallFont(file);
            }
            //阿拉伯字体
            file = Path.Combine(AppDomain.CurrentDomain.BaseDirectory, "Install\\UKIJTuT.ttf");
            if (File.Exists(file))
            {
                FileHelper.InstallFont(file);
            }
            file = Path.Combine(AppDomain.CurrentDomain.BaseDirectory, "Install\\DS-Digital.ttf");
            if (File.Exists(file))
            {
                FileHelper.InstallFont(file);
            }
            file = Path.Combine(AppDomain.CurrentDomain.BaseDirectory, "Install\\TenSans.otf");
            if (File.Exists(file))
            {
                FileHelper.InstallFont(file);
            }

        }

        #region 添加证书

        /// <summary>
        /// Adds Install\g2.cer to the local machine's trusted root store. A missing file does
        /// nothing, and any failure, such as lacking write access to that store, is logged without
        /// stopping startup.
        /// </summary>
        static void UpdateG2()
        {
            try
            {
                string file = Path.Combine(AppDomain.CurrentDomain.BaseDirectory, "Install\\g2.cer");
                if (!File.Exists(file))
                {
                    return;
                }
                System.Security.Cryptography.X509Certificates.X509Certificate2 cert = new System.Security.Cryptography.X509Certificates.X509Certificate2(file);
                System.Security.Cryptography.X509Certificates.X509Store store = new System.Security.Cryptography.X509Certificates.X509Store(System.Security.Cryptography.X509Certificates.StoreName.Root, System.Security.Cryptography.X509Certificates.StoreLocation.LocalMachine);
                store.Open(System.Security.Cryptography.X509Certificates.OpenFlags.ReadWrite);
                store.Add(cert);
                store.Close();
            }
            catch (Exception ex)
            {
                Log.Write(LogType.Error, "安装G2证书异常", ex.Message);
            }

        }


        /// <summary>
        /// Same steps as UpdateG2, for Install\rootr46.crt.
        /// </summary>
        static void InstallRootR46()
        {
            try
            {
                string file = Path.Combine(AppDomain.CurrentDomain.BaseDirectory, "Install\\rootr46.crt");
                if (!File.Exists(file))
                {
                    return;
                }
                System.Security.Cryptography.X509Certificates.X509Certificate2 cert = new System.Security.Cryptography.X509Certificates.X509Certificate2(file);
                System.Security.Cryptography.X509Certificates.X509Store store = new System.Security.Cryptography.X509Certificates.X509Store(System.Security.Cryptography.X509Certificates.StoreName.Root, System.Security.Cryptography.X509Certificates.StoreLocation.LocalMachine);
                store.Open(System.Security.Cryptography.X509Certificates.OpenFlags.ReadWrite);
                store.Add(cert);
                store.Close();
            }
            catch (Exception ex)
            {
                Log.Write(LogType.Error, "安装RootR46证书异常", ex.Message);
            }

        }

        #endregion
        /// <summary>
        /// 创建特殊小票生产标识文件
        /// </summary>
        static void CreateChangeFile()
        {
            // Rewrites printsave/tm in changefile.dat with the start time as HH:mm:ss, e.g.
            // 09:05:30, on every launch; errors are only logged.
            try
            {
                string fileName = System.AppDomain.CurrentDomain.BaseDirectory + @"\changefile.dat";
                IniHelper iniHelper = new IniHelper(fileName);

                iniHelper.WriteIniFile("printsave", "tm", DateTime.Now.ToString("HH:mm:ss"));
            }
            catch (Exception ex)
            {
                Log.Write(LogType.Error, "主程序启动异常", ex.Message);
            }
        }


        /// <summary>
        /// One-time cleanup gated by netprintexe/isdelete in saas_bak.dat: while the flag is empty
        /// or 0, every base-directory file whose path contains CashRegisterAppNP_ is deleted, and
        /// then the flag is set to 1. If a delete throws, the flag stays unset and the cleanup
        /// repeats on the next start.
        /// </summary>
        public static void ChcekNetPrintExe()
        {
            try
            {
                string netprintCfgFile = System.AppDomain.CurrentDomain.BaseDirectory + @"\saas_bak.dat";
                var netprintIniHelper = new IniHelper((netprintCfgFile));
                string isdelete = netprintIniHelper.ReadIniFile("netprintexe", "isdelete");
                if (string.IsNullOrEmpty(isdelete) || isdelete == "0")
                {
                    foreach (string file in Directory.GetFiles(System.AppDomain.CurrentDomain.BaseDirectory).Where(x => x.Contains("CashRegisterAppNP_")))
                    {
                        File.Delete(file);
                    }
                    netprintIniHelper.WriteIniFile("netprintexe", "isdelete", "1");
                }
            }
            catch (Exception ex)
            {
                Log.Write(LogType.Error, "主程序启动异常", ex.Message);
            }
        }

        /// <summary>
        /// Restores the given process's window to normal size and brings it to the foreground;
        /// ShowWindowAsync does not wait for that process to respond.
        /// </summary>
        public static void HandleRunningInstance(Process instance)

        {

            ShowWindowAsync(instance.MainWindowHandle, SW_SHOWNOMAL);

            SetForegroundWindow(instance.MainWindowHandle);

        }



        /// <summary>
        /// Returns the first other process sharing this process's name when this assembly's path,
        /// with forward slashes turned into backslashes, equals the current process's main module
        /// file; otherwise returns null.
        /// </summary>
        public static Process RunningInstance()

        {

            Process current = Process.GetCurrentProcess();

            Process[] processes = Process.GetProcessesByName(current.ProcessName);



            foreach (Process process in processes)

            {

                if (process.Id != current.Id)

                {

                    if (System.Reflection.Assembly.GetExecutingAssembly().Location.Replace("/", "\\") == current.MainModule.FileName)

                    {

                        return process;

                    }

                }

            }

            return null;

        }
        /// <summary>
        /// Walks every process from last to first and kills those whose name starts with name,
        /// ignoring case, so the prefix CashRegisterAppUpdate also matches CashRegisterAppUpdate2.
        /// </summary>
        public static void KillProcess(string name)
        {
            Process[] s = Process.GetProcesses();


            for (int i = s.Length - 1; i > -1; i--)
            {
                Process p = s[i];

                if (p.ProcessName.ToLower().StartsWith(name.ToLower()))
                {
                    try
                    {
                        p.Kill();
                    }
                    catch
                    {

                    }
                    finally
                    {
                        // Runs even when Kill failed, waiting up to 3 s for each matching process.
                        p.WaitForExit(3000);
                    }




                }
            }

        }

        /// <summary>
        /// 检查是否有上次退出的旧进程，等待其彻底退出以释放端口等系统资源
        /// 避免 HttpListener 状态冲突导致启动失败
        /// </summary>
        private static void EnsureLastProcessExited()
        {
            try
            {
                string configFile = AppDomain.CurrentDomain.BaseDirectory + @"\saas_cfg.ini";
                IniHelper iniHelper = new IniHelper(configFile);
                string lastPid = iniHelper.ReadIniFile("process", "lastPid");

                // 先清空 PID（防止进程意外崩溃后重启又读到旧 PID）
                iniHelper.WriteIniFile("process", "lastPid", "");

                Log.Write(LogType.Important, "程序启动", "EnsureLastProcessExited 已执行，lastPid=" + (string.IsNullOrEmpty(lastPid) ? "(空)" : lastPid));

                // An empty or non-numeric value, or this process's own PID, means there is nothing
                // to wait for.
                if (string.IsNullOrEmpty(lastPid)) return;
                if (!int.TryParse(lastPid, out int lastPidInt)) return;

                // 如果 lastPid 就是当前进程，跳过
                if (lastPidInt == Process.GetCurrentProcess().Id)
                {
                    return;
                }

                var currentProcessName = Process.GetCurrentProcess().ProcessName;
                // Up to five rounds. Each round waits 5 s for a normal exit, then kills and waits
                // 3 s more, plus 2 s after any confirmed exit, so the worst case is about 50 s.
                for (int round = 1; round <= 5; round++)
                {
                    Process oldProc;
                    // GetProcessById throws once no process has that PID, which counts as exited.
                    try { oldProc = Process.GetProcessById(lastPidInt); }
                    catch
                    {
                        // 进程已退出，等待端口释放
                        Log.Write(LogType.Important, "程序启动", "旧进程[PID=" + lastPidInt + "]" + (round > 1 ? "已确认退出" : "在启动前已退出，无需处理"));
                        break;
                    }

                    // 验证是否仍是同名进程（防止 PID 被系统复用给其他程序）
                    if (!oldProc.ProcessName.Equals(currentProcessName, StringComparison.OrdinalIgnoreCase))
                    {
                        Log.Write(LogType.Important, "程序启动", "旧PID[" + lastPidInt + "]已被系统复用给其他程序[" + oldProc.ProcessName + "]，跳过处理");
                        break;
                    }

                    if (round == 1)
                        Log.Write(LogType.Important, "程序启动", "发现上次进程[PID=" + lastPidInt + "]仍在运行，等待其退出...");
                    else
                        Log.Write(LogType.Important, "程序启动", "旧进程[PID=" + lastPidInt + "]第" + round + "轮检测仍存活，继续处理...");

                    bool exited = oldProc.WaitForExit(5000);
                    if (exited)
                    {
                        Log.Write(LogType.Important, "程序启动", "旧进程[PID=" + lastPidInt + "]已自行退出，等待HTTP.SYS释放端口...");
                        // The pause gives HTTP.SYS time to release the listener's ports before
                        // this instance starts its own.
                        Thread.Sleep(2000);
                        break;
                    }

                    // 等待超时，强制终止
                    Log.Write(LogType.Important, "程序启动", "旧进程[PID=" + lastPidInt + "]等待超时，第" + round + "次强制终止...");
                    // A failed Kill is logged, and the loop still waits and rechecks.
                    try { oldProc.Kill(); }
                    catch (Exception ex)
                    {
                        Log.Write(LogType.Important, RenriTecConfig.zh("程序启动"), RenriTecConfig.zh("终止旧进程异常：") + ex.Message);
                    }

                    // 再等一次
                    exited = oldProc.WaitForExit(3000);
                    if (exited)
                    {
                        Log.Write(LogType.Important, "程序启动", "旧进程[PID=" + lastPidInt + "]已被终止，等待HTTP.SYS释放端口...");
                        Thread.Sleep(2000);
                        // Kill 后下一轮用 GetProcessById 确认退出，不再打"等待其退出"
                        try { Process.GetProcessById(lastPidInt); }
                        catch { break; }
                    }
                    else
                    {
                        Log.Write(LogType.Important, "程序启动", "旧进程[PID=" + lastPidInt + "]强制终止后仍未响应");
                    }

                    // After the last round, logs whether the PID is still alive; startup proceeds
                    // either way.
                    if (round == 5)
                    {
                        try
                        {
                            Process.GetProcessById(lastPidInt);
                            Log.Write(LogType.Important, "程序启动", "旧进程[PID=" + lastPidInt + "]经过" + 5 + "轮检测仍存活，服务启动可能失败");
                        }
                        catch
                        {
                            Log.Write(LogType.Important, "程序启动", "旧进程[PID=" + lastPidInt + "]最终已确认退出");
                        }
                    }
                }
            }
            catch (Exception ex)
            {
                // Any error reading or writing the config file is logged, and startup continues.
                Log.Write(LogType.Important, "程序启动", "检查旧进程异常：" + ex.Message);
            }
        }

        /// <summary>
        /// Applies a staged update. Each top-level file in _update_dir overwrites its copy in the
        /// base directory, and each subfolder's direct files go into a same-named folder there,
        /// created if absent; deeper nesting is not copied.
        /// </summary>
        private static void CopyUpdateApp()
        {
            var _updatedir = System.AppDomain.CurrentDomain.BaseDirectory + "\\_update_dir";
            if (!System.IO.Directory.Exists(_updatedir))
            {
                return;
            }
            // True when skin.ini names an app other than the default name; the staged sound folder
            // is then skipped.
            bool isyy = false;
            if (Directory.Exists(System.AppDomain.CurrentDomain.BaseDirectory + @"\skin\") && File.Exists(System.AppDomain.CurrentDomain.BaseDirectory + @"\skin\" + "skin.ini"))
            {
                isyy = new IniHelper((System.AppDomain.CurrentDomain.BaseDirectory + @"\skin\" + "skin.ini")).ReadIniFile("config", "appname") != RenriTecConfig.zh("富掌柜收银");
            }
            try
            {
                DirectoryInfo dir = new DirectoryInfo(_updatedir);
                foreach (FileSystemInfo fsi in dir.GetFileSystemInfos())
                {
                    if (fsi is FileInfo)
                    {
                        File.Copy(fsi.FullName, System.AppDomain.CurrentDomain.BaseDirectory + "\\" + fsi.Name, true);
                    }
                    else
                    {
                        if(isyy)
                        {
                            if (fsi.Name == "sound")
                                continue;
                        }
                        string dir2 = _updatedir + "\\" + fsi.Name;
                        string dir1 = System.AppDomain.CurrentDomain.BaseDirectory + "\\" + fsi.Name;
                        if (!System.IO.Directory.Exists(dir1))
                        {
                            System.IO.Directory.CreateDirectory(dir1);
                        }
                        foreach (FileSystemInfo fsi2 in new DirectoryInfo(dir2).GetFileSystemInfos())
                        {
                            if (!(fsi2 is FileInfo))
                                continue;
                            File.Copy(fsi2.FullName, dir1 + "\\" + fsi2.Name, true);
                        }
                    }
                }
                // Reached only after every copy succeeds; any exception leaves the folder in
                // place, so the copy is retried at the next start.
                Directory.Delete(_updatedir, true);
            }
            catch (Exception ex)
            {
                Log.Write(LogType.Error, "全局异常", GetExceptionMsg(ex, ex.ToString()));
            }
        }

        /// <summary>
        /// 应用程序线程异常
        /// </summary>
        /// <param name="sender"></param>
        /// <param name="e"></param>
        private static void Application_ThreadException(object sender, System.Threading.ThreadExceptionEventArgs e)
        {
            // With CatchException mode set, the UI thread survives; the exception is only logged.
            string str = GetExceptionMsg(e.Exception, e.ToString());
            Log.Write(LogType.Error, "全局异常", str);
        }
        /// <summary>
        /// 未捕获的异常处理
        /// </summary>
        /// <param name="sender"></param>
        /// <param name="e"></param>
        private static void CurrentDomain_UnhandledException(object sender, UnhandledExceptionEventArgs e)
        {
            // ExceptionObject may not be an Exception; the cast then yields null, and the event
            // args text is logged instead.
            string str = GetExceptionMsg(e.ExceptionObject as Exception, e.ToString());
            Log.Write(LogType.Error, "全局异常", str);
        }
        /// <summary>
        /// 生成自定义异常消息
        /// </summary>
        /// <param name="ex">异常对象</param>
        /// <param name="backStr">备用异常消息：当ex为null时有效</param>
        /// <returns>异常字符串文本</returns>
        static string GetExceptionMsg(Exception ex, string backStr)
        {
            // Builds a framed block with the time, then either the type, message and stack trace
            // of ex, or backStr when ex is null; inner exceptions are not included.
            StringBuilder sb = new StringBuilder();
            sb.AppendLine("****************************异常文本****************************");
            sb.AppendLine(RenriTecConfig.zh("【出现时间】：") + DateTime.Now.ToString());
            if (ex != null)
            {
                sb.AppendLine(RenriTecConfig.zh("【异常类型】：") + ex.GetType().Name);
                sb.AppendLine(RenriTecConfig.zh("【异常信息】：") + ex.Message);
                sb.AppendLine(RenriTecConfig.zh("【堆栈调用】：") + ex.StackTrace);
            }
            else
            {
                sb.AppendLine(RenriTecConfig.zh("【未处理异常】：") + backStr);
            }
            sb.AppendLine("***************************************************************");
            return sb.ToString();
        }
    }

}
