/*
 * Builds a string of the requested length by mapping each byte from a cryptographic random source
 * onto 62 letters and digits.
 */
using System.Security.Cryptography;
using System.Text;

namespace BackupsServer.Utils
{
    /// <summary>
    /// 随机字符串
    /// </summary>
    public static class GetRandom
    {
        private const string Chars = "ABCDEFGHIJKLMNOPQRSTUVWXYZabcdefghijklmnopqrstuvwxyz0123456789";

        /// <summary>
        /// 指定长度的字母和数字
        /// </summary>
        public static string getRandomString(int length)
        {
            byte[] bytes = new byte[length];
            using (RandomNumberGenerator random = RandomNumberGenerator.Create())
            {
                random.GetBytes(bytes);
            }
            StringBuilder builder = new StringBuilder();
            foreach (byte b in bytes)
            {
                // Each byte is taken modulo 62, so 0 gives 'A', 61 gives '9' and 62 wraps to 'A'.
                // A length of 0 gives an empty string.
                builder.Append(Chars[b % Chars.Length]);
            }
            return builder.ToString();
        }
    }
}
