/*
 * Data payload of the backend's getWxAuthInfo.action reply, mapped by property name. FacePay
 * caches authinfo for expires_in seconds and reads appid and the merchant and channel ids.
 */
using System;

namespace CashRegisterApp.Common.Face
{
    public class WxAuthInfo
    {
        public String authinfo { get; set; }
        public int expires_in { get; set; }
        public String appid { get; set; }
        public String mchntId { get; set; }
        public String subAppid { get; set; }
        public String subMchntId { get; set; }
        public String orderNo { get; set; }
        public String subChannelId { get; set; }
        public String wxOrgId { get; set; }
        public String mchntName { get; set; }
    }

}
