/*
 * Forwards a business message received over MQTT to a local-network HTTP endpoint, and keeps
 * failed messages on disk for later retries. Exec unwraps the payload through PostByMqttStr: the
 * outer JSON holds an inner JSON string with the target endpoint and form fields, which are
 * URL-encoded and posted. If a post fails twice, the raw payload is written to a LANTransData
 * folder named by its send time. A single background thread, started lazily by Exec and shared
 * through a static field, re-posts the stored files every five minutes and deletes those that
 * succeed or cannot be parsed.
 */
using CashRegisterApp.Common.LogManager;
using CashRegisterApp.Common.NetWork;
using CashRegisterApp.Common.Tools;
using Newtonsoft.Json;
using System;
using System.IO;
using System.Net;
using System.Text;
using System.Threading;

namespace CashRegisterApp.HtmlMqttNotify.Components
{
    /// <summary>
    /// All members are static, so the background thread and the on-disk retry folder are shared by
    /// every caller.
    /// </summary>
    internal class LANTransData
    {
        /// <summary>
        /// 队列处理线程
        /// </summary>
        private static Thread ThreadExec;

        /// <summary>
        /// 转发消息
        /// </summary>
        public static void Exec(String playLoadStr)
        {
            try
            {
                // A failed post is retried once after a three-second pause, and stored on disk
                // only if both attempts fail.
                Boolean postSuccess = PostByMqttStr(playLoadStr);
                if (!postSuccess)
                {
                    //首次等待3秒再发送

                    Thread.Sleep(3000);
                    //再次提交
                    postSuccess = PostByMqttStr(playLoadStr);
                }
                if (!postSuccess)
                {
                    AddPayLoadStrToLocal(playLoadStr);
                }
                // The retry thread is started here even after a successful post, so the first call
                // to Exec starts it.
                ThreadPayLoadStrToLocalExec();
            }
            catch (Exception e)
            {
                // Parse errors thrown by PostByMqttStr land here, so such a payload is neither
                // retried nor stored, and the thread is not started on that call.
                Log.Write(LogType.ERROR, "转发MQTT消息至本地服务器", e.Message);
            }
        }

        /// <summary>
        /// 解析报文，且转发
        /// </summary>
        /// <param name="playLoadStr">报文信息</param>
        /// <returns>结果</returns>
        private static Boolean PostByMqttStr(String playLoadStr)
        {
            //先校验是否开启了数据转发功能
            IniHelper iniHelper = new IniHelper(AppDomain.CurrentDomain.BaseDirectory + @"\saas_bak.dat");
            String enable = iniHelper.ReadIniFile("LANTransData", "Enable");
            // Only the exact value "0" disables forwarding; a missing key or any other value lets
            // it go ahead.
            if ("0".Equals(enable))
            {
                Log.Write(LogType.INFO, "LANTransData", "转发已关闭，中止执行");
                // Returning true while forwarding is disabled makes callers treat the message as
                // delivered, so nothing is stored or retried.
                return true;
            }
            MqttLANTransData mqttBean = JsonConvert.DeserializeObject<MqttLANTransData>(playLoadStr);
            if (mqttBean == null)
            {
                throw new Exception("解析MQTT数据失败");
            }
            // The json property is itself a JSON string, so it is deserialized a second time to
            // get the real request fields.
            LANTransDataInfo lANTransDataInfo = JsonConvert.DeserializeObject<LANTransDataInfo>(mqttBean.json);
            if (lANTransDataInfo == null)
            {
                throw new Exception("解析JSON报文失败");
            }
            StringBuilder sBuilder = new StringBuilder();
            sBuilder.Append("xmlString=");
            sBuilder.Append(WebUtility.UrlEncode(lANTransDataInfo.xmlString));
            sBuilder.Append("&dataType=");
            sBuilder.Append(WebUtility.UrlEncode(lANTransDataInfo.dataType));
            sBuilder.Append("&shopId=");
            sBuilder.Append(WebUtility.UrlEncode(lANTransDataInfo.shopId));
            sBuilder.Append("&dateTime=");
            sBuilder.Append(WebUtility.UrlEncode(lANTransDataInfo.dateTime));
            Request requestHttp = new Request();
            // The URL is endpoint and op joined by a slash, posted as form data with a 10000 ms
            // timeout.
            String resQSStr = requestHttp.PostFormData(lANTransDataInfo.endpoint + "/" + lANTransDataInfo.op, sBuilder.ToString(), 10000);
            // Only a response text containing a web or socket exception name counts as a failure;
            // any other text, including an error body from the server, counts as success.
            if (resQSStr.IndexOf("System.Net.WebException:") != -1 || resQSStr.IndexOf("System.Net.Sockets.SocketException") != -1)
            {
                return false;
            }
            return true;
        }

