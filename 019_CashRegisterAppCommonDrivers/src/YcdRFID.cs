/*
 * Drives an RFID reader through PC_RFID2.DLL over a serial port, and stores and reads a numeric
 * value on tags. Init reopens the COM port and starts a low-priority background thread. Every 800
 * ms, that thread runs an inventory, reads each tag's value, and raises OnRFIDScanTab with the
 * results. SetData writes a value to a list of tags by UID. A single lock serialises Init, SetData
 * and each scan pass, so their native call sequences don't interleave. Values are stored as eight
 * bytes holding the decimal digits of the number in hex-pair form.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.Runtime.InteropServices;
using System.Text;
using System.Threading;
using CashRegisterApp.Common.LogManager;

namespace CashRegisterApp.Common.Drivers
{
    #region VB文件

    /// <summary>
    /// Passed by ref to the native calls. After a call, the code reads the reply from recvData, so
    /// it depends on the native side filling that array.
    /// </summary>
    public struct RFData
    {
        public IntPtr commHandle;
        public IntPtr xHandle;
        public string portName;
        public byte commFlag;
        public byte comAdd;
        public byte flagCmd;
        public byte noiseData;
        public byte bps;
        public byte status;
        public byte status1;
        public byte TagInfoLen;
        public byte TagType;
        public byte Version;
        public byte RecvByteLen;

        public ushort VID;
        public ushort PID;
        public ushort Port;

        public uint rtc;
        public uint crc_32;
        public uint Timer;
        public uint sendLen;
        public uint recvLen;

        public byte[] UID;
        public byte[] recvData;
        public byte[] sendData;
        public byte[] ip;
        public byte[] Mac;
        public byte[] slaveip;
        public byte[] slavemask;
        public byte[] slavegateway;
        public byte[] slavemac;
    }

    #endregion

    internal class YcdRFID
    {
        #region Windows Specific Declares
        // Sets the baud, word length, stop bits and parity for Com Port.
        [DllImport(@"toledo\PC_RFID2.DLL", CallingConvention = CallingConvention.StdCall)]
        public static extern bool PC_RFIDopenCOM(string comNum, uint baudRate = 38400, byte byteSize = 8, byte parityBit = 2, byte stopBit = 0);
        [DllImport(@"toledo\PC_RFID2.DLL", CallingConvention = CallingConvention.StdCall)]
        public static extern IntPtr PC_EnumCOM(); //枚举系统中所有串口,-1或者NULL表示无串口
        [DllImport(@"toledo\PC_RFID2.DLL", CallingConvention = CallingConvention.StdCall)]
        public static extern bool PC_RFIDopenUSB(UInt16 VID = 0XFFFE, UInt16 PID = 0X91);//使用USB通讯
        [DllImport(@"toledo\PC_RFID2.DLL", CallingConvention = CallingConvention.StdCall)]
        public static extern bool PC_NETInit();//使用网口通讯
        [DllImport(@"toledo\PC_RFID2.DLL", CallingConvention = CallingConvention.StdCall)]
        public static extern bool PC_NETExit();
        [DllImport(@"toledo\PC_RFID2.DLL", CallingConvention = CallingConvention.StdCall)]
        public static extern bool PC_SetNETIP(string IP);//设置IP
        [DllImport(@"toledo\PC_RFID2.DLL", CallingConvention = CallingConvention.StdCall)]
        public static extern byte PC_GetCommType();//获得当前通讯方式 0X01串口 0X02USB 0X03网口
        [DllImport(@"toledo\PC_RFID2.DLL", CallingConvention = CallingConvention.StdCall)]
        public static extern bool PC_RFIDclose();
        [DllImport(@"toledo\PC_RFID2.DLL", CallingConvention = CallingConvention.StdCall)]
        public static extern bool PC_OpenDevice(ref RFData rf);//打开设备
        [DllImport(@"toledo\PC_RFID2.DLL", CallingConvention = CallingConvention.StdCall)]
        public static extern bool PC_GetDeviceInfoVersion(ref RFData rf);//读取版本号
        [DllImport(@"toledo\PC_RFID2.DLL", CallingConvention = CallingConvention.StdCall)]
        public static extern bool PC_NoiseCheck(ref RFData rf, byte data);//噪声检测
        [DllImport(@"toledo\PC_RFID2.DLL", CallingConvention = CallingConvention.StdCall)]
        public static extern bool PC_Open_CloseRFPower(ref RFData rf, byte data);//开关射频
        [DllImport(@"toledo\PC_RFID2.DLL", CallingConvention = CallingConvention.StdCall)]
        public static extern bool PC_ReadCfgBlock(ref RFData rf, byte block);//读配置块
        [DllImport(@"toledo\PC_RFID2.DLL", CallingConvention = CallingConvention.StdCall)]
        public static extern bool PC_WriteCfgBlock(ref RFData rf, byte[] data, byte block);//写配置块
        [DllImport(@"toledo\PC_RFID2.DLL", CallingConvention = CallingConvention.StdCall)]
        public static extern bool PC_SaveCfgBlock(ref RFData rf, byte block);//保存配置块
        [DllImport(@"toledo\PC_RFID2.DLL", CallingConvention = CallingConvention.StdCall)]
        public static extern bool PC_HardwareControl(ref RFData rf, byte OpenType, byte HarType, byte Flag);//硬件控制
        [DllImport(@"toledo\PC_RFID2.DLL", CallingConvention = CallingConvention.StdCall)]
        public static extern bool PC_SetBuzzerState(ref RFData rf, byte state);//蜂鸣器控制
        [DllImport(@"toledo\PC_RFID2.DLL", CallingConvention = CallingConvention.StdCall)]
        public static extern bool PC_SetRelayState(ref RFData rf, byte state);//继电器控制
        [DllImport(@"toledo\PC_RFID2.DLL", CallingConvention = CallingConvention.StdCall)]
        public static extern bool PC_OpenAnt_One(ref RFData rf, byte Data);//天线设置
        [DllImport(@"toledo\PC_RFID2.DLL", CallingConvention = CallingConvention.StdCall)]
        public static extern bool PC_InventoryTag(ref RFData rf, byte data);//标签盘点
        [DllImport(@"toledo\PC_RFID2.DLL", CallingConvention = CallingConvention.StdCall)]
        public static extern bool PC_NetInventoryACK(ref RFData rf, UInt16 NumFlag);//网口应答有标签盘点，网口独有命令
        [DllImport(@"toledo\PC_RFID2.DLL", CallingConvention = CallingConvention.StdCall)]
        public static extern bool PC_GetOneTagInfo(ref RFData rf, byte[] UID, byte add);//获取标签锁定信息
        [DllImport(@"toledo\PC_RFID2.DLL", CallingConvention = CallingConvention.StdCall)]
        public static extern bool PC_ReadCardOneBlock(ref RFData rf, byte[] UID, byte add, byte block);//读数据块
        [DllImport(@"toledo\PC_RFID2.DLL", CallingConvention = CallingConvention.StdCall)]
        public static extern bool PC_ReadCardMultBlock(ref RFData rf, byte[] UID, byte add, byte block, byte blockNum);//读多个数据块
        [DllImport(@"toledo\PC_RFID2.DLL", CallingConvention = CallingConvention.StdCall)]
        public static extern bool PC_WriteCardOneBlock(ref RFData rf, byte[] UID, byte add, byte block, byte[] blockData);//写数据块
        [DllImport(@"toledo\PC_RFID2.DLL", CallingConvention = CallingConvention.StdCall)]
        public static extern bool PC_WriteCardMultBlock(ref RFData rf, byte[] UID, byte add, byte block, byte blockNum, byte[] blockData);//写多个数据块
        [DllImport(@"toledo\PC_RFID2.DLL", CallingConvention = CallingConvention.StdCall)]
        public static extern bool PC_WriteOneTagDSFID(ref RFData rf, byte[] UID, byte add, byte dsfid);//设置DSFID
        [DllImport(@"toledo\PC_RFID2.DLL", CallingConvention = CallingConvention.StdCall)]
        public static extern bool PC_WriteOneTagAFI(ref RFData rf, byte[] UID, byte add, byte afi);//设置AFI
        [DllImport(@"toledo\PC_RFID2.DLL", CallingConvention = CallingConvention.StdCall)]
        public static extern bool PC_EnableOneTagEAS(ref RFData rf, byte[] UID, byte add);//启用EASD
        [DllImport(@"toledo\PC_RFID2.DLL", CallingConvention = CallingConvention.StdCall)]
        public static extern bool PC_BanOneTagEAS(ref RFData rf, byte[] UID, byte add);//禁用EAS
        [DllImport(@"toledo\PC_RFID2.DLL", CallingConvention = CallingConvention.StdCall)]
        public static extern bool PC_CheckOneTagEAS(ref RFData rf, byte[] UID, byte add);//检查EAS
        [DllImport(@"toledo\PC_RFID2.DLL", CallingConvention = CallingConvention.StdCall)]
        public static extern bool PC_NetScanDeviceInfo(ref RFData rf);//网口设备广播使用
        [DllImport(@"toledo\PC_RFID2.DLL", CallingConvention = CallingConvention.StdCall)]
        public static extern bool PC_Write(byte[] data, ushort len);
        [DllImport(@"toledo\PC_RFID2.DLL", CallingConvention = CallingConvention.StdCall)]
        public static extern bool PC_Read(ref RFData rf);
        [DllImport(@"toledo\PC_RFID2.DLL", CallingConvention = CallingConvention.StdCall)]
        public static extern bool PC_ISO14443AInventoryTag(ref RFData rf);//NFC盘点建议ISO14443A标签
        [DllImport(@"toledo\PC_RFID2.DLL", CallingConvention = CallingConvention.StdCall)]
        public static extern bool PC_ISO14443AKeyAuthentication(ref RFData rf, byte[] uid, byte block, byte KeyType, byte[] key);//校验密钥
        [DllImport(@"toledo\PC_RFID2.DLL", CallingConvention = CallingConvention.StdCall)]
        public static extern bool PC_ISO14443AReadBlock(ref RFData rf, byte[] uid, byte block, byte Num, byte KeyType, byte[] key);//读数据块
        [DllImport(@"toledo\PC_RFID2.DLL", CallingConvention = CallingConvention.StdCall)]
        public static extern bool PC_ISO14443AWriteBlock(ref RFData rf, byte[] uid, byte block, byte Num, byte KeyType, byte[] key, byte[] data);//写数据块
        [DllImport(@"toledo\PC_RFID2.DLL", CallingConvention = CallingConvention.StdCall)]
        public static extern bool PC_ISO14443AFormatWriteBlock(ref RFData rf, byte[] uid, byte block, byte KeyType, byte key, byte[] data);//格式化写数据块
        [DllImport(@"toledo\PC_RFID2.DLL", CallingConvention = CallingConvention.StdCall)]
        public static extern bool PC_ISO14443ARechargeWriteBlock(ref RFData rf, byte[] uid, byte block, byte Cmd, byte KeyType, byte[] key, byte[] data);//钱包数据块
        [DllImport(@"toledo\PC_RFID2.DLL", CallingConvention = CallingConvention.StdCall)]
        public static extern bool PC_ISO14443ABackWriteBlock(ref RFData rf, byte[] uid, byte block, byte TAddr, byte KeyType, byte[] key);//如果块复制
        [DllImport(@"toledo\PC_RFID2.DLL", CallingConvention = CallingConvention.StdCall)]
        public static extern bool PC_DoorTakeRecords(ref RFData rf, UInt16 NumFlag, byte Flagy);//不开放
        [DllImport(@"toledo\PC_RFID2.DLL", CallingConvention = CallingConvention.StdCall)]
        public static extern bool PC_GetInOutInfo(ref RFData rf);//不开放
        [DllImport(@"toledo\PC_RFID2.DLL", CallingConvention = CallingConvention.StdCall)]
        public static extern bool PC_ClearInOutInfo(ref RFData rf, byte data);//不开放
        [DllImport(@"toledo\PC_RFID2.DLL", CallingConvention = CallingConvention.StdCall)]
        public static extern bool PC_InOutExchange(ref RFData rf);//不开放
        [DllImport(@"toledo\PC_RFID2.DLL", CallingConvention = CallingConvention.StdCall)]
        public static extern bool PC_SetSysTimer(ref RFData rf, byte[] data);//不开放
        [DllImport(@"toledo\PC_RFID2.DLL", CallingConvention = CallingConvention.StdCall)]
        public static extern bool PC_GetSysTimer(ref RFData rf);//不开放
        [DllImport(@"toledo\PC_RFID2.DLL", CallingConvention = CallingConvention.StdCall)]
        public static extern bool PC_ClearAllRecordData(ref RFData rf);//不开放
        [DllImport(@"toledo\PC_RFID2.DLL", CallingConvention = CallingConvention.StdCall)]
        public static extern bool PC_AllDoorAlarm(ref RFData rf, byte data);//不开放
        #endregion

        /// <summary>
        /// Held across Init, SetData and each scan pass, because all of them drive the one native
        /// connection. Close does not take it.
        /// </summary>
        static object _locker = new object();

        /// <summary>
        /// Created at most once. Later Init calls reuse the running thread, and the thread is never
        /// stopped.
        /// </summary>
        private static Thread ThreadRFIDScanTab = null;

        public delegate void RFIDScanTabHandler(string message);

        /// <summary>
        /// Raised from the background scan thread, not the caller's thread. It fires on every pass,
        /// with an empty string when nothing was found or the device would not open.
        /// </summary>
        public static event RFIDScanTabHandler OnRFIDScanTab;

        /// <summary>
        /// Any earlier connection is closed first, so calling Init again with another port switches
        /// readers. The scan thread starts only when PC_OpenDevice succeeds.
        /// </summary>
        public static bool Init(string portName)
        {
            try
            {
                lock (_locker)
                {
                    PC_RFIDclose();
                    if (!PC_RFIDopenCOM(portName, 38400))
                    {
                        return false;
                    }

                    bool retcode;

                    var rf = new RFData();
                    retcode = PC_OpenDevice(ref rf);
                    if (retcode)
                    {
                        StartRFIDScanTab();
                    }
                    return retcode;
                }
            }
            catch (Exception ex)
            {
                Log.Write(LogType.Error, "YcdRFID_Init", ex.Message);
                return false;
            }
        }

        /// <summary>
        /// Returns true if at least one UID accepted the write; an empty list returns false. Each
        /// UID is tried even after an earlier one fails.
        /// </summary>
        public static bool SetData(List<string> uids, long value)
        {
            lock (_locker)
            {
            RFData rf = new RFData();

            if (!PC_OpenDevice(ref rf))
                return false;

            // For example, value 1234 becomes bytes 00 00 00 00 00 00 12 34, which fill the two
            // blocks starting at block 0.
            var mdata = LongToByte8(value);
            var result = false;
            for (var i = 0; i < uids.Count; i++)
            {
                // UID hex text is reversed into the byte order the reader uses, matching the
                // reversal when scanned UIDs are turned into text.
                var muid = hexStringToBytes(uids[i], true);
                if (PC_WriteCardMultBlock(ref rf, muid, 1, 0, 2, mdata))
                {
                    log_sendrecvData(rf);
                    // Byte 5 of the reply being zero is treated as a successful write.
                    if (rf.recvData[5] == 0)
                    {
                        result = true;
                    }
                }
            }
            return result;
            }
        }

        /// <summary>
        /// Runs without the lock, so it can close the port during a scan pass.
        /// </summary>
        public static void Close()
        {
            PC_RFIDclose();
        }

        public static void StartRFIDScanTab()
        {
            // The null check is outside any lock. Init calls this method while holding _locker,
            // which keeps those calls from racing.
            if (ThreadRFIDScanTab == null)
            {
                ThreadRFIDScanTab = new Thread(new ThreadStart(ThreadRFIDScanTabHandler));
                ThreadRFIDScanTab.IsBackground = true;
                ThreadRFIDScanTab.Priority = ThreadPriority.Lowest;
                ThreadRFIDScanTab.Start();
            }
        }

        /// <summary>
        /// Runs forever on a background thread and swallows every exception, so a failing reader
        /// just yields empty messages. The event is raised outside the lock, so slow handlers do
        /// not block SetData.
        /// </summary>
        private static void ThreadRFIDScanTabHandler()
        {
            Log.Write(LogType.Info, "ThreadRFIDScanTabHandler", "开启RFID盘点线程");
            var rf = new RFData();
            while (true)
            {
                try
                {
                    var message = "";
                    lock (_locker)
                    {
                        if (PC_OpenDevice(ref rf))
                        {
                            List<TagInfo> tagInfos = new List<TagInfo>();
                            if (ScanTab(tagInfos))
                            {
                                for (int i = 0; i < tagInfos.Count; i++)
                                {
                                    // Message format is "UIDHEX|value" joined by commas, for
                                    // example "E0040100AABBCCDD|1234,E004...|0". A tag whose value
                                    // cannot be read reports 0.
                                    message += $"{bytesToHexString(tagInfos[i].UID, true)}|{ReadData(tagInfos[i].UID)}";
                                    if (i < tagInfos.Count - 1)
                                    {
                                        message += ",";
                                    }
                                }
                            }
                        }
                    }

                    OnRFIDScanTab?.Invoke(message);
                }
                catch
                {
                }

                // Fixed pause between passes. The lock is free here, so Init and SetData get their
                // turn.
                Thread.Sleep(800);
            }
        }

        /// <summary>
        /// Fills tab_list from one inventory. It returns false only when the inventory command
        /// itself fails; success with no tags gives true and an empty list.
        /// </summary>
        private static bool ScanTab(List<TagInfo> tab_list)
        {
            tab_list.Clear();
            RFData rf = new RFData();
            byte data = 0;
            if (PC_InventoryTag(ref rf, data))
            {
                log_sendData(rf);
                // Each reply frame holds one tag. Reading continues while byte 1 of the reply is
                // above 7, and stops at a shorter frame or when PC_Read fails.
                while (rf.recvData[1] > 7)
                {
                    log_recvData(rf);

                    TagInfo tagData = new TagInfo();
                    tagData.DSFID = rf.recvData[6];
                    // Only frames where byte 1 equals 17 carry an antenna number at byte 15; all
                    // other frames get antenna 1.
                    if ((rf.recvData[1] == 17))
                    {
                        tagData.Ant = rf.recvData[15];
                    }
                    else
                    {
                        tagData.Ant = 1;
                    }

                    // The UID is bytes 7 to 14 of the frame.
                    for (int i = 0; i < 8; i++)
                    {
                        tagData.UID[i] = rf.recvData[i + 7];
                    }

                    tab_list.Add(tagData);

                    if (PC_Read(ref rf) == false)
                    {
                        break;
                    }
                }

                log_recvData(rf);
            }
            else
            {
                // The caller then leaves the message empty for this pass.
                return false;
            }
            return true;
        }

        /// <summary>
        /// Returns 0 on any failure, which looks the same as a tag that stores 0.
        /// </summary>
        private static long ReadData(byte[] UID)
        {
            var rf = new RFData();
            if (PC_ReadCardMultBlock(ref rf, UID, 1, 0, 2))
            {
                log_sendrecvData(rf);
                if (rf.recvData[5] == 0)
                {
                    byte[] mdata = new byte[8];
                    for (var i = 0; i < 4; i++)
                    {
                        // The two four-byte groups are taken from reply offsets 17 to 20 and 22 to
                        // 25 (17 + 4 + 1), skipping the byte between them.
                        mdata[i] = rf.recvData[i + 17];
                        mdata[i + 4] = rf.recvData[i + 17 + Convert.ToInt32(4) + 1];
                    }

                    RFData rfxx = new RFData();
                    // A further frame must also be read before the value is accepted; if that read
                    // fails, the method returns 0.
                    if (PC_Read(ref rfxx))
                    {
                        log_recvData(rfxx);
                        return Byte8ToLong(mdata);
                    }
                }
            }
            return 0;
        }

        private static long Byte8ToLong(byte[] instance)
        {
            try
            {
                // The bytes are formatted as hex text and parsed as a decimal number, the inverse
                // of LongToByte8. Bytes 00..00 12 34 give "0000000000001234", which gives 1234. A
                // byte above 9 in either nibble makes the parse fail, and the method returns 0.
                return long.Parse(bytesToHexString(instance));
            }
            catch
            {
                return 0;
            }
        }

        private static byte[] LongToByte8(long value)
        {
            // The decimal digits are padded to 16 characters, so each byte holds two of them.
            // Values over 16 digits produce more than eight bytes.
            var number = value.ToString().PadLeft(16, '0');
            return hexStringToBytes(number);
        }

        private static byte[] hexStringToBytes(string mHex, bool reverse = false)
        {
            mHex = mHex.Replace(" ", "");

            // Empty or all-space input returns null rather than an empty array.
            if (mHex.Length <= 0) return null;

            byte[] vBytes = new byte[mHex.Length / 2];

            // Each pair of characters becomes one byte, and a pair that is not valid hex becomes 0
            // instead of failing. For example, "12 3G" gives 12 00.
            for (int i = 0; i < mHex.Length; i += 2)
                if (!byte.TryParse(mHex.Substring(i, 2),
              System.Globalization.NumberStyles.HexNumber, null, out vBytes[i / 2]))
                    vBytes[i / 2] = 0;

            // Reversal makes the UID text and the reader's byte order line up. A value from
            // LongToByte8 is converted without it.
            if (reverse)
                return vBytes.Reverse().ToArray();
            else
                return vBytes;
        }

        /// <summary>
        /// Produces uppercase hex with two digits per byte and no separators. With reverse set, the
        /// byte order is flipped first, so a UID comes out in the order given to hexStringToBytes.
        /// </summary>
        private static string bytesToHexString(byte[] bArray, bool reverse = false)
        {
            if (reverse)
                bArray = bArray.Reverse().ToArray();

            StringBuilder sb = new StringBuilder();
            for (int i = 1; i <= bArray.Length; i++)
            {
                string sTemp;
                sTemp = string.Format("{0:X2}", bArray[i - 1]);
                sb.Append(sTemp);
            }

            return sb.ToString();
        }

        /// <summary>
        /// Empty, so every log_* call has no effect.
        /// </summary>
        private static void log_sendData(RFData rf)
        {
        }

        private static void log_recvData(RFData rf)
        {
        }

        private static void log_sendrecvData(RFData rf)
        {
            log_sendData(rf);
            log_recvData(rf);
        }
    }
}
