using System.Collections.Generic;
using System.Runtime.InteropServices;

namespace CashRegisterApp.Common.Entity.FoodAi
{
    /// <summary>
    /// 源漫AI回调返回的数据，实际包含一个固定返回的结构体指针数据，请务必固定该类型的数据字段顺序
    /// </summary>
    [StructLayout(LayoutKind.Sequential, CharSet = CharSet.Ansi)]
    public struct YuanMangAiResult
    {
        /// <summary>
        /// 排序次序
        /// </summary>
        public int ordinal;

        /// <summary>
        /// 识别物料的准确率
        /// </summary>
        public float prob;

        /// <summary>
        /// 无用值
        /// </summary>
        public int status;

        /// <summary>
        /// 渲染框的X左边
        /// </summary>
        public int x;

        /// <summary>
        /// 渲染框的Y左边
        /// </summary>
        public int y;

        /// <summary>
        /// 识别到物料的像素宽
        /// </summary>
        public int w;

        /// <summary>
        /// 识别到物料的像素高
        /// </summary>
        public int h;

        /// <summary>
        /// 物料的名称，gb2312格式，该数据的值的长度是128
        /// </summary>
        [MarshalAs(UnmanagedType.ByValTStr, SizeConst = 128)]
        public string lable_name;
    }

    /// <summary>
    /// 源慢AI接口返回的数据
    /// </summary>
    public struct YuanMangAiOutput
    {
        /// <summary>
        /// 返回有结果的商品个数
        /// </summary>
        public int value;

        /// <summary>
        /// 识别到的商品详情(最大15)
        /// </summary>
        [MarshalAs(UnmanagedType.ByValArray, SizeConst = 15)]
        public YuanMangAiResult[] locts;

        /// <summary>
        /// 接收数据前必须调用这个方法初始化locts属性的lable_name属性
        /// </summary>
        public void Initialize()
        {
            // Creates all 15 slots. This matches SizeConst = 15, so the array is the size the
            // fixed-length marshalling expects.
            locts = new YuanMangAiResult[15];
            // The loop bound has to match the array size and SizeConst of 15.
            for (int i = 0; i < 15; i++)
            {
                // Fills each name with 128 NUL characters, the same as its ByValTStr SizeConst.
                // Because YuanMangAiResult is a struct, writing to locts[i] changes the array
                // element itself.
                locts[i].lable_name = new string((char)0, 128); ;
            }
        }

    }

    /// <summary>
    /// 接口翻译后的识别结果集合
    /// </summary>
    public class YuanMangAiResultInfo
    {
        /// <summary>
        /// 识别到的物料集合
        /// </summary>
        public List<YuanMangAiResultOutput> result { get; set; } = new List<YuanMangAiResultOutput>();

        /// <summary>
        /// 会话标识，如果会话标识无法对得上，数据将被抛弃
        /// </summary>
        public string sessionId { get; set; }
    }

    /// <summary>
    /// 单个识别物料输出对象
    /// </summary>
    public class YuanMangAiResultOutput
    {
        /// <summary>
        /// 排序次序
        /// </summary>
        public int ordinal { get; set; }

        /// <summary>
        /// 识别物料的准确率
        /// </summary>
        public float prob { get; set; }

        /// <summary>
        /// 无用值
        /// </summary>
        public int status { get; set; }

        /// <summary>
        /// 渲染框的X左边
        /// </summary>
        public int x { get; set; }

        /// <summary>
        /// 渲染框的Y左边
        /// </summary>
        public int y { get; set; }

        /// <summary>
        /// 识别到物料的像素宽
        /// </summary>
        public int w { get; set; }

        /// <summary>
        /// 识别到物料的像素高
        /// </summary>
        public int h { get; set; }

        /// <summary>
        /// 物料的名称，gb2312格式，该数据的值的长度是128
        /// </summary>
        public string lable_name { get; set; }

        /// <summary>
        /// 物料的编号，因为物料编号存在重复的现象，所以非编号，该值从1开始累加，用于辨别同一种物料出现多次的识别结果的状况
        /// </summary>
        public long index { get; set; }
    }

}
