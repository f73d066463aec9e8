using System;
using System.Collections.Generic;
using System.Linq;

namespace CashRegisterApp.Common.Entity
{
    /// <summary>
    /// Cloud printer configuration. psamIssuer holds comma-separated kitchen print counts that
    /// KitCount and KitTakeOutCount read.
    /// </summary>
    public class CloundDeviceDto
    {
        /// <summary>
        /// 设备序列号
        /// </summary>
        public string tmSerialNo { get; set; }

        /// <summary>
        /// 厂商编号
        /// </summary>
        public string tmEvmemexId { get; set; }

        /// <summary>
        /// 厂商名称
        /// </summary>
        public string tmProducer { get; set; }

        /// <summary>
        /// Mac地址
        /// </summary>
        public string mac { get; set; }

        /// <summary>
        /// 所属区域
        /// </summary>
        public string tmInstArea { get; set; }

        /// <summary>
        /// 名
        /// </summary>
        public string tmNameCn { get; set; }


        /// <summary>
        /// printType is a code string. newType, isOpenSpeed and isOnlyTakeOut below are also
        /// strings, not booleans.
        /// </summary>
        public string printType { get; set; }
        /// <summary>
        /// 纸张宽度
        /// </summary>
        public int paperWidth { get; set; }


        /// <summary>
        /// 签购单，workorder ，matter, 02,16,3
        /// </summary>
        public string type { get; set; }

        public string newType { get; set; }

        public string isOpenSpeed { get; set; }

        public string isOnlyTakeOut { get; set; }
        /// <summary>
        /// 设备Ip
        /// </summary>
        public string printIp { get; set; }
        /// <summary>
        /// MT200产品线转过来的是DL*等等
        /// </summary>
        public string deviceType { get; set; }

        /// <summary>
        /// 该账单涉及的商品列表
        /// </summary>
        public List<string> goodsGroupIds { get; set; } = new List<string>();

        /// <summary>
        /// 设备需要打印的商品列表
        /// </summary>
        public List<string> goodsList { get; set; } = new List<string>();

        /// <summary>
        /// 设备需要打印的菜品分类列表
        /// </summary>
        public List<string> typesList { get; set; } = new List<string>();

        /// <summary>
        /// 设备需要打印的档口列表
        /// </summary>
        public List<string> stallsList { get; set; } = new List<string>();

        /// <summary>
        /// tmTmsParam, tmReserve1 and tmModel are passed through as strings.
        /// </summary>
        public string tmTmsParam { get; set; }

        public string tmReserve1 { get; set; }

        public string tmModel { get; set; }

        /// <summary>
        /// 绑定类型(00:门店标签打印机,01外卖平台标签打印机， 255通用)
        /// </summary>
        public string bindType { get; set; }

        /// <summary>
        /// 外卖票和小票数据转到一个打印机的拓展属性
        /// </summary>
        public string printExtraType { get; set; }

        /// <summary>
        /// 外卖标签的类型，
        /// </summary>
        public string printTakeAway { get; set; }

        /// <summary>
        /// 纸张长度，用于标签打印机
        /// </summary>
        public int paperHeigth { get; set; }

        /// <summary>
        /// 纸张宽度，用于标签打印机
        /// </summary>
        public int paperLabelWidth { get; set; }

        /// <summary>
        /// 1表示后厨小票可以打印多份，订单条数乘以份数和后厨小票打印份数,0为默认（一种品相打印一份）
        /// </summary>
        public string virtualTerm { get; set; }

        /// <summary>
        /// 后厨小票打印份数,100,1,0
        /// </summary>
        public string psamIssuer { get; set; }

        /// <summary>
        /// 后厨打印小票的份数，根据 psamIssuer 进行分割获取
        /// </summary>
        public int KitCount
        {
            get
            {
                // A value with no comma, such as "2", is not parsed and gives 1.
                if (!string.IsNullOrEmpty(psamIssuer) && psamIssuer.Contains(","))
                {
                    var dataArr = psamIssuer.Split(',');
                    int num = 0;
                    // Reads the first part of the value. For "100,1,0" this gives 100. Text that
                    // is not a number, such as "a,1", gives 0, not 1.
                    int.TryParse(dataArr[0], out num);
                    return num;
                }
                else
                {
                    return 1;
                }
            }
        }

        /// <summary>
        /// 后厨打印外卖票的份数，根据 psamIssuer 进行分割获取
        /// </summary>
        public int KitTakeOutCount
        {
            get
            {
                // The same comma rule as KitCount applies: with no comma the result is 1.
                if (!string.IsNullOrEmpty(psamIssuer) && psamIssuer.Contains(","))
                {
                    var dataArr = psamIssuer.Split(',');
                    // With fewer than three parts, such as "2,1", there is no third field, so the
                    // result defaults to 1.
                    if (dataArr.Length < 3)
                    {
                        return 1;
                    }
                    int num = 0;
                    // Reads the third part of the value, so "100,1,0" gives 0. Text that is not a
                    // number also gives 0.
                    int.TryParse(dataArr[2], out num);
                    return num;
                }
                else
                {
                    return 1;
                }
            }
        }

        /// <summary>
        /// The list starts empty and is never null after construction.
        /// </summary>
        public List<string> specTempIdList { get; set; } = new List<string>();
        /// <summary>
        /// 打印输出模板Id属性，默认都为1，多订单合单打印时具有不同的模板Id
        /// </summary>
        public List<string> customPraIdList { get; set; } = new List<string>();
    }

    /// <summary>
    /// 打印彩色信息
    /// </summary>
    public class ColorPrintInfo
    {
        /// <summary>
        /// 标题字体是否使用红色
        /// </summary>
        public bool TakeoutTitle { get; set; } = false;
        /// <summary>
        /// 桌号是否为红色
        /// </summary>
        public bool TableName { get; set; } = true;

        /// <summary>
        /// 是否打印备注
        /// </summary>
        public bool Remark { get; set; } = true;

        /// <summary>
        /// 是否打印购买数量
        /// </summary>
        public bool GoodsNumber { get; set; } = true;

        /// <summary>
        /// 是否打印做法
        /// </summary>
        public bool Props { get; set; } = true;
    }
}
