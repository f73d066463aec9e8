/*
 * Installs a font file for the machine, replaces the skin loading image with a staged copy, and
 * copies directory trees recursively. To install a font, the code copies the file into the system
 * Fonts folder, adds a value under the local-machine Fonts registry key, and loads the font into
 * the current session through gdi32. Each method catches its own exceptions and logs or prints
 * them instead of rethrowing.
 */
using CashRegisterApp.Common.LogManager;
using System;
using System.IO;
using System.Runtime.InteropServices;
using Microsoft.Win32;

namespace CashRegisterApp.Common.Tools
{
    public class FileHelper
    {
        /// <summary>
        /// AddFontResourceW makes the font usable in the current session without a restart. It
        /// returns the number of fonts added, and that value is ignored below.
        /// </summary>
        [DllImport("gdi32.dll", EntryPoint = "AddFontResourceW", CharSet = CharSet.Unicode, SetLastError = true)]
        private static extern int AddFontResource([In][MarshalAs(UnmanagedType.LPWStr)] string lpFileName);

        /// <summary>
        /// 安装字体
        /// </summary>
        /// <param name="fontFilePath"></param>
        public static void InstallFont(string fontFilePath)
        {
            // Steps run copy, then registry, then session load. An exception at any step is logged
            // as fatal and skips the steps after it.
            try
            {
                if (string.IsNullOrEmpty(fontFilePath) || !System.IO.File.Exists(fontFilePath))
                {
                    Log.Write(LogType.Fatal, nameof(InstallFont), $"安装字体时发生错误: 字体丢失");
                    return;
                }

                string fontFileName = System.IO.Path.GetFileName(fontFilePath);
                string destinationPath = System.IO.Path.Combine(Environment.GetFolderPath(Environment.SpecialFolder.Fonts), fontFileName);

                // 如果字体文件不在系统字体文件夹中，则复制到该文件夹
                if (!System.IO.File.Exists(destinationPath))
                {
                    // A same-named file already in the Fonts folder is left as it is, and that
                    // file is the one registered and loaded.
                    System.IO.File.Copy(fontFilePath, destinationPath);
                }

                // 在注册表中添加字体信息
                string registryPath = @"SOFTWARE\Microsoft\Windows NT\CurrentVersion\Fonts";
                using (RegistryKey key = Registry.LocalMachine.OpenSubKey(registryPath, true))
                {
                    if (key != null)
                    {
                        // The value name is the bare file name plus a type suffix, e.g. "Foo.ttf"
                        // becomes "Foo (TrueType)". Any extension other than .otf counts as
                        // TrueType. The value data is the file name alone, which refers to the
                        // Fonts folder.
                        string fontType = System.IO.Path.GetExtension(fontFileName).Equals(".otf", StringComparison.OrdinalIgnoreCase) ? " (OpenType)" : " (TrueType)";
                        string fontNameInRegistry = System.IO.Path.GetFileNameWithoutExtension(fontFileName) + fontType;
                        key.SetValue(fontNameInRegistry, fontFileName);
                    }
                }

                // 添加字体到当前会话
                AddFontResource(destinationPath);
            }
            catch (Exception ex)
            {
                Log.Write(LogType.Fatal, nameof(InstallFont), $"安装字体时发生错误: {ex.Message + ex}");
            }
        }

        /// <summary>
        /// 更名上传图片
        /// </summary>
        public static void UpdateLoadingImage()
        {
            try
            {
                // temp.jpg in the skin folder under the application base overwrites def.jpg and is
                // then deleted. If temp.jpg is missing, Copy throws, def.jpg stays unchanged, and
                // the error is logged.
                string fileDir = AppDomain.CurrentDomain.BaseDirectory + "\\skin";
                string tempPath = fileDir + "\\temp.jpg";
                string defPath = fileDir + "\\def.jpg";

                File.Copy(tempPath, defPath, true);
                File.Delete(tempPath);
            }
            catch (Exception ex)
            {
                Log.Write(LogType.Fatal, "CopyFile", ex.Message);
            }
        }

        /// <summary>
        /// 复制文件夹及文件
        /// </summary>
        /// <param name="sourceFolder">原文件路径</param>
        /// <param name="destFolder">目标文件路径</param>
        public static void CopyFolder(string sourceFolder, string destFolder)
        {
            try
            {
                //如果目标路径不存在,则创建目标路径
                if (Directory.Exists(destFolder) == false)
                {
                    // Trailing or leading '?' characters are trimmed only for creating the folder;
                    // the copies below use destFolder as given.
                    Directory.CreateDirectory(destFolder.Trim(new char[] { '?' }));
                }
                //得到原文件根目录下的所有文件
                string[] files = Directory.GetFiles(sourceFolder);
                foreach (string file in files)
                {
                    string name = Path.GetFileName(file);
                    string dest = Path.Combine(destFolder, name);
                    File.Copy(file, dest, true);//复制文件
                }
                //得到原文件根目录下的所有文件夹
                string[] folders = Directory.GetDirectories(sourceFolder);
                foreach (string folder in folders)
                {
                    string name = Path.GetFileName(folder);
                    string dest = Path.Combine(destFolder, name);
                    CopyFolder(folder, dest);//构建目标路径,递归复制文件
                }
            }
            catch (Exception e)
            {
                Console.WriteLine("复制文件夹出错" + e.Message);
            }
        }
    }
}
