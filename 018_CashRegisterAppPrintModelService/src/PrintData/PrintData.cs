using System.Collections.Generic;
using CashRegisterApp.Common.AppConfig;
using System;
using System.Linq;

namespace CashRegisterApp.PrintModelService.Components.PrintData
{
    /// <summary>
    /// 称重商品打印
    /// </summary>
    public class PkgGoodsPrintData
    {
        private string _mainGoodsName;
        /// <summary>
        /// 商品名称
        /// </summary>
        public string goodsName { get; set; }
        /// <summary>
        /// 主商品名称
        /// </summary>
        public string mainGoodsName
        {
            // Returns goodsName while no separate main name has been given, so a label prints the
            // base name until a translated one is set. Setting null or "" restores that fallback.
            get
            {
                if (string.IsNullOrEmpty(this._mainGoodsName))
                {
                    return this.goodsName;
                }
                return this._mainGoodsName;
            }
            set { this._mainGoodsName = value; }
        }
        /// <summary>
        /// 子商品名称
        /// </summary>
        public string subGoodsName { get; set; }
        /// <summary>
        /// 重量单位
        /// </summary>
        public string weighterUnit { get; set; }
        /// <summary>
        /// 计价单位
        /// </summary>
        public string priceUnit { get; set; }
        /// <summary>
        /// 商品重量
        /// </summary>
        public string goodsNumber { get; set; }
        /// <summary>
        /// 商品单价
        /// </summary>
        public string goodsPrice { get; set; }
        /// <summary>
        /// 当前日期
        /// </summary>
        public string nowDate { get; set; }
        /// <summary>
        /// 保质期等计算日期(格式yyyy-MM-dd)
        /// </summary>
        public string endDate { get; set; }
        /// <summary>
        /// 当前时间
        /// </summary>
        public string nowTime { get; set; }
        /// <summary>
        /// 保质天数
        /// </summary>
        public string specSaveDaysNumber { get; set; }
        /// <summary>
        /// 总金额
        /// </summary>
        public string goodsTotalPrice { get; set; }
        /// <summary>
        /// 商户名称/店铺名称
        /// </summary>
        public string shopName { get; set; }
        /// <summary>
        /// 商品条码
        /// </summary>
        public string barCode { get; set; }
        /// <summary>
        /// 指定打印份数
        /// </summary>
        public string specPrintCount { get; set; }
        /// <summary>
        /// 会员单价
        /// </summary>
        public string memberPrice { get; set; }
        /// <summary>
        /// 会员金额
        /// </summary>
        public string memberTotalPrice { get; set; }
        /// <summary>
        /// 商品多行描述（待用）
        /// </summary>
        public string[] goodsDescList { get; set; }
        /// <summary>
        /// 描述
        /// </summary>
        public string descList { get; set; }
        /// <summary>
        /// 生产日期
        /// </summary>
        public string produceDate { get; set; }
        /// <summary>
        /// 二维码
        /// </summary>
        public string qrCode { get; set; }

        /// <summary>
        /// 自定义价格2
        /// </summary>
        public string mp2 { get; set; }
        /// <summary>
        /// 自定义价格3
        /// </summary>
        public string mp3 { get; set; }
        /// <summary>
        /// 自定义价格4
        /// </summary>
        public string mp4 { get; set; }
        /// <summary>
        /// 自定义价格5
        /// </summary>
        public string mp5 { get; set; }
        /// <summary>
        /// 自定义价格6
        /// </summary>
        public string mp6 { get; set; }

        /// <summary>
        /// 自定义合计价格2
        /// </summary>
        public string mp2Total { get; set; }
        /// <summary>
        /// 自定义合计价格3
        /// </summary>
        public string mp3Total { get; set; }
        /// <summary>
        /// 自定义合计价格4
        /// </summary>
        public string mp4Total { get; set; }
        /// <summary>
        /// 自定义合计价格5
        /// </summary>
        public string mp5Total { get; set; }
        /// <summary>
        /// 自定义合计价格6
        /// </summary>
        public string mp6Total { get; set; }
    }
    /// <summary>
    /// 价签打印类
    /// </summary>
    public class PricePrintData
    {
        private string _mainGoodsName;

        /// <summary>
        /// 商户名称/店铺名称
        /// </summary>
        public string shopName { get; set; }
        /// <summary>
        /// 商品名称
        /// </summary>
        public string goodsName { get; set; }
        /// <summary>
        /// 主商品名称
        /// </summary>
        public string mainGoodsName
        {
            // Same fallback as the weighed-goods label: an unset or empty main name shows
            // goodsName.
            get
            {
                if (string.IsNullOrEmpty(this._mainGoodsName))
                {
                    return this.goodsName;
                }
                return this._mainGoodsName;
            }
            set { this._mainGoodsName = value; }
        }
        /// <summary>
        /// 子商品名称
        /// </summary>
        public string subGoodsName { get; set; }
        /// <summary>
        /// 商品价格
        /// </summary>
        public string goodsPrice { get; set; }

        /// <summary>
        /// 会员价格
        /// </summary>
        public string memberPrice { get; set; }

        /// <summary>
        /// 计价单位
        /// </summary>
        public string goodsUnit { get; set; }

        /// <summary>
        /// 商品条码
        /// </summary>
        public string barCode { get; set; }

        /// <summary>
        /// 二维码
        /// </summary>
        public string qrCode
        {
            // Read-only and always equal to barCode, so the QR code on a price label encodes the
            // bar code. Serializers that write getters will emit it, but it cannot be set on its
            // own.
            get
            {
                return barCode;
            }
        }

        /// <summary>
        /// 商品规格
        /// </summary>
        public string goodsSpec { get; set; }

        /// <summary>
        /// 价格
        /// </summary>
        public string price { get; set; }

        /// <summary>
        /// 打印日期时间
        /// </summary>
        public string printTm { get; set; }

        /// <summary>
        /// 商品多行描述（待用）
        /// </summary>
        public string[] goodsDescList { get; set; }
        /// <summary>
        /// 描述
        /// </summary>
        public string descList { get; set; }

        /// <summary>
        /// 生产厂商
        /// </summary>
        public string producer { get; set; }
        /// <summary>
        /// Feild5:生产厂商的商品类型对应的类型名称（中文）
        /// </summary>
        public string tmNameCn { get; set; }

        /// <summary>
        /// 活动价
        /// </summary>
        public string actPrice { get; set; }
        /// <summary>
        /// 活动描述
        /// </summary>
        public string actDesc { get; set; }

        /// <summary>
        /// 符合换购规格的价格
        /// </summary>
        public string formulaSpec { get; set; }

        /// <summary>
        /// 会员价保留两位小数的5个\r\n，用于价签打印
        /// </summary>
        public string priceFloat { get; set; }
        /// <summary>
        /// 价格+单位，奶卡小票没有，价签打印小票为空时的默认值补充
        /// </summary>
        public string priceAndUnit { get; set; }

        /// <summary>
        /// 会员积分
        /// </summary>
        public string memberPoints { get; set; }

