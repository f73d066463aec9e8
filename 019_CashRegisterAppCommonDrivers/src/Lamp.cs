/*
 * Switches table lamps on and off for several lamp controller vendors, reached over one shared
 * serial port or, for evmemex4g and zhineng, through Evmemex4GLampHelper. InitLamp must run first:
 * it picks the vendor, sets up the port and loads the saved youze channel list. LampChange filters
 * each request against the last recorded state per channel and either sends at once through
 * LampExec or schedules a delayed close. A background thread then sends those closes through
 * LampDelayCloseExec. LampBlink toggles a channel on a pool thread, and LampClose clears the
 * vendor so that every later command returns early. All port use and the state map are serialised
 * by _portLocker, and the delayed-close table by _locker.
 */
using CashRegisterApp.Common.Drivers.灯光控制;
using CashRegisterApp.Common.Entity.Device;
using CashRegisterApp.Common.LogManager;
using System;
using System.Collections.Generic;
using System.IO.Ports;
using System.Linq;
using System.Text;
using System.Threading;

namespace CashRegisterApp.Common.Drivers
{
    public class Lamp
    {
        /// <summary>
        /// One SerialPort object is shared by all the serial vendors. InitLamp reconfigures this
        /// same object in place each time rather than creating a new one.
        /// </summary>
        public static SerialPort serialPort = new SerialPort();
        /// <summary>
        /// Holds the selected vendor key. While it is empty, LampChange, LampBlink and
        /// LampDelayCloseExec return at once. InitLamp sets it before the port is opened, so it
        /// keeps the new value even when opening fails.
        /// </summary>
        static string _vendor = string.Empty;
        /// <summary>
        /// Guards lampCloseLst. InitLamp takes it before _portLocker, and that is the only place
        /// where the two locks are nested.
        /// </summary>
        private static object _locker = new object();

        /// <summary>
        /// Held while the port is set up, opened, written or closed, and around every use of
        /// keyValues.
        /// </summary>
        private static readonly object _portLocker = new object();
        /// <summary>
        /// 所选灯光（evmemex4g）与桌台灯配置，InitLamp设置
        /// </summary>
        private static string selectedLampName = string.Empty;
        /// <summary>
        /// Only the reference is stored, not a copy. Zhineng commands find their entry here by
        /// lineValue, and the whole list is passed to Evmemex4GLampHelper.
        /// </summary>
        private static List<TableLampInfo> tableLampConfig = new List<TableLampInfo>();

        #region 初始化、控制、关闭
        /// <summary>
        /// The persisted youze channels and LampChannelDat are loaded before any lock is taken, and
        /// only then is the port set up. The method returns false only when opening the port
        /// throws. Unknown vendors, evmemex4g and zhineng all return true without the port being
        /// opened.
        /// </summary>
        public static bool InitLamp(string vendor, string portName, string lampName, List<TableLampInfo> tableLampCfg)
        {
            tableLampConfig = tableLampCfg;
            Log.Write(LogType.灯光控制, "设置灯光控制器型号与端口", string.Format("vendor={0} portName={1}", vendor, portName));
            ReadLampOpenedChannels();
            LampChannelDat.InitLampChannels();
            lock (_locker)
            lock (_portLocker)
            {
                _vendor = vendor;
                // The seven serial vendors all use 9600 baud, 8 data bits and one stop bit. Only
                // weihong uses even parity; the others use none.
                switch (vendor)
                {
                    case "huaju":
                        {
                            // SerialPort will not accept a new PortName while it is open, so an
                            // earlier session is closed before the settings change.
                            if (serialPort.IsOpen)
                            {
                                serialPort.Close();
                            }
                            serialPort.PortName = portName;
                            serialPort.BaudRate = 9600;
                            serialPort.DataBits = 8;
                            serialPort.StopBits = StopBits.One;
                            serialPort.Parity = Parity.None;
                            // If Open throws because the port is missing or in use, the failure is
                            // logged and false is returned. LampExec will still try to open the
                            // port again on every command.
                            try
                            {
                                if (!serialPort.IsOpen)
                                {
                                    serialPort.Open();
                                }
                            }
                            catch
                            {
                                Log.Write(LogType.灯光控制, "设置灯光控制器型号与端口", "失败");
                                return false;
                            }
                        }
                        break;
                    case "youze":
                        {
                            if (serialPort.IsOpen)
                            {
                                serialPort.Close();
                            }
                            serialPort.PortName = portName;
                            serialPort.BaudRate = 9600;
                            serialPort.DataBits = 8;
                            serialPort.StopBits = StopBits.One;
                            serialPort.Parity = Parity.None;
                            try
                            {
                                if (!serialPort.IsOpen)
                                {
                                    serialPort.Open();
                                }
                            }
                            catch
                            {
                                Log.Write(LogType.灯光控制, "设置灯光控制器型号与端口", "失败");
                                return false;
                            }
                        }
                        break;
                    case "hailang":
                        {
                            if (serialPort.IsOpen)
                            {
                                serialPort.Close();
                            }
                            serialPort.PortName = portName;
                            serialPort.BaudRate = 9600;
                            serialPort.DataBits = 8;
                            serialPort.StopBits = StopBits.One;
                            serialPort.Parity = Parity.None;
                            try
                            {
                                if (!serialPort.IsOpen)
                                {
                                    serialPort.Open();
                                }
                            }
                            catch
                            {
                                Log.Write(LogType.灯光控制, "设置灯光控制器型号与端口", "失败");
                                return false;
                            }
                        }
                        break;
                    case "weihong":
                        {
                            if (serialPort.IsOpen)
                            {
                                serialPort.Close();
                            }
                            serialPort.PortName = portName;
                            serialPort.BaudRate = 9600;
                            serialPort.DataBits = 8;
                            serialPort.StopBits = StopBits.One;
                            serialPort.Parity = Parity.Even;
                            try
                            {
                                if (!serialPort.IsOpen)
                                {
                                    serialPort.Open();
                                }
                            }
                            catch
                            {
                                Log.Write(LogType.灯光控制, "设置灯光控制器型号与端口", "失败");
                                return false;
                            }
                        }
                        break;
                    case "qingcui":
                        {
                            if (serialPort.IsOpen)
                            {
                                serialPort.Close();
                            }
                            serialPort.PortName = portName;
                            serialPort.BaudRate = 9600;
                            serialPort.DataBits = 8;
                            serialPort.StopBits = StopBits.One;
                            serialPort.Parity = Parity.None;
                            try
                            {
                                if (!serialPort.IsOpen)
                                {
                                    serialPort.Open();
                                }
                            }
                            catch
                            {
                                Log.Write(LogType.灯光控制, "设置灯光控制器型号与端口", "失败");
                                return false;
                            }
                        }
                        break;
                    case "wljdq":
                        {
                            if (serialPort.IsOpen)
                            {
                                serialPort.Close();
                            }
                            serialPort.PortName = portName;
                            serialPort.BaudRate = 9600;
                            serialPort.DataBits = 8;
                            serialPort.StopBits = StopBits.One;
                            serialPort.Parity = Parity.None;
                            try
                            {
                                if (!serialPort.IsOpen)
                                {
                                    serialPort.Open();
                                }
                            }
                            catch
                            {
                                Log.Write(LogType.灯光控制, "设置灯光控制器型号与端口", "失败");
                                return false;
                            }
                        }
                        break;
                    case "xianke":
                        {
                            if (serialPort.IsOpen)
                            {
                                serialPort.Close();
                            }
                            serialPort.PortName = portName;
                            serialPort.BaudRate = 9600;
                            serialPort.DataBits = 8;
                            serialPort.StopBits = StopBits.One;
                            serialPort.Parity = Parity.None;
                            try
                            {
                                if (!serialPort.IsOpen)
                                {
                                    serialPort.Open();
                                }
                            }
                            catch
                            {
                                Log.Write(LogType.灯光控制, "设置灯光控制器型号与端口", "失败");
                                return false;
                            }
                        }
                        break;
                    case "evmemex4g":
                        // This vendor never touches the serial port. It only keeps the lamp name
                        // for later Evmemex4GLampHelper calls, and a port left open by an earlier
                        // serial vendor stays open.
                        selectedLampName = lampName;
                        break;
                    case "zhineng":
                        break;
                    // An unknown vendor key is still stored and reported as success. LampExec then
                    // tries to open the port for it, matches no case and sends nothing.
                    default:
                        break;
                }
            }
            Log.Write(LogType.灯光控制, "设置灯光控制器型号与端口", "成功");
            return true;
        }

