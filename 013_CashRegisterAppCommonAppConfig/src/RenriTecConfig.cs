/*
 * Provides language and configuration helpers backed by two INI files in the application
 * directory: saas_bak.dat (the "custom" section and a base64-encoded currency symbol) and
 * skin\skin.ini (the "config" section). The static constructor runs initZh once, on first use of
 * the class, and only when skin.ini names a language. In that case it resolves the language id,
 * writes it back in upper case and rebuilds zh.css with an optional font. It also copies
 * language-specific pts resources, loads the translation map from the language's json file and
 * seeds the list of used strings from zh.json. The zh extension translates simplified-Chinese text
 * through that map. Unknown text is recorded by zhNone, and zhSave writes the recorded strings out
 * as zh.json. Every returned text has "￥" replaced by the current currency symbol.
 */
using CashRegisterApp.Common.DataAccess;
using CashRegisterApp.Common.NetWork;
using CashRegisterApp.Common.Tools;
using CashRegisterApp.Common.TransData;
using Newtonsoft.Json;
using System;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using System.Text;

namespace CashRegisterApp.Common.AppConfig
{
    public static class RenriTecConfig
    {
		/// <summary>
		/// 货币符号，程序内容中的"￥"替换为此符号
		/// </summary>
		private static string RMBStr = "￥";
		/// <summary>
		/// 语言ID
		/// </summary>
		private static string _langId = null;
		/// <summary>
		/// 已使用的简体中文语言集
		/// </summary>
		private static List<string> zhvList = new List<string>();
		/// <summary>
		/// 配置文件中当前语言的简体中文语言集
		/// </summary>
		private static SortedList<string, string> langZhvList = new SortedList<string, string>();

		/// <summary>
		/// 配置app类型时是否已经初始化
		/// </summary>
		private static bool appTypeInit = false;
		/// <summary>
		/// 程序类型 91-下发版
		/// </summary>
		private static string appType = string.Empty;

		/// <summary>
		/// Runs before any member is used, so zh() always sees the loaded map. RMBStr, however,
		/// keeps "￥" until setRmbString or getRmbString is called.
		/// </summary>
		static RenriTecConfig()
		{
			initZh();
		}



