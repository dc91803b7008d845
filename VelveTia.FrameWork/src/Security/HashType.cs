namespace VelveTia.FrameWork.Security
{
    /// <summary>
    /// Hash算法类型枚举
    /// </summary>
    public enum HashType : int
    {
        /// <summary>
        /// sha1
        /// </summary>
        SHA1 = 0,

        /// <summary>
        /// md5
        /// </summary>
        MD5 = 1,

        /// <summary>
        /// 256位
        /// </summary>
        SHA256 = 2,

        /// <summary>
        /// 384位
        /// </summary>
        SHA384 = 3,

        /// <summary>
        /// 512位
        /// </summary>
        SHA512 = 4,

        /// <summary>
        /// HMACSHA1
        /// </summary>
        HMACSHA1 = 5,

        /// <summary>
        /// MACTripleDES
        /// </summary>
        MACTripleDES = 6
    }
}
