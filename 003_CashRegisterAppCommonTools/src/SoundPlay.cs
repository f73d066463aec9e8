/*
 * Queues voice prompts as wave-file paths and plays them one after another on a background thread,
 * so callers return at once. PlaySoundChar turns each numeric token into clip names (a
 * digit-and-unit breakdown by default, or English or Indonesian word lists) and each other token
 * into one clip name. PlaySoundFileName resolves each name to a path and appends it to the list
 * shared under _locker. The worker started by the static constructor takes paths from the front
 * and plays them synchronously. Language and player choice are read once from INI files and then
 * cached.
 */
using System;
using System.IO;
using System.Runtime.InteropServices;
using System.Text;
using System.Media;
using System.Collections.Generic;
using System.Threading;
using CashRegisterApp.Common.Tools;

namespace CashRegisterApp.Common.Tools
{
    public class SoundPlay
    {
        /// <summary>
        /// Guards filePaths, which callers append to and the worker thread removes from.
        /// </summary>
        private static object _locker = new object();

        /// <summary>
        /// First-in first-out list of full wave paths waiting to be played.
        /// </summary>
        private static List<string> filePaths = null;
        private static Thread ThreadExec = null;

        /// <summary>
        /// Cached result of CheckPlayerMedia; it is only meaningful once PlayerMediaInited is true.
        /// </summary>
        private static bool PlayerMedia = false;
        private static bool PlayerMediaInited = false;
        /// <summary>
        /// Cached language code from getLanguage; an empty string selects the default
        /// digit-and-unit reading.
        /// </summary>
        private static string lang = "";
        private static bool isLangInited = false;

        static SoundPlay()
        {

            filePaths = new List<string>();
            // The worker starts on first use of any static member of the class. Being a background
            // thread, it does not keep the process alive.
            ThreadExec = new Thread(new ThreadStart(ThreadExecHandler));
            ThreadExec.IsBackground = true;
            ThreadExec.Priority = System.Threading.ThreadPriority.Lowest;
            ThreadExec.Start();
        }

        /// <summary>
        /// 线程执行
        /// </summary>
        private static void ThreadExecHandler()
        {
            string filePath = null;

            // Polls every 5 ms. Because PlaySound blocks until a clip ends, clips never overlap.
            while (true)
            {
                filePath = ReadFromList();
                if (filePath != null)
                {
                    PlaySound(filePath);
                }
                Thread.Sleep(5);
            }
        }

