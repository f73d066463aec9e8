/*
 * Drives table lamps over a serial port or through Evmemex4GLampHelper, choosing one of several
 * vendor command formats from the vendor code that InitLamp stores. LampChange is the public entry
 * point: it filters repeated states, turns delayed closes into timed entries for a background
 * thread, and then hands the command to LampExec, which builds and writes the vendor's bytes. Two
 * locks split the shared static state: _locker guards the last-state dictionary, the pending-close
 * times and initialisation, while _portLocker keeps writes to the one shared port from
 * interleaving. The background close thread and LampBlink both reuse the same execution paths, and
 * the youze vendor's open-channel list is saved to lamp2.dat so that it survives a restart.
 */
using CashRegisterApp.Common.DataAccess;
using CashRegisterApp.Common.Drivers.灯光控制;
using CashRegisterApp.Common.Entity.Device;
using CashRegisterApp.Common.LogManager;
using CashRegisterApp.Common.NetWork;
using CashRegisterApp.Common.Tools;
using Newtonsoft.Json;
using Newtonsoft.Json.Linq;
using System;
using System.Collections.Generic;
using System.Linq;
using System.Text;
using System.Threading;

namespace CashRegisterApp.Common.Drivers
{
    /// <summary>
    /// A static class with one shared port and shared state, so only one lamp controller can be
    /// active per process; calling InitLamp again replaces the vendor and port settings for every
    /// caller.
    /// </summary>
    public class Lamp2
    {
        /// <summary>
        /// 端口
        /// </summary>
        public static System.IO.Ports.SerialPort serialPort = new System.IO.Ports.SerialPort();

        /// <summary>
        /// 生产厂家
        /// </summary>
        private static string _vendor = string.Empty;

        /// <summary>
        /// Guards keyValues, lampCloseLst, the lazy start of the close thread and the vendor switch
        /// in InitLamp; it is never held while bytes are written to the port.
        /// </summary>
        private static object _locker = new object();

        /// <summary>
        /// Serialises LampExec and LampDelayCloseExec, so a blink, a timed close and a direct
        /// change cannot write their frames to the port at the same moment.
        /// </summary>
        private static readonly object _portLocker = new object();

        /// <summary>
        /// 所选灯光
        /// </summary>
        private static string selectedLampName = string.Empty;

        /// <summary>
        /// Table-to-channel mapping, matched on lineValue as the decimal text of a channel; the
        /// huaju all-switch path also reads its Line values.
        /// </summary>
        private static List<TableLampInfo> tableLampConfig = new List<TableLampInfo>();

        /// <summary>
        /// 华巨上次发送指令的时间
        /// </summary>
        private static DateTime SendBytesTm_Huaju = DateTime.Now;

