using CashRegisterApp;
using CashRegisterApp.Common.Tools;
using System;
using System.Linq;
using System.Net;
using System.Threading;
using System.Windows.Forms;
using Xunit;

namespace MainApp.Tests
{
    public class MainFrmTests
    {
        /// <summary>
        /// MainFrm.OnLoad joins the parts (databases, bound objects, background services) and registers
        /// bound with the browser; the page's calls reach it from a thread of their own, as the browser's
        /// do, and loadPercent(100) brings the main window on screen.
        /// </summary>
        [Fact]
        public void OnLoadRegistersBoundAndItAnswers()
        {
            // Cloud hosts are placeholders: web requests go to 127.0.0.1:1, the start-up network check is off.
            WebRequest.RegisterPrefix("http://", new LocalOnly());
            WebRequest.RegisterPrefix("https://", new LocalOnly());
            new IniHelper(AppDomain.CurrentDomain.BaseDirectory + "\\saas_cfg.ini").WriteIniFile("saas", "network", "0");

            // These locals are written on the worker thread and read only after ui.Join returns.
            // Their starting values (null, -1) make the asserts fail if the worker never reached
            // the line that sets them.
            string registered = null;
            object answer = null;
            int left = -1, top = -1;
            Exception error = null;
            Thread ui = new Thread(() =>
            {
                try
                {
                    MainFrm frm = new MainFrm();
                    // Shown fires on the UI thread. The calls go to a new thread so the UI thread
                    // stays free to run its message loop while bound's methods run.
                    frm.Shown += (s, e) => new Thread(() =>
                    {
                        try
                        {
                            registered = string.Join(",", frm.browser.JavascriptObjects.Keys);
                            object bound = frm.browser.JavascriptObjects["bound"];
                            Call(bound, "setItem", "mainAppTest", "ok");
                            answer = Call(bound, "getItem", "mainAppTest");
                            Call(bound, "loadPercent", 100);
                            // Read right after loadPercent(100); the asserts expect the window at
                            // the screen origin, (0, 0).
                            left = frm.Left;
                            top = frm.Top;
                            // exit(false) has to end Application.Run so the ui thread finishes; if
                            // it does not, Join gives up after two minutes and the first assert
                            // fails.
                            Call(bound, "exit", false);
                        }
                        catch (Exception ex)
                        {
                            error = ex;
                            // Ends the message loop so the thread still finishes and the failure
                            // shows up in error instead of as a two-minute timeout.
                            Application.Exit();
                        }
                    }).Start();
                    Application.Run(frm);
                }
                catch (Exception ex)
                {
                    error = ex;
                }
            });
            // Windows Forms needs an STA thread. IsBackground keeps a window that never closes
            // from holding the test process open.
            ui.SetApartmentState(ApartmentState.STA);
            ui.IsBackground = true;
            ui.Start();

            Assert.True(ui.Join(TimeSpan.FromMinutes(2)), "MainFrm did not load and close");
            Assert.Null(error);
            // The keys are joined in the order JavascriptObjects gives them, so this expects
            // exactly these three names in this order.
            Assert.Equal("bound,boundAsync,payBoundAsync", registered);
            Assert.Equal("ok", answer);
            Assert.Equal(0, left);
            Assert.Equal(0, top);
        }

        /// <summary>
        /// Takes the first public method with the given name and argument count without looking at
        /// argument types, so overloads of the same arity resolve to whichever GetMethods lists
        /// first.
        /// </summary>
        private static object Call(object target, string method, params object[] args)
        {
            return target.GetType().GetMethods().First(m => m.Name == method && m.GetParameters().Length == args.Length).Invoke(target, args);
        }

        private class LocalOnly : IWebRequestCreate
        {
            public WebRequest Create(Uri uri)
            {
                return WebRequest.CreateDefault(uri.Host == "127.0.0.1" ? uri : new Uri("http://127.0.0.1:1" + uri.PathAndQuery));
            }
        }
    }
}
