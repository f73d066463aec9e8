using CashRegisterApp.Common.AppConfig;
using CashRegisterApp.Common.DataAccess;
using CashRegisterApp.Common.Drivers;
using CashRegisterApp.Common.Drivers.打印机;
using CashRegisterApp.Common.Entity;
using CashRegisterApp.Common.Entity.Device;
using CashRegisterApp.Common.Face;
using CashRegisterApp.Common.FileWatchEvent;
using CashRegisterApp.Common.LogManager;
using CashRegisterApp.Common.NetWork;
using CashRegisterApp.Common.Tools;
using CashRegisterApp.Common.TransData;
using CashRegisterApp.Common.TransData.KDS.Models;
using CashRegisterApp.Common.ThirdPackage;
using CashRegisterApp.Common.TransData.MealCluster.ReqAndRspDatas;
using CashRegisterApp.HtmlMqttNotify.Components;
using CashRegisterApp.HtmlMqttNotify.Components.TransData;
using CashRegisterApp.PrintModelService.Components;
using CashRegisterApp.PrintModelService.Components.PrintData;
using CefSharp;
using ZXing;
using ZXing.Common;
using ZXing.QrCode.Internal;
using Newtonsoft.Json;
using Newtonsoft.Json.Linq;
using System;
using System.Collections;
using System.Collections.Generic;
using System.Data;
using System.Data.SQLite;
using System.Diagnostics;
using System.Drawing;
using System.Drawing.Imaging;
using System.IO;
using System.IO.Ports;
using System.Linq;
using System.Net;
using System.Threading;
using System.Threading.Tasks;
using System.Windows.Forms;
using IniHelper = CashRegisterApp.Common.Tools.IniHelper;

namespace CashRegisterApp.HtmlEventBound.Components
{
    /// <summary>
    /// Holds no data of its own besides event subscriptions, the card-reader callback and the
    /// cached sound-check flag; everything else lives in static services or in the static fields
    /// declared further down, so several instances would share queues, sound index and flags.
    /// </summary>
    public class HtmlEventBound
    {
        #region 窗口操作
        /// <summary>
        /// The events in this region are raised by exit, minSize, loadPercent, notify and
        /// tabletShow through the null-conditional Invoke, so calling those methods with no
        /// subscriber attached does nothing instead of throwing.
        /// </summary>
        public event LoadPercentHandler OnLoadPercent;    // 页面加载进度事件
        public delegate void LoadPercentHandler(int percent);    // 页面加载进度事件处理

        public event MainFrmExitHandler OnMainFrmExit;    // 主窗口关闭事件
        public delegate void MainFrmExitHandler(bool restart);    // 主窗口关闭事件处理

        public event MainFrmMinSizeHandler OnMainFrmMinSize;    // 主窗口最小事件
        public delegate void MainFrmMinSizeHandler(string status);    // 主窗口最小事件处理

        public event NotifyHandler OnNotify; // 通知客户端事件
        public delegate void NotifyHandler(string action, string paramStr); // 通知客户端事件处理

        public event TabletShowHandler OnTabletShow; // 平板显示事件
        public delegate void TabletShowHandler(bool show, int l, int t, int w, int h); // 平板显示事件处理
        #endregion

        #region api操作
        public string getVersion()
        {
            return Config.version;
        }
        public string getVersionTm()
        {
            return Config.versionTm;
        }

        public string getAppSn()
        {
            return Config.appSn;
        }

        /// <summary>
        /// Produces a MAC over the caller's parameter string keyed with the terminal key; when no
        /// terminal key is configured yet it returns an empty string, so callers must treat "" as
        /// "cannot sign" rather than as a signature.
        /// </summary>
        public string getSign(string paramsStr)
        {
            if (string.IsNullOrEmpty(Config.termKey)) return "";
            return MacHelper.Mac(Config.termKey, paramsStr);
        }

        /// <summary>
        /// The signed text is fixed as "appSn=&lt;terminal serial&gt;&amp;randomStr=&lt;caller
        /// value&gt;", so the server side must rebuild exactly this order and separators; the
        /// release flag is passed through to choose how NativeSec signs.
        /// </summary>
        public string getScanLoginSign(string randomStr)
        {
            return NativeSec.ScanSign("appSn=" + Config.appSn + "&randomStr=" + randomStr, Config.IsRelease);
        }


        public string getDeccaPayUrl()
        {
            return Config.deccaPayUrl;
        }

        public string getOfflinePayUrl()
        {
            return Config.offlinePayUrl;
        }

        public string getSpLoginUrl()
        {
            return Config.spLoginUrl;
        }

        public string getCrmUrl()
        {
            return Config.crmUrl;
        }
        
        public string getH5Url()
        {
            return Config.h5Url;
        }
  
        public string getSaasUrl()
        {
            return Config.url;
        }

        public string getChannelType()
        {
            return Config.channelType;
        }

        public string getSkinConfig(string key)
        {
            return RenriTecConfig.getSkinConfig(key);
        }

        public void setInstallStatus(bool status)
        {
            Config.setInstallStatus(status);
        }

        public string getCustomConfig(string key, string node = "")
        {
            return RenriTecConfig.getCustomConfig(key, node);
        }

        public void setCustomConfig(string key, string value, string node = "")
        {
            RenriTecConfig.setCustomConfig(key, value, node);
        }


        public void exit(bool restart)
        {
            // 通知主程序关闭        
            OnMainFrmExit?.Invoke(restart);
        }

        public void minSize(string status)
        {
            // 通知主窗口最小化    
            OnMainFrmMinSize?.Invoke(status);
        }

        public void loadPercent(int percent)
        {
            // 通知主窗口加载进度
            OnLoadPercent?.Invoke(percent);
        }

        public void apiClick()
        {
            Win32API.ScreenTtile_Click();
        }

        public int getScreenWidth()
        {
            return Config.SrceenWidth;
        }

        public int getScreenHeight()
        {
            return Config.SrceenHeight;
        }

        /// <summary>
        /// Returns the width of the first non-primary screen found in Screen.AllScreens, or 0 when
        /// there is a single screen; for example a primary 1920-wide display plus a 1024-wide
        /// second display yields 1024.
        /// </summary>
        public int getScreenWidthEx()
        {
            Screen[] allScreens = Screen.AllScreens;

            // A single-screen machine returns 0 immediately, which the caller can read as "no
            // secondary display".
            if (allScreens.Length < 2) return 0;

            for (int i = 0; i < allScreens.Length; i++)
            {
                if (!allScreens[i].Primary)
                {
                    return allScreens[i].Bounds.Width;
                }
            }
            return 0;
        }
        /// <summary>
        /// Same lookup as getScreenWidthEx but returning the height, so both values come from the
        /// same non-primary screen as long as the screen order does not change between the two
        /// calls.
        /// </summary>
        public int getScreenHeightEx()
        {
            Screen[] allScreens = Screen.AllScreens;

            if (allScreens.Length < 2) return 0;

            for (int i = 0; i < allScreens.Length; i++)
            {
                if (!allScreens[i].Primary)
                {
                    return allScreens[i].Bounds.Height;
                }
            }
            return 0;
        }

        /// <summary>
        /// Posts a JSON body to the SaaS back end and returns the raw response text; a few action
        /// names trigger side effects before or after the post, and SaaS-config URLs are answered
        /// locally without any network call.
        /// </summary>
        public string webRequest(string url, string jsonStr, int timeout)
        {
            // Suffix checks use EndsWith, so any path ending with the action name matches;
            // recording the create-order time happens before the request, even if the post later
            // fails.
            if (url.EndsWith("createOrder.action"))
                Config.UpdateCreateOrderTime();
            if (url.EndsWith("cashierSyncMerInfo.action"))
                GoodsDataCache.ImgLoadExec();

            // The MQTT session is closed before the logout request is sent, so the client is
            // already disconnected whatever the server answers.
            if (url.EndsWith("cashierLogout.action"))
            {
                // 请求接口退出登录前断开MQTT连接
                MqttNotify.Logout();
            }
            
            // When Config.CheckSaasConfig accepts the URL, the answer is built from jsonStr by
            // Config.GetSaasConfig and returned at once, which also skips the post-sync hook
            // below.
            if (Config.CheckSaasConfig(url))
            {
                return Config.GetSaasConfig(jsonStr);
            }
            
            Request netRequest = new Request();
            // The final address is Config.GetUrl(url) followed by the relative url, so GetUrl
            // supplies the base prefix chosen for that path; the last argument to Post is passed
            // as an empty string.
            string webRes = netRequest.Post(Config.GetUrl(url) + url, jsonStr, timeout, "");
            
            // After a merchant-info sync the response body is handed to checkShopAppStart, which
            // reads data.shopAppSn from it to refresh the KDS client; a failure there is logged
            // inside that method and does not change the returned text.
            if (url.EndsWith("cashierSyncMerInfo.action"))
            {
                checkShopAppStart(webRes);
            }

            return webRes;
        }

        /// <summary>
        /// Posts to the fixed ScteUrl base with none of the suffix hooks or SaaS-config shortcut
        /// that webRequest applies.
        /// </summary>
        public string webRequestScte(string url, string jsonStr, int timeout)
        {
            Request netRequest = new Request();
            return netRequest.Post(Config.ScteUrl + url, jsonStr, timeout, "");
        }

        /// <summary>
        /// ping证书域名 返回报文:
        /// 正常 （1~9999）
        /// -1 连接失败
        /// -2 目标不可达
        /// -3 其他未知错误
        /// </summary>
        /// <param name="ip"></param>
        /// <returns></returns>
        public long checkPing(string ip)
        {
            // The negative codes listed above are passed through unchanged, so the page
            // distinguishes failures by value, not by an exception.
            return CheckNetwork.Ping(ip);
        }

        public bool checkSaasBak()
        {
            return Config.getBaseUrlBackState();
        }

        public void setESaasStatus(bool enable)
        {
            Config.SetESaasStatus(enable);
        }

        public bool getESaasStatus()
        {
            return Config.GetESaasStatus();
        }

        /// <summary>
        /// Upserts one key into t_saas_cache: it first looks the key up, then runs an INSERT when
        /// no row exists or an UPDATE otherwise, and returns the affected-row count as text,
        /// normally "1".
        /// </summary>
        public string setItem(string key, string value)
        {
            List<SQLiteParameter> sps = new List<SQLiteParameter>
            {
                new SQLiteParameter("@key",key),
                new SQLiteParameter("@value",value??""),
            };
            // The parameter list built above is shared by the lookup and the write; the lookup
            // only references @key, so the extra @value parameter is carried along unused there.
            object v = SqliteAccess.ExecuteScalar("select k from t_saas_cache where k = @key",sps);
            // A missing row makes ExecuteScalar return null, which selects the insert path; a null
            // value argument has already been turned into "" so the stored value is never a
            // database null from this method.
            if (v == null || string.IsNullOrEmpty(v.ToString()))
            {
                int result = SqliteAccess.ExecuteNonQuery("insert into t_saas_cache(k,v) values(@key,@value)", sps);
                return result.ToString();
            }
            else
            {
                int result = SqliteAccess.ExecuteNonQuery("update t_saas_cache set v=@value where k=@key", sps);
                return result.ToString();
            }
        }
        
        /// <summary>
        /// Reads one value from t_saas_cache and returns "" when the key has no row, so callers
        /// cannot tell a missing key from a key stored with an empty value.
        /// </summary>
        public string getItem(string key)
        {
            List<SQLiteParameter> sps = new List<SQLiteParameter>
            {
                new SQLiteParameter("@key",key),
            };
            object v = SqliteAccess.ExecuteScalar("select v from t_saas_cache where k = @key", sps);
            if (v != null)
            {
                return v.ToString();
            }
            else
            {
                return "";
            }
        }

        /// <summary>
        /// Writes several pairs in one batch: the input is a JSON array of objects with k and v,
        /// and each pair becomes a DELETE followed by an INSERT so an existing key is replaced
        /// rather than duplicated.
        /// </summary>
        public string setItemArr(string itemArr)
        {
            List<string> sqlArr = new List<string>();
            List<KeyValue> kvs = JsonConvert.DeserializeObject<List<KeyValue>>(itemArr);
            foreach (KeyValue kv in kvs)
            {
                // Pairs with a null or empty key are skipped, so they add no statements to the
                // batch.
                if (string.IsNullOrEmpty(kv.k)) continue;
                // Single quotes are doubled because the key and value are placed inside SQL string
                // literals; for example a key O'Neil becomes O''Neil in the statement text.
                string k = kv.k.Replace("'", "''");
                string v = kv.v;
                // A null or whitespace-only value is left untouched; a null value concatenates as
                // nothing, so it is stored as an empty string.
                if (!string.IsNullOrWhiteSpace(v))
                {
                    v = v.Replace("'", "''");
                }
                // Statement order matters: the delete for a key must precede its insert, and the
                // whole list goes to one ExecuteNonQuery call whose combined result is returned as
                // text.
                sqlArr.Add("delete from t_saas_cache where k = '" + k + "'");
                sqlArr.Add("insert into t_saas_cache(k,v) values('" + k + "','" + v + "')");
            }
            return SqliteAccess.ExecuteNonQuery(sqlArr).ToString();
        }

        /// <summary>
        /// Reads several keys at once and returns a JSON array of {k, v}; keys that have no row are
        /// still returned, with v set to "".
        /// </summary>
        public string getItemArr(string itemArr)
        {
            List<KeyValue> kvs = new List<KeyValue>();
            List<string> keys = JsonConvert.DeserializeObject<List<string>>(itemArr);
            // A null or empty key list returns "[]" without touching the database.
            if (keys == null || keys.Count == 0)
            {
                return JsonConvert.SerializeObject(kvs);
            }
            // One parameter per key keeps the values out of the SQL text; for keys ["a","b"] the
            // query becomes "... where k in (@key0,@key1)".
            List<SQLiteParameter> sps = new List<SQLiteParameter>();
            List<string> sps2 = new List<string>();
            for (int i = 0; i < keys.Count; i++)
            {
                string key = "@key" + i;
                sps2.Add(key);
                sps.Add(new SQLiteParameter(key, keys[i]));
            }

            string sql = "select * from t_saas_cache where k in (" + string.Join(",", sps2) + ")";
            try
            {
                DataTable dt = SqliteAccess.ExecuteDataSet(sql, sps).Tables[0];
                // When nothing matches, every requested key is returned with an empty value, in
                // the input order.
                if (dt == null || dt.Rows.Count == 0)
                {
                    foreach (string k in keys)
                    {
                        kvs.Add(new KeyValue { k = k, v = "" });
                    }

                    return JsonConvert.SerializeObject(kvs);
                }
                // The set records which keys were found so the loop below can append only the
                // missing ones; found rows come first in table order, then missing keys in input
                // order, so the output order can differ from the request order.
                HashSet<string> hs = new HashSet<string>();
                for (int j = 0; j < dt.Rows.Count; j++)
                {
                    string key = dt.Rows[j]["k"].ToString();
                    string val = dt.Rows[j]["v"].ToString();
                    kvs.Add(new KeyValue { k = key, v = val });
                    hs.Add(key);
                }

                // A key requested twice but absent is appended twice, once per occurrence, while a
                // present key appears once because the IN clause matches its row a single time.
                foreach (string k in keys)
                {
                    if (!hs.Contains(k))
                    {
                        kvs.Add(new KeyValue { k = k, v = "" });
                    }
                }
            }
            catch (Exception e)
            {
                // On a query failure the SQL and error are logged and the requested keys are
                // reported with empty values, so the page sees a normal-looking array instead of
                // an exception.
                Log.Write(LogType.C, "getItemArr", sql);
                Log.Write(LogType.C, "getItemArr", e.Message);
                foreach (string k in keys)
                {
                    kvs.Add(new KeyValue { k = k, v = "" });
                }
                return JsonConvert.SerializeObject(kvs);
            }

            return JsonConvert.SerializeObject(kvs);
        }

        public void notify(string action, string paramsStr)
        {
            OnNotify?.Invoke(action, paramsStr);
        }

        /// <summary>
        /// Starts the MQTT client and, only when the custom config flag printByMac equals "1", the
        /// network printer manager; calling it again repeats both initialisations.
        /// </summary>
        public void mqttInit()
        {
            MqttNotify.Init();
            if (RenriTecConfig.getCustomConfig("printByMac", "") == "1")
            {
                NetPrintManager.Init();
            }
        }

        /// <summary>
        /// JavaScript numbers arrive as double, so the timestamp is truncated to a whole long
        /// before the comparison is made.
        /// </summary>
        public string checkLocalTimeError(double timestamp)
        {
            return MqttNotify.CheckLocalTimeError((long)timestamp);
        }

        public string[] getSerialPorts()
        {
            return SerialPort.GetPortNames();
        }

        /// <summary>
        /// An empty vendor or port is treated as "turn the scale off": the scale is closed
        /// (argument true) and false returned; otherwise the result of opening the given vendor on
        /// the given port is returned.
        /// </summary>
        public bool initWeighter(string vendor, string portName)
        {
            if (string.IsNullOrEmpty(vendor) || string.IsNullOrEmpty(portName))
            {
                Weigher.CloseWeigher(true);
                return false;
            }
            return Weigher.InitWeighter(vendor, portName);
        }

        public string setWeighterZk()
        {
            return Weigher.SetZk();
        }

        public string setWeighterTk()
        {
            return Weigher.SetTk();
        }

        public bool getWeighterTkCan(string vendor)
        {
            return Weigher.GetWeighterTkCan(vendor);
        }

        public string getWeight()
        {
            return Weigher.GetWeight();
        }

        /// <summary>
        /// Same contract as initWeighter for the RFID reader: empty input closes the reader and
        /// returns false.
        /// </summary>
        public bool initRfid(string vendor, string portName)
        {
            if (string.IsNullOrEmpty(vendor) || string.IsNullOrEmpty(portName))
            {
                RFID.CloseRFID(true);
                return false;
            }
            return RFID.InitRFID(vendor, portName);
        }

        /// <summary>
        /// uids is a JSON array of strings, and the numeric value arrives as double and is
        /// truncated to long before being written.
        /// </summary>
        public bool setRfidData(string uids, double value)
        {
            return RFID.SetRFIDData(JsonConvert.DeserializeObject<string[]>(uids).ToList(), (long)value);
        }

        public bool setBarCodeFormat(string vendor, string ip, int port, string barCodeType)
        {
            return BarWeigher.setBarCodeFormat(vendor, ip, port, barCodeType);
        }

        public bool sendPlu(string vendor, string ip, int port, string pluCode, string barCode, string unitAmt,
            string weigherType, string saveDay, string pWeigher, string goodsName)
        {
            return BarWeigher.sendPlu(vendor, ip, port, pluCode, barCode, unitAmt, weigherType, saveDay, pWeigher, goodsName);
        }

        public bool sendPlus(string vendor, string ip, int port, string dataStr)
        {
            SendPluData[] datas = JsonConvert.DeserializeObject<SendPluData[]>(dataStr);
            return BarWeigher.sendPlus(vendor, ip, port, datas);
        }

        /// <summary>
        /// Pushes PLU data to several barcode scales and reports progress through the callback as
        /// JSON arrays [code, text]: code "0" is a per-device progress line, code "1" the final
        /// "done" message, and any other code is the lookup error itself.
        /// </summary>
        public void sendPlusEx(string ipStr, IJavascriptCallback callback)
        {
            if (callback == null)
            {
                return;
            }
            // An empty or null IP list goes straight to the completion message, so the page still
            // receives exactly one final callback.
            string[] iparr = JsonConvert.DeserializeObject<string[]>(ipStr);
            if (iparr == null || iparr.Length == 0)
            {
                callback.ExecuteAsync(JsonConvert.SerializeObject(new string[] { "1", RenriTecConfig.zh("操作完成") }));
                return;
            }

            // A non-empty resultCode from the device/PLU lookup is sent back with its message and
            // ends the call without sending any data; for two devices the page otherwise gets
            // three callbacks, two progress lines and one completion.
            DeviceAndPluInfoRes res = GoodsBarWeigher.GetDeviceAndPluInfo(iparr);
            if (!string.IsNullOrEmpty(res.resultCode))
            {
                callback.ExecuteAsync(JsonConvert.SerializeObject(new string[] { res.resultCode, res.resultMsg }));
                return;
            }
            // Devices are handled one after another on the calling thread, so the call blocks
            // until every device has been tried.
            for (int i = 0; i < res.deviceList.Count; i++)
            {
                bool success = BarWeigher.sendPlus(res.deviceList[i].vendor, res.deviceList[i].ip, res.deviceList[i].port, res.deviceList[i].datas.ToArray());
                // The time of the attempt is stored under "pluTime_<ip>" whether the send
                // succeeded or timed out.
                setItem("pluTime_" + res.deviceList[i].ip, DateTime.Now.ToString("yyyy-MM-dd HH:mm:ss"));
                string sr = "[" + res.deviceList[i].ip + RenriTecConfig.zh("]下发PLU数据") + (success ? RenriTecConfig.zh("成功") : RenriTecConfig.zh("超时"));
                callback.ExecuteAsync(JsonConvert.SerializeObject(new string[] { "0", sr }));
            }
            callback.ExecuteAsync(JsonConvert.SerializeObject(new string[] { "1", RenriTecConfig.zh("操作完成") }));
        }

        /// <summary>
        /// Returns the installed printer names and, when a particular folder exists on drive C,
        /// appends one fixed extra name as the last entry; three installed printers then give a
        /// four-element array.
        /// </summary>
        public object[] getPrinterList()
        {
            object[] plist = PrinterHelper.GetPrinterList().ToArray();
            if (Directory.Exists(@"c:\iSmartSystem"))
            {
                object[] plist2 = new object[plist.Length + 1];
                plist.CopyTo(plist2, 0);
                plist2[plist2.Length - 1] = "DrareVex";
                return plist2;
            }
            return plist;
        }