        /// <summary>
        /// 商品保质/存日期
        /// </summary>
        public string specSaveDaysNumber { get; set; }

        /// <summary>
        /// 打印当前日期
        /// </summary>
        public string nowDate { get; set; }
        /// <summary>
        /// 打印当前时间
        /// </summary>
        public string nowTime { get; set; }

        /// <summary>
        /// 自定义价格2
        /// </summary>
        public string mp2 { get; set; } = "";
        /// <summary>
        /// 自定义价格3
        /// </summary>
        public string mp3 { get; set; } = "";
        /// <summary>
        /// 自定义价格4
        /// </summary>
        public string mp4 { get; set; } = "";
        /// <summary>
        /// 自定义价格5
        /// </summary>
        public string mp5 { get; set; } = "";
        /// <summary>
        /// 自定义价格6
        /// </summary>
        public string mp6 { get; set; } = "";
    }
    /// <summary>
    /// 打印交易小票的数据类
    /// </summary>
    public class ReceiptPrintData
    {
        //会员相关的数据显示
        /// <summary>
        /// 是否显示会员卡余额和积分信息
        /// </summary>
        public bool showMemberDis { get; set; }
        /// <summary>
        /// 会员姓名
        /// </summary>
        public string memberName { get; set; }
        /// <summary>
        /// 预付卡余额
        /// </summary>
        public string yfkBalance { get; set; }
        /// <summary>
        /// 总余额
        /// </summary>
        public string totalBalance { get; set; }
        /// <summary>
        /// 充值余额
        /// </summary>
        public string trBalance { get; set; }
        /// <summary>
        /// 赠送余额
        /// </summary>
        public string giveBalance { get; set; }
        /// <summary>
        /// 增加积分（包含调整积分）
        /// </summary>
        public string addPoint { get; set; }
        /// <summary>
        /// 总积分
        /// </summary>
        public string totalPoint { get; set; }
        /// <summary>
        /// 订单消费抵扣积分
        /// </summary>
        public string orderDisPoint { get; set; }
        /// <summary>
        /// 会员手机号
        /// </summary>
        public string memberPhone { get; set; }

        /// <summary>
        /// 会员卡号
        /// </summary>
        public string memberPhoneEx { get; set; }

        /// <summary>
        /// 支付方式
        /// </summary>
        public string payAmt { get; set; }
        /// <summary>
        /// 混合支付的另一种支付方式名称
        ///Field1 付款类型
        ///HZ 混合支付
        ///XN 虚拟支付
        ///LOCAL 本地支付
        /// </summary>
        public string payTypeExtraName { get; set; }

        /// <summary>
        /// 混合支付的另一种支付方式的支付金额
        /// </summary>
        public string payAmtExtra { get; set; }
        /// <summary>
        /// 混合支付的现金部分是真正的支付金额
        /// </summary>
        public string mainAccountAmt { get; set; }
        /// <summary>
        /// 非现金支付金额
        /// </summary>
        public string giftAmt { get; set; }

        /// <summary>
        /// 订单状态
        /// </summary>
        public string orderState { set; get; }
        /// <summary>
        /// 订单类型
        /// </summary>
        public string orderType { set; get; }
        /// <summary>
        /// 退款时间
        /// </summary>
        public string refundTm { set; get; }

        /// <summary>
        /// 取消原因
        /// </summary>
        public string orderCancelReason { set; get; }

        /// <summary>
        /// 退款金额
        /// </summary>
        public string reFundAmt { set; get; }

        /// <summary>
        /// 实际退款金额
        /// </summary>
        public string curFundAmt { set; get; }

        /// <summary>
        /// 外卖取餐号
        /// </summary>
        public string takeOutNoDesc { set; get; }
        /// <summary>
        /// 打印外卖标记
        /// </summary>
        public string takeOutMark { set; get; }

        /// <summary>
        /// 多桌合并信息备注
        /// </summary>
        public string mergeTableMemo { set; get; }

        /// <summary>
        /// 顾客地址
        /// </summary>
        public string takeOutAddress { set; get; }
        /// <summary>
        /// 顾客姓名+手机号（外卖小票用）
        /// </summary>
        public string takeOutUserInfo { set; get; }
        /// <summary>
        /// 顾客手机号（自取单用）
        /// </summary>
        public string contactMobile { set; get; }
        /// <summary>
        /// 自提柜取单码
        /// </summary>
        public string orderSelfDeliveryPoint { set; get; }
        /// <summary>
        /// 订单支付完成的时间
        /// </summary>
        public string deliverTm { set; get; }

        /// <summary>
        /// 外卖实收金额
        /// </summary>
        public string takeOutPayAmt { set; get; }
        /// <summary>
        /// 打包费
        /// </summary>
        public string lunchBoxFee { set; get; }
        /// <summary>
        /// 澳门提示金额
        /// </summary>
        public string macauTakeoutTipAmt { get; set; }
        /// <summary>
        /// 小票首行描述
        /// </summary>
        public string titleDesc { get; set; }
        /// <summary>
        /// Logo+小票首行
        /// </summary>
        public string receiptLogo { get; set; }
        /// <summary>
        /// 商户名称/店铺名称
        /// </summary>
        public string shopName { get; set; }
        /// <summary>
        /// 关注者公众号酒店唯一id
        /// </summary>
        public string email { get; set; }

        /// <summary>
        /// 取餐号
        /// </summary>
        public string mealCode { get; set; }

        /// <summary>
        /// 叫号小票判断同一批点取餐号的依据
        /// </summary>
        public string mealSerNo { get; set; }
        /// <summary>
        /// 终端名称
        /// </summary>
        public string termName { get; set; }

        /// <summary>
        /// 区域名称
        /// </summary>
        public string areaName { get; set; }
        /// <summary>
        /// 用餐日期
        /// </summary>
        public string mealTm { get; set; }
        /// <summary>
        /// Extra1:32位长度的时间戳, 13+7+12=32位长度
        /// </summary>
        public string mealTmEx { get; set; }

        /// <summary>
        /// 订单号
        /// </summary>
        public string orderNo { get; set; }
        /// <summary>
        /// 就餐人数
        /// </summary>
        public int guestsCount { get; set; }

        /// <summary>
        /// 支付方式
        /// </summary>
        public string cashType { get; set; }

        /// <summary>
        /// 商品个数
        /// </summary>
        public string goodsNumbers { get; set; }

        /// <summary>
        /// 创建时间
        /// </summary>
        public string crtTm { set; get; }

        /// <summary>
        /// 支付时间
        /// </summary>
        public string payTm { set; get; }

        /// <summary>
        /// 支付总金额
        /// </summary>
        public string orderAmt { get; set; }
        /// <summary>
        /// 现金实收
        /// </summary>
        public string cashReceivedAmt { set; get; }
        /// <summary>
        /// 现金找零
        /// </summary>
        public string cashGiveBackAmt { set; get; }
        /// <summary>
        /// 地址
        /// </summary>
        public string address { set; get; }
        /// <summary>
        /// 电话
        /// </summary>
        public string phone { set; get; }

        /// <summary>
        ///  收银员ID
        /// </summary>
        public string cashierId { get; set; }

