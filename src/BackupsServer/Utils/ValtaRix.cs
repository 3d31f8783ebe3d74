/*
 * Small shared helpers: null-safe conversion to string and int, appending timestamped lines to
 * log.txt beside the program, and DES string encryption. Encrypt and decrypt build their cipher
 * through the same CreateDes, so text from String_Encrypt decrypts with the same key.
 */
using System;
using System.IO;
using System.Security.Cryptography;
using System.Text;

namespace BackupsServer.Utils
{
    /// <summary>
    /// 常用工具
    /// </summary>
    public static class ValtaRix
    {
        /// <summary>
        /// 默认密钥
        /// </summary>
        private const string DefaultKey = "CHANGEME";

        /// <summary>
        /// 转字符串,null为空字符串
        /// </summary>
        public static string FormatToString(object value)
        {
            // This is used on Hashtable reads, where a missing key gives null and so yields "".
            return value == null ? "" : value.ToString();
        }

        /// <summary>
        /// 转整数,不是数字时为0
        /// </summary>
        public static int FormatToInt(object value)
        {
            // TryParse leaves 0 on failure, so "abc", "" and "1.5" all give 0.
            int.TryParse(FormatToString(value), out int result);
            return result;
        }

        /// <summary>
        /// 写日志,程序目录下的 log.txt
        /// </summary>
        public static void Writelog(string message)
        {
            // Each call opens, appends to and closes the file, stamping the line with local time.
            File.AppendAllText(Path.Combine(AppDomain.CurrentDomain.BaseDirectory, "log.txt"), DateTime.Now.ToString("yyyy-MM-dd HH:mm:ss") + " " + message + Environment.NewLine);
        }

        /// <summary>
        /// DES加密,返回Base64,密钥为空时使用默认密钥
        /// </summary>
        public static string String_Encrypt(string text, string key)
        {
            using (ICryptoTransform transform = CreateDes(key).CreateEncryptor())
            {
                byte[] bytes = Encoding.UTF8.GetBytes(text);
                // TransformFinalBlock adds padding, so 5 bytes of text become 8 encrypted bytes,
                // or 12 Base64 characters, and 8 bytes of text become 16.
                return Convert.ToBase64String(transform.TransformFinalBlock(bytes, 0, bytes.Length));
            }
        }

        /// <summary>
        /// DES解密,密钥为空时使用默认密钥
        /// </summary>
        public static string String_Decrypt(string text, string key)
        {
            using (ICryptoTransform transform = CreateDes(key).CreateDecryptor())
            {
                // Text that is not valid Base64 throws FormatException here.
                byte[] bytes = Convert.FromBase64String(text);
                return Encoding.UTF8.GetString(transform.TransformFinalBlock(bytes, 0, bytes.Length));
            }
        }

        /// <summary>
        /// 8位密钥同时作为向量
        /// </summary>
        private static DES CreateDes(string key)
        {
            byte[] keyBytes = Encoding.UTF8.GetBytes(string.IsNullOrEmpty(key) ? DefaultKey : key);
            DES des = DES.Create();
            // DES takes only 8-byte keys, so a 7-letter key or a 4-character Chinese key of 12
            // bytes makes this setter throw.
            des.Key = keyBytes;
            des.IV = keyBytes;
            return des;
        }
    }
}