        /// <summary>
        ///  获得打印机状态
        /// </summary>
        /// <param name="pName"></param>
        /// <returns></returns>
        public string getPrinterStatus(string pName)
        {
            return PrinterHelper.GetPrinterStatus(pName);
        }

        /// <summary>
        ///  获得打印机类型
        /// </summary>
        /// <param name="printerName"></param>
        /// <returns></returns>
        public int getPrinterModel(string printerName)
        {
            return PrintDriver.GetPrinterModel(printerName);
        }

        /// <summary>
        /// 设置打印机类型
        /// </summary>
        /// <param name="printerName"></param>
        /// <param name="model"></param>
        /// <param name="lineSpace"></param>
        /// <param name="endSpace"></param>
        public void setPrinterModel(string printerName, int model, int lineSpace, int endSpace)
        {
            // Saves the printer's model and spacing first, then records a Printer-type
            // FileWatchInfo as JSON under section info, key data, in changefile.dat beside the
            // executable, so the notice is written only after the new settings are stored.
            PrintDriver.SetPrinterModel(printerName, model, lineSpace, endSpace);
            // 通知打印配置变更
            IniHelper ini = new IniHelper(AppDomain.CurrentDomain.BaseDirectory + "\\changefile.dat");
            FileWatchInfo watchInfo = new FileWatchInfo { Type = FileWatchNoticeType.Printer };
            ini.WriteIniFile("info", "data", JsonConvert.SerializeObject(watchInfo));
        }

        public int getPrinterLineSpace(string printerName)
        {
            return PrintDriver.GetPrinterLineSpace(printerName);
        }

        public int getPrinterEndSpace(string printerName)
        {
            return PrintDriver.GetPrinterEndSpace(printerName);
        }

        public void cashOpenBox(string pName, string netPrint)
        {
            // The cash drawer is opened on a thread-pool thread so the call returns immediately;
            // netPrint equal to "1" selects the network path and any other value the driver path.
            ThreadPool.QueueUserWorkItem(obj =>
            {
                CashDriver.Open(pName, netPrint == "1");
            });
        }

        public void initPrintSetting(string pName, int width_p, int height_p, int margin_lr, int margin_tb)
        {
            PrintDriver.InitPrintSetting(pName, width_p, height_p, margin_lr, margin_tb);
        }

        public bool isCheckStrongPrint(string ip)
        {
            return JiaBoStrongPrintChecker.IsCheckStrongPrint(ip);
        }

        /// <summary>
        /// Prints a label the number of times stored under markPrintTimes, defaulting to 1 when
        /// that key is empty; a reprint forces a single copy.
        /// </summary>
        public void markPrint(string pName, string netPrint, int max_w, int margin_lr, int margin_tb, string plines, string dataStr, bool rePrint = false)
        {
            // 标签打印次数
            int printTimes = 1;
            string st = getItem("markPrintTimes");
            if (!string.IsNullOrEmpty(st))
            {
                // int.TryParse writes 0 on failure, so a stored value such as "abc" or "0" prints
                // no label at all, while "3" prints three.
                int.TryParse(st, out printTimes);
            }
            // The reprint override is applied after the stored count, so it wins over any
            // configured value.
            if (rePrint)
            {
                printTimes = 1;
            }
            Log.Write(LogType.A, $"标签{(rePrint ? "补打" : "打印")}{printTimes}次", $"【{pName}】{dataStr}");

            // Each pass calls _markPrint, which rebuilds the jobs from dataStr, so every copy gets
            // its own log entry and job id.
            for (; printTimes>0; printTimes--)
            {
                _markPrint(pName, netPrint, max_w, margin_lr, margin_tb, plines, dataStr, rePrint);
            }
        }
        /// <summary>
        /// Builds the label jobs and prints them one by one; the reprint flag is passed to the
        /// print log as "1" or "0".
        /// </summary>
        private void _markPrint(string pName, string netPrint, int max_w, int margin_lr, int margin_tb, string plines, string dataStr, bool rePrint = false)
        {
            List<PrintJob> jobs = new PrintJobsCreate().markPrint(pName, netPrint, max_w, margin_lr, margin_tb, dataStr);
            foreach (PrintJob job in jobs)
            {
                // The log entry is created before printing and its jobId copied onto the job, so
                // the printed job and its log record share one id; the same create-log, copy-id,
                // print sequence is used by the other print methods below.
                PrinterLog log = PrintLogsManager.Create("markPrint", pName, netPrint, max_w, dataStr, job.ModelStr, rePrint ? "1" : "0");
                job.JobId = log.jobId;
                PrintDriver.Print(job);
            }
        }

        /// <summary>
        /// Pre-packaged label printing with the same build, log and print sequence as _markPrint
        /// but a single pass and no reprint flag.
        /// </summary>
        public void pkgMarkPrint(string pName, string netPrint, int max_w, int margin_lr, int margin_tb, string dataStr)
        {
            Log.Write(LogType.A, "预包装打印", $"【{pName}】{dataStr}");
            List<PrintJob> jobs = new PrintJobsCreate().pkgMarkPrint(pName, netPrint, max_w, margin_lr, margin_tb, dataStr);
            foreach (PrintJob job in jobs)
            {
                PrinterLog log = PrintLogsManager.Create("pkgMarkPrint", pName, netPrint, max_w, dataStr, job.ModelStr);
                job.JobId = log.jobId;
                PrintDriver.Print(job);
            }
        }
        
        // 食品效期标签打印
        public void goodsExpireTimePrint(string pName, string netPrint, int max_w, int max_h, int margin_lr, int margin_tb, string dataStr)
        {
            Log.Write(LogType.A, "食品效期标签打印", $"【{pName}】{dataStr}");
            List<PrintJob> jobs = new PrintJobsCreate().goodsExpireTimePrint(pName, netPrint, max_w, max_h, margin_lr, margin_tb, dataStr);
            foreach (PrintJob job in jobs)
            {
                // The expiry-label log also stores the label height, passed after the reprint flag
                // "0".
                PrinterLog log = PrintLogsManager.Create("goodsExpireTimePrint", pName, netPrint, max_w, dataStr, job.ModelStr, "0", max_h);
                job.JobId = log.jobId;
                PrintDriver.Print(job);
            }
        }

        /// <summary>
        /// Routes a receipt either to network printing or to local jobs; with netPrint "1" nothing
        /// is printed locally and the cloud ticket is not saved.
        /// </summary>
        public void receiptPrint(string pName, string netPrint, int width_p, string dataStr, int printCounts)
        {
            if (netPrint == "1")
            {
                // Forwarding to the meal cluster happens only when the cached versionType is "0"
                // and mealModel is "1"; any other combination prints through the local network
                // path instead.
                if (getItem("versionType") == "0" && getItem("mealModel") == "1")
                {
                    // 重餐模式，转发至重餐网络打印
                    string res = new MealActionClient().ExecNetPrint("receiptPrint", pName, netPrint, 0, "", width_p, dataStr, printCounts);
                    // The forward reply is parsed as RspBase and its resultMsg is put into the log
                    // title, so the log shows the remote outcome.
                    Log.Write(LogType.A, "重餐结账单打印，转发" + JsonConvert.DeserializeObject<RspBase>(res).resultMsg, $"【{pName}】{dataStr}");
                }
                else
                {
                    new MealActionClient().ExecNetPrintLocal("receiptPrint", pName, netPrint, 0, "", width_p, dataStr, printCounts);
                    Log.Write(LogType.A, "结账单打印", $"【{pName}】 {dataStr}");
                }
                return;
            }

            // Driver printing builds jobs for printCounts copies through PrintJobsCreate and logs
            // each job before printing it.
            Log.Write(LogType.A, "结账单打印", $"【{pName}】 {dataStr}");
            List<PrintJob> jobs = new PrintJobsCreate().receiptPrint(pName, netPrint, width_p, dataStr, printCounts);
            foreach (PrintJob job in jobs)
            {
                PrinterLog log = PrintLogsManager.Create("receiptPrint", pName, netPrint, width_p, dataStr, job.ModelStr);
                job.JobId = log.jobId;
                PrintDriver.Print(job);
            }
            // The first job, or null when no job was built, is handed to the cloud ticket store
            // together with the width and the raw data.
            CloundPrintService.SaveOrderTicket(jobs.FirstOrDefault(), width_p, dataStr);
        }

        // 摄像头叠加显示结账单
        public void osdPrint(string dataStr)
        {
            // Turns a receipt JSON into plain text lines for the camera overlay: header fields, a
            // separator, one line per item, another separator and the payment lines.
            ReceiptPrintData data = JsonConvert.DeserializeObject<ReceiptPrintData>(dataStr);

            List<string> strList = new List<string>();
            strList.Add(RenriTecConfig.zh("结账单"));
            strList.Add(RenriTecConfig.zh("门店名称：") + data.shopName);
            strList.Add(RenriTecConfig.zh("收银员：") + data.cashierId);
            strList.Add(RenriTecConfig.zh("结账时间：") + data.payTm);
            strList.Add(RenriTecConfig.zh("订单号：") + data.orderNo);
            strList.Add("---------------------------------");
            foreach (GoodPrintInfo goodPrintInfo in data.detailList)
            {
                strList.Add(RenriTecConfig.zh("商品：") + goodPrintInfo.goodsName + RenriTecConfig.zh(" 数量：") + goodPrintInfo.goodsNumber + RenriTecConfig.zh(" 金额：") + goodPrintInfo.goodsPrice);
            }
            strList.Add("---------------------------------");
            // Without a payment list a single cash line carrying the order's payAmt is written
            // instead.
            if (data.orderPayList != null)
            {
                foreach (OrderPayList orderPayList in data.orderPayList)
                {
                    strList.Add(RenriTecConfig.zh("支付方式：") + orderPayList.payName + RenriTecConfig.zh(" 金额：") + orderPayList.payAmt);
                }
            }
            else
            {
                strList.Add(RenriTecConfig.zh("支付方式：现金 金额：") + data.payAmt);
            }
           CameraOSD.SetText(strList);
        }

        // 摄像头叠加显示商品购买信息
        public void osdGoods(string dataStr)
        {
            // Builds two lines per purchased item, the item line and a separator, and replaces the
            // overlay text with them.
            OodGoodsDto goodsList = JsonConvert.DeserializeObject<OodGoodsDto>(dataStr);
            List<string> strList = new List<string>();
            foreach (goodsItem goods in goodsList.goods)
            {              
                strList.Add(RenriTecConfig.zh("商品：") + goods.name + RenriTecConfig.zh(" 数量：") + goods.number + RenriTecConfig.zh(" 金额：") + goods.amt);
                strList.Add("---------------------------------");
            }
            CameraOSD.SetText(strList);
        }

        /// <summary>
        /// Invoice slip printing with the standard sequence: log the request, build jobs, create a
        /// print-log entry per job, copy its id onto the job, print.
        /// </summary>
        public void drawInvoicePrint(string pName, string netPrint, int width_p, string dataStr)
        {
            Log.Write(LogType.A, "发票单打印", $"【{pName}】{dataStr}");
            List<PrintJob> jobs = new PrintJobsCreate().DrawInvoicePrint(pName, netPrint, width_p, dataStr);
            foreach (PrintJob job in jobs)
            {
                PrinterLog log = PrintLogsManager.Create("drawInvoicePrint", pName, netPrint, width_p, dataStr, job.ModelStr);
                job.JobId = log.jobId;
                PrintDriver.Print(job);
            }
        }

        public void checkGoodsPrint(string pName, string netPrint, int width_p, string dataStr)
        {
            Log.Write(LogType.A, "盘点单打印", $"【{pName}】{dataStr}");
            List<PrintJob> jobs = new PrintJobsCreate().checkGoodsPrint(pName, netPrint, width_p, dataStr);
            foreach (PrintJob job in jobs)
            {
                PrinterLog log = PrintLogsManager.Create("checkGoodsPrint", pName, netPrint, width_p, dataStr, job.ModelStr);
                job.JobId = log.jobId;
                PrintDriver.Print(job);
            }
        }
        public void scrapGoodsPrint(string pName, string netPrint, int width_p,string dataStr)
        {
            Log.Write(LogType.A, "报损单打印", $"【{pName}】{dataStr}");
            List<PrintJob> jobs = new PrintJobsCreate().scrapGoodsPrint(pName, netPrint, width_p, dataStr);
            foreach (PrintJob job in jobs)
            {
                PrinterLog log = PrintLogsManager.Create("scrapGoodsPrint", pName, netPrint, width_p, dataStr, job.ModelStr);
                job.JobId = log.jobId;
                PrintDriver.Print(job);
            }
        }

        public void allGoodsPrint(string pName, string netPrint, int width_p, string dataStr)
        {
            Log.Write(LogType.A, "盘点商品打印", $"【{pName}】{dataStr}");
            List<PrintJob> jobs = new PrintJobsCreate().allGoodsPrint(pName, netPrint, width_p, dataStr);
            foreach (PrintJob job in jobs)
            {
                PrinterLog log = PrintLogsManager.Create("allGoodsPrint", pName, netPrint, width_p, dataStr, job.ModelStr);
                job.JobId = log.jobId;
                PrintDriver.Print(job);
            }
        }

        /// <summary>
        /// Shift handover printing uses the same routing as receiptPrint but always asks for one
        /// copy.
        /// </summary>
        public void cashierLogoutPrint(string pName, string netPrint, int width_p, string dataStr)
        {
            if (netPrint == "1")
            {
                if (getItem("versionType") == "0" && getItem("mealModel") == "1")
                {
                    // 重餐模式，转发至重餐网络打印
                    string res = new MealActionClient().ExecNetPrint("cashierLogoutPrint", pName, netPrint, 0, "", width_p, dataStr, 1);
                    Log.Write(LogType.A, "重餐交接班打印，转发" + JsonConvert.DeserializeObject<RspBase>(res).resultMsg, $"【{pName}】{dataStr}");
                }
                else
                {
                    new MealActionClient().ExecNetPrintLocal("cashierLogoutPrint", pName, netPrint, 0, "", width_p, dataStr, 1);
                    Log.Write(LogType.A, "交接班打印", $"【{pName}】 {dataStr}");
                }
                return;
            }

            Log.Write(LogType.A, "交接班打印", $"【{pName}】 {dataStr}");
            // Local job building and printing is wrapped so that an error is logged with printer
            // name and stack and does not propagate to the page.
            try
            {
                List<PrintJob> jobs = new PrintJobsCreate().cashierLogoutPrint(pName, netPrint, width_p, dataStr, "");
                foreach (PrintJob job in jobs)
                {
                    PrinterLog log = PrintLogsManager.Create("cashierLogoutPrint", pName, netPrint, width_p, dataStr, job.ModelStr);
                    job.JobId = log.jobId;
                    PrintDriver.Print(job);
                }
            } catch (Exception e)
            {
                Log.Write(LogType.E, "交接班打印", e.Message + " | PrinterName=" + pName + " | Stack: " + e.StackTrace);
            }
        }

        public void saleInfoPrint(string pName, string netPrint, int width_p, string dataStr)
        {
            Log.Write(LogType.A, "商品销售报表打印", $"【{pName}】{dataStr}");
            List<PrintJob> jobs = new PrintJobsCreate().saleInfoPrint(pName, netPrint, width_p, dataStr);
            foreach (PrintJob job in jobs)
            {
                PrinterLog log = PrintLogsManager.Create("saleInfoPrint", pName, netPrint, width_p, dataStr, job.ModelStr);
                job.JobId = log.jobId;
                PrintDriver.Print(job);
            }
        }

        public void wholesalePrint(string pName, string netPrint, int width_p, string dataStr)
        {
            Log.Write(LogType.A, "批发销售单打印", $"【{pName}】{dataStr}");
            List<PrintJob> jobs = new PrintJobsCreate().wholesalePrint(pName, netPrint, width_p, dataStr);
            foreach (PrintJob job in jobs)
            {
                PrinterLog log = PrintLogsManager.Create("wholesalePrint", pName, netPrint, width_p, dataStr, job.ModelStr);
                job.JobId = log.jobId;
                PrintDriver.Print(job);
            }
        }

        public void kitchenPrint(string pName, string netPrint, int beepTimes, string printType, int width_p, string dataStr)
        {
            // Kitchen tickets are queued rather than printed in the call, so the method returns at
            // once and tickets print one at a time in the order they were queued.
            EnqueueKitchenPrint(() => KitchenPrintExec(pName, netPrint, beepTimes, printType, width_p, dataStr));
        }

        // 打印队列：后厨单打印任务纳入队列顺序执行
        private static readonly Queue<Action> _kitchenPrintQueue = new Queue<Action>();
        /// <summary>
        /// This lock guards the queue and the lazy creation of the worker, and also serves as the
        /// monitor the worker waits on.
        /// </summary>
        private static readonly object _kitchenPrintLock = new object();
        /// <summary>
        /// Created on the first enqueue and never cleared afterwards, so one worker thread serves
        /// kitchenPrint, mealKitchenPrint and mealKitchenPrintLst for the rest of the process.
        /// </summary>
        private static Thread _kitchenPrintThread = null;

        /// <summary>
        /// Adds a job under the lock and wakes the worker; the thread is a background thread, so it
        /// does not keep the process alive on exit, and runs at AboveNormal priority.
        /// </summary>
        private static void EnqueueKitchenPrint(Action action)
        {
            lock (_kitchenPrintLock)
            {
                // Checking and creating the thread inside the lock makes sure concurrent first
                // calls start only one worker.
                if (_kitchenPrintThread == null)
                {
                    _kitchenPrintThread = new Thread(KitchenPrintHandler);
                    _kitchenPrintThread.IsBackground = true;
                    _kitchenPrintThread.Priority = ThreadPriority.AboveNormal;
                    _kitchenPrintThread.Start();
                }
                _kitchenPrintQueue.Enqueue(action);
                // Monitor.Pulse must be called while holding the lock; it wakes the worker if it
                // is waiting in Monitor.Wait.
                Monitor.Pulse(_kitchenPrintLock);
            }
        }

        /// <summary>
        /// Endless worker loop: waits while the queue is empty, takes one job under the lock and
        /// runs it outside the lock so new jobs can be queued while a ticket prints.
        /// </summary>
        private static void KitchenPrintHandler()
        {
            while (true)
            {
                Action action = null;
                lock (_kitchenPrintLock)
                {
                    // The wait sits in a while loop so the worker re-checks the queue after every
                    // wake-up and only dequeues when an item is really there.
                    while (_kitchenPrintQueue.Count == 0)
                    {
                        Monitor.Wait(_kitchenPrintLock);
                    }
                    action = _kitchenPrintQueue.Dequeue();
                }
                // Exceptions from a job are logged and swallowed; without this catch one failing
                // ticket would end the thread and every later kitchen ticket would stay in the
                // queue.
                try
                {
                    action();
                }
                catch (Exception ex)
                {
                    Log.Write(LogType.E, "后厨打印队列", ex.Message + " | Stack: " + ex.StackTrace);
                }
            }
        }

        /// <summary>
        /// Logs the request with a network or driver label based on netPrint, then does the actual
        /// routing and printing.
        /// </summary>
        private void KitchenPrintExec(string pName, string netPrint, int beepTimes, string printType, int width_p, string dataStr)
        {
            Log.Write(LogType.A, "后厨单打印", $"【{pName}】【{(netPrint == "1" ? "网络" : "驱动")}】{dataStr}");
            KitchenPrintExecBody(pName, netPrint, beepTimes, printType, width_p, dataStr);
        }


        /// <summary>
        /// With netPrint "1" the ticket is forwarded to the meal cluster when versionType is "0"
        /// and mealModel is "1", otherwise sent through the local network path; any other netPrint
        /// builds driver jobs whose log entry also stores printType.
        /// </summary>
        private void KitchenPrintExecBody(string pName, string netPrint, int beepTimes, string printType, int width_p, string dataStr)
        {
            if (netPrint == "1")
            {
                if (getItem("versionType") == "0" && getItem("mealModel") == "1")
                {
                    // 重餐模式，转发至重餐网络打印
                    string res = new MealActionClient().ExecNetPrint("kitchenPrint", pName, netPrint, beepTimes, printType, width_p, dataStr, 1);
                    Log.Write(LogType.A, "重餐后厨打印，转发" + JsonConvert.DeserializeObject<RspBase>(res).resultMsg, $"【{pName}】{dataStr}");
                }
                else
                {
                    new MealActionClient().ExecNetPrintLocal("kitchenPrint", pName, netPrint, beepTimes, printType, width_p, dataStr, 1);
                }
            }
            else
            {
                List<PrintJob> jobs = new PrintJobsCreate().kitchenPrint(pName, netPrint, beepTimes, printType, width_p, dataStr);
                foreach (PrintJob job in jobs)
                {
                    PrinterLog log = PrintLogsManager.Create("kitchenPrint", pName, netPrint, width_p, dataStr, job.ModelStr, "0", 0, printType);
                    job.JobId = log.jobId;
                    PrintDriver.Print(job);
                }
            }
        }


