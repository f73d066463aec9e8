/*
 * Starts a camera helper process and sends captured image files to a remote service. Main needs a
 * FuncType name in args[0]. VipFace opens the Face form, and any other name opens CameraTool with
 * args[0] and args[1]. First it kills an earlier copy of this program found by RunningInstance.
 * VipSerives reads the cached login from SQLite and signs a fixed set of fields with
 * Config.termKey. It then uploads the file with those fields to one of three actions and reads the
 * JSON reply into UploadIconOutput.
 */
using AForge.Video.DirectShow;
using CashRegisterApp.Common.AppConfig;
using CashRegisterApp.Common.DataAccess;
using CashRegisterApp.Common.Entity;
using CashRegisterApp.Common.LogManager;
using CashRegisterApp.Common.NetWork;
using CashRegisterApp.Common.Tools;
using CashRegisterApp.Common.TransData.MealCluster.Models;
using Newtonsoft.Json;
using System;
using System.Collections.Generic;
using System.Diagnostics;
using System.Linq;
using System.Reflection;
using System.Windows.Forms;

namespace CashRegisterApp.Common.Camera
{
    static class Program
    {
        /// <summary>
        /// 应用程序的主入口点。
        /// </summary>
        [STAThread]
        static void Main(string[] args)
        {
            // With no arguments there is nothing to choose, so the process ends before touching
            // any other instance or window.
            if(args.Length==0)
            {
                return;
            }

            // A copy that is still running is killed so that only this new one stays open.
            Process proccess = RunningInstance();
            if (proccess != null)
            {
                proccess.Kill();
                // This waits for the kill for up to 3000 ms and carries on whether or not the old
                // process has exited.
                proccess.WaitForExit(3000);
                
            }

            Application.EnableVisualStyles();
            Application.SetCompatibleTextRenderingDefault(false);
            // Enum.Parse throws if args[0] names no FuncType member, and it also accepts a numeric
            // string such as "2" for VipFace.
            if (((FuncType)Enum.Parse(typeof(FuncType),args[0]))==FuncType.VipFace)
            {
                Application.Run(new Face());
            }
            else
            {
                Application.Run(new CameraTool(args[0], args[1]));
            }

        }

        /// <summary>
        /// Returns the first process with this process's name and a different Id. This holds only
        /// when the executing assembly's path, with '/' turned to '\\', equals the current
        /// process's main module file name; otherwise it returns null.
        /// </summary>
        public static Process RunningInstance()
        {
            Process current = Process.GetCurrentProcess();
            Process[] processes = Process.GetProcessesByName(current.ProcessName);

            //遍历正在有相同名字运行的例程
            foreach (Process process in processes)
            {
                //忽略现有的过程
                if (process.Id != current.Id)
                {
                    //确保进程从EXE文件运行
                    if (Assembly.GetExecutingAssembly().Location.Replace("/", "\\") == current.MainModule.FileName)
                    {
                        //返回另一个进程实例
                        return process;
                    }
                }
            }

            //没有其他进程实例，返回null.
            return null;
        }

        
    }

    public static class VipSerives
    {
        /// <summary>
        /// Returns the service's data string on result code "000000". It returns "" when the login
        /// cache or termKey is empty, or on any other code.
        /// </summary>
        public static string UploadImage(string filePath)
        {
            string loginResult = getItem("cache_login");
            if (string.IsNullOrEmpty(loginResult))
            {
                return "";
            }
            if (string.IsNullOrEmpty(Config.termKey))
            {
                return "";
            }

            LoginInfo loginInfo = JsonConvert.DeserializeObject<LoginInfo>(loginResult);

            Request request = new Request();
            // The signed text lists the same five values as the form fields, keyed in alphabetical
            // order, with channelType fixed at "01".
            string resourceText = "appSn=" + Config.appSn + "&cashierId=" + loginInfo.cashierId + "&channelType=01&mchntCd=" + loginInfo.mchntCd + "&shopId=" + loginInfo.shopId;
            string sign = MacHelper.Mac(Config.termKey, resourceText);

            Dictionary<string, object> dic = new Dictionary<string, object>()
            {
                {"appSn",Config.appSn },
                {"cashierId",loginInfo.cashierId },
                {"mchntCd",loginInfo.mchntCd },
                {"shopId",loginInfo.shopId },
                {"channelType","01" },
                {"sign",sign }
            };


            string response = request.UploadRequest(dic, Config.url + "uploadImage.action", filePath);
            UploadIconOutput<string> result = JsonConvert.DeserializeObject<UploadIconOutput<string>>(response);
            if (result.resultCode == "000000")
            {
                return result.data;
            }
            return "";
        }