		/// <summary>
		/// 设置货币字符串并保存
		/// </summary>
		public static void setRmbString(string rmbStr)
		{
			// The in-memory symbol changes at once; the saved copy is base64-encoded under the
			// RmbStr section.
			RMBStr = rmbStr;

			rmbStr = IniHelper.EncodeToBase64(rmbStr);
			IniHelper bak = new IniHelper(AppDomain.CurrentDomain.BaseDirectory + "\\" + "saas_bak.dat");
			bak.WriteIniFile("RmbStr", "value", rmbStr);
		}
		/// <summary>
		/// 获取货币字符串，用于程序内容使用RMBStr
		/// </summary>
		public static string getRmbString(string spSign)
		{
			// Precedence is: a non-blank spSign, then the decoded saved value, then whatever
			// RMBStr already holds. spSign itself is not persisted. Example: spSign "" with "$"
			// saved returns "$".
			IniHelper bak = new IniHelper(AppDomain.CurrentDomain.BaseDirectory + "\\" + "saas_bak.dat");
			string rmbStr = bak.ReadIniFile("RmbStr", "value");
			if (!string.IsNullOrWhiteSpace(spSign))
			{
				RMBStr = spSign;
			}
			else if (!string.IsNullOrWhiteSpace(rmbStr))
			{
				rmbStr = IniHelper.DecodeFromBase64(rmbStr);
				RMBStr = rmbStr;
			}

			return RMBStr;
		}
		/// <summary>
		/// 获取语言标记
		/// </summary>
		/// <returns></returns>
		public static string getLangId()
        {
			// The result is cached after the first call. The "language" key in saas_bak.dat wins
			// over "Language" in skin.ini.
			if (_langId == null)
			{
				_langId = getCustomConfig("language");
				if (string.IsNullOrEmpty(_langId))
				{
					_langId = getSkinConfig("Language");
				}

				if (!string.IsNullOrEmpty(_langId))
				{
					_langId = _langId.ToLower();
				}
			}
			return _langId.ToLower();
        }
		/// <summary>
		/// 设置语言标志
		/// </summary>
		/// <param name="langId">语言标志</param>
		public static void setLangId(string langId)
        {
			// Only the cache and saas_bak.dat are updated. The translation map was loaded in the
			// static constructor, so zh() keeps returning the old language until restart, while
			// zhJson reads the new file at once.
			_langId = langId;

			setCustomConfig("language", langId);
		}
		/// <summary>
		/// 程序使用的简体中文，处理语言替换
		/// </summary>
		/// <param name="v"></param>
		/// <returns></returns>
		public static string zhNone(string v)
        {
            // Each distinct string is recorded once. The linear Contains check keeps the list free
            // of duplicates.
            if (!zhvList.Contains(v))
            {
                zhvList.Add(v);
            }

            return v.Replace("￥", RMBStr);
        }
        /// <summary>
        /// 保存简体中文语言下的使用集合
        /// </summary>
        public static void zhSave()
        {
            // When nothing was recorded, any existing zh.json is left untouched.
            if(zhvList.Count == 0)
            {
                return;
            }

            // Sorting keeps the saved file in a stable order. Each entry maps a string to itself,
            // giving a template that can be translated later.
            zhvList.Sort();

            ZhConfig conf = new ZhConfig();
            conf.langDesc = "简体中文";
            conf.zhvs = new List<Zhv>();
            for (int i = 0; i < zhvList.Count; i++)
            {
                conf.zhvs.Add(new Zhv() { k = zhvList[i], v = zhvList[i] });
            }

            string dir = AppDomain.CurrentDomain.BaseDirectory + "\\html\\base\\zh\\";
            if (!Directory.Exists(dir))
            {
                Directory.CreateDirectory(dir);
            }
            // The old file is removed before the new JSON is written in UTF-8.
            File.Delete(dir + "zh.json");
            File.WriteAllText(dir + "zh.json", JsonConvert.SerializeObject(conf), Encoding.UTF8);
        }
        /// <summary>
        /// Does nothing when skin.ini has no language set. The translation map then stays empty, so
        /// zh() sends every string through zhNone.
        /// </summary>
        private static void initZh()
        {
            //没初始化语言变量的不处理
            if (string.IsNullOrEmpty(getSkinConfig("language")))
            {
                return;
            }
            // Without a language id, the default lang.json is loaded instead of a per-language
            // file.
            string dir = AppDomain.CurrentDomain.BaseDirectory + "\\html\\base\\lang\\lang.json";
            if (!string.IsNullOrEmpty(getLangId()))
            {
                dir = AppDomain.CurrentDomain.BaseDirectory + "\\html\\base\\lang\\" + getLangId() + ".json";

				IniHelper skin = new IniHelper(AppDomain.CurrentDomain.BaseDirectory + "\\skin\\" + "skin.ini");
				// Writes the resolved id back to skin.ini in upper case.
				skin.WriteIniFile("config", "language", getLangId().ToUpper());


                #region 处理样式文件css
                try
                {
                    // Languages in Request.cssLangList get zh_en.css copied over zh.css; others
                    // get an empty zh.css. Any exception in this block is swallowed, leaving
                    // zh.css as far as it got.
                    if (Request.cssLangList.Contains(getLangId()))
                    {
                        File.Copy(AppDomain.CurrentDomain.BaseDirectory + "\\" + "html\\base\\css\\zh_en.css", AppDomain.CurrentDomain.BaseDirectory + "\\" + "html\\base\\css\\zh.css", true);
                    }
                    else
                    {
                        File.WriteAllText(AppDomain.CurrentDomain.BaseDirectory + "\\" + "html\\base\\css\\zh.css", "");
                    }

                    #region //切换语言并自定义字体
                    LangConfigItem langConfigItem = Request.langConfigItems.FirstOrDefault(x => x.k == getLangId());
                    if (!string.IsNullOrEmpty(langConfigItem.fontName))
                    {
                        // Forces the language font onto every element, then restores FontAwesome
                        // for .fa so icon glyphs still render.
                        File.AppendAllText(AppDomain.CurrentDomain.BaseDirectory + "\\html\\base\\css\\zh.css", "* * {\r\n    font-family: '" + langConfigItem.fontName + "' !important;\r\n}\r\n\r\n.fa {\r\n    font-family: 'FontAwesome' !important;\r\n}", Encoding.UTF8);
                    }
                    #endregion
                }
                catch (Exception)
                {
                }


				#endregion

                #region 语言资源目录
                try
                {
					// Per-language resources under pts\zhpts\<lang> are merged over pts,
					// overwriting files with the same name.
					string src = AppDomain.CurrentDomain.BaseDirectory + "\\pts\\" + "zhpts\\" + getLangId();
					if (Directory.Exists(src))
					{
                        CopyDirectory(src, AppDomain.CurrentDomain.BaseDirectory + "\\" + "pts");
					}
				}
				catch (Exception)
				{
				}
				#endregion
			}

            // A missing file leaves the map empty. For duplicate keys, the first entry wins.
            if (File.Exists(dir))
            {
                string json = File.ReadAllText(dir, Encoding.UTF8);
                ZhConfig conf1 = JsonConvert.DeserializeObject<ZhConfig>(json);
                for (int i = 0; i < conf1.zhvs.Count; i++)
                {
                    if (!langZhvList.ContainsKey(conf1.zhvs[i].k))
                    {
                        langZhvList.Add(conf1.zhvs[i].k, conf1.zhvs[i].v);
                    }
                }
            }

            //为zh上已使用的简体中文初始化集合
            string zhFile = AppDomain.CurrentDomain.BaseDirectory + "\\html\\base\\zh\\zh.json";
            // Seeding from the existing zh.json means zhSave keeps strings recorded in earlier
            // runs.
            if (File.Exists(zhFile))
            {
                string json = File.ReadAllText(zhFile, Encoding.UTF8);
                ZhConfig conf1 = JsonConvert.DeserializeObject<ZhConfig>(json);
                for (int i = 0; i < conf1.zhvs.Count; i++)
                {
                    if (!zhvList.Contains(conf1.zhvs[i].k))
                    {
                        zhvList.Add(conf1.zhvs[i].k);
                    }
                }
            } 
        }
        /// <summary>
        /// 把简体转换成当前语言集的文本
        /// </summary>
        /// <param name="v">简体中文</param>
        /// <returns></returns>
        public static string zh(this string v)
        {
            // There are three cases. An unknown string is recorded and returned with "￥" replaced.
            // A key mapped to empty is returned unchanged, without replacement. Otherwise the
            // translation is returned with "￥" replaced.
            if (!langZhvList.ContainsKey(v))
            {
                return zhNone(v);
            }

            if (string.IsNullOrEmpty(langZhvList[v]))
            {
                return v;
            }
            return langZhvList[v].Replace("￥", RMBStr);
        }
        /// <summary>
        /// Returns the raw JSON of the current language's file (or lang.json), or "" when it does
        /// not exist.
        /// </summary>
        public static string zhJson()
        {
            string dir = AppDomain.CurrentDomain.BaseDirectory + "\\html\\base\\lang\\lang.json";
            if (!string.IsNullOrEmpty(getLangId()))
            {
				dir = AppDomain.CurrentDomain.BaseDirectory + "\\html\\base\\lang\\" + getLangId() + ".json";
			}
            if (File.Exists(dir))
            {
                return File.ReadAllText(dir, Encoding.UTF8);
            }

            return "";
        }

