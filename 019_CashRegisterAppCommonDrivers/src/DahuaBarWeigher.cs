/*
 * Drives Dahua-protocol barcode scales. Single operations build a frame with DhCmdCreate, wrap it
 * with toCommand, and send it through TcpSendHelper over one connection. Batch download works
 * differently. It writes the PLU lines and three small ini files to the application base
 * directory, calls dhSendPluDefault in DhScalePluNet.dll, and then deletes the ini and result
 * files. The file names are fixed, except the .plu file, which is named after the ip.
 */
using System;
using System.Collections.Generic;
using System.IO;
using System.Runtime.InteropServices;
using System.Text;

namespace CashRegisterApp.Common.Drivers
{
    /// <summary>
    /// 臻上阳，大华，条码秤控制
    /// </summary>
    internal class DahuaBarWeigher
    {
        /// <summary>
        /// 设置条码秤条码格式
        /// </summary>
        /// <param name="ip">ip地址</param>
        /// <param name="port">端口</param>
        /// <param name="barCodeType">条码长度类型：5，6，7</param>
        /// <returns></returns>
        public static bool setBarCodeFormat(string ip, int port, string barCodeType)
        {
            // A new DhCmdCreate is made per call; it holds no state.
            DhCmdCreate dhCmdCreate = new DhCmdCreate();

            // barCodeType is passed through unchanged, so it must already be the two-digit form
            // DHSysConfigSet inserts.
            var command = dhCmdCreate.toCommand(dhCmdCreate.DHSysConfigSet(barCodeType));

            TcpSendHelper helper = new TcpSendHelper(ip, port);
            // True means the frame was written to the socket, not that the scale accepted it.
            return helper.SendCommand(command);
        }

        /// <summary>
        /// 设置条码秤单个PLU
        /// </summary>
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
        public static bool sendPlu(string ip, int port, string pluCode, string barCode, string unitAmt, string weigherType, string saveDay, string pWeigher, string goodsName)
        {
            DhCmdCreate dhCmdCreate = new DhCmdCreate();

            var command = dhCmdCreate.toCommand(dhCmdCreate.PLUSet(pluCode, barCode, unitAmt, weigherType, saveDay, pWeigher, goodsName));

            TcpSendHelper helper = new TcpSendHelper(ip, port);
            return helper.SendCommand(command);
        }

        /// <summary>
        /// 臻上阳专用下载方法
        /// </summary>
        /// <param name="ip"></param>
        /// <param name="port"></param>
        /// <param name="datas"></param>
        /// <returns></returns>
        public static bool sendPlus(string ip, int port, SendPluData[] datas)
        {
            List<byte[]> cmdList = new List<byte[]>();
            List<string> backs = new List<string>();
            // One backup line is built per item, in array order, so the i-th line of the .plu file
            // matches datas[i].
            for (int i = 0; i < datas.Length; i++)
            {
                DhCmdCreate dhCmdCreate = new DhCmdCreate();
                cmdList.Add(dhCmdCreate.toCommand(dhCmdCreate.PLUSet(datas[i].pluCode, datas[i].barCode, datas[i].unitAmt, datas[i].weigherType, datas[i].saveDay, datas[i].pWeigher, datas[i].goodsName)));
                backs.Add(dhCmdCreate.PLUSetBak(datas[i].pluCode, datas[i].barCode, datas[i].unitAmt, datas[i].weigherType, datas[i].saveDay, datas[i].pWeigher, datas[i].goodsName));
            }
            // The files are written before the native dhSendPluDefault call on the next line,
            // whose int result is ignored.
            setParamsFile(ip, backs);
            //开始下发
            dhSendPluDefault();
            // Removes the ini files and the result text files; the .plu file is kept.
            delParamsAndResultFile();

            TcpSendHelper helper = new TcpSendHelper(ip, port);
            // An empty buffer writes nothing, so the result only tells whether a TCP connection to
            // the scale could be opened.
            return helper.SendCommand(new byte[0]);
        }

