/*
 * Connects the cash register to a native BPaaS library. AbcpSdk declares the two C entry points
 * and their callback shapes, and UTF8Marshaler turns every string crossing that boundary into
 * NUL-terminated UTF-8. AliPayNFCHelper makes the calls. Each call hands the library a pair of
 * delegates, and the finish callback updates the static connection and initialization flags. The
 * device-info path goes further: it reads cached login data from the SQLite table t_saas_cache,
 * posts the device details to the server and records a flag in the same table.
 */
using System;
using System.Collections.Generic;
using System.Runtime.InteropServices;
using System.Text;
using CashRegisterApp.Common.AppConfig;
using CashRegisterApp.Common.DataAccess;
using CashRegisterApp.Common.Entity;
using CashRegisterApp.Common.Entity.AliPay;
using CashRegisterApp.Common.NetWork;
using CashRegisterApp.Common.Tools;
using CashRegisterApp.Common.LogManager;

namespace CashRegisterApp.Common.Drivers
{
    /// <summary>
    /// 支付宝 BPaaS SDK 接口
    /// </summary>
    public class AbcpSdk
    {
        /// <summary>
        /// Every string argument goes through UTF8Marshaler instead of the ANSI CharSet, so
        /// non-ASCII text reaches the library as UTF-8. The two delegates become native function
        /// pointers that the library calls back.
        /// </summary>
        [DllImport("C:\\opt\\ant-abcp\\bpaas_api.dll", CharSet = CharSet.Ansi, CallingConvention = CallingConvention.Cdecl)]
        public static extern void abcp_init(IntPtr p_arg, [MarshalAs(UnmanagedType.CustomMarshaler, MarshalType = "CashRegisterApp.Common.Drivers.UTF8Marshaler")] String app_id, [MarshalAs(UnmanagedType.CustomMarshaler, MarshalType = "CashRegisterApp.Common.Drivers.UTF8Marshaler")] String app_version, [MarshalAs(UnmanagedType.CustomMarshaler, MarshalType = "CashRegisterApp.Common.Drivers.UTF8Marshaler")] String json_param, OnProcessDelegate on_process, OnFinishDelegate on_finish);
        [DllImport("C:\\opt\\ant-abcp\\bpaas_api.dll", CharSet = CharSet.Ansi, CallingConvention = CallingConvention.Cdecl)]
        public static extern void abcp_start_service(IntPtr p_arg, [MarshalAs(UnmanagedType.CustomMarshaler, MarshalType = "CashRegisterApp.Common.Drivers.UTF8Marshaler")] String app_id, [MarshalAs(UnmanagedType.CustomMarshaler, MarshalType = "CashRegisterApp.Common.Drivers.UTF8Marshaler")] String service_code, [MarshalAs(UnmanagedType.CustomMarshaler, MarshalType = "CashRegisterApp.Common.Drivers.UTF8Marshaler")] String json_param, OnProcessDelegate on_process, OnFinishDelegate on_finish);

        /// <summary>
        /// These callback shapes, Cdecl included, must match what the library calls. Their string
        /// arguments are decoded by UTF8Marshaler.MarshalNativeToManaged.
        /// </summary>
        [UnmanagedFunctionPointer(CallingConvention.Cdecl)]
        public delegate void OnProcessDelegate(IntPtr p_arg, int code, [MarshalAs(UnmanagedType.CustomMarshaler, MarshalType = "CashRegisterApp.Common.Drivers.UTF8Marshaler")] String sub_code, [MarshalAs(UnmanagedType.CustomMarshaler, MarshalType = "CashRegisterApp.Common.Drivers.UTF8Marshaler")] String sub_msg, [MarshalAs(UnmanagedType.CustomMarshaler, MarshalType = "CashRegisterApp.Common.Drivers.UTF8Marshaler")] String result);
        [UnmanagedFunctionPointer(CallingConvention.Cdecl)]
        public delegate void OnFinishDelegate(IntPtr p_arg, int code, [MarshalAs(UnmanagedType.CustomMarshaler, MarshalType = "CashRegisterApp.Common.Drivers.UTF8Marshaler")] String sub_code, [MarshalAs(UnmanagedType.CustomMarshaler, MarshalType = "CashRegisterApp.Common.Drivers.UTF8Marshaler")] String sub_msg, [MarshalAs(UnmanagedType.CustomMarshaler, MarshalType = "CashRegisterApp.Common.Drivers.UTF8Marshaler")] String result);
    }


