using System.Collections.Generic;

namespace CashRegisterApp.Common.TransData.KDS.Models
{
    /// <summary>
    /// Second form of the finished-dish report. Its list property is named KdsDetail2, so it does
    /// not bind to the KdsDetail field of FinishOrderKdsData.
    /// </summary>
    public class FinishOrderKdsData2
    {
        /// <summary>
        /// 订单流水
        /// </summary>
        public string orderNo { get; set; }

        /// <summary>
        /// 出品菜品数据
        /// </summary>
        public List<FinishOrderKdsDetail2> KdsDetail2 { get; set; }
    }

    /// <summary>
    /// Per-stage progress of one dish line. The counts are doubles, so weighed goods can carry
    /// fractional amounts. The stage counts sit side by side, and nothing in this type keeps their
    /// sum equal to the ordered amount.
    /// </summary>
    public class FinishOrderKdsDetail2
    {
        /// <summary>
        /// 订单详情编号
        /// </summary>
        public string detailNo { get; set; }

        /// <summary>
        /// 商品短编码
        /// </summary>
        public long shortNo { get; set; }

        /// <summary>
        /// 数据修改时间
        /// </summary>
        public string updateTm { get; set; }

        /// <summary>
        /// 开始制作数量
        /// </summary>
        public double dishStartCount { get; set; }

        /// <summary>
        /// 配菜数量
        /// </summary>
        public double dishPeiCount { get; set; }

        /// <summary>
        /// 等待制作数量
        /// </summary>
        public double dishWaitMakeCount { get; set; }

        /// <summary>
        /// 等待传菜数量
        /// </summary>
        public double dishWaitTranferCount { get; set; }

        /// <summary>
        /// 完成数量
        /// </summary>
        public double dishCompleteCount { get; set; }

        /// <summary>
        /// 加急
        /// </summary>
        public string dishHurriedTm { get; set; }
        /// <summary>
        /// 服务
        /// </summary>
        public string dishServedTm { get; set; }
        /// <summary>
        /// 传菜
        /// </summary>
        public string dishTransferTm { get; set; }
        /// <summary>
        /// 完成
        /// </summary>
        public string dishFinishTm { get; set; }
    }
}
