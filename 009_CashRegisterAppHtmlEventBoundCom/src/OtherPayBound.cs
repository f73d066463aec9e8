/*
 * Exposes payment operations to an HTML front end and returns each result as a JSON string.
 * otherPay and refundOtherPay read the device configuration cached under "payDeviceInfo" and
 * dispatch on its payDeviceName to the BBPay, Octopus or YedPay handler. The Octopus-only calls
 * for records, discount, settlement, Wi-Fi and timed settlement go straight to OctopusPay or
 * OctopusTimerSettleService. The NFC half keeps static state shared by all instances: nfcPayInit
 * runs InitSDK and starts a 30-second retry loop that lasts until the "activeNfc" cache flag
 * becomes "1". After that, nfcPay passes each request through CheckPay, which keeps tradeNo and
 * prevOperateType across calls.
 */
using CashRegisterApp.Common.AppConfig;
using CashRegisterApp.Common.Drivers;
using CashRegisterApp.Common.Entity;
using CashRegisterApp.Common.Entity.AliPay;
using CashRegisterApp.Common.LogManager;
using CashRegisterApp.Common.ThirdPackage;
using CashRegisterApp.PrintModelService.Components;
using Newtonsoft.Json;
using System;
using System.IO;
using System.Threading;

namespace CashRegisterApp.HtmlEventBound.Components
{
    /// <summary>
    /// 其他支付
    /// 包含：BBPay、YedPay、八达通
    /// </summary>
    public class OtherPayBound
    {
        
        /// <summary>
        /// 发起支付请求
        /// </summary>
        /// <param name="payAmt"></param>
        /// <param name="payType"></param>
        /// <param name="transactionId"></param>
        /// <returns></returns>
        public string otherPay(string payAmt, string payType, string transactionId)
        {
            // Starts empty and is only filled here by the missing-config and default paths; in the
            // handler branches it is replaced by the handler's own result.
            OtherPayResult result = new OtherPayResult();
            //获取支付设备信息
            string payDeviceInfoStr = CacheData.getItem("payDeviceInfo");
            // With no cached configuration the method returns code 400 at once and never tries to
            // deserialize.
            if (string.IsNullOrEmpty(payDeviceInfoStr))
            {
                result.Message = RenriTecConfig.zh("未设置支付设备信息");
                result.Code = 400;
                return JsonConvert.SerializeObject(result);
            }
            OtherPayConfig payDeviceInfo = JsonConvert.DeserializeObject<OtherPayConfig>(payDeviceInfoStr);

            // The match is exact and case-sensitive, and a null name also lands in default, so any
            // unknown device gives the same 400 message as missing configuration.
            switch (payDeviceInfo.payDeviceName)
            {
                case "BBPay":
                    // BBPay uses neither payType nor transactionId; only YedPay gets payType and
                    // only Octopus gets transactionId.
                    result = OtherPayDevice.Pay(payAmt, payDeviceInfo);
                    break;
                case "Octopus":
                    result = OctopusPay.Pay(payAmt, payDeviceInfo, transactionId);
                    // Only a successful Octopus payment (code 200) notifies the timed-settlement
                    // service; failed payments and other devices do not.
                    if (result.Code == 200)
                        OctopusTimerSettleService.NotifyPaySuccess();
                    break;
                case "YedPay":
                    result = YedPay.Pay(payAmt, payType, payDeviceInfo);
                    break;
                default:
                    result.Message = RenriTecConfig.zh("未设置支付设备信息");
                    result.Code = 400;
                    break;
            }
            return JsonConvert.SerializeObject(result);
        }