        /// <summary>
        /// 并不绑定lang任何配置，有些地方想只定义一份，或者如果lang没有的情况下定义一份
        /// </summary>
        /// <param name="key"></param>
        /// <returns></returns>
        public static string getCustomConfig(string key, string node = "")
        {
            // Reads saas_bak.dat; an empty node means the "custom" section.
            if (string.IsNullOrEmpty(node))
            {
                node = "custom";
            }
            IniHelper bak1 = new IniHelper(AppDomain.CurrentDomain.BaseDirectory + "\\" + "saas_bak.dat");
            string val = bak1.ReadIniFile(node, key);
            return val;
        }
        /// <summary>
        /// 并不绑定lang任何配置，有些地方想只定义一份，或者如果lang没有的情况下定义一份
        /// </summary>
        /// <param name="key"></param>
        /// <param name="value"></param>
        public static void setCustomConfig(string key, string value, string node = "")
        {
            if (string.IsNullOrEmpty(node))
            {
                node = "custom";
            }
            IniHelper bak1 = new IniHelper(AppDomain.CurrentDomain.BaseDirectory + "\\" + "saas_bak.dat");
            bak1.WriteIniFile(node, key, value);
        }
        /// <summary>
        /// 设置换肤配置项
        /// </summary>
        /// <param name="key"></param>
        /// <param name="value"></param>
        public static void setSkinConfig(string key, string value, string node = "")
        {
            // An empty node means "config". That is the only section getSkinConfig reads, so
            // values written under another node are not returned by it.
            if (string.IsNullOrEmpty(node))
            {
                node = "config";
            }

            // This writes skin\skin.ini, the same file that getSkinConfig reads.
            IniHelper skin = new IniHelper(AppDomain.CurrentDomain.BaseDirectory + "\\skin\\" + "skin.ini");
            skin.WriteIniFile(node, key, value);
        }

