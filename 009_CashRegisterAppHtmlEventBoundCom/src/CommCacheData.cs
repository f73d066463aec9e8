/*
 * Keeps string settings in the SQLite table t_saas_cache, reads the cached goods table, and works
 * out the app version type from those settings. setItem and getItem give an insert-or-update and a
 * read by key, and GetAppVersionType builds on getItem. The version result is kept in a static
 * property, so the table is read only until that property has a value.
 */
using CashRegisterApp.Common.DataAccess;
using CashRegisterApp.Common.LogManager;
using System;
using System.Collections.Generic;
using System.Data;
using System.Data.SQLite;
using System.Linq;

namespace CashRegisterApp.HtmlEventBound.Components
{
    /// <summary>
    /// 公共本地内存缓存数据
    /// </summary>
    public class CommCacheData
    {
        /// <summary>
        /// 存储参数
        /// </summary>
        /// <param name="key">关键字</param>
        /// <param name="value">值</param>
        /// <returns></returns>
        public static string setItem(string key, string value)
        {
            // One parameter list serves the lookup and both writes, and a null value is stored as
            // an empty string.
            var sqlParam = new List<SQLiteParameter>()
            {
                new SQLiteParameter("@key", key),
                new SQLiteParameter("@value", value??""),
            };
            object retObj = SqliteAccess.ExecuteScalar("select k from t_saas_cache where k = @key", sqlParam);
            // A key counts as present only if its stored k is non-empty; the caller gets
            // ExecuteNonQuery's result as text.
            if (retObj == null || string.IsNullOrEmpty(retObj.ToString()))
            {
                return SqliteAccess.ExecuteNonQuery("insert into t_saas_cache(k,v) values(@key,@value)", sqlParam).ToString();
            }
            else
            {
                return SqliteAccess.ExecuteNonQuery("update t_saas_cache set v=@value where k=@key", sqlParam).ToString();
            }
        }

        /// <summary>
        /// 获取参数
        /// </summary>
        /// <param name="key">关键字</param>
        /// <returns></returns>
        public static string getItem(string key)
        {
            var sqlParam = new List<SQLiteParameter>()
            {
                new SQLiteParameter("@key", key)
            };
            object retObj = SqliteAccess.ExecuteScalar("select v from t_saas_cache where k = @key", sqlParam);
            // A missing key and an empty value both return "", so callers cannot tell them apart.
            return retObj!=null?retObj.ToString() : "";
        }

        /// <summary>
        /// 获取缓存所有商品信息
        /// </summary>
        /// <returns></returns>
        public static DataTable GetAllGoods()
        {
            try
            {
                DataSet ds = SqliteAccess.ExecuteDataSet("select * from t_saas_goods");
                var dt = ds.Tables[0];
                // An empty table returns null, the same as a failed read, so callers need only a
                // null check.
                if (dt == null || dt.Rows.Count == 0) { return null; }
                return dt;
            }
            catch (Exception ex)
            {
                Log.Write(LogType.ERROR, "读取全部商品", ex.Message);
                return null;
            }
        }

        /// <summary>
        /// APP版本类型
        /// 0 - 商超版
        /// 1 - 生鲜版
        /// 2 - 快餐版
        /// 12 - 快餐单品收银版
        /// </summary>
        public static int? appVersionType { get; set; }

        /// <summary>
        /// 获取APP版本类型
        /// </summary>
        /// <returns></returns>
        public static int GetAppVersionType()
        {
            // Once set, the cached value hides any later change to "versionType" until
            // appVersionType is set back to null.
            if (appVersionType == null)
            {
                var str = getItem("versionType");
                if (!string.IsNullOrEmpty(str))
                {
                    /** 解析初始化后台下载前缓存的配置参数 */
                    appVersionType = int.Parse(str);
                    if (appVersionType == 0) // 旧版商超 0代表普通商超 或 连锁总部
                    { 
                        var isFresh = getItem("freshModel") == "1";  // 是否为特色生鲜
                        var isMeal = getItem("mealModel") == "1"; // 是否为饭菜单品
                        if (isFresh) { appVersionType = 1;}
                        // mealModel is checked after freshModel, so if both are "1" the result is
                        // 2.
                        if (isMeal) { appVersionType = 2;}
                    }
                    else if (appVersionType != 12) // 新版版本号 +2 ，但是快餐单品除外
                    {
                        // For example, a stored 1 becomes 3, while 12 stays 12.
                        appVersionType += 2;
                    }
                }
                else
                {
                    /** 值为空默认是商超 */
                    appVersionType = 0;
                }
                
            }
            // Every branch above assigns a value, so .Value always has one here.
            return appVersionType.Value;
        }
    }
}