    /// <summary>
    /// An ICustomMarshaler implementation to convert String to/from UTF8.
    /// </summary>
    public class UTF8Marshaler : ICustomMarshaler
    {
        /// <summary>
        /// One shared instance serves every parameter, since GetInstance ignores its cookie and the
        /// class keeps no per-call state.
        /// </summary>
        private static UTF8Marshaler instance = new UTF8Marshaler();

        #region ICustomMarshaler 成员

        /// <summary>
        /// Nothing is released on the managed side; the string is left to the garbage collector.
        /// </summary>
        public void CleanUpManagedData(object managedObj)
        {
        }

        /// <summary>
        /// Frees memory that MarshalManagedToNative got from AllocHGlobal, so the two must stay
        /// paired.
        /// </summary>
        public void CleanUpNativeData(IntPtr pNativeData)
        {
            Marshal.FreeHGlobal(pNativeData);
        }

        /// <summary>
        /// Returning -1 tells the marshaling runtime that this is not a fixed-size value type.
        /// </summary>
        public int GetNativeDataSize()
        {
            return -1;
        }

        /// <summary>
        /// Returns a fresh unmanaged buffer on each call. A null string maps to a null pointer, and
        /// any non-string throws.
        /// </summary>
        public IntPtr MarshalManagedToNative(object managedObj)
        {
            if (managedObj == null)
            {
                return IntPtr.Zero;
            }
            if (!(managedObj is string))
            {
                throw new InvalidOperationException();
            }
            byte[] bytes = Encoding.UTF8.GetBytes(managedObj as string);
            // The extra byte holds the terminating NUL, so a 5-byte UTF-8 string takes 6 bytes.
            IntPtr ptr = Marshal.AllocHGlobal((int)(bytes.Length + 1));
            Marshal.Copy(bytes, 0, ptr, bytes.Length);
            // Writes the terminator at index bytes.Length, just past the copied text, so native
            // code can find where the string ends.
            Marshal.WriteByte(ptr, bytes.Length, 0);
            return ptr;
        }

        /// <summary>
        /// Reads forward one byte at a time until it meets a zero byte, so the native string must
        /// be NUL-terminated. The native buffer is not freed here.
        /// </summary>
        public object MarshalNativeToManaged(IntPtr pNativeData)
        {
            if (pNativeData == IntPtr.Zero)
            {
                return null;
            }
            List<byte> list = new List<byte>();
            int offset = 0;
            while (true)
            {
                byte item = Marshal.ReadByte(pNativeData, offset);
                if (item == 0)
                {
                    break;
                }
                list.Add(item);
                offset++;
            }
            // Decoding all collected bytes at once keeps multi-byte UTF-8 characters intact.
            return Encoding.UTF8.GetString(list.ToArray(), 0, list.Count);
        }
        #endregion



        /// <summary>
        /// The runtime calls this static entry point to obtain the marshaler named in MarshalType.
        /// </summary>
        public static ICustomMarshaler GetInstance(string cookie)
        {
            return instance;
        }
    }

    /// <summary>
    /// 支付宝刷脸扫码盒
    /// </summary>
    public class AliPayNFCHelper : IDisposable
    {
        /// <summary>
        /// The delegates are held in fields and in GCHandles so they stay reachable while the
        /// native library may still call them. Each start method overwrites these fields.
        /// </summary>
        private AbcpSdk.OnProcessDelegate _onProcess;
        private AbcpSdk.OnFinishDelegate _onFinish;
        private GCHandle? _onProcessHandle;
        private GCHandle? _onFinishHandle;

        /// <summary>
        /// Sent as app_id to abcp_init and to both abcp_start_service calls.
        /// </summary>
        private const string appId = "YOUR_ALIPAY_APP_ID";
        const string appVersion = "1.0.0.0";

        /// <summary>
        /// Static, so every helper instance shares the outcome of the last init callback.
        /// </summary>
        private static bool _initialized = false;
        /// <summary>
        /// Also static. OnFinishInit and OnFinishForDevice write it, and IsConn reads it.
        /// </summary>
        private static bool isConn = false;

