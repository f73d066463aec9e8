//Simple handler for the contextMenu
using CefSharp;
using System.Windows.Forms;

namespace CashRegisterApp
{
    /// <summary>
    /// Registered as a CefSharp context-menu handler, it suppresses the browser's right-click menu.
    /// </summary>
    class MenuHandler : IContextMenuHandler
    {
        /// <summary>
        /// Clearing the model leaves no items, so the page's right-click offers nothing.
        /// </summary>
        void IContextMenuHandler.OnBeforeContextMenu(IWebBrowser browserControl, IBrowser browser, IFrame frame, IContextMenuParams parameters, IMenuModel model)
        {
            model.Clear();
        }

        /// <summary>
        /// No commands exist once the model is cleared, so false (not handled) is returned.
        /// </summary>
        bool IContextMenuHandler.OnContextMenuCommand(IWebBrowser browserControl, IBrowser browser, IFrame frame, IContextMenuParams parameters, CefMenuCommand commandId, CefEventFlags eventFlags)
        {
            return false;
        }

        void IContextMenuHandler.OnContextMenuDismissed(IWebBrowser browserControl, IBrowser browser, IFrame frame)
        {
        }

        /// <summary>
        /// False lets CefSharp use its default runner, which receives the emptied model.
        /// </summary>
        bool IContextMenuHandler.RunContextMenu(IWebBrowser browserControl, IBrowser browser, IFrame frame, IContextMenuParams parameters, IMenuModel model, IRunContextMenuCallback callback)
        {
            return false;
        }
    }
}
