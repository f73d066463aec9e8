/*
 * Saves a JSON request's text payload under its order number in t_saas_order_tempdata. It inserts
 * a row the first time and updates that row afterwards, then returns a serialized RspBase. The
 * existence check and the write are separate statements that share one parameter list. Any
 * exception, such as malformed JSON or a null data object, is logged and reported as resultCode
 * "9999" with the exception message.
 */
using System;
using System.Collections.Generic;
using System.Data.SQLite;
using CashRegisterApp.Common.DataAccess;
using CashRegisterApp.Common.LogManager;
using CashRegisterApp.Common.TransData.MealCluster.ReqAndRspDatas;
using Newtonsoft.Json;

namespace CashRegisterApp.HtmlEventBound.Components
{
    /// <summary>
    /// 临时数据（按账单序号保存，action：tempData）
    /// </summary>
    public class TempDataManger
    {
        /// <summary>
        /// 保存临时数据：按 thirdOrderNo 写入 t_saas_order_tempdata，已有则更新
        /// </summary>
        /// <param name="request">TempDataReqData JSON</param>
        /// <returns>RspBase JSON</returns>
        public static string SetTempData(string request)
        {
            // On success this response is returned with RspBase's own defaults, since only the
            // catch block sets its fields.
            RspBase rsp = new RspBase();
            try
            {
                TempDataReqData req = JsonConvert.DeserializeObject<TempDataReqData>(request);
                // Null order numbers and payloads become empty strings, so every request without
                // an order number reads and writes the same row keyed by "". The timestamp keeps
                // milliseconds after a comma.
                List<SQLiteParameter> paras = new List<SQLiteParameter>()
                {
                    new SQLiteParameter("@thirdorderno", req.data.thirdOrderNo ?? ""),
                    new SQLiteParameter("@datastr", req.data.dataStr ?? ""),
                    new SQLiteParameter("@updatetm", DateTime.Now.ToString("yyyy-MM-dd HH:mm:ss,fff")),
                };
                // A null scalar means no row yet exists for this order number, so the insert
                // branch runs.
                object val = SqliteAccessMeal.ExecuteScalar("select thirdorderno from t_saas_order_tempdata where thirdorderno = @thirdorderno", paras);
                if (val == null)
                {
                    SqliteAccessMeal.ExecuteNonQuery("insert into t_saas_order_tempdata(thirdorderno,datastr,updatetm) values(@thirdorderno,@datastr,@updatetm)", paras);
                }
                else
                {
                    SqliteAccessMeal.ExecuteNonQuery("update t_saas_order_tempdata set datastr=@datastr,updatetm=@updatetm where thirdorderno=@thirdorderno", paras);
                }
            }
            catch (Exception e)
            {
                Log.Write(LogType.Error, "SetTempData", e.Message);
                rsp.resultCode = "9999";
                rsp.resultMsg = e.Message;
            }
            return JsonConvert.SerializeObject(rsp);
        }
    }
}