        /// <summary>
        /// 退款
        /// </summary>
        /// <param name="transactionId"></param>
        /// <returns></returns>
        public string refundOtherPay(string transactionId)
        {
            OtherPayResult result = new OtherPayResult();
            //获取支付设备信息
            string payDeviceInfoStr = CacheData.getItem("payDeviceInfo");
            if (string.IsNullOrEmpty(payDeviceInfoStr))
            {
                result.Message = RenriTecConfig.zh("未设置支付设备信息");
                result.Code = 400;
                return JsonConvert.SerializeObject(result);
            }
            OtherPayConfig payDeviceInfo = JsonConvert.DeserializeObject<OtherPayConfig>(payDeviceInfoStr);

            switch (payDeviceInfo.payDeviceName)
            {
                case "BBPay":
                    result = OtherPayDevice.Refund(transactionId, payDeviceInfo);
                    break;
                case "Octopus":
                    // Octopus refunds are refused with a fixed 400 result and the device is not
                    // contacted.
                    result = new OtherPayResult()
                    {
                        Code = 400,
                        Message = RenriTecConfig.zh("八达通暂不支持退款"),
                    };
                    break;
                case "YedPay":
                    result = YedPay.Refund(transactionId, payDeviceInfo);
                    break;
                default:
                    result.Message = RenriTecConfig.zh("未设置支付设备信息");
                    result.Code = 400;
                    break;
            }
            return JsonConvert.SerializeObject(result);
        }

        /// <summary>
        /// 获取交易记录 八达通
        /// </summary>
        /// <returns></returns>
        public string getPayRecord()
        {
            // This and the next three methods call OctopusPay whatever device is configured in
            // "payDeviceInfo".
            return JsonConvert.SerializeObject(OctopusPay.GetPayRecord());
        }

        /// <summary>
        /// 获取折扣信息 八达通
        /// </summary>
        /// <returns></returns>
        public string getDiscount()
        {
            return JsonConvert.SerializeObject(OctopusPay.GetDiscount());
        }

        /// <summary>
        /// 结算交易 八达通
        /// </summary>
        /// <returns></returns>
        public string settle() {
            return JsonConvert.SerializeObject(OctopusPay.Settle());
        }

        /// <summary>
        /// 发起WIFI设置 八达通
        /// </summary>
        /// <returns></returns>
        public string saveWifiSetting(string data)
        {
            return JsonConvert.SerializeObject(OctopusPay.SaveWifiSetting(data));
        }

        /// <summary>
        /// 保存定时结算设置
        /// </summary>
        /// <param name="json">结算设置</param>
        /// <returns></returns>
        public string saveTimerSettleSetting(string json)
        {
            try
            {
                // Malformed JSON throws and is handled by the catch below; input that deserializes
                // to null, such as the literal "null", gets the parameter-error result instead.
                var setting = JsonConvert.DeserializeObject<OctopusTimerSettleService.TimerSettleSetting>(json);
                if (setting == null)
                {
                    return JsonConvert.SerializeObject(new OtherPayResult()
                    {
                        Code = 400,
                        Message = RenriTecConfig.zh("设置参数错误"),
                    });
                }
                // Only the duration field of the setting is passed on to the service.
                OctopusTimerSettleService.SaveSetting(setting.duration);
                return JsonConvert.SerializeObject(new OtherPayResult()
                {
                    Code = 200,
                    Message = RenriTecConfig.zh("保存成功"),
                });
            }
            catch (Exception e)
            {
                Log.Write(CashRegisterApp.Common.LogManager.LogType.Error, "八达通定时结算", "保存设置异常：" + e.Message);
                // The exception message is appended to the translated prefix, so the raw error
                // text reaches the caller.
                return JsonConvert.SerializeObject(new OtherPayResult()
                {
                    Code = 400,
                    Message = RenriTecConfig.zh("保存失败：") + e.Message,
                });
            }
        }
        /// <summary>
        /// 获取定时结算设置
        /// </summary>
        /// <returns></returns>
        public string getTimerSettleSetting()
        {
            try
            {
                var setting = OctopusTimerSettleService.GetSetting();
                // The stored setting is returned in Data, and the message is translated through
                // RenriTecConfig.zh.
                return JsonConvert.SerializeObject(new OtherPayResult()
                {
                    Code = 200,
                    Message = RenriTecConfig.zh("获取成功"),
                    Data = setting,
                });
            }
            catch (Exception e)
            {
                Log.Write(CashRegisterApp.Common.LogManager.LogType.Error, "八达通定时结算", "获取设置异常：" + e.Message);
                return JsonConvert.SerializeObject(new OtherPayResult()
                {
                    Code = 400,
                    Message = RenriTecConfig.zh("获取失败：") + e.Message,
                });
            }
        }

