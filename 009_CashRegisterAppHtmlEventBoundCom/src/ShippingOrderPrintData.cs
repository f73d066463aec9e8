using System.Collections.Generic;

namespace CashRegisterApp.HtmlEventBound.Components
{
    /// <summary>
    /// Shipping order printout. detailList has no initializer and is null until assigned.
    /// </summary>
    public class ShippingOrderPrintData
    {
        /// <summary>
        /// 订单号
        /// </summary>
        public string orderNo { get; set; }

        /// <summary>
        /// 收银员编号
        /// </summary>
        public string cashierId { get; set; }

        /// <summary>
        /// 出库营业部名称
        /// </summary>
        public string shopName { get; set; }


        /// <summary>
        /// 生产厂家名称
        /// </summary>
        public string mftName { get; set; }

        /// <summary>
        /// 供货门店
        /// </summary>
        public string transShopName { get; set; }

        /// <summary>
        /// 总数量
        /// </summary>
        public string orderCount { get; set; }

        /// <summary>
        /// 总数量+
        /// </summary>
        public string orderCountEx { get; set; }

        /// <summary>
        /// 总金额
        /// </summary>
        public string orderAmt { get; set; }

        /// <summary>
        /// 预付款
        /// </summary>
        public string advancePayment { get; set; }

        /// <summary>
        /// 申请时间
        /// </summary>
        public string applyTm { get; set; }

        /// <summary>
        /// 完成时间
        /// </summary>
        public string completeTm { get; set; }

        /// <summary>
        /// 打印时间
        /// </summary>
        public string printTm { get; set; }

        /// <summary>
        /// 备注
        /// </summary>
        public string remarks { get; set; }

        /// <summary>
        /// 产品信息
        /// </summary>
        public List<DetailItem> detailList { get; set; }
    }
}
