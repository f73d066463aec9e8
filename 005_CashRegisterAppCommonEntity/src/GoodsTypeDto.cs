namespace CashRegisterApp.Common.Entity
{
    /// <summary>
    /// 物料分类的类型
    /// </summary>
    public class GoodsTypeDto
    {
        /// <summary>
        /// 物料类型Id
        /// </summary>
        public int typeId { get; set; }

        /// <summary>
        /// 物料类型名称
        /// </summary>
        public string typeName { get; set; }
     
        /// <summary>
        /// 菜品分类 0其他 1出菜厨房 2出酒吧台 3出甜品水果 4炸锅房
        /// </summary>
        public string tState { get; set; }

        /// <summary>
        /// 菜品分类 出菜厨房、出酒吧台、出甜品水果 炸锅房
        /// </summary>
        public string reserve1 { get; set; }
      
        /// <summary>
        /// 类型图片
        /// </summary>
        public string typePic { get; set; }

        /// <summary>
        /// 父类型Id
        /// </summary>
        public int pid { get; set; }

        /// <summary>
        /// 动作编码
        /// </summary>
        public string actonCode { get; set; }

        /// <summary>
        /// 关联菜单的ID集合
        /// </summary>
        public string menuIds { get; set; }

        /// <summary>
        /// 来源门店的ID
        /// </summary>
        public int sourceShopId { get; set; }
       
        /// <summary>
        /// 微信点餐上显示的其他店铺数据
        /// </summary>
        public string tAppletState { get; set; }

        /// <summary>
        /// pad 上显示的分类状态 共用pid 字段 1: 显示
        /// </summary>
        public string tPadState { get; set; }

        /// <summary>
        /// 菜品分类呢等级
        /// </summary>
        public int level { get; set; }

        /// <summary>
        /// 父类型的父类型Id
        /// </summary>
        public int pid1 { get; set; }

        /// <summary>
        /// 父类型的父类型的父类型Id
        /// </summary>
        public int pid2 { get; set; }

        /// <summary>
        /// 父类型的父类型的父类型的父类型Id
        /// </summary>
        public int pid3 { get; set; }

        /// <summary>
        /// 后厨显示顺序
        /// </summary>
        public int theKitchenSort { get; set; }

        /// <summary>
        /// 关联大类Id
        /// </summary>
        public int relateTypeId { get; set; }

        /// <summary>
        /// 二级菜单是否允许显示
        /// </summary>
        public bool _showMain { get; set; }

        /// <summary>
        /// 父1
        /// </summary>
        public string typeName1 { get; set; }

        /// <summary>
        /// 父2
        /// </summary>
        public string typeName2 { get; set; }
    }
}
