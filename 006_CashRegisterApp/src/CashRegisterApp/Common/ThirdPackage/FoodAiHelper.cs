/*
 * Wraps the native food-recognition SDK in static methods that share one lock and one
 * sdkInitSuccess flag. Init loads the library, registers the device and configures the camera and
 * capture area, and it sets that flag only after every step succeeds; the other SDK wrappers check
 * the flag before calling in. Detection calls pre-fill an output struct and a 256-character
 * session buffer, then return the SDK's code, or -1 when not initialized and -9999 on a managed
 * exception. An item the AI misses is stored as a row in a local SQLite table, and the new row id
 * is fed back to the SDK as a training label. A key/value cache table in the same database
 * supplies the activation key, camera index and capture rectangle.
 */
using CashRegisterApp.Common.AppConfig;
using CashRegisterApp.Common.DataAccess;
using CashRegisterApp.Common.Entity.FoodAi;
using CashRegisterApp.Common.LogManager;
using CashRegisterApp.Common.ThirdPackage.YuanMangFood;
using System;
using Newtonsoft.Json;
using System.Collections.Generic;
using System.Data;
using System.Drawing;
using System.IO;
using System.Runtime.ExceptionServices;
using System.Runtime.InteropServices;
using System.Text;
using System.Security;

namespace CashRegisterApp.Common.ThirdPackage
{
    /// <summary>
    /// 元芒餐饮 AI 识别辅助类
    /// </summary>
    public class FoodAiHelper
    {
        /// <summary>
        /// Adds a directory to the native DLL search path; Init points it at the SDK folder so that
        /// libfood.dll and its dependencies resolve there when the first SDK call loads them.
        /// </summary>
        [DllImport("kernel32.dll", SetLastError = true, CharSet = CharSet.Auto)]
        static extern bool SetDllDirectory(string lpPathName);


        /// <summary>SDK 是否已成功初始化</summary>
        public static bool sdkInitSuccess = false;

        /// <summary>错误信息</summary>
        public static string errorMsg = "";

        /// <summary>SDK 调用锁</summary>
        private static readonly object _sdkLock = new object();

        /// <summary>
        /// 关闭 SDK 资源
        /// </summary>
        public static void Close()
        {
            lock (_sdkLock)
            {
                // Clearing the flag before Release, under the same lock, makes any wrapper that
                // runs afterwards return early instead of calling into a released SDK.
                sdkInitSuccess = false;
                try
                {
                    Log.Write(LogType.Error, "FoodAiHelper.Close", "元芒餐饮AI识别退出");
                    YuanMangFoodAiSdk.Release();
                }
                catch (Exception ex)
                {
                    Log.Write(LogType.Error, "FoodAiHelper.Close", "元芒餐饮AI识别退出异常：" + ex.Message + ex.StackTrace);
                }
            }
        }

        /// <summary>
        /// 调用SDK ChangeBackPicture 更换背景图片
        /// </summary>
        public static void ChangeBackPicture()
        {
            lock (_sdkLock)
            {
                if(!sdkInitSuccess) return;
                try
                {
                    YuanMangFoodAiSdk.ChangeBackPicture();
                }
                catch (Exception ex)
                {
                    Log.Write(LogType.Error, "FoodAiHelper.ChangeBackPicture", "更换背景图片异常：" + ex.Message + ex.StackTrace);
                }
            }
        }

        public static void SetNoRecommend(string code)
        {
            lock (_sdkLock)
            {
                if (!sdkInitSuccess) return;
                try
                {
                    YuanMangFoodAiSdk.SetNoRecommend(new StringBuilder(code));
                }
                catch (Exception ex)
                {
                    Log.Write(LogType.Error, "FoodAiHelper.SetNoRecommend", "删除学习记录：" + ex.Message + ex.StackTrace);
                }
            }
        }


