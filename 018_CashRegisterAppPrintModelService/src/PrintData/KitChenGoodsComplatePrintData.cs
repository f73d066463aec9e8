/*
 * Carries the data for a kitchen print that reports goods completed for an order: header fields
 * plus a tree of line items. All members are plain settable properties except the read-only
 * orderSource. That property turns the orderType and channelType codes into a display label each
 * time it is read.
 */
using CashRegisterApp.Common.AppConfig;

namespace CashRegisterApp.PrintModelService.Components.PrintData
{
    /// <summary>
    /// Header of the completed-goods print. detailList holds the lines, and orderSource is computed
    /// rather than stored, so it follows any later change to orderType or channelType.
    /// </summary>
    public class KitChenGoodsComplatePrintData
    {
        /// <summary>
        /// 标题
        /// </summary>
        public string title { get; set; }

        /// <summary>
        /// 商户名称
        /// </summary>
        public string shopName { get; set; }

        /// <summary>
        /// 取餐码
        /// </summary>
        public string mealCode { get; set; }

        /// <summary>
        /// 桌台名称
        /// </summary>
        public string tableName { get; set; }

        /// <summary>
        /// 本地订单号
        /// </summary>
        public string orderNo { get; set; }

        /// <summary>
        /// 第三方订单号
        /// </summary>
        public string thirdOrderNo { get; set; }

        /// <summary>
        /// 打印描述
        /// </summary>
        public string printDesc { get; set; }

        /// <summary>
        /// 备注
        /// </summary>
        public string userMemo { get; set; }

        /// <summary>
        /// 订单类型 01-堂食 02-外卖
        /// </summary>
        public string orderType { get; set; }

        /// <summary>
        /// 点单方式 00-微信小程序点单 01-收银机点单 02-平台点单 0104-摆摊类型订单
        /// </summary>
        public string channelType { get; set; }

        /// <summary>
        /// 菜品列表
        /// </summary>
        public KitChenGoodsComplateBeans[] detailList { get; set; }

        /// <summary>
        /// 订单来源
        /// </summary>
        public string orderSource
        {
            get
            {
                // Starts as an empty string, so a code pair that matches no branch yields ""
                // rather than null.
                string source = "";
                // The checks run in sequence with no else, so a later match overwrites an earlier
                // one. The labels for channelType "00" and "01" survive only when orderType is not
                // "02".
                if (channelType == "00")
                {
                    source = RenriTecConfig.zh("小程序");
                }
                if (channelType == "01")
                {
                    source = RenriTecConfig.zh("收银机");
                }
                // For orderType "02" a default takeaway label is set first, then replaced by a
                // channel-specific one. Example: channelType "03" is overwritten at the check for
                // "03"/"04"/"21". Example: channelType "00" keeps the default, since no inner code
                // matches.
                if (orderType == "02")
                {
                    source = RenriTecConfig.zh("小程序外卖");
                    if (channelType == "02")
                    {
                        source = RenriTecConfig.zh("淘宝闪购");
                    }
                    if (channelType == "19")
                    {
                        source = RenriTecConfig.zh("淘宝闪购·零售");
                    }
                    // Three channel codes share one label.
                    if (channelType == "03" || channelType == "04" || channelType == "21")
                    {
                        source = RenriTecConfig.zh("美团外卖");
                    }

                    // Sets the same text as the default, so code "06" prints like an unlisted
                    // channel.
                    if (channelType == "06")
                    {
                        source = RenriTecConfig.zh("小程序外卖");
                    }

                    if (channelType == "09")
                    {
                        source = RenriTecConfig.zh("抖音外卖");
                    }

                    if (channelType == "14")
                    {
                        source = RenriTecConfig.zh("澳觅外卖");
                    }

                    if (channelType == "16")
                    {
                        source = RenriTecConfig.zh("京东外卖");
                    }

                    // Codes "50" to "57" return fixed literal text without going through
                    // RenriTecConfig.zh, so the text is the same in every language setting.
                    if (channelType == "50")
                    {
                        source = "TesTing";
                    }

                    if (channelType == "51")
                    {
                        source = "DoorDash";
                    }

                    if (channelType == "52")
                    {
                        source = "Uber Eats";
                    }
                    if (channelType == "53")
                    {
                        source = "Grubhub";
                    }

                    if (channelType == "54")
                    {
                        source = "GrabFood";
                    }

                    if (channelType == "55")
                    {
                        source = "Foodpanda";
                    }

                    if (channelType == "56")
                    {
                        source = "Deliveroo";
                    }
                    if (channelType == "57")
                    {
                        source = "Deliverect";
                    }
                }
                return source;
            }
        }

        public string appSn { get; set; }
    }


    /// <summary>
    /// Line item of the print. pkgList has this same type, so a package can nest sub-items to any
    /// depth. Counts and prices are held as strings, and nothing here parses or totals them.
    /// </summary>
    public class KitChenGoodsComplateBeans
    {
        ///  商品名
        public string pkgName { get; set; }

        /// 子商品列表
        public KitChenGoodsComplateBeans[] pkgList { get; set; }

        /// <summary>
        /// 商品名
        /// </summary>
        public string goodsName { get; set; }

        /// <summary>
        /// 规格
        /// </summary>
        public string specText { get; set; }

        /// <summary>
        /// 做法
        /// </summary>
        public string practiceTxt { get; set; }


        /// <summary>
        /// 备注
        /// </summary>
        public string dishUserMemo { get; set; }

        /// <summary>
        /// 完成份数
        /// </summary>
        public string complateCount { get; set; }

        /// <summary>
        /// 剩余份数
        /// </summary>
        public string remainingCount { get; set; }

        public string detailNo { get; set; }

        /// <summary>
        /// 菜品点单单位
        /// </summary>
        public string goodsUnit { get; set; }

        /// <summary>
        /// 是否套餐
        /// </summary>
        public string dishHasPackage { get; set; }

        /// <summary>
        /// 菜品价格
        /// </summary>
        public string goodsPrice { get; set; }
        /// <summary>
        /// 折后菜品价格
        /// </summary>
        public string cashierDisPrice { get; set; }
    }
}