        /// <summary>
        /// 初始化NFC支付SDK/激活NFC支付
        /// </summary>
        public void nfcPayInit()
        {
            // When IsEnType is true, nothing NFC-related starts at all. An InitSDK failure here
            // does not stop the loop, because InitSDK catches and logs its own exceptions.
            if (IsEnType())
            {
                return;
            }
            //初始化
            if (CommCacheData.getItem("activeNfc") != "1")
            {
                InitSDK();
            }
            nfcPayInitLoop();
        }
        /// <summary>
        /// "-1" means not loaded yet; IsEnType replaces it with the skin config value on first use,
        /// and this class never reads that config again.
        /// </summary>
        private static string versionType = "-1";
        /// <summary>
        /// Set by CheckPay from the first successful InitSDK and never reset here, so later
        /// payments skip re-initialisation.
        /// </summary>
        private static bool nfcInit = false;
        /// <summary>
        /// Becomes "1" once the "nfc_uploadN5Sn" cache flag is seen; while it is empty, every
        /// "show" checks the flag again.
        /// </summary>
        private static string uploadN5Sn = "";  
        /// <summary>
        /// Trade number shared across instances: created on a "show" in CheckPay and cleared only
        /// by clearNfcPayOfflineNo.
        /// </summary>
        private static string tradeNo = "";
        /// <summary>
        /// Holds the operate type CheckPay last accepted, after any rewrite of "show" to "update".
        /// </summary>
        private static string prevOperateType = "";
        /// <summary>
        /// Unlike the static fields, this flag is per instance, so it only stops the same instance
        /// from queuing a second loop.
        /// </summary>
        bool inited = false;
        /// <summary>
        /// 循环逻辑
        /// </summary>
        private void nfcPayInitLoop()
        {
            if (IsEnType())
            {
                return;
            }
            if (inited)
            {
                return;
            }
            // Set before queuing so a repeated call on this instance returns at the check above.
            inited = true;
            System.Threading.ThreadPool.QueueUserWorkItem((a) =>
            {
                // The first retry comes 30 seconds after start. The loop re-reads "activeNfc"
                // after every attempt and stops only once the flag is "1", which InitSDK sets when
                // activation succeeds.
                System.Threading.Thread.Sleep(30000);
                bool flag = CommCacheData.getItem("activeNfc") != "1";
                while (flag)
                {
                    try
                    {
                        InitSDK();
                    }
                    catch (Exception ee)
                    {
                        // Logs the error and keeps looping, so one failed attempt does not end the
                        // retries.
                        Log.Write(CashRegisterApp.Common.LogManager.LogType.Error, "NFC支付初始化循环异常", ee.Message + ee.StackTrace);
                    }
                    System.Threading.Thread.Sleep(30000);
                    flag = CommCacheData.getItem("activeNfc") != "1";
                }
            });
        }

        private static bool IsEnType()
        {
            if (versionType == "-1")
            {
                // Lazy one-time load; the result is cached in the static field for every later
                // call.
                versionType = CashRegisterApp.Common.AppConfig.RenriTecConfig.getSkinConfig("versionType");
            }
            return versionType == "91";
        }