        /// <summary>
        /// 灯光控制
        /// </summary>
        /// <param name="channel">通道号</param>
        /// <param name="openState">开关</param>
        /// <param name="all">是否全部</param>
        /// <param name="lampDelayTm">延迟时间</param>
        /// <param name="voice">语音（zhineng）</param>
        public static void LampChange(int channel, int openState, bool all, string lampDelayTm, string voice)
        {
            // Nothing is sent before InitLamp has run or after LampClose has run.
            if (string.IsNullOrEmpty(_vendor))
            {
                return;
            }
            Log.Write(LogType.灯光控制, "灯光控制", string.Format("通道{0}[{1}]，准备执行控制！延迟时间[{2}]", channel, openState, lampDelayTm));
            // A single-channel request that matches the recorded state is dropped. A channel that
            // has never been recorded always passes this check. Commands with all set bypass it.
            if (!all && CheckLastState(channel, openState))
            {
                return;
            }
            // A delayed close records 0 at once, so a repeated close is dropped and LampBlink
            // treats the lamp as off. The off frame is sent later by ThreadDelayCloseHandler; with
            // "30", that happens about 30 to 31 s from now.
            if (!all && openState == 0 && !string.IsNullOrEmpty(lampDelayTm))
            {
                SaveLampCloseDelayTm(channel, lampDelayTm);
                SaveLastState(channel, openState);
                return;
            }
            // An all command cancels every pending delayed close, so no later timer switches off a
            // lamp that this command has just set.
            if (all)
            {
                ClearLampCloseDelayTm();
            }
            // Reopening a channel cancels its pending close. Without this, the timer would switch
            // it off again shortly afterwards.
            if (!all && openState == 1)
            {
                RemoveLampCloseDelayTm(channel);
            }
            LampExec(channel, openState, all, voice);
        }