        /// <summary>
        /// 初始化灯光控制器2
        /// </summary>
        /// <param name="vendor">生产厂家代码拼音</param>
        /// <param name="portName">端口</param>
        /// <returns></returns>
        public static bool InitLamp(string vendor, string portName, string lampName, List<TableLampInfo> tableLampCfg)
        {
            // Assigned before the lock and before the vendor switch, so every vendor, including
            // one the switch does not know, gets the new table list.
            tableLampConfig = tableLampCfg;
            // ReadLampOpenedChannels runs on each init, so the youze bitmask starts from the
            // channels saved in lamp2.dat and not from an empty list.
            Log.Write(LogType.Operation, "设置灯光控制器2型号与端口", "vendor=" + vendor + " portName=" + portName);
            //获取灯已打开的通道
            ReadLampOpenedChannels();
            // _vendor is set inside the lock but before the port is opened, so if Open fails and
            // false is returned the vendor stays set and later LampChange calls still try to open
            // the port in LampExec.
            lock (_locker)
            {
                _vendor = vendor;
                // A vendor code that no case matches still returns true with _vendor set to that
                // code; LampExec then finds no case for it and builds no command.
                switch (vendor)
                {
                    //华巨新灯控根据产品编码型号来确定是哪种型号实体灯及总通道数
                    case "huaju":
                        {
                            // The port is closed before its settings change, because a new port
                            // name can only be applied to a closed port.
                            if (serialPort.IsOpen)
                            {
                                serialPort.Close();
                            }
                            serialPort.PortName = portName;          //COM2 波特率9600
                            serialPort.BaudRate = 9600;
                            serialPort.DataBits = 8;
                            serialPort.StopBits = System.IO.Ports.StopBits.One;
                            serialPort.Parity = System.IO.Ports.Parity.None;
                            try
                            {
                                if (!serialPort.IsOpen)
                                {
                                    serialPort.Open();
                                }
                            }
                            catch
                            {
                                Log.Write(LogType.Operation, "设置灯光控制器2型号与端口", "失败");
                                // Returning here skips the success log; the port settings already
                                // written remain in place for the next Open attempt.
                                return false;
                            }
                            break;
                        }
                    // Same settings as the huaju case except even parity.
                    case "weihong":
                        {
                            if (serialPort.IsOpen)
                            {
                                serialPort.Close();
                            }
                            serialPort.PortName = portName;          //COM2 波特率9600
                            serialPort.BaudRate = 9600;
                            serialPort.DataBits = 8;
                            serialPort.StopBits = System.IO.Ports.StopBits.One;
                            // Even parity is the only difference from the other serial vendors,
                            // all of which use 9600 baud, 8 data bits and one stop bit.
                            serialPort.Parity = System.IO.Ports.Parity.Even;
                            try
                            {
                                if (!serialPort.IsOpen)
                                {
                                    serialPort.Open();
                                }
                            }
                            catch
                            {
                                Log.Write(LogType.Operation, "设置灯光控制器2型号与端口", "失败");
                                return false;
                            }
                            break;
                        }
                    // These six vendor codes share one port setup; their command formats still
                    // differ and are chosen later in LampExec.
                    case "youze":
                    case "wljdq":
                    case "hailang":
                    case "qingcui":
                    case "xianke":
                    case "qianfeng":
                        {
                            if (serialPort.IsOpen)
                            {
                                serialPort.Close();
                            }
                            serialPort.PortName = portName;          //COM2 波特率9600
                            serialPort.BaudRate = 9600;
                            serialPort.DataBits = 8;
                            serialPort.StopBits = System.IO.Ports.StopBits.One;
                            serialPort.Parity = System.IO.Ports.Parity.None;
                            try
                            {
                                if (!serialPort.IsOpen)
                                {
                                    serialPort.Open();
                                }
                            }
                            catch
                            {
                                Log.Write(LogType.Operation, "设置灯光控制器2型号与端口", "失败");
                                return false;
                            }
                            break;
                        }
                    // No port is opened for this vendor; only the lamp name is kept and later
                    // passed to Evmemex4GLampHelper on every change.
                    case "evmemex4g":
                        selectedLampName = lampName;
                        break;
                    // Also serial-free; LampExec and LampDelayCloseExec look up the table entry
                    // for each channel and send through Evmemex4GLampHelper.
                    case "zhineng":
                        tableLampConfig = tableLampCfg;
                        break;
                }
            }
            // Reached for every vendor whose branch did not return false, including codes the
            // switch does not know.
            Log.Write(LogType.Operation, "设置灯光控制器2型号与端口", "成功");
            return true;
        }
        /// <summary>
        /// Decides whether a change must be sent now, delayed, or skipped, in a fixed order: the
        /// vendor check, then the repeated-state filter, then the delayed-close branch, then
        /// pending-timer cleanup, then execution. Example: channel 4 closes with lampDelayTm "30",
        /// so state 0 is saved and a close time of now+30s is stored; if channel 4 is opened ten
        /// seconds later, step 5 removes that time and the open is sent, so the lamp never goes
        /// off.
        /// </summary>
        public static void LampChange(int channel, int openState, bool all, string lampDelayTm, string voice)
        {
            //1.没有初始化时不执行任何动作，除了指定品牌
            if(string.IsNullOrEmpty(_vendor) && _vendor != "evmemex4g" && _vendor != "zhineng")
            {
                // Returns whenever _vendor is null or empty, that is before InitLamp or after
                // LampClose.
                return;
            }
            // The table lookup only feeds the log line; deviceName stays null when no entry has
            // lineValue equal to the channel text.
            var newTable = tableLampConfig.FirstOrDefault(x => x.lineValue == channel.ToString() );
            string deviceName = newTable?.tableNm;
            Log.Write(LogType.Operation, "灯光控制2", "通道" + channel + "["+openState+"]，桌台：" + deviceName + "，准备执行控制！" + "延迟时间[" + lampDelayTm + "]");
            //2.相同状态时不执行任何动作
            if (!all && CheckLastState(channel, openState))
            {
                // Only single-channel calls are filtered; an all-switch is always sent because
                // ClearLastState empties the record after it, so there is nothing to compare with.
                Log.Write(LogType.Operation, "灯光控制2", "通道" + channel + "状态未改变，不执行操作！");
                return;
            }

            //3.关灯选择使用延迟的时候，保存关灯指令后返回，不执行灯光指令
            if (!all && openState == 0 && !string.IsNullOrEmpty(lampDelayTm) && lampDelayTm != "0")
            {
                // The last state is saved as 0 now, before the lamp goes dark, so a second close
                // of the same channel during the delay is caught by CheckLastState and does not
                // restart the timer.
                SaveLampCloseDelayTm(channel, lampDelayTm);
                SaveLastState(channel, openState);
                return;
            }

            //4.清空有关于此灯光的关闭计时
            if (all)
            {
                // An all-switch cancels every pending timed close, so a lamp switched on by "all
                // on" is not turned off later by an older delayed close.
                ClearLampCloseDelayTm();
            }

            //5.灯光开启后，清空此灯光的关闭延迟计时
            if (!all && openState == 1)
            {
                // An open removes only this channel's pending close; other channels' timers keep
                // running.
                RemoveLampCloseDelayTm(channel);
            }

            // A close with no delay ("0" or empty) and every open reach this point and are sent at
            // once.
            LampExec(channel, openState, all,voice);
        }
        /// <summary>
        /// 灯光开关执行
        /// </summary>
        /// <param name="channel"></param>
        /// <param name="openState"></param>
        /// <param name="all"></param>
        private static void LampExec(int channel, int openState, bool all,string voice)
        {
            // The lock wraps the whole try block; any exception from opening the port, writing or
            // building a command is caught and discarded, so the caller gets no signal and the
            // state updates after a failing write are skipped.
            lock (_portLocker)
            try
            {
                // Port-based vendors reopen the port here on every call, because most cases below
                // close it after writing.
                if (_vendor != "evmemex4g" && _vendor != "zhineng" && !serialPort.IsOpen)
                {
                    serialPort.Open();
                }
                //准备指令
                switch (_vendor)
                {
                    case "huaju":
                        {
                            // The builder may sleep up to 700 ms first to keep huaju commands at
                            // least about a second apart.
                            byte[] sendBytes = SendBytesLampOpen_Huaju(channel, openState, all);
                            serialPort.Write(sendBytes, 0, sendBytes.Length);
                            //如果是全开全关，则把已保存的状态清空，重新记录状态
                            if (all)
                            {
                                //有些灯光版本会出现，关闭开闭时跟没收到指令一样的反应
                                //解决方案：1 给26 27 28 29 30 31 32 各发送关灯指令各一次
                                //2、在保存状态前，删除全关指令带来的保存数据。

                                var powerLamp = tableLampConfig.Where(x => x.Line > 16);
                                // Besides the all command, each channel from 17 up to the highest
                                // configured Line gets its own command; each of these goes through
                                // the builder's throttle, so with a maximum Line of 20 the loop
                                // sends channels 17, 18, 19 and 20 with roughly 700 ms plus 50 ms
                                // between them.
                                if (powerLamp.Any())
                                {
                                    var maxPower = powerLamp.Max(x => x.Line);
                                    for (int i = 17; i <= maxPower; i++)
                                    {
                                        byte[] sendBytes1 = SendBytesLampOpen_Huaju(i, openState, false);
                                        serialPort.Write(sendBytes1, 0, sendBytes1.Length);
                                        Thread.Sleep(50);
                                    }
                                }
                                // Cleared after the extra per-channel commands, so no state saved
                                // during the all-switch is kept.
                                ClearLastState();
                            }
                            if (!all)
                            {
                                SaveLastState(channel, openState);
                            }
                            //写日志
                            Log.Write(LogType.Operation, "灯光控制2", "指令内容[" + Encoding.ASCII.GetString(sendBytes) + "]");
                            // The pause gives the device time to take the frame before the port is
                            // closed below.
                            System.Threading.Thread.Sleep(100);

                            serialPort.Close();
                            break;
                        }
                    case "youze":
                        {
                            // One 12-byte frame per affected group of 16 channels; each frame
                            // carries the full open bitmask of its group, so the builder's updated
                            // OpenEdChannels decides what the lamps end up showing.
                            List<byte[]> sendBytesList = SendBytesLampOpen_Youze(channel, openState, all);
                            for (int i = 0; i < sendBytesList.Count; i++)
                            {
                                serialPort.Write(sendBytesList[i], 0, sendBytesList[i].Length);

                                Log.Write(LogType.Operation, "灯光控制2", "指令内容[" + byteToHexStr(sendBytesList[i]) + "]");
                                // 500 ms between frames; an all-switch sends four frames, so it
                                // takes about two seconds while holding _portLocker.
                                System.Threading.Thread.Sleep(500);
                            }

                            if (all)
                            {
                                ClearLastState();
                            }
                            if (!all)
                            {
                                SaveLastState(channel, openState);
                            }
                            break;
                        }
                    case "hailang":
                        {
                            byte[] sendBytes = SendBytesLampOpen_Hailang(channel, openState, all);
                            serialPort.Write(sendBytes, 0, sendBytes.Length);
                            if (all)
                            {
                                ClearLastState();
                            }
                            if (!all)
                            {
                                SaveLastState(channel, openState);
                            }
                            //写日志
                            Log.Write(LogType.Operation, "灯光控制2", "指令内容[" + byteToHexStr(sendBytes) + "]");

                            // As with huaju the port is closed after writing; qingcui below is the
                            // one serial branch that leaves it open.
                            serialPort.Close();
                        }
                        break;
                    case ("weihong"):
                        {
                            // Channel 99 means every channel: 64 single-channel frames are sent,
                            // keyValues is not touched, and the port is not closed afterwards.
                            if (channel == 99)
                            {
                                for (int i = 1; i <= 64; i++)
                                {
                                    byte[] sendBytes = SendBytesLampOpen_Weihong(i, openState, false);
                                    serialPort.Write(sendBytes, 0, sendBytes.Length);
                                    Thread.Sleep(10);
                                }
                            }
                            else
                            {
                                byte[] sendBytes = SendBytesLampOpen_Weihong(channel, openState, all);
                                serialPort.Write(sendBytes, 0, sendBytes.Length);
                                if (all)
                                {
                                    ClearLastState();
                                }
                                if (!all)
                                {
                                    SaveLastState(channel, openState);
                                }
                                //写日志
                                Log.Write(LogType.Operation, "灯光控制2", "指令内容[" + byteToHexStr(sendBytes) + "]");
                                // After the close, reopen and second write the port stays open, so
                                // the next LampExec finds IsOpen true and skips Open.
                                serialPort.Close();
                                //解决方案：把串口关了重新打开再发送一次指令。
                                System.Threading.Thread.Sleep(5);
                                serialPort.Open();
                                serialPort.Write(sendBytes, 0, sendBytes.Length);
                            }
                            break;
                        }
                    case "qingcui":
                        {
                            // Command bytes come from LampQingcui; the log decodes them as ASCII,
                            // not hex.
                            byte[] sendBytes = SendBytesLampOpen_Qingcui(channel, openState, all);
                            serialPort.Write(sendBytes, 0, sendBytes.Length);
                            if (all)
                            {
                                ClearLastState();
                            }
                            if (!all)
                            {
                                SaveLastState(channel, openState);
                            }
                            //写日志
                            Log.Write(LogType.Operation, "灯光控制2", "指令内容[" + Encoding.ASCII.GetString(sendBytes) + "]");
                        }
                        break;
                    case "wljdq":
                        {
                            // Same channel-99 sweep as weihong: 64 frames 10 ms apart, with no
                            // state recording and no port close.
                            if (channel == 99)
                            {
                                for (int i = 1; i <= 64; i++)
                                {
                                    byte[] sendBytes = SendBytesLampOpen_WangLuoJiDianQi(i, openState, false);
                                    serialPort.Write(sendBytes, 0, sendBytes.Length);
                                    Thread.Sleep(10);
                                }
                            }
                            else
                            {
                                byte[] sendBytes = SendBytesLampOpen_WangLuoJiDianQi(channel, openState, all);
                                serialPort.Write(sendBytes, 0, sendBytes.Length);
                                if (all)
                                {
                                    ClearLastState();
                                }
                                if (!all)
                                {
                                    SaveLastState(channel, openState);
                                }
                                //写日志
                                Log.Write(LogType.Operation, "灯光控制2", "指令内容[" + byteToHexStr(sendBytes) + "]");
                                // The close, reopen and repeat write follow the weihong pattern,
                                // and the port is left open.
                                serialPort.Close();
                                //解决方案：把串口关了重新打开再发送一次指令。
                                System.Threading.Thread.Sleep(5);
                                serialPort.Open();
                                serialPort.Write(sendBytes, 0, sendBytes.Length);
                            }
                            break;
                        }
                    case "xianke":
                        {
                            // The channel-99 sweep here writes 64 five-byte frames; the
                            // single-channel branch sends only once and closes the port.
                            if (channel == 99)
                            {
                                for (int i = 1; i <= 64; i++)
                                {
                                    byte[] sendBytes = SendBytesLampOpen_Xianke(i, openState, false);
                                    serialPort.Write(sendBytes, 0, sendBytes.Length);
                                    Thread.Sleep(10);
                                }
                            }
                            else
                            {
                                byte[] sendBytes = SendBytesLampOpen_Xianke(channel, openState, all);
                                serialPort.Write(sendBytes, 0, sendBytes.Length);
                                if (all)
                                {
                                    ClearLastState();
                                }
                                if (!all)
                                {
                                    SaveLastState(channel, openState);
                                }
                                //写日志
                                Log.Write(LogType.Operation, "灯光控制2", "指令内容[" + byteToHexStr(sendBytes) + "]");
                                serialPort.Close();
                            }
                            break;
                        }
                    case "qianfeng":
                        {
                            // Uses a 50 ms gap per frame, so the 64-frame sweep holds the port
                            // lock for at least about 3.2 seconds.
                            if (channel == 99)
                            {
                                for (int i = 1; i <= 64; i++)
                                {
                                    byte[] sendBytes = SendBytesLampOpen_Qianfeng(i, openState, false);
                                    serialPort.Write(sendBytes, 0, sendBytes.Length);
                                    Thread.Sleep(50);
                                }
                            }
                            else
                            {
                                byte[] sendBytes = SendBytesLampOpen_Qianfeng(channel, openState, all);
                                serialPort.Write(sendBytes, 0, sendBytes.Length);
                                if (all)
                                {
                                    ClearLastState();
                                }
                                if (!all)
                                {
                                    SaveLastState(channel, openState);
                                }
                                //写日志
                                Log.Write(LogType.Operation, "灯光控制2", "指令内容[" + byteToHexStr(sendBytes) + "]");
                                serialPort.Close();
                            }
                            break;
                        }
                    case "evmemex4g":
                        // State is recorded before the helper call, unlike the serial vendors, so
                        // it is already saved even if SetLampStatus throws.
                        if (all)
                        {
                            ClearLastState();
                        }
                        if (!all)
                        {
                            SaveLastState(channel, openState);
                        }
                        Evmemex4GLampHelper.SetLampStatus(channel, openState, all, selectedLampName, tableLampConfig);
                        Log.Write(LogType.Operation, "灯光控制2", "openState" + openState);
                        break;
                    case "zhineng":
                        //查找桌号通道对应的配置
                        TableLampInfo table = tableLampConfig.FirstOrDefault(x => x.lineValue == channel.ToString());
                        if (table == null)
                        {
                            Log.Write(LogType.Operation, "灯光控制2", "未找到对应的智能灯配置，lineValue=" + channel);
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
                        // This overload receives the table's deviceName and the voice text, not
                        // the channel number.
                        Evmemex4GLampHelper.SetLampStatus(openState, all, table.deviceName, voice, tableLampConfig);
                        Log.Write(LogType.Operation, "灯光控制2", "openState" + openState);
                        break;
                }
            }
            catch { }
        }
        /// <summary>
        /// 灯光控制CRC16加算函数
        /// </summary>
        /// <param name="bs">加密前的字节数组</param>
        /// <param name="v">参与加密的指令长度</param>
        /// <returns></returns>
        private static byte[] GetCRC16(byte[] bs, int v)
        {
            byte[] bm = new byte[8];
            // A reflected CRC-16: initial value 0xFFFF, each byte XORed into the low bits, eight
            // right shifts per byte with 0xA001 folded in whenever a 1 bit drops out. Only
            // bs[0..v-1] are used; callers pass 6 so the two trailing zero slots of the frame are
            // excluded.
            int crc = 0xffff;
            int i, j;
            for (i = 0; i < v; i++)
            {
                crc ^= bs[i];
                for (j = 0; j < 8; j++)
                {
                    int t = crc & 0x01;
                    crc >>= 1;
                    if (t == 1)
                    {
                        crc ^= 0xA001;
                    }
                }
            }
            // The result sits in the first two of eight bytes, low byte first; the remaining six
            // stay zero and callers copy only bm[0] and bm[1].
            bm[0] = (byte)(crc & 0xff);         //低位在前
            bm[1] = (byte)(crc >> 8);
            return bm;
        }


        /// <summary>
        /// 关闭
        /// </summary>
        /// <returns></returns>
        public static void LampClose()
        {
            // _vendor is cleared first, so LampChange, LampBlink and LampDelayCloseExec return
            // early from here on; lampCloseLst and the close thread are left as they are, and any
            // pending close then ends at that vendor check.
            _vendor = string.Empty;
            try
            {
                ClearLastState();
                if (serialPort.IsOpen)
                {
                    serialPort.Close();
                }
                Log.Write(LogType.Operation, "灯光控制器2关闭", "成功");
            }
            catch (Exception ex)
            {
                Log.Write(LogType.Operation, "灯光控制器2关闭", ex.Message);
            }
        }

        /// <summary>
        /// Flashes a lamp three times on a thread-pool thread and returns at once; each cycle
        /// closes through LampDelayCloseExec, waits one second, reopens through LampExec and waits
        /// another second, so a blink takes about six seconds and ends with the lamp on and state 1
        /// recorded.
        /// </summary>
        public static void LampBlink(int channel)
        {
            //1.没有初始化时不执行任何动作
            if (string.IsNullOrEmpty(_vendor))
            {
                return;
            }
            Log.Write(LogType.Operation, "灯光控制2", "通道" + channel + "[闪烁]，准备执行控制！");
            // Skipped only when the last recorded state is 0; a channel with no record at all, for
            // example after an all-switch, still blinks.
            if (CheckLastState(channel, 0))
            {
                Log.Write(LogType.Operation, "灯光控制2", "通道" + channel + "处于关灯状态，不执行闪灯操作！");
                return;
            }
            ThreadPool.QueueUserWorkItem(new WaitCallback((object obj) =>
            {
                for (int i = 0; i < 3; i++)
                {
                    //先执行灯光关闭
                    LampDelayCloseExec(Convert.ToInt32(obj));
                    System.Threading.Thread.Sleep(1000);
                    //再执行灯光打开
                    LampExec(Convert.ToInt32(obj), 1, false, "");
                    System.Threading.Thread.Sleep(1000);
                }
            }), channel);
        }


        /// <summary>
        /// 灯光延迟关灯时的执行
        /// </summary>
        /// <param name="channel"></param>
        private static void LampDelayCloseExec(int channel)
        {
            //1.没有初始化时不执行任何动作
            if (string.IsNullOrEmpty(_vendor) && _vendor != "evmemex4g" && _vendor != "zhineng")
            {
                // Returns whenever _vendor is null or empty, which is how timed closes queued
                // before LampClose are dropped.
                return;
            }
            // Mirrors the single-channel close of LampExec with the state fixed at 0, but never
            // reads or writes keyValues; failures are swallowed the same way.
            lock (_portLocker)
            try
            {
                if (_vendor != "evmemex4g" && _vendor != "zhineng" && !serialPort.IsOpen)
                {
                    serialPort.Open();
                }
                //准备指令
                switch (_vendor)
                {
                    case "huaju":
                        {
                            // Not an all-switch, so the extra channel sweep above channel 16 is
                            // not sent; the builder's throttle still applies.
                            byte[] sendBytes = SendBytesLampOpen_Huaju(channel, 0, false);
                            serialPort.Write(sendBytes, 0, sendBytes.Length);

                            //写日志
                            Log.Write(LogType.Operation, "灯光控制2", "指令内容[" + Encoding.ASCII.GetString(sendBytes) + "]");
                            System.Threading.Thread.Sleep(100);

                            serialPort.Close();
                            break;
                        }
                    case "hailang":
                        {
                            byte[] sendBytes = SendBytesLampOpen_Hailang(channel, 0, false);
                            serialPort.Write(sendBytes, 0, sendBytes.Length);

                            //写日志
                            Log.Write(LogType.Operation, "灯光控制2", "指令内容[" + byteToHexStr(sendBytes) + "]");

                            serialPort.Close();
                        }
                        break;
                    case "youze":
                        {
                            // Unlike LampExec there is no 500 ms gap between frames; a
                            // single-channel close yields at most one frame. The builder also
                            // removes the channel from OpenEdChannels and saves the file.
                            List<byte[]> sendBytesList = SendBytesLampOpen_Youze(channel, 0, false);
                            for (int i = 0; i < sendBytesList.Count; i++)
                            {
                                serialPort.Write(sendBytesList[i], 0, sendBytesList[i].Length);

                                Log.Write(LogType.Operation, "灯光控制2", "指令内容[" + byteToHexStr(sendBytesList[i]) + "]");
                            }
                        }
                        break;
                    case "qingcui":
                        {
                            byte[] sendBytes = SendBytesLampOpen_Qingcui(channel, 0, false);
                            serialPort.Write(sendBytes, 0, sendBytes.Length);

                            //写日志
                            Log.Write(LogType.Operation, "灯光控制2", "指令内容[" + Encoding.ASCII.GetString(sendBytes) + "]");
                        }
                        break;
                    case ("weihong"):
                        {
                            // A timed close for channel 99 still sweeps all 64 channels off.
                            if (channel == 99)
                            {
                                for (int i = 1; i <= 64; i++)
                                {
                                    byte[] sendBytes = SendBytesLampOpen_Weihong(i, 0, false);
                                    serialPort.Write(sendBytes, 0, sendBytes.Length);
                                    Thread.Sleep(10);
                                }
                            }
                            else
                            {
                                byte[] sendBytes = SendBytesLampOpen_Weihong(channel, 0, false);
                                serialPort.Write(sendBytes, 0, sendBytes.Length);

                                //写日志
                                Log.Write(LogType.Operation, "灯光控制2", "指令内容[" + byteToHexStr(sendBytes) + "]");
                                serialPort.Close();
                                //解决方案：把串口关了重新打开再发送一次指令。
                                System.Threading.Thread.Sleep(5);
                                serialPort.Open();
                                serialPort.Write(sendBytes, 0, sendBytes.Length);
                            }
                            break;
                        }
                    case "wljdq":
                        {
                            if (channel == 99)
                            {
                                for (int i = 1; i <= 64; i++)
                                {
                                    byte[] sendBytes = SendBytesLampOpen_WangLuoJiDianQi(i, 0, false);
                                    serialPort.Write(sendBytes, 0, sendBytes.Length);
                                    Thread.Sleep(10);
                                }
                            }
                            else
                            {
                                byte[] sendBytes = SendBytesLampOpen_WangLuoJiDianQi(channel, 0, false);
                                serialPort.Write(sendBytes, 0, sendBytes.Length);

                                //写日志
                                Log.Write(LogType.Operation, "灯光控制2", "指令内容[" + byteToHexStr(sendBytes) + "]");
                                serialPort.Close();
                                //解决方案：把串口关了重新打开再发送一次指令。
                                System.Threading.Thread.Sleep(5);
                                serialPort.Open();
                                serialPort.Write(sendBytes, 0, sendBytes.Length);
                            }
                            break;
                        }
                    case "xianke":
                        {
                            if (channel == 99)
                            {
                                for (int i = 1; i <= 64; i++)
                                {
                                    byte[] sendBytes = SendBytesLampOpen_Xianke(i, 0, false);
                                    serialPort.Write(sendBytes, 0, sendBytes.Length);
                                    Thread.Sleep(10);
                                }
                            }
                            else
                            {
                                byte[] sendBytes = SendBytesLampOpen_Xianke(channel, 0, false);
                                serialPort.Write(sendBytes, 0, sendBytes.Length);

                                //写日志
                                Log.Write(LogType.Operation, "灯光控制2", "指令内容[" + byteToHexStr(sendBytes) + "]");
                                serialPort.Close();
                            }
                            break;
                        }
                    case "qianfeng":
                        {
                            if (channel == 99)
                            {
                                for (int i = 1; i <= 64; i++)
                                {
                                    byte[] sendBytes = SendBytesLampOpen_Qianfeng(i, 0, false);
                                    serialPort.Write(sendBytes, 0, sendBytes.Length);
                                    Thread.Sleep(50);
                                }
                            }
                            else
                            {
                                byte[] sendBytes = SendBytesLampOpen_Qianfeng(channel, 0, false);
                                serialPort.Write(sendBytes, 0, sendBytes.Length);

                                //写日志
                                Log.Write(LogType.Operation, "灯光控制2", "指令内容[" + byteToHexStr(sendBytes) + "]");
                                serialPort.Close();
                            }
                            break;
                        }
                    case "evmemex4g":
                        // Same helper overload as LampExec with state 0 and the stored lamp name.
                        Evmemex4GLampHelper.SetLampStatus(channel, 0, false, selectedLampName, tableLampConfig);
                        Log.Write(LogType.Operation, "灯光控制2", string.Format("关闭{0}路灯", channel));
                        break;
                    case "zhineng":
                        //查找桌号通道对应的配置
                        TableLampInfo table = tableLampConfig.FirstOrDefault(x => x.lineValue == channel.ToString());
                        if (table == null)
                        {
                            Log.Write(LogType.Operation, "灯光控制2", "未找到对应的智能灯配置，lineValue=" + channel);
                            break;
                        }
                        // The voice text is empty for timed closes.
                        Evmemex4GLampHelper.SetLampStatus(0, false, table.deviceName, "", tableLampConfig);
                        Log.Write(LogType.Operation, "灯光控制2", string.Format("关闭{0}路灯", channel));
                        break;
                }
            }
            catch { }
        }

        #region 集合相关
        /// <summary>
        /// 当前打开通道记录
        /// </summary>
        private static List<int> OpenEdChannels = new List<int>();
        /// <summary>
        /// 发送内容
        /// </summary>
        private static Dictionary<int, int> keyValues = new Dictionary<int, int>();
        #endregion
        #region 一次关闭使用的线程
        /// <summary>
        /// 关闭灯光的计时器线程，执行关灯指令的释放
        /// </summary>
        private static Thread ThreadDelayClose = null;
        /// <summary>
        /// 计时
        /// </summary>
        private static Dictionary<int, DateTime> lampCloseLst = new Dictionary<int, DateTime>();
        /// <summary>
        /// 雫1号指令打开
        /// </summary>
        /// <param name="openState">1打开 0关闭</param>
        private static byte[] SendBytesLampOpen_WangLuoJiDianQi(int channel, int openState, bool all)
        {
            //指令格式 11 05 00 XX Y1 Y2 CRC CRC   XX=通道(00-F7)-1   Y1=FF打开 00关闭 Y2=保留   CRC=CRC校验
            byte[] send = new byte[] { Convert.ToByte("11", 16),
                Convert.ToByte("05", 16), Convert.ToByte("00", 16),
                (byte)(channel - 1),
                (openState == 1) ? Convert.ToByte("FF", 16):Convert.ToByte("00", 16) ,Convert.ToByte("00", 16),0,0};
            // Layout matches the Qianfeng frame except the first byte, parsed here from hex text;
            // channel 1 maps to byte 0, and channel 0 would wrap to 0xFF through the byte cast.
            // The all argument is ignored, so an all-switch sends only a single-channel frame for
            // the given channel.
            byte[] CRC = GetCRC16(send, 6);
            send[6] = CRC[0];
            send[7] = CRC[1];
            return send;
        }
        /// <summary>
        /// 华巨指令生成方法
        /// </summary>
        /// <param name="channel">通道</param>
        /// <param name="openState">开关灯</param>
        /// <param name="all">是否全开关</param>
        /// <returns>指令字节数组</returns>
        private static byte[] SendBytesLampOpen_Huaju(int channel, int openState, bool all)
        {
            // Throttle: if the last huaju command was built less than a second ago, this thread
            // sleeps a fixed 700 ms, so two quick calls end up at least 700 ms apart, not a full
            // second.
            if (DateTime.Now.Subtract(SendBytesTm_Huaju).TotalMilliseconds < 1000)
            {
                System.Threading.Thread.Sleep(700);
            }
            //指令：#XX$ (开灯)或#XX$ (关灯) XX 00/01 …64当XX=00则为全开关灯
            string str = string.Format("#{0}{1}$", channel.ToString().PadLeft(2, '0'), openState == 1 ? "O" : "C");
            if (all)
            {
                // An all-switch replaces the channel field: 99 with O to open everything, 00 with
                // C to close everything.
                str = string.Format("#{0}{1}$", (openState == 1 ? "99" : "00"), openState == 1 ? "O" : "C");
            }
            // The timestamp is taken when the command is built, so retries and the sweep loop are
            // throttled against each other.
            SendBytesTm_Huaju = DateTime.Now;
            return System.Text.Encoding.ASCII.GetBytes(str);
        }

        /// <summary>
        /// Six fixed bytes with the channel in the third byte; the cast keeps only the low 8 bits,
        /// so channel 257 would be sent as 1.
        /// </summary>
        private static byte[] SendBytesLampOpen_Hailang(int channel, int openState, bool all)
        {
            byte[] sendbyte = new byte[6];

            sendbyte[0] = 0xAA;
            sendbyte[1] = 0xAA;
            sendbyte[2] = (byte)channel;
            sendbyte[3] = 0x33;
            // Any state other than 1 is treated as a close, here and in the other builders.
            if (openState != 1)
            {
                sendbyte[3] = 0x44;
            }
            sendbyte[4] = 0x94;
            sendbyte[5] = 0xE3;
            // An all-switch overwrites bytes 1 to 3 and ignores the channel, giving one pattern
            // for all-on and another for all-off; bytes 0, 4 and 5 stay the same.
            if (all)
            {
                sendbyte[1] = 0xCC;
                sendbyte[2] = 0xCC;
                sendbyte[3] = 0x55;
                if (openState != 1)
                {
                    sendbyte[1] = 0xDD;
                    sendbyte[2] = 0xDD;
                    sendbyte[3] = 0x66;
                }
            }
            return sendbyte;
        }
        /// <summary>
        /// 威鸿指令生成方法
        /// </summary>
        /// <param name="channel">通道</param>
        /// <param name="openState">开关灯</param>
        /// <param name="all">是否全开关</param>
        /// <returns>指令字节数组</returns>
        private static byte[] SendBytesLampOpen_Weihong(int channel, int openState, bool all)
        {
            // Eleven bytes: a leading byte, a five-byte body, then the body repeated. The all
            // argument is not used, so an all-switch sends only the given channel.
            byte[] sendbytes = new byte[11];

            sendbytes[0] = 0x2A;
            // Zero-based block of 16 channels: Ceiling(20/16.0) = 2 minus 1 gives 1 for channel
            // 20; channels 1 to 16 give 0.
            sendbytes[1] = (byte)(Convert.ToInt32(Math.Ceiling(channel / 16.00))-1);
            sendbytes[2] = 0x43;
            if (openState != 1)
            {
                sendbytes[2] = 0x42;
            }
            // Bits are set only for this channel; the weihong frame does not carry the other open
            // channels of the block the way youze frames do.
            byte[] returns = GetByteKeysByChannels(new List<int>() { channel});
            sendbytes[3] = returns[0];
            sendbytes[4] = returns[1];

            // Sum of bytes 1 to 4 truncated to a byte. Example for channel 20 opened: 1 + 0x43 + 8
            // + 0 = 76, so 0x4C; byte 0 is not part of the sum or the copy.
            sendbytes[5] = (byte)(sendbytes[1] + sendbytes[2] + sendbytes[3] + sendbytes[4]);
            //复制前5位
            sendbytes[6] = sendbytes[1];
            sendbytes[7] = sendbytes[2];
            sendbytes[8] = sendbytes[3];
            sendbytes[9] = sendbytes[4];
            sendbytes[10] = sendbytes[5];
            return sendbytes;
        }


        
        /// <summary>
        /// Five bytes with the channel as a single byte and the all argument ignored, so channels
        /// above 255 wrap and an all-switch addresses only the given channel.
        /// </summary>
        private static byte[] SendBytesLampOpen_Xianke(int channel, int openState, bool all)
        {
            byte[] sendbytes = new byte[5];

            //00000000 = 无回复 00000001 = 回复当前回路状态 00000010 = 回复所有16回路状态
            sendbytes[0] = 0x12;
            if (openState != 1)
            {
                sendbytes[0] = 0x13;
            }
            sendbytes[1] = 0x02;
            sendbytes[2] = 0x01;

            sendbytes[3] = (byte)channel;

            // Checksum is the low byte of the sum of bytes 0 to 3; channel 3 opened gives 0x12 +
            // 0x02 + 0x01 + 0x03 = 0x18.
            sendbytes[4] = (byte)(sendbytes[0] + sendbytes[1] + sendbytes[2] + sendbytes[3]);
            return sendbytes;
        }

        
        /// <summary>
        /// Same frame layout and CRC as SendBytesLampOpen_WangLuoJiDianQi with a different first
        /// byte; all is ignored here as well.
        /// </summary>
        private static byte[] SendBytesLampOpen_Qianfeng(int channel, int openState, bool all)
        {
            //指令格式 01 05 00 XX Y1 Y2 CRC CRC   XX=通道(00-F7)-1   Y1=FF打开 00关闭 Y2=保留   CRC=CRC校验
            //举例 最后加两位校验码 01 05 00 00 FF 00 8C 3A  开通道1
            byte[] send = new byte[] { 0x01,0x05,0x00,(byte)(channel-1),
                (openState == 1) ? (byte)0xFF:(byte)0x00 ,0x00,0x00,0x00};
            byte[] CRC = GetCRC16(send, 6);
            send[6] = CRC[0];
            send[7] = CRC[1];
            return send;
        }
        /// <summary>
        /// 佑泽指令生成方法
        /// </summary>
        /// <param name="channel">通道</param>
        /// <param name="openState">开关灯</param>
        /// <param name="all">是否全开关</param>
        /// <returns>指令字节数组</returns>
        private static List<byte[]> SendBytesLampOpen_Youze(int channel, int openState, bool all)
        {
            // OpenEdChannels is the single source of the bitmasks: "all on" fills it with 1 to 64
            // and "all off" empties it.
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
                // Removing before adding keeps each channel in the list at most once, which
                // GetByteKeysByChannels relies on, since a duplicate would add its bit value
                // twice.
                OpenEdChannels.Remove(channel);
                if (openState == 1 && !OpenEdChannels.Contains(channel))
                {
                    OpenEdChannels.Add(channel);
                }
            }
            List<byte[]> sendByteList = new List<byte[]>();
            //循环统计哪几组通道有打开的,并生成执行指令
            for (int i = 1; i < 5; i++)
            {
                // Groups 1 to 4 cover channels 1 to 16, 17 to 32, 33 to 48 and 49 to 64; channels
                // outside 1 to 64 fall in no group, so a single call for them returns an empty
                // list and nothing is written.
                List<int> groupArray = OpenEdChannels.FindAll(o => o > (i - 1) * 16 && o <= i * 16);
                // The first channel number of the group goes into the frame: 1, 17, 33 or 49.
                byte groupIndex = (byte)(1 + 16 * (i - 1));
                byte[] keyValueArray = GetByteKeysByChannels(groupArray);
                if (all || (channel > (i - 1) * 16 && channel <= i * 16))//如果是全开全关或者当前分组包括当前通道的
                {
                    // Example: channels 3 and 18 are open and channel 5 is opened; only group 1 is
                    // sent, with bits for 3 and 5, so the low mask byte is 4 + 16 = 20 and the
                    // high one 0; channel 18 is left out because its group is not affected.
                    byte[] sendByte = new byte[]
                    {
                            0x55,0x14,0x0C,0xAA,0xAA,
                            groupIndex,
                            keyValueArray[0],keyValueArray[1],
                            0x00,0x00,0x00,0x00
                    };
                    sendByteList.Add(sendByte);
                }
            }
            // The list is written to disk on every call, even when no frame was built, so
            // lamp2.dat always matches the in-memory list.
            SaveLampOpenedChannels();
            return sendByteList;
        }

