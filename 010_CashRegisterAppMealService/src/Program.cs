using System;
using System.Diagnostics;
using System.Reflection;
using System.Text;
using System.Threading;
using System.Windows.Forms;
using System.Runtime.InteropServices;
using CashRegisterApp.Common.LogManager;

namespace CashRegisterAppMealService
{
    static class Program
    {
        // WM_APP + 1: Mono's own messages use WM_USER + 1 (mouse enter) to WM_USER + 5
        private const int WM_SHOWME = 0x8001;

        [DllImport("User32.dll", EntryPoint = "SendMessage")]
        public static extern int PostMessage(IntPtr hWnd, int Msg, int wParam, int lParam);

        [DllImport("User32.dll", EntryPoint = "FindWindow")]
        public static extern IntPtr FindWindow(string lpClassName, string lpWindowName);

        public static void HandleRunningInstance(Process instance)
        {
            // 发消息，激活已经在运行的应用程序，从托管盘中弹出
            PostMessage(FindWindow(null, "CashRegisterAppMealService"), WM_SHOWME, 0, 0);
        }

        public static Process RunningInstance()
        {
            Process currentProcess = Process.GetCurrentProcess();
            Process[] processes = Process.GetProcessesByName(currentProcess.ProcessName);
            foreach (Process process in processes)
            {
                try
                {
                    if (process.Id != currentProcess.Id &&
                        Assembly.GetExecutingAssembly().Location.Replace("/", "\\") == process.MainModule.FileName)
                    {
                        return process;
                    }
                }
                catch (System.ComponentModel.Win32Exception)
                {
                }
                catch (InvalidOperationException)
                {
                }
            }
            return null;
        }

        private static void Application_ThreadException(object sender, System.Threading.ThreadExceptionEventArgs e)
        {
            string msg = GetExceptionMsg(e.Exception, e.ToString());
            Log.Write(LogType.OperateException, "全局异常", msg);
        }
        private static void CurrentDomain_UnhandledException(object sender, UnhandledExceptionEventArgs e)
        {
            string msg = GetExceptionMsg(e.ExceptionObject as Exception, e.ToString());
            Log.Write(LogType.OperateException, "全局异常", msg);
        }
        private static string GetExceptionMsg(Exception ex, string backStr)
        {
            StringBuilder sb = new StringBuilder();
            sb.AppendLine("****************************异常文本****************************");
            sb.AppendLine("【出现时间】：" + DateTime.Now.ToString());
            if (ex != null)
            {
                sb.AppendLine("【异常类型】：" + ex.GetType().Name);
                sb.AppendLine("【异常信息】：" + ex.Message);
                sb.AppendLine("【堆栈调用】：" + ex.StackTrace);
            }
            else
            {
                sb.AppendLine("【未处理异常】：" + backStr);
            }
            sb.AppendLine("***************************************************************");
            return sb.ToString();
        }
        [STAThread]
        static void Main(string[] args)
        {
            bool isRebootServices = false;
#if (!DEBUG)
            if (0 == 0)
            {
                //  加密验证
                if (args == null || args.Length != 2)
                {
                    return;
                }
                if (args[0] != "fuioupay")
                {
                    return;
                }

                isRebootServices = args[1] == "1";
            }
#endif

            //  关闭已存在的加载
            Process instance = RunningInstance();
            if (instance != null)
            {
                if(!isRebootServices)
                {
                    HandleRunningInstance(instance);
                }
                Environment.Exit(1);
                return;
            }

            
            try
            {
                Application.SetUnhandledExceptionMode(UnhandledExceptionMode.CatchException);//设置应用程序处理异常方式：ThreadException处理
                Application.ThreadException += new ThreadExceptionEventHandler(Application_ThreadException);//处理UI线程异常
                AppDomain.CurrentDomain.UnhandledException += new UnhandledExceptionEventHandler(CurrentDomain_UnhandledException);//处理非UI线程异常
                Application.EnableVisualStyles();
                Application.SetCompatibleTextRenderingDefault(false);
                Application.Run(new CashRegisterAppMealService(isRebootServices));
            }
            catch (Exception ex)
            {
                string msg = GetExceptionMsg(ex, string.Empty);
                Log.Write(LogType.OperateException, "主程序启动异常", ex.Message);
                MessageBox.Show(msg, "系统错误", MessageBoxButtons.OK, MessageBoxIcon.Error);
            }
        }
    }
}
