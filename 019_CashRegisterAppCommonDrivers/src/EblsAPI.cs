/*
 * Declares the native scale-driver calls and the packed structures they exchange. A connection is
 * opened from the four bytes of an IPv4 address and returns a socket handle. That handle is then
 * passed to the transfer and clear calls, and finally to the disconnect call. The structures use
 * sequential layout with one-byte packing, so their field order and sizes are the exact byte
 * layout the native library reads.
 */
using System;
using System.Runtime.InteropServices;

namespace CashRegisterApp.Common.Drivers
{
    class EblsAPI
    {
        [DllImport("toledo\\MBLSDRV.dll", CharSet = CharSet.Ansi, CallingConvention = CallingConvention.StdCall)]
        public static extern IntPtr PMbsConnectEx(Byte[] IPAddr);
        [DllImport("toledo\\MBLSDRV.dll", CharSet = CharSet.Ansi, CallingConvention = CallingConvention.StdCall)]
        public static extern int PMbsDisConnectEx(IntPtr SocketHandle);
        [DllImport("toledo\\MBLSDRV.dll", CharSet = CharSet.Ansi, CallingConvention = CallingConvention.StdCall)]
        public static extern int PMbsTransferPLUCluster(IntPtr SocketHandle, TPlu[] PPC);
        [DllImport("toledo\\MBLSDRV.dll", CharSet = CharSet.Ansi, CallingConvention = CallingConvention.StdCall)]
        public static extern int PMbsTransferHotkey(IntPtr SocketHandle, int[] HotkeyTable);
        [DllImport("toledo\\MBLSDRV.dll", CharSet = CharSet.Ansi, CallingConvention = CallingConvention.StdCall)]
        public static extern int PMbsClearPLUData(IntPtr SocketHandle);
        [DllImport("toledo\\MBLSDRV.dll", CharSet = CharSet.Ansi, CallingConvention = CallingConvention.StdCall)]
        public static extern int PMbsTransferSMessage(IntPtr SocketHandle,
                                                 Int32 LFCode,
                                                TPRMessage[] PSMessage);
        [DllImport("toledo\\MBLSDRV.dll", CharSet = CharSet.Ansi, CallingConvention = CallingConvention.StdCall)]
        public static extern int PMbsTransferRMessage(IntPtr SocketHandle, int LFCode,
                                                TPRMessage[] PRMessage);
        /// <summary>
        /// Pack = 1 removes all padding between fields, so adding, removing, reordering or retyping
        /// a field shifts every later byte the native side reads.
        /// </summary>
        [StructLayout(LayoutKind.Sequential, Pack = 1)]
        public struct TPRMessage                //格式化的条码信息定义
        {
            /// <summary>
            /// ByValArray with SizeConst 60 embeds exactly 60 bytes inline; the managed array must
            /// have that length when marshalled, which is why callers allocate it at that size.
            /// </summary>
            [MarshalAs(UnmanagedType.ByValArray, SizeConst = 60)]   //条码字段对应的信息字符串
            public Byte[] PRMessage;
        }

        /// <summary>
        /// Each PLU record sent to the scale, in the order the native library expects. The Name and
        /// Code arrays are fixed at 60 and 10 bytes and are zero-filled past the text, and the
        /// single Byte fields take one byte each because of the packing.
        /// </summary>
        [StructLayout(LayoutKind.Sequential, Pack = 1)]
        public struct TPlu                              //存储的P，C单品的内容结构
        {
            //条码字段对应的条码信息字符串
            [MarshalAs(UnmanagedType.ByValArray, SizeConst = 60)]
            public Byte[] Name;
            //P，C单品名称
            [MarshalAs(UnmanagedType.ByValArray, SizeConst = 10)]
            public Byte[] Code;
            //P，C单品编号
            public Int32 LFCode;
            //秤条码(00-15内部条码,b3-b7随机码)
            public Int32 BarCode;
            //此价格有效（买家单价）
            public Int32 UnitPrice;
            //数量的单位（1－Kg,2－PCS,3－Ea,4－Lb,5－Loz,6－斗,7－Y,8－Q,9－
            //K,0－T,A－P）
            public Int32 WeightUnit;
            //部门编号
            public Int32 Deptment;
            //皮重
            public Int32 Tare;
            //保质期
            public Int32 ShlefTime;
            //重量标签：0为重量标签，非0 为计价标签
            public Int32 PackageType;
            //重量标签中，此字段表示 预包装标识：0为非预包装标签，不打印价格，打印重量；1表示预包装标签，只打印价格
            //计价标签中，此字段表示  定额标识：当计价标签为定额时，此字段为1；不是定额时，此字段为0；
            public Int32 PackageWeight;
            //加价码
            public Int32 Overprice;
            //计价标签中表示公差码-－带定量数值；或产地码 (条码打印SN标签时)
            //电子秤向下兼容  CV标签部分 (例如珠宝 A-z)
            //重量标签中表示公差码-－仅在定值时有效。
            public Int32 Tolerance;
            //打印信息1的标签编码
            public Byte Message1;
            //预留
            public Byte Reserved;
            //预留
            public Byte Reserved1;
            //打印信息2的标签编码
            public Byte Message2;
            //预留
            public Byte Reserved2;
            //标签用途，8种自定义标签格式
            public Byte MultiLabel;
            //每一类标签 所对应的打印折扣码，该码可作为特价商品 
            public Int32 Rebate;
            //帐户号
            public Int32 Account;
            //价格表示方式：0-单价, 1-金额(元), 2-金额(角), 3-金额(分) 
            public Int32 PriceUnit;
            //会员价格
            public Int32 MemPrice;
            //扣皮重,就是单价标签的预包装扣皮重，为1时有效，为0时无效。
            public Int32 ispackage;
            //重量标签的保存日期2013-05-30
            public DateTime packagedate;
        }
    }
}
