namespace CashRegisterApp.HtmlEventBound.Components
{
    /// <summary>
    /// Print data for a gift-package purchase receipt; every amount and time is carried as
    /// preformatted text.
    /// </summary>
    public class BuyCouponPrintData
    {
        /// <summary>
        /// 抬头
        /// </summary>
        public string shopName { get; set; }

        /// <summary>
        /// Receipt heading shown with shopName.
        /// </summary>
        public string title { get; set; }

        /// <summary>
        /// 收银员编号
        /// </summary>
        public string cashierId { get; set; }

        /// <summary>
        /// 退款时间
        /// </summary>
        public string refundTm { get; set; }

        /// <summary>
        /// 手机号
        /// </summary>
        public string phone { get; set; }

        /// <summary>
        /// 会员名称
        /// </summary>
        public string userName { get; set; }


        /// <summary>
        /// 会员编号
        /// </summary>
        public string offlineCardNo { get; set; }

        /// <summary>
        /// 礼包名称
        /// </summary>
        public string packagesName { get; set; }

        /// <summary>
        /// 礼包成分
        /// </summary>
        public string packagesNameInfo { get; set; }


        /// <summary>
        /// 支付金额
        /// </summary>
        public string payPrice { get; set; }

        /// <summary>
        /// 支付方法名称
        /// </summary>
        public string payName { get; set; }

        /// <summary>
        ///购买门店名称
        /// </summary>
        public string buyShopName { get; set; }

    }
}
