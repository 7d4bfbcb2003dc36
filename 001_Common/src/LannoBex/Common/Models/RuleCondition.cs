using LannoBex.Common.Business;
using LannoBex.Common.Item;
using System;

namespace LannoBex.Common.Models
{
    /// <summary>
    /// This is the RuleCondition class
    /// </summary>
    public class RuleCondition : ICloneable
    {
        /// <summary>
        /// This property is used to get or set the row guid
        /// </summary>
        public Guid RowGuid { get; set; }
        /// <summary>
        /// This property is used to get or set the group
        /// </summary>
        public string Group { get; set; }
        /// <summary>
        /// This property is used to get or set the field type
        /// </summary>
        public Guid FieldType { get; set; }
        /// <summary>
        /// This property is used to get or set the operator type
        /// </summary>
        public Guid OperatorType { get; set; }
        /// <summary>
        /// This property is used to get or set the value
        /// </summary>
        public object Value { get; set; }
        /// <summary>
        /// This property is used to get or set the and or type
        /// </summary>
        public Guid AndOrType { get; set; }
        /// <summary>
        /// This property is used to get or set whether is enabled
        /// </summary>
        public bool IsEnabled { get; set; }

        /// <summary>
        /// Constructor of RuleCondition class
        /// </summary>
        public RuleCondition()
        {
            // A new condition tests the sender field, with no operator yet, joined by And, and
            // starts enabled.
            RowGuid = Guid.NewGuid();
            Group = "";
            FieldType = ConditionHelper.FieldSenderGuid;
            OperatorType = ConditionHelper.NoneGuid;
            AndOrType = ConditionHelper.AndGuid;
            IsEnabled = true;
        }

        /// <summary>
        /// This method is used to clone the object
        /// </summary>
        /// <returns></returns>
        public object Clone()
        {
            // Value is copied as the same object; RowGuid is kept the same as the source.
            return new RuleCondition
            {
                RowGuid = RowGuid,
                Group = Group,
                FieldType = FieldType,
                OperatorType = OperatorType,
                Value = Value,
                AndOrType = AndOrType,
                IsEnabled = IsEnabled,
            };
        }
    }
}
