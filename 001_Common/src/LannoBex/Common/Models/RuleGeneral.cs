using System;

namespace LannoBex.Common.Models
{
    /// <summary>
    /// This is the RuleGeneral class
    /// </summary>
    public class RuleGeneral : ICloneable
    {
        /// <summary>
        /// This property is used to get or set the rule name
        /// </summary>
        public string RuleName { get; set; }
        /// <summary>
        /// This property is used to get or set the rule description
        /// </summary>
        public string Description { get; set; }
        /// <summary>
        /// This property is used to get or set whether is enable rule
        /// </summary>
        public bool IsEnableRule { get; set; }

        /// <summary>
        /// Constructor of RuleGeneral class
        /// </summary>
        public RuleGeneral()
        {
            // New rules start enabled.
            IsEnableRule = true;
        }

        /// <summary>
        /// This method is used to clone the object
        /// </summary>
        /// <returns></returns>
        public object Clone()
        {
            // A field-by-field copy; every member is a string or a bool.
            return new RuleGeneral {  RuleName = RuleName, Description = Description, IsEnableRule = IsEnableRule };
        }
    }
}
