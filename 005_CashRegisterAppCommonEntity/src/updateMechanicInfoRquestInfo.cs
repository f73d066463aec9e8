using System;

namespace CashRegisterApp.Common.Entity
{
    /// <summary>
    /// 修改核销台数据
    /// </summary>
    public class updateMechanicInfoRquestInfo
    {
        /// <summary>
        /// Time the message was created.
        /// </summary>
        public DateTime CreateTime { get; set; }

        /// <summary>
        /// 核销台编号
        /// </summary>
        public long MechanicId { get; set; }

        /// <summary>
        /// 助手状态
        /// </summary>
        public string AssistantStatus { get; set; }


        /// <summary>
        /// Content is free-form text. versionNo is nullable, so it can be left out.
        /// </summary>
        public string Content { get; set; }

        /// <summary>
        /// 大小台机器套台后的版本号
        /// </summary>
        public long? versionNo { get; set; }
    }
}
