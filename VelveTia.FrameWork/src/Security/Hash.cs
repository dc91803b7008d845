/*
 * Computes a digest of bytes or UTF-8 text with the algorithm in HashType and keeps the result in
 * the instance as raw bytes and as Base64 text. The intended order is to set HashType, call a
 * ComputeHash or ComputeHashBySecyrity overload, then read Hashed or HashedToByte. Each successful
 * call overwrites the previous result. The keyed overloads need HMACSHA1 or MACTripleDES, and a
 * static helper returns the FormsAuthentication hex digest instead.
 */
using System;
using System.Text;
using System.Security.Cryptography;

namespace VelveTia.FrameWork.Security
{
    /// <summary>
    /// 散列算法
    /// </summary>
    public class Hash
    {
        /// <summary>
        /// Holds default(HashType) until the property is set; the compute methods read whatever
        /// value is here at call time.
        /// </summary>
        private HashType _HashType;
        //加密字符串
        private string _Hashed;
        private byte[] _HashedToByte;

        /// <summary>
        /// 默认构造方法
        /// </summary>
        public Hash()
        {
        }


        /// <summary>
        /// 散列算法类型(SHA1或者MD5)
        /// </summary>
        public HashType HashType
        {
            get { return _HashType; }
            set { _HashType = value; }
        }

        /// <summary>
        /// 返回加密后的字符串，连接密钥后的散列值
        /// Base 64 编码格式
        /// </summary>
        public string Hashed
        {
            get
            {
                // Base64 of a non-empty digest is never empty, so this throws only while no
                // compute call has completed on this instance.
                if (_Hashed == null || _Hashed == "")
                    throw new ApplicationException("散列信息不可用,可能未指定散列文本或散列加密未成功");
                return _Hashed;
            }
        }

        /// <summary>
        /// 获取字节数组
        /// </summary>
        public byte[] HashedToByte
        {
            get
            {
                if (_HashedToByte == null || _HashedToByte.Length == 0)
                    throw new ApplicationException("散列信息不可用,可能未指定散列文本或散列加密未成功");
                return _HashedToByte;
            }

        }

        /// <summary>
        /// 计算哈希值，并将结果存入内部变量
        /// </summary>
        /// <param name="TobeHash">要加密的源数据</param>
        public void ComputeHash(byte[] TobeHash)
        {
            // Every exception, cryptographic or not, is rethrown as ApplicationException with the
            // original kept as InnerException, so callers need to catch only one type.
            try
            {
                //创建哈希服务提供程序
                HashTransformer CryptoHashTransform = new HashTransformer(_HashType);
                HashAlgorithm HashService = CryptoHashTransform.GetHashServiceProvider();

                //计算字节数组的哈希值
                //以字节数组的形式存储计算的哈希值
                _HashedToByte = HashService.ComputeHash(TobeHash);

                //将哈希值转换为Base64编码的字符串
                _Hashed = Convert.ToBase64String(_HashedToByte);

                // Clear releases the algorithm object; the digest array it returned stays valid.
                HashService.Clear();
            }
            catch (CryptographicException ex)
            { throw new ApplicationException(ex.Message, ex); }
            catch (Exception ex)
            { throw new ApplicationException(ex.Message, ex); }
        }

        /// <summary>
        /// 计算字符串的哈希值，并将结果存入内部变量
        /// </summary>
        /// <param name="TobeHash">要加密的字符串</param>
        public void ComputeHash(string TobeHash)
        {
            // Text is hashed as UTF-8 bytes, so results match other tools only when they hash the
            // same bytes. A 16-byte MD5 digest becomes 24 Base64 characters.
            byte[] ByteToHash = System.Text.Encoding.UTF8.GetBytes(TobeHash);
            this.ComputeHash(ByteToHash);
        }

        /// <summary>
        /// 计算字节数组的哈希值(带密钥)
        /// </summary>
        /// <param name="key">密钥字符串</param>
        /// <param name="TobeHash">原始字符串</param>
        public void ComputeHashBySecyrity(byte[] key, string TobeHash)
        {
            byte[] ByteToHash = System.Text.Encoding.UTF8.GetBytes(TobeHash);
            this.ComputeHashBySecyrity(key, ByteToHash);
        }

        /// <summary>
        /// 计算字节数组的哈希值(带密钥)
        /// </summary>
        /// <param name="key">密钥字符串</param>
        /// <param name="TobeHash">加密的字节数组</param>
        public void ComputeHashBySecyrity(byte[] key, byte[] TobeHash)
        {
            try
            {
                //创建哈希服务提供程序
                HashTransformer CryptoHashTransform = new HashTransformer(_HashType);

                // The cast throws for non-keyed choices such as MD5 or SHA256, and the catch below
                // turns that into ApplicationException.
                KeyedHashAlgorithm KeyedHashService = (KeyedHashAlgorithm)CryptoHashTransform.GetHashServiceProvider();
                KeyedHashService.Key = key;
                // The CryptoStream pushes the bytes through the keyed hash into Stream.Null. Close
                // finishes the final block, after which the Hash property holds the MAC read just
                // below.
                CryptoStream CryptStreamHash = new CryptoStream(System.IO.Stream.Null, KeyedHashService, CryptoStreamMode.Write);

                //计算字节数组的哈希值
                CryptStreamHash.Write(TobeHash, 0, TobeHash.Length);
                CryptStreamHash.Close();

                //以字节数组的形式存储计算的哈希值
                _HashedToByte = KeyedHashService.Hash;

                //将哈希值转换为Base64编码的字符串
                _Hashed = Convert.ToBase64String(_HashedToByte);

                KeyedHashService.Clear();
            }
            catch (CryptographicException ex)
            { throw new ApplicationException(ex.Message, ex); }
            catch (Exception ex)
            { throw new ApplicationException(ex.Message, ex); }
        }

        /// <summary>
        /// 采用加密方式加密
        /// </summary>
        /// <param name="TobeHash">要加密的信息</param>
        /// <param name="HashType">加密类型(SHA1或者MD5)</param>
        /// <returns></returns>
        public static string ComputeHashByWeb(string TobeHash,string HashType)
        {
            //创建哈希服务提供程序
            return System.Web.Security.FormsAuthentication.HashPasswordForStoringInConfigFile(TobeHash, HashType);
        }
        

    }
}