        /// <summary>
        /// Sends the current vendor's frame while holding _portLocker and records the result. An
        /// all command clears the whole state map, and a single command saves its channel. Every
        /// exception is swallowed. For the serial vendors the state is saved after Write, so a
        /// failed write leaves the recorded state unchanged and the caller is never told.
        /// </summary>
        private static void LampExec(int channel, int openState, bool all, string voice)
        {
            lock (_portLocker)
            try
            {
                // Several branches close the port after writing, so it is reopened here on each
                // call; the network vendors (evmemex4g, zhineng) do not use it.
                if (_vendor != "evmemex4g" && _vendor != "zhineng" && !serialPort.IsOpen)
                {
                    serialPort.Open();
                }
                byte[] sendBytes = null;
                switch (_vendor)
                {
                    case "huaju":
                        {
                            // Huaju frames are ASCII text, so the log shows them as text. The port
                            // is closed 100 ms after the write and reopened by the next call.
                            sendBytes = SendBytesLampOpen_Huaju(channel, openState, all);
                            serialPort.Write(sendBytes, 0, sendBytes.Length);
                            if (all)
                            {
                                ClearLastState();
                            }
                            if (!all)
                            {
                                SaveLastState(channel, openState);
                            }
                            Log.Write(LogType.灯光控制, "灯光控制", string.Format("指令内容[{0}]", Encoding.ASCII.GetString(sendBytes)));
                            Thread.Sleep(100);
                            serialPort.Close();
                        }
                        break;
                    case "youze":
                        {
                            // Youze sends one frame for each affected 16-channel group, with 500
                            // ms between frames. The port is left open afterwards.
                            List<byte[]> ls = SendBytesLampOpen_Youze(channel, openState, all);
                            for (int i = 0; i < ls.Count; i++)
                            {
                                serialPort.Write(ls[i], 0, ls[i].Length);
                                Log.Write(LogType.灯光控制, "灯光控制", string.Format("指令内容[{0}]", byteToHexStr(ls[i])));
                                Thread.Sleep(500);
                            }
                            if (all)
                            {
                                ClearLastState();
                            }
                            if (!all)
                            {
                                SaveLastState(channel, openState);
                            }
                        }
                        break;
                    case "hailang":
                        {
                            // Hailang closes the port straight after the write, with no pause.
                            sendBytes = SendBytesLampOpen_Hailang(channel, openState, all);
                            serialPort.Write(sendBytes, 0, sendBytes.Length);
                            if (all)
                            {
                                ClearLastState();
                            }
                            if (!all)
                            {
                                SaveLastState(channel, openState);
                            }
                            Log.Write(LogType.灯光控制, "灯光控制", string.Format("指令内容[{0}]", byteToHexStr(sendBytes)));
                            serialPort.Close();
                        }
                        break;
                    case "weihong":
                        {
                            // Channel 99 is treated as every channel from 1 to 64, each sent as
                            // its own frame 10 ms apart. This loop neither records state nor logs,
                            // and it also runs when all is set, so the state map is not cleared in
                            // that case. The port stays open.
                            if (channel == 99)
                            {
                                for (int i = 1; i <= 64; i++)
                                {
                                    sendBytes = SendBytesLampOpen_Weihong(i, openState, false);
                                    serialPort.Write(sendBytes, 0, sendBytes.Length);
                                    Thread.Sleep(10);
                                }
                            }
                            else
                            {
                                sendBytes = SendBytesLampOpen_Weihong(channel, openState, all);
                                serialPort.Write(sendBytes, 0, sendBytes.Length);
                                if (all)
                                {
                                    ClearLastState();
                                }
                                if (!all)
                                {
                                    SaveLastState(channel, openState);
                                }
                                Log.Write(LogType.灯光控制, "灯光控制", string.Format("指令内容[{0}]", byteToHexStr(sendBytes)));
                                // The frame is written once, the port is closed and reopened 5 ms
                                // later, and the same frame is written again. The log shows it
                                // only once, and the port stays open.
                                serialPort.Close();
                                Thread.Sleep(5);
                                serialPort.Open();
                                serialPort.Write(sendBytes, 0, sendBytes.Length);
                            }
                        }
                        break;
                    case "qingcui":
                        {
                            // Qingcui frames are logged as ASCII text, and the port is not closed
                            // afterwards.
                            sendBytes = SendBytesLampOpen_Qingcui(channel, openState, all);
                            serialPort.Write(sendBytes, 0, sendBytes.Length);
                            if (all)
                            {
                                ClearLastState();
                            }
                            if (!all)
                            {
                                SaveLastState(channel, openState);
                            }
                            Log.Write(LogType.灯光控制, "灯光控制", string.Format("指令内容[{0}]", Encoding.ASCII.GetString(sendBytes)));
                        }
                        break;
                    case "wljdq":
                        {
                            if (channel == 99)
                            {
                                for (int i = 1; i <= 64; i++)
                                {
                                    // This branch follows the same pattern as weihong: channel 99
                                    // loops over channels 1 to 64, and a single channel is sent
                                    // twice with a close and reopen in between.
                                    sendBytes = SendBytesLampOpen_WangLuoJiDianQi(i, openState, false);
                                    serialPort.Write(sendBytes, 0, sendBytes.Length);
                                    Thread.Sleep(10);
                                }
                            }
                            else
                            {
                                sendBytes = SendBytesLampOpen_WangLuoJiDianQi(channel, openState, all);
                                serialPort.Write(sendBytes, 0, sendBytes.Length);
                                if (all)
                                {
                                    ClearLastState();
                                }
                                if (!all)
                                {
                                    SaveLastState(channel, openState);
                                }
                                Log.Write(LogType.灯光控制, "灯光控制", string.Format("指令内容[{0}]", byteToHexStr(sendBytes)));
                                serialPort.Close();
                                Thread.Sleep(5);
                                serialPort.Open();
                                serialPort.Write(sendBytes, 0, sendBytes.Length);
                            }
                        }
                        break;
                    case "xianke":
                        {
                            // This branch has the same channel 99 loop. A single xianke frame is
                            // written only once, and the port is then closed.
                            if (channel == 99)
                            {
                                for (int i = 1; i <= 64; i++)
                                {
                                    sendBytes = SendBytesLampOpen_Xianke(i, openState, false);
                                    serialPort.Write(sendBytes, 0, sendBytes.Length);
                                    Thread.Sleep(10);
                                }
                            }
                            else
                            {
                                sendBytes = SendBytesLampOpen_Xianke(channel, openState, all);
                                serialPort.Write(sendBytes, 0, sendBytes.Length);
                                if (all)
                                {
                                    ClearLastState();
                                }
                                if (!all)
                                {
                                    SaveLastState(channel, openState);
                                }
                                Log.Write(LogType.灯光控制, "灯光控制", string.Format("指令内容[{0}]", byteToHexStr(sendBytes)));
                                serialPort.Close();
                            }
                        }
                        break;
                    case "evmemex4g":
                        {
                            // Here the state is recorded before the helper call, so it changes
                            // even if the helper throws. The exception is then swallowed by the
                            // catch below.
                            if (all)
                            {
                                ClearLastState();
                            }
                            if (!all)
                            {
                                SaveLastState(channel, openState);
                            }
                            Evmemex4GLampHelper.SetLampStatus(channel, openState, all, selectedLampName, tableLampConfig);
                            Log.Write(LogType.灯光控制, "灯光控制", "openState" + openState);
                        }
                        break;
                    case "zhineng":
                        {
                            // The entry is matched on the channel's decimal text, so channel 7
                            // matches "7" but not "07". The first match wins. When there is no
                            // match, the failure is logged and no state is recorded, so the same
                            // request is not suppressed next time.
                            TableLampInfo table = tableLampConfig.FirstOrDefault(x => x.lineValue == channel.ToString());
                            if (table == null)
                            {
                                Log.Write(LogType.灯光控制, "灯光控制", "未找到对应的智能灯配置，lineValue=" + channel);
                                break;
                            }
                            if (all)
                            {
                                ClearLastState();
                            }
                            if (!all)
                            {
                                SaveLastState(channel, openState);
                            }
                            Evmemex4GLampHelper.SetLampStatus(openState, all, table.deviceName, voice, tableLampConfig);
                            Log.Write(LogType.灯光控制, "灯光控制", "openState" + openState);
                        }
                        break;
                    default:
                        break;
                }
            }
            catch
            {
            }
        }

