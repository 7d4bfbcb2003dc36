/*
 * Holds one condition entry: a GUID key, a sort order, display text and an enabled flag, whose
 * ToString yields the display text.
 */
using System;

namespace LannoBex.Common.Business
{
    public class ConditionItem
    {
        public Guid ConditionGuid { get; set; }
        public int Order { get; set; }
        public string DisplayText { get; set; }
        public bool IsEnabled { get; set; }

        /// <summary>
        /// Starts enabled, like the other constructor's default.
        /// </summary>
        public ConditionItem()
        {
            IsEnabled = true;
        }

        public ConditionItem(Guid conditionGuid,int order, string displayText, bool isEnabled = true)
        {
            ConditionGuid = conditionGuid;
            Order = order;
            DisplayText = displayText;
            IsEnabled = isEnabled;
        }

        public override string ToString()
        {
            // Null DisplayText yields an empty string.
            return this.DisplayText ?? "";
        }
    }
}