        /// <summary>
        /// 流水收款二维码
        /// </summary>
        public string qrcodeUrl { set; get; }

        /// <summary>
        /// 小票开发票链接
        /// </summary>
        public string drawInvoiceUrl { set; get; }
        /// <summary>
        /// 小票增加积分链接
        /// </summary>
        public string addUserPointUrl { get; set; }

        /// <summary>
        /// 平台红包
        /// </summary>
        public string platHongBao { set; get; }
        /// <summary>
        /// 整单打折、赠送、抹零的总金额
        /// </summary>
        public string orderDisAmt { set; get; }
        /// <summary>
        /// 微信支付链接（支付有优惠信息显示在这里）
        /// </summary>
        public string payUrl { get; set; }

        /// <summary>
        /// 桌贴单备注
        /// </summary>
        public string accountMemo { set; get; }
        /// <summary>
        /// 打印小票份数,(第几份/总共几份 或 共几份)
        /// </summary>
        public string printCountDesc { get; set; }

        /// <summary>
        /// 次卡信息
        /// </summary>
        public string timesCardInfo { get; set; }

        /// <summary>
        /// 开单员
        /// </summary>
        public string sellerName { get; set; }
        /// <summary>
        /// 开单人
        /// </summary>
        public string openerName { get; set; }
        /// <summary>
        /// 支付人
        /// </summary>
        public string payCashierName { get; set; }

        /// <summary>
        /// 会员卡余额折扣
        /// </summary>
        public string entityCardNumber { get; set; }
        /// <summary>
        /// 会员价商品折扣金额
        /// </summary>
        public string memberPriceDisAmt { get; set; }
        /// <summary>
        /// 不可优惠商品金额
        /// </summary>
        public string fixedAmt { get; set; }
        /// <summary>
        /// 可优惠商品金额
        /// </summary>
        public string unFixedAmt { get; set; }
        /// <summary>
        /// 点菜明细列表
        /// </summary>
        public GoodPrintInfo[] detailList { get; set; }
        /// <summary>
        /// 整单优惠方式（如：折扣、赠送、抹零）
        /// </summary>
        public CashierDisPrintInfo[] cashierDis { get; set; }
        /// <summary>
        /// 订单支付结算信息
        /// </summary>
        public OrderPayList[] orderPayList { get; set; }
        /// <summary>
        /// 钟点
        /// </summary>
        public TimeFeeInfo[] timeFeeList { get; set; }

        /// <summary>
        /// Starts empty so nested receipts can be added without a null check. Each entry is a full
        /// receipt of the same shape.
        /// </summary>
        public System.Collections.Generic.List<ReceiptPrintData> subData { get; set; } = new System.Collections.Generic.List<ReceiptPrintData>();

        /// <summary>
        /// 服务产品
        /// </summary>
        public TimeFeeInfo[] servicesGoodsList { get; set; }
        /// <summary>
        /// 打印小票的时间点
        /// </summary>
        public string printTm { set; get; }

        /// <summary>
        /// 第三方点餐流水号
        /// </summary>
        public string thirdOrderNo { get; set; }

        /// <summary>
        /// 除外卖打包费外的整单金额(消费点餐金额)
        /// </summary>
        public string goodsAmt { get; set; }

        /// <summary>
        /// 整单优惠之前的金额
        /// </summary>
        public string goodsOriginalPrice { get; set; }

        /// <summary>
        /// 外卖取货号（小票标记为取货号）（小票标记为备餐号的取值mealCode）
        /// </summary>
        public string takeOutNo { get; set; }

        /// <summary>
        /// 订单渠道类型
        /// </summary>
        public string channelType { get; set; }
        /// <summary>
        /// 是否是快速收款订单
        /// </summary>
        public bool isQuickPayOrder { get; set; }
        /// <summary>
        /// 挂账订单信息， UnKnowIdd：未知,小票不显示  False：正常订单,小票不显示  True：挂账-财务单，小票显示
        /// </summary>
        public string isAccountOrder { get; set; }
        /// <summary>
        /// 是否会员信息：1就打印会员信息，否则不打印会员信息（余额积分等）
        /// </summary>
        public string isMembership { get; set; }
        /// <summary>
        /// 小票上的税列表信息
        /// </summary>
        public List<TaxItem> taxExcludedLst { get; set; } = new List<TaxItem>();
        /// <summary>
        /// Taxes already included in prices, kept apart from taxExcludedLst. Both lists start
        /// empty, so an order without taxes enumerates nothing.
        /// </summary>
        public List<TaxItem> taxIncludedLst { get; set; } = new List<TaxItem>();

        /// <summary>
        /// Field5:生产厂商的商品类型对应的类型名称（中文）
        /// </summary>
        public string tmNameCn { get; set; }

        /// <summary>
        /// 餐桌备注信息
        /// </summary>
        public string tableRemarks { get; set; }

        /// <summary>
        /// 是否需要打印订单创建时间
        /// </summary>
        public bool showPayTm { get; set; }

        /// <summary>
        /// 支付流水号（并包含交易号的模板流水号）
        /// </summary>
        public string paySsn { get; set; }
    }
    /// <summary>
    /// 打印交易小票的数据类(新)
    /// </summary>
    public class ReceiptPrintDataEx
    {
        /// <summary>
        /// Logo+小票首行
        /// </summary>
        public string receiptLogo { get; set; }
        /// <summary>
        /// 商户名称/店铺名称
        /// </summary>
        public string shopName { get; set; }
        /// <summary>
        /// 关注者公众号酒店唯一id
        /// </summary>
        public string email { get; set; }
        /// <summary>
        /// 小票首行描述
        /// </summary>
        public string titleDesc { get; set; }

        /// <summary>
        /// 订单号图片
        /// </summary>
        public string orderNoImage { get; set; }
        /// <summary>
        /// 取餐号
        /// </summary>
        public string mealCode { get; set; }
        /// <summary>
        /// 取餐号02
        /// </summary>
        public string mealCode02 { get; set; }
        /// <summary>
        /// 叫号小票判断同一批点取餐号的依据
        /// </summary>
        public string mealSerNo { get; set; }
        /// <summary>
        /// 终端名称
        /// </summary>
        public string termName { get; set; }
        /// <summary>
        /// 区域名称
        /// </summary>
        public string areaName { get; set; }
        /// <summary>
        /// 第三方点餐流水号
        /// </summary>
        public string thirdOrderNo { get; set; }
        /// <summary>
        /// 第三方订单号图片
        /// </summary>
        public string thirdOrderNoImage { get; set; }
        /// <summary>
        ///  收银员ID
        /// </summary>
        public string cashierId { get; set; }
        /// <summary>
        /// 开单人
        /// </summary>
        public string sellerName { get; set; }
        /// <summary>
        /// 开单员
        /// </summary>
        public string openerName { get; set; }
        /// <summary>
        /// 支付人
        /// </summary>
        public string payCashierName { get; set; }
        /// <summary>
        /// 订单号
        /// </summary>
        public string orderNo { get; set; }
        /// <summary>
        /// 就餐人数
        /// </summary>
        public string guestsCount { get; set; }
        /// <summary>
        /// 商品个数
        /// </summary>
        public string goodsNumbers { get; set; }
        /// <summary>
        /// 创建时间
        /// </summary>
        public string crtTm { get; set; }
        /// <summary>
        /// 支付时间
        /// </summary>
        public string payTm { get; set; }
        /// <summary>
        /// 退款时间
        /// </summary>
        public string refundTm { set; get; }
        /// <summary>
        /// 取消原因
        /// </summary>
        public string orderCancelReason { set; get; }
        /// <summary>
        /// 用餐日期
        /// </summary>
        public string mealTm { get; set; }
        /// <summary>
        /// 外卖取货号（小票标记为取货号）
        /// </summary>
        public string takeOutMark { get; set; }
        /// <summary>
        /// 多桌合并信息备注
        /// </summary>
        public string mergeTableMemo { get; set; }
        /// <summary>
        /// 点菜明细列表
        /// </summary>
        public string detailList { get; set; }