        /// <summary>
        /// Builds an 8-byte frame: 11 05 00, then channel minus 1, then FF for on or 00 for off,
        /// then 00, then two CRC bytes. For example, channel 1 on gives 11 05 00 00 FF 00 followed
        /// by its CRC. Only the low byte of channel minus 1 is kept.
        /// </summary>
        private static byte[] SendBytesLampOpen_WangLuoJiDianQi(int channel, int openState, bool all)
        {
            byte[] bytes = new byte[8];
            bytes[0] = Convert.ToByte("11", 16);
            bytes[1] = Convert.ToByte("05", 16);
            bytes[2] = Convert.ToByte("00", 16);
            bytes[3] = (byte)(channel - 1);
            if (openState == 1)
            {
                bytes[4] = Convert.ToByte("FF", 16);
            }
            else
            {
                bytes[4] = Convert.ToByte("00", 16);
            }
            bytes[5] = Convert.ToByte("00", 16);
            // The CRC covers the first six bytes and is stored low byte first.
            byte[] tmp = GetCRC16(bytes, bytes.Length - 2);
            bytes[6] = tmp[0];
            bytes[7] = tmp[1];
            return bytes;
        }
        /// <summary>        
        /// 计算16bit CRC        
        /// </summary>        
        /// <param name="bs">数据</param>        
        /// <param name="v">数据长度</param>        
        /// <returns>校验码</returns>        
        static byte[] GetCRC16(byte[] bs, int v)
        {
            // This is the reflected CRC-16 used by Modbus: it starts at 0xFFFF and uses the
            // polynomial 0xA001. Only the first two of the eight returned bytes are set.
            byte[] ret = new byte[8];
            int CRC = 0xffff;
            for (int i = 0; i < v; i++)
            {
                CRC ^= (int)(bs[i]);
                for (int j = 0; j < 8; j++)
                {
                    int TT;
                    // For each bit, the register shifts right by one, and the polynomial is XORed
                    // in when the bit shifted out was 1.
                    TT = CRC & 1;
                    CRC = CRC >> 1;
                    CRC = CRC & 0x7fff;
                    if (TT == 1)
                    {
                        CRC = CRC ^ 0xa001;
                    }
                    CRC = CRC & 0xffff;
                }
            }
            // The low byte of the CRC comes first, then the high byte.
            ret[0] = (byte)(CRC & 0xff);
            ret[1] = (byte)(CRC >> 8);
            return ret;
        }

