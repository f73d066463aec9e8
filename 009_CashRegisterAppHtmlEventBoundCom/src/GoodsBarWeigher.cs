/*
 * Builds the PLU records to send to each configured barcode scale whose IP the caller passes.
 * GetDeviceAndPluInfo reads the scale configuration JSON from CommCacheData. For each matching
 * scale, GetPluDatasByCfg takes goods JSON from GoodsDataCache: all scale goods, goods of bound
 * types, or bound goods by ID. GetPluData turns each goods JSON into a SendPluData, reading fields
 * through GetValueFromJToken and converting the prices of weighed goods with GetUnitAmt using the
 * cached barWeigherUnit.
 */
using CashRegisterApp.Common.AppConfig;
using CashRegisterApp.Common.Drivers;
using Newtonsoft.Json;
using Newtonsoft.Json.Linq;
using System;
using System.Collections.Generic;
using System.Linq;

namespace CashRegisterApp.HtmlEventBound.Components
{
    /// <summary>
    /// 条码秤业务
    /// </summary>
    class GoodsBarWeigher
    {
        /// <summary>
        /// 获取设备信息和PLU信息
        /// </summary>
        /// <param name="ips"></param>
        /// <returns></returns>
        public static DeviceAndPluInfoRes GetDeviceAndPluInfo(string[] ips)
        {
            DeviceAndPluInfoRes deviceAndPluInfoRes = new DeviceAndPluInfoRes();
            deviceAndPluInfoRes.deviceList = new List<DevicePluInfo>();
            // The cached value is a JSON array of BarCodeWeighersCfg; if it is missing or empty,
            // the call fails with resultCode "1" and an empty deviceList.
            string barCodeWeighers = CommCacheData.getItem("barCodeWeighers");
            if (string.IsNullOrEmpty(barCodeWeighers))
            {
                deviceAndPluInfoRes.resultCode = "1";
                deviceAndPluInfoRes.resultMsg = RenriTecConfig.zh("未配置条码秤");
                return deviceAndPluInfoRes;
            }
            string barWeigherUnit = CommCacheData.getItem("barWeigherUnit");
            List<BarCodeWeighersCfg> barCodeWeighersCfgs = JsonConvert.DeserializeObject<List<BarCodeWeighersCfg>>(barCodeWeighers);
            // Scales keep their configuration order, and configured scales whose deviceIp is not
            // in ips are skipped. On success resultCode and resultMsg are left unset.
            for (int i = 0; i < barCodeWeighersCfgs.Count; i++)
            {
                BarCodeWeighersCfg item = barCodeWeighersCfgs[i];
                if (!ips.Contains(item.deviceIp))
                {
                    continue;
                }
                DevicePluInfo devicePluInfo = new DevicePluInfo();
                devicePluInfo.ip = item.deviceIp;
                devicePluInfo.port = item.devicePort;
                devicePluInfo.vendor = item.vendor;
                devicePluInfo.datas = GetPluDatasByCfg(item, barWeigherUnit);
                deviceAndPluInfoRes.deviceList.Add(devicePluInfo);
            }
            return deviceAndPluInfoRes;
        }

        /// <summary>
        /// 通过配置获取对应商品
        /// </summary>
        /// <param name="item"></param>
        /// <returns></returns>
        private static List<SendPluData> GetPluDatasByCfg(BarCodeWeighersCfg item, string barWeigherUnit)
        {
            List<SendPluData> sendPluDatas = new List<SendPluData>();
            // A binding array counts only when it is non-null and has at least one element, so an
            // empty array behaves like no binding at all.
            bool hasBandGoodsTypes = item.bandGoodsTypes != null && item.bandGoodsTypes.Length > 0;
            bool hasBandGoods = item.bandGoods != null && item.bandGoods.Length > 0;
            if (!hasBandGoodsTypes && !hasBandGoods)
            {
                //如果都没有设置去查询全部条码称商品数据
                string[] goodsDatas = GoodsDataCache.GetBarWeigherGoods();
                foreach (var json in goodsDatas)
                {
                    SendPluData sendPluData= GetPluData(JToken.Parse(json), barWeigherUnit);
                    if (sendPluData != null) {
                        sendPluDatas.Add(sendPluData);
                    }
                }
                return sendPluDatas;
            }
            // Type and goods bindings are not exclusive: when both are set, type matches are added
            // first and the bound goods are appended after them.
            if (hasBandGoodsTypes)
            {
                //按商品类型查询
                string[] goodsDatas = GoodsDataCache.GetBarWeigherGoodsByTypes(item.bandGoodsTypes.Select(e => e.id).ToArray());
                foreach (var json in goodsDatas)
                {
                    SendPluData sendPluData = GetPluData(JToken.Parse(json), barWeigherUnit);
                    if (sendPluData != null)
                    {
                        sendPluDatas.Add(sendPluData);
                    }
                }
            }
            if (hasBandGoods)
            {
                //按指定商品查询
                string[] goodsDatas = GoodsDataCache.GetGoodsByIds(item.bandGoods.Select(e => e.goodsId).ToArray());
                foreach (var json in goodsDatas)
                {
                    JToken jToken = JToken.Parse(json);
                    SendPluData sendPluData = GetPluData(jToken, barWeigherUnit);
                    if (sendPluData != null)
                    {
                        //指定的商品使用指定plu码
                        string pluByGoodsCfg = GetPluByGoodsCfg(item.bandGoods, long.Parse(GetValueFromJToken(jToken, "goodsId", "0")));
                        if (pluByGoodsCfg != "0")
                        {
                            sendPluData.pluCode = pluByGoodsCfg;
                        }
                        sendPluDatas.Add(sendPluData);
                    }
                }
            }
            return sendPluDatas;
        }
        /// <summary>
        /// 通过指定商品获取plu码
        /// </summary>
        /// <param name="bandGoods"></param>
        /// <param name="goodsId"></param>
        /// <returns></returns>
        private static string GetPluByGoodsCfg(BandGoods[] bandGoods, long goodsId)
        {
            // Linear search that returns the first binding with this goodsId, so among duplicate
            // entries the earliest one wins.
            for (int i = 0; i < bandGoods.Length; i++)
            {
                if (bandGoods[i].goodsId == goodsId)
                {
                    return bandGoods[i].plu;
                }
            }
            return "0";
        }

