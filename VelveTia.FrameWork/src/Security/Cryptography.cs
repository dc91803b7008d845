/*
 * Wraps symmetric encryption and decryption in a stateful object. A caller sets CryptoType, Key
 * and Iv, calls Encrypt or Decrypt on a string, byte array or stream pair, then reads the result
 * from the matching property. Each operation builds an EncryptTransformer or DecryptTransformer
 * from those settings, takes the ICryptoTransform it supplies and pushes the data through a
 * CryptoStream. Results stay in fields until the next successful call of the same kind. Failures
 * are rethrown as ApplicationException with the original as the inner exception.
 */
using System;
using System.Linq;
using System.Text;
using System.Security.Cryptography;
using System.IO;

namespace VelveTia.FrameWork.Security
{
    /// <summary> 
    /// Summary description for Cryptography.
    /// </summary> 
    public class Cryptography
    {
        /// <summary>
        /// Results are kept per instance, so one object should not be used by threads that encrypt
        /// or decrypt at the same time.
        /// </summary>
        private EncryptTransformer _EncryptTransformer = null;
        private DecryptTransformer _DecryptTransformer = null;
        private byte[] _Key = null;
        private byte[] _Iv = null;
        private string _Encrypted = null;
        private byte[] _EncryptedToByte = null;
        private string _Decrypted = null;
        private byte[] _DecryptedToByte = null;
        private CryptoType _CryptoType;

        public Cryptography()
        {

        }

        /// <summary>
        /// 加解密类型
        /// </summary>
        public CryptoType CryptoType
        {
            set { this._CryptoType = value; }
            get { return this._CryptoType; }
        }

        /// <summary> 
        /// 密钥
        /// </summary> 
        public byte[] Key
        {
            // Key and Iv have no getters; they are only stored here and passed to a transformer
            // when an operation runs.
            set { _Key = value; }
        }


        /// <summary> 
        /// 初始化向量
        /// </summary> 
        public byte[] Iv
        {
            set { _Iv = value; }
        }

        /// <summary> 
        /// 获取Byte类型的加密信息
        /// </summary> 
        public byte[] EncryptedToByte
        {
            get
            {
                // Throws until an encryption has succeeded on this instance.
                if (_EncryptedToByte == null || _EncryptedToByte.Length == 0)
                {
                    throw (new ApplicationException("目前加密信息不可用,可能是未执行加密操作或着加密未成功!"));
                }
                return this._EncryptedToByte;
            }
        }

        /// <summary>
        /// 加密结果字符串(old get method)
        /// </summary>
        public string Encrypted
        {
            get
            {
                if (_Encrypted == null || _Encrypted == "")
                {
                    throw (new ApplicationException("目前加密信息不可用,可能是未执行加密操作或着加密未成功!"));
                }
                return _Encrypted;
            }
        }

        /// <summary>
        /// Decrypte后返回string类似
        /// </summary>
        public string Decrypted
        {
            get
            {
                // A successful decryption of an empty plaintext still leaves this empty, so the
                // getter throws in that case too.
                if (_Decrypted == null || _Decrypted == "")
                {
                    throw (new ApplicationException("目前解密信息不可用,可能是未执行解密操作或着解密未成功!"));
                }
                return this._Decrypted;
            }
        }

        /// <summary> 
        /// Gets the bytes decrypted. 
        /// </summary> 
        /// <value>The bytes decrypted.</value> 
        public byte[] DecryptedToByte
        {
            get
            {
                if (_DecryptedToByte == null || _Decrypted.Length == 0)
                {
                    throw (new ApplicationException("目前解密信息不可用,可能是未执行解密操作或着解密未成功!"));
                }

                return this._DecryptedToByte;
            }
        }

        /// <summary> 
        /// 字符串自动转byte[]类型加密
        /// </summary> 
        public void Encrypt(string TobeEncrypt)
        {
            //将要加密的内容转换为byte[] 
            byte[] tobeDecrypted = System.Text.Encoding.UTF8.GetBytes(TobeEncrypt);
            // The string is encoded as UTF-8 before encryption, which Decrypted reverses when it
            // decodes the plaintext.
            this.Encrypt(tobeDecrypted);
        }

