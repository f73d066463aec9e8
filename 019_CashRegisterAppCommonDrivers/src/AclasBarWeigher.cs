/*
 * Sends PLU (item) records to a networked Aclas scale. `sendPlus` turns each `SendPluData` item
 * into one row of a `DataTable`. `SetParamsFile` writes that table as tab-separated text to a file
 * named after the scale's IP. `SendPluByAPI` then passes the file path to the vendor DLL as a
 * download task and blocks until the task ends. A per-IP barcode type is stored in `saas_bak.dat`
 * by `setBarCodeFormat` and read back by `ReadBarCodeType` when rows are built, so it must be set
 * before sending to get anything other than the fallback value. Every send runs the full SDK cycle
 * of initialize, device lookup, task, wait and finalize.
 */
using System;
using System.Reflection;
using System.Runtime.InteropServices;
using System.Data;
using System.Text;
using CashRegisterApp.Common.LogManager;
namespace CashRegisterApp.Common.Drivers
{
    /// <summary>
    /// Groups the raw SDK P/Invoke entry points, the SDK's numeric codes and the PLU upload
    /// helpers; all members are static, so no instance is ever needed.
    /// </summary>
    class AclasBarWeigher
    {
        // DLL名称
        private const string LibraryName = "AclasSDK.dll";
        #region 全局参数 常量定义
        // 执行结果参数############################################
        // 成功
        const int ASSDK_Err_Success = 0;
        // 进行中
        const int ASSDK_Err_Progress = 1;
        // 用户取消操作
        const int ASSDK_Err_Terminate = 2;
        //#####################################################

        // 协议类型参数############################################
        // 自识别
        const int ASSDK_ProtocolType_None = 0x00;
        // Pecr协议，用于RS232串口连接
        const int ASSDK_ProtocolType_Pecr = 0x01;
        // Hecr协议，用于以太网接口连接或条码设备报文发送
        const int ASSDK_ProtocolType_Hecr = 0x02;
        // 天平协议
        const int ASSDK_ProtocolType_TSecr = 0x03;
        //#####################################################

        // 操业类型参数############################################
        // 下载对象
        const int ASSDK_ProcType_Down = 0x0000;
        // 上传对象
        const int ASSDK_ProcType_UP = 0x0001;
        // 编辑对象
        const int ASSDK_ProcType_Edit = 0x0002;
        // 删除对象
        const int ASSDK_ProcType_Del = 0x0003;
        // 获取对象列表
        const int ASSDK_ProcType_List = 0x0004;
        // 清空所有
        const int ASSDK_ProcType_Empty = 0x0005;
        // 保留
        const int ASSDK_ProcType_Reserve = 0x0010;
        //###################################################

        // 操业情报############################################
        // PLU
        const int ASSDK_DataType_PLU = 0x00000000;
        // 计量单位
        const int ASSDK_DataType_Unit = 0x00000001;
        // 部门
        const int ASSDK_DataType_Department = 0x00000002;
        // 快捷键
        const int ASSDK_DataType_HotKey = 0x00000003;
        // 分类
        const int ASSDK_DataType_Group = 0x00000004;
        // 折扣
        const int ASSDK_DataType_Discount = 0x00000005;
        // 产地
        const int ASSDK_DataType_Origin = 0x00000006;
        // 国家
        const int ASSDK_DataType_Country = 0x00000007;
        // 屠宰场
        const int ASSDK_DataType_SlaughterHouse = 0x00000008;
        // 剔骨场
        const int ASSDK_DataType_Cuttinghall = 0x00000009;
        // 皮重
        const int ASSDK_DataType_Tare = 0x0000000A;
        // 营养素信息
        const int ASSDK_DataType_Nutrition = 0x0000000B;
        // 标签注释1
        const int ASSDK_DataType_Note1 = 0x0000000C;
        // 标签注释2
        const int ASSDK_DataType_Note2 = 0x0000000D;
        // 标签注释3
        const int ASSDK_DataType_Note3 = 0x0000000E;
        // 选项
        const int ASSDK_DataType_Options = 0x00000010;
        // 自定义码
        const int ASSDK_DataType_CustomBarcode = 0x00000011;
        // 标签印刷记录
        const int ASSDK_DataType_LabelPrintRecord = 0x00000012;
        // 单据标头
        const int ASSDK_DataType_HeaderInfo = 0x00000013;
        // 单据标尾
        const int ASSDK_DataType_FooterInfo = 0x00000014;
        // 单据广告
        const int ASSDK_DataType_AdvertisementInfo = 0x00000015;
        // 单据标头图片
        const int ASSDK_DataType_HeaderLogo = 0x00000016;
        // 单据标尾图片
        const int ASSDK_DataType_FooterLogo = 0x00000017;
        // 标签广告
        const int ASSDK_DataType_LabelAdvertisement = 0x00000018;
        // 打包机营业员信息
        const int ASSDK_DataType_VendorInfo = 0x00000019;
        // 营养素元素
        const int ASSDK_DataType_NutritionElement = 0x0000001A;
        // 营养素信息
        const int ASSDK_DataType_NutritionInfo = 0x0000001B;
        // 标签备注
        const int ASSDK_DataType_Note4 = 0x0000001C;
        #endregion

