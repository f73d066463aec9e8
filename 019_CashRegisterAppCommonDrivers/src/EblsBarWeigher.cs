/*
 * Writes product (PLU) data to a networked barcode scale through the native driver in EblsAPI. A
 * per-IP barcode format code is stored in an INI-style file, saas_bak.dat, in the current
 * directory. sendPlus reads that code back through checkBarCode18 to decide whether the barcode's
 * department prefix is one or two digits. It then converts each item into a TPlu and transfers the
 * items in batches of four over one connection, stopping and disconnecting at the first batch the
 * driver rejects.
 */
using CashRegisterApp.Common.LogManager;
using Newtonsoft.Json;
using System;
using System.Collections.Generic;
using System.Linq;
using System.Text;

namespace CashRegisterApp.Common.Drivers
{
    /// <summary>
    /// 佰伦斯（Eblsi）电子秤
    /// </summary>
    class EblsBarWeigher
    {
        /// <summary>
        /// 设置条码格式
        /// </summary>
        /// <param name="ip"></param>
        /// <param name="port"></param>
        /// <param name="barCodeType"></param>
        /// <returns></returns>
        public static bool setBarCodeFormat(string ip, int port, string barCodeType)
        {
            // The path depends on Environment.CurrentDirectory, so a process whose working
            // directory changes will read and write a different file; checkBarCode18 reads the
            // same file.
            IniHelper iniHelper = new IniHelper(Environment.CurrentDirectory + @"\saas_bak.dat");
            // The IP address is the section name, so each scale keeps its own format code under
            // key "codetype".
            iniHelper.WriteIniFile(ip, "codetype",barCodeType);
            return true;
        }

        /// <summary>
        /// 下发单个PLU
        /// </summary>
        /// <param name="ip">IP地址</param>
        /// <param name="port">端口号</param>
        /// <param name="pluCode">PLU编码</param>
        /// <param name="barCode">条码 （2位部门+5位货号+5位价格）</param>
        /// <param name="unitAmt">单价（分）</param>
        /// <param name="weigherType">称重类型（1为重量称重；0为直接收银）</param>
        /// <param name="saveDay">保鲜天数</param>
        /// <param name="pWeigher">运费</param>
        /// <param name="goodsName">商品名称</param>
        /// <returns>下发结果</returns>
        public static bool sendPlu(string ip, int port, string pluCode, string barCode, string unitAmt, string weigherType, string saveDay, string pWeigher, string goodsName)
        {

            return false;
        }