        /// <summary>
        /// Sends an off frame for one channel without touching keyValues. A delayed close already
        /// recorded 0 in LampChange, and LampBlink needs the recorded 1 to stay in place while it
        /// toggles. This method returns once LampClose has cleared _vendor, so timers that fire
        /// after closing do nothing.
        /// </summary>
        private static void LampDelayCloseExec(int channel)
        {
            if (string.IsNullOrEmpty(_vendor))
            {
                return;
            }
            lock (_portLocker)
            try
            {
                if (_vendor != "evmemex4g" && _vendor != "zhineng" && !serialPort.IsOpen)
                {
                    serialPort.Open();
                }
                byte[] sendBytes = null;
                switch (_vendor)
                {
                    case "huaju":
                        {
                            sendBytes = SendBytesLampOpen_Huaju(channel, 0, false);
                            serialPort.Write(sendBytes, 0, sendBytes.Length);
                            Log.Write(LogType.灯光控制, "灯光控制", string.Format("指令内容[{0}]", Encoding.ASCII.GetString(sendBytes)));
                            Thread.Sleep(100);
                            serialPort.Close();
                        }
                        break;
                    case "hailang":
                        {
                            sendBytes = SendBytesLampOpen_Hailang(channel, 0, false);
                            serialPort.Write(sendBytes, 0, sendBytes.Length);
                            Log.Write(LogType.灯光控制, "灯光控制", string.Format("指令内容[{0}]", byteToHexStr(sendBytes)));
                            serialPort.Close();
                        }
                        break;
                    case "weihong":
                        {
                            if (channel == 99)
                            {
                                for (int i = 1; i <= 64; i++)
                                {
                                    sendBytes = SendBytesLampOpen_Weihong(i, 0, false);
                                    serialPort.Write(sendBytes, 0, sendBytes.Length);
                                    Thread.Sleep(10);
                                }
                            }
                            else
                            {
                                sendBytes = SendBytesLampOpen_Weihong(channel, 0, false);
                                serialPort.Write(sendBytes, 0, sendBytes.Length);
                                Log.Write(LogType.灯光控制, "灯光控制", string.Format("指令内容[{0}]", byteToHexStr(sendBytes)));
                                serialPort.Close();
                                Thread.Sleep(5);
                                serialPort.Open();
                                serialPort.Write(sendBytes, 0, sendBytes.Length);
                            }
                        }
                        break;
                    case "youze":
                        {
                            // Youze off frames are sent back to back with no pause between them.
                            // Building them still updates OpenEdChannels and lamp.dat.
                            List<byte[]> ls = SendBytesLampOpen_Youze(channel, 0, false);
                            for (int i = 0; i < ls.Count; i++)
                            {
                                serialPort.Write(ls[i], 0, ls[i].Length);
                                Log.Write(LogType.灯光控制, "灯光控制", string.Format("指令内容[{0}]", byteToHexStr(ls[i])));
                            }
                        }
                        break;
                    case "qingcui":
                        {
                            sendBytes = SendBytesLampOpen_Qingcui(channel, 0, false);
                            serialPort.Write(sendBytes, 0, sendBytes.Length);
                            Log.Write(LogType.灯光控制, "灯光控制", string.Format("指令内容[{0}]", Encoding.ASCII.GetString(sendBytes)));
                        }
                        break;
                    case "wljdq":
                        {
                            if (channel == 99)
                            {
                                for (int i = 1; i <= 64; i++)
                                {
                                    sendBytes = SendBytesLampOpen_WangLuoJiDianQi(i, 0, false);
                                    serialPort.Write(sendBytes, 0, sendBytes.Length);
                                    Thread.Sleep(10);
                                }
                            }
                            else
                            {
                                sendBytes = SendBytesLampOpen_WangLuoJiDianQi(channel, 0, false);
                                serialPort.Write(sendBytes, 0, sendBytes.Length);
                                Log.Write(LogType.灯光控制, "灯光控制", string.Format("指令内容[{0}]", byteToHexStr(sendBytes)));
                                serialPort.Close();
                                Thread.Sleep(5);
                                serialPort.Open();
                                serialPort.Write(sendBytes, 0, sendBytes.Length);
                            }
                        }
                        break;
                    case "xianke":
                        {
                            if (channel == 99)
                            {
                                for (int i = 1; i <= 64; i++)
                                {
                                    sendBytes = SendBytesLampOpen_Xianke(i, 0, false);
                                    serialPort.Write(sendBytes, 0, sendBytes.Length);
                                    Thread.Sleep(10);
                                }
                            }
                            else
                            {
                                sendBytes = SendBytesLampOpen_Xianke(channel, 0, false);
                                serialPort.Write(sendBytes, 0, sendBytes.Length);
                                Log.Write(LogType.灯光控制, "灯光控制", string.Format("指令内容[{0}]", byteToHexStr(sendBytes)));
                                serialPort.Close();
                            }
                        }
                        break;
                    case "evmemex4g":
                        {
                            Evmemex4GLampHelper.SetLampStatus(channel, 0, false, selectedLampName, tableLampConfig);
                            Log.Write(LogType.灯光控制, "灯光控制", string.Format("关闭{0}路灯", channel));
                        }
                        break;
                    case "zhineng":
                        {
                            // The same lineValue lookup as in LampExec is used here, but with an
                            // empty voice.
                            TableLampInfo table = tableLampConfig.FirstOrDefault(x => x.lineValue == channel.ToString());
                            if (table == null)
                            {
                                Log.Write(LogType.灯光控制, "灯光控制", "未找到对应的智能灯配置，lineValue=" + channel);
                                break;
                            }
                            Evmemex4GLampHelper.SetLampStatus(0, false, table.deviceName, "", tableLampConfig);
                            Log.Write(LogType.灯光控制, "灯光控制", string.Format("关闭{0}路灯", channel));
                        }
                        break;
                    default:
                        break;
                }
            }
            catch
            {
            }
        }

        /// <summary>
        /// 灯光关闭
        /// </summary>
        public static void LampClose()
        {
            // _vendor is cleared before the lock is taken, so new commands return early even while
            // a running command still holds the port. Pending delayed closes stay queued but do
            // nothing when they fire. OpenEdChannels and lamp.dat are left as they are.
            _vendor = string.Empty;
            lock (_portLocker)
            try
            {
                ClearLastState();
                if (serialPort.IsOpen)
                {
                    serialPort.Close();
                }
                Log.Write(LogType.灯光控制, "灯光控制器关闭", "成功");
            }
            catch (Exception ex)
            {
                Log.Write(LogType.灯光控制, "灯光控制器关闭", ex.Message);
            }
        }