        // 初始化SDK
        [DllImport(LibraryName)]
        public static extern bool AclasSDK_Initialize(Pointer Adjuct = null);

        // 释放资源
        [DllImport(LibraryName)]
        public static extern void AclasSDK_Finalize();

        // 读取设备信息(Network)
        [DllImport(LibraryName, CharSet = CharSet.Ansi)]
        public static extern bool AclasSDK_GetDevicesInfo(uint Addr, uint Port, uint ProtocolType, ref TASSDKDeviceInfo DeviceInfo);

        // 读取设备信息(Network)
        [DllImport(LibraryName, CharSet = CharSet.Ansi)]
        public static extern int AclasSDK_GetNetworkSectionDevicesInfo(uint Addr, uint Port, uint ProtocolType, IntPtr lpDeviceInfos, uint dwCount);

        // 执行任务
        [DllImport(LibraryName)]
        public static extern IntPtr AclasSDK_ExecTaskA(uint Addr, uint Port, uint ProtocolType, uint ProcType, uint DataType, string FileName, TASSDKOnProgressEvent OnProgress, Pointer lpUserData);

        // 执行任务
        [DllImport(LibraryName, CallingConvention = CallingConvention.StdCall)]
        public static extern IntPtr AclasSDK_ExecTask(uint Addr, uint Port, uint ProtocolType, uint ProcType, uint DataType, string FileName, TASSDKOnProgressEvent OnProgress, Pointer lpUserData);

        // 执行任务
        [DllImport(LibraryName)]
        public static extern IntPtr AclasSDK_ExecTaskW(uint Addr, uint Port, uint ProtocolType, uint ProcType, uint DataType, string FileName, TASSDKOnProgressEvent OnProgress, Pointer lpUserData);

        // 获取错误码
        [DllImport(LibraryName)]
        public static extern int AclasSDK_GetLastTaskError();

        // 中断执行中的任务
        [DllImport(LibraryName)]
        public static extern void AclasSDK_StopTask(IntPtr TaskHandle);

        // 等待任务完成
        [DllImport(LibraryName)]
        public static extern void AclasSDK_WaitForTask(IntPtr TaskHandle);

        /// <summary>
        /// Persists the barcode type for one scale: the IP is the INI section and `codetype` is the
        /// key, so each scale keeps its own setting. It returns true once the write call returns,
        /// and `sendPlus` reads the value back through `ReadBarCodeType`.
        /// </summary>
        public static bool setBarCodeFormat(string ip, int port, string barCodeType)
        {
            // The path is built from the process's current working directory, while the `.plu`
            // file in `SetParamsFile` uses the application base directory, so the two files can
            // end up in different folders.
            IniHelper ih = new IniHelper(Environment.CurrentDirectory + "\\saas_bak.dat");

            ih.WriteIniFile(ip, "codetype", barCodeType);
            

            return true;
        }

        public static bool sendPlu(string ip, int port, string pluCode, string barCode, string unitAmt, string weigherType, string saveDay, 
            string pWeigher, string goodsName)
        {
                return false;
        }