        /// <summary>
        /// 商品转换
        /// </summary>
        /// <param name="jToken"></param>
        /// <returns></returns>
        private static SendPluData GetPluData(JToken jToken, string barWeigherUnit)
        {
            SendPluData sendPluData = new SendPluData();
            sendPluData.barCode = GetValueFromJToken(jToken, "barCode");
            // Goods whose barCode is not exactly 7 characters are dropped by returning null, which
            // the callers skip; a missing barCode yields "" and is dropped too.
            if (sendPluData.barCode.Length != 7) {
                return null;
            }
            sendPluData.pluCode = GetValueFromJToken(jToken, "goodsPluCode", "0");
            if (sendPluData.pluCode == "0"){
                // Without a goodsPluCode, the PLU is the last four characters of the barcode, e.g.
                // "2001234" gives "1234".
                sendPluData.pluCode = sendPluData.barCode.Substring(3, 4);
            }
            sendPluData.unitAmt = GetValueFromJToken(jToken, "discountPrice", "0");
            //按计件，不是称重
            sendPluData.weigherType = "1";
            // The flag is compared as lower-cased text, so "True" or "true" marks goods as
            // weighed. Any other value keeps discountPrice unchanged and the piece type "1".
            if (GetValueFromJToken(jToken, "isWeighGoods", "").ToLower() == "true")
            {
                sendPluData.unitAmt = GetUnitAmt(sendPluData.unitAmt, GetValueFromJToken(jToken, "stockUnit"), barWeigherUnit);
                
                //按重量
                sendPluData.weigherType = "0";
            }
            sendPluData.saveDay = GetValueFromJToken(jToken, "shelfLife", "0");
            sendPluData.pWeigher = "0";
            sendPluData.goodsName = GetValueFromJToken(jToken, "goodsName");
            return sendPluData;
        }



        /// <summary>
        /// Scales an integer price per stockUnit to a price per kilogram (1 kg = 2 jin = 20 liang =
        /// 1000 g), then halves it when the scale unit is "jin". Any other stockUnit is taken as
        /// is. Example: 15 per liang gives 300, or 150 with unit "jin". long.Parse throws on a
        /// non-integer price such as "12.5", and the halving truncates, so 3 gives 1 with unit
        /// "jin".
        /// </summary>
        private static string GetUnitAmt(string discountPrice, string stockUnit, string unit)
        {
            long res = long.Parse(discountPrice);
            if (stockUnit == "jin") {
                res = res * 2;
            }
            if (stockUnit == "liang")
            {
                res = res * 20;
            }
            if (stockUnit == "g")
            {
                res = res * 1000;
            }
            if (unit == "jin")
            {
                res = res / 2;
            }
            return res.ToString();
        }
        /// <summary>
        /// JToken取值
        /// </summary>
        /// <param name="jToken"></param>
        /// <param name="key"></param>
        /// <param name="def"></param>
        /// <returns></returns>
        private static string GetValueFromJToken(JToken jToken,string key, string def = "")
        {
            // Returns def when the token or key is missing or when the value's text is empty, so a
            // JSON empty string also falls back to the default.
            if (jToken == null || jToken[key] == null)
            {
                return def;
            }
            string s = jToken[key].ToString();
            if (string.IsNullOrEmpty(s))
            {
                return def;
            }
            return s;
        }
    }





    /// <summary>
    /// Result of GetDeviceAndPluInfo: resultCode "1" with a message on failure, otherwise one
    /// DevicePluInfo per matched scale.
    /// </summary>
    class DeviceAndPluInfoRes
    {
        public string resultCode { get; set; }
        public string resultMsg { get; set; }
        public List< DevicePluInfo> deviceList { get; set; }
    }
    /// <summary>
    /// Connection details of one scale together with the PLU records built for it.
    /// </summary>
    public class DevicePluInfo
    {
        public string vendor { get; set; }
        public string ip { get; set; }
        public int port { get; set; }
        public List<SendPluData> datas { get; set; }
    }

    /// <summary>
    /// 条码秤配置
    /// </summary>
    public class BarCodeWeighersCfg
    {
        public string vendor { get; set; }
        public string deviceIp { get; set; }
        public int devicePort { get; set; }
        /// <summary>
        /// 是否自动报价
        /// </summary>
        public bool autoSend { get; set; }
        /// <summary>
        /// 指定下载的商品
        /// </summary>
        public BandGoods[] bandGoods { get; set; }
        /// <summary>
        /// 绑定的商品类型
        /// </summary>
        public BandGoodsTypes[] bandGoodsTypes { get; set; }
    }

    /// <summary>
    /// Binds a goods ID to a fixed PLU code that replaces the one derived from the goods data.
    /// </summary>
    public class BandGoods
    {
        public string plu { get; set; }
        public long goodsId { get; set; }
    }
    /// <summary>
    /// A goods type ID; these ids are passed to GoodsDataCache.GetBarWeigherGoodsByTypes.
    /// </summary>
    public class BandGoodsTypes
    {
        public string id { get; set; }
    }

}
