/*
 * Print models for kitchen tickets, all plain settable properties with amounts, counts and times
 * held as strings. KitChenGoodsComplatePrintData carries finished-dish data and derives its
 * order-source label from orderType and channelType, while its Ex variant holds flattened string
 * fields, the goods list and source included. KitChenPrintData groups KitChenGoodInfo items under
 * KitChenGoodType categories and may also carry a single goodsInfo item. KitChenPrintDataEx is a
 * flat variant with goods as one string plus tax and service-fee text.
 */
using System.Collections.Generic;
using Newtonsoft.Json;

namespace CashRegisterApp.PrintModelService.Components.PrintData
{
    /// <summary>
    /// Finished-dish ticket data; its goods arrive as KitChenGoodsComplateBeans items, which may
    /// nest package contents.
    /// </summary>
    public class KitChenGoodsComplatePrintData
    {
        public string title { get; set; }
        public string shopName { get; set; }
        public string mealCode { get; set; }
        public string tableName { get; set; }
        public string orderNo { get; set; }
        public string thirdOrderNo { get; set; }
        public string printDesc { get; set; }
        public string userMemo { get; set; }
        public string orderType { get; set; }
        public string channelType { get; set; }
        public KitChenGoodsComplateBeans[] detailList { get; set; }

        /// <summary>
        /// Computed with no setter, so Json.NET writes it when serializing but never reads it back.
        /// The checks run in order and a later match overwrites an earlier one: channelType "00" or
        /// "01" sets a base label, then orderType "02" replaces it with the delivery default and,
        /// if channelType is one of the listed codes, that code's label. Example: orderType "02"
        /// with channelType "01" gives "小程序外卖", because "01" has no entry in the inner list.
        /// orderType "01" with channelType "03" gives "". Null values match nothing and also give
        /// "".
        /// </summary>
        public string orderSource
        {
            get
            {
                var res = "";
                if (this.channelType == "00")
                {
                    res = "小程序";
                }
                if (this.channelType == "01")
                {
                    res = "收银机";
                }
                if (this.orderType == "02")
                {
                    res = "小程序外卖";
                    if (this.channelType == "02")
                    {
                        res = "淘宝闪购";
                    }
                    if (this.channelType == "19")
                    {
                        res = "淘宝闪购·零售";
                    }
                    if (this.channelType == "03" || this.channelType == "04" || this.channelType == "21")
                    {
                        res = "美团外卖";
                    }
                    if (this.channelType == "06")
                    {
                        res = "小程序外卖";
                    }
                    if (this.channelType == "09")
                    {
                        res = "抖音外卖";
                    }
                    if (this.channelType =="14")
                    {
                        res = "澳觅外卖";
                    }
                    if (this.channelType == "16")
                    {
                        res = "京东外卖";
                    }
                    if (this.channelType =="50")
                    {
                        res = "TesTing";
                    }
                    if (this.channelType == "51")
                    {
                        res = "DoorDash";
                    }
                    if (this.channelType == "52")
                    {
                        res = "Uber Eats";
                    }
                    if (this.channelType == "53")
                    {
                        res = "Grubhub";
                    }
                    if (this.channelType == "54")
                    {
                        res = "GrabFood";
                    }
                    if (this.channelType == "55")
                    {
                        res = "Foodpanda";
                    }
                    if (this.channelType == "56")
                    {
                        res = "Deliveroo";
                    }
                    if (this.channelType == "57")
                    {
                        res = "Deliverect";
                    }
                }
                return res;
            }
        }
        public string appSn { get; set; }
    }
    /// <summary>
    /// One dish line on a finished-dish ticket; counts and prices are strings as received, and
    /// pkgList holds the same type again, so package contents can nest.
    /// </summary>
    public class KitChenGoodsComplateBeans
    {
        public string pkgName { get; set; }
        public KitChenGoodsComplateBeans[] pkgList { get; set; }
        public string goodsName { get; set; }
        public string specText { get; set; }
        public string practiceTxt { get; set; }
        /// <summary>
        /// 型体备注(手动加的备注)
        /// </summary>
        public string dishUserMemo { get; set; }        
        public string complateCount { get; set; }
        public string remainingCount { get; set; }
        public string detailNo { get; set; }
        public string goodsUnit { get; set; }
        public string dishHasPackage { get; set; }
        public string goodsPrice { get; set; }