        /// <summary>
        /// Builds the table, writes it to disk, sends it and returns true only when the file was
        /// written and the device was found. Exceptions from bad item data, such as a short barcode
        /// or a non-numeric price, are not caught here and reach the caller.
        /// </summary>
        public static bool sendPlus(string ip, int port, SendPluData[] datas) {

            // Read once per call, so every row in one batch carries the same barcode type.
            string barCodeType = ReadBarCodeType(ip);
            // Column order is significant: `SetParamsFile` writes the header in this order, and
            // the row arrays below are positional, so a new column needs a value at the same index
            // in the row array.
            DataTable pluTable = new DataTable();
            DataColumn column;

            column = new DataColumn("ID");
            pluTable.Columns.Add(column);

            column = new DataColumn("ItemCode");
            pluTable.Columns.Add(column);

            column = new DataColumn("DepartmentID");
            pluTable.Columns.Add(column);

            column = new DataColumn("GroupID");
            pluTable.Columns.Add(column);

            column = new DataColumn("Name1");
            pluTable.Columns.Add(column);

            column = new DataColumn("Price");
            pluTable.Columns.Add(column);

            column = new DataColumn("UnitID");
            pluTable.Columns.Add(column);

            column = new DataColumn("BarcodeType1");
            pluTable.Columns.Add(column);

            column = new DataColumn("ValidDate");
            pluTable.Columns.Add(column);

            column = new DataColumn("PackageType");
            pluTable.Columns.Add(column);

            column = new DataColumn("Flag1");
            pluTable.Columns.Add(column);

            column = new DataColumn("Flag2");
            pluTable.Columns.Add(column);

            for (int i = 0; i < datas.Length; i++) {
                // Builds one row per item. `pluCode` is left-padded to 4 digits ("7" becomes
                // "0007"; longer codes are kept as they are). `DepartmentID` is the first two
                // characters of `barCode`, so a barcode shorter than 2 characters throws. `Price`
                // is converted from fen to yuan. `GroupID`, `UnitID`, `Flag1` and `Flag2` are
                // fixed values.
                pluTable.Rows.Add(new object[] { datas[i].pluCode.PadLeft(4, '0'), datas[i].barCode, datas[i].barCode.Substring(0,2), "0", datas[i].goodsName, FenToYuan(datas[i].unitAmt), "4",
                    barCodeType, datas[i].saveDay, datas[i].weigherType, "60","240" });
            }
            // A null path means the file could not be written; the error has already been logged
            // there.
            string paramsFilePath = SetParamsFile(ip, pluTable);

            if (string.IsNullOrEmpty(paramsFilePath))
            {
                return false;
            }
            // The suffix is appended only to the string handed to the SDK; the file on disk keeps
            // its plain `.plu` name.
            paramsFilePath = paramsFilePath + "?65001";

            // Blocks until the SDK task finishes, because `SendPluByAPI` waits on the task handle.
            bool result = SendPluByAPI(ip, paramsFilePath);
            delParamsAndResultFile();

            return result;

        }

        #region XML方式下发
        /// <summary>
        /// Writes the table to `&lt;base directory&gt;&lt;ip&gt;.plu` and returns that path. The
        /// result is one tab-separated header line of column names followed by one line per row,
        /// each ending in CRLF. Any exception is caught, logged and turned into a null return.
        /// </summary>
        private static string SetParamsFile(string ip, DataTable pluTable)
        {
            try
            {
                string paramsFileName = System.AppDomain.CurrentDomain.BaseDirectory + ip + ".plu";

                // An existing file is deleted first because the write below appends; without this,
                // rows from an earlier send would be uploaded again.
                if (System.IO.File.Exists(paramsFileName))
                {
                    System.IO.File.Delete(paramsFileName);
                }

                string content = "";
                for (int c = 0; c < pluTable.Columns.Count; c++)
                {
                    content = content + pluTable.Columns[c].ColumnName;
                    // A tab separates columns and the last column ends the line with CRLF. For
                    // example, two columns A and B give "A\tB\r\n".
                    if (c == pluTable.Columns.Count - 1)
                    {
                        content = content + "\r\n";
                    }
                    else
                    {
                        content = content + "\t";
                    }
                }

                for (int i = 0; i < pluTable.Rows.Count; i++)
                {

                    for (int x = 0; x < pluTable.Columns.Count; x++)
                    {
                        // Values are written unescaped, so an item name or code containing a tab
                        // or line break would shift the following columns or split the row.
                        content = content + pluTable.Rows[i][pluTable.Columns[x].ColumnName].ToString();
                        if (x < pluTable.Columns.Count - 1)
                        {
                            content = content + "\t";
                        }
                    }
                    content = content + "\r\n";
                }

                // UTF-8 is used for the whole file, which matters for item names with non-ASCII
                // characters.
                System.IO.File.AppendAllText(paramsFileName, content, System.Text.Encoding.UTF8);
                return paramsFileName;
            }
            catch (Exception ioe)
            {
                Log.Write(LogType.Error, "生成PLU文件失败", ioe.ToString());
                return null;
            }

        }

