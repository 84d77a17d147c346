/*
 * Hashes strings with MD5 and encrypts or decrypts strings with DES, through one lazily created
 * singleton and a fixed key and IV held in static fields. Every output is uppercase hexadecimal
 * built by the shared ToHex helper. DecryptDES parses those hex pairs back to bytes before
 * decrypting, so EncryptDES output round-trips through it.
 */
using System;
using System.IO;
using System.Security.Cryptography;
using System.Text;

namespace SharePint.Code.PublicCommand
{
    /// <summary>
    /// 加密：MD5（密码、Cookie名）与 DES（Cookie值、验证码）
    /// </summary>
    public class Encrypt
    {
        private static volatile Encrypt _instance = null;
        private static readonly object LockHelper = new object();

        /// <summary>
        /// DES 密钥与向量（8字节）
        /// </summary>
        private static readonly byte[] DesKey = Encoding.ASCII.GetBytes("SharePnt");
        private static readonly byte[] DesIv = { 0x12, 0x34, 0x56, 0x78, 0x90, 0xAB, 0xCD, 0xEF };

        private Encrypt()
        {

        }

        public static Encrypt CreateInstance()
        {
            if (_instance == null)
            {
                // The second null check inside the lock stops two threads that both passed the
                // outer check from each creating an instance.
                lock (LockHelper) { if (_instance == null) _instance = new Encrypt(); }
            }

            return _instance;
        }

        /// <summary>
        /// MD5（UTF-8，32位大写十六进制）
        /// </summary>
        public string MD5(string s)
        {
            using (var md5 = System.Security.Cryptography.MD5.Create())
            {
                // A null input hashes as the empty string, and the 16 digest bytes become 32 hex
                // characters.
                return ToHex(md5.ComputeHash(Encoding.UTF8.GetBytes(s ?? "")));
            }
        }

        /// <summary>
        /// DES 加密（十六进制输出，可放入Cookie）
        /// </summary>
        public string EncryptDES(string s)
        {
            using (var des = new DESCryptoServiceProvider())
            using (var ms = new MemoryStream())
            {
                using (var cs = new CryptoStream(ms, des.CreateEncryptor(DesKey, DesIv), CryptoStreamMode.Write))
                {
                    var bytes = Encoding.UTF8.GetBytes(s ?? "");
                    cs.Write(bytes, 0, bytes.Length);
                }
                // The bytes are read only after the CryptoStream is disposed, because disposal
                // writes the final padded block; reading earlier would lose it.
                return ToHex(ms.ToArray());
            }
        }

        /// <summary>
        /// DES 解密；密文无效时返回空串
        /// </summary>
        public string DecryptDES(string s)
        {
            try
            {
                // Each two hex characters become one byte, and an odd trailing character is
                // ignored. Bad hex, wrong padding or a null input all land in the catch and return
                // an empty string.
                var bytes = new byte[s.Length / 2];
                for (int i = 0; i < bytes.Length; i++) bytes[i] = Convert.ToByte(s.Substring(i * 2, 2), 16);
                using (var des = new DESCryptoServiceProvider())
                using (var ms = new MemoryStream())
                {
                    using (var cs = new CryptoStream(ms, des.CreateDecryptor(DesKey, DesIv), CryptoStreamMode.Write))
                    {
                        cs.Write(bytes, 0, bytes.Length);
                    }
                    return Encoding.UTF8.GetString(ms.ToArray());
                }
            }
            catch (Exception)
            {
                return "";
            }
        }

        private static string ToHex(byte[] bytes)
        {
            var sb = new StringBuilder(bytes.Length * 2);
            // X2 gives two uppercase digits per byte, so byte 10 becomes 0A.
            foreach (var b in bytes) sb.Append(b.ToString("X2"));
            return sb.ToString();
        }
    }
}
