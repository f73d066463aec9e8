/*
 * Builds print jobs for a logout receipt from a JSON template (a list of print models) and JSON
 * logout data, and reports how the template's goods detail group shows names and types. A width of
 * 80 picks cached template "8"; any other width picks "9". LogOutPrint parses the data, uses the
 * template passed in or else the cached one, and converts the data against that template. It then
 * fills the template into print items and wraps them in one job. For a local printer using the
 * cached template, it also sets up the printer page.
 */
using System.Collections.Generic;
using System.Linq;

using System.Drawing.Printing;

using Newtonsoft.Json;
using System.Data.SQLite;
using System.Data;
using CashRegisterApp.Common.Drivers;
using CashRegisterApp.PrintModelService.Components.PrintData;
using CashRegisterApp.Common.AppConfig;

namespace CashRegisterApp.PrintModelService.Components
{
    /// <summary>
    /// 打印模型服务类
    /// </summary>
    public partial class PrintModelService
    {
        /// <summary>
        /// 获取商品明细中的对应行类型
        /// </summary>
        /// <param name="width_p"></param>
        /// <returns>
        /// 0 其他情况
        /// 1 带有 （商品名称 | 类型）
        /// 2 Only商品名称
        /// </returns>
        public int ShowSaleGoodsInfoTypes(int width_p)
        {
            // A width of 80 selects cached template "8"; every other width, such as 58, selects
            // "9".
            string modelstr = CacheData.GetModelJSON(width_p == 80 ? "8" : "9", "");
            List<PrintModel> modellist = JsonConvert.DeserializeObject<PrintModel[]>(modelstr)?.ToList();
            if (modellist == null) return 0;
            var goodsGroup = modellist.FirstOrDefault(x => x.Id == "goodsTypeList");
            if (goodsGroup != null && goodsGroup.SubModels != null)
            {
                // Sub-models with a null or empty Id are removed first, so they never match the
                // lookups below.
                goodsGroup.SubModels = goodsGroup.SubModels.Where(x => !string.IsNullOrEmpty(x.Id)).ToList();
                var goodsName = goodsGroup.SubModels.FirstOrDefault(x => x.Id == "goodsTypeList.goodsName");
                var typeName = goodsGroup.SubModels.FirstOrDefault(x => x.Id == "goodsTypeList.typeName");
                bool goodsNameShow = goodsName != null && goodsName.Show;
                bool typeNameShow = typeName != null && typeName.Show;
                // For example, a shown name with a hidden or missing type returns 2, and a shown
                // type without a name returns 0.
                if (goodsNameShow && typeNameShow) return 1;
                else if (goodsNameShow && !typeNameShow) return 2;
                else return 0;
            }
            return 0;
        }

        /// <summary>
        /// 更具模板和数据生成打印JOB
        /// </summary>
        /// <param name="width_p"></param>
        /// <returns></returns>
        public List<PrintJob> LogOutPrint(string pName, string netPrint, int width_p, string dataStr, string modelStr = "")
        {
            // 解析参数信息
            LogoutPrintData printdata = JsonConvert.DeserializeObject<LogoutPrintData>(dataStr);
            // If the data string deserializes to null, the method returns an empty list and builds
            // no job.
            if (printdata == null) return new List<PrintJob>();

            // 尝试获取模板数据
            string jsonstr = string.IsNullOrEmpty(modelStr) ? CacheData.GetModelJSON(width_p == 80 ? "8" : "9", "") : modelStr;
            List<PrintModel> modellist = JsonConvert.DeserializeObject<PrintModel[]>(jsonstr).ToList();

            // 转化传入数据
            LogoutPrintDataEx printdataex = LogoutDataTrans(printdata, width_p, modellist);
            
            // 生成打印信息
            List<PrintInfo> sss = ImplantationData(modellist, printdataex);

            PrintJob job = new PrintJob();
            job.PrinterName = pName;
            // Only the exact string "0" means local printing; any other value, including null,
            // marks the job as a network job.
            job.netPrint = netPrint == "0" ? false : true;
            job.printInfos = sss;
            job.ModelStr = jsonstr;

            if (!job.netPrint && string.IsNullOrEmpty(modelStr))
            {
                // The page length is the Y start of the last print item plus 10, so printInfos
                // must hold at least one item here.
                PrintDriver.InitPrintSetting(pName, width_p, job.printInfos[job.printInfos.Count - 1].Start.Y + 10);
            }
            
            // When the data is not null, the returned list always holds exactly one job.
            List<PrintJob> ls = new List<PrintJob>() { job };          
            return ls;
        }


    }
}