        /// <summary>
        /// Sends a test job to a cloud printer: four text lines by default, replaced by a single
        /// rendered label job when the device's tmReserve1 flag is not "1".
        /// </summary>
        public void testCloudPrint(string deviceJson)
        {
            CloundDeviceDto deviceInfo = null;
            if (!string.IsNullOrEmpty(deviceJson))
            {
                deviceInfo = JsonConvert.DeserializeObject<CloundDeviceDto>(deviceJson);
            }

            #region 商品打印
            List<CloudPrintJobItem> items = new List<CloudPrintJobItem>();
            items.Add(new CloudPrintJobItem { data = RenriTecConfig.zh("云打印机测试"), align = 1 ,fontSize =1 ,dataType=0 });
            items.Add(new CloudPrintJobItem { data = RenriTecConfig.zh("这是一张测试小票"), align = 0, fontSize = 0, dataType = 0 });
            items.Add(new CloudPrintJobItem { data = RenriTecConfig.zh("请不要处理此单据"), align = 0, fontSize = 0, dataType = 0 });
            items.Add(new CloudPrintJobItem { data = DateTime.Now.ToString("yyyy-MM-dd HH:mm:ss"), align = 0, fontSize = 0, dataType = 0 });
            // For the label case a sample goods label is rendered through the mark-print template
            // into a bitmap at the device's label width, wrapped in a LabelCmd and sent as the
            // only item.
            if (deviceInfo.tmReserve1 != "1")
            {
                MarkGoodsPrintData markGoodsInfo = new MarkGoodsPrintData { goodsName = RenriTecConfig.zh("云打印测试"), goodsPrice= "6.88" };
                List<PrintJob> jobs = new CashRegisterApp.PrintModelService.Components.PrintModelService().MarkPrint(deviceInfo.tmNameCn, "1", JsonConvert.SerializeObject(markGoodsInfo), "");
                Bitmap image = PrintLogsManager.GetBitmapFromPrintJobs(deviceInfo.paperLabelWidth.ToString(),jobs);
                LabelCmd cmd = new LabelCmd(40, 30, 2, 10, 0, 0);
                cmd.ApplyBitmap(deviceInfo.paperLabelWidth, deviceInfo.paperHeigth, image, 0);
                CloudPrintJobItem label = CloudPrintHelper.BuildLabelJob(cmd);
                items = new List<CloudPrintJobItem> { label };
            }
            // Each test print gets a fresh GUID as its job identifier.
            CloundPrintService.Print(items, deviceInfo, Guid.NewGuid().ToString());
            #endregion

        }



        public void cloudPrint(string deviceJson, string dataStr, string type)
        {
            CloundPrintService.Print(deviceJson, dataStr, type);
        }

        /// <summary>
        /// Price-tag printing takes width and data for the log from each job instead of from
        /// arguments, since this method receives no width.
        /// </summary>
        public void pricePrint(string pName,string netPrint, string dataStr)
        {
            Log.Write(LogType.A, "价签模板打印", $"【{pName}】{dataStr}");
            List<PrintJob> jobs = new CashRegisterApp.PrintModelService.Components.PrintModelService().PricePrint(pName, netPrint, dataStr);
            foreach(PrintJob job in jobs)
            {
                PrinterLog log = PrintLogsManager.Create("pricePrint", pName, netPrint, job.ModelWidth, job.DataStr, job.ModelStr);
                job.JobId = log.jobId;
                PrintDriver.Print(job);
            }
        }
        public void preOrderNoPrint(string pName, string netPrint, int width_p, string dataStr)
        {
            Log.Write(LogType.A, "开台工单打印", $"【{pName}】{dataStr}");
            List<PrintJob> jobs = new PrintJobsCreate().preOrderNoPrint(pName, netPrint, width_p, dataStr);
            foreach (PrintJob job in jobs)
            {
                PrinterLog log = PrintLogsManager.Create("preOrderNoPrint", pName, netPrint, width_p, dataStr, job.ModelStr);
                job.JobId = log.jobId;
                PrintDriver.Print(job);
            }
        }

        public void goodsPurchasePrint(string pName, string netPrint, int width_p, string dataStr)
        {
            Log.Write(LogType.A, "货流单打印", $"【{pName}】{dataStr}");
            List<PrintJob> jobs = new PrintJobsCreate().goodsPurchasePrint(pName, netPrint, width_p, dataStr);

            foreach (PrintJob job in jobs)
            {
                PrinterLog log = PrintLogsManager.Create("goodsPurchasePrint", pName, netPrint, width_p, dataStr, job.ModelStr);
                job.JobId = log.jobId;
                PrintDriver.Print(job);
            }
        }


        public void rechargePrint(string pName, string netPrint, int width_p, string dataStr)
        {
            Log.Write(LogType.A, "会员充值打印", $"【{pName}】{dataStr}");
            List<PrintJob> jobs = new PrintJobsCreate().rechargePrint(pName, netPrint, width_p, dataStr);

            foreach (PrintJob job in jobs)
            {
                PrinterLog log = PrintLogsManager.Create("rechargePrint", pName, netPrint, width_p, dataStr, job.ModelStr);
                job.JobId = log.jobId;
                PrintDriver.Print(job);
            }
        }

        public void rechargeRefundPrint(string pName, string netPrint, int width_p, string dataStr)
        {
            Log.Write(LogType.A, "会员充值退款打印", $"【{pName}】{dataStr}");
            List<PrintJob> jobs = new PrintJobsCreate().rechargeRefundPrint(pName, netPrint, width_p, dataStr);

            foreach (PrintJob job in jobs)
            {
                PrinterLog log = PrintLogsManager.Create("rechargeRefundPrint", pName, netPrint, width_p, dataStr, job.ModelStr);
                job.JobId = log.jobId;
                PrintDriver.Print(job);
            }
        }

        public void rechargeTimesCardPrint(string pName, string netPrint, int width_p, string dataStr)
        {
            Log.Write(LogType.A, "会员购买次卡打印", $"【{pName}】{dataStr}");
            List<PrintJob> jobs = new PrintJobsCreate().rechargeTimesCardPrint(pName, netPrint, width_p, dataStr);

            foreach (PrintJob job in jobs)
            {
                PrinterLog log = PrintLogsManager.Create("rechargeTimesCardPrint", pName, netPrint, width_p, dataStr, job.ModelStr);
                job.JobId = log.jobId;
                PrintDriver.Print(job);
            }
        }

        public void refundCardRefundPrint(string pName, string netPrint, int width_p, string dataStr)
        {
            Log.Write(LogType.A, "会员次卡退款打印", $"【{pName}】{dataStr}");
            List<PrintJob> jobs = new PrintJobsCreate().refundCardRefundPrint(pName, netPrint, width_p, dataStr);

            foreach (PrintJob job in jobs)
            {
                PrinterLog log = PrintLogsManager.Create("refundCardRefundPrint", pName, netPrint, width_p, dataStr, job.ModelStr);
                job.JobId = log.jobId;
                PrintDriver.Print(job);
            }
        }

        public void rechargeDetailPrint(string pName, string netPrint, int width_p, string dataStr)
        {
            Log.Write(LogType.A, "会员充值明细打印", $"【{pName}】{dataStr}");
            List<PrintJob> jobs = new PrintJobsCreate().rechargeDetailPrint(pName, netPrint, width_p, dataStr);

            foreach (PrintJob job in jobs)
            {
                PrinterLog log = PrintLogsManager.Create("rechargeDetailPrint", pName, netPrint, width_p, dataStr, job.ModelStr);
                job.JobId = log.jobId;
                PrintDriver.Print(job);
            }
        }

        public void userTradeListPrint(string pName, string netPrint, int width_p, string dataStr)
        {
            Log.Write(LogType.A, "会员消费明细打印", $"【{pName}】{dataStr}");
            List<PrintJob> jobs = new PrintJobsCreate().userTradeListPrint(pName, netPrint, width_p, dataStr);

            foreach (PrintJob job in jobs)
            {
                PrinterLog log = PrintLogsManager.Create("userTradeListPrint", pName, netPrint, width_p, dataStr, job.ModelStr);
                job.JobId = log.jobId;
                PrintDriver.Print(job);
            }
        }

        public void userCheckedCouponPrint(string pName, string netPrint, int width_p, string dataStr)
        {
            Log.Write(LogType.A, "会员核券打印", $"【{pName}】{dataStr}");
            List<PrintJob> jobs = new PrintJobsCreate().userCheckedCouponPrint(pName, netPrint, width_p, dataStr);

            foreach (PrintJob job in jobs)
            {
                PrinterLog log = PrintLogsManager.Create("userCheckedCouponPrint", pName, netPrint, width_p, dataStr, job.ModelStr);
                job.JobId = log.jobId;
                PrintDriver.Print(job);
            }
        }

        public void userLevelUpPrint(string pName, string netPrint, int width_p, string dataStr)
        {
            Log.Write(LogType.A, "会员等级购买打印", $"【{pName}】{dataStr}");
            List<PrintJob> jobs = new PrintJobsCreate().userLevelUpPrint(pName, netPrint, width_p, dataStr);

            foreach (PrintJob job in jobs)
            {
                PrinterLog log = PrintLogsManager.Create("userLevelUpPrint", pName, netPrint, width_p, dataStr, job.ModelStr);
                job.JobId = log.jobId;
                PrintDriver.Print(job);
            }
        }

        public void goBuyCardGradeRefundPrint(string pName, string netPrint, int width_p, string dataStr)
        {
            Log.Write(LogType.A, "会员等级退款单打印", $"【{pName}】{dataStr}");
            List<PrintJob> jobs = new PrintJobsCreate().goBuyCardGradeRefundPrint(pName, netPrint, width_p, dataStr);

            foreach (PrintJob job in jobs)
            {
                PrinterLog log = PrintLogsManager.Create("goBuyCardGradeRefundPrint", pName, netPrint, width_p, dataStr, job.ModelStr);
                job.JobId = log.jobId;
                PrintDriver.Print(job);
            }
        }

        public void goodsMakePrint(string pName, string netPrint, int width_p, string dataStr)
        {
            Log.Write(LogType.A, "生产制作单打印", $"【{pName}】{dataStr}");
            List<PrintJob> jobs = new PrintJobsCreate().goodsMakePrint(pName, netPrint, width_p, dataStr);

            foreach (PrintJob job in jobs)
            {
                PrinterLog log = PrintLogsManager.Create("goodsMakePrint", pName, netPrint, width_p, dataStr, job.ModelStr);
                job.JobId = log.jobId;
                PrintDriver.Print(job);
            }
        }

        public void splitMachiningPrint(string pName, string netPrint, int width_p, string dataStr)
        {
            Log.Write(LogType.A, "拆分加工单打印", $"【{pName}】{dataStr}");
            List<PrintJob> jobs = new PrintJobsCreate().splitMachiningPrint(pName, netPrint, width_p, dataStr);

            foreach (PrintJob job in jobs)
            {
                PrinterLog log = PrintLogsManager.Create("splitMachiningPrint", pName, netPrint, width_p, dataStr, job.ModelStr);
                job.JobId = log.jobId;
                PrintDriver.Print(job);
            }
        }

        public void trustGoodsPrint(string pName, string netPrint, int width_p, string dataStr)
        {
            Log.Write(LogType.A, "存取酒打印", $"【{pName}】{dataStr}");
            List<PrintJob> jobs = new PrintJobsCreate().trustGoodsPrint(pName, netPrint, width_p, dataStr);

            foreach (PrintJob job in jobs)
            {
                PrinterLog log = PrintLogsManager.Create("trustGoodsPrint", pName, netPrint, width_p, dataStr, job.ModelStr);
                job.JobId = log.jobId;
                PrintDriver.Print(job);
            }
        }

        public void shiftHourDetailPrint(string pName, string netPrint, int width_p, string dataStr)
        {
            Log.Write(LogType.A, "交班时段统计打印", $"【{pName}】{dataStr}");
            List<PrintJob> jobs = new PrintJobsCreate().shiftHourDetailPrint(pName, netPrint, width_p, dataStr);

            foreach (PrintJob job in jobs)
            {
                PrinterLog log = PrintLogsManager.Create("shiftHourDetailPrint", pName, netPrint, width_p, dataStr, job.ModelStr);
                job.JobId = log.jobId;
                PrintDriver.Print(job);
            }
        }

        public void shiftOrderSourcePrint(string pName, string netPrint, int width_p, string dataStr)
        {
            Log.Write(LogType.A, "订单来源统计打印", $"【{pName}】{dataStr}");
            List<PrintJob> jobs = new PrintJobsCreate().shiftOrderSourcePrint(pName, netPrint, width_p, dataStr);

            foreach (PrintJob job in jobs)
            {
                PrinterLog log = PrintLogsManager.Create("shiftOrderSourcePrint", pName, netPrint, width_p, dataStr, job.ModelStr);
                job.JobId = log.jobId;
                PrintDriver.Print(job);
            }
        }

        public void goodsUnitReportsPrint(string pName, string netPrint, int width_p, string dataStr)
        {
            Log.Write(LogType.A, "销售单位统计", $"【{pName}】{dataStr}");
            List<PrintJob> jobs = new PrintJobsCreate().goodsUnitReportsPrint(pName, netPrint, width_p, dataStr);

            foreach (PrintJob job in jobs)
            {
                PrinterLog log = PrintLogsManager.Create("goodsUnitReportsPrint", pName, netPrint, width_p, dataStr, job.ModelStr);
                job.JobId = log.jobId;
                PrintDriver.Print(job);
            }
        }

        public void shiftSaleResDataPrint(string pName, string netPrint, int width_p, string dataStr)
        {
            Log.Write(LogType.A, "收款概览打印", $"【{pName}】{dataStr}");
            List<PrintJob> jobs = new PrintJobsCreate().shiftSaleResDataPrint(pName, netPrint, width_p, dataStr);

            foreach (PrintJob job in jobs)
            {
                PrinterLog log = PrintLogsManager.Create("shiftSaleResDataPrint", pName, netPrint, width_p, dataStr, job.ModelStr);
                job.JobId = log.jobId;
                PrintDriver.Print(job);
            }
        }
        /// <summary>
        /// Builds the dish-completion ticket as cloud print jobs and returns them instead of
        /// printing; a payload that deserializes to null is logged and gives an empty list.
        /// </summary>
        public List<CloudPrintJob> getDishComplatePrint(string pName, string netPrint, int beepTimes, int width_p, string dataStr)
        {
            List<CloudPrintJob> jobList = new List<CloudPrintJob>();
            KitChenGoodsComplatePrintData complateData = JsonConvert.DeserializeObject<KitChenGoodsComplatePrintData>(dataStr);
            if (complateData == null)
            {
                Log.Write(LogType.A, "划菜单打印异常",$"【{pName}】 {dataStr}");
                return jobList;
            }
            // The print count for the sending terminal, looked up by appSn in the KDS cache, is
            // passed into job creation.
            int printCont = KdsCacheData.GetPrintCount(complateData.appSn);
            Log.Write(LogType.A, "划菜单打印", $"【{pName}】 {dataStr}");
            // 划菜单默认补打非真补打
            List<PrintJob> jobs = new PrintJobsCreate().dishComplatePrint(pName, netPrint, beepTimes, width_p, dataStr, printCont);
            foreach (PrintJob job in jobs)
            {
                PrinterLog log = PrintLogsManager.Create("dishComplatePrint", pName, netPrint, width_p, dataStr, job.ModelStr);
                job.JobId = log.jobId;
                // Each job gets a print-log entry, even though nothing is printed here, and is
                // converted to cloud print items through GetPrintContent(true).
                List<CloudPrintJobItem> itemList = job.GetPrintContent(true);
                // The cloud job uses the log's jobId as uuid and the current DateTime.Ticks,
                // counted in 100-nanosecond units, as printTime, with one copy and ticket type
                // "0".
                CloudPrintJob itemJob = new CloudPrintJob
                {
                    printCount = 1,
                    printTime = DateTime.Now.Ticks.ToString(),
                    ticketType = "0",
                    ticketWidth = width_p,
                    uuid = log.jobId,
                    list = itemList
                };
                jobList.Add(itemJob);
            }
            return jobList;
        }

        /// <summary>
        /// Prints the dish-completion ticket; localFlag true keeps a network ticket on the local
        /// network path even in meal-cluster mode, which the forwarding condition checks first.
        /// </summary>
        public void dishComplatePrint(string pName, string netPrint, int beepTimes, int width_p, string dataStr, bool localFlag = false)
        {
            KitChenGoodsComplatePrintData complateData = JsonConvert.DeserializeObject<KitChenGoodsComplatePrintData>(dataStr);
            if (complateData == null)
            {
                Log.Write(LogType.A, "划菜单打印异常", $"【{pName}】 {dataStr}");
                return;
            }
            int printCont = KdsCacheData.GetPrintCount(complateData.appSn);
            if (netPrint == "1")
            {
                if (!localFlag && getItem("versionType") == "0" && getItem("mealModel") == "1")
                {
                    // 重餐模式，转发至重餐网络打印
                    string res = new MealActionClient().ExecNetPrint("dishComplatePrint", pName, netPrint, 0, beepTimes.ToString(), width_p, dataStr, printCont);
                    Log.Write(LogType.A, "划菜单打印，转发" + JsonConvert.DeserializeObject<RspBase>(res).resultMsg, $"【{pName}】{dataStr}");
                }
                else
                {
                    // In both network branches beepTimes travels as the string fifth argument
                    // while the numeric beep argument is 0, and the KDS print count is passed as
                    // the copy count.
                    new MealActionClient().ExecNetPrintLocal("dishComplatePrint", pName, netPrint, 0, beepTimes.ToString(), width_p, dataStr, printCont);
                    Log.Write(LogType.A, "划菜单打印", $"【{pName}】 {dataStr}");
                }
                return;
            }
            Log.Write(LogType.A, "划菜单打印", $"【{pName}】 {dataStr}");
            // 划菜单默认补打非真补打
            List<PrintJob> jobs = new PrintJobsCreate().dishComplatePrint(pName, netPrint, beepTimes, width_p, dataStr, printCont);
            foreach (PrintJob job in jobs)
            {
                PrinterLog log = PrintLogsManager.Create("dishComplatePrint", pName, netPrint, width_p, dataStr, job.ModelStr);
                job.JobId = log.jobId;
                PrintDriver.Print(job);
            }
        }

        public void buyCouponListItemPrint(string pName, string netPrint, int width_p, string dataStr)
        {
            Log.Write(LogType.A, "大礼包购买打印", $"【{pName}】{dataStr}");
            List<PrintJob> jobs = new PrintJobsCreate().buyCouponListItemPrint(pName, netPrint, width_p, dataStr);

            foreach (PrintJob job in jobs)
            {
                PrinterLog log = PrintLogsManager.Create("buyCouponListItemPrint", pName, netPrint, width_p, dataStr, job.ModelStr);
                job.JobId = log.jobId;
                PrintDriver.Print(job);
            }
        }

        public void goRefundByCouponPrint(string pName, string netPrint, int width_p, string dataStr)
        {
            Log.Write(LogType.A, "大礼包退款打印", $"【{pName}】{dataStr}");
            List<PrintJob> jobs = new PrintJobsCreate().goRefundByCouponPrint(pName, netPrint, width_p, dataStr);

            foreach (PrintJob job in jobs)
            {
                PrinterLog log = PrintLogsManager.Create("goRefundByCouponPrint", pName, netPrint, width_p, dataStr, job.ModelStr);
                job.JobId = log.jobId;
                PrintDriver.Print(job);
            }
        }

        public void shippingOrderPrint(string pName, string netPrint, int width_p, string dataStr)
        {
            Log.Write(LogType.A, "出货单打印", $"【{pName}】{dataStr}");
            List<PrintJob> jobs = new PrintJobsCreate().shippingOrderPrint(pName, netPrint, width_p, dataStr);

            foreach (PrintJob job in jobs)
            {
                PrinterLog log = PrintLogsManager.Create("shippingOrderPrint", pName, netPrint, width_p, dataStr, job.ModelStr);
                job.JobId = log.jobId;
                PrintDriver.Print(job);
            }
        }

        public void returOrderPrint(string pName, string netPrint, int width_p, string dataStr)
        {
            Log.Write(LogType.A, "退货单打印", $"【{pName}】{dataStr}");
            List<PrintJob> jobs = new PrintJobsCreate().returOrderPrint(pName, netPrint, width_p, dataStr);

            foreach (PrintJob job in jobs)
            {
                PrinterLog log = PrintLogsManager.Create("returOrderPrint", pName, netPrint, width_p, dataStr, job.ModelStr);
                job.JobId = log.jobId;
                PrintDriver.Print(job);
            }
        }

        public void purchaseOrderPrint(string pName, string netPrint, int width_p, string dataStr)
        {
            Log.Write(LogType.A, "进货单打印", $"【{pName}】{dataStr}");
            List<PrintJob> jobs = new PrintJobsCreate().purchaseOrderPrint(pName, netPrint, width_p, dataStr);

            foreach (PrintJob job in jobs)
            {
                PrinterLog log = PrintLogsManager.Create("purchaseOrderPrint", pName, netPrint, width_p, dataStr, job.ModelStr);
                job.JobId = log.jobId;
                PrintDriver.Print(job);
            }
        }

        public void lineUpPrint(string pName, string netPrint, int width_p, string dataStr)
        {
            Log.Write(LogType.A, "排队单打印", $"【{pName}】{dataStr}");
            List<PrintJob> jobs = new PrintJobsCreate().lineUpPrint(pName, netPrint, width_p, dataStr);

            foreach (PrintJob job in jobs)
            {
                PrinterLog log = PrintLogsManager.Create("lineUpPrint", pName, netPrint, width_p, dataStr, job.ModelStr);
                job.JobId = log.jobId;
                PrintDriver.Print(job);
            }
        }


        // 通用打印
        public void commPrint(string printerName,string netPrint, int width_p, string dataStr)
        {
            // The payload is parsed as CommonPrintData; a null result is logged under a generic
            // title and nothing prints, otherwise the payload's own title labels the log entry.
            CommonPrintData input = JsonConvert.DeserializeObject<CommonPrintData>(dataStr);
            if (input == null)
            {
                Log.Write(LogType.A, "打印异常", $"【{printerName}】{dataStr}");
                return;
            }
            Log.Write(LogType.A, input.title, $"【{printerName}】{dataStr}");
            List<PrintJob> jobs = new PrintJobsCreate().CommonPrint(printerName, netPrint, width_p, input);
            // Image conversion applies only to network printing when CommCacheData holds "1" under
            // "ImagePrint" plus the printer name; jobs without a positive width are first given
            // width_p so every job has a width when converted.
            if (netPrint == "1" && CommCacheData.getItem("ImagePrint"+ printerName) =="1")
            {
                foreach(PrintJob item in jobs)
                {
                    if (item!=null && item.ModelWidth <= 0)
                    {
                        item.ModelWidth = width_p;
                    }
                }
                // 转图片
                PrinterCacheData.ConvertJobsToImage(jobs);
            }
            // Jobs are logged under the type "common" and printed in list order after any image
            // conversion.
            foreach (PrintJob job in jobs)
            {
                    PrinterLog log = PrintLogsManager.Create("common", printerName, netPrint, width_p, dataStr, job.ModelStr);
                    job.JobId = log.jobId;
                    PrintDriver.Print(job);
            }
        }

