using System.Collections.Generic;

namespace CashRegisterApp.HtmlMqttNotify.Components.TransData
{
    /// <summary>
    /// MQTT配置类
    /// </summary>
    public class MqttConfigData
    {
        /// <summary>
        /// Property names are lowercase so they match the JSON keys directly, with no name mapping.
        /// </summary>
        public string mqttType { get; set; }
        public string deviceCredential { get; set; }
    }

    /// <summary>
    /// MQTT配置类
    /// </summary>
    public class MqttConfig
    {
        /// <summary>
        ///  MQTT服务IP
        /// </summary>
        public string host { get; set; }

        /// <summary>
        ///  MQTT服务端口
        /// </summary>
        public string port { get; set; }

        /// <summary>
        ///  用于唯一识别客户端订阅的ID
        /// </summary>
        public string clientId { get; set; }

        /// <summary>
        /// MQTT服务器用户名
        /// mqtt://IP:PORT/?
        /// 格式是:{organizationID}+"-"+userName
        /// 对于服务端部署架构为1的组织，从组织2D码中扫描到loginAccount，userName=loginAccount。
        /// 对于微服务部署架构的组织，userName =tmEvmemexId 。
        /// </summary>
        public string userName { get; set; }

        /// <summary>
        /// MQTT服务器密码 格式:sha1(“CLIENT_ID=”+客户端ID+“:USERNAME=”+用户名 + “:PASSWORD”+密码）
        /// 对于服务端部署架构为1的组织，passWord =[SHA1加密]（“CLIENT_ID=（loginAccount 转账户员工id）+ “:USERNAME =”（organizationID）+“-” （loginAccount）+“:PASSWORD =”*** (password )
        /// 对于微服务部署架构的组织，passWord  =[SHA1加密]（“CLIENT_ID=（userName 转底账户id）+ “:USERNAME=”+（tmEvmemexId 转底账户id ）+“:PASSWORD ”+**** (password)
        /// </summary>
        public string passWord { get; set; }

        /// <summary>
        /// 主题：loginAccount（loginAccount 转账户员工id）
        /// </summary>
        public string topicName { get; set; }
    }

    /// <summary>
    /// mqtt 结果返回
    /// </summary>
    public class MqttResult
    {
        /// <summary>
        /// 结果对象
        /// </summary>
        public object data { get; set; }

        /// <summary>
        /// mqtt 结果集
        /// </summary>
        public MqttResultData resultData { get; set; }

        /// <summary>
        /// 返回码
        /// </summary>
        public string resultCode { get; set; }

        /// <summary>
        /// 返回值描述
        /// </summary>
        public string resultMsg { get; set; }
    }

    /// <summary>
    /// mqtt结果集
    /// </summary>
    public class MqttResultData
    {
        /// <summary>
        /// 基础normal 询订废
        /// ·BASE :基础数据
        ///·NORMAL :同步订单
        ///·CANCEL :订单已作废
        ///·INQUIRY问询订单处理结果
        /// </summary>
        public string mqttType { get; set; }

        /// <summary>
        /// 当前时间戳
        /// </summary>
        public long sysCurrentTimestamp { get; set; }
    }

    /// <summary>
    /// mqttid信息
    /// </summary>
    public class MqttIdInfo
    {
        /// <summary>
        /// mqtt id
        /// </summary>
        public long mqttId { get; set; }

        /// <summary>
        /// A timestamp held as a long. Its unit is not stated in the message shapes.
        /// </summary>
        public long mqttSendTime { get; set; }

        /// <summary>
        /// 台卡号屏蔽商户流水号
        /// </summary>
        public string toObject { get; set; }

        /// <summary>
        /// 订单类型（SERVICE :服务订单/#DELETE :已作废
        /// </summary>
        public string orderType { get; set; }

        /// <summary>
        /// 是否囊均订单（Y :是/N :否）
        /// </summary>
        public string isMealOrder { get; set; }
    }

    /// <summary>
    /// mqttmessage
    /// </summary>
    public class MqttMessage
    {
        /// <summary>
        /// 传送
        /// </summary>
        public string templateId { get; set; }

