/*
 * Hands out case-insensitive, culture-invariant, compiled Regex objects with a 250 ms match
 * timeout, cached per pattern string for the life of the process. IsMatch and Match use the cache
 * and treat null input as empty.
 */
using System;
using System.Collections.Concurrent;
using System.Text.RegularExpressions;

namespace LannoBex.Common.Extensions
{
    public static class SafeRegex
    {
        // Regex nesnelerini tekrar tekrar derleme
        private static readonly ConcurrentDictionary<string, Regex> Cache = new ConcurrentDictionary<string, Regex>();

        // Küçük ama önemli: ReDoS riskini düşürür
        private static readonly TimeSpan DefaultTimeout = TimeSpan.FromMilliseconds(250);


        #region Public API

        /// <summary>
        /// An invalid pattern throws from the factory and is not cached, so it throws again on each
        /// call. A match that exceeds the timeout throws RegexMatchTimeoutException to the caller.
        /// </summary>
        public static Regex Get(string pattern)
        {
            return Cache.GetOrAdd(
                pattern,
                p => new Regex(
                    p,
                    RegexOptions.IgnoreCase |
                    RegexOptions.Compiled |
                    RegexOptions.CultureInvariant,
                    DefaultTimeout
                )
            );
        }

        public static bool IsMatch(string input, string pattern)
        {
            return Get(pattern).IsMatch(input ?? string.Empty);
        }

        public static Match Match(string input, string pattern)
        {
            return Get(pattern).Match(input ?? string.Empty);
        }

        #endregion
    }
}
