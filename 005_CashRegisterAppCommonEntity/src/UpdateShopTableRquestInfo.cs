using System;

namespace CashRegisterApp.Common.Entity
{
    /// <summary>
    /// 套台功能修改之后，发送消息到桌台机，让桌台机更新本地数据（由于之前套台是链接服务器，所以依赖于服务端的WebSocket，修改之后需要给所有的机器发送广播，来更新本地数据）
    /// </summary>
    public class UpdateShopTableRquestInfo
    {
        /// <summary>
        /// Time the message was created. Unlike the Dto types, these field names use leading
        /// capitals.
        /// </summary>
        public DateTime CreateTime { get; set; }

        /// <summary>
        /// 桌台Id
        /// </summary>
        public long TableId { get; set; }

        /// <summary>
        /// 活台绑定的款台设备
        /// </summary>
        public string TermId { get; set; }
        /// <summary>
        /// 助手状态
        /// </summary>
        public string AssistantStatus { get; set; }
        /// <summary>
        /// 桌台状态Y桌台类型N自助机
        /// </summary>
        public string DeskStatus { get; set; }

        /// <summary>
        /// Content is free-form text carried with the table update.
        /// </summary>
        public string Content { get; set; }

        /// <summary>
        /// 关联灯的开关
        /// </summary>
        public string lightStatus { get; set; }
    }
}
