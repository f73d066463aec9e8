/*
 * Holds one PLU record for a barcode scale as plain auto-properties with public setters and no
 * logic, so callers fill each field before handing the object on.
 */
namespace CashRegisterApp.Common.Drivers
{
    /// <summary>
    /// 容大条码秤的PLU数据，按属性名序列化为JSON交给 rtscaleDownLoadPLU
    /// </summary>
    public class Pludata
    {
        public string PluName { get; set; }
        public int LFCode { get; set; }
        public string Code { get; set; }
        public int BarCode { get; set; }
        public int UnitPrice { get; set; }
        public int Deptment { get; set; }
        public int Tare { get; set; }
        public int ShlefTime { get; set; }
        /// <summary>
        /// 0=称重，1=计件
        /// </summary>
        public int PackageType { get; set; }
        public double PackageWeight { get; set; }
        public int WeightUnit { get; set; }
        public int Tolerance { get; set; }
        public int Message1 { get; set; }
        public int Message2 { get; set; }
        public int LabelId { get; set; }
        public int Rebate { get; set; }
        /// <summary>
        /// The property names are used exactly as spelled (ShlefTime, Deptment), and with
        /// name-based serialization renaming any of them would change the key the scale receives.
        /// </summary>
        public int QtyUnit { get; set; }
    }
}