        private static void delParamsAndResultFile()
        {
        }
        #endregion

        #region API方式下发
        /// <summary>
        /// Runs one blocking PLU download. It initializes the SDK, converts the IP to a 32-bit
        /// address, asks the scale for its device info, and on success starts a PLU download task
        /// and waits for it. `AclasSDK_Finalize` runs whether or not a device answered. The return
        /// value only says whether the device lookup succeeded; the task's own outcome is reported
        /// solely through `OnProgressEvent` logging.
        /// </summary>
        private static bool SendPluByAPI(string ip, string path)
        {

            //初始化SDK
            AclasSDK_Initialize();
            //转换IP
            uint Host = MakeHostToDWord(ip);

            //设备信息及回调参数定义
            TASSDKDeviceInfo DevInfo;
            TASSDKOnProgressEvent pOnProgressEvent;
            DevInfo = new TASSDKDeviceInfo();

            bool result = false;

            //搜索设备
            if (AclasSDK_GetDevicesInfo(Host, 0, 0, ref DevInfo))
            {

                // The callback delegate is kept in a local so it can be kept alive explicitly
                // after the wait.
                pOnProgressEvent = new TASSDKOnProgressEvent(OnProgressEvent);
                string prnPath = path;

                // `AclasSDK_WaitForTask` blocks the calling thread until the task handle returned
                // by `AclasSDK_ExecTaskA` completes. `ASSDK_ProcType_Down` with
                // `ASSDK_DataType_PLU` selects a PLU download, and `prnPath` carries the file path
                // plus its suffix.
                AclasSDK_WaitForTask(AclasSDK_ExecTaskA(DevInfo.Addr, DevInfo.Port, DevInfo.ProtocolType,
                        ASSDK_ProcType_Down, ASSDK_DataType_PLU, prnPath, pOnProgressEvent, null));
                // Keeps the delegate reachable until after the wait, because the garbage collector
                // does not track the native code's reference to it; without this the delegate
                // could be collected while the SDK is still calling it.
                GC.KeepAlive(pOnProgressEvent);

                result = true;

            }
            //释放资源
            AclasSDK_Finalize();
            return result;
        }

        /// <summary>
        /// Receives status from native code during the task. A success code logs the total item
        /// count, a terminate code logs a stop, and any code not listed logs a failure. The
        /// in-progress code is ignored so that no log line is written for each item.
        /// </summary>
        private static void OnProgressEvent(uint nErrorCode, uint Index, uint Total, IntPtr lpUserData)
        {
            switch (nErrorCode)
            {
                case ASSDK_Err_Success:
                    Log.Write(LogType.Info, "PLU下发", string.Format("Complete, Total: {0}", Total));
                    break;
                case ASSDK_Err_Terminate:
                    Log.Write(LogType.Info, "PLU下发", "Proc Stop!");
                    break;
                case ASSDK_Err_Progress:
                    break;
                default:
                    Log.Write(LogType.Info, "PLU下发", "Proc Failed!");
                    break;
            }
        }
        #endregion

        /// <summary>
        /// Maps the stored barcode type for an IP to the value written into the `BarcodeType1`
        /// column: "03" or "07" give "94", and anything else, including a missing entry, gives "2".
        /// </summary>
        private static string ReadBarCodeType(string ip)
        {
            IniHelper ih = new IniHelper(Environment.CurrentDirectory + "\\saas_bak.dat");
            string barCodeType = ih.ReadIniFile(ip, "codetype");
            if ("03" == barCodeType || "07" == barCodeType)
            {
                return "94";
            }
            else
            {
                return "2";
            }
        }

