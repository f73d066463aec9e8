/*
 * Loads light-pole command bytes from lamp.dat in the current directory, but only when key "flag"
 * in section "channel" is "1". Each of channels 1 to 64 has an open key "O<n>" and a close key
 * "C<n>", and "O99"/"C99" hold the all-channels commands, each stored as a hex string.
 * InitLampChannels must run before GetSendBytes returns anything. Missing or unloaded keys give an
 * empty array.
 */
using System;
using System.Collections.Generic;

namespace CashRegisterApp.Common.Drivers
{
    public class LampChannelDat
    {
        public static bool LampFlag = false;
        public static Dictionary<string, byte[]> ChannelBytes = new Dictionary<string, byte[]>();

        /// <summary>
        /// 初始化灯柱命令
        /// </summary>
        public static void InitLampChannels()
        {
            IniHelper iniHelper = new IniHelper(Environment.CurrentDirectory + @"\lamp.dat");
            LampFlag = iniHelper.ReadIniFile("channel", "flag") == "1";
            // When the flag is off, any commands loaded earlier are left in place.
            if (!LampFlag)
                return;

            // Clearing first lets InitLampChannels run again without Add throwing on duplicate
            // keys.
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
            // Channel 3 with openState 1 gives "O3"; any other openState selects the close
            // command, and all = true replaces the channel with 99.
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
        /// Spaces are removed and each two characters are parsed as base 16, so "A0 01 FF" gives A0
        /// 01 FF. An odd trailing character is dropped, and a non-hex pair throws FormatException.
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
