// Stand-in for CefSharp (the Chromium browser host), which does not run here. It renders nothing:
// ChromiumWebBrowser is a plain control that keeps the objects the program registers for the
// page's script, counts as initialized once its window exists, and hands key input to the
// keyboard handler. Only the members the suite calls are here.
using System;
using System.Collections.Generic;
using System.Threading.Tasks;

namespace CefSharp
{
    public enum LogSeverity { Default, Verbose, Info, Warning, Error, Disable = 99 }

    public enum CefState { Default, Enabled, Disabled }

    public enum CefMenuCommand { NotFound = -1 }

    [Flags]
    public enum CefEventFlags { None = 0, ShiftDown = 2, ControlDown = 4, AltDown = 8 }

    public enum KeyType { RawKeyDown, KeyDown, KeyUp, Char }

    public class CefSettings
    {
        public string CachePath { get; set; }
        public LogSeverity LogSeverity { get; set; }
        public int RemoteDebuggingPort { get; set; }
        public bool MultiThreadedMessageLoop { get; set; }
        public bool WindowlessRenderingEnabled { get; set; }
        public Dictionary<string, string> CefCommandLineArgs { get; } = new Dictionary<string, string>();
    }

    public class BrowserSettings
    {
        public CefState WebSecurity { get; set; }
    }

    public static class Cef
    {
        public static bool IsInitialized { get; private set; }

        public static bool Initialize(CefSettings settings)
        {
            if (IsInitialized)
            {
                throw new Exception("Cef.Initialize can only be called once per process.");
            }
            IsInitialized = true;
            return true;
        }

        public static void EnableHighDPISupport()
        {
        }

        public static void Shutdown()
        {
            IsInitialized = false;
        }
    }

    public class JavascriptResponse
    {
        public bool Success { get; set; }
        public string Message { get; set; }
        public object Result { get; set; }
    }

    /// <summary>
    /// A function of the page's script handed to a bound method.
    /// </summary>
    public interface IJavascriptCallback : IDisposable
    {
        Task<JavascriptResponse> ExecuteAsync(params object[] parms);
    }

    public interface IWebBrowser : IDisposable
    {
        bool IsBrowserInitialized { get; }
    }

    public interface IBrowserHost
    {
        void SetFocus(bool focus);
    }

    public interface IBrowser
    {
        IBrowserHost GetHost();
        void CloseBrowser(bool forceClose);
    }

    public interface IFrame
    {
    }

    public interface IContextMenuParams
    {
    }

    public interface IMenuModel
    {
        bool Clear();
    }

    public interface IRunContextMenuCallback
    {
    }

    public interface IContextMenuHandler
    {
        void OnBeforeContextMenu(IWebBrowser browserControl, IBrowser browser, IFrame frame, IContextMenuParams parameters, IMenuModel model);
        bool OnContextMenuCommand(IWebBrowser browserControl, IBrowser browser, IFrame frame, IContextMenuParams parameters, CefMenuCommand commandId, CefEventFlags eventFlags);
        void OnContextMenuDismissed(IWebBrowser browserControl, IBrowser browser, IFrame frame);
        bool RunContextMenu(IWebBrowser browserControl, IBrowser browser, IFrame frame, IContextMenuParams parameters, IMenuModel model, IRunContextMenuCallback callback);
    }

    public interface IKeyboardHandler
    {
        bool OnKeyEvent(IWebBrowser browserControl, IBrowser browser, KeyType type, int windowsKeyCode, int nativeKeyCode, CefEventFlags modifiers, bool isSystemKey);
    }

    public interface ILifeSpanHandler
    {
        bool OnBeforePopup(IWebBrowser browserControl, IBrowser browser, IFrame frame, string targetUrl, out IWebBrowser newBrowser);
        void OnBeforeClose(IWebBrowser browserControl, IBrowser browser);
    }

    public interface IDownloadHandler
    {
        void OnBeforeDownload(IWebBrowser browserControl, IBrowser browser, string url, string suggestedFileName);
    }

    public interface IFocusHandler
    {
    }

    public class FrameLoadEndEventArgs : EventArgs
    {
    }

    public class IsBrowserInitializedChangedEventArgs : EventArgs
    {
    }
}
