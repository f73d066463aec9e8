/*
 * Builds the XML files that the scale task API reads: item data, a command pointing to that data,
 * a device entry pointing to the command, and a task pointing to the device file. Each method
 * writes UTF-8 text to dirPath\fileName and overwrites any earlier file. The two methods that
 * create GUIDs return them. The XML is built by string concatenation, and only the item name is
 * escaped.
 */
using CashRegisterApp.Common.Entity;
using Newtonsoft.Json;
using System;
using System.Linq;
using System.Text;

namespace CashRegisterApp.Common.Drivers
{
    internal class ToledoPluData
    {
        /// <summary>
        /// Writes one Item per entry inside a single Data root; an empty array gives just
        /// &lt;Data&gt;&lt;/Data&gt;.
        /// </summary>
        public static void DataExec(SendPluData[] datas, bool barCode18, string dirPath, string fileName)
        {
            var sb = new StringBuilder();

            //第一部分
            sb.Append("<Data>");
            for (var i = 0; i < datas.Length; i++)
            {
                sb.Append(GetItemString(datas[i]));
            }
            sb.Append("</Data>");

            //生成文件
            System.IO.File.WriteAllText(dirPath + "\\" + fileName, sb.ToString(), Encoding.UTF8);

        }

        /// <summary>
        /// Turns one SendPluData into an item with fixed IDs of 0 or 1 for department, category,
        /// tare, tax, label format and barcode. Only PLU, barcode, name, price, shelf life and unit
        /// type change from item to item.
        /// </summary>
        private static string GetItemString(SendPluData data)
        {
            var sb = new StringBuilder();
            sb.Append("<Item>");

            sb.Append("<PLU>" + data.pluCode + "</PLU>");    //注意pluCode是字符串
            sb.Append("<DepartmentID>0</DepartmentID>");

            sb.Append("<AlternativeItemIDs>");
            sb.Append("<AlternativeItemID>" + data.barCode + "</AlternativeItemID>");
            sb.Append("</AlternativeItemIDs>");

            sb.Append("<Descriptions>");
            // goodsName alone goes through SecurityElement.Escape, so & or < in a name does not
            // break the XML; other fields are inserted as they are.
            sb.Append("<Description ID=\"0\" Language =\"zho\" Type=\"ItemName\" Index=\"0\">" + System.Security.SecurityElement.Escape(data.goodsName) + "</Description>");
            // This ExtraText description carries the PLU code as its ID and has no text.
            sb.Append("<Description ID=\"" + data.pluCode + "\" Language =\"zho\" Type=\"ExtraText\" Index=\"0\"/>");
            sb.Append("</Descriptions>");

            sb.Append("<CategoryIDs>");
            sb.Append("<CategoryID>0</CategoryID>");
            sb.Append("</CategoryIDs>");

            sb.Append("<Tares>");
            sb.Append("<TareID>1</TareID>");
            sb.Append("</Tares>");

            #region 单号 20180119
            sb.Append("<ItemPrices>");
            // weigherType "1" gives a per-piece price (PCS), and any other value a per-kilogram
            // price (KGM). unitAmt is in fen, so "1250" is written as 12.50.
            sb.Append("<ItemPrice ValueTypeCode=\"BasePrice\" Index=\"0\" Currency=\"CNY\" Quantity=\"0\" DiscountFlag=\"true\" PriceOverrideFlag=\"true\" UnitOfMeasureCode=\"" + (data.weigherType == "1" ? "PCS" : "KGM") + "\">" + FenToYuan(data.unitAmt) + "</ItemPrice>");
            sb.Append("</ItemPrices>"); 
            #endregion

            sb.Append("<Taxes>");
            sb.Append("<TaxRuleID>0</TaxRuleID>");
            sb.Append("</Taxes>");

            // A shelf life of "0" leaves out the Dates block; any other value, empty included, is
            // written as a sell-by offset in days.
            if (data.saveDay != "0")
            {
                sb.Append("<Dates>");
                sb.Append("<DateOffset Type=\"SellBy\" PrintFormat=\"YYMMDD\" UnitOfOffset=\"day\">" + data.saveDay + "</DateOffset>");
                sb.Append("</Dates>");
            }

            sb.Append("<LabelFormats>");
            sb.Append("<LabelFormatID Index=\"0\">1</LabelFormatID>");
            sb.Append("</LabelFormats>");

            sb.Append("<Barcodes>");
            sb.Append("<BarcodeID>1</BarcodeID>");
            sb.Append("</Barcodes>");

            #region 单号 20180119
            // Per-piece items also get a fixed quantity of 1 that needs no entry.
            if (data.weigherType == "1")
            {
                sb.Append("<FixedQuantity UnitOfMeasureCode = \"PCS\" EntryRequiredFlag = \"false\" >1</FixedQuantity>");
            } 
            #endregion

            sb.Append("</Item>");
            return sb.ToString();
        }

