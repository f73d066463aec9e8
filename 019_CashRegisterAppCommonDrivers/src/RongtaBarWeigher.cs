/*
 * Stores a per-IP barcode format in saas_bak.dat in the current directory, then uses it when
 * sending PLU (product) records to a scale through RongtaAPI. setBarCodeFormat writes the format
 * under a section named by the IP, and sendPlus reads it back through checkBarCode18 to choose
 * between two barcode layouts. sendPlus loads SYSTEM.CFG, connects, and downloads the records in
 * JSON batches of at most four, logging each batch. It stops at the first batch the scale rejects.
 */
using CashRegisterApp.Common.LogManager;
using Newtonsoft.Json;
using Newtonsoft.Json.Linq;
using System;

namespace CashRegisterApp.Common.Drivers
{
    class RongtaBarWeigher
    {
        /// <summary>
        /// Connection id filled in by rtscaleConnect and shared by every later call, so concurrent
        /// sendPlus calls overwrite each other's id.
        /// </summary>
        static int connid;

        /// <summary>
        /// Only the format is saved; port is ignored and the method returns true whenever
        /// WriteIniFile does not throw. A later sendPlus to the same ip reads this value back.
        /// </summary>
        public static bool setBarCodeFormat(string ip, int port, string barCodeType)
        {
            IniHelper iniHelper = new IniHelper(Environment.CurrentDirectory + "\\saas_bak.dat");
            iniHelper.WriteIniFile(ip, "codetype", barCodeType);
            return true;
        }

        public static bool sendPlu(string ip, int port, string pluCode, string barCode, string unitAmt, string weigherType, string saveDay, string pWeigher,
            string goodsName)
        {
            return false;
        }

        public static bool sendPlus(string ip, int port, SendPluData[] datas)
        {
            // Read before connecting; an ip that has no stored codetype falls back to the non-18
            // layout.
            bool is18 = checkBarCode18(ip);

            RongtaAPI.rtscaleLoadIniFile(@".\toledo\SYSTEM.CFG");
            // A negative result means no connection, and nothing is sent.
            if (RongtaAPI.rtscaleConnect(ip, 0, ref connid) < 0)
            {
                return false;
            }

            // Ceiling of Length / 4: 10 records give t = 3 batches of 4, 4 and 2. An empty array
            // gives 0 batches, so the method returns true right after connecting.
            var t = datas.Length / 4 + (datas.Length % 4 > 0 ? 1 : 0);
            for (int i = 0; i < t; i++)
            {
                JArray jArray = new JArray();
                for (int j = 0; j < 4; j++)
                {
                    if (i * 4 + j >= datas.Length)
                        break;

                    var pludata = new Pludata();
                    var pluCode = int.Parse(datas[i * 4 + j].pluCode);
                    pludata.PluName = datas[i * 4 + j].goodsName;
                    pludata.LFCode = pluCode;
                    pludata.Code = datas[i * 4 + j].barCode.Substring(is18 ? 1 : 2);

                    pludata.BarCode = is18 ? 33 : 2;
                    pludata.UnitPrice = int.Parse(datas[i * 4 + j].unitAmt);

                    pludata.Deptment = int.Parse(datas[i * 4 + j].barCode.Substring(0, is18 ? 1 : 2));
                    pludata.Tare = 0;
                    pludata.ShlefTime = int.Parse(datas[i * 4 + j].saveDay);
                    pludata.PackageType = int.Parse(datas[i * 4 + j].weigherType);
                    //是否称重1为称重0为计件，目前1为重量0为计数
                    pludata.PackageWeight = pludata.PackageType == 0 ? double.Parse(datas[i * 4 + j].pWeigher) : 1;
                    pludata.WeightUnit = pludata.PackageType == 0 ? 4 : 10;

                    if ((pludata.PackageType == 1) && is18)
                    {
                        //量贩18位条码要加此行
                        pludata.BarCode = 35;
                    }
                    pludata.Tolerance = 0;
                    pludata.Message1 = 0;
                    pludata.Message2 = 0;
                    pludata.LabelId = 0;
                    pludata.Rebate = 0;
                    pludata.QtyUnit = 0;

                    // The serialize-then-parse round trip turns the Pludata object into a JObject,
                    // so it can be added to the JArray.
                    var jObj = (JObject)(JsonConvert.DeserializeObject(JsonConvert.SerializeObject(pludata)));
                    jArray.Add(jObj);
                }

                if (jArray.Count > 0)
                {
                    string jsonString = jArray.ToString();
                    // The batch index i is passed along with the JSON; 0 is taken as success.
                    // Batches sent before a failure are not undone.
                    var ret = RongtaAPI.rtscaleDownLoadPLU(connid, jsonString, i);
                    var r =  ret == 0;
                    Log.Write(LogType.Info, $"容大下发PLU({(r ? "成功" : "失败")})", jsonString);
                    if (!r)
                    {
                        return false;
                    }
                }
            }

            return true;
        }

        static bool checkBarCode18(string ip)
        {
            var iniHelper = new IniHelper(Environment.CurrentDirectory + "\\saas_bak.dat");
            var codetype = iniHelper.ReadIniFile(ip, "codetype");
            // Only these two stored values select the 18-digit layout.
            if (codetype == "03" || codetype == "07")
            {
                return true;
            }

            return false;
        }
    }
}
