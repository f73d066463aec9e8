/*
 * Supplies light-pole command bytes read from lampqc.dat in the current directory, using the same
 * O<n>/C<n> and O99/C99 keys for channels 1 to 64. There is no enable flag. The table loads itself
 * on the first GetSendBytes call and, since it always holds 130 entries afterwards, it is never
 * reloaded during the process, so file edits take effect only after a restart.
 */
using System;
using System.Collections.Generic;

namespace CashRegisterApp.Common.Drivers
{
    public class LampQingcui
    {
        public static Dictionary<string, byte[]> ChannelBytes = new Dictionary<string, byte[]>();

        /// <summary>
        /// 初始化灯柱命令
        /// </summary>
        public static void InitLampChannels()
        {
            // Once loaded, the table is kept, which also stops Add from throwing on keys that
            // already exist.
            if (ChannelBytes.Count > 0)
                return;
            IniHelper iniHelper = new IniHelper(Environment.CurrentDirectory + @"\lampqc.dat");
            ChannelBytes.Clear();
            for (int i = 0; i < 64; i++)
            {
                string Okey = "O" + (i + 1).ToString();
                ChannelBytes.Add(Okey, GetByteArr(iniHelper.ReadIniFile("channel", Okey)));
                string Ckey = "C" + (i + 1).ToString();
                ChannelBytes.Add(Ckey, GetByteArr(iniHelper.ReadIniFile("channel", Ckey)));
            }
            string Ok = "O99";
            ChannelBytes.Add(Ok, GetByteArr(iniHelper.ReadIniFile("channel", Ok)));
            string Ck = "C99";
            ChannelBytes.Add(Ck, GetByteArr(iniHelper.ReadIniFile("channel", Ck)));
        }

        /// <summary>
        /// 取得灯柱发送命令
        /// </summary>
        /// <param name="channel"></param>
        /// <param name="openState"></param>
        /// <returns></returns>
        public static byte[] GetSendBytes(int channel, int openState, bool all)
        {
            // Loading on demand means callers never have to initialise the table first.
            InitLampChannels();
            string key = (openState == 1 ? "O" : "C") + channel.ToString();
            if (all)
                key = (openState == 1 ? "O" : "C") + "99";
            return ChannelBytes.ContainsKey(key) ? ChannelBytes[key] : new byte[0];
        }

        private static byte[] GetByteArr(string v)
        {
            if (string.IsNullOrEmpty(v))
                return new byte[0];
            return HexStringToByte(v);
        }

        /// <summary>
        /// Same parsing as the hex strings of the other lamp table: spaces stripped, base-16 pairs,
        /// an odd last character dropped, and a FormatException on a bad pair.
        /// </summary>
        private static byte[] HexStringToByte(string hs)
        {
            hs = hs.Replace(" ", "");
            string stmp = "";
            byte[] bt = new byte[hs.Length / 2];
            for (int i = 0; i < hs.Length / 2; i++)
            {
                stmp = hs.Substring(i * 2, 2);
                bt[i] = Convert.ToByte(stmp, 16);
            }
            return bt;
        }
    }
}
