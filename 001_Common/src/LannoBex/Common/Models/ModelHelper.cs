using LannoBex.Common.Contants;
using System.Linq;

namespace LannoBex.Common.Models
{
    /// <summary>
    /// This is the ModelHelper class, which is used to help manage models
    /// </summary>
    public static class ModelHelper
    {
        /// <summary>
        /// This method is used to load model
        /// </summary>
        /// <returns></returns>
        public static AllContainerModel LoadModel()
        {
            AllContainerModel model = null;
            // A missing file gives an empty model; a file that exists but fails to deserialize may
            // give null.
            if (FileExtensions.IsExists(PathConstants.AllContainerModelJson))
            {
                model = JsonHelper.Instance.DeserizalizeObject<AllContainerModel>(FileHelper.Instance.ReadAllText(PathConstants.AllContainerModelJson));
            }
            else
            {
                model = new AllContainerModel();
            }

            return model;
        }
        /// <summary>
        /// This method is used to save model
        /// </summary>
        /// <param name="ruleModel"></param>
        /// <param name="model"></param>
        public static void SaveModel(RuleModel ruleModel, AllContainerModel model)
        {
            if (ruleModel != null)
            {
                // The rule is added only when its RuleGuid is not already in the list; an existing
                // entry is not replaced.
                if (model.Rules.FirstOrDefault(x => x.RuleGuid == ruleModel.RuleGuid) == null)
                {
                    model.Rules.Add(ruleModel);
                }
            }

            // OrderNum is renumbered from 1 in list order, so the list order is the saved order.
            for (int i = 0; i < model.Rules.Count; i++)
            {
                model.Rules[i].OrderNum = i + 1;
            }

            FileHelper.Instance.WriteToFile(PathConstants.AllContainerModelJson, JsonHelper.Instance.SerializeObject(model, false));
        }
    }
}
