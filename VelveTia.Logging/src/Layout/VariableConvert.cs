/*
 * Resolves a single layout token to text. ConvertVariable first tries the built-in tokens handled
 * by ConvertSysVar, which are matched case-insensitively. Only when none matches does it look the
 * lower-cased token up in the configured variable pool, and it compiles the pooled value as a
 * layout in turn. A token found in neither place comes back unchanged.
 */
using System;
using VelveTia.Logging.Config;

namespace VelveTia.Logging.Layout
{
    /// <summary>
    /// 转换静态变量
    /// </summary>
    public static class VariableConvert
    {
        /// <summary>
        /// 转换变量
        /// </summary>
        /// <param name="variable">带转换的静态变量</param>
        /// <returns></returns>
        internal static string ConvertVariable(string variable)
        {
            bool isSysVar = false; //是否是系统预定义变量 
            string returnvalue = ConvertSysVar(variable, out isSysVar); //转换系统预定义变量 
            // The pool is consulted only for tokens that are not built in, so a pool entry named
            // like a built-in token such as {year} is never reached.
            if (!isSysVar)
            {
                if (ConfigManager.CurrentConfig.VariablePool.ContainsKey(variable.ToLower()))
                {
                    // The stored value goes through LayoutParser.CompileLayout, so a pooled value
                    // may itself contain layout tokens.
                    return LayoutParser.CompileLayout(ConfigManager.CurrentConfig.VariablePool[variable.ToLower()]); //转换配置文件中指定的静态变量
                }
            }
            return returnvalue;
        }

        /// <summary>
        /// 转换系统预定义变量
        /// </summary>
        /// <param name="variable"></param>
        /// <param name="isSysVar"></param>
        /// <returns></returns>
        internal static string ConvertSysVar(string variable, out bool isSysVar)
        {
            // A new SysVariable is built on each call, so its date, time, GUID and thread values
            // are taken at this moment; every field is computed even though at most one is
            // returned.
            SysVariable sysVariable = new SysVariable();
            isSysVar = false;
            string lowerVar = variable.ToLower();
            switch (lowerVar)
            {
                // {message} is returned as-is so that the caller can later put the log text in its
                // place, as CheckLogCache in TargetBase does.
                case "{message}":
                    isSysVar = true;
                    return "{message}";
                case "{year}":
                    isSysVar = true;
                    return sysVariable.Year;
                case "{month}":
                    isSysVar = true;
                    return sysVariable.Month;
                case "{day}":
                    isSysVar = true;
                    return sysVariable.Day;
                case "{hour}":
                    isSysVar = true;
                    return sysVariable.Hour;
                case "{minute}":
                    isSysVar = true;
                    return sysVariable.Minute;
                case "{second}":
                    isSysVar = true;
                    return sysVariable.Second;
                case "{shortdate}":
                    isSysVar = true;
                    return sysVariable.ShortDate;
                case "{guid}":
                    isSysVar = true;
                    return sysVariable.Guid;
                case "{tab}":
                    isSysVar = true;
                    return "\t";
                case "{newline}":
                    isSysVar = true;
                    return sysVariable.NewLine;
                case "{longdate}":
                    isSysVar = true;
                    return sysVariable.LongDate;
                case "{basedir}":
                    isSysVar = true;
                    return sysVariable.BaseDir;
                case "{memorysize}":
                    isSysVar = true;
                    return sysVariable.MemorySize;
                case "{processorcount}":
                    isSysVar = true;
                    return sysVariable.ProcessorCount;
                case "{threadid}":
                    isSysVar = true;
                    return sysVariable.CurrentThreadID;
                case "{pid}":
                    isSysVar = true;
                    return sysVariable.CurrentProcessID;
                // An unknown token returns the original string with its case kept, not the
                // lower-cased copy, and leaves isSysVar false.
                default:
                    return variable;
            }
        }
    }
}
