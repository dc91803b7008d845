/*
 * Builds encryptors, decryptors and hash objects from an algorithm chosen through the CryptoType
 * or HashType enums. EncryptTransformer fills in a generated key and IV when none were set and
 * stores them in its properties. Callers therefore read Key and IV after getting the encryptor and
 * must give the same values to a DecryptTransformer, which only uses what it holds. Every
 * symmetric case uses CBC mode, and HashTransformer returns a new algorithm object on each call.
 */
using System.Security.Cryptography;

namespace VelveTia.FrameWork.Security
{
    /// <summary>  
    /// Base类实现了对称加密接口的公共方法和属性。  
    /// </summary>  
    internal class EncryptTransformer
    {
        /// <summary>
        /// Fixed at construction. An enum value outside the four handled cases fails only when
        /// GetCryptoServiceProvider runs.
        /// </summary>
        private CryptoType _CryptoType;
        //大小由算法确定的私钥。
        private byte[] _Key;

        //对称算法的初始化向量
        private byte[] _Iv;

        internal EncryptTransformer(CryptoType TCryptoType)
        {
            _CryptoType = TCryptoType;
        }

        internal byte[] IV
        {
            get { return _Iv; }
            set { _Iv = value; }
        }

        internal byte[] Key
        {
            get
            { return _Key; }
            set
            {
                _Key = value;
            }
        }

        /// <summary>  
        /// 返回对称算法的加密转换对象；未指定密钥和向量时使用算法生成的值。  
        /// </summary>  
        internal ICryptoTransform GetCryptoServiceProvider()
        {
            // Key and IV are filled lazily: a null property takes the provider's generated value,
            // so the first call fixes them and later calls on the same instance reuse them.
            switch (_CryptoType)
            {
                case CryptoType.DES:
                    //类型
                    DES DesCsp = new DESCryptoServiceProvider();
                    DesCsp.Mode = CipherMode.CBC;

                    // A supplied key must be the 8 bytes DES accepts, or the Key setter throws
                    // CryptographicException.
                    if (this.Key == null)
                        //生成密钥文本
                        this.Key = DesCsp.Key;
                    else
                    { DesCsp.Key = this.Key; }

                    // The IV must match the 8-byte DES block; the first ciphertext block is
                    // chained from it.
                    if (this.IV == null)
                        //生成向量文本
                        this.IV = DesCsp.IV;
                    else
                    { DesCsp.IV = this.IV; }



                    ICryptoTransform DesCryptoTransform;
                    DesCryptoTransform = DesCsp.CreateEncryptor();
                    return DesCryptoTransform;

                // Triple DES accepts 16- or 24-byte keys with an 8-byte IV; the generated key is
                // 24 bytes.
                case CryptoType.TDES: //注释参考 如上
                    TripleDES TDesCsp = new TripleDESCryptoServiceProvider();
                    TDesCsp.Mode = CipherMode.CBC;

                    if (this.Key == null)
                        this.Key = TDesCsp.Key;

                    else { TDesCsp.Key = this.Key; };

                    if (this.IV == null)
                        this.IV = TDesCsp.IV;

                    else { TDesCsp.IV = this.IV; };


                    ICryptoTransform TDesCryptoTransform;
                    TDesCryptoTransform = TDesCsp.CreateEncryptor();
                    return TDesCryptoTransform;

                // RC2 takes keys of 5 to 16 bytes with an 8-byte IV; the generated key is 16
                // bytes.
                case CryptoType.RC2:  //注释参考 如上		

                    RC2 RC2Csp = new RC2CryptoServiceProvider();
                    RC2Csp.Mode = CipherMode.CBC;
                    if (this.Key == null)
                        this.Key = RC2Csp.Key;

                    else { RC2Csp.Key = this.Key; };

                    if (this.IV == null)
                        this.IV = RC2Csp.IV;

                    else { RC2Csp.IV = this.IV; };

                    ICryptoTransform RC2CryptoTransform;
                    RC2CryptoTransform = RC2Csp.CreateEncryptor();
                    return RC2CryptoTransform;

                // RijndaelManaged uses a 16-byte block by default, so the IV must be 16 bytes;
                // keys may be 16, 24 or 32 bytes, and 32 are generated.
                case CryptoType.Rijndael:  //注释参考 如上		

                    Rijndael RjdlCsp = new RijndaelManaged();
                    RjdlCsp.Mode = CipherMode.CBC;
                    if (this.Key == null)
                        this.Key = RjdlCsp.Key;

                    else { RjdlCsp.Key = this.Key; };

                    if (IV == null)
                        this.IV = RjdlCsp.IV;

                    else { RjdlCsp.IV = this.IV; };


                    ICryptoTransform RjdlCryptoTransform;
                    RjdlCryptoTransform = RjdlCsp.CreateEncryptor();
                    return RjdlCryptoTransform;

                default:
                    // Reached for any enum value not listed above, including integers cast to
                    // CryptoType; the value's name or number appears in the message.
                    throw new CryptographicException("算法类型 '" + _CryptoType + "' 不受支持。");
            }
        }




    }


