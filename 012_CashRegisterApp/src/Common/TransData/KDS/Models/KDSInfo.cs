/*
 * Describes a KDS device and its setup as serializable data. KDSInfo carries the device's identity
 * strings, a list of KDSConfig entries for the sub-devices it contains, notices and a main-cashier
 * mark. KDSTermInfo names a terminal that an order refers to. None of the types hold logic; values
 * are stored and read as given.
 */
using System;
using System.Collections.Generic;
using System.Runtime.Serialization;


namespace CashRegisterApp.Common.TransData.KDS.Models
{
    /// <summary>
    /// KDS详情
    /// </summary>
    [DataContract]
    public class KDSInfo
    {
        /// <summary>
        /// Kept as an unparsed string. KDSConfig has a field with the same name and type, so each
        /// sub-device can carry its own value next to the parent's.
        /// </summary>
        [DataMember]
        public String bindDishs { get; set; }
        [DataMember]
        public String busiModel { get; set; }
        [DataMember]
        public String deviceInfo { get; set; }
        [DataMember]
        public String kdsName { get; set; }
        [DataMember]
        public String kdsSn { get; set; }
        [DataMember]
        public String systemType { get; set; }
        [DataMember]
        public String shopId { get; set; }

        /// <summary>
        /// 收银员的KDS默认为服务端设备
        /// </summary>
        [DataMember]
        public String serverAppSn { get; set; }

        /// <summary>
        /// Kds包含的子KDS
        /// </summary>
        [DataMember]
        public List<KDSConfig> kdsConfigs { get; set; }

        /// <summary>
        /// A new instance starts with an empty list, so Add works without a null check. A
        /// serializer that sets this property can replace that list.
        /// </summary>
        [DataMember]
        public List<String> notices { get; set; } = new List<string>();

        /// <summary>
        /// KDS标记为主收银机
        /// </summary>
        [DataMember]
        public String mainCashier { get; set; } = "";
     
    }

    /// <summary>
    /// 收银终端关联模式设置。
    /// </summary>
    public class KDSConfig
    {
        //设备编号
        [DataMember]
        public String kdsSn { get; set; }
        //设备名称
        [DataMember]
        public String name { get; set; }

        /// <summary>
        /// Like the other KDSConfig fields, this is a plain string with no checks or default, so it
        /// stays null until it is assigned.
        /// </summary>
        [DataMember]
        public String tmReserve1 { get; set; }

        [DataMember]
        public string bindDishs { get; set; }
    }

    /// <summary>
    /// 订单中指定终端的信息
    /// </summary>
    public class KDSTermInfo
    {
        /// <summary>
        /// 打印机编号
        /// </summary>
        public String tmSerialNo { get; set; }

        /// <summary>
        /// 保留字段1:定义不同KDS打印不同类型商品（菜品？膳食？）
        /// A#CA7EA2B27C6148D6B42CD5E52482AE125D#厨房
        /// S#A63F4DD56DAF4F31BF44409B42F8475B23#水房
        /// R#AF93B7E68FAF414497005AF941E82D4B20#热菜
        /// T#C6A09CF132E9452E92C04301F725FE948B#凉菜
        /// L#F96B5CA51B8E4B2B8F74B8486046F1C22A#冷拼
        /// D#BFDC018019B144C392EFEC61798DD13B22#点心
        /// Z#A0DCFD7BC45640CCAACAD87DAF4F309916#主食
        /// J#EBBE6527A2EF4614AE0FBE7C939B1BBE3D#酒水
        /// Q#EA89CF139525407296C9360186570E9310#汤
        /// N#CF9929F2F009477EBF18DACA019E1E7432#其它
        /// </summary>
        public String tmReserve1 { get; set; }

        /// <summary>
        ///  打印机名称
        /// </summary>
        public String tmNameCn { get; set; }
    }
}