        /// <summary>
        /// 钟点费用
        /// </summary>
        public string timeFeeAmt { set; get; }
        /// <summary>
        /// 钟点费用列表
        /// </summary>
        public string timeFeeList { set; get; }
        /// <summary>
        /// 服务产品费用合计
        /// </summary>
        public string servicesGoodsAmt { set; get; }
        /// <summary>
        /// 服务产品费用列表
        /// </summary>
        public string servicesGoodsList { set; get; }
        /// <summary>
        /// 外卖实收金额
        /// </summary>
        public string takeOutPayAmt { set; get; }
        /// <summary>
        /// 打包费
        /// </summary>
        public string lunchBoxFee { set; get; }
        /// <summary>
        /// 加床费用
        /// </summary>
        public string cusSerFee { set; get; }
        /// <summary>
        /// 澳门增值税
        /// </summary>
        public string taxes { get; set; }
        /// <summary>
        /// 澳门提示金额
        /// </summary>
        public string macauTakeoutTipAmt { get; set; }
        /// <summary>
        /// 整单优惠方式（如：折扣、赠送、抹零）
        /// </summary>
        public string cashierDis { get; set; }

        /// <summary>
        /// 订单支付结算信息
        /// </summary>
        public string payInfoList { get; set; }
        /// <summary>
        /// 顾客地址
        /// </summary>
        public string takeOutAddress { set; get; }
        /// <summary>
        /// 顾客姓名+手机号（外卖小票用）
        /// </summary>
        public string takeOutUserInfo { set; get; }
        /// <summary>
        /// 自提柜取单码
        /// </summary>
        public string orderSelfDeliveryPoint { set; get; }
        /// <summary>
        /// 地址
        /// </summary>
        public string address { set; get; }
        /// <summary>
        /// 电话
        /// </summary>
        public string phone { set; get; }
        /// <summary>
        /// 小票开发票链接
        /// </summary>
        public string drawInvoiceUrl { set; get; }

        /// <summary>
        /// 小票增加积分链接
        /// </summary>
        public string addUserPointUrl { get; set; }
        /// <summary>
        /// 流水收款二维码
        /// </summary>
        public string qrcodeUrl { set; get; }
        /// <summary>
        /// 微信支付链接（支付有优惠信息显示在这里）
        /// </summary>
        public string payUrl { get; set; }
        /// <summary>
        /// 打印小票的时间点
        /// </summary>
        public string printTm { set; get; }


        /// <summary>
        /// 第一行备注信息processMoreOrder（)
        /// </summary>
        public string orderType02 { set; get; }
        /// <summary>
        /// 会员价商品折扣金额
        /// </summary>
        public string memberPriceDisAmt { get; set; }
        /// <summary>
        /// 赠送商品折扣金额
        /// </summary>
        public string giftAmt { get; set; }
        /// <summary>
        /// 会员姓名
        /// </summary>
        public string memberName { get; set; }
        /// <summary>
        /// 会员手机号
        /// </summary>
        public string memberPhone { get; set; }
        /// <summary>
        /// 会员卡号
        /// </summary>
        public string entityCardNumber { get; set; }
        /// <summary>
        /// 预付卡余额
        /// </summary>
        public string yfkBalance { get; set; }
        /// <summary>
        /// 总余额
        /// </summary>
        public string totalBalance { get; set; }
        /// <summary>
        /// 充值余额
        /// </summary>
        public string trBalance { get; set; }
        /// <summary>
        /// 赠送余额
        /// </summary>
        public string giveBalance { get; set; }
        /// <summary>
        /// 增加积分（包含调整积分）
        /// </summary>
        public string addPoint { get; set; }
        /// <summary>
        /// 总积分
        /// </summary>
        public string totalPoint { get; set; }
        /// <summary>
        /// 订单消费抵扣积分
        /// </summary>
        public string orderDisPoint { get; set; }
        /// <summary>
        /// 会员剩余次卡信息
        /// </summary>
        public string timesCardInfo { get; set; }
        /// <summary>
        /// 桌贴单备注
        /// </summary>
        public string accountMemo0 { set; get; }

        /// <summary>
        /// 取餐二维码
        /// </summary>
        public string accountMemo1 { set; get; }
        /// <summary>
        /// 打印小票份数
        /// </summary>
        public string printCountDesc { get; set; }
        /// <summary>
        /// 整单打折、赠送、抹零的总金额
        /// </summary>
        public string orderDisAmt { set; get; }
        /// <summary>
        /// 平台红包
        /// </summary>
        public string platHongBao { set; get; }
        /// <summary>
        /// 不可优惠商品金额
        /// </summary>
        public string fixedAmt { get; set; }
        /// <summary>
        /// 可优惠商品金额
        /// </summary>
        public string unFixedAmt { get; set; }
        /// <summary>
        /// 价格及分割线及整单优惠方式
        /// </summary>
        public string priceAndCashierDis { get; set; }
        /// <summary>
        /// 除外卖打包费外的整单金额(消费点餐金额)
        /// </summary>
        public string goodsAmt { get; set; }
        /// <summary>
        /// 整单优惠之前的金额
        /// </summary>
        public string goodsOriginalPrice { get; set; }
        /// <summary>
        /// 外卖取货号（小票标记为备餐号的取值mealCode）
        /// </summary>
        public string takeOutNo { get; set; }
        /// <summary>
        /// 餐桌备注信息
        /// </summary>
        public string tableRemarks { get; set; }
        /// <summary>
        /// 小票上的税列表信息
        /// </summary>
        public string taxList { get; set; }
        /// <summary>
        /// 订单渠道类型
        /// </summary>
        public string channelType { get; set; }
        /// <summary>
        /// 是否是快速收款订单
        /// </summary>
        public bool isQuickPayOrder { get; set; }
        /// <summary>
        /// 挂账订单信息， UnKnowIdd：未知,小票不显示  False：正常订单,小票不显示  True：挂账-财务单，小票显示
        /// </summary>
        public string isAccountOrder { get; set; }
        /// <summary>
        /// 是否会员信息：1就打印会员信息，否则不打印会员信息（余额积分等）
        /// </summary>
        public string isMembership { get; set; }
        /// <summary>
        /// Field5:生产厂商的商品类型对应的类型名称（中文）
        /// </summary>
        public string tmNameCn { get; set; }
        /// <summary>
        /// 附加费
        /// </summary>
        public string surcharge { get; set; }
    }

