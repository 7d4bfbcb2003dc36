using LannoBex.Common.Item;
using System;
using System.Collections.Generic;

namespace LannoBex.Common.Models
{
    /// <summary>
    /// This is the ConditionalFieldModel class, which is used to store the conditional field model
    /// </summary>
    public class ConditionalFieldModel
    {
        /// <summary>
        /// This property is used to get or set the row guid
        /// </summary>
        public Guid RowGuid { get; set; }
        /// <summary>
        /// This property is used to get or set the conditional field name
        /// </summary>
        public string Name { get; set; }
        /// <summary>
        /// This property is used to get or set the final else
        /// </summary>
        public string FinalElse { get; set; }
        /// <summary>
        /// This property is used to get or set the conditional field
        /// </summary>
        public List<NcConditionalFieldItem> ConditionalFields { get; set; }
        /// <summary>
        /// Constructor of ConditionalFieldModel class
        /// </summary>
        public ConditionalFieldModel()
        {
            // Each new instance gets a fresh RowGuid; the default name is "ConditionalField".
            RowGuid = Guid.NewGuid();
            Name = "ConditionalField";
            FinalElse = string.Empty;
            ConditionalFields = new List<NcConditionalFieldItem>();
        }

        public override string ToString()
        {
            // Returns the name for list display, or an empty string when Name is null.
            return Name ?? "";
        }
    }
}
