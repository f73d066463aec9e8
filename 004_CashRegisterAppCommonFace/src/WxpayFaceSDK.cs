/*
 * Bridges to the native WxpayFaceSDK.dll. The JSON request goes out as UTF-8 bytes passed by
 * pointer and length, and the native reply is copied into a managed string before its buffer is
 * released.
 */
using System;
using System.Runtime.InteropServices;
using System.Text;

namespace CashRegisterApp.Common.Face
{
    class WxpayFaceSDK
    {
        [DllImport("WxpayFaceSDK.dll",
           EntryPoint = "wxpayCallFaceService",
           CharSet = CharSet.Ansi,
           CallingConvention = CallingConvention.Cdecl)]
        public static extern int wxpayCallFaceService(
            IntPtr reqBuf,
            uint reqSize,
            out IntPtr pRespBuf,
            out uint pRespSize);

        [DllImport("WxpayFaceSDK.dll",
           EntryPoint = "wxpayReleaseResponse",
           CharSet = CharSet.Ansi,
           CallingConvention = CallingConvention.Cdecl)]
        public static extern int wxpayReleaseResponse(out IntPtr pRespBuf);

        public static int CallWxpayFaceService(String req, ref String resp)
        {
            var rb = Encoding.UTF8.GetBytes(req);
            // No terminator is added because the length is passed alongside. The buffer is freed
            // after the call whatever code it returns.
            var ir = Marshal.AllocHGlobal(rb.Length);
            Marshal.Copy(rb, 0, ir, rb.Length);
            IntPtr irr; uint nrr;
            var ret = wxpayCallFaceService(ir, (UInt32)rb.Length, out irr, out nrr);
            // Only a zero return code carries a reply; otherwise resp keeps the value it came in
            // with.
            if (ret == 0)
            {
                var rbr = new byte[nrr];
                Marshal.Copy(irr, rbr, 0, (Int32)nrr);
                resp = Encoding.UTF8.GetString(rbr);
                wxpayReleaseResponse(out irr);
            }
            Marshal.FreeHGlobal(ir);
            return ret;
        }
    }
}