        public string getPrintLogsOptions()
        {
            return PrintLogsManager.GetPrintLogsOptions();
        }

        public string getPrintLogsByPage(string paramStr)
        {
            return PrintLogsManager.GetPrintLogsByPage(paramStr);
        }
        
        public string getPrintLogImage(string paramStr)
        { 
            return PrintLogsManager.GetPrintLogImage(paramStr);
        }

        public void initKitchenPrintConfig()
        {
            PrinterCacheData.InitKitchenPrintConfig();
        }

        /// <summary>
        /// 打印队列日志
        /// </summary>
        /// <param name="data"></param>
        public void createPrintLogsAct(string data)
        {
            // Print-log records are queued to their own worker so the caller does not wait for the
            // write.
            EnqueuePrintLogsAct(() => PrintLogsActManager.CreatePrintLogsAct(data));
        }

        // 漏菜排查从队列排队执行
        private static readonly Queue<Action> _printLogsActQueue = new Queue<Action>();
        /// <summary>
        /// Separate lock and thread from the kitchen queue, so record writing never waits behind
        /// kitchen printing and the reverse.
        /// </summary>
        private static readonly object _printLogsActLock = new object();
        /// <summary>
        /// Created lazily on first use and kept for the life of the process, like the kitchen
        /// worker.
        /// </summary>
        private static Thread _printLogsActThread = null;

        /// <summary>
        /// Same lazy start and pulse logic as EnqueueKitchenPrint, but the worker runs at
        /// BelowNormal priority.
        /// </summary>
        private static void EnqueuePrintLogsAct(Action action)
        {
            lock (_printLogsActLock)
            {
                if (_printLogsActThread == null)
                {
                    _printLogsActThread = new Thread(PrintLogsActHandler);
                    _printLogsActThread.IsBackground = true;
                    _printLogsActThread.Priority = ThreadPriority.BelowNormal;
                    _printLogsActThread.Start();
                }
                _printLogsActQueue.Enqueue(action);
                Monitor.Pulse(_printLogsActLock);
            }
        }

        /// <summary>
        /// Same wait, dequeue and run-outside-the-lock loop as the kitchen worker; failures are
        /// logged under their own title and the loop continues.
        /// </summary>
        private static void PrintLogsActHandler()
        {
            while (true)
            {
                Action action = null;
                lock (_printLogsActLock)
                {
                    while (_printLogsActQueue.Count == 0)
                    {
                        Monitor.Wait(_printLogsActLock);
                    }
                    action = _printLogsActQueue.Dequeue();
                }
                try
                {
                    action();
                }
                catch (Exception ex)
                {
                    Log.Write(LogType.E, "漏菜排查队列", ex.Message + " | Stack: " + ex.StackTrace);
                }
            }
        }

        public string queryPrintLogsAct(string paramStr)
        {
            return PrintLogsActManager.QueryPrintLogsAct(paramStr);
        }

        #region LED数字价签
        public bool initLedShow(string vendor, string portName)
        {
            if (string.IsNullOrEmpty(vendor) || string.IsNullOrEmpty(portName))
            {
                LEDShowPrice.CloseLEDShow();
                return false;
            }
            return LEDShowPrice.InitLEDShow(vendor, portName);
        }

        public void sendLedPrice(string price)
        {
            LEDShowPrice.SendPrice(price);
        }
        #endregion

        #region 灯光控制
        /// <summary>
        /// Returns the cached lamp vendor through MealActionClient's cache reader, so an empty
        /// string means no lamp vendor has been stored.
        /// </summary>
        public string checkLamp()
        {
            return MealActionClient._QuerySaasCache("lampVendor");
        }

        // 餐桌灯光
        public void tableLampChange(string tableId, int openState, bool execNow)
        {
            // The main machine switches the lamp itself; any other machine hands the same
            // arguments to MealActionClient._Dev_TableLampChange.
            if (mealMainCheck())
            {
                tableLampChangeExec(tableId, openState, execNow);
            }
            else
            {
                MealActionClient._Dev_TableLampChange(tableId, openState, execNow);
            }
        }

        // 餐桌灯光执行操作
        public void tableLampChangeExec(string tableId, int openState, bool execNow)
        {
            // 先尝试tableLampCfg（一号灯）
            string cfg1 = getItem("tableLampCfg");
            // Lamp controller 1's configuration is checked first: a JSON list of TableLampInfo
            // where lineValue is the channel number; a match switches that channel and returns, so
            // controller 2 is only tried when controller 1 has no usable entry for the table.
            if (!string.IsNullOrEmpty(cfg1))
            {
                try
                {
                    List<TableLampInfo> infos = JsonConvert.DeserializeObject<List<TableLampInfo>>(cfg1);
                    TableLampInfo info = infos?.Find(e => e.id == tableId.ToString());
                    if (info != null && !string.IsNullOrEmpty(info.lineValue))
                    {
                        // For example table "12" configured with lineValue "5" switches channel 5
                        // on controller 1, with the all flag false and execNow passed through so
                        // delayed switch-off can apply.
                        DoLampChangeByFlag(1, int.Parse(info.lineValue), openState, false, execNow);
                        return;
                    }
                }
                catch (Exception e)
                {
                    Log.Write(LogType.D, "tableLampChangeExec解析tableLampCfg异常", e.Message);
                }
            }

            // 再尝试tableLamp2Cfg（二号灯）
            string cfg2 = getItem("tableLamp2Cfg");
            // Controller 2's configuration is read the same way; a parse error in either
            // configuration is logged at debug level and the other is still tried.
            if (!string.IsNullOrEmpty(cfg2))
            {
                try
                {
                    List<TableLampInfo> infos = JsonConvert.DeserializeObject<List<TableLampInfo>>(cfg2);
                    TableLampInfo info = infos?.Find(e => e.id == tableId.ToString());
                    if (info != null && !string.IsNullOrEmpty(info.lineValue))
                    {
                        DoLampChangeByFlag(2, int.Parse(info.lineValue), openState, false, execNow);
                    }
                }
                catch (Exception e)
                {
                    Log.Write(LogType.D, "tableLampChangeExec解析tableLamp2Cfg异常", e.Message);
                }
            }
        }

        // 灯光全关/全开
        public void lampChange(int channel, int openState, bool all)
        {
            // Unlike tableLampChange, the local path passes execNow true, so switch-offs requested
            // here never pick up a per-table or global delay.
            if (mealMainCheck())
            {
                lampChangeExec(channel, openState, all, true);
            }
            else
            {
                MealActionClient._Dev_LampChange(channel, openState, all);
            }
        }

        /// <summary>
        /// Opens lamp controller 1 with its cached configuration and returns whether it started.
        /// </summary>
        public bool initLamp(string vendor, string portName)
        {
            string lampName = getItem("selectedLampName");
            // The controller is closed and false returned when the port is empty for a vendor
            // other than the two exempted vendor keys, or when the first exempted vendor has no
            // selected lamp name; an empty port with vendor "x", for example, closes it.
            if ((string.IsNullOrEmpty(portName) && vendor != "evmemex4g" && vendor != "zhineng") || (string.IsNullOrEmpty(lampName) && vendor == "evmemex4g"))
            {
                Lamp.LampClose();
                return false;
            }

            // Without a cached tableLampCfg the method returns false without closing the
            // controller.
            string lampCfg = getItem("tableLampCfg");
            if (string.IsNullOrEmpty(lampCfg))
            {
                return false;
            }
            List<TableLampInfo> infos = JsonConvert.DeserializeObject<List<TableLampInfo>>(lampCfg);
            return Lamp.InitLamp(vendor, portName, lampName, infos);
        }

        /// <summary>
        /// Same rules as initLamp for controller 2, using the lamp-2 name and configuration keys.
        /// </summary>
        public bool initLamp2(string vendor, string portName)
        {
            string lampName = getItem("selectedLamp2Name");
            if ((string.IsNullOrEmpty(portName) && vendor != "evmemex4g" && vendor != "zhineng") || (string.IsNullOrEmpty(lampName) && vendor == "evmemex4g"))
            {
                Lamp2.LampClose();
                return false;
            }

            string lampCfg = getItem("tableLamp2Cfg");
            if (string.IsNullOrEmpty(lampCfg))
            {
                return false;
            }
            List<TableLampInfo> infos = JsonConvert.DeserializeObject<List<TableLampInfo>>(lampCfg);
            return Lamp2.InitLamp(vendor, portName, lampName, infos);
        }

        public void tableReminder(string tableId, string voice)
        {
            // 先尝试tableLampCfg
            string cfg1 = getItem("tableLampCfg");
            // Plays a voice reminder on the lamp device of the given table; controller 1 is
            // checked first and its entry must have a deviceName and the cached vendor must match
            // the vendor string tested here, otherwise controller 2 is tried under the same rules
            // with its own vendor key.
            if (!string.IsNullOrEmpty(cfg1))
            {
                try
                {
                    List<TableLampInfo> infos = JsonConvert.DeserializeObject<List<TableLampInfo>>(cfg1);
                    TableLampInfo info = infos?.FirstOrDefault(x => x.id == tableId);
                    if (info != null && !string.IsNullOrEmpty(info.deviceName) && getItem("lampVendor") == "zhineng")
                    {
                        Log.Write(LogType.D, "智能灯台位提醒", $"[灯控1]台位:{info.lineValue},语音:{voice}");
                        Lamp.tableReminder(info.deviceName, voice);
                        return;
                    }
                }
                catch (Exception e)
                {
                    Log.Write(LogType.D, "tableReminder解析tableLampCfg异常", e.Message);
                }
            }

            // 再尝试tableLamp2Cfg
            string cfg2 = getItem("tableLamp2Cfg");
            if (!string.IsNullOrEmpty(cfg2))
            {
                try
                {
                    List<TableLampInfo> infos = JsonConvert.DeserializeObject<List<TableLampInfo>>(cfg2);
                    TableLampInfo info = infos?.FirstOrDefault(x => x.id == tableId);
                    if (info != null && !string.IsNullOrEmpty(info.deviceName) && getItem("lamp2Vendor") == "zhineng")
                    {
                        Log.Write(LogType.D, "智能灯台位提醒", $"[灯控2]台位:{info.lineValue},语音:{voice}");
                        Lamp2.tableReminder(info.deviceName, voice);
                    }
                }
                catch (Exception e)
                {
                    Log.Write(LogType.D, "tableReminder解析tableLamp2Cfg异常", e.Message);
                }
            }
        }

        /// <summary>
        /// Resolves which controller owns the channel and switches it; a channel missing from both
        /// configurations resolves to 0, which DoLampChangeByFlag treats like controller 1.
        /// </summary>
        public void lampChangeExec(int channel, int openState, bool all, bool execNow)
        {
            int lampFlag = GetLampFlagByChannel(channel);
            DoLampChangeByFlag(lampFlag, channel, openState, all, execNow);
        }

        /// <summary>
        /// Switches one channel, or all channels, on the chosen controller, choosing an optional
        /// switch-off delay and a voice prompt from cache.
        /// </summary>
        private void DoLampChangeByFlag(int lampFlag, int channel, int openState, bool all, bool execNow)
        {
            if (lampFlag == 2)
            {
                string delayTm = "";
                // A delay is looked up only for a single-channel switch-off that is not immediate;
                // the per-table value wins and the controller's global delay key is the fallback.
                if (!all && openState == 0 && !execNow)
                {
                    delayTm = GetLampDelayTmByChannel(channel, "tableLamp2Cfg");
                    if (string.IsNullOrEmpty(delayTm))
                    {
                        delayTm = getItem("lamp2DelayTm");
                    }
                }

                // The close prompt is used when openState is 0 and the open prompt for any other
                // state.
                string voice = openState == 0 ? getItem("closelamp2voice") : getItem("lamp2voice");
                Lamp2.LampChange(channel, openState, all, delayTm, voice);
            }
            else
            {
                // Flag 1 and the not-found value 0 both end up here and use controller 1's
                // configuration and keys.
                string delayTm = "";
                if (!all && openState == 0 && !execNow)
                {
                    delayTm = GetLampDelayTmByChannel(channel, "tableLampCfg");
                    if (string.IsNullOrEmpty(delayTm))
                    {
                        delayTm = getItem("lampDelayTm");
                    }
                }

                string voice = openState == 0 ? getItem("closelampvoice") : getItem("lampvoice");
                Lamp.LampChange(channel, openState, all, delayTm, voice);
            }
        }

        /// <summary>
        /// Returns 1 or 2 for the controller whose configuration lists the channel, or 0 when
        /// neither does; controller 1 is searched first, so a channel listed in both belongs to
        /// controller 1.
        /// </summary>
        private int GetLampFlagByChannel(int channel)
        {
            string cfg1 = getItem("tableLampCfg");
            if (!string.IsNullOrEmpty(cfg1))
            {
                try
                {
                    List<TableLampInfo> infos = JsonConvert.DeserializeObject<List<TableLampInfo>>(cfg1);
                    // The channel is compared as text, so a configured lineValue of "07" does not
                    // match channel 7, whose text form is "7".
                    if (infos != null && infos.Any(e => e.lineValue == channel.ToString()))
                    {
                        return 1;
                    }
                }
                catch (Exception e)
                {
                    Log.Write(LogType.D, "GetLampFlagByChannel解析tableLampCfg异常", e.Message);
                }
            }

            string cfg2 = getItem("tableLamp2Cfg");
            if (!string.IsNullOrEmpty(cfg2))
            {
                try
                {
                    List<TableLampInfo> infos = JsonConvert.DeserializeObject<List<TableLampInfo>>(cfg2);
                    if (infos != null && infos.Any(e => e.lineValue == channel.ToString()))
                    {
                        return 2;
                    }
                }
                catch (Exception e)
                {
                    Log.Write(LogType.D, "GetLampFlagByChannel解析tableLamp2Cfg异常", e.Message);
                }
            }

            return 0;
        }

        /// <summary>
        /// Turns the table's delay from tableSubDef into seconds as text; for tableSubDef
        /// {"12":"15"} and channel mapped to table 12 it returns "900".
        /// </summary>
        private string GetLampDelayTmByChannel(int channel, string cfgKey)
        {
            string tableId = GetLampTableIdByChannel(channel, cfgKey);
            if (string.IsNullOrEmpty(tableId))
            {
                return "";
            }

            string subDefStr = getItem("tableSubDef");
            if (string.IsNullOrEmpty(subDefStr))
            {
                return "";
            }

            // JObject.Parse sits outside any try block here, so invalid JSON in tableSubDef
            // propagates to the caller.
            JToken tableSubDef = JObject.Parse(subDefStr);
            if (tableSubDef[tableId] == null)
            {
                return "";
            }

            int dt = 0;
            // A non-numeric entry parses to 0 and yields "0", which is not empty, so the caller
            // keeps "0" instead of falling back to the global delay.
            int.TryParse(tableSubDef[tableId].ToString(), out dt);
            return (dt * 60).ToString();
        }

        /// <summary>
        /// Finds the table id for a channel in the given configuration, returning "" when the
        /// configuration, the entry or its id is missing.
        /// </summary>
        private string GetLampTableIdByChannel(int channel, string cfgKey)
        {
            string cfgStr = getItem(cfgKey);
            if (string.IsNullOrEmpty(cfgStr))
            {
                return "";
            }

            TableLampInfo info = JsonConvert.DeserializeObject<List<TableLampInfo>>(cfgStr).Find(e => e.lineValue == channel.ToString());
            if (info == null || string.IsNullOrEmpty(info.id))
            {
                return "";
            }
            return info.id;
        }

        // 灯光闪烁
        public void lampBlink(int channel)
        {
            // Blinks a channel on controller 1 only; lampBlinkByTable resolves the controller from
            // a table id.
            Lamp.LampBlink(channel);
        }

        /// <summary>
        /// 通过台位ID控制闪烁，自动匹配灯控1和灯控2
        /// </summary>
        /// <param name="tableId">台位ID</param>
        public void lampBlinkByTable(string tableId)
        {
            // An empty table id does nothing; otherwise controller 1 is searched first and only a
            // miss falls through to controller 2, exactly as in tableLampChangeExec.
            if (string.IsNullOrEmpty(tableId))
            {
                return;
            }

            // 先尝试tableLampCfg（一号灯）
            string cfg1 = getItem("tableLampCfg");
            if (!string.IsNullOrEmpty(cfg1))
            {
                try
                {
                    List<TableLampInfo> infos = JsonConvert.DeserializeObject<List<TableLampInfo>>(cfg1);
                    TableLampInfo info = infos?.Find(e => e.id == tableId);
                    if (info != null && !string.IsNullOrEmpty(info.lineValue))
                    {
                        Lamp.LampBlink(int.Parse(info.lineValue));
                        return;
                    }
                }
                catch (Exception e)
                {
                    Log.Write(LogType.D, "lampBlinkByTable解析tableLampCfg异常", e.Message);
                }
            }

            // 再尝试tableLamp2Cfg（二号灯）
            string cfg2 = getItem("tableLamp2Cfg");
            if (!string.IsNullOrEmpty(cfg2))
            {
                try
                {
                    List<TableLampInfo> infos = JsonConvert.DeserializeObject<List<TableLampInfo>>(cfg2);
                    TableLampInfo info = infos?.Find(e => e.id == tableId);
                    if (info != null && !string.IsNullOrEmpty(info.lineValue))
                    {
                        Lamp2.LampBlink(int.Parse(info.lineValue));
                    }
                }
                catch (Exception e)
                {
                    Log.Write(LogType.D, "lampBlinkByTable解析tableLamp2Cfg异常", e.Message);
                }
            }
        }
        #endregion

        #region 磁条读写器
        /// <summary>
        /// Reads one card value for the vendor, passing true as the reader's second argument.
        /// </summary>
        public string mwrfRead(string vendor)
        {
            return Mwrf.Read(vendor, true);
        }

        public string mwrfWrite(string vendor, string str)
        {
            return Mwrf.Write(vendor, str);
        }

        public string getMwrfReadType(string vendor)
        {
            return Mwrf.GetReadType(vendor);
        }

        public void setMwrfReadType(string vendor, string type)
        {
            Mwrf.SetReadType(vendor, type);
        }

        /// <summary>
        /// Holds the callback from the latest initMwrfRead call; each new call replaces it, so only
        /// the most recent page callback receives card data.
        /// </summary>
        private IJavascriptCallback mwrfReadCallback = null;
        public void initMwrfRead(string vendor, IJavascriptCallback javascriptCallback)
        {
            mwrfReadCallback = javascriptCallback;
            // Removing the handler before adding it keeps exactly one subscription from this
            // instance no matter how many times initMwrfRead runs.
            Mwrf.OnMwrf -= Mwrf_OnMwrf;
            Mwrf.OnMwrf += Mwrf_OnMwrf;
            Mwrf.ReadForLoop(vendor);
        }
        /// <summary>
        /// Forwards each value read to the stored callback; reads arriving before any callback was
        /// set are dropped.
        /// </summary>
        private void Mwrf_OnMwrf(string str)
        {
            if (mwrfReadCallback != null)
            {
                mwrfReadCallback.ExecuteAsync(str);
            }
        }

        public void mwrfBeep(string vendor)
        {
            Mwrf.Beep(vendor);
        }

        public void stopMwrfRead()
        {
            Mwrf.StopMwrfRead();
        }
        #endregion


        #region 语音播报
        /// <summary>
        /// Cached result of playSoundCheck: null means not yet checked, and after the first play
        /// call the stored value is reused without checking again.
        /// </summary>
        private bool? soundCheckFlag;

        /// <summary>
        /// Plays a named sound file with the configured sound index after normalising the file name
        /// through SoundPlay.ReplaceSoundFileName.
        /// </summary>
        public void playSoundFileName(string fileName)
        {
            fileName = SoundPlay.ReplaceSoundFileName(fileName);
            if (!soundCheckFlag.HasValue)
            {
                soundCheckFlag = playSoundCheck();
            }
            // This condition is true only when the cached check result is false, which suppresses
            // playback.
            if (!soundCheckFlag.GetValueOrDefault() && soundCheckFlag.HasValue)
            {
                return;
            }
            SoundPlay.PlaySoundFileName(fileName, getSoundIdx());
        }

        public void playSoundGoodsName(string goodsName)
        {
            goodsName = SoundPlay.ReplaceSoundFileName(goodsName);
            if (!soundCheckFlag.HasValue)
            {
                soundCheckFlag = playSoundCheck();
            }

            if (!soundCheckFlag.GetValueOrDefault() && soundCheckFlag.HasValue)
            {
                return;
            }
            // Goods names are mapped to a wav file by AudioDownLoad and played without a sound
            // index.
            SoundPlay.PlaySound(AudioDownLoad.GetGoodsNameWav(goodsName));
        }

        // 测试播放
        public void playSoundFileNameTest(string fileName, string soundIdx)
        {
            // Test playback bypasses the cached check and the stored index; "0" is mapped to ""
            // exactly as getSoundIdx does.
            SoundPlay.PlaySoundFileName(fileName, soundIdx == "0" ? "" : soundIdx);
        }