        public string cashierDisPrice { get; set; }
    }
    /// <summary>
    /// Flattened form of the finished-dish ticket: goodsList is a single string and orderSource is
    /// a plain settable value rather than derived from the codes.
    /// </summary>
    public class KitChenGoodsComplatePrintDataEx
    {
        public string title { get; set; }
        public string shopName { get; set; }
        public string mealCode { get; set; }
        public string tableName { get; set; }
        public string orderNo { get; set; }
        public string thirdOrderNo { get; set; }
        public string appSn { get; set; }
        public string printTm { get; set; }
        public string userMemo { get; set; }
        public string orderType { get; set; }
        public string channelType { get; set; }
        public string goodsList{ get; set; }
        public string orderSource { get; set; }
    }

    /// <summary>
    /// Kitchen ticket data; goods come grouped per category in goodsTypes, and goodsInfo can hold a
    /// single item on its own.
    /// </summary>
    public class KitChenPrintData
    {
        public string shopName { get; set; }
        public string title { get; set; }
        public string mealCode { get; set; }
        public string orderAmt { get; set; }
        public string orderTotalAmt { get; set; }
        public string orderTm { get; set; }
        public string orderTmDesc { get; set; }
        public string cashierName { get; set; }
        public string orderNo { get; set; }
        public string thirdOrderNo { get; set; }
        public string guestsCount { get; set; }
        public string goodsTotalNumber { get; set; }
        public string userMemo { get; set; }
        public string rePrint { get; set; }
        public string mealTm { get; set; }
        public string termName { get; set; }
        public string transName { get; set; }
        public string exceptionMessage { get; set; }
        public string qrCodeUrl { get; set; }

        public KitChenGoodType[] goodsTypes { get; set; }
        public KitChenGoodInfo goodsInfo { get; set; }

        public string printTm { get; set; }

        public string depositRemarks { get; set; }
        public string buffetTimeLimit { get; set; }
    }

    /// <summary>
    /// One goods line on a kitchen ticket. _remarks starts as "" and goodsSpecList as an empty
    /// list, so both are non-null unless a caller sets them to null.
    /// </summary>
    public class KitChenGoodInfo
    {
        public string goodsPkgName { get; set; }

        public string _remarks { get; set; } = "";
        /// <summary>
        /// 商品名
        /// </summary>
        public string goodsName { get; set; }
        /// <summary>
        /// 份数
        /// </summary>
        public string goodsNumber { get; set; }
        /// <summary>
        /// 计量单位
        /// </summary>
        public string goodsUnit { get; set; }
        /// <summary>
        /// 单价，美食广场时等于(单价+规格价格)/份数
        /// </summary>
        public string goodsPrice { get; set; }
        /// <summary>
        /// 点菜员活动价
        /// </summary>
        public string cashierDisPrice { get; set; }
        /// <summary>
        /// 总价
        /// </summary>
        public string totalPrice { get; set; }
        /// <summary>
        /// 商品与服务费优惠金额
        /// </summary>
        public string goodsExtraDisPrice { get; set; }

        public string _goodsExtraDisPrice { get; set; }
        /// <summary>
        /// 规格描述
        /// </summary>
        public string goodsExtraDesc { get; set; }
        public string goodsExtraDescEx { get; set; }
        public string pkgFlag { get; set; }
        /// <summary>
        /// Add-on price entries, each with a description and a string price.
        /// </summary>
        public AddPriceInfo[] _addPriceList { get; set; }

        public List<goodsSpec> goodsSpecList { get; set; } = new List<goodsSpec>();
        /// <summary>
        /// 做法描述
        /// </summary>
        public GoodsPracticeDesc[] goodsPracticeList { get; set; }

        public string detailType { get; set; }

        public string dishCashierName { get; set; }
    }

    /// <summary>
    /// A category name with the goods listed under it.
    /// </summary>
    public class KitChenGoodType
    {
        public string typeName { get; set; }

        public KitChenGoodInfo[] goods { get; set; }
    }

    /// <summary>
    /// Flat kitchen-ticket model whose goods are already rendered into the goodsList string.
    /// </summary>
    public class KitChenPrintDataEx
    {
        public string shopName { get; set; }
        public string title { get; set; }
        public string mealCode { get; set; }
        public string termName { get; set; }
        public string guestsCount { get; set; }
        public string cashierName { get; set; }
        public string orderNo { get; set; }
        public string crtTm { get; set; }
        public string printTm { get; set; }
        public string userMemo { get; set; }
        public string goodsList { get; set; }
        public string orderAmt { get; set; }
        public string orderTotalAmt { get; set; }
        public string goodsTotalNumber { get; set; }
        public string qrCodeUrl { get; set; }
        public string taxes { get; set; }
        public string cusSerFee { get; set; }
        public string depositRemarks { get; set; }
        public string buffetTimeLimit { get; set; }
    }
}