        /// <summary>
        /// 灯光闪烁 3次循环
        /// </summary>
        /// <param name="channel">通道号</param>
        public static void LampBlink(int channel)
        {
            if (string.IsNullOrEmpty(_vendor))
            {
                return;
            }
            Log.Write(LogType.灯光控制, "灯光控制", string.Format("通道{0}[闪烁]，准备执行控制！", channel));
            // Only a channel recorded as off is skipped. A channel with no record is still
            // blinked.
            if (CheckLastState(channel, 0))
            {
                Log.Write(LogType.灯光控制, "灯光控制", string.Format("通道{0}处于关灯状态，不执行闪灯操作！", channel));
                return;
            }
            // Runs on a pool thread so the caller does not wait through about 6 s of three off/on
            // cycles of 1 s each. It ends with the lamp on and recorded as 1, unless the lamp is
            // switched off meanwhile: then it stops without lighting it again.
            ThreadPool.QueueUserWorkItem(
                new WaitCallback(obj =>
                {
                    for (int i = 0; i < 3; i++)
                    {
                        // The off frame does not change the recorded state. The check below
                        // therefore sees 0 only when another caller has switched the channel off
                        // in the meantime.
                        LampDelayCloseExec(Convert.ToInt32(obj));
                        Thread.Sleep(1000);
                        // The lock covers both the check and the relight, so no state change from
                        // LampChange can slip in between them.
                        lock (_portLocker)
                        {
                            if (CheckLastState(Convert.ToInt32(obj), 0))
                            {
                                return;
                            }
                            LampExec(Convert.ToInt32(obj), 1, false, "");
                        }
                        Thread.Sleep(1000);
                    }
                }), channel);
        }

        /// <summary>
        /// 智能灯台位提醒
        /// </summary>
        public static void tableReminder(string deviceName, string voice)
        {
            // Forwards straight to the helper, without checking _vendor and without taking any
            // lock.
            Evmemex4GLampHelper.TableReminder(deviceName, voice);
        }
        #endregion

        #region 华聚
        /// <summary>
        /// Holds the time the last huaju frame was built. It starts at type initialisation, so a
        /// first frame built within 1 s of that still waits.
        /// </summary>
        static DateTime SendBytesTm_Huaju = DateTime.Now;
        private static byte[] SendBytesLampOpen_Huaju(int channel, int openState, bool all)
        {
            // When LampFlag is set, LampChannelDat builds the frame, and both the throttle and the
            // timestamp below are skipped.
            if (LampChannelDat.LampFlag)
            {
                return LampChannelDat.GetSendBytes(channel, openState, all);
            }

            // If the previous frame was built less than 1000 ms ago, the code sleeps a flat 700
            // ms. For example, a gap of 200 ms becomes about 900 ms. This runs inside LampExec
            // under _portLocker, so other commands wait for it.
            if (DateTime.Now.Subtract(SendBytesTm_Huaju).TotalMilliseconds < 1000)
            {
                Thread.Sleep(700);
            }
            // Channel 5 on gives "#05O$" and channel 12 off gives "#12C$". Channels of three or
            // more digits are not padded.
            string cmd = string.Format("#{0}{1}$", channel.ToString().PadLeft(2, '0'), openState == 1 ? "O" : "C");
            if (all)
            {
                // An all command ignores the channel and sends "#99O$" for on or "#00C$" for off.
                cmd = string.Format("#{0}{1}$", openState == 1 ? "99" : "00", openState == 1 ? "O" : "C");
            }
            SendBytesTm_Huaju = DateTime.Now;
            return Encoding.ASCII.GetBytes(cmd);
        }
        #endregion

        #region 海朗
        /// <summary>
        /// 生成海朗命令
        /// </summary>
        /// <param name="channel"></param>
        /// <param name="openState"></param>
        /// <param name="all"></param>
        /// <returns></returns>
        private static byte[] SendBytesLampOpen_Hailang(int channel, int openState, bool all)
        {
            // The layout is AA AA, the channel, 33 for on or 44 for off, then 94 E3. Only the
            // channel's low byte is kept.
            byte[] bytes = new byte[6];
            bytes[0] = 0xAA;
            bytes[1] = 0xAA;
            bytes[2] = (byte)channel;
            bytes[3] = 0x33;
            if (openState != 1)
            {
                bytes[3] = 0x44;
            }
            bytes[4] = 0x94;
            bytes[5] = 0xE3;
            // An all command replaces bytes 1 to 3, giving AA CC CC 55 94 E3 for on or AA DD DD 66
            // 94 E3 for off.
            if (all)
            {
                if (openState == 1)
                {
                    bytes[1] = 0xCC;
                    bytes[2] = 0xCC;
                    bytes[3] = 0x55;
                }
                else
                {
                    bytes[1] = 0xDD;
                    bytes[2] = 0xDD;
                    bytes[3] = 0x66;
                }
            }
            return bytes;
        }
        #endregion

        #region 为宏
        /// <summary>
        /// 生成为宏命令
        /// </summary>
        /// <param name="channel">通道号</param>
        /// <param name="openState">开关状态</param>
        /// <param name="all">全部通道</param>
        /// <returns></returns>
        private static byte[] SendBytesLampOpen_Weihong(int channel, int openState, bool all)
        {
            // Channel 18 on gives 2A 01 43 02 00 46 01 43 02 00 46. The group is 1, the mask is 02
            // 00 and the checksum is 1+0x43+2+0.
            byte[] sendBytes = new byte[11];
            sendBytes[0] = 0x2A;
            // This is the 16-channel group index: channels 1 to 16 give 0, and channels 17 to 32
            // give 1.
            sendBytes[1] = (byte)(Convert.ToInt32(Math.Ceiling(channel / 16f)) - 1);
            sendBytes[2] = 0x43;
            if (openState != 1)
            {
                sendBytes[2] = 0x42;
            }
            byte[] channels = GetByteKeysByChannels(new List<int> { channel });
            sendBytes[3] = channels[0];
            sendBytes[4] = channels[1];
            // The checksum is the sum of bytes 1 to 4, keeping only the low byte. Bytes 1 to 5 are
            // then repeated once.
            sendBytes[5] = (byte)(sendBytes[1] + sendBytes[2] + sendBytes[3] + sendBytes[4]);
            sendBytes[6] = sendBytes[1];
            sendBytes[7] = sendBytes[2];
            sendBytes[8] = sendBytes[3];
            sendBytes[9] = sendBytes[4];
            sendBytes[10] = sendBytes[5];
            return sendBytes;
        }
        #endregion
        
