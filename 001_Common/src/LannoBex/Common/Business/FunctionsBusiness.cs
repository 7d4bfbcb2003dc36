/*
 * Reads a list of FunctionCondition entries from a JSON file, writes such a list back, and keeps
 * one loaded list in SharedMemory. LoadParameters and SaveCatalog both renumber OrderNum from 1 in
 * list order. GetCachedParameters loads from the file only when nothing is stored under its key,
 * and nothing here updates the cached list after it is set.
 */
using LannoBex.Common.Contants;
using LannoBex.Common.Models;
using System.Collections.Generic;
using System.Linq;

namespace LannoBex.Common.Business
{
    /// <summary>
    /// Nghiệp vụ Functions.
    /// </summary>
    public class FunctionsBusiness
    {
        public static List<FunctionCondition> LoadParameters()
        {
            List<FunctionCondition> parameters = new List<FunctionCondition>();
            var filePath = PathConstants.NCFunctionsJson;

            if (FileExtensions.IsExists(filePath))
            {
                string json = FileHelper.Instance.ReadAllText(filePath);
                parameters = JsonHelper.Instance.DeserizalizeObject<List<FunctionCondition>>(json);
                // A deserializer result of null becomes an empty list, so callers always get a
                // list.
                if (parameters == null)
                {
                    parameters = new List<FunctionCondition>();
                }
            }

            int index = 0;
            foreach (var item in parameters)
            {
                index++;
                item.OrderNum = index;
            }

            // OrderNum was just set to 1..n in list order, so this sort keeps the file's order.
            parameters = parameters.OrderBy(x => x.OrderNum).ToList();
            return parameters;
        }

        public static void SaveCatalog(List<FunctionCondition> list)
        {
            var filePath = PathConstants.NCFunctionsJson;
            if (list == null)
            {
                list = new List<FunctionCondition>();
            }

            // Numbering follows list order: three items get OrderNum 1, 2, 3 before being written.
            int index = 0;
            foreach (var item in list)
            {
                index++;
                item.OrderNum = index;
            }

            var text = JsonHelper.Instance.SerializeObject(list, false);
            FileHelper.Instance.WriteToFile(filePath, text);
        }

        public static List<FunctionCondition> GetCachedParameters()
        {
            string key = "GetCachedFunctions";
            var cached = SharedMemory.Get<List<FunctionCondition>>(key);
            if (cached == null)
            {
                var functions = LoadParameters();
                if (functions != null)
                {
                    SharedMemory.AddOrUpdate(key, functions);
                    return functions;
                }
                cached = new List<FunctionCondition>();
                SharedMemory.AddOrUpdate(key, cached);
            }

            return cached;
        }
    }
}
