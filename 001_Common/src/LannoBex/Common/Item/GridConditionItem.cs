using System;

namespace LannoBex.Common.Item
{
    /// <summary>
    /// One row of the rule grid: a RuleCondition with its field, operator and connector as text.
    /// </summary>
    public class GridConditionItem
    {
        public int OrderNum { get; set; }
        public string Group { get; set; } = string.Empty;
        /// <summary>
        /// Starts as Guid.Empty; nothing here assigns a fresh one.
        /// </summary>
        public Guid RowGuid { get; set; }
        public string Field { get; set; } = string.Empty;
        public string Operator { get; set; } = string.Empty;
        public string Value { get; set; } = string.Empty;
        public string AndOr { get; set; } = string.Empty;
        /// <summary>
        /// False by default, so a new row is disabled until set.
        /// </summary>
        public bool IsEnabled { get; set; }
    }
}
