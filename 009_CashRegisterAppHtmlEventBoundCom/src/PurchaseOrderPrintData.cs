using System.Collections.Generic;

namespace CashRegisterApp.HtmlEventBound.Components
{
    /// <summary>
    /// Purchase order printout grouped by manufacturer through list; list has no initializer and is
    /// null until assigned.
    /// </summary>
    public class PurchaseOrderPrintData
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
        /// 门店名称
        /// </summary>
        public string shopName { get; set; }

        /// <summary>
        /// 生产厂家名称
        /// </summary>
        public string mftName { get; set; }


        /// <summary>
        /// Same field name as on ShippingOrderPrintData.
        /// </summary>
        public string transShopName { get; set; }

        /// <summary>
        /// 总数量
        /// </summary>
        public string orderCount { get; set; }

        /// <summary>
        /// 总数量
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
        /// One group per manufacturer, each with its own order number and item lines.
        /// </summary>
        public List<PurchaseOrderPrintDataDetail> list { get; set; }
    }


    /// <summary>
    /// One manufacturer's section of a purchase order.
    /// </summary>
    public class PurchaseOrderPrintDataDetail
    {        
        public string mftName { get; set; }


        public string orderNo { get; set; }

        public List<DetailItem> detailList { get; set; }

    }

    /// <summary>
    /// Item line shared by shipping and purchase orders; quantities and prices are preformatted
    /// strings.
    /// </summary>
    public class DetailItem
    {

        /// <summary>
        /// 商品名称
        /// </summary>
        public string goodsName { get; set; }

        /// <summary>
        /// 商品数量
        /// </summary>
        public string incomeCount { get; set; }

        /// <summary>
        ///单价
        /// </summary>
        public string incomePrice { get; set; }

        /// <summary>
        /// 总价
        /// </summary>
        public string goodsAmt { get; set; }

        /// <summary>
        /// Defaults to an empty string, not null, when no subtotal is set.
        /// </summary>
        public string subtotal { get; set; } = "";

    }
}