        /// <summary>
        /// 初始化sdk
        /// </summary>
        /// <returns>成功返回true；失败或者出错返回false</returns>
        private bool InitSDK()
        {
            try
            {
                if (IsEnType()) {
                    return false;
                }
                //当前设备没有初始化sdk，先初始化
                if (!File.Exists(@"C:\opt\ant-abcp\bpaas_api.dll"))
                {
                    // When the DLL is missing, the SDK install is started and false is returned;
                    // the retry loop checks again 30 seconds later.
                    Log.Write(CashRegisterApp.Common.LogManager.LogType.Info, "NFC支付初始化", "NFC支付DLL文件不存在，开始执行安装sdk");
                    NfcPayHelper.InitSDK();
                    return false;
                }
                //不是第一次初始化，直接用
                string loginCache = CommCacheData.getItem("cache_login");
                // Shop name and id for the store info come from the login cache, so nothing can
                // initialise before a login has been cached.
                if (string.IsNullOrEmpty(loginCache))
                {
                    Log.Write(CashRegisterApp.Common.LogManager.LogType.Info, "NFC支付初始化", "未找到登录缓存，跳过初始化");
                    return false;
                }
                CashRegisterApp.Common.Entity.CacheLoginInfo loginInfo = JsonConvert.DeserializeObject<CashRegisterApp.Common.Entity.CacheLoginInfo>(loginCache);
                if (loginInfo == null)
                {
                    return false;
                }
                // The cached appSn is always overwritten with the configured one before it is used
                // as the cash register code.
                loginInfo.appSn = CashRegisterApp.Common.AppConfig.Config.appSn;
                //初始化sdk
                AliPayInitParam param = new AliPayInitParam()
                {
                    storeInfo = new AliPayInitParamStoreInfo()
                    {
                        storeName = loginInfo.shopName,
                        storeCode = loginInfo.shopId,
                        cashRegisterCode = loginInfo.appSn,
                    }
                };
                AliPayNFCHelper abcpWrapper = new AliPayNFCHelper();
                bool isInit = abcpWrapper.Init(JsonConvert.SerializeObject(param));

                //激活NFC
                if (CommCacheData.getItem("activeNfc") != "1")
                {
                    GetN5SnOutput sn=new GetN5SnOutput()
                    {
                        aliPayOperationType = "01",
                    };
                    Boolean isUpload = AliPayNFCHelper.UploadN5Sn(sn, loginInfo);
                    if (isUpload)
                    {
                        CommCacheData.setItem("activeNfc", "1");
                        CashRegisterApp.Common.LogManager.Log.Write(CashRegisterApp.Common.LogManager.LogType.Info, "NFC支付初始化", "NFC支付激活成功");
                    }
                }
                // The return value reflects only Init; a failed activation can still return true.
                return isInit;
            }
            catch (Exception e)
            {
                Log.Write(CashRegisterApp.Common.LogManager.LogType.Error, "NFC支付初始化", e.Message + e.StackTrace);
                return false;
            }
        }

        /// <summary>
        /// NFC支付
        /// 备注：无论前端扣款失败/取消。都需要通知nfc取消，当扣款失败/取消的时候，调用此接口传空
        /// 1. 客显发起 amt=payAmt,operateType=show,cashierType=customer
        /// 2. 收银端发起 amt=payAmt,operateType=show,cashierType=cashier
        /// 3. 客显调用接口(扣款操作) amt=payAmt,operateType=push,cashierType=customer
        /// 4. 收银端关闭扣款操作 amt=payAmt,operateType=pop,cashierType=customer
        /// </summary>
        /// <param name="amt"></param>
        /// <param name="operateType">show响应操作；push扣款操作; pop取消操作</param>
        /// <param name="cashierType">cashier收银员扫客户；customer客户扫收银员</param>
        /// <returns></returns>
        public string nfcPay(string amt, string operateType, string cashierType)
        {
            try
            {
                // Results: "ok" when CheckPay rejects the request, the translated not-connected
                // text when no device is connected, and "" otherwise, including after a logged
                // exception.
                if (IsEnType())
                {
                    return "";
                }
                AliPayNFCHelper abcpWrapper = new AliPayNFCHelper();
                // operateType is passed by reference because CheckPay may turn a customer "show"
                // into "update" or keep it as "show".
                if (!CheckPay(amt, ref operateType, cashierType, abcpWrapper))
                {
                    return "ok";
                }
                if (!AliPayNFCHelper.IsConn())
                {
                    Log.Write(Common.LogManager.LogType.Info, "NFC支付", "设备未连接");
                    return RenriTecConfig.zh("设备未连接");
                }

                PaymentServiceParams param = new PaymentServiceParams()
                {
                    operateType = operateType
                };
                // tradeNo is the static value CheckPay just created or kept, so a show and the
                // push or pop that follows it share one trade number.
                NfcPayParam nfcPayParam = new NfcPayParam()
                {
                    amount = amt,
                    cashierType = cashierType,
                    tradeNo = tradeNo,
                };
                //客显发起,支付之前调用的是show操作，show超时时间是3s,此时应该设置下show超时时间-1
                if (cashierType == "customer")
                {
                    // Cashier-side requests keep the default timeout.
                    param.__bpaas_ipc_timeout__ = -1;//timeout
                }
                // The payment parameters go in as a JSON string nested inside the outer JSON
                // request.
                param.@params = JsonConvert.SerializeObject(nfcPayParam);
                abcpWrapper.StartService(JsonConvert.SerializeObject(param));
            }
            catch (Exception ee)
            {
                Log.Write(CashRegisterApp.Common.LogManager.LogType.Error, "NFC支付异常", ee.Message + ee.StackTrace);
            }
            return "";
        }

