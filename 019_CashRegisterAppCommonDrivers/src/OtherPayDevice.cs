/*
 * Drives a card payment terminal through HTTPS requests to port 8443 at the configured IP. Pay,
 * Refund and CancelTransaction each call CheckDeviceStatus first and return its result unchanged
 * if the device is not logged in. Otherwise they reuse that same result object and overwrite its
 * Code and Message. Terminal replies are XML that is deserialized into OtherPayWebApiResult and
 * mapped to Code 200 for success or 400 for anything else. Exceptions are caught and turned into
 * 400 results, never thrown.
 */
using System;

namespace CashRegisterApp.Common.Drivers
{
    using CashRegisterApp.Common.Entity;
    using CashRegisterApp.Common.Entity.OtherPay;
    using CashRegisterApp.Common.LogManager;
    using CashRegisterApp.Common.NetWork;
    using Entity;
    using System.IO;
    using System.Xml.Serialization;

    /// <summary>
    /// 支付设备
    /// </summary>
    public class OtherPayDevice
    {
        /// <summary>
        /// 支付
        /// </summary>
        /// <param name="amount">支付金额（保留2位小数）</param>
        /// <param name="config">支付设备配置</param>
        /// <returns>OtherPayResult</returns>
        public static OtherPayResult Pay(string amount, OtherPayConfig config)
        {
            // When the method goes on past this check, res already holds Code 200 and the online
            // message, and every later path overwrites both.
            var res = CheckDeviceStatus(config);
            if (res.Code != 200)
            {
                return res;
            }
            try
            {
                Request request = new Request();
                // The amount, account and password go into the query string exactly as given,
                // without encoding, so amount must already be a two-decimal string such as 12.50.
                string url = "https://" + config.payDeviceIp + ":8443/pos?" +
                    "transactionType=SALE" +
                    "&UserName=" + config.payDeviceAccount +
                    "&Password=" + config.payDevicePassword +
                    "&Amount=" + amount;
                // Waits up to 60 seconds for the sale reply, against 3 seconds for the status and
                // cancel requests.
                string result = request.Get(url, 60 * 1000);
                Log.Write(LogType.Message, "OtherPayDevice", "支付返回：" + result);
                XmlSerializer xmlSerializer = new XmlSerializer(typeof(OtherPayWebApiResult));
                using (TextReader reader = new StringReader(result))
                {
                    OtherPayWebApiResult otherPayWebApiResult = (OtherPayWebApiResult)xmlSerializer.Deserialize(reader);
                    if (otherPayWebApiResult.Status == "SUCCESS")
                    {
                        // The transaction id kept for a later refund is the receipt Stan with
                        // every "SIT" removed, so "SIT000123" becomes "000123"; payType comes from
                        // the card type.
                        BBPayResult payResult = new BBPayResult()
                        {
                            transactionId = otherPayWebApiResult.ReceiptData.Stan.Replace("SIT", ""),
                            payType = otherPayWebApiResult.CardData.CardType
                        };
                        res.Code = 200;
                        res.Message = "支付成功";
                        res.Data = payResult;
                        return res;
                    }
                    // Any status other than SUCCESS or CANCELED falls through to a failure that
                    // carries the terminal's ResultCode.
                    if (otherPayWebApiResult.Status == "CANCELED")
                    {
                        res.Code = 400;
                        res.Message = "支付已取消";
                        return res;
                    }
                    res.Code = 400;
                    res.Message = "支付失败:" + otherPayWebApiResult.ResultCode;
                    return res;
                }
            }
            catch (Exception e)
            {
                // A reply that is not valid XML for OtherPayWebApiResult also lands here, and Data
                // stays unset.
                res.Code = 400;
                res.Message = "支付失败，" + e.Message;
            }
            return res;
        }
        /// <summary>
        /// 退款
        /// </summary>
        /// <param name="transactionId">交易流水号（随机唯一订单号）</param>
        /// <param name="config">支付设备配置</param>
        /// <returns>OtherPayResult</returns>
        public static OtherPayResult Refund(string transactionId, OtherPayConfig config)
        {
            var res = CheckDeviceStatus(config);
            if (res.Code != 200)
            {
                return res;
            }
            try
            {
                Request request = new Request();
                // A refund is sent as a VOID transaction keyed by the id that Pay stored.
                var url = "https://" + config.payDeviceIp + ":8443/pos?"
                    + "transactionType=VOID"
                    + "&UserName=" + config.payDeviceAccount
                    + "&Password=" + config.payDevicePassword
                    + "&transactionId=" + transactionId;
                var result = request.Get(url,60*1000);
                XmlSerializer xmlSerializer = new XmlSerializer(typeof(OtherPayWebApiResult));
                using (TextReader reader = new StringReader(result))
                {
                    OtherPayWebApiResult otherPayWebApiResult = (OtherPayWebApiResult)xmlSerializer.Deserialize(reader);
                    if (otherPayWebApiResult.Status == "SUCCESS")
                    {
                        res.Code = 200;
                        res.Message = "退款成功";
                        return res;
                    }
                    if (otherPayWebApiResult.Status == "CANCELED")
                    {
                        res.Code = 400;
                        res.Message = "退款已取消";
                        return res;
                    }
                    // A FAILED status whose State is COMPLETE is reported as a successful refund,
                    // the same as SUCCESS.
                    if (otherPayWebApiResult.Status == "FAILED" && otherPayWebApiResult.State == "COMPLETE")
                    {
                        res.Code = 200;
                        res.Message = "退款成功";
                        return res;
                    }
                    res.Code = 400;
                    res.Message = "退款失败:" + otherPayWebApiResult.ResultCode;
                    return res;
                }
            }
            catch (Exception e)
            {
                res.Code = 400;
                res.Message = "退款失败:" + e.Message;
            }
            return res;
        }
        /// <summary>
        /// 中断支付
        /// </summary>
        /// <param name="config">支付设备配置</param>
        /// <returns></returns>
        public static OtherPayResult CancelTransaction(OtherPayConfig config)
        {
            var res = CheckDeviceStatus(config);
            if (res.Code != 200)
            {
                return res;
            }
            try
            {
                Request request = new Request();
                var url = "https://" + config.payDeviceIp + ":8443/pos?transactionType=CANCEL";
                // The reply body is not read; the cancel counts as done unless the request throws,
                // which gives 400.
                request.Get(url, 3 * 1000);
                res.Code = 200;
                res.Message = "取消成功";
                return res;
            }
            catch (Exception e)
            {
                res.Code = 400;
                res.Message = "取消失败：" + e.Message;
                return res;
            }
        }