        /// <summary>
        /// 调用元芒餐饮 AI 识别 — 传入图像数据进行识别
        /// </summary>
        /// <param name="imageData">BGR 图像字节数组，长度应为 640×480×3</param>
        /// <param name="output">识别结果输出</param>
        /// <param name="sessionId">识别结果ID</param>
        /// <returns>0 成功，非 0 失败</returns>
        public static int CallWmAutoDetect(byte[] imageData, out YuanMangAiOutput output, out string sessionId, out int state)
        {
            // The out values are set first so that every return path, including the catch below,
            // leaves them defined; state is also passed by ref and comes back with whatever the
            // SDK writes.
            state = 0;
            sessionId = string.Empty;
            try
            {
                lock (_sdkLock)
                {
                    if (!sdkInitSuccess)
                    {
                        output = default(YuanMangAiOutput);
                        return -1;
                    }

                    output = InitializeOutputStruct();

                    // A 256-character buffer that the SDK writes the session id into; WmNewItemReg
                    // and AddMissAiGoods later take that same id to refer to this result.
                    StringBuilder sid = new StringBuilder(256);

                    int result = YuanMangFoodAiSdk.WmAutoDetect(imageData, ref output, sid, ref state);

                    sessionId = sid.ToString();

                    return result;
                }
            }
            catch (Exception e)
            {
                output = default(YuanMangAiOutput);
                Console.WriteLine("调用 WmAutoDetect 时发生异常: " + e.Message);
                // -9999 separates a managed exception from -1 (not initialized) and from the codes
                // returned by the SDK.
                return -9999;
            }
        }

        public static int Recognize(out YuanMangAiOutput output, out string sessionId)
        {
            sessionId = string.Empty;
            try
            {
                lock (_sdkLock)
                {
                    if (!sdkInitSuccess)
                    {
                        output = default(YuanMangAiOutput);
                        return -1;
                    }
                    output = InitializeOutputStruct();

                    StringBuilder sid = new StringBuilder(256);
                    // The SDK also fills this buffer, but its contents are not passed back to the
                    // caller.
                    StringBuilder oid = new StringBuilder(256);

                    int result = YuanMangFoodAiSdk.Recognize(ref output, oid, sid);
                    sessionId = sid.ToString();
                    return result;
                }
            }
            catch (Exception e)
            {
                output = default(YuanMangAiOutput);
                Console.WriteLine("调用 Recognize 时发生异常: " + e.Message);
                return -9999;
            }
        }

        /// <summary>
        /// 初始化 YuanMangAiOutput 结构体，将数组成员预分配并初始化，避免 marshalling 异常。
        /// </summary>
        /// <returns>已正确初始化的结构体实例。</returns>
        public static YuanMangAiOutput InitializeOutputStruct()
        {
            // Allocates all 15 result slots, each with a 128-character label, so that no array
            // element or string is null when the struct is passed by ref. Ordinals run from 1 to
            // 15 and status starts at -1, which is what a caller sees in any slot the call does
            // not overwrite.
            YuanMangAiOutput output = new YuanMangAiOutput
            {
                value = 0,
                locts = new YuanMangAiResult[15] // 显式初始化数组
            };

            for (int i = 0; i < 15; i++)
            {
                output.locts[i] = new YuanMangAiResult
                {
                    ordinal = i + 1,
                    prob = 0f,
                    status = -1,
                    x = 0,
                    y = 0,
                    w = 0,
                    h = 0,
                    lable_name = new string('\0', 128)
                };
            }

            return output;
        }

