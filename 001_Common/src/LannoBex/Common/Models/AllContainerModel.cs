using System.Collections.Generic;

namespace LannoBex.Common.Models
{
    /// <summary>
    /// This is the AllContainerModel class
    /// </summary>
    public class AllContainerModel
    {
        /// <summary>
        /// This property is used to get or set the rules
        /// </summary>
        public List<RuleModel> Rules { get; set; }
        /// <summary>
        /// Constructor of AllContainerModel class
        /// </summary>
        public AllContainerModel()
        {
            // Starts with an empty list, so Rules is never null after construction.
            Rules = new List<RuleModel>();
        }
    }
}