        /// <summary>
        /// Doubling single quotes keeps a key such as a'b inside the SQL string literal ('a''b'). A
        /// missing row gives "".
        /// </summary>
        private static string getItem(string key)
        {
            var k = key.Replace("'", "''");
            var ret = SqliteAccess.ExecuteScalar(string.Format("select v from t_saas_cache where k = '{0}'", k));
            if (ret != null)
            {
                return ret.ToString();
            }
            return "";
        }

        /// <summary>
        /// The return value always equals msg. It is "" on success, the re-login message when the
        /// cache or termKey is empty, and the service's resultMsg otherwise.
        /// </summary>
        public static string AddFaceImg(string openId, string filePath,out string msg)
        {
            string loginResult = getItem("cache_login");
            if (string.IsNullOrEmpty(loginResult))
            {
                msg ="请重新登录";
                return msg;
            }
            if (string.IsNullOrEmpty(Config.termKey))
            {
                msg = "请重新登录";
                return msg;
            }

            LoginInfo loginInfo = JsonConvert.DeserializeObject<LoginInfo>(loginResult);

            Request request = new Request();
            string resourceText = "appSn=" + Config.appSn + "&cashierId=" + loginInfo.cashierId + "&channelType=01&mchntCd=" + loginInfo.mchntCd + "&shopId=" + loginInfo.shopId;
            string sign = MacHelper.Mac(Config.termKey, resourceText);

            Dictionary<string, object> dic = new Dictionary<string, object>()
            {
                {"appSn",Config.appSn },
                {"cashierId",loginInfo.cashierId },
                {"mchntCd",loginInfo.mchntCd },
                {"shopId",loginInfo.shopId },
                {"channelType","01" },
                {"sign",sign },
                {"openId",openId }
            };


            string response = request.UploadRequest(dic, Config.url + "addFaceImg.action", filePath);
            UploadIconOutput<string> result = JsonConvert.DeserializeObject<UploadIconOutput<string>>(response);
            if (result.resultCode == "000000")
            {
                msg = "";
                return "";
            }
            msg = result.resultMsg;
            return result.resultMsg;
        }

        /// <summary>
        /// On success the return value is bestMatchOpenId and msg is "". In every other case the
        /// return value equals msg, so callers must check msg to tell a match from an error.
        /// </summary>
        public static string SearchFaceAdvance(string filePath, out string msg)
        {
            string loginResult = getItem("cache_login");
            if (string.IsNullOrEmpty(loginResult))
            {
                msg = "请重新登录";
                return msg;
            }
            if (string.IsNullOrEmpty(Config.termKey))
            {
                msg = "请重新登录";
                return msg;
            }

            LoginInfo loginInfo = JsonConvert.DeserializeObject<LoginInfo>(loginResult);

            Request request = new Request();
            string resourceText = "appSn=" + Config.appSn + "&cashierId=" + loginInfo.cashierId + "&channelType=01&mchntCd=" + loginInfo.mchntCd + "&shopId=" + loginInfo.shopId;
            string sign = MacHelper.Mac(Config.termKey, resourceText);

            Dictionary<string, object> dic = new Dictionary<string, object>()
            {
                {"appSn",Config.appSn },
                {"cashierId",loginInfo.cashierId },
                {"mchntCd",loginInfo.mchntCd },
                {"shopId",loginInfo.shopId },
                {"channelType","01" },
                {"sign",sign }
            };


            string response = request.UploadRequest(dic, Config.url + "searchFaceAdvance.action", filePath);
            UploadIconOutput<SearchFaceInfo> result = JsonConvert.DeserializeObject<UploadIconOutput<SearchFaceInfo>>(response);
            // A "000000" code with null data still counts as failure and yields resultMsg.
            if (result.resultCode == "000000" && result.data != null)
            {
                msg = "";
                return result.data.bestMatchOpenId;
            }
            msg = result.resultMsg;
            return result.resultMsg;
        }
    }

    //拍摄返回值
    public class UploadIconOutput<T>
    {
        public T data { get; set; }
        public string resultCode { get; set; }
        public string resultMsg { get; set; }
        public string logId { get; set; }
    }

    public class SearchFaceInfo
    {
        public string bestMatchOpenId { get; set; }
    }

    /// <summary>
    /// Main only singles out VipFace; every other member is passed by name to CameraTool.
    /// </summary>
    public enum FuncType
    {
        VipPhoto,
        GoodsManage,
        VipFace,
        VipFaceAdd,
        Upload,
        Face
    }
}
