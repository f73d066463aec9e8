// Stand-in for CefSharp.WinForms.ChromiumWebBrowser: see Cef.cs.
using System;
using System.Collections.Generic;
using System.Windows.Forms;

namespace CefSharp.WinForms
{
    public class ChromiumWebBrowser : Control, IWebBrowser, IBrowser, IBrowserHost
    {
        public ChromiumWebBrowser(string address)
        {
        }

        public BrowserSettings BrowserSettings { get; } = new BrowserSettings();
        public ILifeSpanHandler LifeSpanHandler { get; set; }
        public IKeyboardHandler KeyboardHandler { get; set; }
        public IFocusHandler FocusHandler { get; set; }
        public IContextMenuHandler MenuHandler { get; set; }
        public IDownloadHandler DownloadHandler { get; set; }
        public bool IsBrowserInitialized { get; private set; }

        /// <summary>
        /// The objects the page's script reaches by name (bound synchronously or asynchronously).
        /// </summary>
        public Dictionary<string, object> JavascriptObjects { get; } = new Dictionary<string, object>();

        public event EventHandler<FrameLoadEndEventArgs> FrameLoadEnd;
        public event EventHandler<IsBrowserInitializedChangedEventArgs> IsBrowserInitializedChanged;

        public void RegisterJsObject(string name, object objectToBind)
        {
            JavascriptObjects[name] = objectToBind;
        }

        public void RegisterAsyncJsObject(string name, object objectToBind)
        {
            JavascriptObjects[name] = objectToBind;
        }

        public void ExecuteScriptAsync(string methodName, params object[] args)
        {
        }

        public void ShowDevTools()
        {
        }

        public void CloseDevTools()
        {
        }

        public IBrowser GetBrowser()
        {
            return this;
        }

        IBrowserHost IBrowser.GetHost()
        {
            return this;
        }

        void IBrowser.CloseBrowser(bool forceClose)
        {
            LifeSpanHandler?.OnBeforeClose(this, this);
        }

        void IBrowserHost.SetFocus(bool focus)
        {
            if (focus) Focus();
        }

        protected override void OnHandleCreated(EventArgs e)
        {
            base.OnHandleCreated(e);
            IsBrowserInitialized = true;
            IsBrowserInitializedChanged?.Invoke(this, new IsBrowserInitializedChangedEventArgs());
            FrameLoadEnd?.Invoke(this, new FrameLoadEndEventArgs());
        }

        protected override void OnKeyDown(KeyEventArgs e)
        {
            base.OnKeyDown(e);
            KeyboardHandler?.OnKeyEvent(this, this, KeyType.RawKeyDown, (int)e.KeyCode, e.KeyValue, CefEventFlags.None, e.Alt);
        }

        protected override void OnKeyPress(KeyPressEventArgs e)
        {
            base.OnKeyPress(e);
            KeyboardHandler?.OnKeyEvent(this, this, KeyType.Char, e.KeyChar, e.KeyChar, CefEventFlags.None, false);
        }
    }
}
