/*
 * Holds the library's root node name as a shared constant.
 */
namespace VelveTia.Logging
{
    /// <summary>
    /// 常量
    /// </summary>
    public class ConstHelper
    {
        public const string RootNodeName = "VelveTia.Logging";
    }
}
