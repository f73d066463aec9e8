/*
 * Sends barcode-scale operations to a per-brand driver chosen by a vendor string and logs each
 * attempt with its outcome. Each public method switches on vendor, calls the matching class with
 * the same arguments, and writes a log line under LogType.网络打印 ending in 操作成功 or 操作失败. Vendor
 * names must match exactly, including case. An unknown vendor returns false without calling a
 * driver or writing a log.
 */
using CashRegisterApp.Common.LogManager;

namespace CashRegisterApp.Common.Drivers
{
    /// <summary>
    /// 条码秤设备，目前可以支持臻上阳（大华），大华新版本PLU下载，托利多，埃索（ACLAS），榕兴区分品牌，使用可以统一接口
    /// </summary>
    public class BarWeigher
    {
        /// <summary>
        /// 设置条码秤条码格式
        /// </summary>
        /// <param name="vendor">品牌</param>
        /// <param name="ip">ip地址</param>
        /// <param name="port">端口</param>
        /// <param name="barCodeType">条码长度类型：5，6，7</param>
        /// <returns></returns>
        public static bool setBarCodeFormat(string vendor, string ip, int port, string barCodeType)
        {
            // Stays false unless a case assigns it.
            bool result = false;

            switch (vendor)
            {
                // The dahua case leaves the switch with break, so its driver result becomes the
                // return value.
                case "dahua":
                    result = DahuaBarWeigher.setBarCodeFormat(ip, port, barCodeType);
                    // The log line records vendor, ip and barCodeType; the port is not included.
                    Log.Write(LogType.网络打印, "设置条码秤参数", "vendor=" + vendor + "，ip=" + ip + "，barCodeType=" + barCodeType + "> 操作" + (result ? "成功" : "失败"));
                    break;
                case "aclas":
                    result = AclasBarWeigher.setBarCodeFormat(ip, port, barCodeType);
                    Log.Write(LogType.网络打印, "设置条码秤参数", "vendor=" + vendor + "，ip=" + ip + "，barCodeType=" + barCodeType + "> 操作" + (result ? "成功" : "失败"));
                    return true;
                case "toledo":
                    result = ToledoBarWeigher.setBarCodeFormat(ip, port, barCodeType);
                    Log.Write(LogType.网络打印, "设置条码秤参数", "vendor=" + vendor + "，ip=" + ip + "，barCodeType=" + barCodeType + "> 操作" + (result ? "成功" : "失败"));
                    return true;
                case "rongta":
                    result = RongtaBarWeigher.setBarCodeFormat(ip, port, barCodeType);
                    Log.Write(LogType.网络打印, "设置条码秤参数", "vendor=" + vendor + "，ip=" + ip + "，barCodeType=" + barCodeType + "> 操作" + (result ? "成功" : "失败"));
                    return true;
                case "ebls":
                    result = EblsBarWeigher.setBarCodeFormat(ip, port, barCodeType);
                    Log.Write(LogType.网络打印, "设置条码秤参数", "vendor=" + vendor + "，ip=" + ip + "，barCodeType=" + barCodeType + "> 操作" + (result ? "成功" : "失败"));
                    return true;
                // Also catches a null vendor, since a switch on a null string matches no case.
                default:
                    return false;
            }

            return result;
        }

