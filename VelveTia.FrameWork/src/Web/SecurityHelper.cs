/*
 * Returns MD5 or SHA1 digests of a string through
 * FormsAuthentication.HashPasswordForStoringInConfigFile, which hashes the UTF-8 bytes and yields
 * uppercase hexadecimal text.
 */
using System.Web.Security;

namespace VelveTia.FrameWork.Web
{
    /// <summary>
    /// 加密助手
    /// </summary>
    public class SecurityHelper
    {
        #region Md5加密方法
        /// <summary>  
        /// Md5加密  
        /// </summary>  
        /// <param name="source">源</param>  
        /// <returns>加密串</returns>  
        public static string GetMD5(string source)
        {
            // An MD5 result is 32 hex characters; the SHA1 variant below gives 40.
            return FormsAuthentication.HashPasswordForStoringInConfigFile(source, "MD5");
        }
        #endregion

        #region SHA1加密方法    
        /// <summary>  
        /// SHA1加密  
        /// </summary>  
        /// <param name="source">源</param>  
        /// <returns>加密串</returns>  
        public static string GetSHA1(string source)
        {
            return FormsAuthentication.HashPasswordForStoringInConfigFile(source, "SHA1");
        }
        #endregion
    }
}