        /// <summary>
        /// Merges recursively into destPath: it creates missing folders and overwrites same-named
        /// files, but never deletes anything in the destination.
        /// </summary>
        private static void CopyDirectory(string srcPath, string destPath)
        {
            if (!Directory.Exists(srcPath))
            {
                return;
            }

            if (!Directory.Exists(destPath))
            {
                Directory.CreateDirectory(destPath);
            }

            DirectoryInfo dir = new DirectoryInfo(srcPath);
            FileSystemInfo[] fileinfo = dir.GetFileSystemInfos();  //获取目录下（不包含子目录）的文件和子目录
            foreach (FileSystemInfo i in fileinfo)
            {
                if (i is DirectoryInfo)     //判断是否文件夹
                {
                    if (!Directory.Exists(destPath + "\\" + i.Name))
                    {
                        Directory.CreateDirectory(destPath + "\\" + i.Name);   //目标目录下不存在此文件夹即创建子文件夹
                    }
                    CopyDirectory(i.FullName, destPath + "\\" + i.Name);    //递归调用复制子文件夹
                }
                else
                {
                    File.Copy(i.FullName, destPath + "\\" + i.Name, true);      //不是文件夹即复制文件，true表示可以覆盖同名文件
                }
            }
        }

        /// <summary>
        /// versionType is read once and cached. A later change in skin.ini is not seen until
        /// restart. "91" marks the distributed build described on the appType field.
        /// </summary>
        public static bool IsMxIpos()
        {
            if (!appTypeInit)
			{
                appTypeInit = true;
				appType = getSkinConfig("versionType");
			}

            return "91".Equals(appType);
        }
		/// <summary>
		/// 获取可见的应用名称
		/// </summary>
		/// <returns></returns>
		public static string getAppName()
		{
            // Without a skin folder, the built-in default name is returned through zh(). Otherwise
            // appname from skin.ini is passed through zh() as well.
            string path = AppDomain.CurrentDomain.BaseDirectory + "\\skin";
            if (!Directory.Exists(path))
            {
                return zh("富掌柜收银");
            }

			IniHelper skin = new IniHelper(path + "\\skin.ini");
            string appname = skin.ReadIniFile("config", "appname");
            if (string.IsNullOrEmpty(appname)) appname = zh("富掌柜收银");
            return zh(appname);
		}


		/// <summary>
		/// 获取换肤配置项
		/// </summary>
		/// <returns></returns>
		public static string getSkinConfig(string key)
		{
			// Returns "" when the skin folder is missing; otherwise reads the key from the
			// "config" section only.
			string path = AppDomain.CurrentDomain.BaseDirectory + "\\skin";
			if (!Directory.Exists(path))
			{
				return "";
			}

			IniHelper skin = new IniHelper(path + "\\skin.ini");
			return skin.ReadIniFile("config", key);
		}


		/// <summary>
		/// One translation entry: k is the simplified-Chinese source text and v is the text shown
		/// for the current language.
		/// </summary>
		public class Zhv
        {
            public string k { get; set; }
            public string v { get; set; }
        }
        public class ZhConfig
        {
            /// <summary>
            /// 语言描述
            /// </summary>
            public string langDesc { get; set; }
            /// <summary>
            /// 转换值对应
            /// </summary>
            public List<Zhv> zhvs { get; set; }
        }
    }
}
