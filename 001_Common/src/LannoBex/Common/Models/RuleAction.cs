using LannoBex.Common.Business;
using System;

namespace LannoBex.Common.Models
{
    /// <summary>
    /// This is the RuleAction class
    /// </summary>
    public class RuleAction : ICloneable
    {
        /// <summary>
        /// This property is used to get or set the row guid
        /// </summary>
        public Guid RowGuid { get; set; }
        /// <summary>
        /// This property is used to get or set the action guid
        /// </summary>
        public Guid ActionGuid { get; set; }
        /// <summary>
        /// This property is used to get or set the action type
        /// </summary>
        public ActionTypeEnum ActionType { get; set; }
        /// <summary>
        /// This property is used to get or set the display name
        /// </summary>
        public string DisplayName { get; set; }

        /// <summary>
        /// Constructor of RuleAction class
        /// </summary>
        public RuleAction()
        {
            // Each new action gets a fresh RowGuid.
            RowGuid = Guid.NewGuid();
        }

        public override string ToString()
        {
            // Gives the action type's display name, then "-", then DisplayName, e.g. "Type-Name".
            return ActionType.GetDisplayName() + "-" + DisplayName;
        }
        /// <summary>
        /// This method is used to clone the object
        /// </summary>
        /// <returns></returns>
        public object Clone()
        {
            // RowGuid is not copied, so the clone gets a new one from the constructor.
            return new RuleAction
            {
                ActionGuid = ActionGuid,
                ActionType = ActionType,
                DisplayName = DisplayName,
            };
        }
    }
}
