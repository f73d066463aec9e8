namespace CashRegisterApp.Common.Entity.AliPay
{
    /// <summary>
    /// 支付宝的初始化结果
    /// </summary>
    public class AlipayInitOutput
    {
        /// <summary>
        /// 设备标识，型号和SN
        /// </summary>
        public string NDeviceModel { get; set; }

        /// <summary>
        /// NConnecterStatus is an int here, but it is a string in GetN5SnOutput.
        /// </summary>
        public int NConnecterStatus { get; set; }
    }
}
