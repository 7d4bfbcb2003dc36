using LannoBex.Common.Business;
using System;

namespace LannoBex.Common.Models
{
    /// <summary>
    /// This is the FunctionCondition class
    /// </summary>
    public class FunctionCondition : ICloneable
    {
        /// <summary>
        /// This property is used to get or set the row guid
        /// </summary>
        public Guid RowGuid { get; set; }
        /// <summary>
        /// This property is used to get or set the order num
        /// </summary>
        public int OrderNum { get; set; }
        /// <summary>
        /// This property is used to get or set the alias name
        /// </summary>
        public string AliasName { get; set; }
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
        /// Constructor of FunctionCondition class
        /// </summary>
        public FunctionCondition()
        {
            // The default field is sender and the default operator is None; OrderNum stays 0 and
            // AliasName stays null.
            RowGuid = Guid.NewGuid();
            FieldType = ConditionHelper.FieldSenderGuid;
            OperatorType = ConditionHelper.NoneGuid;
        }

        /// <summary>
        /// This method is used to clone the object
        /// </summary>
        /// <returns></returns>
        public object Clone()
        {
            // Value is copied as the same object.
            return new FunctionCondition
            {
                RowGuid = RowGuid,
                OrderNum = OrderNum,
                AliasName = AliasName,
                Value = Value,
                FieldType = FieldType,
                OperatorType = OperatorType,
            };
        }

        public override string ToString()
        {
            return AliasName ?? "";
        }
    }
}
