/*
 * Describes one conditional rule: a property, a comparison, a match value and a result value.
 * ToString renders the rule as a numbered line.
 */
using System;

namespace LannoBex.Common.Item
{
    public class NcConditionalFieldItem
    {
        public Guid RowGuid { get; set; }
        public int OrderNum { get; set; }
        public string ADProperty { get; set; }
        public string Condition { get; set; }
        public string MatchValue { get; set; }
        public string ThenValue { get; set; }

        /// <summary>
        /// MatchValue and ThenValue are not set here. ToString handles them when IsNullOrEmpty
        /// reports true for them.
        /// </summary>
        public NcConditionalFieldItem()
        {
            this.RowGuid = System.Guid.NewGuid();
            this.OrderNum = 0;
            this.ADProperty = string.Empty;
            this.Condition = "Equals";
        }

        public override string ToString()
        {
            string mValue = this.MatchValue;
            string tValue = this.ThenValue;

            // An empty value shows as -empty-. A value wrapped in braces is shown as is. Any other
            // value is put in quotes.
            if (mValue.IsNullOrEmpty())
            {
                mValue = "-empty-";
            }
            else if (!mValue.StartsWith("{") || !mValue.EndsWith("}"))
            {
                mValue = "\"" + this.MatchValue + "\"";
            }

            if (tValue.IsNullOrEmpty())
            {
                tValue = "-empty-";
            }
            else if (!tValue.StartsWith("{") || !tValue.EndsWith("}"))
            {
                tValue = "\"" + this.ThenValue + "\"";
            }

            // The display number is OrderNum plus 1, padded to four digits, and OR is added after
            // the first rule. Example: OrderNum 2, ADProperty dept, Condition Equals, MatchValue
            // Sales, ThenValue {title} gives 0003    OR If dept Equals "Sales" then {title}.
            return ((this.OrderNum + 1).ToString("0000")) + "    " + (this.OrderNum > 0 ? "OR " : "") + "If " + this.ADProperty + " " + this.Condition + " " + mValue + " then " + tValue;
        }
    }
}