    #region 非pojo类

    /// <summary>
    /// 点菜明细-商品List单元
    /// </summary>
    public class GoodPrintInfo
    {
        private string _mainGoodsName;
        private string _mainGoodsExtraDescEx;

        /// <summary>
        /// 商品名称
        /// </summary>
        public string goodsName { get; set; }
        /// <summary>
        /// 商品数量
        /// </summary>
        public string goodsNumber { get; set; }
        /// <summary>
        /// 商品价格
        /// </summary>
        public string goodsPrice { get; set; }
        /// <summary>
        /// 会员价
        /// </summary>
        public string goodsMemberPrice { get; set; }
        /// <summary>
        /// 菜品的原价
        /// </summary>
        public string originalPrice { get; set; }
        /// <summary>
        /// 备注
        /// </summary>
        public string goodsRemark { get; set; }

        /// <summary>
        /// 折扣类型
        /// </summary>
        public string goodsDisType { get; set; }
        /// <summary>
        /// 会员折扣金额
        /// </summary>
        public string goodsMemberDisAmt { get; set; }
        /// <summary>
        /// 折扣后单价
        /// </summary>
        public string cashierDisPrice { get; set; }
        /// <summary>
        /// 实际支付金额
        /// </summary>
        public string goodsPayAmt { get; set; }
        /// <summary>
        /// 商品单位
        /// </summary>
        public string stockZhUnit { get; set; }
        /// <summary>
        /// 商品描述
        /// </summary>
        public string goodsExtraDesc { get; set; }

        /// <summary>
        /// 菜品描述列表
        /// </summary>
        public string goodsExtraDescEx { get; set; }

        /// <summary>
        /// 加价累计金额
        /// </summary>
        public string goodsExtraDisPrice { get; set; }

        /// <summary>
        /// 加价累计金额
        /// </summary>
        public string _goodsExtraDisPrice { get; set; }

        /// <summary>
        /// 商品规格
        /// </summary>
        public string specText { get; set; }

        /// <summary>
        /// Extra2:拎桶数量(下单的时候压入的信息： orderg.getExtra2() ---- 1_3_ -KeIeom20GQ=，三个值分别表示：1.是否有拎桶 3.拎桶个数 -KeIeom20GQ=拎桶描述加密)
        /// </summary>
        public string goodsBasket { get; set; }
        /// <summary>
        /// 新增做法列表
        /// </summary>
        public List<GoodsPracticeDesc> goodsPracticeList { get; set; }
        /// <summary>
        /// 套餐菜标识
        /// </summary>
        public string pkgFlag { get; set; }
        /// <summary>
        /// 商品类型列表
        /// </summary>
        public TypeInfo typeInfo { get; set; }
        /// <summary>
        /// 套餐菜明细列表
        /// </summary>
        public List<GoodsDetail> pkgDetailList { get; set; }

        /// <summary>
        /// 主商品名称
        /// </summary>
        public string mainGoodsName
        {
            // An empty main name falls back to goodsName, so printing code can read mainGoodsName
            // without checking whether a translation exists.
            get
            {
                if (!string.IsNullOrEmpty(this._mainGoodsName))
                {
                    return this._mainGoodsName;
                }
                return goodsName;
            }
            set { this._mainGoodsName = value; }
        }
        /// <summary>
        /// 副商品名称
        /// </summary>
        public string subGoodsName { get; set; }
        /// <summary>
        /// 商品总价（商品数量*商品单价）
        /// </summary>
        public string goodsTotalPrice { get; set; }
        /// <summary>
        /// 主菜品描述
        /// </summary>
        public string mainGoodsExtraDescEx
        {
            // An empty main description falls back to goodsExtraDescEx. mainGoodsExtraDesc below
            // has no such fallback on this class.
            get
            {
                if (!string.IsNullOrEmpty(this._mainGoodsExtraDescEx))
                {
                    return this._mainGoodsExtraDescEx;
                }
                return goodsExtraDescEx;
            }
            set { this._mainGoodsExtraDescEx = value; }
        }
        /// <summary>
        /// 主菜品描述
        /// </summary>
        public string mainGoodsExtraDesc { get; set; }

        /// <summary>
        /// 副菜品描述
        /// </summary>
        public string subGoodsExtraDesc { get; set; }

        /// <summary>
        /// 副菜品描述描述列表
        /// </summary>
        public string subGoodsExtraDescEx { get; set; }
        /// <summary>
        /// 单价
        /// </summary>
        public string unitPrice { get; set; }
        /// <summary>
        /// 折扣后单价
        /// </summary>
        public string cashierDisUnitPrice { get; set; }
        /// <summary>
        /// 条码
        /// </summary>
        public string barCode { get; set; }
        /// <summary>
        /// 是否是套餐，true即是一道套餐,0
        /// </summary>
        public string dishHasPackage { get; set; }
        /// <summary>
        /// 服务产品授权人
        /// </summary>
        public string dishCashierName { get; set; }
        /// <summary>
        /// 商品SN
        /// </summary>
        public string goodsSn { get; set; }
        /// <summary>
        /// 商品ID
        /// </summary>
        public string goodsId { get; set; }

        /// <summary>
        /// Starts as an empty list so that ExtraPrice and the spec helpers can enumerate it when no
        /// specs were supplied.
        /// </summary>
        public List<goodsSpec> goodsSpecList { get; set; } = new List<goodsSpec>();

        /// <summary>
        /// 菜品是否有做法加价
        /// </summary>
        public bool ExtraPrice
        {
            get
            {
                float a = 0;
                float b = 0;
                // TryParse leaves zero on null, empty or malformed text, so an unparsable price
                // simply counts as no extra charge.
                float.TryParse(_goodsExtraDisPrice, out a);
                float.TryParse(goodsExtraDisPrice, out b);
                // Either accumulated field alone is enough to report an extra charge. Both are
                // read because either one may be the one that was filled.
                if (a > 0 || b > 0)
                    return true;
                // If neither accumulated price parses above zero, this falls back to summing the
                // priced spec details. decimal.Parse throws on a non-empty price that is not a
                // number, and a null specList inside the list would also throw.
                return goodsSpecList.Sum(x => x.specList.Where(y => !string.IsNullOrEmpty(y.detailExtraPrice)).Sum(y => decimal.Parse(y.detailExtraPrice))) > 0;
            }
        }

        /// <summary>
        /// Defaults to "" rather than null, so it can be compared without a null check.
        /// </summary>
        public string detailType { get; set; } = "";
    }

