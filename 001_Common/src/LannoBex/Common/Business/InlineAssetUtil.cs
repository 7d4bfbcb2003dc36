/*
 * Builds a content id from the lowercase 40-character hex SHA-1 of the bytes, a dot and the
 * extension without leading dots; null bytes hash as empty.
 */
using System;
using System.Security.Cryptography;

namespace LannoBex.Common.Business
{
    public static class InlineAssetUtil
    {
        public static string ComputeContentId(byte[] bytes, string extensionNoDot)
        {
            using (var sha = SHA1.Create())
            {
                var hash = sha.ComputeHash(bytes ?? Array.Empty<byte>());
                var hex = BitConverter.ToString(hash).Replace("-", "").ToLowerInvariant();
                return hex + "." + extensionNoDot.TrimStart('.');
            }
        }
    }
}
