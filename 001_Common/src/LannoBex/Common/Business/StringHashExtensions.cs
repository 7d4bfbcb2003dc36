/*
 * Returns the lowercase 40-character hex SHA-1 of a string's UTF-8 bytes; null is hashed as the
 * empty string, so null and "" give the same result.
 */
using System;
using System.Security.Cryptography;
using System.Text;

namespace LannoBex.Common.Business
{
    public static class StringHashExtensions
    {
        public static string ToSha1Hex(this string s)
        {
            using (var sha = SHA1.Create())
            {
                var bytes = Encoding.UTF8.GetBytes(s ?? "");
                var hash = sha.ComputeHash(bytes);
                return BitConverter.ToString(hash).Replace("-", "").ToLowerInvariant();
            }
        }

    }
}