        public static void setParamsFile(string ip, List<string> backs)
        {
            // Any exception is swallowed, so the caller goes on to the native call even if a file
            // was not written.
            try
            {
                // BaseDirectory is prefixed directly, so the file sits in the application folder
                // and is named after the ip with a .plu extension.
                string pluPath = AppDomain.CurrentDomain.BaseDirectory + ip + ".plu";
                // Deleting first and then appending leaves each file holding only this batch's
                // content.
                if (File.Exists(pluPath))
                {
                    File.Delete(pluPath);
                }
                File.AppendAllLines(pluPath, backs, Encoding.Default);

                string versionPath = AppDomain.CurrentDomain.BaseDirectory + "dhpluversion.ini";
                if (File.Exists(versionPath))
                {
                    File.Delete(versionPath);
                }
                // Fixed contents. dhip.ini pairs the ip with 3, separated by a tab, and
                // dhplupathname.ini holds the full .plu path.
                File.AppendAllText(versionPath, "PLU_VERSION 3", Encoding.Default);

                string ipPath = AppDomain.CurrentDomain.BaseDirectory + "dhip.ini";
                if (File.Exists(ipPath))
                {
                    File.Delete(ipPath);
                }
                File.AppendAllText(ipPath, ip + "\t3", Encoding.Default);

                string nameIpPath = AppDomain.CurrentDomain.BaseDirectory + "dhplupathname.ini";
                if (File.Exists(nameIpPath))
                {
                    File.Delete(nameIpPath);
                }
                File.AppendAllText(nameIpPath, "_PLU_PATH_   " + pluPath, Encoding.Default);
            }
            catch
            {
            }
        }

        public static void delParamsAndResultFile()
        {
            // One try covers every deletion, so an exception on one file skips all the deletions
            // after it.
            try
            {
                string versionPath = AppDomain.CurrentDomain.BaseDirectory + "dhpluversion.ini";
                string ipPath = AppDomain.CurrentDomain.BaseDirectory + "dhip.ini";
                string nameIpPath = AppDomain.CurrentDomain.BaseDirectory + "dhplupathname.ini";
                if (File.Exists(versionPath))
                {
                    File.Delete(versionPath);
                }
                if (File.Exists(ipPath))
                {
                    File.Delete(ipPath);
                }
                if (File.Exists(nameIpPath))
                {
                    File.Delete(nameIpPath);
                }

                string dhbz5objPath = AppDomain.CurrentDomain.BaseDirectory + "dhbz5obj.txt";
                string dhbz6objPath = AppDomain.CurrentDomain.BaseDirectory + "dhbz6obj.txt";
                string dhtma07objPath = AppDomain.CurrentDomain.BaseDirectory + "dhtma07obj.txt";
                string dhRecPath = AppDomain.CurrentDomain.BaseDirectory + "Rec.txt";
                string dhReturnPath = AppDomain.CurrentDomain.BaseDirectory + "Return.txt";
                if (File.Exists(dhbz5objPath))
                {
                    File.Delete(dhbz5objPath);
                }
                if (File.Exists(dhbz6objPath))
                {
                    File.Delete(dhbz6objPath);
                }
                if (File.Exists(dhtma07objPath))
                {
                    File.Delete(dhtma07objPath);
                }
                if (File.Exists(dhRecPath))
                {
                    File.Delete(dhRecPath);
                }
                if (File.Exists(dhReturnPath))
                {
                    File.Delete(dhReturnPath);
                }
            }
            catch
            {
            }
        }

        #region 新版批量下载dll外部接口封装

        // 声明DLL中的方法
        [DllImport("DhScalePluNet.dll", EntryPoint = "dhSendPluDefault", CallingConvention = CallingConvention.Cdecl, CharSet = CharSet.Auto)]
        public static extern int dhSendPluDefault();

        /// <summary>
        /// Declared with the same shape as dhSendPluDefault: no arguments, cdecl calling
        /// convention, int result.
        /// </summary>
        [DllImport("DhScalePluNet.dll", EntryPoint = "dhRcvRdDefault", CallingConvention = CallingConvention.Cdecl, CharSet = CharSet.Auto)]
        public static extern int dhRcvRdDefault();

        #endregion
    }
}