        #region 先科
        /// <summary>
        /// 生成上海先科命令
        /// </summary>
        /// <param name="channel"></param>
        /// <param name="openState"></param>
        /// <param name="all"></param>
        /// <returns></returns>
        private static byte[] SendBytesLampOpen_Xianke(int channel, int openState, bool all)
        {
            // Channel 3 on gives 12 02 01 03 18, and off gives 13 02 01 03 19. The last byte is
            // the sum of the first four.
            byte[] bytes = new byte[5];
            bytes[0] = 0x12;
            if (openState != 1)
            {
                bytes[0] = 0x13;
            }
            bytes[1] = 0x02;
            bytes[2] = 0x01;
            bytes[3] = (byte)channel;
            bytes[4] = (byte)(bytes[0] + bytes[1] + bytes[2] + bytes[3]);
            return bytes;
        }
        #endregion

        #region 有责 
        /// <summary>
        /// Lists the youze channels taken as on. InitLamp loads it from lamp.dat, and it is saved
        /// after each frame build. Every frame is built from this list, so a channel missing from
        /// it is sent with its bit cleared.
        /// </summary>
        static List<int> OpenEdChannels = new List<int>();
        /// <summary>
        /// 生成有责命令
        /// </summary>
        /// <param name="channel"></param>
        /// <param name="openState"></param>
        /// <param name="all"></param>
        /// <returns></returns>
        private static List<byte[]> SendBytesLampOpen_Youze(int channel, int openState, bool all)
        {
            // An all command resets the list to channels 1 to 64 for on, or empties it for off.
            if (all)
            {
                OpenEdChannels.Clear();
                if (openState == 1)
                {
                    for (int i = 0; i < 64; i++)
                    {
                        OpenEdChannels.Add(i + 1);
                    }
                }
            }
            else
            {
                // Removing the channel and then adding it keeps each channel in the list at most
                // once. GetByteKeysByChannels needs this, because it adds bit values rather than
                // ORing them.
                OpenEdChannels.Remove(channel);
                if (openState == 1 && !OpenEdChannels.Contains(channel))
                {
                    OpenEdChannels.Add(channel);
                }
            }

            List<byte[]> ls = new List<byte[]>();
            // The four groups cover channels 1 to 16, 17 to 32, 33 to 48 and 49 to 64. Channels
            // above 64 never reach a frame.
            for (int j = 1; j < 5; j++)
            {
                List<int> go = OpenEdChannels.FindAll(o => o > (j - 1) * 16 && o <= j * 16);
                byte k = (byte)(1 + 16 * (j - 1));
                byte[] ko = GetByteKeysByChannels(go);
                // An all command yields four frames, and a single channel yields one for its own
                // group. A channel outside 1 to 64 yields no frames, but the list is still changed
                // and saved.
                if (all || channel > ((j - 1) * 16) && channel <= j * 16)
                {
                    // With 3 and 20 open and channel 20 switched on, group 2 gives 55 14 0C AA AA
                    // 11 08 00 00 00 00 00. Here k is 0x11 (17), and 20 mod 16 = 4 sets bit 3.
                    byte[] m = new byte[12];
                    m[0] = 0x55;
                    m[1] = 0x14;
                    m[2] = 12;
                    m[3] = 0xAA;
                    m[4] = 0xAA;
                    m[5] = k;
                    m[6] = ko[0];
                    m[7] = ko[1];
                    m[8] = 0;
                    m[9] = 0;
                    m[10] = 0;
                    m[11] = 0;
                    ls.Add(m);
                }
            }
            // The list is saved on every build, including all commands and delayed closes.
            SaveLampOpenedChannels();
            return ls;
        }

        public static int PowerOfTwo(int power)
        {
            // Callers pass only 0 to 7, which gives 1 up to 128.
            if (power == 0)
            {
                return 1;
            }
            return 1 << power;
        }

        /// <summary>
        /// 通过通道列表，生成字节数组
        /// </summary>
        /// <param name="channels"></param>
        /// <returns></returns>
        private static byte[] GetByteKeysByChannels(List<int> channels)
        {
            // Each channel is reduced modulo 16, with 0 read as 16. Positions 1 to 8 set a bit in
            // the low byte and positions 9 to 16 in the high byte. For example, [3, 12] gives 04
            // 08. The group is ignored, so a list should hold one group's channels. An empty list
            // gives 00 00.
            int i1 = 0;
            int i2 = 0;
            for (int i = 0; i < channels.Count; i++)
            {
                int j = channels[i] % 16;
                if (j == 0)
                {
                    j = 16;
                }
                if (j < 9)
                {
                    i1 += PowerOfTwo(j - 1);
                }
                else
                {
                    i2 += PowerOfTwo(j - 9);
                }
            }
            return new byte[] { (byte)i1, (byte)i2 };
        }
        #endregion

        #region 轻萃
        /// <summary>
        /// 生成轻萃指令
        /// </summary>
        /// <param name="channel"></param>
        /// <param name="openState"></param>
        /// <param name="all"></param>
        /// <returns></returns>
        private static byte[] SendBytesLampOpen_Qingcui(int channel, int openState, bool all)
        {
            // LampQingcui builds the frame, and all is passed on to it unchanged.
            return LampQingcui.GetSendBytes(channel, openState, all);
        }
        #endregion

