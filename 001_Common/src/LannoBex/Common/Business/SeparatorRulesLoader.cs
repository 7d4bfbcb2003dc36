using System;
using System.Collections.Generic;
using System.Linq;
using System.Net;
using System.Text.RegularExpressions;

namespace LannoBex.Common.Business
{
    /// <summary>
    /// Bộ nạp tokens anchor từ mảng:
    /// - "※<regex>"  => IsRegex = true
    /// - "§…§"    => như chuỗi nhưng .NET Regex.Escape
    /// - "<chuỗi>" => .NET Regex.Escape, ưu tiên thấp nhất
    /// </summary>
    public static class SeparatorRulesLoader
    {
        /// <summary>
        /// Tạo danh sách <see cref="SeparatorRule"/>.
        /// Sắp xếp: ưu tiên ↑, độ dài neo ↓ để regex dài hơn chạy trước.
        /// </summary>
        public static List<SeparatorRule> FromArray(IEnumerable<string> lines)
        {
            // Null input gives an empty list; blank lines are dropped and the rest are trimmed,
            // while SourceRaw keeps the untrimmed line.
            var rules = new List<SeparatorRule>();
            foreach (var line in lines ?? Enumerable.Empty<string>())
            {
                if (string.IsNullOrWhiteSpace(line)) continue;

                var raw = line.Trim();
                bool isRegex = raw.StartsWith("※");
                // A lone "§" has length 1 and falls through to the plain literal branch; "※" is
                // tested first, so "※§x§" is a regex.
                bool isKeepEscape = raw.Length >= 2 && raw[0] == '§' && raw[raw.Length - 1] == '§';

                if (isRegex)
                {
                    // Only the leading marker is removed, and HTML entities are decoded so
                    // patterns can be stored entity-encoded.
                    string pattern = WebUtility.HtmlDecode(raw.Substring(1));
                    rules.Add(new SeparatorRule
                    {
                        Pattern = pattern,
                        IsRegex = true,
                        Insert = InsertSide.Before,
                        Priority = 10, // cao
                        SourceRaw = line
                    });
                }
                else if (isKeepEscape)
                {
                    // Both § markers are stripped and the inner text is matched literally after
                    // escaping.
                    string inner = WebUtility.HtmlDecode(raw.Substring(1, raw.Length - 2));
                    rules.Add(new SeparatorRule
                    {
                        Pattern = Regex.Escape(inner),
                        IsRegex = true, // đã escape → xem như regex
                        Insert = InsertSide.Before,
                        Priority = 20,
                        SourceRaw = line
                    });
                }
                else
                {
                    // The whole trimmed line, including any stray markers, is matched literally.
                    string literal = WebUtility.HtmlDecode(raw);
                    rules.Add(new SeparatorRule
                    {
                        Pattern = Regex.Escape(literal),
                        IsRegex = true, // chuỗi thường cũng xử lý như regex-escaped
                        Insert = InsertSide.Before,
                        Priority = 30,   // thấp
                        SourceRaw = line
                    });
                }
            }

            // Lower Priority first (10 regex, 20 §…§, 30 literal), then longer patterns first;
            // escaped length counts, so "a.b" (escaped "a\.b", 4) sorts ahead of "abc" (3).
            return rules
                .OrderBy(r => r.Priority)
                .ThenByDescending(r => r.Pattern.Length)
                .ToList();
        }
    }
}