        /// <summary>
        /// 读一个
        /// </summary>
        /// <returns></returns>
        private static string ReadFromList()
        {
            string filePath = null;
            // Removes the head under the lock so a concurrent PlaySoundFileName cannot change the
            // list mid-read; returns null when empty.
            lock (_locker)
            {
                if (filePaths != null && filePaths.Count > 0)
                {
                    filePath = filePaths[0];
                    filePaths.RemoveAt(0);
                    return filePath;
                }
            }

            return filePath;
        }
        /// <summary>
        /// 获取金额数据源
        /// </summary>
        /// <param name="m"></param>
        /// <returns></returns>
        private static string[] GetMoneySoundNames(double m)
        {
            // Example m=1205.5: the raw list is 1,q,2,b,0,s,5,.,5 and the result is
            // 1,tran_thousand,2,tran_hundred,0,5,.,5. A second decimal digit of 0 is dropped.
            List<string> sourcePlayNameList = new List<string>();

            //根据规范进行转换
            if (m < 1)
            {
                string mStr = m.ToString();
                for (int i = 0; i < mStr.Length; i++)
                {
                    char c = mStr[i];
                    sourcePlayNameList.Add(c.ToString());
                }
                return sourcePlayNameList.ToArray();
            }

            int w = (int)m / 10000;
            if (w > 0)
            {
                // Ten-thousands are spoken by recursion on the quotient. For m=25000 this gives
                // 2,tran_ten_thousand,5,tran_thousand once the zeros are trimmed.
                sourcePlayNameList.AddRange(GetMoneySoundNames(w));
                sourcePlayNameList.Add("w");
            }
            int q = ((int)m % 10000) / 1000;
            sourcePlayNameList.Add(q.ToString());
            sourcePlayNameList.Add("q");

            int b = ((int)m % 1000) / 100;
            sourcePlayNameList.Add(b.ToString());
            sourcePlayNameList.Add("b");

            int s = ((int)m % 100) / 10;
            sourcePlayNameList.Add(s.ToString());
            sourcePlayNameList.Add("s");

            int g = ((int)m % 10);
            if (g > 0) { sourcePlayNameList.Add(g.ToString()); }

            double ms = m - (int)m;
            if (ms > 0)
            {
                sourcePlayNameList.Add(".");
                string ss = ms.ToString("0.00");
                sourcePlayNameList.Add(ss[2].ToString());
                if (Convert.ToInt32(ss[3].ToString()) > 0)
                {
                    sourcePlayNameList.Add(ss[3].ToString());
                }
            }

            //格式化
            List<string> strPlayList = new List<string>();
            // Drops zeros and units that follow a zero or start the list, so 35 reads
            // 3,tran_ten,5. A "." after a kept zero replaces that zero, so 100.5 reads
            // 1,tran_hundred,.,5.
            for (int i = 0; i < sourcePlayNameList.Count; i++)
            {
                string prevStr = strPlayList.Count > 0 ? strPlayList[strPlayList.Count - 1] : "0";

                if (prevStr != "0" || !(sourcePlayNameList[i] == "0" || sourcePlayNameList[i] == "w" || sourcePlayNameList[i] == "q" || sourcePlayNameList[i] == "b" || sourcePlayNameList[i] == "s"))
                {
                    if (prevStr == "0" && strPlayList.Count > 0 && sourcePlayNameList[i] == ".")
                    {
                        strPlayList[strPlayList.Count - 1] = ".";
                    }
                    else
                    {
                        string str = sourcePlayNameList[i];
                        switch (sourcePlayNameList[i])
                        {
                            case "w": str = "tran_ten_thousand"; break;
                            case "q": str = "tran_thousand"; break;
                            case "b": str = "tran_hundred"; break;
                            case "s": str = "tran_ten"; break;
                        }
                        strPlayList.Add(str);
                    }
                }
            }

            // A single trailing zero is removed: 100 ends as 1,tran_hundred.
            if (strPlayList[strPlayList.Count - 1] == "0")
            {
                strPlayList.RemoveAt(strPlayList.Count - 1);
            }
            // A leading one before ten is dropped, so 15 reads tran_ten,5.
            if (strPlayList.Count > 1 && strPlayList[0] == "1" && strPlayList[1] == "tran_ten")
            {
                strPlayList.RemoveAt(0);
            }
            return strPlayList.ToArray();

        }
        /// <summary>
        /// 播出汉字
        /// </summary>
        /// <param name="playStr"></param>
        public static void PlaySoundChar(string[] playStr, string soundIdx = "")
        {

            // Each token is either spoken as a number, when double.TryParse accepts it, or queued
            // as a clip name as it stands.
            for (int i = 0; i < playStr.Length; i++)
            {
                //转换成声音播出
                double playNumber = 0;
                if (double.TryParse(playStr[i], out playNumber))
                {
                    string[] playNames = null;

                    string language = getLanguage();
                    // soundIdx "100" forces English and "101" forces Indonesian, overriding the
                    // cached language for this call only.
                    if (soundIdx == "100")
                    {
                        language = "EN";
                    }
                    else if (soundIdx == "101")
                    {
                        language = "ID";
                    }
                    //当前设置文件
                    if (string.IsNullOrEmpty(language))
                    {
                        playNames = GetMoneySoundNames(playNumber);
                    }
                    else
                    {
                        switch (language)
                        {
                            // The converters' output is split on single spaces, and each word is
                            // queued as one clip name.
                            case "EN": playNames = EnglishSound.ConvertNumberToWords(playStr[i], "", "Cent").Split(' '); break;
                            case "ID": playNames = IndonesianSound.Convert(playStr[i]).Split(' '); break;
                            default: playNames = GetMoneySoundNames(playNumber); break;
                        }
                    }

                    foreach (string onePlayName in playNames)
                    {
                        PlaySoundFileName(onePlayName, soundIdx);
                    }
                }
                else
                {
                    PlaySoundFileName(playStr[i], soundIdx);
                }
            }
        }
        /// <summary>
        /// 根据名称播出
        /// </summary>
        /// <param name="FileName"></param>
        public static void PlaySoundFileName(string FileName, string soundIdx = "")
        {
            // Both the name and the folder choice go into the path.
            FileName = ReplaceSoundFileName(FileName);

            string language = getLanguage();
            if (soundIdx == "100")
            {
                language = "EN";
            }
            else if(soundIdx=="101")
            {
                language = "ID";
            }

            // Any other non-empty soundIdx adds a subfolder. For example, language "EN" and
            // soundIdx "100" with name "five" give sound\EN\five.wav under the base directory.
            string idxDir = (soundIdx == "100" || soundIdx == "101") ? "" :(string.IsNullOrEmpty(soundIdx) ? "" : (soundIdx + "\\"));
            string filePath = AppDomain.CurrentDomain.BaseDirectory + "sound\\" + language + "\\"+ idxDir + FileName + ".wav";

            lock (_locker)
            {
                // When the language-specific clip is absent, sound\goods is tried. The path is
                // queued even if that file is also missing; PlaySound then skips it.
                if (!File.Exists(filePath))
                {
                    filePath = AppDomain.CurrentDomain.BaseDirectory + "sound\\goods\\" + FileName + ".wav";
                }
                filePaths.Add(filePath);
            }
        }
        /// <summary>
        /// 将声音文件名替换成正常文件名
        /// </summary>
        /// <param name="fileName"></param>
        /// <returns></returns>
        public static string ReplaceSoundFileName(string fileName)
        {
            // Removes backslashes, slashes and asterisks, so a name cannot reach into another
            // folder.
            return fileName.Replace("\\", "").Replace("/", "").Replace("*", "");
        }

