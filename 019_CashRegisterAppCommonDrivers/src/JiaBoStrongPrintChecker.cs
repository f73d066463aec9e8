using System;
using System.Net.Sockets;
using System.Text;
using System.Threading;

namespace CashRegisterApp.Common.Drivers
{
    /// <summary>
    /// 嘉博 D300I / C200I 强打标识判断（直连 9100）
    /// </summary>
    public static class JiaBoStrongPrintChecker
    {
        public static bool IsCheckStrongPrint(string ip)
        {
            // The same limit bounds the connect wait and each socket send and receive, so an
            // unresponsive printer can hold the caller through several such waits.
            int timeoutMs = 5000;

            // ESC/POS 查询
            byte[] cmdType = { 0x1D, 0x49, 67 };   // GS I C
            byte[] cmdDate = { 0x1D, 0x49, 68 };   // GS I D

            string type = string.Empty;
            string date = string.Empty;

            try
            {
                using (var client = new TcpClient())
                {
                    // Waiting on the async handle caps how long the connect may take; if the wait
                    // expires the method returns false and disposing the client abandons the
                    // attempt.
                    var ar = client.BeginConnect(ip, 9100, null, null);
                    if (!ar.AsyncWaitHandle.WaitOne(timeoutMs))
                        return false; // 不可达

                    client.EndConnect(ar);
                    client.ReceiveTimeout = timeoutMs;
                    client.SendTimeout = timeoutMs;
                    client.NoDelay = true;

                    using (var stream = client.GetStream())
                    {
                        // 发送类型查询
                        stream.Write(cmdType, 0, cmdType.Length);
                        stream.Flush();

                        byte[] buf1 = new byte[256];
                        int n1 = 0;

                        // A failed or timed-out read leaves n1 at 0, so type stays empty and the
                        // checks below return false.
                        try
                        {
                            // 稍等回包
                            Thread.Sleep(80);

                            if (stream.DataAvailable || client.Available > 0)
                            {
                                // 读可用数据
                                n1 = stream.Read(buf1, 0, buf1.Length);
                            }
                            else
                            {
                                // 再试一次阻塞读（受 ReceiveTimeout 控制）
                                n1 = stream.Read(buf1, 0, buf1.Length);
                            }
                        }
                        catch
                        {
                            // 交给后面判错
                        }

                        if (n1 > 0)
                        {
                            // Trimming removes NUL padding, spaces and line endings around the
                            // reply text.
                            type = Encoding.ASCII.GetString(buf1, 0, n1)
                                .Trim('\0', ' ', '\r', '\n');
                        }

                        // 发送日期查询
                        stream.Write(cmdDate, 0, cmdDate.Length);
                        stream.Flush();

                        byte[] buf2 = new byte[256];
                        int n2 = 0;

                        try
                        {
                            Thread.Sleep(80);
                            // This is a blocking read bounded by ReceiveTimeout; a timeout leaves
                            // n2 at 0 and date empty.
                            n2 = stream.Read(buf2, 0, buf2.Length);
                        }
                        catch
                        {
                            // 交给后面判错
                        }

                        if (n2 > 0)
                        {
                            date = Encoding.ASCII.GetString(buf2, 0, n2)
                                .Trim('\0', ' ', '\r', '\n');
                        }
                    }
                }
            }
            catch
            {
                return false;
            }

            // 任一命令没拿到返回，直接判无强打
            if (string.IsNullOrEmpty(date) || string.IsNullOrEmpty(type))
                return false;

            // Rejects a second reply shorter than 10 characters, or a first reply without "GP",
            // before any parsing.
            if (date.Length < 10 || type.IndexOf("GP", StringComparison.Ordinal) < 0)
                return false;

            bool isCheckStrongPrint = false;
            try
            {
                string targetDateYMD = string.Empty;

                // Models other than C200I and D300I keep the default false.
                if (type.IndexOf("C200I", StringComparison.Ordinal) >= 0)
                {
                    // Takes eleven characters from index 3 and drops the dashes; for
                    // "ABC1234-56-789" this gives 123456789. A reply shorter than 14 characters,
                    // or one with other non-digits in that range, throws and ends in false.
                    targetDateYMD = date.Substring(3, 11).Replace("-", "");
                    isCheckStrongPrint = long.Parse(targetDateYMD) >= 20251217;
                }
                else if (type.IndexOf("D300I", StringComparison.Ordinal) >= 0)
                {
                    // Removes underscores and slashes, then every other non-digit, so only the
                    // joined digits are compared.
                    string raw = date.Replace("_", "").Replace("/", "");
                    // 只保留数字，避免中间夹杂符号
                    raw = System.Text.RegularExpressions.Regex.Replace(raw, "[^0-9]", "").Trim();

                    if (!string.IsNullOrEmpty(raw))
                    {
                        targetDateYMD = raw;
                        // long.Parse overflows on roughly 20 or more digits, and that exception
                        // also ends in false.
                        isCheckStrongPrint = long.Parse(targetDateYMD) >= 20251202;
                    }
                }
            }
            catch
            {
                isCheckStrongPrint = false;
            }

            return isCheckStrongPrint;
        }
    }
}