        /// <summary>
        /// 初始化元芒餐饮 AI SDK 并完成 POS 注册
        /// </summary>
        /// <returns>空字符串 成功，反之返回错误信息</returns>
        [HandleProcessCorruptedStateExceptions, SecurityCritical]
        public static string Init(bool initCam)
        {
            // 从缓存读取激活秘钥（aiActiveKey）
            string sn = getItem("aiActiveKey");
            // getItem returns "" for a missing key, so a missing or blank key stops Init before
            // the native library is touched. getItem runs outside the try block, so a database
            // exception from it reaches the caller.
            if (string.IsNullOrEmpty(sn))
            {
                Log.Write(LogType.Error, "FoodAiHelper.Init", "SDK 初始化失败，未找到激活秘钥: ");
                errorMsg = "SDK 初始化失败，未找到激活秘钥";
                return errorMsg;
            }

            // 构建 DLL 所在目录（AI 子目录）
            string sdkBasePath = Path.Combine(AppDomain.CurrentDomain.BaseDirectory, "sdk", "AI", "YuanMangFood");
            string dllPath = Path.Combine(sdkBasePath, "libfood.dll");

            // Checking for the file first turns a missing library into a readable message instead
            // of a DllNotFoundException from the first P/Invoke call.
            if (!File.Exists(dllPath))
            {
                errorMsg = "SDK 初始化失败，libfood.dll 文件不存在，请检查SDK文件完整性";
                Log.Write(LogType.Error, "FoodAiHelper.Init", errorMsg);
                return errorMsg;
            }

            // 1. 加载 SDK
            lock (_sdkLock)
            {
            try
            {
                // Must run before the first SDK call below so that the runtime searches the SDK
                // folder when it loads libfood.dll.
                SetDllDirectory(sdkBasePath);

                // The steps run in a fixed order: Init, InitPos registration with the activation
                // key, camera selection, video pipeline start, then capture-area setup. The first
                // non-zero code stops the sequence, clears the flag and returns a message that
                // contains that code.
                int ret = YuanMangFoodAiSdk.Init();
                if (ret != 0)
                {
                    sdkInitSuccess = false;
                    Log.Write(LogType.Error, "FoodAiHelper.Init", string.Format("SDK 初始化失败，错误码: {0}", ret));
                    // GetErrorMsg only updates errorMsg; the string returned here carries just the
                    // numeric code.
                    GetErrorMsg(ret);
                    return string.Format("SDK 初始化失败，错误码: {0}", ret);
                }

                // 2. POS 注册
                Log.Write(LogType.Error, "FoodAiHelper.InitPos", "开始注册POS");
                ret = YuanMangFoodAiSdk.InitPos("nordetra", Config.appSn, sn);
                if (ret != 0)
                {
                    sdkInitSuccess = false;
                    Log.Write(LogType.Error, "FoodAiHelper.Init", string.Format("POS 注册失败，错误码: {0}", ret));
                    GetErrorMsg(ret);
                    return string.Format("POS 注册失败，错误码: {0}", ret);
                }

                int cameraId = 0;
                // A missing or non-numeric SelectCamera value leaves cameraId at 0, because
                // TryParse sets its out value to 0 on failure.
                int.TryParse(getItem("SelectCamera"), out cameraId);
                ret = YuanMangFoodAiSdk.SetCameraId(cameraId);
                if (ret != 0)
                {
                    sdkInitSuccess = false;
                    Log.Write(LogType.Error, "FoodAiHelper.Init", string.Format("摄像头设置失败，错误码: {0}", ret));
                    GetErrorMsg(ret);
                    return string.Format("摄像头设置失败，错误码: {0}", ret);
                }

                ret = YuanMangFoodAiSdk.VideoPipeFunc();
                if (ret != 0)
                {
                    sdkInitSuccess = false;
                    Log.Write(LogType.Error, "FoodAiHelper.Init", string.Format("视频流管道函数调用失败，错误码: {0}", ret));
                    GetErrorMsg(ret);
                    return string.Format("视频流管道函数调用失败，错误码: {0}", ret);
                }

                string cameraPosion = getItem("CameraPosion");

                // This default capture rectangle is used when no CameraPosion value is cached; a
                // cached value must be JSON that deserializes to a Rectangle.
                Rectangle CaptureRectangle = new Rectangle { X = 19, Y = 22, Width = 402, Height = 328 };
                if (!string.IsNullOrEmpty(cameraPosion))
                {
                    CaptureRectangle = JsonConvert.DeserializeObject<Rectangle>(cameraPosion);
                }

                int x = 0, y = 0, width = 0, height = 0;
                ret = YuanMangFoodAiSdk.GetVideoCoordinate(ref x, ref y, ref width, ref height);
                // The rectangle is written to the SDK when GetVideoCoordinate returns non-zero or
                // when initCam is true. The x, y, width and height read back here are not used any
                // further.
                if (ret != 0 | initCam)
                {
                    ret = YuanMangFoodAiSdk.SaveScaleSetting(CaptureRectangle.X, CaptureRectangle.Y, CaptureRectangle.Width, CaptureRectangle.Height);
                    if (ret != 0)
                    {
                        sdkInitSuccess = false;
                        Log.Write(LogType.Error, "FoodAiHelper.SaveScaleSetting", string.Format("保存餐盘坐标函数调用失败，错误码: {0}", ret));
                        GetErrorMsg(ret);
                        return string.Format("保存餐盘坐标函数调用失败，错误码: {0}", ret);
                    }
                }

                int _x = CaptureRectangle.X;
                int _y = CaptureRectangle.Y;
                int _width = CaptureRectangle.Width;
                int _height = CaptureRectangle.Height;
                // With initCam, the detection area becomes the middle half of the capture
                // rectangle, using integer division. For the default 19,22,402,328 that gives X =
                // 19 + 100 = 119, Y = 22 + 82 = 104, Width 201 and Height 164.
                if (initCam)
                {
                    //采集中心区域作为检测范围
                    CaptureRectangle = new Rectangle
                    {
                        X = _x + _width / 4,
                        Y = _y + _height / 4,
                        Width = _width / 2,
                        Height = _height / 2
                    };

                    ret = YuanMangFoodAiSdk.SetVideoCoordinate(CaptureRectangle.X, CaptureRectangle.Y, CaptureRectangle.Width, CaptureRectangle.Height);
                    if (ret != 0)
                    {
                        sdkInitSuccess = false;
                        Log.Write(LogType.Error, "FoodAiHelper.SetVideoCoordinate", string.Format("保存餐盘坐标函数调用失败，错误码: {0}", ret));
                        GetErrorMsg(ret);
                        return string.Format("保存餐盘坐标函数调用失败，错误码: {0}", ret);
                    }
                }

                // Reached only after every step above returned 0.
                sdkInitSuccess = true;
                return "";
            }
            catch (AccessViolationException ex)
            {
                // 非托管代码崩溃/越界，通常是 libfood.dll 及其依赖 DLL 未找到或位数不匹配导致。
                sdkInitSuccess = false;
                // On .NET Framework, this catch can receive an AccessViolationException from
                // native code only because the method carries
                // HandleProcessCorruptedStateExceptions.
                Log.Write(LogType.Error, "FoodAiHelper.Init", "元芒餐饮AI SDK内部访问冲突（AccessViolationException），请检查libfood.dll及其依赖项是否完整、位数是否匹配：" + ex.Message + ex.StackTrace);
                return "SDK初始化失败(AccessViolation)，请检查SDK文件完整性或联系技术支持";
            }
            catch (Exception e)
            {
                sdkInitSuccess = false;
                Log.Write(LogType.Error, "FoodAiHelper.Init", "元芒餐饮AI识别初始化异常：" + e.Message + e.StackTrace);
                return "元芒餐饮AI识别初始化异常：" + e.Message;
            }
            }
        }