        /// <summary>
        /// 客显开启nfc，又不支付，然后退出，需要清除tradeNo
        /// </summary>
        public void clearNfcPayOfflineNo()
        {
            // With tradeNo empty, the next "show" from either side generates a new GUID.
            tradeNo = "";
        }

        /// <summary>
        /// 检查
        /// </summary>
        /// <param name="amt"></param>
        /// <param name="operateType"></param>
        /// <param name="cashierType"></param>
        /// <param name="abcpWrapper"></param>
        /// <returns></returns>
        private bool CheckPay(string amt, ref string operateType, string cashierType, AliPayNFCHelper abcpWrapper)
        {
            if (IsEnType())
            {
                return false;
            }
            // A second consecutive "pop" is dropped before any device call, and prevOperateType
            // stays "pop".
            if (operateType == "pop" && prevOperateType == "pop")
            {
                return false;
            }
            // A failed parse leaves 0, so an unparseable amount is rejected like zero for "show";
            // for "push" or "pop" the original amt string is still sent.
            float.TryParse(amt, out float payAmount);
            if (payAmount == 0 && operateType == "show")
            {
                return false;
            }
            //当前设备没有初始化sdk，先初始化
            if (!File.Exists(@"C:\opt\ant-abcp\bpaas_api.dll"))
            {
                return false;
            }
            // InitSDK is retried on every call until it succeeds, after which nfcInit stays true.
            if (!nfcInit)
            {
                nfcInit= InitSDK();
                if (!nfcInit)
                {
                    return false;
                }
            }

            string loginCache = CommCacheData.getItem("cache_login");
            if (string.IsNullOrEmpty(loginCache))
            {
                return false;
            }
            CashRegisterApp.Common.Entity.CacheLoginInfo loginInfo = JsonConvert.DeserializeObject<CashRegisterApp.Common.Entity.CacheLoginInfo>(loginCache);
            if (loginInfo == null)
            {
                return false;
            }
            loginInfo.appSn = CashRegisterApp.Common.AppConfig.Config.appSn;
            //激活N5上送自己的门店信息
            if (string.IsNullOrEmpty(uploadN5Sn) &&  operateType== "show")
            {
                if (CommCacheData.getItem("nfc_uploadN5Sn") != "1")
                {
                    abcpWrapper.UploadN5Sn();
                } else
                {
                    uploadN5Sn = "1";
                }
            }

            // Trace: the first customer "show" creates a GUID and stays "show"; a second "show"
            // after it becomes "update" with the same tradeNo; a "show" after a "pop" stays "show"
            // and still reuses the existing tradeNo.
            if (operateType == "show" && cashierType == "customer")
            {
                //初始tradeNo为空，第一次earlyNotifyUISwitch不用处理
                //为提升用户体验，只有上次扣款取消操作，才重新生成tradeNo
                if (string.IsNullOrEmpty(tradeNo))
                {
                    tradeNo = Guid.NewGuid().ToString("N");
                }
                else
                {
                    operateType = prevOperateType == "pop" ? "show" : "update";
                }
            } else if (operateType == "show" && cashierType == "cashier") {
                // A cashier "show" only creates a trade number when none exists and never rewrites
                // the operate type.
                if (string.IsNullOrEmpty(tradeNo))
                {
                    tradeNo = Guid.NewGuid().ToString("N");
                }
            }

            // Records the possibly rewritten type; rejected requests never reach here, so they
            // leave prevOperateType unchanged.
            prevOperateType = operateType;
            return true;
        }
    }
}