        /// <summary>
        /// 检查设备连接状态
        /// </summary>
        /// <returns>OtherPayResult</returns>
        public static OtherPayResult CheckDeviceStatus(OtherPayConfig config)
        {
            // Reports the terminal's login state; both an offline reply and an unreachable device
            // give Code 400, with different messages.
            OtherPayResult otherPayResult = new OtherPayResult();
            try
            {
                Request request = new Request();
                // The status request carries no credentials, only the transaction type.
                string url = "https://" + config.payDeviceIp + ":8443/pos?transactionType=STATUS";
                string result = request.Get(url, 3* 1000);
                XmlSerializer xmlSerializer = new XmlSerializer(typeof(OtherPayWebApiResult));
                using (TextReader reader = new StringReader(result))
                {
                    OtherPayWebApiResult otherPayWebApiResult = (OtherPayWebApiResult)xmlSerializer.Deserialize(reader);
                    // Only the exact status text "Logged in" counts as online; any other status
                    // returns the offline message straight away.
                    if (otherPayWebApiResult.Status == "Logged in")
                    {
                        otherPayResult.Code = 200;
                        otherPayResult.Message = "设备在线";
                        return otherPayResult;
                    }
                    otherPayResult.Code = 400;
                    otherPayResult.Message = "设备离线";
                    return otherPayResult;
                }
            }
            catch (Exception e)
            {
                // Request or parse errors are only logged, and control falls through to the
                // generic offline result below, whose message points at the network.
                Log.Write(LogType.Message, "OtherPayDevice", "检测设备状态异常：" + e.Message);
            }

            otherPayResult.Code = 400;
            otherPayResult.Message = "设备离线，请检查设备网络状态";
            return otherPayResult;
        }

    }
}