        #region 功能方法
        /// <summary>
        /// Maps each channel to the last 0 or 1 sent by a single-channel command. Any all command
        /// and LampClose clear it.
        /// </summary>
        static Dictionary<int, int> keyValues = new Dictionary<int, int>();
        /// <summary>
        /// Returns true only when the channel has a record equal to openState. An unknown channel
        /// gives false, so its first command is always sent.
        /// </summary>
        private static bool CheckLastState(int channel, int openState)
        {
            lock (_portLocker)
            {
                if (!keyValues.ContainsKey(channel))
                {
                    return false;
                }
                return keyValues[channel] == openState;
            }
        }
        /// <summary>
        /// Inserts a new entry or overwrites the existing one, so each channel keeps one entry.
        /// </summary>
        private static void SaveLastState(int channel, int openState)
        {
            lock (_portLocker)
            if (!keyValues.ContainsKey(channel))
            {
                keyValues.Add(channel, openState);
            }
            else
            {
                keyValues[channel] = openState;
            }
        }
        private static void ClearLastState()
        {
            lock (_portLocker)
            keyValues.Clear();
        }
        /// <summary>
        /// Called when a channel is switched on, so that its pending timer cannot switch it off
        /// again.
        /// </summary>
        private static void RemoveLampCloseDelayTm(int channel)
        {
            lock (_locker)
            {
                if (lampCloseLst.ContainsKey(channel))
                {
                    lampCloseLst.Remove(channel);
                }
            }
        }
        private static void ClearLampCloseDelayTm()
        {
            lock (_locker)
            {
                lampCloseLst.Clear();
            }
        }
        /// <summary>
        /// Created on the first delayed close and never replaced. It is a background thread, so it
        /// does not keep the process alive.
        /// </summary>
        static Thread ThreadDelayClose = null;
        /// <summary>
        /// Maps a channel to the time its off frame is due. There is one entry per channel, guarded
        /// by _locker.
        /// </summary>
        static Dictionary<int, DateTime> lampCloseLst = new Dictionary<int, DateTime>();
        /// <summary>
        /// lampDelayTm is read as whole seconds. A repeated request overwrites the due time, so the
        /// countdown restarts. Text such as "1.5" fails to parse and is only logged. A negative or
        /// zero value becomes due at the next poll.
        /// </summary>
        private static void SaveLampCloseDelayTm(int channel, string lampDelayTm)
        {
            int delayTm = 0;
            if (!int.TryParse(lampDelayTm, out delayTm))
            {
                Log.Write(LogType.错误, "灯光控制", string.Format("延迟关灯时间设置错误！[{0}]", lampDelayTm));
                return;
            }
            lock (_locker)
            {
                if (lampCloseLst.ContainsKey(channel))
                {
                    lampCloseLst[channel] = DateTime.Now.AddSeconds(delayTm);
                }
                else
                {
                    lampCloseLst.Add(channel, DateTime.Now.AddSeconds(delayTm));
                }
            }
            if (ThreadDelayClose == null)
            {
                ThreadDelayClose = new Thread(new ThreadStart(ThreadDelayCloseHandler));
                ThreadDelayClose.IsBackground = true;
                ThreadDelayClose.Priority = ThreadPriority.AboveNormal;
                ThreadDelayClose.Start();
            }
        }
        /// <summary>
        /// Polls once a second, working from a snapshot of the keys. Each entry is checked again
        /// under _locker, because LampChange may cancel or reschedule it in the meantime. A due
        /// entry is removed before its send, and the send runs outside _locker so LampChange is not
        /// held up behind the serial port.
        /// </summary>
        private static void ThreadDelayCloseHandler()
        {
            while (true)
            {
                List<int> ls;
                lock (_locker)
                {
                    ls = lampCloseLst.Keys.ToList();
                }
                for (int i = ls.Count - 1; i > -1; i--)
                {
                    bool due = false;
                    lock (_locker)
                    {
                        DateTime tm;
                        if (lampCloseLst.TryGetValue(ls[i], out tm) && tm.CompareTo(DateTime.Now) <= 0)
                        {
                            lampCloseLst.Remove(ls[i]);
                            due = true;
                        }
                    }
                    if (due)
                    {
                        LampDelayCloseExec(ls[i]);
                    }
                }
                Thread.Sleep(1000);
            }
        }
        /// <summary>
        /// 读取所有已开启的通道
        /// </summary>
        private static void ReadLampOpenedChannels()
        {
            // lamp.dat is read from the process's current directory. For example, "3,20,x,0" loads
            // [3, 20], because text that fails to parse and values of 0 or less are skipped.
            OpenEdChannels.Clear();
            IniHelper iniFile = new IniHelper(Environment.CurrentDirectory + "\\lamp.dat");
            string chls = iniFile.ReadIniFile("lamp", "opened");
            if (!string.IsNullOrEmpty(chls))
            {
                string[] arr = chls.Split(',');
                foreach (string a in arr)
                {
                    int chann = 0;
                    int.TryParse(a, out chann);
                    if (chann > 0)
                    {
                        OpenEdChannels.Add(chann);
                    }
                }
            }
        }
        /// <summary>
        /// 保存当前已开启的通道
        /// </summary>
        private static void SaveLampOpenedChannels()
        {
            // For example, [3, 20] is written as "3,20", and an empty list is written as an empty
            // value.
            IniHelper iniFile = new IniHelper(Environment.CurrentDirectory + "\\lamp.dat");
            iniFile.WriteIniFile("lamp", "opened", OpenEdChannels.Count > 0 ? string.Join<int>(",", OpenEdChannels) : "");
        }
        private static string byteToHexStr(byte[] bytes)
        {
            // Each byte becomes two upper-case hex digits and a space, trailing space included.
            // Null gives an empty string.
            string returnStr = "";
            if (bytes != null)
            {
                for (int i = 0; i < bytes.Length; i++)
                {
                    returnStr += bytes[i].ToString("X2") + " ";
                }
            }
            return returnStr;
        }
        #endregion
    }
}