        /// <summary>
        /// Returns 2 to the given power; 0 gives 1, which 1 &lt;&lt; 0 would also give. Used only
        /// for powers 0 to 7 by GetByteKeysByChannels.
        /// </summary>
        public static int PowerOfTwo(int power)
        {
            if (power == 0)
                return 1;
            else
                return 1 << power;
        }

        /// <summary>
        /// 根据最新开灯的数组，得到一组字节码，字节码包含两个数值。
        /// </summary>
        /// <param name="channels">控制的通道集合，不是通道所属的集合</param>
        private static byte[] GetByteKeysByChannels(List<int> channels)
        {
            // Maps channels to two 8-bit masks for their position within a block of 16: positions
            // 1 to 8 set bits 0 to 7 of the first byte, positions 9 to 16 bits 0 to 7 of the
            // second.
            int sum1 = 0;
            int sum2 = 0;
            for (int i = 0; i < channels.Count; i++)
            {
                // The modulo folds any block onto 1 to 16; a remainder of 0 means the last
                // position, so channel 16 or 32 sets the top bit of the second byte (value 128).
                int channelIndex = channels[i] % 16;
                if (channelIndex == 0)
                {
                    channelIndex = 16;
                }
                if (channelIndex < 9)
                {
                    sum1 += PowerOfTwo(channelIndex - 1);
                }
                else
                {
                    sum2 += PowerOfTwo(channelIndex - 9);
                }
            }
            // With each channel once the sums stay at most 255; example [1, 3, 16] gives {5, 128}.
            return new byte[] { (byte)sum1, (byte)sum2 };
        }