        /// <summary>
        /// 新菜品注册
        /// </summary>
        public static void WmNewItemReg(string label, int index, string sessionId)
        {
            lock (_sdkLock)
            {
                // Returns silently when the SDK is not initialized, so no training happens and
                // nothing is logged.
                if (!FoodAiHelper.sdkInitSuccess) return;
                try
                {
                    StringBuilder sid = new StringBuilder(sessionId);
                    // The result code is only logged; the caller gets no indication of success or
                    // failure.
                    int regInResult = YuanMangFoodAiSdk.TrainTheWrongCommodity(new StringBuilder(label), index, sid);
                    Log.Write(LogType.Error, "FoodAiHelper.WmNewItemReg", string.Format("新菜品注册结果：{0}, 菜品名称：{1},session:{2}；index：{3}", regInResult, label, sessionId, index));
                }
                catch (Exception e)
                {
                    Log.Write(LogType.Error, "FoodAiHelper.WmNewItemReg", "新菜品注册异常：" + e.Message + e.StackTrace);
                }
            }
        }

        /// <summary>
        /// 查询 t_saas_miss_ai_goods 表中所有主键 id，用于与 AI 接口返回数据比对
        /// </summary>
        /// <returns>t_saas_miss_ai_goods.id 的字符串集合</returns>
        public static List<string> GetAllMissAiGoodsIds()
        {
            List<string> ids = new List<string>();
            try
            {
                string sql = "select id from t_saas_miss_ai_goods";
                DataSet ds = SqliteAccess.ExecuteDataSet(sql);
                if (ds != null && ds.Tables.Count > 0)
                {
                    foreach (DataRow row in ds.Tables[0].Rows)
                    {
                        if (row["id"] != null)
                            ids.Add(row["id"].ToString());
                    }
                }
            }
            catch (Exception ex)
            {
                // After an error, the list holds whatever rows were read before it; the method
                // never returns null.
                Log.Write(LogType.Error, "FoodAiHelper.GetAllMissAiGoodsIds", "查询 t_saas_miss_ai_goods 主键异常：" + ex.Message + ex.StackTrace);
            }
            return ids;
        }