        public void playSoundChar(object[] strs)
        {
            if (!soundCheckFlag.HasValue)
            {
                soundCheckFlag = playSoundCheck();
            }
            if (!soundCheckFlag.GetValueOrDefault() && soundCheckFlag.HasValue)
            {
                return;
            }
            // Each object from JavaScript is converted with ToString before the character sequence
            // is played.
            string[] sarr = new string[strs.Length];
            for (int i = 0; i < sarr.Length; i++)
            {
                sarr[i] = strs[i].ToString();
            }
            SoundPlay.PlaySoundChar(sarr, getSoundIdx());
        }

        // 语音播放开关检查
        public bool playSoundCheck()
        {
            try
            {
                return true;
            }
            catch
            {
                return true;
            }
        }

        /// <summary>
        /// Stores the raw index, including "0", both in the static field and in the cache so it
        /// survives a restart.
        /// </summary>
        public void playSoundSetIdx(string idx)
        {
            soundIdx = idx;
            setItem("soundIdx", soundIdx);
        }

        /// <summary>
        /// Static, so every instance shares it; null means "not loaded", and the first getSoundIdx
        /// call reads it from the cache.
        /// </summary>
        private static string soundIdx = null;
        private string getSoundIdx()
        {
            if (soundIdx == null)
            {
                soundIdx = getItem("soundIdx");
            }
            // "0" is normalised to "" and that normalised value stays cached; a stored "0"
            // therefore reads back as "", and a missing key also gives "" because getItem returns
            // "".
            if (soundIdx == "0")
            {
                soundIdx = "";
            }
            return soundIdx;
        }

        #endregion

        #region 主题更换
        /// <summary>
        /// Switches the page theme by copying theme&lt;type&gt;.css over theme.css; with the skin's
        /// customSkin flag "1" the skin's versionType replaces the requested type, and a missing
        /// source file leaves the current theme in place.
        /// </summary>
        public void setTheme(string type)
        {
            if (getSkinConfig("customSkin") == "1")
            {
                type = getSkinConfig("versionType");
            }
            string fileName = AppDomain.CurrentDomain.BaseDirectory + @"\html\exec\css\theme\theme" + type + ".css";
            string destFile = AppDomain.CurrentDomain.BaseDirectory + @"\html\exec\css\theme.css";
            if (System.IO.File.Exists(fileName))
            {
                System.IO.File.Copy(fileName, destFile, true);
            }
        }

        // 皮肤版本
        /// <summary>
        /// 拷贝目录及其下级子文件夹内容
        /// </summary>
        /// <param name="srcPath">源目录</param>
        /// <param name="destPath">目标目录</param>
        private void CopyDirectory(string srcPath, string destPath)
        {
            // A missing source directory returns silently; otherwise the tree is copied
            // recursively, overwriting files of the same name and leaving extra files already in
            // the destination untouched.
            if (!Directory.Exists(srcPath)) return;
            if (!System.IO.Directory.Exists(destPath))
            {
                System.IO.Directory.CreateDirectory(destPath);
            }
            DirectoryInfo dir = new DirectoryInfo(srcPath);
            FileSystemInfo[] fileInfos = dir.GetFileSystemInfos();
            foreach (FileSystemInfo fileInfo in fileInfos)
            {
                if (fileInfo is DirectoryInfo)
                {
                    if (!System.IO.Directory.Exists(destPath + "\\" + fileInfo.Name))
                    {
                        System.IO.Directory.CreateDirectory(destPath + "\\" + fileInfo.Name);
                    }
                    CopyDirectory(fileInfo.FullName, destPath + "\\" + fileInfo.Name);
                }
                else
                {
                    File.Copy(fileInfo.FullName, destPath + "\\" + fileInfo.Name, true);
                }
            }
        }

        /// <summary>
        /// Rebuilds html\exec from scratch: refresh the background image inside html\base first so
        /// it is included, delete exec, copy base, overlay html\t&lt;type&gt; unless type is empty
        /// or "0", then overlay skin images into exec\images; type "3", for example, copies base
        /// and then html\t3 on top.
        /// </summary>
        public void setVersionType(string type)
        {
            try
            {
                copyBackGroundImg();
                string spath = AppDomain.CurrentDomain.BaseDirectory + @"\html\exec";
                if (Directory.Exists(spath))
                {
                    // Deleting first drops files left over from a previous version type, since the
                    // copies below never delete anything.
                    Directory.Delete(spath, true);
                }
                CopyDirectory(AppDomain.CurrentDomain.BaseDirectory + @"\html\base", AppDomain.CurrentDomain.BaseDirectory + @"\html\exec");
                if (!string.IsNullOrEmpty(type) && "0" != type)
                {
                    CopyDirectory(AppDomain.CurrentDomain.BaseDirectory + @"\html\t" + type, AppDomain.CurrentDomain.BaseDirectory + @"\html\exec");
                }

                string str = AppDomain.CurrentDomain.BaseDirectory + @"\skin\images";
                if (Directory.Exists(str))
                {
                    CopyDirectory(str, AppDomain.CurrentDomain.BaseDirectory + @"\html\exec\images");
                }
            } catch (Exception e)
            {
                // Any failure is only logged, so the page receives no error and exec may hold only
                // the steps completed before the failure.
                Log.Write(LogType.E, "切换版本异常", e.Message);
            }
        }
        #endregion

        #region 远程控制
        /// <summary>
        /// True when either of the two remote-control executables exists in the tool subfolder
        /// beside the program.
        /// </summary>
        public bool existsTodesk()
        {
            return _existsTodesk() || _existsNorveTia();
        }
        /// <summary>
        /// Prefers the second client when present, launching a copy with an underscore prefix;
        /// otherwise starts the first client if it exists.
        /// </summary>
        public void execTodesk()
        {
            if (_existsNorveTia())
            {
                string source = AppDomain.CurrentDomain.BaseDirectory + @"\todesk\NorveTiaWinClient.exe";
                string dest = AppDomain.CurrentDomain.BaseDirectory + @"\todesk\_NorveTiaWinClient.exe";
                try
                {
                    // File.Copy without overwrite throws when the copy already exists; the empty
                    // catch swallows that, and the existing copy is launched by the check below.
                    File.Copy(source, dest);
                }
                catch { }
                if (File.Exists(dest))
                {
                    Process.Start(dest);
                }
            }
            else if (_existsTodesk())
            {
                Process.Start(AppDomain.CurrentDomain.BaseDirectory + @"\todesk\todesk.exe");
            }
        }
        private bool _existsTodesk()
        {
            return File.Exists(AppDomain.CurrentDomain.BaseDirectory + @"\todesk\todesk.exe");
        }
        private bool _existsNorveTia()
        {
            return File.Exists(AppDomain.CurrentDomain.BaseDirectory + @"\todesk\NorveTiaWinClient.exe");
        }
        #endregion

        #region 桌面皮肤
        /// <summary>
        /// Reads the image count from section sys, key count of describe.ini, then one description
        /// per index from keys table_bg_0 upward; a count of 3 reads table_bg_0 to table_bg_2, and
        /// a missing or non-numeric count gives an empty array.
        /// </summary>
        public string[] getBackGroundImgList()
        {
            IniHelper ini = new IniHelper(AppDomain.CurrentDomain.BaseDirectory + @"\html\base\images\menu\background\describe.ini");
            string CountStr = ini.ReadIniFile("sys", "count");
            int Count = 0;
            int.TryParse(CountStr, out Count);
            List<string> arr = new List<string>();
            for (int i = 0; i < Count; i++)
            {
                arr.Add(ini.ReadIniFile("describe", "table_bg_" + i));
            }
            return arr.ToArray();
        }

        /// <summary>
        /// Copies the selected background table_bg_&lt;index&gt;.jpg over table_bg.jpg; the index
        /// comes from the cache and defaults to "0", and "999" selects the image written by
        /// uploadBackGroundImg.
        /// </summary>
        public void copyBackGroundImg()
        {
            try
            {
                string fileName = AppDomain.CurrentDomain.BaseDirectory + @"\html\base\images\menu\background\table_bg_" + getBackGroundImgIdx() + ".jpg";
                string destFile = AppDomain.CurrentDomain.BaseDirectory + @"\html\base\images\menu\table_bg.jpg";
                System.IO.File.Copy(fileName, destFile, true);
            } catch (Exception e)
            {
                Log.Write(LogType.E, "切换背景图", e.Message);
            }
        }

        private string getBackGroundImgIdx()
        {
            string ops = getItem("backgroundImgIdx");
            if (string.IsNullOrEmpty(ops))
            {
                return "0";
            }
            return ops;
        }

        /// <summary>
        /// Decodes the base64 image and saves it as JPEG at the fixed upload slot table_bg_999.jpg,
        /// whatever format was uploaded, replacing any earlier upload.
        /// </summary>
        public void uploadBackGroundImg(string base64str)
        {
            using (MemoryStream ms = new MemoryStream(Convert.FromBase64String(base64str)))
            {
                Image image = Image.FromStream(ms);
                string fileName = AppDomain.CurrentDomain.BaseDirectory + @"\html\base\images\menu\background\table_bg_999.jpg";
                image.Save(fileName, ImageFormat.Jpeg);
            }
        }

        public bool hasUploadBackGroundImg()
        {
            string fileName = AppDomain.CurrentDomain.BaseDirectory + @"\html\base\images\menu\background\table_bg_999.jpg";
            return System.IO.File.Exists(fileName);
        }
        #endregion

        #region 日志
        /// <summary>
        /// The two logging entry points differ only in log type, which decides the log category the
        /// entry is written under.
        /// </summary>
        public void mealLog(string title, string log)
        {
            Log.Write(LogType.I, title, log);
        }

        public void vipLog(string title, string log)
        {
            Log.Write(LogType.L, title, log);
        }
        #endregion

        #region 餐饮业态功能管理
        /// <summary>
        /// On the main machine the request runs synchronously on the calling thread and its result
        /// goes straight to the callback; otherwise it runs on the thread pool and awaits the
        /// cluster call.
        /// </summary>
        public void tempDataAsync(string dataStr, IJavascriptCallback javascriptCallback)
        {
            if (MealActionClient.CheckMain())
            {
                using (javascriptCallback)
                {
                    string mainMsg = new MealActionClient().MainExec("tempData", dataStr, null);
                    javascriptCallback.ExecuteAsync(mainMsg);
                }
                return;
            }
            // The using block disposes the callback after it has been answered, so a callback
            // passed here cannot be reused by the page for a second reply.
            Task.Run(async () =>
            {
                using (javascriptCallback)
                {
                    string responseMsg = await new MealActionClient().Exec("tempData", dataStr, null);
                    await javascriptCallback.ExecuteAsync(responseMsg);
                }
            });
        }

        /// <summary>
        /// Same main-or-remote split as tempDataAsync for an arbitrary action name, parameter
        /// string and log text.
        /// </summary>
        public void mealActionAsync(string action, string paramStr, string logStr, IJavascriptCallback javascriptCallback)
        {
            if (MealActionClient.CheckMain())
            {
                using (javascriptCallback)
                {
                    string mainMsg = new MealActionClient().MainExec(action, paramStr, logStr);
                    javascriptCallback.ExecuteAsync(mainMsg);
                }
                return;
            }
            Task.Run(async () =>
            {
                using (javascriptCallback)
                {
                    string responseMsg = await new MealActionClient().Exec(action, paramStr, logStr);
                    await javascriptCallback.ExecuteAsync(responseMsg);
                }
            });
        }

        public string mealAction(string action, string paramStr, string logStr)
        {
            if (MealActionClient.CheckMain())
            {
                return new MealActionClient().MainExec(action, paramStr, logStr);
            }
            // Blocking on .Result makes the page call wait for the cluster round trip; the main
            // machine instead answers locally through MainExec.
            return new MealActionClient().Exec(action, paramStr, logStr).Result;
        }

        public bool mealMainCheck()
        {
            return MealActionClient.CheckMain();
        }

        public string getCurrentIp()
        {
            return MealActionClient.GetCurrentIp();
        }

        public bool checkMultipleDevs()
        {
            return MealActionClient.CheckMultipleDevs();
        }

        public string getTableWavNone(string tableNames)
        {
            return AudioDownLoad.GetTableWavNone(tableNames);
        }

        public string loadTablesWav(string tableNames)
        {
            return AudioDownLoad.LoadTablesWav(tableNames);
        }

        public void mealKitchenPrint(string pName, string netPrint, int beepTimes, string printType, int width_p, string dataStr)
        {
            // Shares the kitchen queue with kitchenPrint, so both kinds of ticket print strictly
            // in the order they were queued.
            EnqueueKitchenPrint(() => MealKitchenPrintExec(pName, netPrint, beepTimes, printType, width_p, dataStr));
        }

        private void MealKitchenPrintExec(string pName, string netPrint, int beepTimes, string printType, int width_p, string dataStr)
        {
            // Network tickets are forwarded to the meal cluster unconditionally here, without the
            // versionType and mealModel check kitchenPrint makes.
            if (netPrint == "1")
            {
                string res = new MealActionClient().ExecNetPrint("mealKitchenPrint", pName, netPrint, beepTimes, printType, width_p, dataStr, 1);
                Log.Write(LogType.A, "重餐后厨打印，转发" + JsonConvert.DeserializeObject<RspBase>(res).resultMsg, $"【{pName}】{dataStr}");
                return;
            }
            //本地打印
            Log.Write(LogType.A, "重餐后厨打印", $"【{pName}】{dataStr}");
            List<PrintJob> jobs = new PrintJobsCreate().mealKitchenPrint(pName, netPrint, beepTimes, printType, width_p, dataStr, "");
            foreach (PrintJob job in jobs)
            {
                PrinterLog log = PrintLogsManager.Create("mealKitchenPrint", pName, netPrint, width_p, dataStr, job.ModelStr, "0", 0, printType);
                job.JobId = log.jobId;
                PrintDriver.Print(job);
            }
        }

        public void mealKitchenPrintLst(string printLstData)
        {
            EnqueueKitchenPrint(() => MealKitchenPrintLstExec(printLstData));
        }

        /// <summary>
        /// Handles a batch of kitchen tickets: local ones print immediately in list order, network
        /// ones are collected and sent as one batch afterwards, so with jobs [net, local, net] the
        /// local ticket prints before the two network tickets are sent.
        /// </summary>
        private void MealKitchenPrintLstExec(string printLstData)
        {
            // 获取所有后厨打印任务
            List<NetPrintDataReqData> jobs = JsonConvert.DeserializeObject<List<NetPrintDataReqData>>(printLstData);
            // Holds the network tickets until the loop ends so they go out in a single
            // ExecNetPrintLst call.
            List<NetPrintDataReqData> netJobs = new List<NetPrintDataReqData>();
            // 获取网络打印任务
            foreach (NetPrintDataReqData job in jobs)
            {
                if (job.netPrint =="1")
                {
                    netJobs.Add(job);
                }
                else
                {
                    //本地打印
                    Log.Write(LogType.A, "重餐后厨打印", $"【{job.pName}】{job.dataStr}");
                    foreach (PrintJob job2 in new PrintJobsCreate().mealKitchenPrint(job.pName, job.netPrint, job.beepTimes, job.printType, job.width_p, job.dataStr, ""))
                    {
                        PrinterLog log = PrintLogsManager.Create("mealKitchenPrint", job.pName, job.netPrint, job.width_p, job.dataStr, job2.ModelStr, "0", 0, job.printType);
                        job2.JobId = log.jobId;
                        PrintDriver.Print(job2);
                    }
                }
            }
            // 网络任务执行
            if(netJobs.Count>0)
            {
                // The batch is only sent when at least one network ticket was found; an exception
                // from any step reaches the kitchen queue worker, which logs it.
                new MealActionClient().ExecNetPrintLst(netJobs);
            }
        }

        /// <summary>
        /// Meal print methods from here through mealReceiptPrint share one routing: netPrint "1"
        /// forwards to the meal cluster and logs its reply, anything else builds and prints local
        /// jobs with the standard log-then-print sequence.
        /// </summary>
        public void mealOpenTablePrint(string pName, string netPrint, int width_p, string dataStr)
        {
            if (netPrint == "1")
            {
                string res = new MealActionClient().ExecNetPrint("mealOpenTablePrint", pName, netPrint, 0, "", width_p, dataStr, 1);
                Log.Write(LogType.A, "开台打印，转发" + JsonConvert.DeserializeObject<RspBase>(res).resultMsg, $"【{pName}】{dataStr}");
                return;
            }

            Log.Write(LogType.A, "开台打印", $"【{pName}】{dataStr}");
            List<PrintJob> jobs = new PrintJobsCreate().mealOpenTablePrint(pName, netPrint, width_p, dataStr);
            foreach (PrintJob job in jobs)
            {
                PrinterLog log = PrintLogsManager.Create("mealOpenTablePrint", pName, netPrint, width_p, dataStr, job.ModelStr);
                job.JobId = log.jobId;
                PrintDriver.Print(job);
            }
        }
        /// <summary>
        /// Table-merge ticket with the same forward-or-print-locally routing as mealOpenTablePrint.
        /// </summary>
        public void mealUnionTablePrint(string pName, string netPrint, int width_p, string dataStr)
        {
            if (netPrint == "1")
            {
                string res = new MealActionClient().ExecNetPrint("mealUnionTablePrint", pName, netPrint, 0, "", width_p, dataStr, 1);
                Log.Write(LogType.A, "并台打印，转发" + JsonConvert.DeserializeObject<RspBase>(res).resultMsg, $"【{pName}】{dataStr}");
                return;
            }

            Log.Write(LogType.A, "并台打印", $"【{pName}】{dataStr}");
            List<PrintJob> jobs = new PrintJobsCreate().mealUnionTablePrint(pName, netPrint, width_p, dataStr);
            foreach (PrintJob job in jobs)
            {
                PrinterLog log = PrintLogsManager.Create("mealUnionTablePrint", pName, netPrint, width_p, dataStr, job.ModelStr);
                job.JobId = log.jobId;
                PrintDriver.Print(job);
            }
        }

        /// <summary>
        /// Scheduled-order ticket; the forward always asks for one copy.
        /// </summary>
        public void scheduledOrderPrint(string pName, string netPrint, int width_p, string dataStr)
        {
            if (netPrint == "1")
            {
                string res = new MealActionClient().ExecNetPrint("scheduledOrderPrint", pName, netPrint, 0, "", width_p, dataStr, 1);
                Log.Write(LogType.A, "预订单打印，转发" + JsonConvert.DeserializeObject<RspBase>(res).resultMsg, $"【{pName}】{dataStr}");
                return;
            }

            Log.Write(LogType.A, "预订单打印", $"【{pName}】{dataStr}");
            List<PrintJob> jobs = new PrintJobsCreate().scheduledOrderPrint(pName, netPrint, width_p, dataStr);
            foreach (PrintJob job in jobs)
            {
                PrinterLog log = PrintLogsManager.Create("scheduledOrderPrint", pName, netPrint, width_p, dataStr, job.ModelStr);
                job.JobId = log.jobId;
                PrintDriver.Print(job);
            }
        }

        /// <summary>
        /// Open-table slip with the same routing and a single copy when forwarded.
        /// </summary>
        public void openTablePrint(string pName, string netPrint, int width_p, string dataStr)
        {
            if (netPrint == "1")
            {
                string res = new MealActionClient().ExecNetPrint("openTablePrint", pName, netPrint, 0, "", width_p, dataStr, 1);
                Log.Write(LogType.A, "开台单打印，转发" + JsonConvert.DeserializeObject<RspBase>(res).resultMsg, $"【{pName}】{dataStr}");
                return;
            }

            Log.Write(LogType.A, "开台单打印", $"【{pName}】{dataStr}");
            List<PrintJob> jobs = new PrintJobsCreate().openTablePrint(pName, netPrint, width_p, dataStr);
            foreach (PrintJob job in jobs)
            {
                PrinterLog log = PrintLogsManager.Create("openTablePrint", pName, netPrint, width_p, dataStr, job.ModelStr);
                job.JobId = log.jobId;
                PrintDriver.Print(job);
            }
        }