        /// <summary>
        /// Returns _initialized as it stands when abcp_init returns. It is true only if
        /// OnFinishInit has already run with code 1000, during this call or an earlier one.
        /// </summary>
        public bool Init(string jsonParam)
        {
            _onProcess = OnProcess;
            // Init uses its own finish handler so the reply is parsed for the connection status
            // and the init result.
            _onFinish = OnFinishInit;
            _onProcessHandle = GCHandle.Alloc(_onProcess);
            _onFinishHandle = GCHandle.Alloc(_onFinish);

            // p_arg is passed as zero, and the handlers ignore it.
            AbcpSdk.abcp_init(IntPtr.Zero, appId, appVersion, jsonParam, _onProcess, _onFinish);
            return _initialized;
        }

        /// <summary>
        /// 收银机连上N5
        /// </summary>
        public static bool IsConn()
        {
            return isConn;
        }

        /// <summary>
        /// Starts the cashier service. Its outcome is only logged by OnFinish, and no result goes
        /// back to the caller.
        /// </summary>
        public void StartService(string jsonParam)
        {
            Log.Write(LogType.INFO, "AliPayNFCHelper", "StartService jsonParam:" + jsonParam);
            _onProcess = OnProcess;
            _onFinish = OnFinish;
            _onProcessHandle = GCHandle.Alloc(_onProcess);
            _onFinishHandle = GCHandle.Alloc(_onFinish);

            AbcpSdk.abcp_start_service(IntPtr.Zero, appId, "BPaaSCashier", jsonParam, _onProcess, _onFinish);
        }

        /// <summary>
        /// Progress callbacks are accepted and ignored.
        /// </summary>
        void OnProcess(IntPtr p_arg, int code, string sub_code, string sub_msg, string result)
        {
        }
        void OnFinish(IntPtr p_arg, int code, string sub_code, string sub_msg, string result)
        {
            Log.Write(LogType.INFO, "AliPayNFCHelper", "OnFinish code:" + code + ", sub_code:" + sub_code + ", sub_msg:" + sub_msg + ", result:" + result);
        }

        /// <summary>
        /// If the result does not deserialize, both flags stay unchanged. Otherwise
        /// NConnecterStatus 1 marks the device as connected, code 1000 sets _initialized, and any
        /// other code clears it.
        /// </summary>
        void OnFinishInit(IntPtr p_arg, int code, string sub_code, string sub_msg, string result)
        {
            Log.Write(LogType.INFO, "AliPayNFCHelper", "OnFinish code:" + code + ", sub_code:" + sub_code + ", sub_msg:" + sub_msg + ", result:" + result);
            AlipayInitOutput output = Newtonsoft.Json.JsonConvert.DeserializeObject<AlipayInitOutput>(result);
            if (output != null)
            {
                isConn = output.NConnecterStatus == 1;

                if (code == 1000)
                {
                    _initialized = true;
                }
                else
                {
                    _initialized = false;
                }
            }
        }

        /// <summary>
        /// Finish handler for the device-info request sent by the parameterless UploadN5Sn.
        /// </summary>
        void OnFinishForDevice(IntPtr p_arg, int code, string sub_code, string sub_msg, string result)
        {
            Log.Write(LogType.INFO, "AliPayNFCHelper", "OnFinishForDevice code:" + code + ", sub_code:" + sub_code + ", sub_msg:" + sub_msg + ", result:" + result);
            // Any code other than 1000 ends here, without touching isConn or the cache.
            if (code != 1000) return;
            GetN5SnRes res = Newtonsoft.Json.JsonConvert.DeserializeObject<GetN5SnRes>(result);
            if (res != null && res.success)
            {
                // Here the status is a string, and anything other than "0" counts as connected.
                isConn = res.result.NConnecterStatus != "0";

                //同步N5 SN
                string cache_login = GetItem("cache_login");
                // Without cached login data there is no merchant or cashier to attach, so nothing
                // is uploaded and no flag is set.
                if (string.IsNullOrEmpty(cache_login))
                {
                    return;
                }
                CacheLoginInfo loginInfo = Newtonsoft.Json.JsonConvert.DeserializeObject<CacheLoginInfo>(cache_login);
                if (loginInfo == null) return;
                // The cached appSn is replaced by the configured one before upload.
                loginInfo.appSn = Config.appSn;
                UploadN5Sn(res.result, loginInfo);
                // The flag is written whatever UploadN5Sn returns.
                SetItem("nfc_uploadN5Sn", "1");
            }
        }

