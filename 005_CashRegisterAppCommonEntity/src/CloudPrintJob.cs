using System;
using System.Collections.Generic;

namespace CashRegisterApp.Common.Entity
{
    /// <summary>
    /// 云小票的打印组件
    /// </summary>
    public class CloudPrintJob
    {
        /// <summary>
        /// 接口打印需要的打印机设备标识列表
        /// </summary>
        public List<string> appSnList { get; set; }

        /// <summary>
        /// 小票唯一性标识
        /// </summary>
        public string uuid { get; set; }

        /// <summary>
        /// 打印请求标识，1：打印，2：预览
        /// </summary>
        public int printCount { get; set; }

        /// <summary>
        /// 打印时间戳
        /// </summary>
        public string printTime { get; set; }

        /// <summary>
        /// 小票类型，00：点餐小票、01：格口小票、02：收银小票、11:后厨小票
        /// </summary>
        public string ticketType { get; set; }

        /// <summary>
        /// 小票宽度，单位mm
        /// </summary>
        public int ticketWidth { get; set; }

        /// <summary>
        /// 小票内容
        /// </summary>
        public string lineStr { get; set; }

        /// <summary>
        /// 取分割线的数据，很可能返回empty
        /// </summary>
        /// <returns></returns>
        public string GetLineStr()
        {
            // A null list gives an empty string instead of throwing.
            if (list==null)
            {
                return string.Empty;
            }
            // Only the first item made entirely of dashes counts. For example "-----" is returned,
            // while "--a--" and "" are skipped.
            foreach (var info in list)
            {
                if (!string.IsNullOrEmpty(info.data) && info.data.Trim(new char[] { '-'}).Length==0)
                {
                    return info.data;
                }
            }
            // If no item is a divider line, the result is an empty string, and callers must handle
            // that case.
            return string.Empty;
        }

        /// <summary>
        /// 打印终端信息，服务端补充该属性
        /// </summary>
        public List<printTermId> printTermIds { get; set; } = new List<printTermId>();

        /// <summary>
        /// 待打印数据集合
        /// </summary>
        public List<CloudPrintJobItem> list { get; set; } = new List<CloudPrintJobItem>();

        /// <summary>
        /// 小票数据包含的款台标识列表(小票来自哪些款台，发起该次打印请求的终端)
        /// </summary>
        public List<string> appTerimList { get; set; } = new List<string> { };
    }

    /// <summary>
    /// One printable item. dataType, align and fontSize are numeric codes listed in the comments
    /// below.
    /// </summary>
    public class CloudPrintJobItem
    {
        /// <summary>
        /// 打印内容类型，0=文本，1=小票分割符，2=小票空格，3=二维码，4=图片
        /// </summary>
        public int dataType { get; set; }

        /// <summary>
        /// 对齐方式，0=左对齐，1=右对齐，2=中间对齐
        /// </summary>
        public int align { get; set; }

        /// <summary>
        /// 打印数据，若为图片则是图片路径，字符集是UTF8，从1..512
        /// </summary>
        public string data { get; set; }

        /// <summary>
        /// 字体大小，0=正常(8*16点阵)，1=中(12*24点阵)，2=大(16*32点阵)，3=特大(24*48点阵)，4=高倍高(8*32点阵)
        /// </summary>
        public int fontSize { get; set; }

        /// <summary>
        /// 将int转换为字体大小数据
        /// </summary>
        /// <param name="fontSize"></param>
        /// <param name="dHeight"></param>
        /// <returns></returns>
        public static int GetFontSize(int fontSize,bool dHeight)
        {
            //高倍高优先级最高
            if (dHeight)
            {
                // When dHeight is true the result is 4 whatever fontSize is.
                return 4;
            }
            // A zero or negative fontSize also falls into this branch and returns 0.
            if (fontSize <= 8)
            {
                return 0;
            }
            else if (fontSize <= 16)
            {
                return 1;
            }
            else if (fontSize <= 24)
            {
                // Values 17 to 24 map to code 3, which skips code 2.
                return 3;
            }
            else
            {
                // Sizes above 24 fall back to normal size 0.
                return 0;
            }
        }
    }

    /// <summary>
    /// 打印终端数据
    /// </summary>
    public class printTermId
    {
        /// <summary>
        /// 打印终端唯一标识
        /// </summary>
        public string printAppSn { get; set; }

        /// <summary>
        /// 所属公司类型，1直营，2加盟
        /// </summary>
        public string companyType { get; set; }
    }
}
