/*
 * Maps each ChangePrintType value to a new instance of the matching printer class, so each call
 * returns a fresh manager. A value with no case throws NotSupportedException rather than returning
 * null.
 */
using System;

namespace CashRegisterApp.Common.Drivers
{
    public class IPrintIpManagerFactory
    {
        public static IPrintIpManager GetPrintIpManager(ChangePrintType type)
        {
            switch (type)
            {
                case ChangePrintType.Xp:
                    return new XpPrinter();
                case ChangePrintType.Rd:
                    return new RdPrinter();
                case ChangePrintType.Gp:
                    return new GpPrinter();
                case ChangePrintType.Jl:
                    return new JlPrinter();
                case ChangePrintType.Mht:
                    return new MhtPrinter();
                default:
                    throw new NotSupportedException("不支持的打印机类型");
            }
        }
    }
}
