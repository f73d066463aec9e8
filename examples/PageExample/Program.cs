using CashRegisterApp;
using CashRegisterApp.Common.Tools;
using CefSharp.WinForms;
using System;
using System.Linq;
using System.Net;
using System.Threading;
using System.Windows.Forms;

namespace PageExample
{
    /// <summary>
    /// The page's part, as the browser would do it: the main window is started as Program.Main starts
    /// it, and once MainFrm.OnLoad has registered its objects with the browser, their public methods
    /// are called by name with the page's arguments. Run from bin/:
    ///   MONO_IOMAP=all xvfb-run -a mono PageExample.exe
    /// </summary>
    static class Program
    {
        [STAThread]
        static void Main()
        {
            // The cloud hosts are placeholders: every web request leaves for 127.0.0.1:1 (refused), and
            // the start-up network check (CheckSaasNet) is off.
            LocalOnly.Install();
            new IniHelper(AppDomain.CurrentDomain.BaseDirectory + "\\saas_cfg.ini").WriteIniFile("saas", "network", "0");

            Application.EnableVisualStyles();
            Application.SetCompatibleTextRenderingDefault(false);
            MainFrm frm = new MainFrm();
            // The browser calls the objects on a thread of its own, not on the window's thread
            frm.Shown += (s, e) => new Thread(() => Page(frm)).Start();
            Application.Run(frm);
            Console.WriteLine("closed");
            // The program itself ends here by killing its own process (MainFrm.KillTerminalApp).
            Environment.Exit(0);
        }

        /// <summary>
        /// What the page does once it has loaded
        /// </summary>
        static void Page(MainFrm frm)
        {
            ChromiumWebBrowser browser = frm.browser;
            Console.WriteLine("registered: " + string.Join(", ", browser.JavascriptObjects.Keys));
            Call(browser, "bound", "setItem", "pageExample", "hello");
            Call(browser, "bound", "getItem", "pageExample");
            Call(browser, "bound", "getVersion");
            Call(browser, "bound", "getAppSn");
            Call(browser, "boundAsync", "getScreenWidth");
            Console.WriteLine("main window at " + frm.Left + "," + frm.Top);
            Call(browser, "bound", "loadPercent", 100);
            Console.WriteLine("main window at " + frm.Left + "," + frm.Top);
            Call(browser, "bound", "exit", false);
        }

        static object Call(ChromiumWebBrowser browser, string name, string method, params object[] args)
        {
            object target = browser.JavascriptObjects[name];
            object result = target.GetType().GetMethods().First(m => m.Name == method && m.GetParameters().Length == args.Length).Invoke(target, args);
            Console.WriteLine(name + "." + method + "(" + string.Join(", ", args) + ") = " + (result ?? "(void)"));
            return result;
        }
    }

    /// <summary>
    /// Sends every web request for a host other than 127.0.0.1 to http://127.0.0.1:1 instead.
    /// </summary>
    class LocalOnly : IWebRequestCreate
    {
        public static void Install()
        {
            WebRequest.RegisterPrefix("http://", new LocalOnly());
            WebRequest.RegisterPrefix("https://", new LocalOnly());
        }

        public WebRequest Create(Uri uri)
        {
            return WebRequest.CreateDefault(uri.Host == "127.0.0.1" ? uri : new Uri("http://127.0.0.1:1" + uri.PathAndQuery));
        }
    }
}
