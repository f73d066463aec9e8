namespace CashRegisterApp.Common.Drivers
{
    // 以下为 WMI Win32_Printer 同名属性的取值，只列出用到的值。

    /// <summary>
    /// Win32_Printer.DetectedErrorState
    /// </summary>
    public enum DetectedErrorState
    {
    }

    /// <summary>
    /// Win32_Printer.ExtendedDetectedErrorState
    /// </summary>
    public enum ExtendedDetectedErrorState
    {
        /// <summary>
        /// Paper Out
        /// </summary>
        缺纸 = 4,
    }

    /// <summary>
    /// Win32_Printer.ExtendedPrinterStatus
    /// </summary>
    public enum ExtendedPrinterStatus
    {
    }

    /// <summary>
    /// Win32_Printer.PrinterStatus
    /// </summary>
    public enum PrinterStatus
    {
    }
}
