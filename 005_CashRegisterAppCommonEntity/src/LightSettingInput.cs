using System;

namespace CashRegisterApp.Common.Entity
{
    /// <summary>
    /// 设置灯控参数
    /// </summary>
    public class LightSettingInput
    {
        /// <summary>
        /// 产品Id
        /// </summary>
        public string product_id { get; set; }

        /// <summary>
        /// 设备名
        /// </summary>
        public string device_name { get; set; }

        /// <summary>
        /// 设备参数
        /// </summary>
        public Object @params { get; set; }


    }

    /// <summary>
    /// Typed version of LightSettingInput. params is a LightSetting here instead of an untyped
    /// object.
    /// </summary>
    public class Light4GInput
    {
        /// <summary>
        /// 产品Id
        /// </summary>
        public string product_id { get; set; }

        /// <summary>
        /// 设备名
        /// </summary>
        public string device_name { get; set; }

        /// <summary>
        /// 设备参数
        /// </summary>
        public LightSetting @params { get; set; }


    }

    /// <summary>
    /// Light state. powerstate and VoiceSwitch are ints. Per the comment below, announcing dishes
    /// and auto switch cannot both be on.
    /// </summary>
    public class LightSetting
    {
        public int powerstate { get; set; }
        /// <summary>
        /// 报菜和自动开关是俩个选项，不能同时打开
        /// </summary>
        public int VoiceSwitch { get; set; }

        /// <summary>
        /// Default voice text used when no audio value is given.
        /// </summary>
        public string audio { get; set; } = "黑呵呵哒哒哒";
    }
}
