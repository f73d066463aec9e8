/*
 * Routes face-payment requests to a serial terminal driver chosen by a vendor string. Both
 * "lsf910" and "sanstar" use the LSF910 protocol and differ only in baud rate, 9600 versus 115200.
 * StartPay holds a lock for the whole blocking payment, so concurrent callers wait in turn.
 * CancelPay takes no lock, so it can run while a payment is waiting, and it acts on the vendor
 * recorded by the last StartPay.
 */
using CashRegisterApp.Common.LogManager;

namespace CashRegisterApp.Common.Drivers
{
    /// <summary>
    /// 刷脸支付机
    /// </summary>
    public class FacePay
    {
        private static object _locker = new object( );
        /// <summary>
        /// Remembered by StartPay so that CancelPay, which has no vendor argument, knows which
        /// driver to stop.
        /// </summary>
        private static string _vendor = string.Empty;

        /// <summary>
        /// 发起支付
        /// </summary>
        /// <param name="vendor">设备型号</param>
        /// <param name="portName">设置端口号</param>
        /// <param name="orderNo">订单编号</param>
        /// <param name="payAmt">支付金额</param>
        /// <returns>FFFF|失败信息，FFFE|失败信息，0000|支付成功，0001|校验失败，0002|帧序号变化，0003|不支持该命令，0006|支付超时</returns>
        public static string StartPay(string vendor, string portName, string orderNo, int payAmt)
        {
                Log.Write( LogType.刷脸支付 , "FacePay" , string.Format( "发起刷脸支付>>>设备类型[{0}]，端口号[{1}]，支付金额[{2}分]" , vendor , portName , payAmt ) );
                string resultMsg;
                int PayId;
            lock(_locker)
            {
                _vendor = vendor;
                // An unrecognised vendor returns this default with PayId 0 and never touches a
                // serial port.
                resultMsg = "FFFF|请设置正确的外接刷脸设备";
                PayId = 0;
                switch(_vendor)
                {
                    case "lsf910":
                        resultMsg = LSF910.StartPay(portName, orderNo, payAmt, 9600);
                        PayId = LSF910.PayId;
                        break;
                    case "sanstar":
                        resultMsg = LSF910.StartPay(portName, orderNo, payAmt, 115200);
                        PayId = LSF910.PayId;
                        break;
                }
                Log.Write( LogType.刷脸支付 , "FacePay" , string.Format( "刷脸支付结束>>>PayId = {0}，resultMsg = {1}" , PayId , resultMsg ) );
                return resultMsg;
            }
        }
        /// <summary>
        /// 停止
        /// </summary>
        public static void CancelPay()
        {
            // An empty or unrecognised vendor, for example before any StartPay, does nothing.
            switch(_vendor)
            {
                case "lsf910":
                    LSF910.CancelPay();
                    Log.Write( LogType.刷脸支付 , "CancelPay" , string.Format( "停止刷脸支付>>>设备类型[{0}],PayId=[{1}]" , _vendor , LSF910.PayId ) );
                    break;
                case "sanstar":
                    LSF910.CancelPay();
                    Log.Write( LogType.刷脸支付 , "CancelPay" , string.Format( "停止刷脸支付>>>设备类型[{0}],PayId=[{1}]" , _vendor , LSF910.PayId ) );
                    break;
            }
        }
    }
}
