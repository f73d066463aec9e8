/*
 * Builds a machine serial from hardware identifiers read through WMI. GetAppSn hashes the
 * baseboard serial joined with the first disk serial and keeps 12 hex characters. When the
 * baseboard serial is blank or a known placeholder, GetNewSn also mixes in the system UUID and the
 * sorted MAC addresses of IP-enabled adapters, and prefixes "W". Each WMI reader swallows its
 * errors and returns an empty string or list, so a failed query changes the serial instead of
 * throwing.
 */
using System;
using System.Collections.Generic;
using System.Management;

namespace CashRegisterApp.Common.Tools
{
    public class ComputerHelper
    {

        /// <summary>
        /// Returns true when the baseboard serial cannot identify a machine. That covers blank
        /// values, values equal to "default string", "defaultstring" or "empty" (trimmed,
        /// case-insensitive), and values containing "O.E.M" (case-sensitive).
        /// </summary>
        private static bool BaseIdError(string baseId)
        {
            if (string.IsNullOrWhiteSpace(baseId))
            {
                return true;
            }

            if ("default string".ToUpper().Equals(baseId.Trim().ToUpper()))
            {
                return true;
            }

            if ("defaultstring".ToUpper().Equals(baseId.Trim().ToUpper()))
            {
                return true;
            }

            if ("empty".ToUpper().Equals(baseId.Trim().ToUpper()))
            {
                return true;
            }

            if (baseId.Contains("O.E.M"))
            {
                return true;
            }

            return false;
        }

        public static string GetAppSn()
        {
            string sn = "NONE";
            string baseId = GetBaseBoardInfo();
            string diskId = GetHardDiskID();
            // "NONE" is returned only when both serials are blank together. For example, baseboard
            // "" with disk "S123" continues, and BaseIdError then routes the call to GetNewSn.
            if (string.IsNullOrWhiteSpace(baseId + diskId))
            {
                return sn;
            }

            if (BaseIdError(baseId))
            {
                return GetNewSn(baseId, diskId);
            }
            else
            {
                // DecryptMD5 returns 32 hex characters, and Substring(8, 12) keeps characters 8
                // through 19. For example, "0123456789ABCDEF0123456789ABCDEF" gives
                // "89ABCDEF0123".
                return DecryptHelper.DecryptMD5(baseId + diskId).Substring(8, 12).ToUpper();
            }
        }

        private static string GetNewSn(string baseId, string diskId)
        {

            string uuid = GetUUID();
            // GetMacByWMI sorts the MACs, so the order in which adapters are enumerated does not
            // change the serial. Adding or removing an IP-enabled adapter does change it.
            var macList = GetMacByWMI();
            foreach (var item in macList)
            {
                uuid += item;
            }

            // The "W" prefix makes these serials 13 characters long, which sets them apart from
            // the 12-character form.
            return "W" + DecryptHelper.DecryptMD5(baseId + diskId + uuid).Substring(8, 12).ToUpper();
        }


        /// <summary>
        /// Returns true once WMI yields at least one Win32_ComputerSystemProduct row. Any
        /// exception, or an empty result, gives false.
        /// </summary>
        public static bool IsWmiReady()
        {
            try
            {

                var managementObjectSearcher = new ManagementObjectSearcher("select UUID from Win32_ComputerSystemProduct");
                foreach (var mo in managementObjectSearcher.Get())
                {
                    return true;
                }
            }
            catch
            {
            }

            return false;
        }

        /// <summary>
        /// 主板序列号
        /// </summary>
        /// <returns></returns>
        private static string GetBaseBoardInfo()
        {
            string strMacAddress = "";
            try
            {
                //首先需应用System.Management,这是一组查询并取系统硬件信息类的接口

                ManagementClass cimobject = new ManagementClass("Win32_BaseBoard");

                ManagementObjectCollection moc = cimobject.GetInstances();

                foreach (ManagementObject mo in moc)
                {
                    // Only the first baseboard instance is read. A null SerialNumber throws on
                    // ToString; the catch swallows it and the result stays "".
                    strMacAddress = mo.Properties["SerialNumber"].Value.ToString();
                    break;
                }
            }
            catch
            {
            }

            return strMacAddress;
        }

        /// <summary>
        /// 获取硬盘ID
        /// </summary>
        /// <returns></returns>
        private static string GetHardDiskID()
        {
            string HDid = "";
            try
            {
                ManagementObjectSearcher searcher = new ManagementObjectSearcher("select * from Win32_PhysicalMedia");

                foreach (ManagementObject mo in searcher.Get())
                {
                    // Reads only the first physical media entry, trimmed. Any failure leaves the
                    // empty string.
                    HDid = ((ManagementObject)mo)["SerialNumber"].ToString().Trim();
                    break;
                }
                return HDid;
            }
            catch
            {
            }
            return HDid;
        }

        public static List<string> GetMacByWMI()
        {
            List<string> macList = new List<string>();
            try
            {
                string strMac = "";

                ManagementClass mc = new ManagementClass("Win32_NetworkAdapterConfiguration");
                foreach (ManagementObject mo in mc.GetInstances())
                {
                    // Adapters without IP enabled are skipped, so their MACs never reach the
                    // serial.
                    if ((bool)mo["IPEnabled"])
                    {
                        strMac = mo["MacAddress"].ToString();
                        macList.Add(strMac);
                    }
                }
            }
            catch { }
            // Sorting also runs after a failed query, so whatever entries were collected are still
            // returned in a stable order.
            macList.Sort();
            return macList;
        }

        public static string GetUUID()
        {
            string HDid = "";
            try
            {
                ManagementObjectSearcher searcher = new ManagementObjectSearcher("select * from Win32_ComputerSystemProduct");

                foreach (ManagementObject mo in searcher.Get())
                {
                    HDid = ((ManagementObject)mo)["UUID"].ToString().Trim();
                    break;
                }
                return HDid;
            }
            catch
            {
            }
            return HDid;
        }

        public static bool IsWindows7()
        {
            // NT version 6.1 covers both Windows 7 and Windows Server 2008 R2, so this returns
            // true on either.
            return Environment.OSVersion.Platform == PlatformID.Win32NT
                && Environment.OSVersion.Version.Major == 6
                && Environment.OSVersion.Version.Minor == 1;
        }
    }
}
