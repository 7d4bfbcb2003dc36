/*
 * Two helpers: a typed read from a string-to-object dictionary that falls back to default instead
 * of throwing, and a check of whether a string is valid Base64.
 */
using System;
using System.Collections.Generic;
using System.Security.Cryptography;
using System.Text.RegularExpressions;

namespace LannoBex.Common.Extensions
{
    public static class ConditionEngineBusinessExtensions
    {
        public static T ToGetValue<T>(this Dictionary<string, object> dict, string key)
        {
            try
            {
                // A null dictionary, a missing key or a null value gives default(T). A null key
                // makes TryGetValue throw, and the catch turns that into default as well.
                if (dict == null || !dict.TryGetValue(key, out var value) || value == null)
                    return default;

                // This is an unboxing cast, so the stored type must match: a boxed int read as
                // long fails and returns 0.
                return (T)value;
            }
            catch
            {
                return default;
            }
        }
        /// <summary>
        /// Veri Base64 formatında mı?
        /// </summary>
        /// <returns>true: Base64, false: Base64 değil</returns>
        public static bool IsBase64(this string input)
        {
            if (string.IsNullOrWhiteSpace(input))
                return false;

            // 1) Uzunluk 4'ün katı olmalı
            if (input.Length % 4 != 0)
                return false;

            // 2) Sadece Base64 karakterleri içeriyor olmalı
            if (!Regex.IsMatch(input, @"^[A-Za-z0-9\+/]*={0,2}$"))
                return false;

            // 3) Gerçekten decode edilebilir mi?
            try
            {
                // Decoding is the final test. The bytes are discarded, and any exception means the
                // string is not Base64.
                var bytes = Convert.FromBase64String(input);
                return true;
            }
            catch
            {
                return false;
            }
        }
    }
}
