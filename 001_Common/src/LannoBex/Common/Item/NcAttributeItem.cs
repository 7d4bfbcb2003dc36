/*
 * Describes one named attribute with a default value and a condition.
 */
using System;

namespace LannoBex.Common.Item
{
    public class NcAttributeItem
    {
        public Guid RowGuid { get; set; }
        public string Name { get; set; }
        public string DefaultValue { get; set; }
        public string Condition { get; set; }
        public int FieldIndex { get; set; }
        public string InnerHtml { get; set; }

        /// <summary>
        /// Each instance gets a new RowGuid, and Condition starts as "exists". ToString falls back
        /// to an empty string when Name is null.
        /// </summary>
        public NcAttributeItem()
        {
            this.RowGuid = System.Guid.NewGuid();
            this.Condition = "exists";
        }

        public override string ToString()
        {
            return Name ?? "";
        }
    }
}