        /// <summary>
        /// Converts a price in fen to a yuan string with two decimals: "1250" becomes 12.5,
        /// formatted as "12.50". `float.Parse` uses the current culture and throws on non-numeric
        /// text.
        /// </summary>
        private static string FenToYuan(string fen)
        {
            float priceFloat = float.Parse(fen);
            return (priceFloat / 100).ToString("0.00");
        }

        private static uint MakeHostToDWord(string sHost)
        {
            int i;
            string[] strArray;
            uint iHost;

            iHost = 0;

            strArray = sHost.Split('.');

            // Any string without exactly four parts yields 0.
            if (strArray.Length != 4)
                return iHost;

            for (i = 0; i < strArray.Length; i++)
            {
                // Each part is parsed with `Convert.ToUInt32`, so non-numeric or negative text
                // throws instead of returning.
                if (Convert.ToUInt32(strArray[i]) >= 0 && Convert.ToUInt32(strArray[i]) <= 255)
                {
                    // Shifts the octet into its byte position: index 0 by 24 bits, index 3 by 0
                    // bits.
                    iHost = iHost + Convert.ToUInt32(Convert.ToUInt32(strArray[i]) << ((3 - i) * 8));
                }
                else
                {
                    return iHost;
                }
            }

            return iHost;
        } 
        #region 结构体
        // 局域网内终端信息结构体
        [StructLayout(LayoutKind.Sequential, Pack = 1)]
        public struct TASSDKDeviceInfo
        {
            // 协议类型
            public uint ProtocolType;
            // 终端主机  HOST ADDR
            public uint Addr;
            // 终端端口  HOST PORT
            public uint Port;
            // 终端名称
            [MarshalAs(UnmanagedType.ByValArray, SizeConst = 16)]
            public byte[] Name;
            // 终端ID
            public uint ID;
            // 终端固件版本号
            public uint Version;
            // 终端使用国家
            public Byte Country;
            /// <summary>
            /// With `Pack = 1`, these single-byte fields lie directly against the following 64-bit
            /// field with no padding. The order and size of every field in this struct must match
            /// the native structure byte for byte, or every later field reads the wrong bytes.
            /// </summary>
            public Byte DepartmentID;
            public Byte KeyType;
            // 终端打印点数
            public UInt64 PrinterDot;
            // 打印机保养日期
            public Int64 PrnStartDate;
            // 终端标签定义页号
            public uint LabelPage;
            // 终端型号
            public uint PrinterNo;
            // PLU 容量
            public UInt16 PLUStorage;
            // 快捷键数
            public UInt16 HotKeyCount;
            // 营养素容量
            public UInt16 NutritionStorage;
            // 折扣容量
            public UInt16 DiscountStorage;
            // 标签注释1容量
            public UInt16 Note1Storage;
            // 标签注释2容量
            public UInt16 Note2Storage;
            // 标签注释3容量
            public UInt16 Note3Storage;
            // 标签注释4容量
            public UInt16 Note4Storage;
            // 终端固件版本信息
            [MarshalAs(UnmanagedType.ByValArray, SizeConst = 12)]
            public byte[] FirmwareVersion;
            // 默认协议(0:PECR 1:HECR)
            public byte DefaultProtocol;
            // 条码流水号长度
            public byte LFCodeLen;
            // 设备ID
            [MarshalAs(UnmanagedType.ByValArray, SizeConst = 4)]
            public byte[] DeviceId;
            // 仓库ID
            [MarshalAs(UnmanagedType.ByValArray, SizeConst = 4)]
            public byte[] StockId;
            // 预留
            [MarshalAs(UnmanagedType.ByValArray, SizeConst = 155)]
            public byte[] Adjunct;
        }

        // 运行状态回调函数
        [UnmanagedFunctionPointer(CallingConvention.StdCall)]
        public delegate void TASSDKOnProgressEvent(uint nErrorCode, uint Index, uint Total, IntPtr lpUserData);
        #endregion

    }
}