        /// <summary>
        /// Writes an Update command with ClearData false for the item file. The returned GUID is
        /// the command ID and differs from the task ID that TaskExec returns.
        /// </summary>
        public static string CommandExec(string pluDataFileName, string dirPath, string fileName)
        {
            var taskId = Guid.NewGuid().ToString();
            var sb = new StringBuilder();

            //第一部分
            sb.Append("<Commands>");
            sb.Append("<Command>");
            sb.Append("<CommandText>Item</CommandText>");
            sb.Append("<CommandID>" + taskId + "</CommandID>");
            sb.Append("<Control>Update</Control>");
            sb.Append("<ClearData>false</ClearData>");
            sb.Append("<DataFile>" + pluDataFileName + "</DataFile>");
            sb.Append("</Command>");
            sb.Append("</Commands>");

            //生成文件
            System.IO.File.WriteAllText(dirPath + "\\" + fileName, sb.ToString(), Encoding.UTF8);
            return taskId;
        }

        /// <summary>
        /// Describes one scale at ip:port with 2 decimal digits, and links the command file to it
        /// by name.
        /// </summary>
        public static void DeviceExec(string pluCommandFileName, string ip, int port, string dirPath, string fileName)
        {
            var sb = new StringBuilder();

            //第一部分
            sb.Append("<Devices>");
            sb.Append("<Scale>");
            sb.Append("<DeviceID>1</DeviceID>");
            sb.Append("<ScaleNo>1</ScaleNo>");
            sb.Append("<ScaleType>bPlus</ScaleType>");
            sb.Append("<ConnectType>Network</ConnectType>");
            sb.Append("<ConnectParams>");
            sb.Append("<NetworkParams Type=\"Network\" Address=\"" + ip + "\" Port=\"" + port.ToString() + "\"/>");
            sb.Append("</ConnectParams>");
            sb.Append("<DecimalDigits>2</DecimalDigits>");
            sb.Append("<DataFile>" + pluCommandFileName + "</DataFile>");
            sb.Append("</Scale>");
            sb.Append("</Devices>");

            //生成文件
            System.IO.File.WriteAllText(dirPath + "\\" + fileName, sb.ToString(), Encoding.UTF8);
        }

        /// <summary>
        /// sendPlus passes the device file name as pluDataFileName, and the GUID returned here is
        /// the ID that QueryTask is asked about.
        /// </summary>
        public static string TaskExec(string pluDataFileName, string dirPath, string fileName)
        {
            var taskId = Guid.NewGuid().ToString();
            var sb = new StringBuilder();

            //第一部分
            sb.Append("<MTTask>");
            sb.Append("<TaskType>0</TaskType>");
            sb.Append("<TaskID>" + taskId + "</TaskID>");
            sb.Append("<DataFile>" + pluDataFileName + "</DataFile>");
            sb.Append("</MTTask>");

            //生成文件
            System.IO.File.WriteAllText(dirPath + "\\" + fileName, sb.ToString(), Encoding.UTF8);
            return taskId;
        }

        /// <summary>
        /// Parses the fen amount as a float using the current culture, so a non-numeric value
        /// throws FormatException; the result is rounded to two decimals.
        /// </summary>
        private static string FenToYuan(string fen)
        {
            return (float.Parse(fen) / 100).ToString("0.00");
        }
    }
}