        /// <summary>
        /// 播放语音
        /// </summary>
        /// <param name="filePath"></param>
        public static void PlaySound(string filePath)
        {
            if (File.Exists(filePath))
            {
                // A config value of "1" selects SoundPlayer. Otherwise winmm's PlaySound is called
                // with the flag value given here.
                if (CheckPlayerMedia())
                {
                    try
                    {
                        using (SoundPlayer sound = new SoundPlayer())
                        {
                            sound.SoundLocation = filePath;
                            sound.Load();
                            sound.PlaySync();
                        }
                    }
                    catch (InvalidOperationException)
                    {
                        // A clip that is not a valid wave file is skipped like a missing one.
                    }
                }
                else
                {
                    SoundPlay.Audio.PlaySound(filePath, IntPtr.Zero, 0x00020000);
                }
            }
        }
        /// <summary>
        /// 检测配置
        /// </summary>
        /// <returns></returns>
        private static bool CheckPlayerMedia()
        {
            // The config file is read on the first call only; later changes to it need a restart.
            if (!PlayerMediaInited)
            {
                IniHelper iniHelper = new IniHelper(AppDomain.CurrentDomain.BaseDirectory + "\\saas_bak.dat");
                PlayerMedia = (iniHelper.ReadIniFile("saas", "playerMedia") == "1");
                PlayerMediaInited = true;
            }
            return PlayerMedia;
        }
        /// <summary>
        /// Direct winmm entry points; PlaySound is the player used when playerMedia is not "1".
        /// </summary>
        public class Audio
        {
            [DllImport("winmm", EntryPoint = "PlaySound")]
            public static extern bool PlaySound(string szSound, IntPtr hMod, int flags);

            [DllImport("winmm", EntryPoint = "waveOutSetVolume")]
            public static extern long waveOutSetVolume(uint deviceID, uint Volume);

            [DllImport("winmm", EntryPoint = "waveOutGetVolume")]
            public static extern long waveOutGetVolume(uint deviceID, out uint Volume);
        }
        private static string getLanguage()
        {
            if (isLangInited)
            {
                return lang;
            }
            // The flag is set before reading, so the skin config is consulted at most once per
            // process.
            isLangInited = true;

            string language = getSkinConfig("language");



            // "cht" and "zh", in any letter case, map to the empty code, so Chinese uses the
            // default number reading.
            if (language.ToLower() == "cht" || language.ToLower() == "zh")
            {
                language = "";
            }

            lang = language;

            if (string.IsNullOrEmpty(language))
            {
                lang = "";
                return "";
            }
            return language;
        }

        private static string getSkinConfig(string key)
        {
            string skinDir = AppDomain.CurrentDomain.BaseDirectory + "\\" + "skin";
            // With no skin folder, the language is empty.
            if (!Directory.Exists(skinDir))
            {
                return "";
            }
            IniHelper iniHelper = new IniHelper(skinDir + "\\skin.ini");
            return iniHelper.ReadIniFile("config", key);
        }
    }
}