        /// <summary>
        /// 转发消息写入到文件()
        /// </summary>
        /// <param name="playLoadStr"></param>
        private static void AddPayLoadStrToLocal(String playLoadStr)
        {
            try
            {
                String path = AppDomain.CurrentDomain.BaseDirectory + @"\LANTransData\";
                if (!Directory.Exists(path))
                {
                    Directory.CreateDirectory(path);
                }
                MqttLANTransData mqttBean = JsonConvert.DeserializeObject<MqttLANTransData>(playLoadStr);
                // The file name is the numeric mqttSendTime, so a later payload with the same send
                // time replaces the earlier file.
                File.WriteAllText(path + mqttBean.mqttSendTime, playLoadStr);
            }
            catch (Exception e)
            {
                Log.Write(LogType.ERROR, "AddPayLoadStrToLocal", e.Message);
            }
        }

        /// <summary>
        /// 异步执行线程
        /// </summary>
        private static void ThreadPayLoadStrToLocalExec()
        {
            // Once the field is set, later calls return at once, so at most one retry loop is
            // started by this path.
            if (ThreadExec != null)
            {
                return;
            }
            ThreadExec = new Thread(new ThreadStart(ThreadExecHandler));
            ThreadExec.IsBackground = true;
            ThreadExec.Priority = ThreadPriority.Lowest;
            ThreadExec.Start();
        }

        /// <summary>
        /// 每隔5分钟执行一次
        /// </summary>
        private static void ThreadExecHandler()
        {
            String path = AppDomain.CurrentDomain.BaseDirectory + @"\LANTransData\";
            if (!Directory.Exists(path))
            {
                Directory.CreateDirectory(path);
            }
            while (true)
            {
                // The pause of 300000 ms (five minutes) comes before each pass, including the
                // first one.
                Thread.Sleep(300000);
                try
                {
                    String[] filePaths = Directory.GetFiles(path);
                    for (int i = 0; i < filePaths.Length; i++)
                    {
                        String txtPlayLoadStr = File.ReadAllText(filePaths[i]);
                        try
                        {
                            Log.Write(LogType.INFO, "补偿转发数据", "数据地址[" + filePaths[i] + "]");
                            Boolean postSuccess = PostByMqttStr(txtPlayLoadStr);
                            if (!postSuccess)
                            {
                                Log.Write(LogType.INFO, "补偿转发数据", "数据地址[" + filePaths[i] + "]，网络错误，中断执行");
                                // A network failure stops the whole pass, leaving this file and
                                // the rest for the next pass five minutes later.
                                break;
                            }
                            File.Delete(filePaths[i]);
                            Log.Write(LogType.INFO, "补偿转发数据", "数据地址[" + filePaths[i] + "]，转发成功！");
                        }
                        catch (Exception tryE)
                        {
                            // A file whose content throws while parsing or posting is deleted, so
                            // it is not tried again on every pass.
                            File.Delete(filePaths[i]);
                            Log.Write(LogType.INFO, "补偿转发数据", "数据地址[" + filePaths[i] + "]，数据异常，删除文件！ERROR=[" + tryE.Message + "]");
                        }

                    }
                }
                catch (Exception e)
                {
                    Log.Write(LogType.ERROR, "PayLoadStrToLocalThreadExec", e.Message);
                }
            }
        }
    }

    /// <summary>
    /// Outer shape of the MQTT payload; mqttSendTime also names the retry file on disk.
    /// </summary>
    public class MqttLANTransData
    {
        /// <summary>
        /// 订单编号【具有唯一性】(MQTT可以不返回此属性--此属性设置为预留接口)
        /// 备注：MQTT发送方不用关注此属性（此属性设置为预留接口）
        /// </summary>
        public String orderNo { get; set; }

        /// <summary>
        /// 业务类型（MQTT可以不返回此属性--此属性设置为预留接口）
        /// </summary>
        public String businessType { get; set; }

        /// <summary>
        /// 业务数据转发指令
        /// </summary>
        public String json { get; set; }

        /// <summary>
        /// 发送MQTT消息时间
        /// </summary>
        public long mqttSendTime { get; set; }
    }
    /// <summary>
    /// Inner request carried in the json property; endpoint and op build the URL, and the other
    /// four fields become form values.
    /// </summary>
    public class LANTransDataInfo
    {
        /// <summary>
        /// 数据类型
        /// </summary>
        public String dataType { get; set; }

        /// <summary>
        /// 时间戳
        /// </summary>
        public String dateTime { get; set; }

        /// <summary>
        /// 门店ID
        /// </summary>
        public String shopId { get; set; }

        /// <summary>
        /// XML消息体
        /// </summary>
        public String xmlString { get; set; }

        /// <summary>
        /// 请求地址
        /// </summary>
        public String endpoint { get; set; }

        /// <summary>
        /// 方法
        /// </summary>
        public String op { get; set; }
    }
}