        /// <summary> 
        /// byte[]类型的加密函数
        /// </summary> 
        public void Encrypt(byte[] TobeEncrypt)
        {
            try
            {
                // A fresh transformer is built on each call from the current CryptoType, Iv and
                // Key, so settings changed between calls apply to the next operation.
                _EncryptTransformer = new EncryptTransformer(this.CryptoType);
                _EncryptTransformer.IV = _Iv;
                _EncryptTransformer.Key = _Key;

                ICryptoTransform cryptoTransform = _EncryptTransformer.GetCryptoServiceProvider();
                //未指定Key和Iv时使用生成的Key和Iv，以便解密
                _Key = _EncryptTransformer.Key;
                _Iv = _EncryptTransformer.IV;

                //取得一个空的内存流
                MemoryStream ms = new MemoryStream();
                CryptoStream encStream = new CryptoStream(ms, cryptoTransform, CryptoStreamMode.Write);
                //获取未被加密的数据
                encStream.Write(TobeEncrypt, 0, TobeEncrypt.Length);
                // FlushFinalBlock processes the last partial block, including any padding; without
                // it the output would lack its final bytes. Closing the CryptoStream also closes
                // ms, but ToArray still works on a closed MemoryStream.
                encStream.FlushFinalBlock();
                encStream.Close();

                _EncryptedToByte = ms.ToArray();
                // Both forms of the result are stored: raw bytes for EncryptedToByte and Base64
                // text for Encrypted, which Decrypt(string) accepts back.
                _Encrypted = Convert.ToBase64String(ms.ToArray());
                ms.Close();
            }
            catch (CryptographicException cryptoExc)
            {
                // Fields are assigned only after the stream finishes, so a failed call leaves the
                // previous results in place.
                throw (new ApplicationException(cryptoExc.Message, cryptoExc));
            }
            catch (Exception exc)
            {
                throw (new ApplicationException(exc.Message, exc));
            }
        }

        /// <summary> 
        /// 解密函数(需要加密方式,密钥,初始化向量)
        /// </summary> 
        public void Decrypt(string TobeDecrypt)
        {
            // Base64 decoding runs before the try block, so bad Base64 input throws a
            // FormatException that is not wrapped in ApplicationException.
            byte[] tobeDecrypted = Convert.FromBase64String(TobeDecrypt);

            this.Decrypt(tobeDecrypted);
        }

        /// <summary> 
        /// 解密函数(需要加密方式,密钥,初始化向量)
        /// </summary> 
        public void Decrypt(byte[] TobeDecrypt)
        {
            try
            {
                _DecryptTransformer = new DecryptTransformer(_CryptoType);
                _DecryptTransformer.IV = _Iv;
                _DecryptTransformer.Key = _Key;

                ICryptoTransform cryptoTransform = _DecryptTransformer.GetCryptoServiceProvider();

                //取得一个空的内存流
                MemoryStream ms = new MemoryStream();
                //初始化解密流 CryptoStreamMode.Write模式
                CryptoStream decStream = new CryptoStream(ms, cryptoTransform, CryptoStreamMode.Write);
                //获取未被解密的数据
                decStream.Write(TobeDecrypt, 0, TobeDecrypt.Length);
                decStream.FlushFinalBlock();
                decStream.Close();

                _DecryptedToByte = ms.ToArray();
                // The plaintext bytes are read back as UTF-8, matching Encrypt(string). Bytes that
                // were not UTF-8 text come out with replacement characters in Decrypted, while
                // DecryptedToByte keeps them exact.
                _Decrypted = System.Text.Encoding.UTF8.GetString(ms.ToArray());

                ms.Close();
            }
            catch (CryptographicException cryptoExc)
            {
                throw (new ApplicationException(cryptoExc.Message, cryptoExc));
            }
            catch (Exception exc)
            {
                throw (new ApplicationException(exc.Message, exc));
            }
        }

