/*
 * Handles popups opened by the page. When a non-primary screen exists, it builds a SecondScreenFrm
 * with that screen's bounds, fills it with a new ChromiumWebBrowser for the popup URL, and returns
 * that browser as the popup. With no second screen the popup is cancelled. The new browser uses
 * this same handler. When any browser using the handler is about to close, the current Page is
 * closed.
 */
using CefSharp;
using CefSharp.WinForms;
using System;
using System.Linq;
using System.Windows.Forms;

namespace CashRegisterApp
{
    /// <summary>
    /// 页面打开的弹出窗口（window.open）是副屏页面：放进副屏窗体 SecondScreenFrm（Page），铺满第二块屏幕。
    /// 没有第二块屏幕时不打开。主浏览器关闭时副屏一起关闭。
    /// </summary>
    public class CefLifeSpanHandler : ILifeSpanHandler
    {
        /// <summary>
        /// 副屏窗体，Controls[0] 是副屏页面的浏览器
        /// </summary>
        public SecondScreenFrm Page { get; private set; }

        public bool OnBeforePopup(IWebBrowser browserControl, IBrowser browser, IFrame frame, string targetUrl, out IWebBrowser newBrowser)
        {
            newBrowser = null;
            Screen secondScreen = Screen.AllScreens.FirstOrDefault(x => !x.Primary);
            // Returning true cancels the popup.
            if (secondScreen == null)
                return true;
            ChromiumWebBrowser pageBrowser = null;
            // The form and browser are built on the owner control's UI thread. Invoke blocks until
            // that finishes, so pageBrowser is already set when it is returned below.
            Action open = () =>
            {
                // Only one second-screen window is kept: a new popup closes the previous one.
                if (Page != null && !Page.IsDisposed)
                    Page.Close();
                Page = new SecondScreenFrm();
                Page.Bounds = secondScreen.Bounds;
                pageBrowser = new ChromiumWebBrowser(targetUrl);
                pageBrowser.Dock = DockStyle.Fill;
                pageBrowser.LifeSpanHandler = this;
                Page.Controls.Add(pageBrowser);
                Page.Show();
            };
            Control owner = browserControl as Control;
            if (owner != null && owner.InvokeRequired)
                owner.Invoke(open);
            else
                open();
            newBrowser = pageBrowser;
            return false;
        }

        public void OnBeforeClose(IWebBrowser browserControl, IBrowser browser)
        {
            SecondScreenFrm page = Page;
            if (page == null || page.IsDisposed)
                return;
            // Page is cleared before closing, so a repeated call finds null and returns. Off the
            // UI thread the close is posted with BeginInvoke.
            Page = null;
            if (page.InvokeRequired)
                page.BeginInvoke(new Action(page.Close));
            else
                page.Close();
        }
    }
}
