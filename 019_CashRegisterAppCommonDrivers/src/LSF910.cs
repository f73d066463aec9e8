/*
 * Talks to a serial face-payment terminal using binary frames. A frame has header 0x5A, a two-byte
 * sequence number, a type, a command, a two-byte big-endian payload length, the payload and an LRC
 * byte, so a frame is length + 8 bytes long. StartPay sends a payment frame, then polls the shared
 * static ResultCode every 500 ms. The DataReceived handler, running on a serial thread, buffers
 * incoming bytes, cuts out complete frames and updates ResultCode only for frames that carry the
 * current PayId. CancelPay sends a cancel frame and forces ResultCode to 254, which ends the
 * polling. All state is static, so one terminal is driven at a time.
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
    class LSF910
    {
        /// <summary>
        /// A single shared port object: its settings are replaced on each StartPay, and the handler
        /// attached in the static constructor stays across Close and Open.
        /// </summary>
        public static System.IO.Ports.SerialPort serialPort = new System.IO.Ports.SerialPort();//创建串口对象
        /// <summary>
        /// Sequence number of the payment in progress; replies carrying any other number are
        /// ignored by ExecResultMessage.
        /// </summary>
        public static int PayId = 0;//与服务器交互的帧序号
        private static byte ResultCode = 0xff;//支付结果码 255支付中 254支付被取消
        private static string ResultMsg = string.Empty;//支付结果信息[指令码+状态码+状态描述]
        private static bool payIng = false;//防止重复操作
        /// <summary>
        /// Holds bytes that have arrived but do not yet form a complete frame, because one frame
        /// can be split across several DataReceived events.
        /// </summary>
        private static byte[] cacheBytes = new byte[0];//UART 数据缓存

        [DllImport("Kernel32.dll")]
        private static extern IntPtr CreateEvent(IntPtr sd, int m, int init, IntPtr name);
        [DllImport("Kernel32.dll")]
        private static extern int CloseHandle(IntPtr sd);
        [DllImport("Kernel32.dll")]
        private static extern int WaitForSingleObject(IntPtr sd, int timeout);

        /// <summary>
        /// Runs once per process, so the handler is attached exactly once.
        /// </summary>
        static LSF910()
        {
            serialPort.DataReceived += SerialPort_DataReceived;//订阅DataReceived事件
        }

        /// <summary>
        /// 接收数据
        /// </summary>
        /// <param name="sender"></param>
        /// <param name="e"></param>
        private static void SerialPort_DataReceived(object sender, System.IO.Ports.SerialDataReceivedEventArgs e)
        {
            // Reads only what is available at this moment; with ReceivedBytesThreshold 1 this may
            // be part of a frame, and the cache joins the pieces.
            byte[] data = new byte[serialPort.BytesToRead];//可读数据区初始化
            serialPort.Read(data, 0, data.Length);//接收数据并保存到data缓冲区
            AnalysisDataReceived(data);   //处理数据
        }

        /// <summary>
        /// 发起支付
        /// </summary>
        /// <param name="portName"></param>
        /// <param name="orderNo"></param>
        /// <param name="payAmt">单位：分</param>
        /// <returns>FFFF|失败信息，FFFE|失败信息，0000|支付成功，0001|校验失败，0002|帧序号变化，0003|不支持该命令，0006|支付超时</returns>
        public static string StartPay(string portName, string orderNo, int payAmt, int BaudRate = 9600)
        {
            // A plain flag that turns away a second StartPay while one is running; FacePay's lock
            // already serialises callers that go through it.
            if (payIng)
            {
                return "FFFF|正在支付中，请勿重复操作";
            }
            payIng = true;
            try
            {
                //五、开启刷脸
                if (serialPort.IsOpen)
                    serialPort.Close();
                //串口设置参数
                serialPort.PortName = portName;
                // The baud rate comes from the caller, and the port uses 8 data bits, no parity
                // and 1 stop bit.
                serialPort.BaudRate = BaudRate;
                serialPort.DataBits = 8;//数据位
                serialPort.StopBits = System.IO.Ports.StopBits.One;//停止位
                serialPort.Parity = System.IO.Ports.Parity.None;//无校验
                serialPort.ReceivedBytesThreshold = 1;
                if (!serialPort.IsOpen)
                    serialPort.Open();
                // Each payment gets a new sequence number. A low byte equal to 0x5A is skipped
                // because the parser looks for 0x5A as a frame start; for example, 90 (0x005A)
                // becomes 91.
                PayId++;
                if ((byte)(PayId % 256) == 0x5a)
                    PayId++;
                // Wraps back to 1 so the number always fits the two sequence bytes.
                if (PayId >= 65535)//发送一遭后从1开始，循环使用
                    PayId = 1;
                // 11 bytes cover the header, length and 4-byte amount, plus 1 for the LRC, and the
                // UTF-8 order number bytes are added on top; no order number gives 12 bytes.
                byte[] bytes = new byte[string.IsNullOrEmpty(orderNo) ? 12 : System.Text.Encoding.UTF8.GetBytes(orderNo).Length + 12];
                bytes[0] = 0x5a;//包头
                bytes[1] = (byte)(PayId / 256);//帧序号 高位
                bytes[2] = (byte)(PayId % 256);//帧序号 低位
                bytes[3] = 0x01;//Msg 无需应答
                bytes[4] = 0xa2;//指令
                bytes[5] = 0x00;//长度 高位
                bytes[6] = 0x04;//长度 低位
                // BitConverter gives machine byte order (little-endian on typical PCs), so the
                // bytes are written in reverse to send big-endian; 1234 fen (0x000004D2) goes out
                // as 00 00 04 D2.
                byte[] amtByte = BitConverter.GetBytes(payAmt);
                bytes[7] = amtByte[3];
                bytes[8] = amtByte[2];
                bytes[9] = amtByte[1];
                bytes[10] = amtByte[0];
                if (!string.IsNullOrEmpty(orderNo))
                {
                    // With an order number the command becomes 0xA5 and the length covers amount
                    // plus order bytes; a 2-byte order number gives length 6 and a 14-byte frame.
                    bytes[4] = 0xa5;//指令
                    byte[] orderNoByte = System.Text.Encoding.UTF8.GetBytes(orderNo);
                    bytes[6] = (byte)(0x04 + orderNoByte.Length);//长度 低位
                    for (int i = 0; i < orderNoByte.Length; i++)
                    {
                        bytes[11 + i] = orderNoByte[i];
                    }
                    // The last slot is still zero when LRC runs, so it adds nothing to the sum.
                    bytes[bytes.Length - 1] = LRC(bytes);//校验和
                }
                else
                {
                    bytes[11] = LRC(bytes);//校验和
                }

                Log.Write(LogType.刷脸支付, "FacePay", "[发送数据][开启刷脸]" + bytesToHexString(bytes, false));
                serialPort.Write(bytes, 0, bytes.Length);

                // Cleared before polling so that only replies handled from now on can end the
                // loop.
                ResultCode = 0xff;
                ResultMsg = string.Empty;
                string resultMsg = string.Empty;
                int times = 0;
                // Polls every 500 ms. While no result has arrived (0xFF), the count rises; above
                // 120, about a minute, the call gives up. 0xFE ends as cancelled. 0x06 resends the
                // same frame with the same PayId and keeps waiting without resetting the count.
                // Any other code ends the loop.
                while (true)
                {
                    Thread.Sleep(500);
                    if (ResultCode == 0xff)
                    {
                        if (times > 120)
                        {
                            resultMsg = "FFFF|唤起刷脸支付失败";
                            break;
                        }
                        else
                            times++;
                    }
                    else if (ResultCode == 0xfe)
                    {
                        resultMsg = "FFFE|已取消支付";
                        break;
                    }
                    else if (ResultCode == 0x06)
                    {
                        ResultCode = 0xff;
                        Log.Write(LogType.刷脸支付, "FacePay", "[发送数据][开启刷脸]" + bytesToHexString(bytes, false));
                        serialPort.Write(bytes, 0, bytes.Length);
                    }
                    else
                    {
                        break;
                    }
                }
                // Device code 0x07 is reported as "0006", and code 0x06 never reaches here because
                // the loop resends on it; a code not listed, for example above 0x07, returns an
                // empty string.
                if (ResultCode == 0x00)
                {
                    resultMsg = "0000|支付成功|" + ResultMsg;
                }
                else
                {
                    if (ResultCode == 0x01)
                        resultMsg = "0001|校验失败";
                    if (ResultCode == 0x02)
                        resultMsg = "0002|正在支付期间，帧序号变化";
                    if (ResultCode == 0x03)
                        resultMsg = "0003|不支持该命令";
                    if (ResultCode == 0x04)
                        resultMsg = "0004|保留";
                    if (ResultCode == 0x05)
                        resultMsg = "0005|支付失败";
                    if (ResultCode == 0x07)
                        resultMsg = "0006|支付超时";
                }
                // A failure while closing is ignored so the payment result is still returned.
                try
                {
                    if (serialPort.IsOpen)
                        serialPort.Close();
                }
                catch { }
                return resultMsg;
            }
            catch (Exception e)
            {
                // Any exception, such as opening a missing port, comes back as "FFFF|" plus its
                // message instead of being thrown.
                Log.Write(LogType.刷脸支付, "FacePay", "[开启刷脸][异常信息]：" + e.Message);
                return "FFFF|" + e.Message;
            }
            finally
            {
                // Runs on every exit path, so a failed attempt does not block the next StartPay.
                payIng = false;
            }
        }

        /// <summary>
        /// 停止支付
        /// </summary>
        public static void CancelPay()
        {
            // Reopens the port with whatever settings the last StartPay left, since StartPay may
            // already have closed it.
            try
            {
                if (!serialPort.IsOpen)
                    serialPort.Open();
                // Cancel frame: command 0xA4, zero-length payload, the current PayId, 8 bytes in
                // total.
                byte[] bytes = new byte[8];
                bytes[0] = 0x5a;//包头
                bytes[1] = (byte)(PayId / 256);//帧序号 高位
                bytes[2] = (byte)(PayId % 256);//帧序号 低位
                bytes[3] = 0x01;//Msg 无需应答
                bytes[4] = 0xa4;//指令
                bytes[5] = 0x00;//长度 高位
                bytes[6] = 0x00;//长度 低位
                bytes[7] = LRC(bytes);//校验和

                Log.Write(LogType.刷脸支付, "FacePay", "[发送数据][取消刷脸]" + bytesToHexString(bytes, false));
                serialPort.Write(bytes, 0, bytes.Length);
                // Gives the written bytes a short time to leave before the port is closed.
                Thread.Sleep(50);
                serialPort.Close();
            }
            catch (Exception e)
            {
                Log.Write(LogType.刷脸支付, "FacePay", "[取消刷脸][异常信息]：" + e.Message);
            }
            // Set even if sending failed, so a waiting StartPay always ends with "FFFE|已取消支付" on
            // its next poll.
            ResultCode = 254;
        }

        /// <summary>
        /// 解析返回数据
        /// </summary>
        /// <param name="bytes"></param>
        private static void AnalysisDataReceived(byte[] bytes)
        {
            // Appends new bytes after any leftover partial frame so the two can be parsed
            // together.
            if (cacheBytes.Length != 0)
            {
                byte[] previousBytes = new byte[cacheBytes.Length + bytes.Length];
                cacheBytes.CopyTo(previousBytes, 0);
                bytes.CopyTo(previousBytes, cacheBytes.Length);
                cacheBytes = previousBytes;
            }
            else
                cacheBytes = bytes;
            AnalysisCacheBytes();
        }

        /// <summary>
        /// Extracts and handles as many complete frames from the cache as are available, leaving
        /// any incomplete tail for the next event.
        /// </summary>
        private static void AnalysisCacheBytes()
        {
            Log.Write(LogType.刷脸支付, "FacePay", "[接收数据]" + bytesToHexString(cacheBytes, false));
            PreExecCacheBytes();
            
            int idx = _indexOf(cacheBytes);
            if (idx < 0)
            {
                // Over 1024 bytes without a complete frame, the buffer is thrown away so it cannot
                // grow without limit.
                if (cacheBytes.Length > 1024)//很大都无包头，且不在处理中，视为异常数据，清空
                    cacheBytes = new byte[0];
                return;
            }

            //解析消息
            int size = cacheBytes[idx + 5] * 256 + cacheBytes[idx + 6] - 1 + 9;
            byte[] data = new byte[size];
            Array.ConstrainedCopy(cacheBytes, idx, data, 0, size);
            ExecResultMessage(data);
            // Bytes before the frame start are dropped along with the frame itself.
            cacheBytes = cacheBytes.Skip(idx + size).ToArray();//从数据取出已解析的消息
            // A minimal frame is 8 bytes; exactly 8 or fewer leftover bytes wait for the next
            // event.
            if (cacheBytes.Length > 8)//递归解析剩余数据
                AnalysisCacheBytes();
        }

        /// <summary>
        /// 验证包头以及数据包长度，不符合则移除之前数据
        /// </summary>
        private static void PreExecCacheBytes()
        {
            // Finds the first two 0x5A bytes; when a second one exists but no complete frame can
            // be read from the first, everything before the second is discarded.
            int idb = -1, ide = -1;
            for (int i = 0; i < cacheBytes.Length; i++)
            {
                if (cacheBytes[i] == 0x5A)
                {
                    if (idb > -1)
                    {
                        ide = i;
                        break;//多个包头时，取前面包头截至下个包头之间的数据作为数据包
                    }
                    idb = i;
                }
            }
            if (ide > 0 && _indexOf(cacheBytes) < 0)
            {//包头无法解析时，包头后面有多个，去除最前一个包里面的内容，后续递归再行处理
                // If the first frame's command byte is 0x52 and the buffer holds fewer than 64
                // bytes, the buffer is kept as it is to wait for more data.
                if (cacheBytes.Length > idb + 4 && cacheBytes[idb + 4] == 0x52 && cacheBytes.Length < 64)
                    return;//单次支付时，可能Ms500状态结果先返回，暂时不处理
                Log.Write(LogType.刷脸支付, "跳过异常数据", "ide=" + ide.ToString());
                cacheBytes = cacheBytes.Skip(ide).ToArray();
            }
        }

        private static void ExecResultMessage(byte[] data)
        {
            Log.Write(LogType.刷脸支付, "FacePay", "[执行解析]" + bytesToHexString(data, false));

            // Sequence number from bytes 1 and 2, high byte first; a reply to an earlier or
            // cancelled payment is ignored here.
            int iPayId = data[1] * 256 + data[2];//帧序号
            if (iPayId != PayId)
            {
                Log.Write(LogType.刷脸支付, "FacePay", "[解析异常]：" + string.Format("返回帧序号{0}，与当前帧序号{1}不一致，判断为非本次扣费操作，不再处理", iPayId, PayId));
                return;
            }
            // Byte 4 is the command and byte 7, the first payload byte, is the status code.
            byte cmd = data[4];
            byte code = data[7];
            if (cmd == 0x52)
            {//扣费结果指令
                // Any status from a 0x52 result frame becomes ResultCode, which StartPay's loop
                // then acts on.
                ResultCode = code;
                if (code == 0x00)
                {
                    string[] resultData = new string[4];
                    byte[] userIdBool = new byte[10];
                    // Success payload: 10-byte user id, 4-byte amount, 4-byte order number, 7-byte
                    // serial; it needs at least 33 bytes of frame. Amount and order number are
                    // big-endian, as the amount is sent, so they are reversed for BitConverter.
                    Array.ConstrainedCopy(data, 8, userIdBool, 0, 10);
                    resultData[0] = bytesToHexString(userIdBool,false);//用户ID
                    byte[] amt = new byte[4];
                    Array.ConstrainedCopy(data, 18, amt, 0, 4);
                    Array.Reverse(amt);
                    resultData[1] = BitConverter.ToInt32(amt, 0).ToString();//订单金额
                    byte[] orderBool = new byte[4];
                    Array.ConstrainedCopy(data, 22, orderBool, 0, 4);
                    Array.Reverse(orderBool);
                    resultData[2] = BitConverter.ToInt32(orderBool, 0).ToString();//订单号
                    byte[] codeByte = new byte[7];
                    Array.ConstrainedCopy(data, 26, codeByte, 0, 7);
                    resultData[3] = bytesToHexString(codeByte,false);//支付平台流水号
                    ResultMsg = string.Join("|", resultData);
                }
            }
            else if (cmd == 0x54)
            {//查询命令应答指令
                if (code == 0x00)
                {
                    // A successful 0x54 reply is turned into the cancelled state 254, ending
                    // StartPay with "FFFE".
                    ResultCode = 254;//停止支付命令
                }
            }
            Log.Write(LogType.刷脸支付, "FacePay", "[解析结果]：" + string.Format("ResultCode={0},ResultMsg={1}", ResultCode,ResultMsg));
        }

        /// <summary>
        /// Returns the index of the first 0x5A only if a complete frame starting there is already
        /// buffered, otherwise -1; it never searches past that first 0x5A. For a header at 0 with
        /// length 4, the buffer needs at least 12 bytes.
        /// </summary>
        private static int _indexOf(byte[] bs)
        {
            if (bs.Length < 7)
                return -1;
            for (int i = 0; i < bs.Length; i++)
            {
                if (bs[i] == 0x5A)
                {
                    if (bs.Length < i + 8)
                        return -1;
                    int size = bs[i + 5] * 256 + bs[i + 6] + 9 - 1;
                    if (bs.Length < i + size)
                        return -1;
                    return i;
                }
            }
            return -1;
        }
        /// <summary>
        /// Uppercase two-digit hex with no separators, used for logging and for the user id and
        /// serial fields.
        /// </summary>
        private static string bytesToHexString(byte[] bArray, bool reverse = false)
        {
            if (reverse)
                bArray = bArray.Reverse().ToArray();
            StringBuilder sb = new StringBuilder();
            foreach (byte b in bArray)
            {
                sb.Append(string.Format("{0:X2}", b));
            }
            return sb.ToString();
        }

        /// <summary>
        /// Sums every byte after the 0x5A header and returns the two's-complement low byte, so
        /// bytes 1 to the end add up to 0 mod 256. Cancel frame 5A 00 02 01 A4 00 00: 2 + 1 + 164 =
        /// 167, and 256 - 167 = 89 (0x59); a sum divisible by 256 gives 256, which casts to 0.
        /// </summary>
        private static byte LRC(byte[] data)
        {
            int sum = 0;
            for (int i = 1; i < data.Length; i++)
            {
                sum += data[i];
            }
            return (byte)(0x100 - (sum % 0x100));
        }
    }
}
