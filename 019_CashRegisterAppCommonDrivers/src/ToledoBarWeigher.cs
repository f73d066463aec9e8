/*
 * Sends item (PLU) records to a networked scale through a native task API that works on XML files.
 * sendPlus writes a chain of four files under pluData, each naming the one before it, and starts
 * the task without waiting. It then queries the task's status until the status is Complete or
 * Error. The code type stored for each scale IP by setBarCodeFormat sets the barCode18 flag given
 * to the item data. Work files are deleted afterwards, and files produced from the scale are kept
 * when the task fails.
 */
using CashRegisterApp.Common.Entity;
using Newtonsoft.Json;
using System;
using System.Runtime.InteropServices;
using System.Xml;

namespace CashRegisterApp.Common.Drivers
{
    class ToledoBarWeigher
    {
        #region 托利多ToledoBarWeigher DLL方法

        [DllImport("toledo\\MTScaleAPI.dll", EntryPoint = "ExecuteTaskInFile", CharSet = CharSet.Ansi, CallingConvention = CallingConvention.StdCall)]
        public static extern bool ExecuteTaskInFile(string szTaskID, string szInputFile, string szOutputFile, bool bSynch);
        [DllImport("toledo\\MTScaleAPI.dll", EntryPoint = "QueryTask", CharSet = CharSet.Ansi, CallingConvention = CallingConvention.StdCall)]
        public static extern IntPtr QueryTask(string szInput);
        [DllImport("toledo\\MTScaleAPI.dll", EntryPoint = "Free", CharSet = CharSet.Ansi, CallingConvention = CallingConvention.StdCall)]
        public static extern void Free(IntPtr p);

        /// <summary>
        /// Only stores the code type in saas_bak.dat under a section named by the IP; port is not
        /// used and the result is always true.
        /// </summary>
        public static bool setBarCodeFormat(string ip, int port, string barCodeType)
        {
            var config = new IniHelper(Environment.CurrentDirectory + "\\saas_bak.dat");
            config.WriteIniFile(ip, "codetype", barCodeType);
            return true;
        }

        public static bool sendPlu(string ip, int port, string pluCode, string barCode, string unitAmt,
            string weigherType, string saveDay, string pWeigher, string goodsName)
        {
            return false;
        }

        public static bool sendPlus(string ip, int port, SendPluData[] datas)
        {
            // Appended straight onto BaseDirectory, which normally ends with a path separator.
            var dirPath = AppDomain.CurrentDomain.BaseDirectory + "pluData";
            if (!System.IO.Directory.Exists(dirPath))
            {
                System.IO.Directory.CreateDirectory(dirPath);
            }

            var fileNamePluData = "PluData.xml";
            // The files are written in this order because each later file refers to the one before
            // it by name.
            ToledoPluData.DataExec(datas, checkBarCode18(ip), dirPath, fileNamePluData);

            var fileNamePluCommand = "PluCommand.xml";
            ToledoPluData.CommandExec(fileNamePluData, dirPath, fileNamePluCommand);

            var fileNameDevice = "Device.xml";
            ToledoPluData.DeviceExec(fileNamePluCommand, ip, port, dirPath, fileNameDevice);

            var fileNameTask = "Task.xml";
            // This ID is written into Task.xml and is the one the status query below asks about.
            var taskId = ToledoPluData.TaskExec(fileNameDevice, dirPath, fileNameTask);

            //生成结果文件
            var ret = ExecuteTaskInFile(fileNameTask, dirPath + "\\" + fileNameTask, dirPath + "\\Result.xml", false);
            // On this early return the cleanup step is skipped, so the generated files stay on
            // disk.
            if (ret == false)
            {
                return false;
            }

            var queryStr = "<MTTask><TaskID>" + taskId + "</TaskID><TaskType>98</TaskType></MTTask>";
            string data;
            XmlDocument dxml;
            bool isComplete, isFail;
            // Queries again at once until TaskStatus is Complete or Error, in any letter case;
            // replies without MTTaskResult or TaskStatus just lead to another query.
            while (true)
            {
                IntPtr returnStr = QueryTask(queryStr);
                data = Marshal.PtrToStringAnsi(returnStr);
                // The reply is copied into a managed string before the DLL's own Free releases the
                // native buffer.
                Free(returnStr);
                dxml = new XmlDocument();
                dxml.LoadXml(data);
                if (dxml.SelectSingleNode("MTTaskResult") != null)
                {
                    if (dxml.SelectSingleNode("MTTaskResult").SelectSingleNode("TaskStatus") != null)
                    {
                        isComplete = dxml.SelectSingleNode("MTTaskResult").SelectSingleNode("TaskStatus").InnerText.Equals("Complete", StringComparison.OrdinalIgnoreCase);
                        isFail = dxml.SelectSingleNode("MTTaskResult").SelectSingleNode("TaskStatus").InnerText.Equals("Error", StringComparison.OrdinalIgnoreCase);
                        if (isComplete || isFail)
                        {
                            break;
                        }
                    }
                }
            }
            // The loop exits only when one of the flags is set, so ret ends true for Complete and
            // false for Error.
            if (isComplete)
            {
                ret = true;
            }
            if (isFail)
            {
                ret = false;
            }

            delParamsAndResultFile(ret);
            return ret;
        }
        /// <summary>
        /// 删除参数、结果文件和生成文件
        /// </summary>
        /// <param name="success"></param>
        private static void delParamsAndResultFile(bool success)
        {
            // The pluData files are deleted in every case, and any IO error is swallowed, so
            // cleanup does not change the result of sendPlus.
            try
            {
                var dirPath = AppDomain.CurrentDomain.BaseDirectory + "pluData";
                if (System.IO.Directory.Exists(dirPath))
                {
                    System.IO.Directory.Delete(dirPath, true);
                }

                if (success)//只有成功时删除，失败时保留供排查问题
                {
                    //删除生成文件,控件调用时生成的来自称上的文件
                    var filePath1 = AppDomain.CurrentDomain.BaseDirectory + @"toledo\Data";
                    if (System.IO.Directory.Exists(filePath1))
                    {
                        System.IO.Directory.Delete(filePath1, true);
                    }
                }
            }
            catch
            {
            }
        }

        /// <summary>
        /// True only when the code type stored for this IP is "03" or "07"; an unset or other value
        /// gives false.
        /// </summary>
        private static bool checkBarCode18(string ip)
        {
            var config = new IniHelper(Environment.CurrentDirectory + "\\saas_bak.dat");
            var data = config.ReadIniFile(ip, "codetype");
            if ("03" == data || "07" == data)
            {
                return true;
            }
            return false;
        }

        /// <summary>
        /// Parses the amount as a float and divides by 100 with two decimals; for example "1250"
        /// becomes "12.50".
        /// </summary>
        private static string FenToYuan(string fen)
        {
            return (float.Parse(fen) / 100).ToString("0.00");
        }
        #endregion
    }
}