    /// <summary>  
    /// Base类实现了对称解密接口的公共方法和属性。  
    /// </summary>  
    internal class DecryptTransformer
    {
        private CryptoType _CryptoType;
        private byte[] _Iv;
        private byte[] _Key;

        internal DecryptTransformer(CryptoType TCryptoType)
        {
            _CryptoType = TCryptoType;
        }

        internal byte[] IV
        {
            get { return _Iv; }
            set { _Iv = value; }
        }

        internal byte[] Key
        {
            get { return _Key; }
            set { _Key = value; }
        }

        /// <summary>  
        /// 使用当前密钥和向量返回对称算法的解密转换对象。  
        /// </summary>  
        internal ICryptoTransform GetCryptoServiceProvider()
        {
            // Nothing is generated here: Key and IV must already hold the exact values the
            // encryptor used. Both sides use the default PKCS7 padding, so a wrong key or IV
            // usually surfaces as a padding error on the final block.
            switch (_CryptoType)
            {
                case CryptoType.DES:
                    DES DesCsp = new DESCryptoServiceProvider();
                    DesCsp.Mode = CipherMode.CBC;

                    //CreateDecryptor返回一个提供到DES算法解密程序的对象  
                    //用于需要的Key和IV参数来解密  
                    return DesCsp.CreateDecryptor(this.Key, this.IV);

                case CryptoType.TDES:
                    TripleDES TDesCsp = new TripleDESCryptoServiceProvider();
                    TDesCsp.Mode = CipherMode.CBC;
                    return TDesCsp.CreateDecryptor(this.Key, this.IV);

                case CryptoType.RC2:
                    RC2 RC2Csp = new RC2CryptoServiceProvider();
                    RC2Csp.Mode = CipherMode.CBC;
                    return RC2Csp.CreateDecryptor(this.Key, this.IV);

                case CryptoType.Rijndael:
                    Rijndael RjdlCsp = new RijndaelManaged();
                    RjdlCsp.Mode = CipherMode.CBC;
                    return RjdlCsp.CreateDecryptor(this.Key, this.IV);

                default:
                    throw new CryptographicException("算法类型 '" + _CryptoType + "' 不支持。");
            }
        }
    }


    #region HashTransformer类

    /// <summary>  
    /// Hash算法类型  
    /// </summary>  
    internal class HashTransformer
    {
        private HashType _HashType;

        internal HashTransformer(HashType THashType)
        {
            _HashType = THashType;
        }

        /// <summary>  
        /// 返回服务程序提供程序  
        /// </summary>  
        /// <returns></returns>  
        internal HashAlgorithm GetHashServiceProvider()
        {
            // Each call creates a new instance that the caller owns and should clear when done.
            switch (_HashType)
            {
                case HashType.MD5:
                    return new MD5CryptoServiceProvider();

                case HashType.SHA1:
                    return new SHA1CryptoServiceProvider();

                case HashType.SHA256:
                    return new SHA256Managed();

                case HashType.SHA384:
                    return new SHA384Managed();

                case HashType.SHA512:
                    return new SHA512Managed();

                // HMACSHA1 and MACTripleDES are the only keyed algorithms here. Their
                // parameterless constructors generate a random key, which
                // Hash.ComputeHashBySecyrity replaces before hashing.
                case HashType.HMACSHA1:
                    return new HMACSHA1();

                case HashType.MACTripleDES:
                    return new MACTripleDES();

                default:
                    throw new CryptographicException("算法类型 '" + _HashType + "' 不受支持。");
            }
        }
    }
    #endregion
}
