using System.Text.RegularExpressions;

namespace LannoBex.Common.Business
{
    /// <summary>
    /// Quy tắc chèn chữ ký (không phụ thuộc WinForms/WPF).
    /// </summary>
    public sealed class SeparatorRule
    {
        /// <summary>
        /// Pattern theo .NET Regex (khi IsRegex = true) hoặc chuỗi thường (khi IsRegex = false).
        /// </summary>
        public string Pattern { get; set; } = string.Empty;

        /// <summary>
        /// True = Pattern được xem là Regex hợp lệ của .NET.
        /// </summary>
        public bool IsRegex { get; set; } = true;

        /// <summary>
        /// Vị trí chèn: trước hoặc sau match.
        /// </summary>
        public InsertSide Insert { get; set; }

        /// <summary>
        /// Dịch chuyển thêm N khối <c>div/p/table...</c> lên phía trước.
        /// </summary>
        public int BlocksBefore { get; set; }

        /// <summary>
        /// Ưu tiên thấp hơn = chạy sớm hơn.
        /// </summary>
        public int Priority { get; set; } = 100;

        /// <summary>
        /// Chuỗi nguyên bản từ mảng (nếu cần log/debug).
        /// </summary>
        public string SourceRaw { get; set; } = string.Empty;
    }
}