        /// <summary>
        /// 设置条码秤单个PLU
        /// </summary>
        /// <param name="vendor">品牌</param>
        /// <param name="ip">ip地址</param>
        /// <param name="port">端口</param>
        /// <param name="pluCode">plu编号</param>
        /// <param name="barCode">条码编号</param>
        /// <param name="unitAmt">商品单价</param>
        /// <param name="weigherType">秤类型  单价：01 定量：02</param>
        /// <param name="saveDay">保质期天数</param>
        /// <param name="pWeigher">默认皮重g</param>
        /// <param name="goodsName">商品名称</param>
        /// <returns></returns>
        public static bool sendPlu(string vendor, string ip, int port, string pluCode, string barCode, string unitAmt, string weigherType, string saveDay, string pWeigher, string goodsName)
        {
            // All five known brands leave the switch with break, so the return value is whatever
            // the driver reported.
            bool result = false;

            switch (vendor)
            {
                case "dahua":
                    result = DahuaBarWeigher.sendPlu(ip, port, pluCode, barCode, unitAmt, weigherType, saveDay, pWeigher, goodsName);
                    // Only pluCode and barCode are logged; price, name and the other fields are
                    // not.
                    Log.Write(LogType.网络打印, "设置条码秤PLU", "vendor=" + vendor + "，ip=" + ip + "，pluCode=" + pluCode + "，barCode=" + barCode + "> 操作" + (result ? "成功" : "失败"));
                    break;
                case "aclas":
                    result = AclasBarWeigher.sendPlu(ip, port, pluCode, barCode, unitAmt, weigherType, saveDay, pWeigher, goodsName);
                    Log.Write(LogType.网络打印, "设置条码秤PLU", "vendor=" + vendor + "，ip=" + ip + "，pluCode=" + pluCode + "，barCode=" + barCode + "> 操作" + (result ? "成功" : "失败"));
                    break;
                case "toledo":
                    result = ToledoBarWeigher.sendPlu(ip, port, pluCode, barCode, unitAmt, weigherType, saveDay, pWeigher, goodsName);
                    Log.Write(LogType.网络打印, "设置条码秤PLU", "vendor=" + vendor + "，ip=" + ip + "，pluCode=" + pluCode + "，barCode=" + barCode + "> 操作" + (result ? "成功" : "失败"));
                    break;
                case "rongta":
                    result = RongtaBarWeigher.sendPlu(ip, port, pluCode, barCode, unitAmt, weigherType, saveDay, pWeigher, goodsName);
                    Log.Write(LogType.网络打印, "设置条码秤PLU", "vendor=" + vendor + "，ip=" + ip + "，pluCode=" + pluCode + "，barCode=" + barCode + "> 操作" + (result ? "成功" : "失败"));
                    break;
                case "ebls":
                    result = EblsBarWeigher.sendPlu(ip, port, pluCode, barCode, unitAmt, weigherType, saveDay, pWeigher, goodsName);
                    Log.Write(LogType.网络打印, "设置条码秤PLU", "vendor=" + vendor + "，ip=" + ip + "，pluCode=" + pluCode + "，barCode=" + barCode + "> 操作" + (result ? "成功" : "失败"));
                    break;
                default:
                    // Unknown vendor: no driver call and no log line.
                    return false;
            }

            return result;
        }

        /// <summary>
        /// 设置条码秤多个PLU
        /// </summary>
        /// <param name="vendor">品牌</param>
        /// <param name="ip">ip地址</param>
        /// <param name="port">端口</param>
        /// <param name="datas">批量下载的数据</param>
        /// <returns></returns>
        public static bool sendPlus(string vendor, string ip, int port, SendPluData[] datas)
        {
            // Each case hands the whole array to one driver call, so a batch either goes through
            // one brand's path or is rejected as a whole.
            bool result = false;

            switch (vendor)
            {
                case "dahua":
                    result = DahuaBarWeigher.sendPlus(ip, port, datas);
                    // Logging reads datas[0] and the last element. An empty array therefore throws
                    // IndexOutOfRangeException after the driver call has already run. The logged
                    // start and end are simply the first and last entries, whatever their order.
                    Log.Write(LogType.网络打印, "设置条码秤PLU", "vendor=" + vendor + "，ip=" + ip + "，pluCodeStart=" + datas[0].pluCode + "，pluCodeEnd=" + datas[datas.Length - 1].pluCode + "> 操作" + (result ? "成功" : "失败"));
                    break;
                case "aclas":
                    result = AclasBarWeigher.sendPlus(ip, port, datas);
                    Log.Write(LogType.网络打印, "设置条码秤PLU", "vendor=" + vendor + "，ip=" + ip + "，pluCodeStart=" + datas[0].pluCode + "，pluCodeEnd=" + datas[datas.Length - 1].pluCode + "> 操作" + (result ? "成功" : "失败"));
                    break;
                case "toledo":
                    result = ToledoBarWeigher.sendPlus(ip, port, datas);
                    Log.Write(LogType.网络打印, "设置条码秤PLU", "vendor=" + vendor + "，ip=" + ip + "，pluCodeStart=" + datas[0].pluCode + "，pluCodeEnd=" + datas[datas.Length - 1].pluCode + "> 操作" + (result ? "成功" : "失败"));
                    break;
                case "rongta":
                    result = RongtaBarWeigher.sendPlus(ip, port, datas);
                    Log.Write(LogType.网络打印, "设置条码秤PLU", "vendor=" + vendor + "，ip=" + ip + "，pluCodeStart=" + datas[0].pluCode + "，pluCodeEnd=" + datas[datas.Length - 1].pluCode + "> 操作" + (result ? "成功" : "失败"));
                    break;
                case "ebls":
                    result = EblsBarWeigher.sendPlus(ip, port, datas);
                    Log.Write(LogType.网络打印, "设置条码秤PLU", "vendor=" + vendor + "，ip=" + ip + "，pluCodeStart=" + datas[0].pluCode + "，pluCodeEnd=" + datas[datas.Length - 1].pluCode + "> 操作" + (result ? "成功" : "失败"));
                    break;
                default:
                    return false;
            }

            // Reached only for the five known vendors, because default has already returned false.
            return result;
        }
    }
}
