/*
 * Reads environment variables without letting exceptions escape to the logging code.
 */
using System;
namespace VelveTia.Logging
{
    /// <summary>
    /// EnvironmentHelper
    /// </summary>
    public static class EnvironmentHelper
    {
        /// <summary>
        /// GetSafeEnvironmentVariable 相当于GetEnvironmentVariable；不同的是出现异常时返回为空
        /// </summary>
        public static string GetSafeEnvironmentVariable(string name)
        {
            try
            {
                return Environment.GetEnvironmentVariable(name);
            }
            catch (Exception)
            {
                // A variable that is simply not set still comes back as null from
                // Environment.GetEnvironmentVariable. Only a thrown exception, such as for a null
                // name, turns into an empty string.
                return string.Empty;
            }
        }
    }
}