        /// <summary>
        /// Prints the pre-order list; network requests are forwarded with one copy.
        /// </summary>
        public void preOrderListPrint(string pName, string netPrint, int width_p, string dataStr)
        {
            if (netPrint == "1")
            {
                string res = new MealActionClient().ExecNetPrint("preOrderListPrint", pName, netPrint, 0, "", width_p, dataStr, 1);
                Log.Write(LogType.A, "预订列表打印，转发" + JsonConvert.DeserializeObject<RspBase>(res).resultMsg, $"【{pName}】{dataStr}");
                return;
            }

            Log.Write(LogType.A, "预订列表打印", $"【{pName}】{dataStr}");
            List<PrintJob> jobs = new PrintJobsCreate().preOrderListPrint(pName, netPrint, width_p, dataStr);
            foreach (PrintJob job in jobs)
            {
                PrinterLog log = PrintLogsManager.Create("preOrderListPrint", pName, netPrint, width_p, dataStr, job.ModelStr);
                job.JobId = log.jobId;
                PrintDriver.Print(job);
            }
        }
        public void mealGoodsDetailPrint(string pName, string netPrint, int width_p, string dataStr)
        {
            if (netPrint == "1")
            {
                string res = new MealActionClient().ExecNetPrint("mealGoodsDetailPrint", pName, netPrint, 0, "", width_p, dataStr, 1);
                Log.Write(LogType.A, "点菜整单打印，转发" + JsonConvert.DeserializeObject<RspBase>(res).resultMsg, $"【{pName}】{dataStr}");
                return;
            }

            Log.Write(LogType.A, "点菜整单打印", $"【{pName}】{dataStr}");
            
            // Local printing is wrapped so a failure is logged with printer name and stack instead
            // of reaching the page.
            try
            {
                List<PrintJob> jobs = new PrintJobsCreate().mealGoodsDetailPrint(pName, netPrint, width_p, dataStr);
                foreach (PrintJob job in jobs)
                {
                    PrinterLog log = PrintLogsManager.Create("mealGoodsDetailPrint", pName, netPrint, width_p, dataStr, job.ModelStr);
                    job.JobId = log.jobId;
                    PrintDriver.Print(job);
                }
            }
            catch (Exception e)
            {
                Log.Write(LogType.E, "点菜整单打印", e.Message + " | PrinterName=" + pName + " | Stack: " + e.StackTrace);
            }
        }
        // 报菜单打印
        public void mealCustomerLookPrint(string pName, string netPrint, int width_p, string dataStr)
        {
            // Customer-facing list ticket with the forward-or-local routing; local failures are
            // caught and logged like mealGoodsDetailPrint.
            if (netPrint == "1")
            {
                string res = new MealActionClient().ExecNetPrint("mealCustomerLookPrint", pName, netPrint, 0, "", width_p, dataStr, 1);
                Log.Write(LogType.A, "点菜整单打印，转发" + JsonConvert.DeserializeObject<RspBase>(res).resultMsg, $"【{pName}】{dataStr}");
                return;
            }

            Log.Write(LogType.A, "客单打印", $"【{pName}】{dataStr}");

            try
            {
                List<PrintJob> jobs = new PrintJobsCreate().mealCustomerLookPrint(pName, netPrint, width_p, dataStr);
                foreach (PrintJob job in jobs)
                {
                    PrinterLog log = PrintLogsManager.Create("mealCustomerLookPrint", pName, netPrint, width_p, dataStr, job.ModelStr);
                    job.JobId = log.jobId;
                    PrintDriver.Print(job);
                }
            }
            catch (Exception e)
            {
                Log.Write(LogType.E, "客单打印", e.Message + " | PrinterName=" + pName + " | Stack: " + e.StackTrace);
            }
        }
        /// <summary>
        /// Dish-transfer ticket with the shared meal routing and no extra error handling.
        /// </summary>
        public void mealGoodsTransPrint(string pName, string netPrint, int width_p, string dataStr)
        {
            if (netPrint == "1")
            {
                string res = new MealActionClient().ExecNetPrint("mealGoodsTransPrint", pName, netPrint, 0, "", width_p, dataStr, 1);
                Log.Write(LogType.A, "转菜单打印，转发" + JsonConvert.DeserializeObject<RspBase>(res).resultMsg, $"【{pName}】{dataStr}");
                return;
            }

            Log.Write(LogType.A, "转菜单打印", $"【{pName}】{dataStr}");
            List<PrintJob> jobs = new PrintJobsCreate().mealGoodsTransPrint(pName, netPrint, width_p, dataStr);
            foreach (PrintJob job in jobs)
            {
                PrinterLog log = PrintLogsManager.Create("mealGoodsTransPrint", pName, netPrint, width_p, dataStr, job.ModelStr);
                job.JobId = log.jobId;
                PrintDriver.Print(job);
            }
        }

        /// <summary>
        /// Pre-settlement ticket; printCounts is passed both to the forward and to local job
        /// creation, so copies are honoured on either path.
        /// </summary>
        public void mealReceiptPrint(string pName, string netPrint, int width_p, string dataStr, int printCounts)
        {
            if (netPrint == "1")
            {
                string res = new MealActionClient().ExecNetPrint("mealReceiptPrint", pName, netPrint, 0, "", width_p, dataStr, printCounts);
                Log.Write(LogType.A, "预结单打印，转发" + JsonConvert.DeserializeObject<RspBase>(res).resultMsg, $"【{pName}】{dataStr}");
                return;
            }

            Log.Write(LogType.A, "预结单打印", $"【{pName}】{dataStr}");
            List<PrintJob> jobs = new PrintJobsCreate().mealReceiptPrint(pName, netPrint, width_p, dataStr, printCounts);
            foreach (PrintJob job in jobs)
            {
                PrinterLog log = PrintLogsManager.Create("mealReceiptPrint", pName, netPrint, width_p, dataStr, job.ModelStr);
                job.JobId = log.jobId;
                PrintDriver.Print(job);
            }
        }

        // 打开收银端
        public void openClusterApp()
        {
            //重餐模式，打开终端
            try
            {
                // Starts the meal service executable beside the program with a fixed argument
                // string in a normal window; the catch rethrows, so a launch failure reaches the
                // caller unchanged.
                string rootPath = Path.Combine(AppDomain.CurrentDomain.BaseDirectory, "CashRegisterAppMealService.exe");
                Process.Start(new ProcessStartInfo
                {
                    FileName = rootPath,
                    Arguments = "fuioupay 0",
                    WindowStyle = ProcessWindowStyle.Normal // 正常显示
                });
            }
            catch (Exception)
            {
                throw;
            }
        }

        #endregion

        #region 语言包
        /// <summary>
        /// Goods ids arrive from JavaScript as double and are truncated to long before lookup; the
        /// other language getters below do the same with their ids.
        /// </summary>
        public string getLangName(string lang, double goodsId)
        {
            return GoodsDataCache.GetGoodsLangName(lang, (long)goodsId);
        }

        public string getLangStockUnit(string lang, double goodsId)
        {
            return GoodsDataCache.GetGoodsStockUnitLangName(lang, (long)goodsId);
        }

        public string getLangSpecName(string lang, double specTempId)
        {
            return GoodsDataCache.GetSpecLangName(lang, (long)specTempId);
        }

        public string getLangDetailName(string lang, double detailTempId)
        {
            return GoodsDataCache.GetDetailLangName(lang, (long)detailTempId);
        }
        #endregion

        #region 商品相关


        /// <summary>
        /// Runs the goods update on the thread pool and answers the callback with the serialized
        /// GoodsUpdateRes; "000000" is the success code tested throughout.
        /// </summary>
        public void updateGoodsAction(IJavascriptCallback callback, bool updateAll, bool goodsStatus = false)
        {
            Task.Run(async () =>
            {
                using (callback)
                {
                    GoodsUpdateRes res = new GoodsUpdateRes();
                    DateTime ds = DateTime.Now;
                    // With goodsStatus requested and status updates supported, only the status
                    // sync runs and its result is returned, skipping the full goods update.
                    if (goodsStatus && GoodsDataManager.GoodsUpdateVer)
                    {
                        res = await GoodsDataManager.UpdateGoodsStatusAction();
                        await callback.ExecuteAsync(JsonConvert.SerializeObject(res));
                        return;
                    }

                    res = await GoodsDataManager.UpdateGoodsAction(updateAll);
                    // A full update replaces goodsList with an empty list in the returned result.
                    if (updateAll)
                    {
                        res.goodsList = new List<long>();
                    }
                    // 商品状态信息同步
                    if (res.resultCode == "000000" && GoodsDataManager.GoodsUpdateVer && !res.updateAll)
                    {
                        // Status sync follows a successful update only when the result does not
                        // itself report a full update.
                        await GoodsDataManager.UpdateGoodsStatusAction();
                    }
                    // Language data is refreshed only after a successful full update; with bool
                    // operands the single & gives the same result as &&.
                    if (res.resultCode == "000000" & updateAll)
                    {
                        await GoodsDataManager.UpdateGoodsLangInfoAction();
                    }
                    // The log records success or the failure message together with the elapsed
                    // seconds measured from ds.
                    Log.Write(LogType.I, "更新商品", $"{(res.resultCode == "000000" ? "成功" : "失败," + res.resultMsg)}，共耗时[{(DateTime.Now.Subtract(ds).TotalSeconds)}]秒");
                    await callback.ExecuteAsync(JsonConvert.SerializeObject(res));
                }
            });
        }

        /// <summary>
        /// Fire-and-forget full update with no callback; language data is refreshed whatever the
        /// result code, and only the status sync depends on the result.
        /// </summary>
        public void updateGoodsActionEx()
        {
            Task.Run(async () =>
            {
                DateTime ds = DateTime.Now;
                GoodsUpdateRes res = await GoodsDataManager.UpdateGoodsAction(true);
                if (GoodsDataManager.GoodsUpdateVer && !res.updateAll)
                {
                    await GoodsDataManager.UpdateGoodsStatusAction();
                }
                await GoodsDataManager.UpdateGoodsLangInfoAction();
                Log.Write(LogType.I, "更新商品", $"{(res.resultCode == "000000" ? "成功" : "失败," + res.resultMsg)}，共耗时[{(DateTime.Now.Subtract(ds).TotalSeconds)}]秒");
            });
        }

        public int goodsDataCacheCount()
        {
            return GoodsDataCache.GetAllGoodsCount();
        }

        public void goodsDataCacheClear()
        {
            GoodsDataCache.Clear();
        }

        public void goodsImageCacheClear()
        {
            GoodsDataCache.ImageClear();
        }

        /// <summary>
        /// Sorts the goods cache by the cached goodsSortType and stores whether temporary goods
        /// exist as "1" or "0" under hasTempGoods.
        /// </summary>
        public void goodsDataCacheSort()
        {
            bool hasTempGoods = GoodsDataCache.Sort(getItem("goodsSortType"));
            setItem("hasTempGoods", hasTempGoods ? "1" : "0");
        }

        public void goodsDataCacheLoadFilter()
        {
            GoodsDataCache.LoadFilter();
        }

        public void goodsDataCacheSet(double goodsId, int goodsSn, string typeId, string barCode, string goodsName, string _FirstLetter, string _Pinyin, bool isPkgGoods, bool isFormulaGoods, int goodsType, string isFirstOrder, string info)
        {
            GoodsDataCache.Set(info, null);
        }

        /// <summary>
        /// Any exception from the cache is logged and an empty list returned, so the page never
        /// receives an error from this call.
        /// </summary>
        public List<GoodsCountItem> setGoodsCount(List<GoodsCountItem> goodsCountItems)
        {
            try
            {
                return GoodsDataCache.SetGoodsCount(goodsCountItems);
            }
            catch (Exception e)
            {
                Log.Write(LogType.E, "设置商品数量异常", e.ToString());
                return new List<GoodsCountItem>();
            }
        }

        public string[] goodsDataCache_GetById(double goodsId)
        {
            return GoodsDataCache.GetById((long)goodsId);
        }
        #region 根据商品id获取分类
        public string[] goodsDataCache_GetTypeIdsByGoodsId(double goodsId)
        {
            return GoodsDataCache.GetTypeIdsByGoodsId((long)goodsId);

        }
        #endregion
        #region 根据商品id获取分类
        public string[] goodsDataCache_GetTypeIdsByGoodsIds(string goodsIds)
        {
            // goodsIds is a JSON array of numbers, deserialized to long[] before the lookup.
            return GoodsDataCache.GetTypeIdsByGoodsIds(JsonConvert.DeserializeObject<long[]>(goodsIds));
        }
        #endregion

        /// <summary>
        /// Removes the goods from the cache and then logs the id; the log does not say whether the
        /// id was present.
        /// </summary>
        public void goodsDataCache_RemoveById(double goodsId)
        {
            GoodsDataCache.RemoveById((long)goodsId);
            Log.Write(LogType.I, "商品下架", $"商品ID=[{goodsId}]");
        }

        public string[] goodsDataCache_GetByNameOrBarCode(string goodsNameOrCode)
        {
            return GoodsDataCache.GetByNameOrBarCode(goodsNameOrCode);
        }

        public string[] getCollisionGoods()
        {
            return GoodsDataCache.GetCollisionGoods();
        }

        #region 获取指定分类下所有商品
        public string[] goodsDataCache_GetByType(string typeId, int goodsCount, int curPage, bool hidePkgGoods, bool hideFormulaGoods, string ids, bool filter, bool filterType2, bool onlyFormula01, bool isFirstOrder, string moreParams)
        {
            return GoodsDataCache.GetGoodsByType(typeId, goodsCount, curPage, hidePkgGoods, hideFormulaGoods, ids, filter, filterType2, onlyFormula01, isFirstOrder, moreParams);
        }
        #endregion

        #region 通过条形码获取商品
        public string[] goodsDataCache_GetByCode(string barCode, string moreParams)
        {
            return GoodsDataCache.GetGoodsByCode(barCode, moreParams);
        }
        #endregion

        public string[] goodsDataCache_GetBarWeigherGoods()
        {
            return GoodsDataCache.GetBarWeigherGoods();
        }

        public string[] getFormulaGoods()
        {
            return GoodsDataCache.GetFormulaGoods();
        }

        #region 关键词搜索    
        public string[] goodsDataCache_GetByQuery(string typeId, string queryStr, bool hidePkgGoods, bool hideFormulaGoods, bool filter, bool filterType2, bool onlyFormula01, string moreParams)
        {
            return GoodsDataCache.GetGoodsByQuery(typeId, queryStr, hidePkgGoods, hideFormulaGoods, filter, filterType2, onlyFormula01, moreParams);
        }
        #endregion

        #region 关键词搜索分页    
        public string[] goodsDataCache_GetByQueryByPage(string typeId, string queryStr, bool hidePkgGoods, bool hideFormulaGoods, int curPage, int goodsCount, bool filter, bool filterType2, string ids)
        {
            return GoodsDataCache.GetGoodsByQueryByPage(typeId, queryStr, hidePkgGoods, hideFormulaGoods, curPage, goodsCount, filter, filterType2, ids);
        }
        #endregion

        #region 获取无条码商品
        public string[] goodsDataCache_GetNoBarCodeGoods()
        {
            return GoodsDataCache.GetNoBarCodeGoods();
        }
        #endregion

        public string[] goodsDataCache_GetAllWeigherUnits()
        {
            return GoodsDataCache.GetAllWeigherUnits();
        }

        #region 获取最后页总记录数
        public int goodsDataCache_GetLastPageCount()
        {
            return GoodsDataCache.GetLastPageCount();
        }
        #endregion

        #region 获取总记录数
        public int goodsDataCache_GetAllGoodsLength()
        {
            return GoodsDataCache.GetLastAllGoodsLength();
        }
        #endregion

        #region 根据商品id获取商品名称
        public string getGoodsName(string goodsId)
        {
            // long.Parse throws on a non-numeric id, and the null-conditional returns null when no
            // goods has that id.
            return GoodsDataCache.GetGoodsById(long.Parse(goodsId))?.goodsName;
        }
        #endregion

        #region 获取最后关键词搜索总记录数
        public int goodsDataCache_GetLastQueryLength()
        {
            return GoodsDataCache.GetLastQueryLength();
        }
        #endregion

        #region 获取服务商品
        public string[] getServicesGoods(string goodsName)
        {
            return GoodsDataCache.GetServicesGoods(goodsName);
        }
        #endregion

        #region 设置商品显示
        public void goodsDataCache_SetGoodsShowFlag(double goodsId, bool show)
        {
            GoodsDataCache.SetGoodsShowFlag((long)goodsId, show);
        }
        #endregion

        #region 根据商品ID查询是否 过滤
        public bool goodsDataCache_CheckFilter(double goodsId)
        {
            return GoodsDataCache.CheckFilter((long)goodsId);
        }
        #endregion

        #region 获取有会员积分的商品
        public string goodsDataCache_GetByHasMemberPoints()
        {
            return GoodsDataCache.GetByHasMemberPoints();
        }
        #endregion

        #region 生成新条码
        public string getNewBarCode()
        {
            return GoodsDataCache.GetNewBarCode();
        }
        #endregion

        #region 获取有商品的分类列表
        public string getNotEmptyTypes(string filterIds)
        {
            return GoodsDataCache.GetNotEmptyTypes(filterIds);
        }
        #endregion

        #region 商品分类促销类型设置
        public void setGoodsPromotionTypes(string pTypesAndGoods)
        {
            GoodsDataCache.SetGoodsPromotionTypes(pTypesAndGoods);
        }
        #endregion

        #region 按供应商筛选商品
        public string getGoodsIdsBySuppliers(string suppliers)
        {
            return GoodsDataCache.GetGoodsIdsBySuppliers(suppliers);
        }
        #endregion

        #region 获取计重商品
        public string[] goodsDataCache_GetWeigherGoods()
        {
            return GoodsDataCache.GetWeigherGoods();
        }
        #endregion

        #region 根据商品名称关键词获取最符合的商品Id
        public List<CamAddGoodsItem> getGoodsIdListByGoodsName(List<CamAddGoodsItem> goodsNames)
        {
            return GoodsDataCache.GetGoodsIdListByGoodsName(goodsNames);
        }
        #endregion

        #region 获取下架商品
        public string[] goodsDataCache_GetSellOutGoods()
        {
            return GoodsDataCache.GetSellOutGoods();
        }
        public string[] goodsDataCache_GetSellOutGoodsEx()
        {
            return GoodsDataCache.GetSellOutGoodsEx();
        }
        #endregion


        public void setpWeigher(double goodsId, string pWeigher)
        {
            // The id is turned into its text form as the key, so 123.0 from JavaScript is stored
            // as "123".
            GoodspWeigher.setItem(goodsId.ToString(), pWeigher);
        }

        public string getpWeigher(double goodsId)
        {
            return GoodspWeigher.getItem(goodsId.ToString());
        }
        #endregion

        #region 初始化文件监控服务
        public string initNotice()
        {
            return FileWatchService.InitData();
        }
        #endregion

        #region 获取最大的商品流水号
        public int getMaxGoodsSn()
        {
            return GoodsDataCache.GetMaxGoodsSn();
        }
        #endregion

        #region 根据指定的商品id集合获取对应的所有商品分类
        public string getGoodsTypeIdsByGoodsIds(string goodsIds)
        {
            return GoodsDataCache.GetGoodsTypeIdsByGoodsIds(goodsIds, false);
        }
        #endregion

        #region 根据指定的商品id集合获取对应的所有商品分类(包含一级分类和二级分类)
        public string getGoodsTypeIdsByGoodsIdsEx(string goodsIds)
        {
            return GoodsDataCache.GetGoodsTypeIdsByGoodsIds(goodsIds, true);
        }
        #endregion

        /// <summary>
        /// Async variant of webRequest with the same create-order and merchant-sync hooks, but
        /// without the logout hook or the SaaS-config shortcut; the callback is disposed after the
        /// response is sent.
        /// </summary>
        public void requestAsync(string url, string jsonStr, int timeout, IJavascriptCallback javascriptCallback)
        {
            Task.Run(async () =>
            {
                using (javascriptCallback)
                {
                    if (url.EndsWith("createOrder.action"))
                        Config.UpdateCreateOrderTime();
                    if (url.EndsWith("cashierSyncMerInfo.action"))
                        GoodsDataCache.ImgLoadExec();

                    Request netRequest = new Request();
                    string webRes = netRequest.Post(Config.GetUrl(url) + url, jsonStr, timeout, "");

                    if (url.EndsWith("cashierSyncMerInfo.action"))
                    {
                        checkShopAppStart(webRes);
                    }

                    await javascriptCallback.ExecuteAsync(webRes);
                }
            });
        }

        /// <summary>
        /// Async variant of webRequestScte that, unlike the synchronous one, also records the
        /// create-order time.
        /// </summary>
        public void requestScteAsync(string url, string jsonStr, int timeout, IJavascriptCallback javascriptCallback)
        {
            Task.Run(async () =>
            {
                using (javascriptCallback)
                {
                    if (url.EndsWith("createOrder.action"))
                        Config.UpdateCreateOrderTime();

                    Request netRequest = new Request();
                    string webRes = netRequest.Post(Config.ScteUrl + url, jsonStr, timeout, "");

                    await javascriptCallback.ExecuteAsync(webRes);
                }
            });
        }

        /// <summary>
        /// The update is queued through RequestListManager rather than sent in this call.
        /// </summary>
        public void updateShopTableInfo(long tableId, string termId, string tableNm, string deskStatus, string assistantStatus, string lightStatus)
        {
            RequestListManager.AddUpdteShopTableInfoRequest(tableId, termId, tableNm, deskStatus,assistantStatus,lightStatus);
        }
        public void updateMechanicInfo(string mechanicId, string assistantStatus, long versionNo)
        {
            long id;
            // A non-numeric mechanic id becomes 0 through TryParse instead of failing.
            long.TryParse(mechanicId, out id);
            RequestListManager.AddUpdateMechanicInfoRequest(id, assistantStatus, versionNo);
        }

        #region 敏感操作记录
        // 记录敏感操作并叠加显示到监控摄像头画面
        public void logSensitiveOperation(string data)
        {
            // Runs in the background: the operation is first stored in the sensitive-operation log
            // with the current time, then shown on the camera overlay when it is initialised;
            // every exception is swallowed.
            Task.Run(() =>
            {
                try
                {
                    OsdInput input = JsonConvert.DeserializeObject<OsdInput>(data);
                    string operateTime = DateTime.Now.ToString("yyyy-MM-dd HH:mm:ss");
                    // The record is written before the remark is merged into operationType below,
                    // so the database keeps type and remark separate.
                    SqliteAccessSensitiveLog.Insert(input.cashierName, operateTime, input.operationType, input.amount, input.remark);
                    if (CameraOSD.IsInitialized)
                    {
                        // For display the remark is appended in parentheses, so type "Refund" with
                        // remark "wrong item" shows as "Refund(wrong item)".
                        if (!string.IsNullOrEmpty(input.remark))
                        {
                            input.operationType = input.operationType + "(" + input.remark + ")";
                        }
                        CallCameraOSDWithTimeout(input.cashierName, input.operationType, input.amount, 3000);
                    }
                }
                catch { }
            });
        }