        /// <summary> 
        /// 加密流
        /// </summary> 
        public void EncryptStream(Stream SInput, Stream SOutput)
        {
            byte[] buffer = new byte[4096];
            long totalLength;
            long readTotalLength;

            // SInput.Length is read up front, so the input stream must support Length. Data is
            // pushed through in 4096-byte blocks, with the final block sized to what remains:
            // 10000 bytes go as 4096, 4096 and 1808.
            totalLength = SInput.Length;
            readTotalLength = 0;

            try
            {
                _EncryptTransformer = new EncryptTransformer(CryptoType);
                _EncryptTransformer.IV = this._Iv;
                _EncryptTransformer.Key = this._Key;

                ICryptoTransform cryptoTransform = _EncryptTransformer.GetCryptoServiceProvider();
                //未指定Key和Iv时使用生成的Key和Iv，以便解密
                _Key = _EncryptTransformer.Key;
                _Iv = _EncryptTransformer.IV;

                int length;
                CryptoStream encStream = new CryptoStream(SOutput, cryptoTransform, CryptoStreamMode.Write);

                while (readTotalLength < totalLength)
                {
                    //(int).Read/Write Method need a int parameter,but Stream.Length is a long number ! 
                    if ((totalLength - readTotalLength) < 4096)
                    {
                        length = SInput.Read(buffer, 0, (int)(totalLength - readTotalLength));
                    }
                    else
                    {
                        length = SInput.Read(buffer, 0, 4096);
                    }
                    //只写入实际读到的字节，读不到时结束
                    if (length == 0)
                    {
                        break;
                    }
                    encStream.Write(buffer, 0, length);
                    readTotalLength += length;
                }

                encStream.FlushFinalBlock();
                // Closing the CryptoStream also closes SOutput, so the caller's output stream
                // cannot be written to after this returns.
                encStream.Close();
            }
            catch (CryptographicException cryptoExc)
            {
                throw (new ApplicationException(cryptoExc.Message, cryptoExc));
            }
            catch (Exception exc)
            {
                throw (new ApplicationException(exc.Message, exc));
            }
        }

        /// <summary> 
        /// 解密流
        /// </summary> 
        public void DecryptStream(Stream SInput, Stream SOutput)
        {
            byte[] buffer = new byte[4096];
            long totalLength;
            long readTotalLength;

            totalLength = SInput.Length;
            readTotalLength = 0;

            try
            {
                _DecryptTransformer = new DecryptTransformer(_CryptoType);
                _DecryptTransformer.IV = this._Iv;
                _DecryptTransformer.Key = this._Key;

                ICryptoTransform cryptoTransform = _DecryptTransformer.GetCryptoServiceProvider();

                int length;
                //(int).Read/Write Method need a int parameter,but Stream.Length is a long number ! 
                CryptoStream decStream = new CryptoStream(SOutput, cryptoTransform, CryptoStreamMode.Write);

                while (readTotalLength < totalLength)
                {
                    if ((totalLength - readTotalLength) < 4096)
                    {
                        length = SInput.Read(buffer, 0, (int)(totalLength - readTotalLength));
                    }
                    else
                    {
                        length = SInput.Read(buffer, 0, 4096);
                    }
                    //只写入实际读到的字节，读不到时结束
                    if (length == 0)
                    {
                        break;
                    }
                    decStream.Write(buffer, 0, length);
                    readTotalLength += length;
                }

                // A wrong key, wrong IV or damaged input usually surfaces here as a padding
                // CryptographicException, which is rethrown wrapped; as in EncryptStream, closing
                // the CryptoStream also closes SOutput.
                decStream.FlushFinalBlock();
                decStream.Close();
            }
            catch (CryptographicException cryptoExc)
            {
                throw (new ApplicationException(cryptoExc.Message, cryptoExc));
            }
            catch (Exception exc)
            {
                throw (new ApplicationException(exc.Message, exc));
            }
        }
    }
}