    /// <summary>
    /// A whole-order discount line. detailList holds its sub-lines of the same type and starts
    /// empty.
    /// </summary>
    public class CashierDisPrintInfo
    {
        /// <summary>
        /// 整单优惠方式名字
        /// </summary>
        public string cashierDisName { get; set; }
        /// <summary>
        /// 整单优惠方式
        /// </summary>
        public string cashierDisAmt { get; set; }
        /// <summary>
        ///支付方式详细列表（用 '\r\n' + width + '^'隔开 如详细列表是“去除微信1 去除微币1”，则明细是“\r\n去除微信1^去除微币1”;）
        /// </summary>
        public List<CashierDisPrintInfo> detailList { get; set; } = new List<CashierDisPrintInfo>();
    }

    /// <summary>
    /// One settlement line on a receipt. paySsn carries the payment serial number for that line.
    /// </summary>
    public class OrderPayList
    {
        /// <summary>
        /// 支付类型名字
        /// </summary>
        public string payName { get; set; }
        /// <summary>
        /// 支付方式
        /// </summary>
        public string payAmt { get; set; }
        /// <summary>
        /// 预存款金额类型描述（预付款-充值金额、预付款-赠送金额）
        /// </summary>
        public string preAmtDesc { get; set; }
        /// <summary>
        /// 支付细节（为账期支付的时候,busiJson有的值会包括支付凭据的地址）
        /// </summary>
        public string busiJson { get; set; }
        /// <summary>
        /// 交易类型(为账期支付的时候，busiType=13)
        /// </summary>
        public string busiType { get; set; }
        /// <summary>
        /// Payment serial number for this single settlement line. The receipt-level paySsn is a
        /// separate field.
        /// </summary>
        public string paySsn { get; set; }


    }
    /// <summary>
    /// One payment row for the newer receipt layout. TxtToImage marks values to render as an image
    /// before printing.
    /// </summary>
    public class PayInfo
    {
        /// <summary>
        /// 支付 类型名字（ 现金支付、 餐豆支付、 会员卡支付、 福利支付； 每种转成image、 总共4行； ）
        /// </summary>
        public string name { get; set; }
        /// <summary>
        /// 支付方式（支付方式需要：现金、×豆、会员卡、福利；第一行存放：现金实收金额；第二行存放：餐豆抵消额； 第三行存放：会员卡支付额； 第四行存放：福利支付额； ）
        /// </summary>
        public string value { get; set; }
        /// <summary>
        /// 是否需要把value中的文字转成图片后才打印
        /// </summary>
        public bool TxtToImage { get; set; }
        /// <summary>
        /// 支付细节（为账期支付的时候,busiJson有的值会包括支付凭据的地址）
        /// </summary>
        public string busiJson { get; set; }
        /// <summary>
        /// 交易类型(为账期支付的时候，busiType=13)
        /// </summary>
        public string busiType { get; set; }
        public string paySsn { get; set; }


    }

    /// <summary>
    /// 商品类型列表
    /// </summary>
    public class TypeInfo
    {
        private string _mainTName;
        /// <summary>
        /// 主typeId
        /// </summary>
        public string tId { get; set; }
        /// <summary>
        /// 副typeId
        /// </summary>
        public string sId { get; set; }
        /// <summary>
        /// 主typeName
        /// </summary>
        public string tName { get; set; }

        /// <summary>
        /// 多语言的主商品类型名称
        /// </summary>
        public string mainTName
        {
            get
            {
                // An empty main type name falls back to tName.
                if (!string.IsNullOrEmpty(_mainTName))
                {
                    return _mainTName;
                }
                return tName;
            }
            set { _mainTName = value; }
        }

        /// <summary>
        /// 多语言的商品子类型名称
        /// </summary>
        public string subTName { get; set; }
    }
    /// <summary>
    /// 套餐菜明细列表
    /// </summary>
    public class GoodsDetail
    {
        private string _mainGoodsName;
        private string _mainGoodsExtraDesc;
        private string _mainGoodsExtraDescEx;

        /// <summary>
        /// 商品数量
        /// </summary>
        public string goodsBasket { get; set; }
        /// <summary>
        /// 商品类型
        /// </summary>
        public string goodsType { get; set; }

        /// <summary>
        /// 商品子类型
        /// </summary>
        public string goodsSubType { get; set; }

        /// <summary>
        /// 商品名称
        /// </summary>
        public string goodsName { get; set; }
        /// <summary>
        /// 主商品名称
        /// </summary>
        public string mainGoodsName
        {
            // An empty main name falls back to goodsName, as on the top-level item.
            get
            {
                if (!string.IsNullOrEmpty(this._mainGoodsName))
                {
                    return this._mainGoodsName;
                }
                return goodsName;
            }
            set { this._mainGoodsName = value; }
        }
        /// <summary>
        /// 副商品名称
        /// </summary>
        public string subGoodsName { get; set; }
        /// <summary>
        /// 商品数量
        /// </summary>
        public string goodsNumber { get; set; }
        /// <summary>
        /// 原始的商品价格
        /// </summary>
        public string originalPrice { get; set; }
        /// <summary>
        /// 商品价格
        /// </summary>
        public string goodsPrice { get; set; }
        /// <summary>
        /// 会员价
        /// </summary>
        public string goodsMemberPrice { get; set; }

        /// <summary>
        /// 会员折扣金额
        /// </summary>
        public string goodsMemberDisAmt { get; set; }
        /// <summary>
        /// 折扣后单价
        /// </summary>
        public string cashierDisPrice { get; set; }


        /// <summary>
        /// 实际支付金额
        /// </summary>
        public string goodsPayAmt { get; set; }
        /// <summary>
        /// 商品单位
        /// </summary>
        public string stockZhUnit { get; set; }
        /// <summary>
        /// 商品描述
        /// </summary>
        public string goodsExtraDesc { get; set; }

        /// <summary>
        /// 主菜品描述
        /// </summary>
        public string mainGoodsExtraDesc
        {
            // Unlike GoodPrintInfo, the package detail falls back here from mainGoodsExtraDesc to
            // goodsExtraDesc.
            get
            {
                if (!string.IsNullOrEmpty(this._mainGoodsExtraDesc))
                {
                    return this._mainGoodsExtraDesc;
                }
                return goodsExtraDesc;
            }
            set { this._mainGoodsExtraDesc = value; }
        }

        /// <summary>
        /// 副菜品描述
        /// </summary>
        public string subGoodsExtraDesc { get; set; }

        /// <summary>
        /// 商品描述列表
        /// </summary>
        public string goodsExtraDescEx { get; set; }

        /// <summary>
        /// 主菜品描述描述列表
        /// </summary>
        public string mainGoodsExtraDescEx
        {
            // An empty main description list falls back to goodsExtraDescEx.
            get
            {
                if (!string.IsNullOrEmpty(this._mainGoodsExtraDescEx))
                {
                    return this._mainGoodsExtraDescEx;
                }
                return goodsExtraDescEx;
            }
            set { this._mainGoodsExtraDescEx = value; }
        }

        /// <summary>
        /// 副菜品描述描述列表
        /// </summary>
        public string subGoodsExtraDescEx { get; set; }
        /// <summary>
        /// 加价累计金额（菜品描述中的价格 “（+xx”）
        /// </summary>
        public string goodsExtraDisPrice { get; set; }

