/*
 * Exposes the face-payment steps to cash-register code as static calls over FacePay. GetFaceCode
 * reads the screen index from the ini file once and copies terminal settings and the cached login
 * record into FacePay. It then initializes the SDK, refreshes authinfo and asks for a face code,
 * returning E0001 to E0004 for the first step that fails. PaySuccess reports success for that same
 * session, so it belongs after GetFaceCode.
 */
using System;
using CashRegisterApp.Common.TransData.MealCluster.Models;
using Newtonsoft.Json;
using CashRegisterApp.Common.AppConfig;
using CashRegisterApp.Common.Tools;
using CashRegisterApp.Common.TransData;
using CashRegisterApp.Common.DataAccess;

namespace CashRegisterApp.Common.Face
{
    public class WxpayFace
    {
        /// <summary>
        /// 检查设备是否支持刷脸（初始化刷脸SDK）
        /// </summary>
        /// <returns>是否支持，即：初始化成功返回true，失败返回false</returns>
        public static bool CheckFace()
        {
            return FacePay._Init();
        }

        /// <summary>
        /// 获取刷脸付款码
        /// </summary>
        /// <param name="totalFee">付款金额，单位为分</param>
        /// <returns>刷脸付款码；失败时返回错误码E0001~E0004</returns>
        public static string GetFaceCode(int totalFee)
        {
            FacePay.totalFee = totalFee;
            // Always deferred mode, so the face-code request carries merchant ids instead of an
            // order number.
            FacePay.isDelay = true;
            if(FacePay.screenIndex < 0)
            {
                var config = new IniHelper(AppDomain.CurrentDomain.BaseDirectory + "\\saas_cfg.ini");
                var v = config.ReadIniFile("saas", "faceScreenIndex");
                // Runs once per process. An empty value gives 0, and a non-numeric one makes
                // Convert.ToInt32 throw.
                FacePay.screenIndex = string.IsNullOrEmpty(v) ? 0 : Convert.ToInt32(v);
            }
            string token = getItem("cache_login");
            if (string.IsNullOrEmpty(token)) {
                //未找到登录信息返回异常信息
                return "E0001";
            }
            var user = JsonConvert.DeserializeObject<LoginInfo>(token);
            FacePay.appSn = Config.appSn;
            FacePay.channelType = Config.channelType;
            FacePay.cashierId = user.cashierId;
            FacePay.mchntCd = user.mchntCd;
            FacePay.shopId = user.shopId;
            FacePay.tmEvmemexId =user.termId;
            if (FacePay._Init() == false)
            {
                //初始化sdk错误返回异常信息
                return "E0002";
            }
            if(FacePay._RefreshAuthinfo() == false)
            {
                //获取调用凭证错误返回异常信息
                return "E0003";
            }
            //调用sdk获取付款码
            var ret = FacePay._GetAuthCode().Item1;
            if (string.IsNullOrEmpty(ret))
            {
                //获取付款码错误返回异常信息
                return "E0004";
            }
            return ret;
        }
        
        /// <summary>
        /// 返回付款成功，收银软件收到支付成功后请调用该方法上报给刷脸
        /// </summary>
        public static void PaySuccess()
        {
            // The result of the report is discarded.
            FacePay._UpdatePayResult(true);
        }
        /// <summary>
        /// 读取缓存表中上次登录保存的信息
        /// </summary>
        private static string getItem(string key)
        {
            // Single quotes in the key are doubled so it stays inside the SQL literal. A missing
            // row yields an empty string.
            object obj = SqliteAccess.ExecuteScalar("select v from t_saas_cache where k = '" + (key ?? "").Replace("'", "''") + "'");
            if (obj != null)
            {
                return obj.ToString();
            }
            return "";
        }
    }
}
