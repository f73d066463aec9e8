using System.Collections.Generic;
using System.Runtime.Serialization;

namespace CashRegisterApp.Common.TransData.KDS.ReqAndRspDatas
{
    /// <summary>
    /// 所有接口公共请求参数
    /// </summary>
    [DataContract]
    public class BaseReqData
    {
        /// <summary>
        /// Common fields sent with every KDS request; only members marked DataMember are
        /// serialized.
        /// </summary>
        [DataMember]
        public string appSn { get; set; }

        [DataMember]
        public string systemType { get; set; }

        [DataMember]
        public string appType { get; set; }

        [DataMember]
        public string padAppSn { get; set; }

        [DataMember]
        public string version { get; set; }

        /// <summary>
        /// checkTerm has no comment of its own; its meaning is set by the receiving side.
        /// </summary>
        [DataMember]
        public bool checkTerm { get; set; }
    }

    /// <summary>
    /// 多次完成标记请求类
    /// </summary>
    [DataContract]
    public class BatchKDSDishFinishReqData : BaseReqData
    {
        /// <summary>
        /// Kds所在机身IP
        /// </summary>
        [DataMember]
        public string kdsIpAddress { get; set; }
        /// <summary>
        /// Kds终端唯一Id
        /// </summary>
        [DataMember]
        public string tmEvmemexId { get; set; }


        /// <summary>
        /// deviceSn is kept apart from appSn and padAppSn; fill each on its own.
        /// </summary>
        [DataMember]
        public string deviceSn { get; set; }

        /// <summary>
        /// 当前Kds终端语言环境
        /// </summary>
        [DataMember]
        public string language { get; set; }

        /// <summary>
        /// 当前Kds 终端标注操作场景类型 0---------出餐器操作
        ///                              1--------其他方式操作
        /// </summary>
        [DataMember]
        public string operateSceneType { get; set; }

        /// <summary>
        /// Kds打印机是否支持打印状态获取
        /// </summary>
        [DataMember]
        public string kdsSupportPrint { get; set; }

        /// <summary>
        /// 是否通知DCb端
        /// </summary>
        [DataMember]
        public bool isNoticeDCB { get; set; }

        /// <summary>
        /// Each entry reports finished dishes for one order; a null list sends no operations.
        /// </summary>
        [DataMember]
        public List<KDSDishFinishReqData> operateList { get; set; }
    }

    /// <summary>
    /// 取消菜品请求
    /// </summary>
    [DataContract]
    public class CancelKDSDishReqData
    {
        /// <summary>
        /// 第三方平台订单ID 如：饿了么订单ID
        /// </summary>
        [DataMember]
        public string thirdOrderNo { get; set; }

        /// <summary>
        /// 堂食平台订单ID
        /// </summary>
        [DataMember]
        public string orderNo { get; set; }

        /// <summary>
        /// 第三方平台菜品流水号
        /// </summary>
        [DataMember]
        public List<string> thirdDetailList { get; set; }

        /// <summary>
        /// 堂食平台菜品流水号
        /// </summary>
        [DataMember]
        public List<long> detailList { get; set; }

        /// <summary>
        /// 餐桌编号
        /// </summary>
        [DataMember]
        public string tableEvmemexId { get; set; }

        /// <summary>
        /// Kds登陆终端ID
        /// </summary>
        [DataMember]
        public string appSn { get; set; }

        /// <summary>
        /// 菜品动作集合
        /// </summary>
        [DataMember]
        public List<DishOperateData> dishOperateList { get; set; }

        /// <summary>
        /// 是否通知DCb端
        /// </summary>
        [DataMember]
        public bool isNoticeDCB { get; set; }


    }

    /// <summary>
    /// No DataContract is on this class, so the data contract serializer writes all public
    /// properties; the counts are doubles so weighed dishes can be partial.
    /// </summary>
    public class DishOperateData
    {
        /// <summary>
        /// 是否打印
        /// </summary>
        public string canPrint { get; set; }

        /// <summary>
        /// 菜品流水
        /// </summary>
        public long detailNo { get; set; }

        /// <summary>
        /// 菜品名称（取消、退菜时传）
        /// </summary>
        public string dishName { get; set; } = "";

        /// <summary>
        ///堂食点单详情流水号
        /// </summary>
        public string thirdDetailNo { get; set; } = "";

        /// <summary>
        /// 点单份数
        /// </summary>
        public double dishStartCount { get; set; }

        /// <summary>
        /// 菜品已配菜数量
        /// </summary>
        public double dishPeiCount { get; set; }

        /// <summary>
        /// 菜品待制作数量
        /// </summary>
        public double dishWaitMakeCount { get; set; }