        /// <summary>
        /// 新增一条 miss AI 菜品记录
        /// </summary>
        /// <param name="sessionId">识别结果ID（session）</param>
        /// <returns>新增记录的主键 id，失败返回 -1</returns>
        public static int AddMissAiGoods(string sessionId)
        {
            try
            {
                // Local time, stored as text in year-month-day hour:minute:second form.
                string createTime = DateTime.Now.ToString("yyyy-MM-dd HH:mm:ss");
                // Single quotes are doubled because the value is placed inside a quoted SQL
                // literal; a null session id becomes an empty one.
                string sid = (sessionId ?? "").Replace("'", "''");
                // The trailing select last_insert_rowid() yields the rowid SQLite assigned to this
                // insert, which ExecuteScalar reads back.
                string sql = "insert into t_saas_miss_ai_goods(createTime, sessionId) values('" + createTime + "', '" + sid + "'); select last_insert_rowid();";
                object result = SqliteAccess.ExecuteScalar(sql);
                int newId;
                // -1 results when the scalar is null or not an integer, or when an exception
                // occurred.
                if (result != null && int.TryParse(result.ToString(), out newId))
                {
                    return newId;
                }
            }
            catch (Exception ex)
            {
                Log.Write(LogType.Error, "FoodAiHelper.AddMissAiGoods", "新增 t_saas_miss_ai_goods 异常：" + ex.Message + ex.StackTrace);
            }
            return -1;
        }

        /// <summary>
        /// 读取缓存
        /// </summary>
        public static string getItem(string key)
        {
            // Quotes are doubled for the SQL literal. A null key throws here, and this method does
            // not catch database exceptions.
            string k = key.Replace("'", "''");
            string sql = "select v from t_saas_cache where k = '" + k + "'";
            object obj = SqliteAccess.ExecuteScalar(sql);
            // Returns "" for a key that is missing as well as for one stored as empty.
            if (obj != null) return obj.ToString();
            return "";
        }

        /// <summary>
        /// 写入/更新缓存
        /// </summary>
        public static string setItem(string key, string value)
        {
            string k = key.Replace("'", "''");
            string v = (value ?? "").Replace("'", "''");
            string selectSql = "select k from t_saas_cache where k = '" + k + "'";
            object existing = SqliteAccess.ExecuteScalar(selectSql);
            // Chooses between insert and update by probing for the key first; the result of
            // ExecuteNonQuery is returned as text.
            if (existing == null || string.IsNullOrEmpty(existing.ToString()))
            {
                string insertSql = "insert into t_saas_cache(k,v) values('" + k + "','" + v + "')";
                return SqliteAccess.ExecuteNonQuery(insertSql).ToString();
            }
            else
            {
                string updateSql = "update t_saas_cache set v='" + v + "' where k='" + k + "'";
                return SqliteAccess.ExecuteNonQuery(updateSql).ToString();
            }
        }

        /// <summary>
        /// 获取元芒餐饮AI识别异常信息
        /// </summary>
        /// <param name="code"></param>
        /// <returns></returns>
        private static string GetErrorMsg(int code)
        {
            // An unlisted code leaves errorMsg unchanged, and its current text is returned.
            switch (code)
            {
                case -1002:
                    errorMsg = "未开启视频流检测";
                    break;
                case -1003:
                    errorMsg = "配置文件缺失检测config.ini文件是否存在";
                    break;
                case -2001:
                    errorMsg = "验证失败调用initpos接口注册设备";
                    break;
                case -2002:
                    errorMsg = "读取图片失败检查摄像头连接是否正常";
                    break;
                case -2007:
                    errorMsg = "没有设置摄像头剪辑坐标";
                    break;
                case -2008:
                    errorMsg = "超出设定摄像头剪辑坐标范围";
                    break;
                case -3005:
                    errorMsg = "数据库异常";
                    break;
                case -4001:
                    errorMsg = "snCode没有找到确认输入是否正确";
                    break;
                case -4002:
                    errorMsg = "sn已经绑定过联系运维人员";
                    break;
                case -4003:
                    errorMsg = "mac已经绑定过联系运维人员";
                    break;
                case -4006:
                    errorMsg = "url请求失败联系运维人";
                    break;

            }
            return errorMsg;
        }

        /// <summary>
        /// 记录 miss AI 菜品：新增 t_saas_miss_ai_goods 记录，并以新记录 id 作为标签调用新菜品注册
        /// </summary>
        /// <param name="index">识别到的菜品 index</param>
        /// <param name="sessionId">识别结果ID</param>
        /// <returns>新增的 t_saas_miss_ai_goods.id，失败返回 -1</returns>
        public static int MissGoodsMark(int index, string sessionId)
        {
            // The new row id becomes the training label, so row 42 is registered as "42", which
            // ties the SDK record to t_saas_miss_ai_goods. Registration is skipped when the insert
            // fails, and the row stays even if WmNewItemReg returns early because the SDK is not
            // initialized.
            int newId = AddMissAiGoods(sessionId);
            if (newId != -1 )
            {
                WmNewItemReg(newId.ToString(), index, sessionId);
            }
            return newId;
        }
    }
}
