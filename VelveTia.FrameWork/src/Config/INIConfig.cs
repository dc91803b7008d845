/*
 * Reads, writes and deletes key values in INI files through the Windows profile-string functions
 * imported from kernel32. Each operation comes in two forms: one takes an explicit file path, and
 * the other uses the path held in INIConfigPath. That path is read once from the INIConfigPath app
 * setting when the class is first used. The default-path forms throw when that setting is absent
 * or empty; otherwise they hand off to the explicit-path overloads.
 */
using System;
using System.Runtime.InteropServices;
using System.Text;
using System.Configuration;
using System.IO;

namespace VelveTia.FrameWork.Config
{
    /// <summary>
    /// ini文件操作类
    /// </summary>
    public static class INIConfig
    {
        //默认配置文件地址 约定
        public readonly static string INIConfigPath = ConfigurationManager.AppSettings["INIConfigPath"];

        /// <summary>
        /// WritePrivateProfileString
        /// </summary>
        [DllImport("kernel32")]
        public static extern bool WritePrivateProfileString(string section, string key, string val, string filePath);

        /// <summary>
        /// GetPrivateProfileString
        /// </summary>
        [DllImport("kernel32")]
        public static extern int GetPrivateProfileString(string section, string key, string def, StringBuilder retVal, int size, string filePath);

        #region 使用默认配置文件的操作方法

        /// <summary>
        /// 写ini
        /// </summary>
        public static void WriteINI(string Section, string Key, string Value)
        {
            // The setting sits in a static readonly field filled at type initialization, so
            // editing the configuration while the process runs does not change what this check
            // sees.
            if (string.IsNullOrEmpty(INIConfigPath))
            {
                // 必须给出文件路径
                throw new ApplicationException("CodePool.Config.INIConfig发生异常：采用默认配置文件路径，但没有在Web.Config或App.Config中配置[INIConfigPath]节点。");
            }

            WriteINI(Section, Key, Value, INIConfigPath);
        }

        /// <summary>
        /// 读ini
        /// </summary>
        public static string GetINI(string Section, string Key)
        {
            if (string.IsNullOrEmpty(INIConfigPath))
            {
                // 必须给出文件路径
                throw new ApplicationException("CodePool.Config.INIConfig发生异常：采用默认配置文件路径，但没有在Web.Config或App.Config中配置[INIConfigPath]节点。");
            }

            return GetINI(Section, Key, INIConfigPath);
        }

        /// <summary>
        /// 删ini
        /// </summary>
        public static bool DeleteINI(string Section, string Key)
        {
            if (string.IsNullOrEmpty(INIConfigPath))
            {
                // 必须给出文件路径
                throw new ApplicationException("CodePool.Config.INIConfig发生异常：采用默认配置文件路径，但没有在Web.Config或App.Config中配置[INIConfigPath]节点。");
            }

            return DeleteINI(Section, Key, INIConfigPath);

        }

        #endregion

        #region 使用指定配置文件的操作方法

        /// <summary>
        /// 写入ini文件
        /// </summary>
        /// <param name="Section">区域</param>
        /// <param name="Key">关键字</param>
        /// <param name="Value">要写入的值</param> 
        /// <param name="FilePath">要写入的文件路径</param>
        public static void WriteINI(string Section, string Key, string Value, string FilePath)
        {
            // WritePrivateProfileString adds a missing section or key and creates the file if it
            // does not exist yet, so writing is also how a new INI file comes into being.
            WritePrivateProfileString(Section, Key, Value, FilePath); //写入文件
            ExistINI(FilePath);//判断文件是否存在
        }

        /// <summary>
        /// 读取ini文件内容
        /// </summary>
        /// <param name="Section">区域</param>
        /// <param name="Key">节点</param>
        /// <param name="FilePath">要读取的文件路径</param>
        /// <returns></returns>
        public static string GetINI(string Section, string Key, string FilePath)
        {
            // 每次从ini中读取多少字节 
            System.Text.StringBuilder temp = new System.Text.StringBuilder(500);
            // The buffer holds 500 characters, so a longer value comes back truncated. A missing
            // section, key or file yields the empty default passed here.
            GetPrivateProfileString(Section, Key, "", temp, 500, FilePath);
            ExistINI(FilePath);//判断文件是否存在
            return temp.ToString();
        }

        /// <summary>
        /// 删除ini文件
        /// </summary>
        /// <param name="Section">区域</param>
        /// <param name="Key">节点</param>
        /// <param name="FilePath">要删除的文件路径</param>
        /// <returns></returns>
        public static bool DeleteINI(string Section, string Key, string FilePath)
        {
            // Passing null as the value makes WritePrivateProfileString remove that key's line;
            // the returned bool is the Win32 success flag.
            bool connClose = WritePrivateProfileString(Section, Key, null, FilePath);
            ExistINI(FilePath);//判断文件是否存在
            return connClose;
        }

        #endregion

        /// <summary>
        /// 检测ini文件是否存在
        /// </summary>
        /// <returns>true:存在，false：不存在</returns>
        /// <param name="FilePath">要检测的文件路径</param>
        private static bool ExistINI(string FilePath)
        {
            // File.Exists returns false instead of throwing for a null, empty or inaccessible
            // path.
            return System.IO.File.Exists(FilePath);
        }
    }
}
