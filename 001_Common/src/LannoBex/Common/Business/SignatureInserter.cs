using System;
using System.Collections.Generic;
using System.Text.RegularExpressions;
using LannoBex.Common.Extensions;

namespace LannoBex.Common.Business
{
    /// <summary>
    /// Chèn nội dung vào HTML theo rules (ứng viên theo vị trí xuất hiện sớm nhất).
    /// </summary>
    public static class SignatureInserter
    {
        // (tuỳ chọn) để dịch chuyển theo block nếu cần
        private static readonly Regex BlockTagRx = new Regex(
            @"<(div|p|table|thead|tbody|tfoot|tr|td|th|blockquote|section|article|ul|ol|li|hr|br|h[1-6])\b[^>]*>",
            RegexOptions.IgnoreCase | RegexOptions.Compiled | RegexOptions.CultureInvariant);

        /// <summary>
        /// Chèn theo rules. Mặc định thêm "(?m)" vào regex chưa có cờ (giúp ^...$ theo dòng).
        /// </summary>
        public static string InsertContentBasedOnConditions(
            string html,
            string contentToInsert,
            IReadOnlyList<SeparatorRule> rules,
            bool forceMultiline = true)
        {
            // With no HTML, the content alone is returned and rules are not applied.
            if (string.IsNullOrEmpty(html))
                return contentToInsert ?? string.Empty;

            if (rules == null || rules.Count == 0)
                return FallbackInsert(html, contentToInsert);

            // ứng viên: (matchIndexClosest, length, rule)
            int? bestIndex = null;
            // Length of the chosen match, used to step past it when inserting After.
            int bestLen = 0;
            SeparatorRule chosen = null;

            foreach (var rule in rules)
            {
                // Rules that are null or have an empty pattern are skipped rather than matching at
                // index 0.
                if (rule == null || string.IsNullOrEmpty(rule.Pattern))
                    continue;

                string pattern = forceMultiline ? EnsureMultiline(rule.Pattern) : rule.Pattern;
                var m = SafeRegex.Match(html, pattern);
                if (!m.Success) continue;

                // Earliest match position wins regardless of priority; priority only breaks ties,
                // since an equal index does not replace the earlier rule.
                if (bestIndex == null || m.Index < bestIndex.Value)
                {
                    bestIndex = m.Index;
                    bestLen = m.Length;
                    chosen = rule;

                    // sớm thoát nếu tìm thấy ngay ở đầu tài liệu
                    if (bestIndex.Value == 0) break;
                }
            }

            if (bestIndex == null)
                return FallbackInsert(html, contentToInsert);

            // An After insert starts past the match; BlocksBefore then moves that spot back to the
            // start of the N-th block tag before it.
            int targetIndex = bestIndex.Value;
            if ((chosen?.Insert ?? InsertSide.Before) == InsertSide.After)
                targetIndex += bestLen;

            // tự động dời BlocksBefore khối phía trước nếu cần
            targetIndex = MoveBlocksBefore(html, targetIndex, chosen?.BlocksBefore ?? 0);

            return html.Insert(targetIndex, contentToInsert ?? string.Empty);
        }

        /// <summary>
        /// Tìm khối (div/p/table/...) phía trước targetIndex để dịch chuyển. Nếu không có thì trả về targetIndex.
        /// Triển khai đơn giản theo chỉ số (không tính bậc lồng nhau); đủ dùng cho đa số template email đơn giản.
        /// </summary>
        private static int MoveBlocksBefore(string html, int targetIndex, int blocksBefore)
        {
            // Zero or negative counts, or an anchor at index 0, leave the position unchanged.
            if (blocksBefore <= 0 || targetIndex <= 0) return targetIndex;

            // Tìm các block xuất hiện trước targetIndex, rồi lùi N block cuối cùng
            var before = html.Substring(0, Math.Min(targetIndex, html.Length));
            var blocks = BlockTagRx.Matches(before);
            // With no opening block tag before the anchor, the position stays at the match.
            if (blocks.Count == 0) return targetIndex;

            int newIndex = targetIndex;
            // Walks back through the last N block tags before the anchor; if N exceeds the count
            // it stops at the first block. Example: blocks at 10, 40, 70, anchor 90, N=2 gives 40.
            for (int i = blocksBefore, idx = blocks.Count - 1; idx >= 0 && i > 0; i--, idx--)
            {
                newIndex = blocks[idx].Index; // dời lên sát đầu của block được chọn
            }
            return newIndex;
        }

        /// <summary>
        /// Phương án dự phòng theo yêu cầu: chèn trước &lt;/body&gt; nếu không match rule nào.
        /// </summary>
        private static string FallbackInsert(string html, string contentToInsert)
        {
            // The last </body>, found case-insensitively, is used so that earlier literal
            // occurrences in content are not chosen.
            int index = html.LastIndexOf("</body>", StringComparison.OrdinalIgnoreCase);
            if (index >= 0)
                return html.Insert(index, contentToInsert ?? string.Empty);

            // Nếu thiếu </body>, thêm mới trước EOF với newline an toàn
            return html.EndsWith("\n")
                ? html + (contentToInsert ?? string.Empty)
                : html + "\n" + (contentToInsert ?? string.Empty);
        }

        /// <summary>
        /// Only a leading inline-flag group is detected; any other pattern, even one with a flag
        /// group later on, gets (?m) prefixed so ^ and $ match per line.
        /// </summary>
        private static string EnsureMultiline(string pattern)
        {
            // Nếu pattern đã có cờ nội tuyến như (?im) hoặc (?m)/(?s) ở đầu thì bỏ qua
            if (pattern.StartsWith("(?m", StringComparison.Ordinal) ||
                pattern.StartsWith("(?i", StringComparison.Ordinal) ||
                pattern.StartsWith("(?s", StringComparison.Ordinal) ||
                pattern.StartsWith("(?x", StringComparison.Ordinal) ||
                pattern.StartsWith("(?n", StringComparison.Ordinal) ||
                pattern.StartsWith("(?-m", StringComparison.Ordinal))
            {
                return pattern;
            }
            return "(?m)" + pattern;
        }
    }
}
