/*
 * Routes camera overlay calls to a vendor driver chosen at Init, and "dijie" is the only vendor
 * that reaches DijieOSD. Init stores the vendor and the driver's result in static fields.
 * SetSetting and SetText do nothing until that result is true, and Close calls the driver and
 * resets both fields. Init and Close hold a lock, while SetSetting and SetText read the fields
 * without it.
 */
using System;
using System.Collections.Generic;
using CashRegisterApp.Common.LogManager;
namespace CashRegisterApp.Common.Drivers
{
    /// <summary>
    /// 摄像头OSD统一入口，按品牌分发到具体 SDK
    /// </summary>
    public class CameraOSD
    {
        static object _locker = new object();
        static string _vendor = string.Empty;
        static bool _initialized = false;

        /// <summary>
        /// Clears _initialized before dispatching, so a failed or unsupported Init also disables
        /// any earlier setup. startX and startY are passed on with a fixed 4 as the last argument.
        /// </summary>
        public static bool Init(string vendor, string ip, int startX = 0, int startY = 0)
        {
            lock (_locker)
            {
                if (string.IsNullOrEmpty(vendor))
                {
                    _initialized = false;
                    return false;
                }
                _vendor = vendor;
                _initialized = false;

                if (vendor == "dijie")
                {
                    if (!_initialized)
                    {
                        _initialized = DijieOSD.Init(ip, startX, startY, 4);
                    }
                }
                else
                {
                    // An unsupported vendor returns early without the completion log, leaving
                    // _vendor set but _initialized false.
                    Log.Write(LogType.OSD, "CameraOSD", "不支持的品牌: "+ vendor);
                    return false;
                }
                Log.Write(LogType.OSD, "CameraOSD", "初始化完成 vendor=" + vendor + " ip=" + ip + " 结果=" + _initialized.ToString());
                return _initialized;
            }
        }

        /// <summary>
        /// Driver errors are logged, not thrown.
        /// </summary>
        public static void SetSetting(int startX, int startY)
        {
            if (!_initialized || string.IsNullOrEmpty(_vendor))
                return;
            try
            {
                if (_vendor == "dijie")
                {
                    DijieOSD.SetSetting(startX, startY, 4);
                }
            }
            catch (Exception ex)
            {
                Log.Write(LogType.ERROR, "CameraOSD.SetSetting", ex.Message);
            }
        }

        /// <summary>
        /// Returns false when nothing is initialized, for an unknown vendor, or when the driver
        /// throws.
        /// </summary>
        public static bool SetText(List<string> text)
        {
            if (!_initialized || string.IsNullOrEmpty(_vendor))
                return false;
            try
            {
                if (_vendor == "dijie")
                {
                    return DijieOSD.SetText(text);
                }
                return false;
            }
            catch (Exception ex)
            {
                Log.Write(LogType.ERROR, "CameraOSD.SetText", ex.Message);
                return false;
            }
        }

        public static void Close()
        {
            lock (_locker)
            {
                if (!_initialized)
                    return;
                try
                {
                    if (_vendor == "dijie")
                    {
                        DijieOSD.Close();
                    }                 
                }
                catch { }
                // Driver errors on close are swallowed, so the state is always reset here.
                _vendor = string.Empty;
                _initialized = false;
            }
        }

        public static bool IsInitialized { get { return _initialized; } }
    }
}
