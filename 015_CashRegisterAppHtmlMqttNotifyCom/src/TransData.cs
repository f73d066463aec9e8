/*
 * Plain data classes that Newtonsoft.Json fills from, or writes to, the JSON exchanged with the
 * server and the broker, so field names must match the JSON keys. MqttMessage is the payload model
 * used by mqttExec, MqttIdInfo a narrower view read by CheckTimeOut, QueryWaitReplyParams the body
 * of the poll and acknowledgement requests, and MqttResult their response.
 */
using System.Collections.Generic;

namespace CashRegisterApp.HtmlMqttNotify.Components
{
    namespace TransData
    {
        /// <summary>
        /// 长短连接统一推送消息体
        /// </summary>
        public class MqttMessage
        {
            /// <summary>
            /// Set by mqttExec with the raw payload for buffered "03" messages, not expected in
            /// incoming JSON.
            /// </summary>
            public string playLoadStr;
            public string msg;
            public string uuid;
            public string outTransId;
            public string orderType;
            public string orderAmt;
            public string toObject;
            public string setSn;
            public string shopId;
            public string cashierId;
            public string openCashierId;
            public string payType;
            /// <summary>
            /// 0 means no id: such messages are neither acknowledged nor deduplicated.
            /// </summary>
            public long mqttId;
            /// <summary>
            /// Read as milliseconds when it has 13 digits, otherwise as seconds; CheckTimeOut
            /// always divides the difference by 1000.
            /// </summary>
            public long mqttSendTime;
            /// <summary>
            /// Stock-count items carried by "03" messages; ProcessCountChangeMsg also fills it for
            /// the combined batch.
            /// </summary>
            public List<GoodsCountItem> list;
        }

        /// <summary>
        /// Only the fields CheckTimeOut needs; other payload keys are ignored on parsing.
        /// </summary>
        public class MqttIdInfo
        {
            public long mqttId;
            public long mqttSendTime;
            public string orderType;
            public string toObject;
            public string isMealOrder;
        }

        /// <summary>
        /// 商品数量变更实体
        /// </summary>
        public class GoodsCountItem
        {
            /// <summary>
            /// Copied from the enclosing message by ExecCountChange and used to drop older updates
            /// for the same goodsId.
            /// </summary>
            public long mqttSendTime;
            public string goodsId;//商品id
            public int goodsCount;//库存数量
        }

        /// <summary>
        /// MQTT连接配置
        /// </summary>
        public class MqttConfig
        {
            /// <summary>
            /// 服务地址
            /// </summary>
            public string host;
            /// <summary>
            /// 端口
            /// </summary>
            public string port;
            /// <summary>
            /// 客户端编号
            /// </summary>
            public string clientId;
            /// <summary>
            /// 用户名
            /// </summary>
            public string userName;
            /// <summary>
            /// 密码
            /// </summary>
            public string passWord;
            /// <summary>
            /// 订阅主题key地址
            /// </summary>
            public string topicName;
        }
        /// <summary>
        /// MQTT连接配置
        /// </summary>
        public class MqttConfigData
        {
            /// <summary>
            /// MQTT节点类型
            /// </summary>
            public string mqttType;
            /// <summary>
            /// 连接认证凭据
            /// </summary>
            public string deviceCredential;
        }

        /// <summary>
        /// 客户端线程查询所获MQTT消息参数
        /// </summary>
        public class QueryWaitReplyParams
        {
            public string appSn;
            public string shopId;
            public string cashierId;
            public string systemType;//WINDOWS MAC
            public string appType;//CASHIER\HUOJIAN\VIP
            public string tmEvmemexId;
            public string mchntCd;
            public string channelType;
            public string appNo;
            public string version;
            /// <summary>
            /// MAC over appSn, cashierId, channelType, mchntCd and shopId; the other fields are not
            /// covered.
            /// </summary>
            public string sign;
            /// <summary>
            /// Empty for polls and the time query, one id for an acknowledgement.
            /// </summary>
            public long[] mqttIdList;
        }

        public class MqttResult
        {
            public string resultCode;
            public string resultMsg;
            public MqttResultData resultData;
            /// <summary>
            /// Holds the JSON array of payload strings, or "[]" when none are waiting.
            /// </summary>
            public object data;
        }

        public class MqttResultData
        {
            /// <summary>
            /// Server time in milliseconds since the epoch; 0 leaves the client's estimate
            /// unchanged.
            /// </summary>
            public long sysCurrentTimestamp;
            public string appNo;
            /// <summary>
            /// Compared with the current mqttType on each poll; a different non-empty value forces
            /// a reconnect.
            /// </summary>
            public string mqttType;
            public List<string> lstUpgradeURL;
        }


    }
}
