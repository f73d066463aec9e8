using System.Collections.Generic;

namespace CashRegisterApp.Common.Drivers
{
    /// <summary>
    /// 网络打印机查找与改IP（每个厂家一个实现）
    /// </summary>
    public interface IPrintIpManager
    {
        /// <summary>
        /// 从本机ip广播查找本厂家的打印机
        /// </summary>
        List<PrinterModel> GetPrinters(string localIp);

        /// <summary>
        /// 把打印机改为 printerModel.newIp
        /// </summary>
        bool ChangeIp(PrinterModel printerModel, string localIp);
    }

    /// <summary>
    /// 可改IP的网络打印机厂家
    /// </summary>
    public enum ChangePrintType
    {
        /// <summary>
        /// 芯烨
        /// </summary>
        Xp,
        /// <summary>
        /// 容大
        /// </summary>
        Rd,
        /// <summary>
        /// 佳博
        /// </summary>
        Gp,
        /// <summary>
        /// 巨隆
        /// </summary>
        Jl,
        /// <summary>
        /// 美恒通
        /// </summary>
        Mht,
    }
}
