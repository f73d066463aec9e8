/*
 * Request body serialized to JSON for getWxAuthInfo.action. sign holds the MAC that FacePay
 * computes over five of the other fields, and rawdata carries the SDK's raw data.
 */
using System;

namespace CashRegisterApp.Common.Face
{
    public class WxAuthInfoParams
    {
        public String appSn { get; set; }
        public String cashierId { get; set; }
        public String mchntCd { get; set; }
        public String shopId { get; set; }
        public String channelType { get; set; }
        public String sign { get; set; }
        public String tmEvmemexId { get; set; }
        public String systemType { get; set; }
        public String appType { get; set; }
        public String rawdata { get; set; }
    }
}