        private void CallCameraOSDWithTimeout(string cashierName, string operationType, string amount, int timeoutMs = 3000)
        {
            try
            {
                // The token only cancels the overlay task if it has not started within timeoutMs;
                // once SetText runs, the token does not interrupt it.
                CancellationTokenSource cts = new CancellationTokenSource(timeoutMs);
                Task.Run(() =>
                {
                    List<string> lines = new List<string>();
                    lines.Add(DateTime.Now.ToString("MM-dd HH:mm:ss"));
                    // 超长操作内容按每行38个字符拆分
                    if (operationType != null && operationType.Length > 38)
                    {
                        // Long text is cut into 38-character lines; a 90-character operation
                        // becomes lines of 38, 38 and 14 characters, after a first line holding
                        // the month-day time.
                        for (int i = 0; i < operationType.Length; i += 38)
                        {
                            lines.Add(operationType.Substring(i, Math.Min(38, operationType.Length - i)));
                        }
                    }
                    else
                    {
                        lines.Add(operationType);
                    }
                    // An amount line is added only when an amount is given.
                    if (!string.IsNullOrEmpty(amount))
                    {
                        lines.Add(RenriTecConfig.zh("金额:") + amount);
                    }
                    CameraOSD.SetText(lines);
                }, cts.Token);
            }
            catch { }
        }

        /// <summary>
        /// Initialisation runs on the thread pool so a slow camera does not block the page, and a
        /// failure is only logged.
        /// </summary>
        public void cameraOSDInit(string vendor, string ip, int startX, int startY)
        {
            Task.Run(() =>
            {
                try
                {
                    CameraOSD.Init(vendor, ip, startX, startY);
                }
                catch (Exception e)
                {
                    Log.Write(LogType.E, "cameraOSDInit", e.Message);
                }
            });
        }

        public void osdSetSetting(int startX, int startY)
        {
            CameraOSD.SetSetting(startX, startY);
        }
        #endregion

        #region 离线订单{createOrder、orderJob}下推、查询、上送
        // 下推离线订单
        public void offLineOrderPush(string thirdOrderNo, string orderInfo, string mealFlag)
        {
            // Orders are cached locally for non-meal orders (flag "0") or on the main meal
            // machine; other meal terminals first ask the main machine to take the order.
            if (mealFlag == "0" || (mealFlag == "1" && mealMainCheck()))
            {
                Config.UpdateCreateOrderTime();
                OrderCacheData.OrderPush(thirdOrderNo, orderInfo, mealFlag);
            }
            else
            {
                // The order number and order info are joined with a comma into one parameter
                // string for the "offLineOrder" action.
                string jsonReq = mealAction("offLineOrder", thirdOrderNo + "," + orderInfo, null);
                RspBase res = JsonConvert.DeserializeObject<RspBase>(jsonReq);
                // Any reply code other than "0000" makes this terminal cache the order itself, so
                // the order is kept locally whenever the main machine does not confirm.
                if (res.resultCode != "0000")
                {
                    Config.UpdateCreateOrderTime();
                    OrderCacheData.OrderPush(thirdOrderNo, orderInfo, mealFlag);
                }
            }

        }

        // 查询离线订单
        public string[] offLineOrderQuery(string thirdOrderNo)
        {
            return OrderCacheData.OrderQuery(thirdOrderNo);
        }

        // 离线订单-收银任务执行
        public bool offLineOrderSyncExec(string thirdOrderNo)
        {
            // An order with no cached data counts as already synced and returns true.
            string createOrderCacheOrder = OrderCacheData.getItem(thirdOrderNo);
            if (string.IsNullOrEmpty(createOrderCacheOrder))
            {
                return true;
            }

            return OrderCacheData.OrderJobExec(thirdOrderNo, createOrderCacheOrder);
        }

        #endregion


        #region for mqtt
        /// <summary>
        /// Merges every file in html\exec\lang into one JSON object keyed by file name without its
        /// last extension, so en.json contributes "en": followed by its content; a missing folder
        /// returns "" and an empty folder returns "{}".
        /// </summary>
        public string getLangJson()
        {
            string dir = AppDomain.CurrentDomain.BaseDirectory + @"\html\exec\lang\";
            if (!Directory.Exists(dir))
            {
                return "";
            }

            string str = "";
            DirectoryInfo root = new DirectoryInfo(dir);
            foreach (FileSystemInfo f in root.GetFileSystemInfos())
            {
                if (!(f is DirectoryInfo))//判断是否文件夹
                {
                    string jsonStr = File.ReadAllText(f.FullName);
                    // File contents are inserted as they are, so each language file must itself be
                    // valid JSON for the merged object to parse.
                    string key = f.Name.Substring(0, f.Name.LastIndexOf(@"."));
                    str += "\"" + key + "\":" + jsonStr + ",";
                }
            }
            // The trailing comma left by the loop is removed before the braces are added.
            if (!string.IsNullOrEmpty(str))
            {
                str = str.Substring(0, str.Length - 1);
            }
            return "{" + str + "}";
        }

        public void tabletShow(bool show, int l, int t, int w, int h)
        {
            OnTabletShow?.Invoke(show, l, t, w, h);
        }

        public string getTodayOrderList()
        {
            // Any failure is logged and reported as an empty JSON array instead of an exception.
            try
            {
                return JsonConvert.SerializeObject(MealCacheData.GetTodayOrderList());
            }
            catch (Exception e)
            {
                Log.Write(LogType.E, "getTodayOrderList", e.Message);
                return "[]";
            }
        }
        public string[] readPrintJobs(string ip)
        {
            return PrinterCacheData.ReadPrinterJobByIp(ip);
        }

        public void clearPrinterJobByIp(string ip)
        {
            PrinterCacheData.ClearPrinterJobByIp(ip);
            // The jobs are cleared synchronously; the success log is written by a pool thread
            // after a 5-second pause, with the IP passed as the thread state.
            ThreadPool.QueueUserWorkItem(obj =>
            {
                Thread.Sleep(5000);
                Log.Write(LogType.A, "SUCCESS", $"【{obj.ToString()}】已清除打印任务!");
            }, ip);
        }
        public string[] readPrintLogs(string dateStr)
        {
            //dateStr: yyyy-MM-dd
            if (string.IsNullOrEmpty(dateStr)|| dateStr.Length<10)
            {
                return new string[]{};
            }
            // The folder is built from characters 2 to 6 of a yyyy-MM-dd date with dashes removed,
            // that is yyMM, and the file is Print_<date>.log inside it; a date shorter than 10
            // characters or a missing file gives an empty array.
            string fileName = AppDomain.CurrentDomain.BaseDirectory + "\\logs\\" + dateStr.Substring(2, 5).Replace("-", "") + "\\" + "Print_" + dateStr + ".log";
            if (!File.Exists(fileName))
            {
                return new string[] { };
            }
            return File.ReadAllLines(fileName);
        }

        // 叫号监听服务
        public void initCallMealService(int productTimePerOrder, string paramsStr)
        {
            CallMealCodeService.Initialize(productTimePerOrder, paramsStr);
        }
        public void setCallMealMessage(string message)
        {
            CallMealCodeService.CallMealMessage(message);
        }
        public void sendVoicecall(string message)
        {
            CallMealCodeService.SendVoicecall(message);
        }
        #endregion

        #region 微信刷脸接口
        public bool wxFaceCheck()
        {
            return false;
        }

        public string wxFace(int totalFee)
        {
            return WxpayFace.GetFaceCode(totalFee);
        }

        public void wxPaySuccess()
        {
            WxpayFace.PaySuccess();
        }
        #endregion


        #region 设备刷脸设备
        public void devFaceAsync(string vendor, string portName, string orderNo, int payAmt, IJavascriptCallback javascriptCallback)
        {
            // The payment call blocks inside the pool thread and its response string goes to the
            // callback, which is disposed afterwards.
            Task.Run(async () =>
            {
                using (javascriptCallback)
                {
                    string responseMsg = FacePay.StartPay(vendor, portName, orderNo, payAmt);
                    await javascriptCallback.ExecuteAsync(responseMsg);
                }
            });
        }

        public void devFaceCancel()
        {
            FacePay.CancelPay();
        }
        #endregion

        #region 称重服务
        public void initWeigherService(IJavascriptCallback javascriptCallback)
        {
            // Once the service reports Inited, later calls return without registering another
            // handler or callback.
            if (WeigherService.Inited) return;
            // The handler is attached before Initialize so PLU messages arriving during start-up
            // already reach the page; the callback stays referenced by this handler.
            WeigherService.OnRecivePlu += (string pluInfo) =>
            {
                javascriptCallback.ExecuteAsync(pluInfo);
            };
            WeigherService.Initialize();
        }
        #endregion

        #region 获取指定链接重定向到的链接

        /// <summary>
        /// Returns where a URL redirects to, without following the redirect, by reading the
        /// Location header of the first response.
        /// </summary>
        public string getTheRedirectUrl(string originalAddress)
        {
            HttpWebRequest webRequest = null;
            HttpWebResponse webResponse = null;
            string requestUrl = string.Empty;
            try
            {
                webRequest = (HttpWebRequest)WebRequest.Create(new Uri(originalAddress));
                webRequest.Timeout = 3000;
                // With automatic redirects off, a 3xx reply is returned as a normal response
                // instead of being followed; a reply with no Location header gives null.
                webRequest.AllowAutoRedirect = false;
                webResponse = (HttpWebResponse)webRequest.GetResponse();
                requestUrl = webResponse.Headers["Location"];
            }
            catch (Exception ex)
            {
                // On any error the exception message is returned in place of a URL, so callers
                // must tell the two apart by content.
                requestUrl = ex.Message;
            }
            finally
            {
                if (webResponse != null)
                {
                    webResponse.Close();
                }
                if (webRequest != null)
                {
                    webRequest.Abort();
                }
            }

            return requestUrl;
        }

        #endregion 获取指定链接重定向到的链接

        #region 调用系统浏览器方法

        public void openBrowser(string url)
        {
            if (string.IsNullOrWhiteSpace(url))
            {
                return;
            }
            string u = url.Trim();
            if (!u.StartsWith("http://", StringComparison.OrdinalIgnoreCase) &&
                !u.StartsWith("https://", StringComparison.OrdinalIgnoreCase))
            {
                Log.Write(LogType.E, "openBrowser", "已拦截非 http(s) 链接：" + u);
                return;
            }
            // Windows 7 opens the URL through BrowserHelper with the Chrome browser type; other
            // systems use shell execute with the default browser.
            if (ComputerHelper.IsWindows7())
            {
                BrowserHelper.OpenBrowserUrl(u, BrowserType.Chrome, BrowserKernelType.Default);
            }
            else
            {
                Process.Start(new ProcessStartInfo(u) { UseShellExecute = true });
            }
        }

        #endregion 调用系统浏览器方法
        #region VERSION
        public string getLastVersion()
        {
            return Config.getLastVersion();
        }

        /// <summary>
        /// Starts the updater for a version reply and then exits this application; the reply must
        /// have resultCode "000000" and non-empty data, otherwise nothing happens.
        /// </summary>
        public void doUpdate(string verInfo)
        {
            TransDataResult response = JsonConvert.DeserializeObject<TransDataResult>(verInfo);
            if (!response.resultCode.Equals("000000") || response.data == null || string.IsNullOrEmpty(response.data.ToString()))
            {
                return;
            }
            TargetVersionData target = JsonConvert.DeserializeObject<TargetVersionData>(response.data.ToString());
            // Carriage returns are dropped and each newline becomes CRLF, so "a\r\nb\nc" becomes
            // "a\r\nb\r\nc" before being passed as the updater's argument.
            string str = target.remark.Replace("\r", "").Replace("\n", "\r\n");
            Config.setUpdateVersion(target);
            // The target version is saved before the updater starts, and the exit event is raised
            // only after Process.Start has returned.
            Process.Start(AppDomain.CurrentDomain.BaseDirectory + @"\CashRegisterAppUpdate.exe", str);
            exit(false);
        }

        public string getHisVersion()
        {
            return Config.getHisVersion();
        }
        #endregion

        #region 智能称重功能包

        public string getSdkPackages(string deviceType)
        {
             return Config.getSdkPackages(deviceType);
        }

        /// <summary>
        /// Async variant of getSdkPackages; errors become a JSON reply with resultCode "FFFFFF" and
        /// callback failures are ignored.
        /// </summary>
        public void getSdkPackagesAsync(string deviceType, IJavascriptCallback callback)
        {
            Task.Run(async () =>
            {
                using (callback)
                {
                    string responseMsg = "";
                    try
                    {
                        responseMsg = Config.getSdkPackages(deviceType);
                    }
                    catch (Exception except)
                    {
                        // Double quotes in the error text are replaced with single quotes so the
                        // hand-built JSON string stays valid.
                        responseMsg = "{\"resultCode\":\"FFFFFF\",\"resultMsg\":\"" + except.Message.Replace("\"", "'") + "\"}";
                    }
                    try
                    {
                        await callback.ExecuteAsync(responseMsg);
                    }
                    catch { }

                }
            });
        }

        public string getSdkPackageState(string data, bool msg = false)
        {
            return ThirdPackageMng.GetPackageState(data, msg);
        }

        public void downLoadSdkPackage(string data)
        {
            ThirdPackageMng.DownLoadPackage(data);
        }

        public string activateDevice(string data)
        {
            return ThirdPackageMng.ActivateDevice(data);
        }

        public void initSdk(string data)
        {
            ThirdPackageMng.InitSdk(data);
        }

        public string aiMatching(string data, int globalWeight)
        {
          return  ThirdPackageMng.AiMatching(data, globalWeight);
        }

        public void aiMark(string data, string aiMarkParams)
        {
            ThirdPackageMng.AiMark(data, aiMarkParams);
           
        }

        public void foodAiMark(string goodsId, int index, string sessionId)
        {
            FoodAiHelper.WmNewItemReg(goodsId,index,sessionId);
        }
        public void setNoRecommend(string goodsId)
        {
            FoodAiHelper.SetNoRecommend(goodsId);
        }

        // 返回0, 失败；返回1, 重新识别；返回>1;  因摄像机故障或者网络异常，食物AI没有未识别出来的商品，需要计价员修改的原始数量
        public void missGoodsMark(int index, string sessionId)
        {
            int missCount = FoodAiHelper.MissGoodsMark(index, sessionId);
            // The count returned by FoodAiHelper.MissGoodsMark is passed unchanged to
            // OnMissAiGoods subscribers.
            OnMissAiGoods(missCount);
        }
        public delegate void MissAiGoodsHandler(int id);
        public event MissAiGoodsHandler OnMissAiGoods;

        public void aiPluSync(string data)
        {
            ThirdPackageMng.AiPluSync(data);
        }
        public string aiCameraSet(string data)
        {
            SdkInfo sdkInfo = JsonConvert.DeserializeObject<SdkInfo>(data);

            // A payload that does not deserialize returns a localised parameter-error message
            // instead of a result from the package manager.
            if (sdkInfo == null)
            {
                return RenriTecConfig.zh("功能包参数错误");
            }

            // For the one producer and device type pair checked here the food-AI camera settings
            // view is raised and "" returned; every other device goes to
            // ThirdPackageMng.AiCameraSet.
            if(sdkInfo.deviceProducer == "63" && sdkInfo.deviceType == "60")
            {
                //食物AI一体机的直接调用食物AI
                OnFoodAiSetCameraShow();
                return "";
            }
            return  ThirdPackageMng.AiCameraSet(data);
        }

        public string getAiFile()
        {
            // The broadcast responder is started before the broadcast is sent, and the serialized
            // broadcast result is returned.
            BroadcastResponder.Instance.Start();
            return JsonConvert.SerializeObject(new BroadcastHelper().SendBroadcasMsg(BroadcasType.aiFile, ""));
        }

        public string syncAiFile(string ip)
        {
            
            return ThirdPackageMng.SyncAiFile(ip);

        }


        #endregion

        #region 食物AI播放界面
        // 播放食物ai界面
        public static bool isFoodAiShowing = false;

        public void showFoodAi(bool show, int left, int top, int width, int height)
        {
            try
            {
                // The static flag is updated before the event is raised, so getFoodAiShowState
                // already reports the new state while handlers run.
                isFoodAiShowing = show;
                OnFoodAiShow?.Invoke(isFoodAiShowing, left, top, width, height);
            }
            catch (Exception e)
            {
                Log.Write(LogType.E, "showFoodAi", e.Message + e.StackTrace);
            }
        }
        public bool getFoodAiShowState()
        {
            return isFoodAiShowing;
        }
        public void setFoodAiShowState(bool state)
        {
            isFoodAiShowing = state;
        }
        
        public void setAiSearchSpeed(string val)
         {
            // Writes the delay under section default, key delay, of the food-AI SDK's config.ini
            // below the program folder.
            string config_ini_path = Path.Combine(AppDomain.CurrentDomain.BaseDirectory, "sdk", "AI", "YuanMangFood", "config.ini");
            IniHelper sdk_config_ini = new IniHelper(config_ini_path);
            sdk_config_ini.WriteIniFile("default", "delay", val);

        }

        public string getAiSearchSpeed()
        {
            string config_ini_path = Path.Combine(AppDomain.CurrentDomain.BaseDirectory, "sdk", "AI", "YuanMangFood", "config.ini");
            IniHelper sdk_config_ini = new IniHelper(config_ini_path);
            string searchDelay = sdk_config_ini.ReadIniFile("default", "delay");
            // An empty or missing delay returns "300" as the default.
            if(!string.IsNullOrEmpty(searchDelay))
                return searchDelay;

            return "300";
        }

        /// <summary>
        /// 刷新门店应用编号并初始化KDS
        /// </summary>
        /// <param name="res">同步商户信息的返回报文，若为空则从缓存中获取</param>
        public void checkShopAppStart(string res)
        {
            // Refreshes the shop application serial in the KDS client and initialises it, taking
            // the serial from the sync response when given or from the cached login otherwise.
            try
            {
                string shopAppSn = "";
                if (string.IsNullOrEmpty(res))
                {
                    // With neither a response nor a cached login, the KDS client is initialised
                    // without refreshing the serial.
                    string cacheJson = getItem("cache_login");
                    if (string.IsNullOrEmpty(cacheJson))
                    {
                        KdsActionClient.Init();
                        return;
                    }
                    JObject cache = JObject.Parse(cacheJson);
                    shopAppSn = cache["shopAppSn"].ToString();
                }
                else
                {
                    JObject jobject = JObject.Parse(res);
                    // The serial is read from data.shopAppSn of the response, for example
                    // {"data":{"shopAppSn":"X"}}; a missing field or invalid JSON ends in the
                    // catch and is logged.
                    shopAppSn = jobject.Value<JToken>("data")["shopAppSn"].ToString();
                }

                // 以data中返回的shopAppSn为准
                KdsActionClient.RefreshShopAppSn(shopAppSn);
                KdsActionClient.Init();
            }
            catch (Exception e)
            {
                Log.Write(LogType.E, "校验主机", e.Message);
            }
        }
        #endregion

        #region 厨显数据推送
        // 厨显数据推送
        public void kdsForData(string data)
        {
            // Data is cached first and then the KDS client is told to process it, so Exec sees the
            // new entry.
            KdsCacheData.PushData(data);
            KdsActionClient.Exec();
        }
        
        /// <summary>
        /// 本地没网，停止订单不同步到其他机器
        /// </summary>
        /// <param name="data"></param>
        public void kdsForLocalData(string data)
        {
            // Same push-then-exec order as kdsForData, using the local-only store.
            KdsCacheData.PushLocalData(data);
            KdsActionClient.Exec();
        }



        /// <summary>
        /// 清除打印次数本地缓存
        /// </summary>
        /// <param name="appsn">收银机标识</param>
        public void clearPrintCountCache(string appsn)
        {
            KdsCacheData.ClearPrintCountCache(appsn);
        }
        #endregion

        #region 系统默认浏览器打开链接
        // 特殊情况，允许动态打开指定链接
        public void openByWebBrowser(string url)
        {
            // The scheme check works on the trimmed text, but the untrimmed url is what is handed
            // to the shell below.
            if (string.IsNullOrWhiteSpace(url) ||
                (!url.Trim().StartsWith("http://", StringComparison.OrdinalIgnoreCase) &&
                 !url.Trim().StartsWith("https://", StringComparison.OrdinalIgnoreCase)))
            {
                Log.Write(LogType.E, "openByWebBrowser", "已拦截非 http(s) 链接：" + url);
                return;
            }
            Process.Start(new ProcessStartInfo { FileName = url, UseShellExecute = true });
        }
        #endregion

        #region 多语言收集
        public void zhNone(string v)
        {
            CashRegisterApp.Common.AppConfig.RenriTecConfig.zhNone(v);
        }

        public string zhJson()
        {
            return CashRegisterApp.Common.AppConfig.RenriTecConfig.zhJson();
        }

        public void zhSave()
        {
            CashRegisterApp.Common.AppConfig.RenriTecConfig.zhSave();
        }
        #endregion


        #region 货币
        public string getRmbString()
        {
            // Once the flag "getRmbString" is "1", the stored currency sign is returned without
            // reading the login cache again.
            if(CommCacheData.getItem("getRmbString")== "1")
            {
                return CashRegisterApp.Common.AppConfig.RenriTecConfig.getRmbString("");
            }
            string s = "";
            // The sign comes from the cached login's currency; when present it is stored and the
            // flag set, otherwise "" is passed to RenriTecConfig.getRmbString.
            string cacheJson = CommCacheData.getItem("cache_login");
            if (!string.IsNullOrEmpty(cacheJson))
            {
                CacheLoginInfo login = JsonConvert.DeserializeObject<CacheLoginInfo>(cacheJson);
                if (login.currency != null)
                {
                    s = login.currency.currencySign;
                    CommCacheData.setItem("getRmbString", "1");
                    CashRegisterApp.Common.AppConfig.RenriTecConfig.setRmbString(s);
                }
            }
            return CashRegisterApp.Common.AppConfig.RenriTecConfig.getRmbString(s);
        }

        public void setRmbString(string rmbStr)
        {
            CashRegisterApp.Common.AppConfig.RenriTecConfig.setRmbString(rmbStr);
        }

