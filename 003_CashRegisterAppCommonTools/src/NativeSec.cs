/*
 * Wraps signing and credential-decryption functions exported by a native library. Each public
 * method passes its input as ANSI text or as UTF-8 bytes, supplies a StringBuilder as the output
 * buffer, treats any non-zero return code as failure, and logs return codes and exceptions through
 * Log.Write instead of throwing. On failure the signing methods return an empty string and
 * DecryptCredential returns null. The signing outputs use a 33-character buffer.
 */
using System;
using System.Runtime.InteropServices;
using System.Security;
using System.Text;
using CashRegisterApp.Common.LogManager;

namespace CashRegisterApp.Common.Tools
{
    /// <summary>
    /// .NET 端 P/Invoke 封装。
    /// </summary>
    public static class NativeSec
    {
        /// <summary>
        /// The library is looked up on the first call. If it is missing, DllNotFoundException is
        /// thrown at that point, and the wrappers catch and log it.
        /// </summary>
        const string DLL = "CashRegisterApp.Common.Print.dll";

        /// <summary>
        /// Cdecl and ANSI marshalling must match how the native exports are built, or the stack or
        /// the strings are corrupted.
        /// </summary>
        [DllImport(DLL, CallingConvention = CallingConvention.Cdecl,
             CharSet = CharSet.Ansi,
             EntryPoint = "FyTermSign")]
        static extern int FyTermSign(
            /* CharSet=Ansi */ string appSn,
            /* CharSet=Ansi */ string randomStr,
            [MarshalAs(UnmanagedType.LPStr)] StringBuilder outBuf,
            int outLen);

        [DllImport(DLL, CallingConvention = CallingConvention.Cdecl,
            CharSet = CharSet.Ansi,
            EntryPoint = "FyBakSign")]
        static extern int FyBakSign(
            /* CharSet=Ansi */ string bakSn,
            [MarshalAs(UnmanagedType.LPStr)] StringBuilder outBuf,
            int outLen);
	 
        [DllImport(DLL, CallingConvention = CallingConvention.Cdecl,
            CharSet = CharSet.Ansi,
            EntryPoint = "FyDecryptCredential")]
        static extern int FyDecryptCredential(
            /* CharSet=Ansi */ string b64,
            [MarshalAs(UnmanagedType.LPStr)] StringBuilder outBuf,
            int outLen);

        /// <summary>
        /// Input goes as raw bytes with an explicit length, so it is passed through unchanged
        /// without ANSI conversion and may contain any byte value.
        /// </summary>
        [DllImport(DLL, CallingConvention = CallingConvention.Cdecl,
            CharSet = CharSet.Ansi,
            EntryPoint="FySaltSign")]
        static extern int FySaltSign(
            byte[] param,
            int paramLen,
            [MarshalAs(UnmanagedType.LPStr)] StringBuilder outBuf,
            int outLen);

        [DllImport(DLL, CallingConvention = CallingConvention.Cdecl,
            CharSet = CharSet.Ansi,
            EntryPoint="FyKeySign")]
        static extern int FyKeySign(
            byte[] param,
            int paramLen,
            [MarshalAs(UnmanagedType.LPStr)] StringBuilder outBuf,
            int outLen);

        /// <summary>
        /// isRelease is passed as an int, 1 or 0.
        /// </summary>
        [DllImport(DLL, CallingConvention = CallingConvention.Cdecl,
            CharSet = CharSet.Ansi,
            EntryPoint="FyScanSign")]
        static extern int FyScanSign(
            byte[] param,
            int paramLen,
            int isRelease,
            [MarshalAs(UnmanagedType.LPStr)] StringBuilder outBuf,
            int outLen);

