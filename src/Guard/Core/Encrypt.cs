/*
 * Computes SHA-256 digests and HMAC-SHA256 signatures over UTF-8 text and returns them as
 * lowercase hex strings.
 */
using System.Security.Cryptography;
using System.Text;

namespace Kingdee.BOS.Guard.Core.Encrypt
{
    /// <summary>
    /// HMAC-SHA256 签名（小写十六进制）
    /// </summary>
    public static class KDHMACSHA256SignUtil
    {
        public static string HMACSHA256Sign(byte[] data, string key)
        {
            // A null key is treated as an empty key.
            using (var hmac = new HMACSHA256(Encoding.UTF8.GetBytes(key ?? string.Empty)))
            {
                return KDSHA256.ToHex(hmac.ComputeHash(data));
            }
        }
    }

    /// <summary>
    /// SHA-256 摘要（小写十六进制）
    /// </summary>
    public static class KDSHA256
    {
        public static string Sha256Hex(string text)
        {
            using (var sha = SHA256.Create())
            {
                // The text is encoded as UTF-8, so a null text makes GetBytes throw.
                return ToHex(sha.ComputeHash(Encoding.UTF8.GetBytes(text)));
            }
        }

        internal static string ToHex(byte[] bytes)
        {
            var sb = new StringBuilder(bytes.Length * 2);
            foreach (byte b in bytes)
            {
                // "x2" writes each byte as two lowercase digits, so 10 becomes "0a" and a SHA-256
                // digest becomes 64 characters.
                sb.Append(b.ToString("x2"));
            }
            return sb.ToString();
        }
    }
}