        /// <summary>
        /// 获取系统货币格式设置
        /// </summary>
        /// <returns>货币格式的JSON字符串</returns>
        public string getSysNumberFormat()
        {
            // Reports the current culture's currency separators, digits and group sizes as JSON.
            try
            {
                System.Globalization.NumberFormatInfo currencyFormatInfo =
                    System.Globalization.CultureInfo.CurrentCulture.NumberFormat;
                return JsonConvert.SerializeObject(new
                {
                    decimalSeparator = currencyFormatInfo.CurrencyDecimalSeparator,
                    decimalDigits = currencyFormatInfo.CurrencyDecimalDigits,
                    groupSeparator = currencyFormatInfo.CurrencyGroupSeparator,
                    groupSizes = currencyFormatInfo.CurrencyGroupSizes
                });
            }
            catch (Exception e)
            {
                Log.Write(LogType.E, "获取系统货币格式设置", e.Message + e.StackTrace);
            }
            // Reached only after an exception, returning a fixed format with "." decimal
            // separator, 2 digits, "," groups and group sizes [3].
            return "{\"decimalSeparator\":\".\",\"decimalDigits\":2,\"groupSeparator\":\",\",\"groupSizes\":[3]}";
        }
        #endregion

        #region 语言
        /// <summary>
        /// The configured language id is lowercased, and an empty value falls back to "zh".
        /// </summary>
        public string getLangId()
        {
            string v = CashRegisterApp.Common.AppConfig.RenriTecConfig.getLangId();
            if (!string.IsNullOrEmpty(v))
            {
                return v.ToLower();
            }
            return "zh";
        }
        public string _QuerySaasCache(string key)
        {
            return getItem(key);
        }
        #endregion

        #region 叫号管理
        public string getCallMealRecord(string tab,string sortType)
        {
            // The business day starts at midnight unless the login cache has an eat-in opening
            // time.
            string orderOpenTm = DateTime.Today.ToString("yyyy-MM-dd HH:mm:ss");
            string eatInOpenTime = JsonConvert.DeserializeObject<CacheLoginInfo>(getItem("cache_login")).eatInOpenTime;
            // The first five characters of the opening time are taken as HH:mm; if the current
            // time is earlier than today's opening, the start moves back one day, so an opening of
            // 06:30 checked at 03:00 starts the day at 06:30 on the previous day.
            if (!string.IsNullOrEmpty(eatInOpenTime))
            {
                string eatInOpenTime2 = eatInOpenTime.Substring(0, 5);
                orderOpenTm = DateTime.Today.ToString("yyyy-MM-dd") + " " + eatInOpenTime2;
                DateTime dt = Convert.ToDateTime(orderOpenTm);
                if (DateTime.Now < dt)
                {
                    orderOpenTm = dt.AddDays(-1).ToString("yyyy-MM-dd HH:mm:ss");
                }
            }

            // The main machine, or an app version type other than 2, answers from the local KDS
            // cache; other terminals ask the meal cluster.
            if (mealMainCheck()|| CommCacheData.GetAppVersionType()!=2)
            {
                return JsonConvert.SerializeObject(KdsCacheData.GetCallMealRecord(tab, orderOpenTm, sortType));
            }
            return MealActionClient.GetCallMealRecord(tab, orderOpenTm,sortType);
        }
        public string getCallMealByBarCode(string barCode)
        {
            // Same local-or-cluster routing as getCallMealRecord; a record not found locally
            // returns "".
            if (mealMainCheck() || CommCacheData.GetAppVersionType() != 2)
            {
                
                CallMealRecord record = KdsCacheData.getCallMealByBarCode(barCode);
                if (record == null)
                {
                    return "";
                }
                return JsonConvert.SerializeObject(record);
            }
            
            return MealActionClient.getCallMealByBarCode(barCode);
        }
        public void callMeal(string orderNo)
        {
            // Calling an order uses the same routing as the other call-meal methods.
            if (mealMainCheck() || CommCacheData.GetAppVersionType() != 2)
            {
                KdsCacheData.callMeal(orderNo);
            }
            else
            {
                MealActionClient.callMeal(orderNo);
            }
        }

        public void pickMeal(string orderNo)
        {
            // Marking an order as picked up follows the same routing.
            if (mealMainCheck() || CommCacheData.GetAppVersionType() != 2)
            {
                KdsCacheData.pickMeal(orderNo);
            }
            else
            {
                MealActionClient.pickMeal(orderNo);
            }
        }

        public string getOrderCtx(string orderNo)
        {
            return KdsCacheData.getOrderCtx(orderNo);
        }

        public string getOrderNoList(string searchKey)
        {
            return JsonConvert.SerializeObject(KdsCacheData.GetOrderNoList(searchKey));
        }
        #endregion

        #region 小票模版打印
        // 小票打印模版

        private static int _initTemplateRunning = 0;
        /// <summary>
        /// Starts template initialisation on the thread pool; the Interlocked flag lets only one
        /// initialisation run, and calls made while it runs return immediately.
        /// </summary>
        public void initTemplate()
        {
            if (Interlocked.CompareExchange(ref _initTemplateRunning, 1, 0) != 0)
            {
                return;
            }
            Task.Run(() => {
                try
                {
                    PrintTemplateManager.Init();
                    PrintTemplateManager.InitPreviewData();
                }
                catch (Exception e)
                {
                    Log.Write(LogType.E, "模板集中管理", "初始化模板失败" + e.Message);
                }
                finally
                {
                    // The flag is reset in finally, so a failed run still allows a later
                    // initTemplate call.
                    Interlocked.Exchange(ref _initTemplateRunning, 0);
                }
            });
        }

        public void useTemplate(string type, string extraContent, string templateId)
        {
            // An unknown template id does nothing.
            LocalPrintTemplate pt = LocalPrintTemplate.Get(templateId);
            if (pt == null )
            {
                return;
            }
            PrintTemplateManager.UseTemplate(type, extraContent, pt.content);
        }

        // 打印模板服务初始化
        public void printModelAddShow(string addInfo)
        {
            new CashRegisterApp.PrintModelService.Components.PrintModelService().PrintModelShow(addInfo);
        }

        // 更新云打印模板
        public void cloudTemplateUpdate(string templateId)
        {
            try
            {
                // The cached login supplies shopId for the ownership checks below.
                CashRegisterApp.Common.TransData.MealCluster.Models.LoginInfo li = JsonConvert.DeserializeObject<CashRegisterApp.Common.TransData.MealCluster.Models.LoginInfo>(getItem("cache_login"));

                string resStr;
                //获取模板
                PtInfo coludTemplate = CloudTemplate.GetPrintTemplate(templateId, out resStr);
                if (coludTemplate == null) return;
                // Templates whose source is not "0" are accepted only when their shopId matches
                // the logged-in shop.
                if (coludTemplate.source != "0" && li.shopId != coludTemplate.shopId)
                {
                    return;
                }
                //判断本地是否有同款模板
                string _templateId = LocalPrintTemplate.ForceUpdate(coludTemplate);
                //更新模版并启用(强制更新)
                if (coludTemplate.forceUpdate == "1")
                {
                    // A force-updated template gets its content written, becomes the current
                    // template for its type under "currentTp_<type>" and is applied immediately.
                    LocalPrintTemplate.UpdateContent(_templateId, coludTemplate.content);
                    CashRegisterApp.PrintModelService.Components.CacheData.setItem("currentTp_" + coludTemplate.templateType, _templateId);
                    PrintTemplateManager.UseTemplate(coludTemplate.templateType, coludTemplate.extraContent, coludTemplate.content);
                }
                else if(coludTemplate.source.Length>3 && coludTemplate.shopId == li.shopId)
                {
                    // Without force update only the content is refreshed, and only when the source
                    // text is longer than three characters and the shop matches.
                    LocalPrintTemplate.UpdateContent(_templateId, coludTemplate.content);
                }
                // The change notice is issued whichever update branch ran, including when neither
                // did.
                LocalPrintTemplate.TemplateFileChange();
            } catch (Exception e)
            {
                Log.Write(LogType.E, "cloudTemplateUpdate", e.Message + e.StackTrace);
            }
        }

        public string getPrintTemplateList(string type, string cutType)
        {
            return LocalPrintTemplate.GetList(type, cutType);
        }
        // 获取正在使用的模板列表
        public string getInUsePrintTemplateList()
        {
            return LocalPrintTemplate.GetInUseList();
        }

        // 小票模板分享
        // 保存分享模板至云端
        public string saveTicketTplToCloud(string paramStr)
        {
            return TicketTplShare.SaveTicketTplToCloud(paramStr);
        }
        // 下载小票模板
        public string downloadTicketTpl(string url)
        {
            return TicketTplShare.DownloadTicketTpl(url);
        }
        // 应用小票模板
        public string applyTicketTpl(string idsJson, string tplName)
        {
            return TicketTplShare.ApplyTicketTpl(idsJson, tplName);
        }

        // 获取打印最新一次打印模板图片
        public string getPrintTemplateImage(string paramStr)
        {
            return PrintLogsManager.GetPrintTemplateImage(paramStr);
        }

        // 模板编辑页面修改后点击打印测试事件
        public void printModelShow(string mType, string mName, string ptId)
        {
            new CashRegisterApp.PrintModelService.Components.PrintModelService().PrintModelShow(mType, mName, ptId);
        }


        public void deleteTemplate(string id)
        {
            // The file-change notice follows the delete so other readers see the template removed.
            LocalPrintTemplate.DeleteTemplate(id);
            LocalPrintTemplate.TemplateFileChange();
        }
        
        public void updateTemplate(string coludTemplateId, string templateId, string syncModel, string templateName)
        {
            LocalPrintTemplate.UpdateTemplate(coludTemplateId, templateId, syncModel, templateName);
        }

        public string hasTemplate(string templateName, string templateType)
        {
            return LocalPrintTemplate.Has(templateName, templateType) ? "1" : "0";
        }

        // 处理价签模板里的商品打印数据
        public void usePriceModel(string extraContent)
        {
            LocalPrintTemplate.UsePriceModel(extraContent);
        }

        public int showSaleGoodsTypeList(int width)
        {
            return new CashRegisterApp.PrintModelService.Components.PrintModelService().ShowSaleGoodsInfoTypes(width);
        }


        // 更换打印机ip
        public string getPrinterModels()
        {
            return ChangePrintIpManager.GetPrinters();
        }

        public void changeIp(string oldIp, string newIp)
        {
            ChangePrintIpManager.ChangeIp(oldIp, newIp);
        }

        // 清除历史ip通知日志
        public void clearPrintMacList()
        {
            NetPrintManager.ClearPrintMacList();
        }
        #endregion

        #region 调用拍照功能
        public void showCameraDialog(string type, string id)
        {
            try
            {
                // The face view is hidden first; if raising OnFaceShow throws, the catch logs it
                // and the camera process is not started.
                OnFaceShow(false, -1, -1);
                //传递给Camera
                String filePath = Path.Combine(AppDomain.CurrentDomain.BaseDirectory, "CashRegisterApp.Common.Camera.exe");
                // The camera executable receives type and id as two space-separated arguments.
                Process.Start(new ProcessStartInfo
                {
                    FileName = filePath,
                    Arguments = type + " " + id,
                    WindowStyle = ProcessWindowStyle.Normal
                });
            }
            catch (Exception e)
            {
              Log.Write(LogType.E, "showCameraDialog", e.Message + e.StackTrace);
            }
        }
        #endregion

        #region 调用相机显示识别界面
        public event FaceShowHandler OnFaceShow;

        public delegate void FaceShowHandler(bool show, int y, int size);

        public void showFaceDialog(int y, int size)
        {
            try
            {
                // Raises OnFaceShow with the given position and size; an exception from the
                // invocation is logged instead of reaching the page.
                OnFaceShow(true, y, size);
            }
            catch (Exception e)
            {
              Log.Write(LogType.E, "showCameraDialog", e.Message + e.StackTrace);
            }
        }

        public void closeFaceDialog()
        {
            try
            {
                OnFaceShow(false, 0, 0);
            }
            catch (Exception e)
            {
              Log.Write(LogType.E, "closeFaceDialog", e.Message + e.StackTrace);
            }
        }
        #endregion


        #region 商品快速录入识别功能

        public delegate void CamAddGoodsShowHandler(bool show);
        public event CamAddGoodsShowHandler OnCamAddGoodsShow;
        public void showCamAddGoodsDialog()
        {
            try
            {
                // The camera goods-entry view is shown through the event, and handler failures are
                // logged.
                OnCamAddGoodsShow?.Invoke(true);
            }
            catch (Exception e)
            {
                Log.Write(LogType.E, "showCamAddGoodsDialog", e.Message + e.StackTrace);
            }
        }

        //调用摄像头识别设置
        public delegate void CamAddGoodsSetCameraHandler();
        public event CamAddGoodsSetCameraHandler OnCamAddGoodsSetCameraShow;
        public void showCamAddGoodsSetCamera()
        {
            try
            {
                OnCamAddGoodsSetCameraShow?.Invoke();
            }
            catch (Exception e)
            {
                Log.Write(LogType.E, "showCamAddGoodsSetCamera", e.Message + e.StackTrace);
            }
        }

        // 关闭商品图像识别界面
        public void closeCamAddGoodsDialog()
        {
            try
            {
                OnCamAddGoodsShow?.Invoke(false);
            }
            catch (Exception e)
            {
                Log.Write(LogType.E, "closeCamAddGoodsDialog", e.Message + e.StackTrace);
            }
        }
        #endregion


        #region 图片查看
        public void showImage(string id)
        {
            // 图片默认的完整路径
            string imagePath = Path.Combine(AppDomain.CurrentDomain.BaseDirectory, "localimgs", "Purchase", $"{id}.jpg");

            // Opens localimgs\Purchase\<id>.jpg with the system's default viewer; a missing file
            // does nothing and errors are written to the console.
            try
            {
                // 检查文件是否存在
                if (!File.Exists(imagePath))
                {
                    return;
                }

                // 使用系统默认的图片查看器打开图片
                Process.Start(new ProcessStartInfo
                {
                    FileName = imagePath,
                    UseShellExecute = true
                });
            }
            catch (Exception e)
            {
                Console.WriteLine($"错误: {e.Message}");
            }
        }
        #endregion


        // 控制食物AI显示
        public delegate void FoodAiShowHandler(bool show, int l, int t, int w, int h);
        public event FoodAiShowHandler OnFoodAiShow;

        // 调用摄像头识别设置
        public delegate void FoodAiSetCameraHandler();
        public event FoodAiSetCameraHandler OnFoodAiSetCameraShow;
        // 收银端控制食物ai
        public void setFoodAiShow(bool show)
        {
            // Passes the requested visibility straight to OnSetFoodAiShow subscribers.
            OnSetFoodAiShow(show);
        }

        public delegate void SetFoodAiShowHandler(bool show);
        public event SetFoodAiShowHandler OnSetFoodAiShow;

        #region 取消银行支付

         //取消银行支付
        public string cancelOtherPay()
        {
            OtherPayResult result = new OtherPayResult();
            string payDeviceInfo = CashRegisterApp.PrintModelService.Components.CacheData.getItem("payDeviceInfo");
            // Without stored payment device settings a code-400 JSON reply is returned.
            if (string.IsNullOrEmpty(payDeviceInfo))
            {
                result.Message = RenriTecConfig.zh("未设置支付设备信息");
                result.Code = 400;
                return JsonConvert.SerializeObject(result);
            }
            OtherPayConfig payConfig = JsonConvert.DeserializeObject<OtherPayConfig>(payDeviceInfo);
            OtherPayDevice offLinePay = new OtherPayDevice();
            // The configured device name picks the cancel path; an unrecognised name gives the
            // same code-400 reply as missing settings.
            switch(payConfig.payDeviceName)
            {
                case "BBPay":

                    result = OtherPayDevice.CancelTransaction(payConfig);
                    break;

                case "Octopus":
                    // This device is cancelled by setting a static flag on the payment class and
                    // reporting code 200 straight away, without waiting for the device.
                    OctopusPay.userCancel = true;
                    result = new OtherPayResult { Code = 200, Message = RenriTecConfig.zh("取消支付") };
                    break;

                case "YedPay":

                    result =  YedPay.CancelTransaction(payConfig);
                    break;

                default:
                    result.Message = RenriTecConfig.zh("未设置支付设备信息");
                    result.Code = 400;
                    break;
            }
            return JsonConvert.SerializeObject(result);
        }


        #endregion

        #region 开机自启动
        //设置自启动
        public void setAutoStart(bool enable)
        {
            AutoStartHelper.SetAutoStart(enable);  
        }

        //检查是否开启自启动
        public bool getAutoStartEnabled()
        {
            return AutoStartHelper.IsAutoStartEnabled();
        }
        #endregion

        #region 处理mqtt延迟
        /// <summary>
        /// Counts MQTT messages sent but not yet answered: setMqttTime adds one and receiveMessage
        /// removes one; after 5 sends and 1 receipt the count is 4 and checkMqttTimeOut reports
        /// true.
        /// </summary>
        static long mqttCount = 0;
        public void receiveMessage()
        {
            mqttCount--;
        }
        public void setMqttTime()
        {
            mqttCount++;
        }
        /// <summary>
        ///  判断mqtt推送是否超时
        /// </summary>
        /// <returns></returns>
        public bool checkMqttTimeOut()
        {
            //推送超过3次后，认为超时
            bool flag = mqttCount > 3;
            return flag;
        }
        #endregion


        #region 打印驱动更新
        public void updatePrintOS(string ip)
        {
            string path = Path.Combine(AppDomain.CurrentDomain.BaseDirectory, "updatePrintOs.exe");
            // The updater is started only when updatePrintOs.exe exists beside the program and an
            // IP is given, with the IP as its argument.
            if (File.Exists(path) && !string.IsNullOrEmpty(ip))
            {
                Process.Start(path,ip);
            }
            
        }
        #endregion


        #region 收银端语言
        public string getLangIdOptions()
        {

            return JsonConvert.SerializeObject(Request.langConfigItems);
        }
        #endregion

        #region 摄像头管理
        public string getCameraDevices()
        {

            try
            {
                // Lists video input devices through AForge's DirectShow enumeration.
                AForge.Video.DirectShow.FilterInfoCollection videoDevices = new AForge.Video.DirectShow.FilterInfoCollection(AForge.Video.DirectShow.FilterCategory.VideoInputDevice);
                List<object> devices = new List<object>();
                for (int i = 0; i < videoDevices.Count; i++)
                {
                    // Each device is reported by its position as value and its name, so the value
                    // is only an index valid for the current device order.
                    devices.Add(new
                    {
                        value = i.ToString(),
                        name = videoDevices[i].Name
                    });
                }
                return JsonConvert.SerializeObject(devices);
            } catch (Exception e)
            {
                Log.Write(LogType.E, "getCameraDevices", e.Message + e.StackTrace);
                return "[]";
            }
        }
        #endregion

        #region 拼音候选规则方案操作
        public string searchPinyin(string input, int limit)
        {
            // The dictionary and user statistics are loaded on demand before each pinyin call.
            EnsurePinyinReady();
            return PinyinService.Search(input, limit);
        }
        public string selectPinyin(string pinyin, string word, int delta)
        {
            EnsurePinyinReady();
            return PinyinService.Select(pinyin, word, delta);
        }
        public string clearPinyinStats()
        {
            EnsurePinyinReady();
            return PinyinService.ClearUserStats();
        }
        public bool isPinyinReady()
        {
            return PinyinService.IsReady();
        }

        /// <summary>
        /// Initialises the pinyin service from pinyin-dict.json under html\base\js and
        /// pinyin-userstats.json under data; any error is swallowed, so the following service call
        /// still runs.
        /// </summary>
        private static void EnsurePinyinReady()
        {
            try
            {
                string root = AppDomain.CurrentDomain.BaseDirectory;
                string dictPath = Path.Combine(root, "html", "base", "js", "pinyin-dict.json");
                string statsPath = Path.Combine(root, "data", "pinyin-userstats.json");
                PinyinService.EnsureInitialized(dictPath, statsPath);
            }
            catch { }
        }
        #endregion

        #region 单号生成二维码
        public string getQrCode(string val)
        {
            try
            {
                Dictionary<EncodeHintType, object> hashtable = new Dictionary<EncodeHintType, object>();
                hashtable.Add(EncodeHintType.ERROR_CORRECTION, ErrorCorrectionLevel.M);//设置QR二维码的容错性
                hashtable.Add(EncodeHintType.CHARACTER_SET, "UTF-8");//设置编码
                // Encodes the text as a 200 by 200 QR code with error correction level M and UTF-8
                // characters.
                BitMatrix bitMatrix = new MultiFormatWriter().encode(val, BarcodeFormat.QR_CODE, 200, 200, hashtable);//生成二维码
                int width = bitMatrix.Width;
                int height = bitMatrix.Height;
                using (System.Drawing.Bitmap bitmap = new Bitmap(width, height, PixelFormat.Format32bppArgb))
                {
                    //生成二维码图片
                    for (int x = 0; x < width; x++)
                    {
                        for (int y = 0; y < height; y++)
                        {
                            // Each module is set pixel by pixel, black for set bits and white
                            // otherwise.
                            bitmap.SetPixel(x, y, bitMatrix[x, y] ? Color.Black : Color.White);
                        }
                    }

                    // 将图片转换为 Base64 字符串
                    using (MemoryStream ms = new MemoryStream())
                    {
                        // The image is saved as PNG and returned as a data URI beginning
                        // "data:image/png;base64,"; any failure is logged and returns "".
                        bitmap.Save(ms, ImageFormat.Png);
                        byte[] byteImage = ms.ToArray();
                        string base64String = Convert.ToBase64String(byteImage);

                        // 返回 Base64 字符串
                        return "data:image/png;base64," + base64String;
                    }
                }
            }
            catch (Exception e)
            {
                Log.Write(LogType.E, "getQrCode", e.ToString());
                return "";
            }
        }
        #endregion
        #endregion
    }
}
