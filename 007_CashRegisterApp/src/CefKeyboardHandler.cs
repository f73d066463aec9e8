/*
 * Detects barcode-scanner input among the browser's key events. Printable Char events are buffered
 * in ScanerCodes, and a RawKeyDown of Enter (code 13) ends the buffer. When the characters came no
 * more than 50 ms apart and Enter follows within 50 ms of the last one, Result is set and
 * ScanerEvent fires with the shared ScanerCodes object. OnKeyEvent returns false in every case, so
 * every key still reaches the page.
 */
using CefSharp;
using System;
using System.Text;

namespace CashRegisterApp
{
    /// <summary>
    /// 浏览器内的扫码枪：扫码枪按键间隔很短并以回车结束，间隔短的一串字符以回车结束时触发 ScanerEvent。
    /// 按键照常交给页面。
    /// </summary>
    public class CefKeyboardHandler : IKeyboardHandler
    {
        public delegate void ScanerDelegate(ScanerCodes codes);

        public event ScanerDelegate ScanerEvent;

        /// <summary>
        /// One instance is reused for every scan, so subscribers get the same object each time and
        /// Result is overwritten by the next completed scan.
        /// </summary>
        private readonly ScanerCodes codes = new ScanerCodes();

        public bool OnKeyEvent(IWebBrowser browserControl, IBrowser browser, KeyType type, int windowsKeyCode, int nativeKeyCode, CefEventFlags modifiers, bool isSystemKey)
        {
            bool done = false;
            // Enter is taken from RawKeyDown and other characters from Char. Control characters
            // below space are ignored.
            if (type == KeyType.RawKeyDown && windowsKeyCode == 13)
                done = codes.End();
            else if (type == KeyType.Char && windowsKeyCode >= ' ')
                codes.Add((char)windowsKeyCode);
            if (done)
                ScanerEvent?.Invoke(codes);
            return false;
        }

        /// <summary>
        /// 扫码结果
        /// </summary>
        public class ScanerCodes
        {
            /// <summary>
            /// 相邻两键间隔超过此毫秒数时重新开始
            /// </summary>
            private const int MaxKeyInterval = 50;

            private readonly StringBuilder buffer = new StringBuilder();
            /// <summary>
            /// MinValue makes the first key always look like it follows a long gap, so it starts a
            /// fresh buffer.
            /// </summary>
            private DateTime lastTime = DateTime.MinValue;

            /// <summary>
            /// 扫码得到的条码
            /// </summary>
            public string Result { get; private set; } = "";

            internal void Add(char c)
            {
                DateTime now = DateTime.Now;
                // Example: keys at 0, 20 and 45 ms stay together. A key at 120 ms comes 75 ms
                // after the previous one, so the buffer restarts with that key.
                if ((now - lastTime).TotalMilliseconds > MaxKeyInterval)
                    buffer.Clear();
                lastTime = now;
                buffer.Append(c);
            }

            /// <summary>
            /// 回车：紧跟在一串快速按键之后时得到结果
            /// </summary>
            internal bool End()
            {
                // Typed input fails here: 'ab' followed by Enter 200 ms later gives false. The
                // buffer is cleared either way, so a late Enter discards what was collected.
                bool done = buffer.Length > 0 && (DateTime.Now - lastTime).TotalMilliseconds <= MaxKeyInterval;
                if (done)
                    Result = buffer.ToString();
                buffer.Clear();
                return done;
            }
        }
    }
}