        /// <summary>
        /// 批量下发PLU
        /// </summary>
        /// <param name="ip">IP地址</param>
        /// <param name="port">端口号</param>
        /// <param name="datas">下发PLU对象集</param>
        /// <returns>下发结果</returns>
        public static bool sendPlus(string ip, int port, SendPluData[] datas)
        {

            // The IP must be four dot-separated numbers from 0 to 255; otherwise Convert.ToByte or
            // the array indexing throws, and nothing here catches it.
            string[] ipgroup = ip.Split('.');

            IntPtr hConnect = EblsAPI.PMbsConnectEx(new byte[] { Convert.ToByte(ipgroup[0]), Convert.ToByte(ipgroup[1]), Convert.ToByte(ipgroup[2]), Convert.ToByte(ipgroup[3]) });
            // On a non-positive handle no connection exists, so the method returns without calling
            // disconnect.
            if ((int)hConnect <= 0)
            {
                return false;
            }
            if (string.IsNullOrEmpty(ip))
            {
                return false;
            }
            bool codeType = checkBarCode18(ip);
            // Ceiling division into batches of four: 10 items give 10/4 = 2 plus 1 for the
            // remainder 2, so 3 batches of 4, 4 and 2.
            int count = datas.Length / 4 + (datas.Length % 4 > 0 ? 1 : 0);
            for (int i = 0; i < count; i++)
            {
                List<EblsAPI.TPlu> list = new List<EblsAPI.TPlu>();
                for (int j = 0; j < 4; j++)
                {
                    // Only the last batch can be short; it stops once the running index passes the
                    // final item.
                    if (i * 4 + j >= datas.Length)
                    {
                        break;
                    }
                    EblsAPI.TPlu pluItem = new EblsAPI.TPlu();
                    pluItem.Name = new byte[60];
                    // Encoding.Default uses the system ANSI code page; a name longer than 60 bytes
                    // in that encoding makes Array.Copy throw, and shorter names leave the rest
                    // zero.
                    byte[] bytesName = Encoding.Default.GetBytes(datas[i * 4 + j].goodsName);
                    Array.Copy(bytesName, 0, pluItem.Name, 0, bytesName.Length);
                    pluItem.Code = new byte[10];
                    // The barcode is split into a department prefix and the remaining code; with a
                    // two-digit prefix, "2100001" gives department 21 and code "00001". A code
                    // longer than 10 bytes throws.
                    byte[] bytesBarCode = Encoding.Default.GetBytes(datas[i * 4 + j].barCode.Substring(codeType ? 1 : 2));
                    Array.Copy(bytesBarCode, 0, pluItem.Code, 0, bytesBarCode.Length);
                    pluItem.LFCode = int.Parse(datas[i * 4 + j].pluCode);
                    // 07 is just decimal 7 in C#; the format value is 7 for a one-digit department
                    // and 2 otherwise, and it may be replaced by 35 below.
                    pluItem.BarCode = codeType ? 07 : 2;
                    pluItem.UnitPrice = int.Parse(datas[i * 4 + j].unitAmt);
                    pluItem.MemPrice = int.Parse(datas[i * 4 + j].unitAmt);
                    pluItem.Deptment = int.Parse(datas[i * 4 + j].barCode.Substring(0, codeType ? 1 : 2));
                    pluItem.Tare = 0;
                    pluItem.ShlefTime = int.Parse(datas[i * 4 + j].saveDay);
                    pluItem.PackageType = int.Parse(datas[i * 4 + j].weigherType);
                    // A weight label (type 0) takes pWeigher as its package flag, while any other
                    // type gets 1; the next line sets WeightUnit to 1 only for non-zero types.
                    pluItem.PackageWeight = pluItem.PackageType == 0 ? int.Parse(datas[i * 4 + j].pWeigher) : 1;
                    pluItem.WeightUnit = pluItem.PackageType != 0 ? 1 : 0;
                    // With a one-digit department format, a pricing label of type 1 switches the
                    // barcode format to 35.
                    if (pluItem.PackageType == 1 & codeType)
                    {
                        pluItem.BarCode = 35;
                    }
                    pluItem.Tolerance = 0;
                    pluItem.Message1 = 0;
                    pluItem.Message2 = 0;
                    pluItem.MultiLabel = 0;
                    pluItem.Rebate = 0;
                    pluItem.PriceUnit = 2;
                    pluItem.ispackage = 0;
                    // Formatting to "yyyy-MM-dd" and parsing back keeps today's date with the time
                    // at midnight.
                    pluItem.packagedate = Convert.ToDateTime(DateTime.Now.ToString("yyyy-MM-dd"));
                    list.Add(pluItem);
                }
                if (list.Count > 0)
                {
                    // The driver returns a positive value on failure. The log records the outcome
                    // and the batch as JSON; batches already sent before a failure stay on the
                    // scale.
                    long iResult = EblsAPI.PMbsTransferPLUCluster(hConnect, list.ToArray());
                    Log.Write(LogType.电子秤驱动, "佰伦斯下发PLU(" + (iResult > 0 ? "失败" : "成功") + ")", JsonConvert.SerializeObject(list));
                    if (iResult > 0)
                    {
                        EblsAPI.PMbsDisConnectEx(hConnect);
                        return false;
                    }
                }
            }
            EblsAPI.PMbsDisConnectEx(hConnect);
            return true;
        }

        /// <summary>
        /// Returns true only when the stored code for this IP is exactly "03" or "07"; a missing
        /// entry or any other value means the two-digit department split.
        /// </summary>
        private static bool checkBarCode18(string ip)
        {
            IniHelper iniHelper = new IniHelper(Environment.CurrentDirectory + @"\saas_bak.dat");
            string sCodeType = iniHelper.ReadIniFile(ip, "codetype");
            if ("03" == sCodeType || "07" == sCodeType)
            {
                return true;
            }
            return false;
        }
    }
}
