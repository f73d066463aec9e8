using System.Collections.Generic;

namespace CashRegisterApp.HtmlEventBound.Components
{
    /// <summary>
    /// Printout listing reservations; list starts empty rather than null.
    /// </summary>
    public class PreOrderListData
    {

        public string shopName { get; set; }

        public string printTime { get; set; }


        public List<PreOrderItem> list { get; set; } = new List<PreOrderItem>();
    }


    /// <summary>
    /// One reservation row. Every field is a string, so numbers and flags arrive already formatted.
    /// </summary>
    public class PreOrderItem
    {


        /// <summary>
        /// 手机
        /// </summary>
        public string phone { get; set; }
        /// <summary>
        /// 姓名
        /// </summary>
        public string contactName { get; set; }

        /// <summary>
        /// 人数
        /// </summary>
        public string guestsNum { get; set; }

        /// <summary>
        /// 预定时间
        /// </summary>
        public string reserveTime { get; set; }

        /// <summary>
        /// 订金
        /// </summary>
        public string payAmt { get; set; }

        /// <summary>
        /// 台位
        /// </summary>
        public string tableNameText { get; set; }

        /// <summary>
        /// 是否下单
        /// </summary>
        public string hasOrder { get; set; }

        /// <summary>
        /// 备注
        /// </summary>
        public string remark { get; set; }

    }
}