        /// <summary>
        /// 加价累计金额（菜品描述中的价格 “（+xx”）
        /// </summary>
        public string _goodsExtraDisPrice { get; set; }

        /// <summary>
        /// 商品规格
        /// </summary>
        public string specText { get; set; }
        /// <summary>
        /// 备注
        /// </summary>
        public string goodsRemark { get; set; }

        /// <summary>
        /// Extra4:做法的序号标记
        /// </summary>
        public bool idxFlag { get; set; }
        /// <summary>
        /// Extra5:套餐菜标记
        /// </summary>
        public bool pkgFlag { get; set; }

        /// <summary>
        /// 价格及分割线及整单优惠方式
        /// </summary>
        public string priceAndCashierDis { get; set; }
        /// <summary>
        /// 折扣后单价
        /// </summary>
        public string cashierDisUnitPrice { get; set; }
        /// <summary>
        /// 菜品的单价
        /// </summary>
        public string unitPrice { get; set; }
        /// <summary>
        /// 商品条形码
        /// </summary>
        public string barCode { get; set; }
        /// <summary>
        /// 母菜标记
        /// </summary>
        public string dishHasPackage { get; set; }

        /// <summary>
        /// 做法列表
        /// </summary>
        public List<GoodsPracticeDesc> goodsPracticeList { get; set; }
        /// <summary>
        /// 授权人
        /// </summary>
        public string dishCashierName { get; set; }

        /// <summary>
        /// 套餐菜中的实际加价
        /// </summary>
        public string pkgExPrice { get; set; }

        /// <summary>
        /// Starts empty like the list on GoodPrintInfo, for package-detail items without specs.
        /// </summary>
        public List<goodsSpec> goodsSpecList { get; set; } = new List<goodsSpec>();
    }

    /// <summary>
    /// One cooking-option entry and its added price as text.
    /// </summary>
    public class GoodsPracticeDesc
    {
        /// <summary>
        /// 做法
        /// </summary>
        public string practiceDesc { get; set; }
        /// <summary>
        /// 加价
        /// </summary>
        public string practicePrice { get; set; }
    }

    /// <summary>
    /// One option group of an item. The main texts fall back to the base texts when unset, and the
    /// sub texts carry the second-language version without a fallback.
    /// </summary>
    public class goodsSpec
    {
        private string _mainSpecName;
        private string _mainSpecDesc;

        public string specName { get; set; }
        public string specDesc { get; set; }
        public string mainSpecName
        {
            // A main name set to null or empty falls back to specName, so a missing translation
            // still prints the base text.
            get { return string.IsNullOrEmpty(_mainSpecName) ? specName : _mainSpecName; }
            set { _mainSpecName = value; }
        }
        public string subSpecName { get; set; }
        public string mainSpecDesc
        {
            // Same fallback rule as the main name: an empty main description shows specDesc.
            get { return string.IsNullOrEmpty(_mainSpecDesc) ? specDesc : _mainSpecDesc; }
            set { _mainSpecDesc = value; }
        }
        public string subSpecDesc { get; set; }

        public string FullSpec()
        {
            // Returns "" when there is no main description, so a group with only a name prints
            // nothing. Leading and trailing '-' are trimmed from the name only, and the name must
            // not be null when a description exists.
            return string.IsNullOrEmpty(mainSpecDesc) ? "" : mainSpecName.Trim('-') + mainSpecDesc;
        }
        public string FullSubSpec()
        {
            // Same rule as FullSpec but for the sub texts. Here subSpecName has no fallback, so it
            // must be set whenever subSpecDesc is.
            return string.IsNullOrEmpty(subSpecDesc) ? "" : subSpecName.Trim('-') + subSpecDesc;
        }
        public string ALineSpec()
        {
            // Brackets the main description even when it is empty or null, giving "[]".
            return "[" + mainSpecDesc + "]";
        }
        /// <summary>
        /// Builds one display string per option line for an item's spec groups. With
        /// specSmTypePrice set, each detail line is listed on its own and an extra price is
        /// appended as "（+ price 元）", e.g. detail "加辣" with price "2" and number 3 gives "加辣（+ 2 元）
        /// x3". A number of 1 or less adds no count suffix. Without the flag, non-remark groups are
        /// split on the full-width comma instead, so per-line prices are not shown. Source must not
        /// be null, because it is enumerated without a check.
        /// </summary>
        public static List<string> GetSpecList(List<goodsSpec> source, bool specSmTypePrice)
        {
            List<string> specDesc = new List<string>();
            foreach (var x in source)
            {
                if (specSmTypePrice)
                {
                    foreach (var item in x.specList)
                    {
                        if (!string.IsNullOrEmpty(item.detailExtraPrice))
                        {
                            string number = item.number > 1 ? $" x{item.number}" : "";
                            string descNew = item.mainSpecDetailDesc + "（+ " + item.detailExtraPrice + RenriTecConfig.zh(" 元") + $"）{number}";

                            specDesc.Add(descNew);
                        }
                        else
                        {
                            specDesc.Add(item.mainSpecDetailDesc);
                        }
                    }
                    // In the priced branch a remark group is matched only by the "-备注：" label. It
                    // is appended after its detail lines, so the remark prints last within its
                    // group.
                    if (x.mainSpecName == RenriTecConfig.zh("-备注："))
                        specDesc.Add(x.mainSpecName + x.mainSpecDesc);
                }
                else if (x.mainSpecName == RenriTecConfig.zh("备注："))
                    specDesc.Add(x.mainSpecName + x.mainSpecDesc);
                else
                {
                    // Splitting on the full-width comma '，' gives one entry per option. An ASCII
                    // comma does not split. A null mainSpecDesc would throw here, and an empty one
                    // adds a single empty entry.
                    specDesc.AddRange(x.mainSpecDesc.Split('，'));
                }
            }
            return specDesc;
        }
        /// <summary>
        /// Concatenates each group's sub name with its non-empty sub detail texts, each followed by
        /// a comma. For example, group "B" with details "x" and "y" gives "Bx,y". The final TrimEnd
        /// removes only trailing commas. A group with no sub name and no sub details adds nothing.
        /// A null source gives "".
        /// </summary>
        public static string GetSubSpecTextLine(List<goodsSpec> source)
        {
            if (source == null)
                return "";
            string subSpecTxt = "";
            foreach (var x in source)
            {
                subSpecTxt += x.subSpecName;
                foreach (var item in x.specList)
                {
                    if (!string.IsNullOrEmpty(item.subSpecDetailDesc))
                    {
                        subSpecTxt += $"{item.subSpecDetailDesc},";
                    }
                }
            }
            return subSpecTxt.TrimEnd(',');
        }
        /// <summary>
        /// Collects every non-empty sub detail text across all groups into one bracketed line, such
        /// as "[x,y]". If none exists it returns "" rather than "[]", so callers can test for
        /// emptiness. A null source gives "".
        /// </summary>
        public static string GetSubSpecText(List<goodsSpec> source)
        {
            if (source == null)
                return "";
            List<SpecListItem> specDesc = new List<SpecListItem>();

            foreach (var x in source)
            {
                specDesc.AddRange(x.specList);
            }
            var list = specDesc.Select(x => x.subSpecDetailDesc).Where(x => !string.IsNullOrEmpty(x));
            if (list.Any())
                return "[" + string.Join(",", list)+"]";
            return "";
        }
        /// <summary>
        /// Same grouping rules as GetSpecList, but each entry keeps the main text and the sub text
        /// side by side for two-language printing. Unlike GetSpecList, both remark labels are
        /// accepted in the unpriced branch, and there non-remark groups use the detail lines rather
        /// than a split description.
        /// </summary>
        public static List<SpecInfo> GetSpecInfoList(List<goodsSpec> source, bool specSmTypePrice)
        {
            List<SpecInfo> specDesc = new List<SpecInfo>();
            foreach (var x in source)
            {
                if (specSmTypePrice)
                {
                    foreach (var item in x.specList)
                    {
                        if (!string.IsNullOrEmpty(item.detailExtraPrice))
                        {
                            string number = item.number > 1 ? $" x{item.number}" : "";
                            // This price suffix has no space before "元", unlike the one in
                            // GetSpecList. Any change to one should be weighed against the layout
                            // of the other.
                            string descNew = item.mainSpecDetailDesc + "（+ " + item.detailExtraPrice + RenriTecConfig.zh("元") + $"）{number}";
                            // The sub text gets the same price but no count suffix. It stays empty
                            // when the item has no sub description, so a missing translation never
                            // prints a bare price.
                            string subDesc = "";
                            if (!string.IsNullOrEmpty(item.subSpecDetailDesc))
                            {
                                subDesc = item.subSpecDetailDesc + "（+ " + item.detailExtraPrice + RenriTecConfig.zh("元") + $"）";
                            }

                            specDesc.Add(new SpecInfo { mainSpecDetailDesc = descNew, subSpecDetailDesc = subDesc });
                        }
                        else
                        {
                            specDesc.Add(new SpecInfo { subSpecDetailDesc = item.subSpecDetailDesc, mainSpecDetailDesc = item.mainSpecDetailDesc });
                        }
                    }
                    if (x.mainSpecName == RenriTecConfig.zh("-备注："))
                        specDesc.Add(new SpecInfo { mainSpecDetailDesc = x.mainSpecName + x.mainSpecDesc, subSpecDetailDesc = x.subSpecName + x.subSpecDesc });
                }
                else if (x.mainSpecName == RenriTecConfig.zh("备注：")
                    || x.mainSpecName == RenriTecConfig.zh("-备注："))
                    specDesc.Add(new SpecInfo { mainSpecDetailDesc = x.mainSpecName + x.mainSpecDesc, subSpecDetailDesc = x.subSpecName + x.subSpecDesc });

                else
                {
                    foreach (var item in x.specList)
                    {
                        specDesc.Add(new SpecInfo { mainSpecDetailDesc = item.mainSpecDetailDesc, subSpecDetailDesc = item.subSpecDetailDesc });
                    }
                }
            }
            return specDesc;
        }

