/*
 * Pairs a FileWatchNoticeType with an untyped Data payload, so receivers switch on Type to know
 * how to read Data.
 */
using System;

namespace CashRegisterApp.Common.Entity
{
    public enum FileWatchNoticeType
    {
        //老本地打印机修改打印模板事件
        PrintTemplateChange,
        //老本地打印机修改积分模板事件
        VipPhotoChange,
        //老本地打印机修改充值模板
        PurchasePhotoChange,
        //人员信息模板成功
        VipFaceChange,
        //人脸搜索中
        VipFaceSearch,
        //人脸搜索成功
        AiSuccess,
        //上传信息失败
        Upload,
        /// <summary>
        /// The enum sets no explicit values, so each member numbers on from Upload, and inserting a
        /// member earlier shifts every later value.
        /// </summary>
        PrintDriver,
        UploadSuccess,
        TakePhotoSuccess,
        FaceUploadSuccess,
        CameraSuccess,
        Print,
        Printer,
        ModelVersion,
    }
    public class FileWatchInfo
    {
        /// <summary>
        /// 类型
        /// </summary>
        public FileWatchNoticeType Type { get; set; }
        /// <summary>
        /// 携带数据
        /// </summary>
        public Object Data { get; set; }
    }
}
