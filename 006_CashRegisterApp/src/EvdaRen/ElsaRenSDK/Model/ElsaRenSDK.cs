using Newtonsoft.Json;
using System.Net.Http;
using CashRegisterApp.Common.NetWork;
using Newtonsoft.Json.Linq;
using CashRegisterApp.Common.LogManager;
using CashRegisterApp.Common.Entity;
using CashRegisterApp.Common.AppConfig;

namespace EvdaRen.ElsaRenSDK.Model
{
    /**
	     * 识别模式选择
	     */
    public enum MarkType
    {
        /** 无任务 */
        NoAction = 0,
        /** 进入匹配模式 */
        MatchOut = 2,
        /** 进入搜索模式  */
        Search = 4,
        /** 进入学习模式 */
        StudyMode = 9
    };

    /**
	     * 系统 “进入学习模式” 时的各种状态 定义
	     *
	     * 进入学习模式时，系统状态机状态
	     */
    public enum SetStudyModeType
    {
        /** 合并  */
        Merger = 0,
        /**  替换 */
        Replace = 1
    };

    /**
	     * 企业版识别结果匹配方式
	     */
    public enum MatchingType
    {
        /** 自动匹配方式 */
        Auto = 0,
        /** 强制匹配方式 */
        Forcibly = 1,
    };

    /**
     * 匹配模式下，系统性能选择
     *
     */
    public enum PerformanceModeType
    {
        /** 平衡模式 */
        BalancedMode = 0,
        /** 高效模式 */
        EfficientMode = 1
    };

    /**
	     * 读取系统Replay Code 类型定义
	     */
    public enum ReplyCodeType
    {
        /**返回操作未知错误*/
        ErrUnknown = 0,
        /**成功*/
        Success = 1,
        /**尚未初始化,执行其他指令返回此错误。请先调用init接口*/
        ErrNotInit = 1001,
        /**初始化失败*/
        ErrInit = 1002,
        /**接口调用参数检测不通过,请根据VUED返回的详细结果码意义核查开发过程*/
        ErrParams = 1003,
        /**获取VUED版本信息失败*/
        ErrVersionInfo = 1004,
        /**设置VUED配置相关信息失败*/
        ErrSetConfig = 1005,
        /**调用失败，指令超出工作模式支持范围*/
        ErrNotSupport = 1006,
        /**序列号错误(授权、识别)*/
        ErrReplaceSn = 2001,
        /**尚未授权序列号*/
        ErrNotActivate = 2002,
        /**序列号授权失败*/
        ErrActivate = 2003,
        /** 获取设备硬件信息失败 */
        ErrDeviceInfo = 2004,
        /**序列号授权已经过期，需要续费联系供应商*/
        ErrActivateExpired = 2005,
        /** 更改注册机系统日期，致使该机器上产品无法运行 */
        ErrSystemTime = 2006,
        /** Vued ai-core(识别模块)初始化失败 */
        ErrNotLoadSo = 3001,
        /**后台ai未启动，应该先startai*/
        ErrLoadSo = 3002,
        /**Vued ai-core引擎尚未初始化(调用initsoai接口)*/
        ErrNotInitSo = 3003,
        /**Vued ai-core引擎初始化失败*/
        ErrInitSo = 3004,
        /**Vued ai-core内部未知错误*/
        ErrAi = 3005,
        /**识别产生异常*/
        ErrNotIdentify = 3006,
        /**摄像头尚未打开*/
        ErrCamera = 4001,
        /** 输入图片非法，相关函数检查 */
        ErrImage = 4002,
        /**本地PLU文件产生错误*/
        ErrInitPluData = 5001,
        /**图像品相匹配数据初始化失败*/
        ErrInitIconMatch = 5002,
        /**图像品相匹配识别异常*/
        ErrIconMatch = 5003,
        /**PLU编号不存在*/
        ErrPluNotExist = 5004,
        /** PLU编号被锁定，不允许编辑 */
        ErrPluLock = 5005,
        /** 设置PLU失败 */
        ErrPluSetInfo = 5006,
        /**网络通信失败*/
        ErrNetwork = 6001
    };

    /**
	     *
	     * 秤读取状态定义
	     *
	     */
    public enum WeightStatusType
    {
        /** 不稳定 */
        Unstable = 0,
        /** 稳定 */
        Stable = 1,
        /** 秤读取错误  */
        Error = 2,
        /** 超重 */
        Overload = 3,
        /** 低于最小重量  */
        Underload = 4
    };

    /**
	     * 价格单位类型
	     */
    public enum PriceUnitType
    {
        /** 按重量计算的价格 */
        Weight = 0,
        /** 按个计算的价格 */
        Number = 1
    };
}