        /// <summary>
        /// 上传N5 SN码
        /// </summary>
        /// <returns></returns>
        public static bool UploadN5Sn(GetN5SnOutput n5Sn, CacheLoginInfo cacheLogin)
        {
            // Puts device fields from the library reply and merchant and cashier fields from the
            // login cache into one request.
            UploadN5SnInput input = new UploadN5SnInput
            {
                alipayModel = n5Sn.NDeviceModel,
                alipaySn = n5Sn.sn,
                alipayVersion = n5Sn.smileVersion,
                appSn = cacheLogin.appSn,
                mchntCd = cacheLogin.mchntCd,
                shopId = cacheLogin.shopId,
                cashierId = cacheLogin.cashierId,
                channelType = "01",
                aliPayOperationType = n5Sn.aliPayOperationType
            };
            // The signature is computed from input.SignString with Config.termKey after the other
            // fields are set.
            input.sign = MacHelper.Mac(Config.termKey, input.SignString);

            CashRegisterApp.Common.NetWork.Request req = new CashRegisterApp.Common.NetWork.Request();
            string result = req.Post(Config.url + "syncAlipayDeviceInfo.action ", Newtonsoft.Json.JsonConvert.SerializeObject(input), 5000, "");
            // A Post result containing this exception text is treated as a network failure.
            if (result.IndexOf("System.Net.WebException:") != -1)
            {
                return false;
            }
            BaseRequestOutput output = Newtonsoft.Json.JsonConvert.DeserializeObject<BaseRequestOutput>(result);
            // Success needs resultCode "000000" and a non-empty data value; anything else returns
            // false.
            if (output == null || !output.resultCode.Equals("000000") || output.data == null || string.IsNullOrEmpty(output.data.ToString()))
            {
                return false;
            }

            return true;
        }

        /// <summary>
        /// Frees only the handles held in the fields at the time of the call.
        /// </summary>
        public void Dispose()
        {
            if (_onProcessHandle.HasValue && _onProcessHandle.Value.IsAllocated) _onProcessHandle.Value.Free();
            if (_onFinishHandle.HasValue && _onFinishHandle.Value.IsAllocated) _onFinishHandle.Value.Free();
        }

        /// <summary>
        /// Asks the library for device information. The reply is handled by OnFinishForDevice,
        /// which may then upload it.
        /// </summary>
        public void UploadN5Sn()
        {
            _onProcess = OnProcess;
            _onFinish = OnFinishForDevice;
            _onProcessHandle = GCHandle.Alloc(_onProcess);
            _onFinishHandle = GCHandle.Alloc(_onFinish);

            GetNFCDeviceInfoInput getNFCDeviceInfoInput = new GetNFCDeviceInfoInput();
            string json_param = Newtonsoft.Json.JsonConvert.SerializeObject(getNFCDeviceInfoInput);
            AbcpSdk.abcp_start_service(IntPtr.Zero, appId, "BPasSDeviceInfo", json_param, _onProcess, _onFinish);
        }

        /// <summary>
        /// Single quotes in the key are doubled so the key stays one SQL string literal. A missing
        /// row gives an empty string.
        /// </summary>
        private static string GetItem(string key)
        {
            string sql = "select v from t_saas_cache where k = '" + key.Replace("'", "''") + "'";
            object value = SqliteAccess.ExecuteScalar(sql);
            if (value != null) return value.ToString();
            return "";
        }

        /// <summary>
        /// Inserts when no row has the key and updates otherwise. A null value is stored as an
        /// empty string, and the result of ExecuteNonQuery is returned as text.
        /// </summary>
        private static string SetItem(string key, string value)
        {
            string checkSql = "select k from t_saas_cache where k = '" + key.Replace("'", "''") + "'";
            object check = SqliteAccess.ExecuteScalar(checkSql);
            if (check == null || string.IsNullOrEmpty(check.ToString()))
                return SqliteAccess.ExecuteNonQuery("insert into t_saas_cache(k,v) values('" + key.Replace("'", "''") + "','" + (value ?? "").Replace("'", "''") + "')").ToString();
            return SqliteAccess.ExecuteNonQuery("update t_saas_cache set v='" + (value ?? "").Replace("'", "''") + "' where k='" + key.Replace("'", "''") + "'").ToString();
        }
    }
}