        /// <summary>
        /// Starts as an empty list, so a freshly created group can be enumerated. The static
        /// helpers still assume a deserialized value is never null.
        /// </summary>
        public List<SpecListItem> specList { get; set; } = new List<SpecListItem>();
    }
    /// <summary>
    /// One output line pairing main text with sub text, as produced by GetSpecInfoList.
    /// </summary>
    public class SpecInfo
    {
        public string mainSpecDetailDesc { get; set; }
        public string subSpecDetailDesc { get; set; }
    }
    /// <summary>
    /// One option detail within a group, with its optional extra price as text and its count.
    /// </summary>
    public class SpecListItem
    {
        private string _mainSpecDetailDesc;
        public string specName { get; set; }
        public string specDetailDesc { get; set; }
        public string detailExtraPrice { get; set; }
        public string mainSpecDetailDesc
        {
            // An empty main detail text falls back to specDetailDesc. The sub text has no fallback
            // and may stay empty.
            get { return string.IsNullOrEmpty(_mainSpecDetailDesc) ? specDetailDesc : _mainSpecDetailDesc; }
            set { _mainSpecDetailDesc = value; }
        }
        public string subSpecDetailDesc { get; set; }

        /// <summary>
        /// The count that GetSpecList and GetSpecInfoList print as " xN". It is shown only when
        /// greater than 1.
        /// </summary>
        public int number { get; set; }
    }
    /// <summary>
    /// 小票上的税列表
    /// </summary>
    public class TaxItem
    {
        /// <summary>
        /// Numeric id of the tax type. The rate and amount are kept as preformatted text.
        /// </summary>
        public long taxTypeId { get; set; }
        public string taxTypeName { get; set; }
        public string taxRate { get; set; }
        public string taxAmount { get; set; }
    }

    /// <summary>
    /// 外卖切纸方式
    /// </summary>
    public class MarkSetInfo
    {
        /// <summary>
        /// Position and size of the takeaway cut mark as whole numbers. Their unit is not fixed
        /// here.
        /// </summary>
        public int markLeftPosition { get; set; }
        public int markTopPosition { get; set; }
        public int markWidth { get; set; }
        public int markHeight { get; set; }
    }

    /// <summary>
    /// Data for a reservation slip. goodsAmt is a float, while the other amounts are preformatted
    /// text.
    /// </summary>
    public class ScheduledOrderData
    {
        public string remark { get; set; }
        public string payType { get; set; }
        public string payAmt { get; set; }
        public string shopName { get; set; }
        public string shopAddress { get; set; }
        public string shopPhone { get; set; }
        public string mealTm { get; set; }
        public string orderNo { get; set; }
        public string reserveNo { get; set; }
        /// <summary>
        /// Numeric reservation number, kept alongside the text reserveNo.
        /// </summary>
        public long reserveOrderNo { get; set; }
        public int guestsNum { get; set; }
        public string tableNameText { get; set; }
        public string goodsNumbers { get; set; }
        public string createTime { get; set; }
        public string reserveTime { get; set; }
        public string address { get; set; }
        public string contactName { get; set; }
        public string phone { get; set; }
        /// <summary>
        ///  收银员ID
        /// </summary>
        public string cashierId { get; set; }
        /// <summary>
        /// 开单人
        /// </summary>
        public string reserveUsr { get; set; }
        /// <summary>
        /// The tables booked for this reservation.
        /// </summary>
        public ReserveTable[] reserveTables { get; set; }

        /// <summary>
        /// 套餐菜明细列表
        /// </summary>
        public PreGoods[] goodsList { get; set; }
        /// <summary>
        /// 点菜明细列表
        /// </summary>
        public GoodPrintInfo[] detailList { get; set; }
        /// <summary>
        /// 商品总额
        /// </summary>
        public float goodsAmt { set; get; }
        /// <summary>
        /// 打印小票的时间点
        /// </summary>
        public string printTm { set; get; }
        /// <summary>
        /// 合计收款
        /// </summary>
        public string totalPrice { get; set; }
    }
    #endregion
}