        /// <summary>
        /// 菜品待传菜数量
        /// </summary>
        public double dishWaitTranferCount { get; set; }

        /// <summary>
        /// 菜品完成数量
        /// </summary>
        public double dishCompleteCount { get; set; }

        /// <summary>
        /// 改变数量 此字段为退菜或者复原的数量
        /// </summary>
        public double currentChangeCount { get; set; }

        /// <summary>
        /// 当前改变后数量
        /// </summary>
        public double currentRemainingCount { get; set; }

        /// <summary>
        /// 超时时间
        /// </summary>
        public int overTimeSeconds { get; set; }
    }

    /// <summary>
    /// 获取叫号记录请求
    /// </summary>
    public class GetCallMealRecordReqData : BaseReqData
    {
        /// <summary>
        /// pd(准备中)/m(已完成)/mp(多次完成)/all(所有) 不传则为准备中及制作完成的
        /// </summary>
        public string Tab { get; set; }

        /// <summary>
        /// 加载更多时用作上一页的最后一条记录时间 时间格式:2017-04-18 08:58:49 不加载更多时不传
        /// </summary>
        public string BeginTime { get; set; }

        /// <summary>
        /// desc： 倒序，asc 顺序
        /// </summary>
        public string SortType { get; set; }
    }

    /// <summary>
    /// 叫号记录请求
    /// </summary>
    public class CallMealRecordReqData : BaseReqData
    {
        /// <summary>
        /// 订单号
        /// </summary>
        public string OrderNo { get; set; }
    }

    /// <summary>
    /// 修改菜品数量请求类
    /// </summary>
    [DataContract]
    public class KDSChangeDishCountReqData
    {
        /// <summary>
        /// 第三方平台订单ID 如：饿了么订单ID
        /// </summary>
        [DataMember]
        public string thirdOrderNo { get; set; }

        /// <summary>
        /// 堂食平台订单ID
        /// </summary>
        [DataMember]
        public string orderNo { get; set; }

        /// <summary>
        /// 第三方平台菜品流水号
        /// </summary>
        [DataMember]
        public string thirdDetailNo { get; set; }

        /// <summary>
        /// 堂食平台菜品流水号
        /// </summary>
        [DataMember]
        public long detailNo { get; set; }

        /// <summary>
        /// 餐桌编号
        /// </summary>
        [DataMember]
        public string tableEvmemexId { get; set; }

        /// <summary>
        /// The new dish count; a double, so weighed goods may be fractional.
        /// </summary>
        [DataMember]
        public double goodsCount { get; set; }

        /// <summary>
        /// 操作Kds唯一ID
        /// </summary>
        [DataMember]
        public string appSn { get; set; }
    }

    /// <summary>
    /// 菜品完成请求类
    /// </summary>
    [DataContract]
    public class KDSCompleteNumReqData
    {
        /// <summary>
        /// 第三方平台订单ID 如：饿了么订单ID
        /// </summary>
        [DataMember]
        public string thirdOrderNo { get; set; }

        /// <summary>
        /// 堂食平台订单ID
        /// </summary>
        [DataMember]
        public string orderNo { get; set; }

        /// <summary>
        /// 第三方平台菜品流水号
        /// </summary>
        [DataMember]
        public string thridDetailNo { get; set; }

        /// <summary>
        /// 堂食平台菜品流水号
        /// </summary>
        [DataMember]
        public long detailNo { get; set; }

        /// <summary>
        /// 套餐父菜品流水号
        /// </summary>
        [DataMember]
        public string pkgParentDetailNo { get; set; }

        /// <summary>
        /// 餐桌编号
        /// </summary>
        [DataMember]
        public string tableEvmemexId { get; set; }

        /// <summary>
        /// completeCount is a string here while the other counts are doubles; parse before
        /// arithmetic.
        /// </summary>
        [DataMember]
        public string completeCount { get; set; }

        /// <summary>
        /// 菜名 暂时不需要 传""
        /// </summary>
        [DataMember]
        public string goodsNm { get; set; }

        /// <summary>
        /// 操作Kds唯一ID
        /// </summary>
        [DataMember]
        public string appSn { get; set; }

        /// <summary>
        /// 点单份数
        /// </summary>
        [DataMember]
        public double dishStartCount { get; set; }

        /// <summary>
        /// 菜品已配菜数量
        /// </summary>
        [DataMember]
        public double dishPeiCount { get; set; }

        /// <summary>
        /// 菜品待制作数量
        /// </summary>
        [DataMember]
        public double dishWaitMakeCount { get; set; }

        /// <summary>
        /// 菜品待传菜数量
        /// </summary>
        [DataMember]
        public double dishWaitTranferCount { get; set; }

