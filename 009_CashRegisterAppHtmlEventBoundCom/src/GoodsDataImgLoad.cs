/*
 * Downloads goods images into the localimgs folder and keeps the table t_saas_goods_imgurl. The
 * table maps a key k to the URL-encoded remote image URL pc, a local path pl and plc, the value
 * last stored by SetGoodsLocalUrl. PushGoodsLocalUrlSqls queues an upsert of pc, and
 * GetNeedLoadData returns rows whose plc is null or differs from pc. DownLoadImg fetches one
 * image, and SetGoodsLocalUrl records pl and plc.
 */
using CashRegisterApp.Common.DataAccess;
using CashRegisterApp.Common.LogManager;
using CashRegisterApp.Common.Tools;
using System;
using System.Collections.Generic;
using System.IO;
using System.Web;

namespace CashRegisterApp.HtmlEventBound.Components
{
    /// <summary>
    /// 商品-图片下载
    /// </summary>
    class GoodsDataImgLoad
    {
        internal string _dirGoodsImg = AppDomain.CurrentDomain.BaseDirectory + "\\localimgs\\";
        internal bool ThreadFlag;
        internal int ThreadExecCount;
        internal void ResetExecCount()
        {
            ThreadExecCount = 5;
        }
        internal bool DownLoadImg(string goodsId, string url, ref string fileName)
        {
            try
            {
                Log.Write(LogType.GOODS_DOWNLOAD, "开始下载图片", $"商品ID=[{goodsId}]，URL=[{url}]");
                if (!Directory.Exists(_dirGoodsImg))
                {
                    Directory.CreateDirectory(_dirGoodsImg);
                }
                // The local name is goodsId plus the URL's extension, e.g. goodsId 42 with
                // ".../a.png" gives localimgs\42.png; an existing file of that name is replaced.
                fileName = _dirGoodsImg + goodsId + Path.GetExtension(url);
                if (File.Exists(fileName))
                {
                    File.Delete(fileName);
                }
                // When the size check fails, the method still returns true but sets fileName to
                // "", so the caller gets no local path for this goods.
                if (!DownLoadHelper.DownLoadFileButCheckSize(url, fileName, 301))
                {
                    fileName = "";
                    Log.Write(LogType.GOODS_DOWNLOAD, "图片大小超出", $"商品ID=[{goodsId}]，LOCAL=[{fileName}]");
                    return true;
                }

                if (File.Exists(fileName))
                {
                    Log.Write(LogType.GOODS_DOWNLOAD, "图片下载成功", $"商品ID=[{goodsId}]，LOCAL=[{fileName}]");
                    FileInfo fi = new FileInfo(fileName);
                    //图片采用原图
                    File.Copy(fileName, _dirGoodsImg + "big_" + fi.Name, true);
                    DownLoadHelper.GetThumImage(fileName, fileName);
                    return true;
                }
            }
            catch (Exception ex)
            {
                Log.Write(LogType.GOODS_DOWNLOAD, "图片下载异常", $"商品ID=[{goodsId}]，URL=[{url}]，LOCAL=[{fileName}]，EX={ex.Message}");
            }
            // false comes back after an exception or when no file exists once the download
            // returns.
            return false;
        }
        internal void Clear()
        {
            // Zeroes the counter that ResetExecCount sets to 5, then deletes every row of the
            // image table; a failed delete is only logged.
            ThreadExecCount = 0;
            try
            {
                SqliteAccess.ExecuteNonQuery("delete from t_saas_goods_imgurl");
            }
            catch (Exception ex)
            {
                Log.Write(LogType.GOODS_DOWNLOAD, "清空商品图片缓存", ex.Message);
            }
        }
        internal void SetGoodsLocalUrl(string key, string pl, string plc)
        {
            string ppl = HttpUtility.UrlEncode(pl);
            string pplc = HttpUtility.UrlEncode(plc);
            // pl and plc are URL-encoded like pc, so passing the row's current remote URL as plc
            // makes pc equal plc and drops the row from GetNeedLoadData.
            string sql = "update t_saas_goods_imgurl set pl='" + ppl + "', plc='" + pplc + "' where k='" + SqlText(key) + "'";
            SqliteAccess.ExecuteNonQuery(sql);
        }
        internal string GetGoodsLocalUrl(string key)
        {
            // Returns the URL-decoded local path, or "" when no row has this key.
            object o = SqliteAccess.ExecuteScalar($"select pl from t_saas_goods_imgurl where k = '{SqlText(key)}'");
            if (o == null) return "";
            if (!string.IsNullOrEmpty(o.ToString()))
            {
                o = HttpUtility.UrlDecode(o.ToString());
            }
            return o.ToString();
        }
        internal void PushGoodsLocalUrlSqls(string key, string url, List<string> sqls)
        {
            string pc = HttpUtility.UrlEncode(url);
            string k = SqlText(key);
            // The two statements form an upsert: the insert adds a row only when none has this
            // key. A new row has a null plc, so GetNeedLoadData selects it.
            sqls.Add($"update t_saas_goods_imgurl set pc='{pc}' where k='{k}'");
            sqls.Add($"insert into t_saas_goods_imgurl(k, pc) select '{k}', '{pc}' where not exists(select 1 from t_saas_goods_imgurl where k = '{k}')");
        }
        internal System.Data.DataTable GetNeedLoadData()
        {
            try
            {
                System.Data.DataTable dt = SqliteAccess.ExecuteDataSet("select * from t_saas_goods_imgurl where plc is null or pc!=plc").Tables[0];
                // No rows yields an empty DataTable while a failed query yields null, so callers
                // can tell the two apart.
                if (dt == null || dt.Rows.Count == 0) return new System.Data.DataTable();
                return dt;
            }
            catch (Exception ex)
            {
                Log.Write(LogType.GOODS_IMG_DOWNLOAD, "GoodsDataImgLoad.GetNeedLoadData", ex.Message);
                return null;
            }

        }
        /// <summary>
        /// SQL字符串转义
        /// </summary>
        private static string SqlText(string value)
        {
            // Doubles single quotes so the value can sit inside a single-quoted SQL literal; null
            // becomes an empty string.
            return (value ?? "").Replace("'", "''");
        }
    }


}
