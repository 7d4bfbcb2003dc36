using System.Security.Cryptography;
using System.Text;

namespace LannoBex.Transport.Extensions
{
    public static class HashExtensions
    {
        /// <summary>
        /// HMAC-SHA256 of the UTF-8 text under the UTF-8 key, as lowercase hex without separators
        /// (the same output form as ToSha1Hex). Null hashes as an empty string.
        /// </summary>
        public static string ToHMACHash(this string data, string key)
        {
            // A null key is taken as an empty key, just as null data is.
            using (var hmac = new HMACSHA256(Encoding.UTF8.GetBytes(key ?? "")))
            {
                var hash = hmac.ComputeHash(Encoding.UTF8.GetBytes(data ?? ""));
                var hex = new StringBuilder(hash.Length * 2);
                foreach (var b in hash)
                {
                    // "x2" gives two lowercase digits per byte, so the 32-byte hash gives 64
                    // characters.
                    hex.Append(b.ToString("x2"));
                }

                return hex.ToString();
            }
        }
    }
}