        /// <summary>
        /// 青葱灯光指令
        /// </summary>
        /// <param name="channel">通道</param>
        /// <param name="openState">开关灯</param>
        /// <param name="all">是否全开关</param>
        /// <returns>指令字节数组</returns>
        private static byte[] SendBytesLampOpen_Qingcui(int channel, int openState, bool all)
        {
            // The whole format, including how all is handled, lives in LampQingcui.
            return LampQingcui.GetSendBytes(channel, openState, all);
        }
        #endregion
        #region 保存灯光状态到字典；获取最近操作状态和清空最近操作状态
        /// <summary>
        /// 检查现在的状态是否与最后操作状态相同
        /// </summary>
        /// <param name="channel">灯光通道</param>
        /// <param name="openState">开关灯</param>
        /// <returns>true已经操作相同状态，false未操作过或者与本次状态不同</returns>
        private static bool CheckLastState(int channel, int openState)
        {
            // No record counts as "different", so the first change of a channel after start-up or
            // after an all-switch is always sent.
            lock (_locker)
            {
                if (!keyValues.ContainsKey(channel))
                {
                    return false;
                }
                return keyValues[channel] == openState;
            }
        }
        /// <summary>
        /// 保存灯光对应通道的状态
        /// </summary>
        /// <param name="channel">灯光通道</param>
        /// <param name="openState">开关灯</param>
        private static void SaveLastState(int channel, int openState)
        {
            // Overwrites any earlier value, so the dictionary holds one latest state per channel.
            lock (_locker)
            {
                keyValues[channel] = openState;
            }
        }
        /// <summary>
        /// 全开灯或者全关灯操作后执行清空历史状态操作
        /// </summary>
        private static void ClearLastState()
        {
            // Called after every all-switch, so later single-channel requests are compared against
            // nothing and always sent.
            lock (_locker)
            {
                keyValues.Clear();
            }
        }
        /// <summary>
        /// 开灯时从延迟关灯集合中移除关闭项目
        /// </summary>
        /// <param name="channel">开灯通道</param>
        private static void RemoveLampCloseDelayTm(int channel)
        {
            // ContainsKey is not strictly needed before Remove, but either way a channel with no
            // pending close is left unchanged.
            lock (_locker)
            {
                if (lampCloseLst.ContainsKey(channel))
                {
                    lampCloseLst.Remove(channel);
                }
            }
        }
        /// <summary>
        /// 全开灯或者全关灯操作后执行清空历史关灯时间操作
        /// </summary>
        private static void ClearLampCloseDelayTm()
        {
            //1.清空待关灯计时器项目
            lock (_locker)
            {
                // Removes every pending close; the background thread keeps running and simply
                // finds nothing due.
                lampCloseLst.Clear();
            }
        }
        /// <summary>
        /// 关灯操作后执行保存计时项目
        /// </summary>
        /// <param name="channel">关闭灯光的通道</param>
        /// <param name="lampDelayTm">延迟时间字符串（秒）</param>
        private static void SaveLampCloseDelayTm(int channel,string lampDelayTm)
        {
            // On a failed parse TryParse sets delayTm to 0, so the fallback has to be assigned
            // again inside the branch; example "abc" closes after 5 seconds and logs an error,
            // while "-3" parses and is due on the next tick.
            int delayTm = 5;
            if (!int.TryParse(lampDelayTm, out delayTm))
            {
                delayTm = 5;
                Log.Write(LogType.Error, "灯光控制2", "延迟关灯时间设置错误！[" + lampDelayTm + "]");
            }
            lock (_locker)
            {
                //1.核心内容，把关闭操作保存到计时集合，关灯操作后时间为当前时间+延迟时间
                lampCloseLst[channel] = DateTime.Now.AddSeconds(delayTm);
                //2.开启线程监听计时集合中是否有时间到的灯光操作
                if (ThreadDelayClose == null)
                {
                    // Started once, the first time a delayed close is stored, and checked under
                    // _locker so two callers cannot start two threads; being a background thread,
                    // it does not keep the process alive.
                    ThreadDelayClose = new Thread(ThreadDelayCloseHandler);
                    ThreadDelayClose.IsBackground = true;
                    ThreadDelayClose.Priority = ThreadPriority.AboveNormal;
                    ThreadDelayClose.Start();
                }
                //如果已经有监听线程在工作则不用重新开启新线程
            }
        }
        /// <summary>
        /// 延迟灯光关闭操作的执行
        /// </summary>
        private static void ThreadDelayCloseHandler()
        {
            // Polls once a second forever, so a delayed close fires up to about a second after its
            // due time.
            while (true)
            {
                try
                {
                    //1.从计时集合中提取到时间的项目
                    List<int> channelList = new List<int>();
                    // Due channels are collected and removed under _locker, then closed after the
                    // lock is released, so the port writes never run while _locker is held and
                    // LampChange is not kept waiting on I/O.
                    lock (_locker)
                    {
                        //只要有一个灯到时间，就集中把所有到时间的灯一起关掉（有时候会出现多个灯接近时间关闭的情况，在电脑操作上全关操作）
                        List<int> keys = lampCloseLst.Keys.ToList();
                        // Walking a copy of the keys allows entries to be removed from the
                        // dictionary inside the loop.
                        for (int i = keys.Count - 1; i > -1; i--)
                        {
                            if (lampCloseLst[keys[i]].CompareTo(DateTime.Now) <= 0)
                            {
                                //执行当前指令的灯光关闭指令
                                lampCloseLst.Remove(keys[i]);
                                channelList.Add(keys[i]);
                            }
                        }
                    }
                    //2.执行时间到的灯光关闭的指令
                    for (int i = 0; i < channelList.Count; i++)
                    {
                        // Each close takes _portLocker and may sleep (huaju throttle, reopen
                        // pauses), so several due channels are closed one after another within
                        // this tick.
                        LampDelayCloseExec(channelList[i]);
                    }
                }
                catch (Exception ex)
                {
                    Log.Write(LogType.Error, "灯光控制2", "ThreadDelayCloseHandler: "+ ex.Message);
                }
                // The sleep sits outside the try, so the loop keeps running after a logged
                // exception.
                System.Threading.Thread.Sleep(1000);
            }
        }
        /// <summary>
        /// 读取打开的灯光通道，用于主灯光控制
        /// </summary>
        private static void ReadLampOpenedChannels()
        {
            // The list is replaced, not merged, on each init.
            OpenEdChannels.Clear();
            // The file lives next to the application's base directory and is read as an INI file
            // with section "lamp" and key "opened".
            IniHelper ih = new IniHelper(AppDomain.CurrentDomain.BaseDirectory + "\\lamp2.dat");
            string channelStr = ih.ReadIniFile("lamp", "opened");
            if (!string.IsNullOrEmpty(channelStr))
            {
                string[] channels = channelStr.Split(',');
                foreach (string channel in channels)
                {
                    int channelTemp = 0;
                    int.TryParse(channel, out channelTemp);
                    // Entries that do not parse, or that are zero or negative, are dropped;
                    // "3,x,18" gives [3, 18].
                    if (channelTemp > 0)
                    {
                        OpenEdChannels.Add(channelTemp);
                    }
                }
            }
        }
        /// <summary>
        /// 保存已打开的灯光通道，方便灯光控制
        /// </summary>
        private static void SaveLampOpenedChannels()
        {
            IniHelper ih = new IniHelper(AppDomain.CurrentDomain.BaseDirectory + "\\lamp2.dat");
            // Written as comma-separated numbers, or an empty value when nothing is open, the
            // format ReadLampOpenedChannels reads back.
            ih.WriteIniFile("lamp", "opened", OpenEdChannels.Count > 0 ? string.Join(",", OpenEdChannels.ToArray()) : "");
        }
        /// <summary>
        /// 字节码转换为字符串
        /// </summary>
        /// <param name="bytes"></param>
        /// <returns></returns>
        private static string byteToHexStr(byte[] bytes)
        {
            // Produces upper-case two-digit hex with a trailing space after each byte, for example
            // {0x0A, 0xFF} gives "0A FF "; null gives an empty string.
            string returnStr = "";
            if (bytes != null)
            {
                for (int i = 0; i < bytes.Length; i++)
                {
                    returnStr = returnStr + bytes[i].ToString("X2") + " ";
                }
            }
            return returnStr;
        }

        /// <summary>
        /// Forwards straight to Evmemex4GLampHelper without checking _vendor or touching the
        /// recorded states.
        /// </summary>
        public static void tableReminder(string deviceName, string voice)
        {
            Evmemex4GLampHelper.TableReminder(deviceName,voice);
        }
        #endregion
    }
}
