/*
 * Two enums name browser products and their rendering kernels.
 */
namespace CashRegisterApp.Common.Tools
{
    public enum BrowserType
    {
        Default,
        IE,
        Google,
        Firefox,
        Edge,
        Chrome360,
        Chrome
    }

    public enum BrowserKernelType
    {
        Node,
        Webkit,
        IE,
        IE7,
        IE8,
        IE9,
        IE10,
        IE11,
        /// <summary>
        /// Default is 8 here, unlike BrowserType.Default, which is 0.
        /// </summary>
        Default
    }
}