        /// <summary>
        /// mqtt模板类型
        ///·cashierPush : 前收银提醒
        ///·cusPopPush:顾客展示弹框提示
        ///·deskTopPush:桌面提醒
        ///·waiterPush服务生提醒
        ///·designatedPopWaiterPush:点名提醒
        ///·deliveryPush外卖接单提醒
        ///·comboWithoutMainProductTip:套餐选购提示
        ///·barCallPopPush:酒水制作异常提醒
        ///收银提醒：6001
        ///顾客展示弹框提示：7001
        ///桌面提醒：8001
        ///服务生提醒：9001/9002/9003
        ///点名：10001
        ///外卖订单提醒：11001
        ///套餐选购提示：12001
        ///酒水制作异常提醒：13001
        ///异常预警：99001
        ///终端同步：14001
        ///商户签到成功，通知收银设备发起报签：14002
        /// </summary>
        public string templateType { get; set; }

        /// <summary>
        /// 传送标记 Y代表删除
        /// </summary>
        public string toObject { get; set; }

        /// <summary>
        /// A string flag. No value set is fixed by these shapes.
        /// </summary>
        public string delStatus { get; set; }

        /// <summary>
        /// 预警记录id当模板id为 99001- 异常预警时，该字段为必输，其他情况下可不输。
        /// </summary>
        public string warningType { get; set; }

        /// <summary>
        /// mqtt id
        /// </summary>
        public long mqttId { get; set; }

        /// <summary>
        /// 发送时间
        /// </summary>
        public long mqttSendTime { get; set; }

        /// <summary>
        /// mqtt 订阅内容
        /// </summary>
        public string playLoadStr { get; set; }

        /// <summary>
        /// 发送时间xx
        /// </summary>
        public string sendTime { get; set; }

        /// <summary>
        /// 发送id
        /// </summary>
        public string sendId { get; set; }

        /// <summary>
        /// 外部交易编号签到成功时不传
        /// </summary>
        public string outTransId { get; set; }

        /// <summary>
        /// Identifier of a cashier, carried as a string.
        /// </summary>
        public string openCashierId { get; set; }

        /// <summary>
        /// A string identifier. Its uniqueness is not enforced here.
        /// </summary>
        public string uuid { get; set; }

        /// <summary>
        /// 接收消息 
        /// </summary>
        public string msg { get; set; }

        /// <summary>
        /// 物料信息：id和数量
        /// </summary>
        public List<GoodsCountItem> list { get; set; } = new List<GoodsCountItem>();
    }

    /// <summary>
    /// 物料行
    /// </summary>
    public class GoodsCountItem
    {
        /// <summary>
        /// The list defaults to an empty list, so a message without list entries deserializes to an
        /// empty collection rather than null, unless the JSON sends null explicitly.
        /// </summary>
        public long goodsId { get; set; }

        /// <summary>
        /// 物料数量
        /// </summary>
        public double goodsCount { get; set; }

        /// <summary>
        /// 父类id
        /// </summary>
        public long parentGoodsId { get; set; }

        /// <summary>
        /// 发送时间
        /// </summary>
        public long mqttSendTime { get; set; }

        /// <summary>
        /// 绑定库房物料
        /// </summary>
        public List<WarehpuseInfo> warehouse { get; set; } = new List<WarehpuseInfo>();

    }
    /// <summary>
    /// 绑定库房物料信息
    /// </summary>
    public class WarehpuseInfo
    {
        /// <summary>
        /// mqtt中物料数量
        /// </summary>
        public double goodsCount { get; set; }

        /// <summary>
        /// 绑定库房id
        /// </summary>
        public long warehouseId { get; set; }

        /// <summary>
        /// TM中 物料id
        /// </summary>
        public long goodsId { get; set; }
    }

    /// <summary>
    /// 询问mqtt信息-入参
    /// </summary>
    public class QueryWaitReplyParams : BaseParams
    {
        /// <summary>
        /// 终端id
        /// </summary>
        public string tmEvmemexId { get; set; }

        /// <summary>
        /// mqtt id列表
        /// </summary>
        public long[] mqttIdList { get; set; }
    }
}
