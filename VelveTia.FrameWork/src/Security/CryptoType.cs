/*
 * Selects the symmetric algorithm for Cryptography: DES, triple DES, Rijndael or RC2, stored as
 * int values 0 through 3.
 */
namespace VelveTia.FrameWork.Security
{
    /// <summary>
    /// 加解密类型
    /// </summary>
    public enum CryptoType : int
    {
        /// <summary>
        /// des 加密方式
        /// </summary>
        DES = 0,

        /// <summary>
        /// tripleDes 加密方式
        /// </summary>
        TDES = 1,

        Rijndael = 2,

        RC2 = 3
    }
}
