/*
 * Starts the print-template configuration window after ending any earlier copy of the same
 * executable. Main asks RunningInstance for another process with the same process name and the
 * same executable path, kills it, waits up to three seconds, then runs PrintModelConfig with the
 * command-line arguments. HandleRunningInstance instead restores and brings forward a given
 * process's main window.
 */
using System;
using System.Linq;
using System.Windows.Forms;
using System.Diagnostics;
using System.Reflection;

namespace CashRegisterAppPrinter
{
    static class Program
    {

        [System.Runtime.InteropServices.DllImport("User32.dll")]
        private static extern bool ShowWindowAsync(IntPtr hWnd, int cmdShow);
        [System.Runtime.InteropServices.DllImport("User32.dll")]
        private static extern bool SetForegroundWindow(IntPtr hWnd);
        /// <summary>
        /// Show command 1 for ShowWindowAsync, which restores a minimized window and shows it.
        /// </summary>
        private const int SW_SHOWNOMAL = 1;

        /// <summary>
        /// 程序的主入口点。
        /// </summary>
        [STAThread]
        static void Main(string[] args)
        {

            Process instance = RunningInstance();
            if (instance != null)
            {
                instance.Kill();
                // Waits at most 3000 ms; if the old process hasn't exited by then, startup
                // continues anyway.
                instance.WaitForExit(3000);
            }

            Application.EnableVisualStyles();
            Application.SetCompatibleTextRenderingDefault(false);
            Application.Run(new PrintModelConfig() { args = args });
        }

        public static void HandleRunningInstance(Process instance)
        {
            ShowWindowAsync(instance.MainWindowHandle, SW_SHOWNOMAL);
            SetForegroundWindow(instance.MainWindowHandle);
        }

        public static Process RunningInstance()
        {
            Process current = Process.GetCurrentProcess();
            Process[] processes = Process.GetProcessesByName(current.ProcessName);

            //Loop through the running processes in with the same name 
            foreach (Process process in processes)
            {
                //Ignore the current process 
                if (process.Id != current.Id)
                {
                    //Make sure that the process is running from the exe file. 
                    string fileName;
                    try
                    {
                        // Reading MainModule throws for processes this one may not inspect or that
                        // already exited, so those are skipped rather than matched.
                        fileName = process.MainModule.FileName;
                    }
                    catch (System.ComponentModel.Win32Exception)
                    {
                        continue;
                    }
                    catch (InvalidOperationException)
                    {
                        continue;
                    }
                    // Location may use forward slashes, so they become backslashes before the
                    // ordinal, case-sensitive comparison with the module path.
                    if (Assembly.GetExecutingAssembly().Location.Replace("/", "\\") == fileName)
                    {
                        //Return the other process instance.  
                        return process;
                    }
                }
            }
            //No other instance was found, return null.  
            return null;
        }

    }
}