        /// <summary>
        /// 菜品完成数量
        /// </summary>
        [DataMember]
        public double dishCompleteCount { get; set; }
    }

    /// <summary>
    /// 菜品完成标记请求类
    /// </summary>
    [DataContract]
    public class KDSDishFinishReqData
    {
        /// <summary>
        /// 第三方平台订单ID 如：饿了么订单ID
        /// </summary>
        [DataMember]
        public string thirdOrderNo { get; set; }

        /// <summary>
        /// 堂食平台订单ID
        /// </summary>
        [DataMember]
        public string orderNo { get; set; }

        /// <summary>
        /// 堂食平台菜品流水号 (列表)
        /// </summary>
        [DataMember]
        public List<long> finishDetailList { get; set; } = new List<long>();

        /// <summary>
        /// 第三方平台菜品流水号 (列表)
        /// </summary>
        [DataMember]
        public List<string> finishThirdDetailList { get; set; } = new List<string>();

        /// <summary>
        /// 餐桌编号
        /// </summary>
        [DataMember]
        public string tableEvmemexId { get; set; }

        /// <summary>
        /// 操作Kds唯一ID
        /// </summary>
        [DataMember]
        public string appSn { get; set; }

        /// <summary>
        /// 菜品动作集合
        /// </summary>
        [DataMember]
        public List<DishOperateData> dishOperateList { get; set; }
        /// <summary>
        /// 是否打印 auto:获取打印机配置状态 yes 打印 no 不打印
        /// </summary>
        [DataMember]
        public string printType { get; set; }
        /// <summary>
        /// 当前Kds 终端标注操作场景类型 0---------出餐器操作
        ///                              1--------其他方式操作
        /// </summary>
        [DataMember]
        public string operateSceneType { get; set; }

        /// <summary>
        /// 延用原逻辑是否打印 auto:获取打印机配置状态 yes 打印 no 不打印
        /// </summary>
        [DataMember]
        public string canPrint { get; set; }
    }

    /// <summary>
    /// 顶部菜品信息请求
    /// </summary>
    [DataContract]
    public class KDSInfoReqData : BaseReqData
    {
        /// <summary>
        /// 自定义 标准化唯一标识
        /// </summary>
        [DataMember]
        public string tmEvmemexId { get; set; }

        /// <summary>
        /// IP地址
        /// </summary>
        [DataMember]
        public string ip { get; set; }

        /// <summary>
        /// 顶部显示菜品信息标签
        /// </summary>
        [DataMember]
        public string showProductInfo { get; set; } = "";

        /// <summary>
        /// 1顶部显示消息通知2全局显示消息通知
        /// </summary>
        [DataMember]
        public string msgFLag { get; set; }
    }

    /// <summary>
    /// Kds通知请求
    /// </summary>
    [DataContract]
    public class KDSNotifyReqData : BaseReqData
    {
        /// <summary>
        /// 第三方平台订单ID 如：饿了么订单ID
        /// </summary>
        [DataMember]
        public string thirdOrderNo { get; set; }

        /// <summary>
        /// 堂食平台订单ID
        /// </summary>
        [DataMember]
        public string orderNo { get; set; }

        /// <summary>
        /// 取单编号
        /// </summary>
        [DataMember]
        public string mealcode { get; set; }
    }

    /// <summary>
    /// 正在制作订单请求
    /// </summary>
    [DataContract]
    public class KDSOrderReqData
    {
        /// <summary>
        /// 第三方平台订单ID 如：饿了么订单ID
        /// </summary>
        [DataMember]
        public string thirdOrderNo { get; set; }

        /// <summary>
        /// 堂食平台订单ID
        /// </summary>
        [DataMember]
        public string orderNo { get; set; }

        /// <summary>
        /// 操作Kds唯一ID
        /// </summary>
        [DataMember]
        public string appSn { get; set; }
    }

    /// <summary>
    /// 收到Kds消息反馈请求类
    /// </summary>
    public class KdsReceiveMsgReqData : BaseReqData
    {
        /// <summary>
        /// Acknowledges one KDS message by its id.
        /// </summary>
        public string msgId { get; set; }
    }

    [DataContract]
    public class PushOrderInfoReqData : BaseReqData
    {
        /// <summary>
        /// actionType decides how the receiver reads the json payload.
        /// </summary>
        [DataMember]
        public string actionType { get; set; }

        [DataMember]
        public string json { get; set; }
    }

    [DataContract]
    public class WinFinishOrderReqData
    {
        [DataMember]
        public string appSn { get; set; }
        
        [DataMember]
        public string ip { get; set; }

        /// <summary>
        /// A batch of finished orders sent from this terminal with its address.
        /// </summary>
        [DataMember]
        public List<Models.FinishOrder> finishOrders { get; set; }
    }
}
