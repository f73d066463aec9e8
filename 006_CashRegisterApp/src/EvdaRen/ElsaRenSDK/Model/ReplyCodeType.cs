namespace EvdaRen.ElsaRenSDK.Model
{
    /// <summary>
    ///     应答异常结果码
    /// </summary>
    public enum ReplyCodeType
    {
        /// <summary>
        ///     未知错误
        /// </summary>
        ErrUnknown,

        /// <summary>
        ///     成功
        /// </summary>
        Success,

        /// <summary>
        ///     未初始化
        /// </summary>
        ErrNotInit = 1001,

        /// <summary>
        ///     初始化错误
        /// </summary>
        ErrInit = 1002,

        /// <summary>
        ///     入参错误
        /// </summary>
        ErrParams = 1003,

        /// <summary>
        ///     获取版本号异常
        /// </summary>
        ErrVersionInfo = 1004,

        /// <summary>
        ///     设置配置异常
        /// </summary>
        ErrSetConfig = 1005,

        /// <summary>
        ///     不支持当前操作
        /// </summary>
        ErrNotSupport = 1006,

        /// <summary>
        ///     SN码内容替换异常
        /// </summary>
        ErrReplaceSn = 2001,

        /// <summary>
        ///     未激活
        /// </summary>
        ErrNotActivate = 2002,

        /// <summary>
        ///     激活异常
        /// </summary>
        ErrActivate = 2003,

        /// <summary>
        ///     获取硬件信息异常
        /// </summary>
        ErrDeviceInfo = 2004,

        /// <summary>
        ///     SN码已过期
        /// </summary>
        ErrActivateExpired = 2005,

        /// <summary>
        ///     系统时间异常
        /// </summary>
        ErrSystemTime = 2006,

        /// <summary>
        ///     未加载So
        /// </summary>
        ErrNotLoadSo = 3001,

        /// <summary>
        ///     加载So异常
        /// </summary>
        ErrLoadSo = 3002,

        /// <summary>
        ///     AI未初始化
        /// </summary>
        ErrNotInitSo = 3003,

        /// <summary>
        ///     AI初始化异常
        /// </summary>
        ErrInitSo = 3004,

        /// <summary>
        ///     AI自身异常
        /// </summary>
        ErrAi = 3005,

        /// <summary>
        ///     识别失败
        /// </summary>
        ErrNotIdentify = 3006,

        /// <summary>
        ///     摄像头异常
        /// </summary>
        ErrCamera = 4001,

        /// <summary>
        ///     图像异常
        /// </summary>
        ErrImage = 4002,

        /// <summary>
        ///     PLU库初始化异常
        /// </summary>
        ErrInitPluData = 5001,

        /// <summary>
        ///     图标识别初始化异常
        /// </summary>
        ErrInitIconMatch = 5002,

        /// <summary>
        ///     图标识别异常
        /// </summary>
        ErrIconMatch = 5003,

        /// <summary>
        ///     商品不存在
        /// </summary>
        ErrPluNotExist = 5004,

        /// <summary>
        ///     商品已被锁定
        /// </summary>
        ErrPluLock = 5005,

        /// <summary>
        ///     设置商品异常
        /// </summary>
        ErrPluSetInfo = 5006,

        /// <summary>
        ///     网络异常
        /// </summary>
        ErrNetwork = 6001
    }
}
