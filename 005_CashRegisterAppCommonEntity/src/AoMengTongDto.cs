namespace CashRegisterApp.Common.Entity
{
    /// <summary>
    /// Payment or refund record, with every amount and time held as a string. The type field says
    /// whether the record is a payment, an order command or a refund.
    /// </summary>
    public class AoMengTongDto
    {
        /// <summary>  
        ///  买家支付宝账号  
        /// </summary>
        public string buyerLoginId { get; set; }
        /// <summary>  
        ///  外部交易号  
        /// </summary>
        public string outTransId { get; set; }

        /// <summary>  
        ///  支付金额  
        /// </summary>
        public string payAmt { get; set; }

        /// <summary>  
        ///  支付渠道类型  
        /// </summary>
        public string payChannelType { get; set; }

        /// <summary>  
        ///  支付时间  
        /// </summary>
        public string payTime { get; set; }
        /// <summary>  
        ///  交易号  
        /// </summary>
        public string tradeNo { get; set; }

        /// <summary>  
        /// 交易流水号  
        /// </summary>
        public string transId { get; set; }

        /// <summary>  
        /// 交易类型1付款2指令下单3退款  
        /// </summary>
        public string type { get; set; }
        /// <summary>  
        ///  用户支付货币金额  
        /// </summary>
        public string userPayAmount { get; set; }
    }
}