        // outBuf 至少要够装 32 个 hex + NUL = 33 字节
        public static string TermSign(string appSn, string randomStr)
        {
            // Null arguments become "", so the native side always gets a string pointer.
            try
            {
                // 32 + 1 = 33
                var outBuf = new StringBuilder(33);
                // outBuf.Capacity, here 33, tells the native side how much it may write, including
                // the terminator. Only 0 counts as success.
                int rc = FyTermSign(appSn ?? "", randomStr ?? "", outBuf, outBuf.Capacity);
                if (rc != 0)
                {
                    Log.Write(LogType.Error, "NativeSec.TermSign",
                        "native rc=" + rc);
                    return "";
                }
                return outBuf.ToString();
            }
            catch (Exception ex)
            {
                Log.Write(LogType.Error, "NativeSec.TermSign",
                    ex.ToString());
                return "";
            }
        }

        /// <summary>
        /// Same contract as TermSign with a single serial input.
        /// </summary>
        public static string BakSign(string bakSn)
        {
            try
            {
                var outBuf = new StringBuilder(33);
                int rc = FyBakSign(bakSn ?? "", outBuf, outBuf.Capacity);
                if (rc != 0)
                {
                    Log.Write(LogType.Error, "NativeSec.BakSign",
                        "native rc=" + rc);
                    return "";
                }
                return outBuf.ToString();
            }
            catch (Exception ex)
            {
                Log.Write(LogType.Error, "NativeSec.BakSign",
                    ex.ToString());
                return "";
            }
        }

        /// <summary>
        /// Returns null rather than "" on failure, so callers can tell a failure apart from an
        /// empty result.
        /// </summary>
        public static string DecryptCredential(string b64)
        {
            try
            {
                // 给到 8K 缓冲
                var outBuf = new StringBuilder(8192);
                // The 8192-character buffer caps how much decrypted text can come back.
                int rc = FyDecryptCredential(b64 ?? "", outBuf, outBuf.Capacity);
                if (rc != 0)
                {
                    Log.Write(LogType.Error, "NativeSec.DecryptCredential",
                        "native rc=" + rc);
                    return null;
                }
                return outBuf.ToString();
            }
            catch (Exception ex)
            {
                Log.Write(LogType.Error, "NativeSec.DecryptCredential",
                    ex.ToString());
                return null;
            }
        }

        /// <summary>
        /// 签名:输入是 UTF-8 字节串,32 hex + NUL 交由 33 字节缓冲。
        /// </summary>
        static string SignUtf8(string paramStr,
            Func<byte[], int, StringBuilder, int, int> invoke, string tag)
        {
            try
            {
                byte[] pbytes = System.Text.Encoding.UTF8.GetBytes(paramStr ?? "");
                var outBuf = new StringBuilder(33);
                // The byte count is passed, not the character count, so "é" counts as 2. invoke is
                // FySaltSign or FyKeySign, whose signatures match the delegate.
                int rc = invoke(pbytes, pbytes.Length, outBuf, outBuf.Capacity);
                if (rc != 0)
                {
                    Log.Write(LogType.Error, tag, "native rc=" + rc);
                    return "";
                }
                return outBuf.ToString();
            }
            catch (Exception ex)
            {
                Log.Write(LogType.Error, tag, ex.ToString());
                return "";
            }
        }

        public static string SaltSign(string paramStr)
        {
            // The extern method is passed as a method group and converted to the Func that
            // SignUtf8 expects.
            return SignUtf8(paramStr, FySaltSign, "NativeSec.SaltSign");
        }

        public static string KeySign(string paramStr)
        {
            return SignUtf8(paramStr, FyKeySign, "NativeSec.KeySign");
        }

        /// <summary>
        /// Does not use SignUtf8 because the native call takes the extra isRelease argument.
        /// </summary>
        public static string ScanSign(string paramStr, bool isRelease)
        {
            try
            {
                byte[] pbytes = System.Text.Encoding.UTF8.GetBytes(paramStr ?? "");
                var outBuf = new StringBuilder(33);
                int rc = FyScanSign(pbytes, pbytes.Length,
                    isRelease ? 1 : 0, outBuf, outBuf.Capacity);
                if (rc != 0)
                {
                    Log.Write(LogType.Error, "NativeSec.ScanSign", "native rc=" + rc);
                    return "";
                }
                return outBuf.ToString();
            }
            catch (Exception ex)
            {
                Log.Write(LogType.Error, "NativeSec.ScanSign", ex.ToString());
                return "";
            }
        }
    }
}
