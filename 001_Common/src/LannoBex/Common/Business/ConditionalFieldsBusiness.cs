/*
 * Keeps the list of conditional field models in the NCConditionalFieldsJson file and in a
 * SharedMemory entry. LoadParameters reads and deserializes the file, SaveCatalog serializes a
 * list and writes it back, and GetCachedParameters loads the file once and then serves the list
 * stored under a fixed key.
 */
using LannoBex.Common.Contants;
using LannoBex.Common.Models;
using System.Collections.Generic;

namespace LannoBex.Common.Business
{
    public class ConditionalFieldsBusiness
    {
        public static List<ConditionalFieldModel> LoadParameters()
        {
            List<ConditionalFieldModel> list = new List<ConditionalFieldModel>();
            var path = PathConstants.NCConditionalFieldsJson;
            if (FileExtensions.IsExists(path))
            {
                var json = Singleton<FileHelper>.Instance.ReadAllText(path);
#pragma warning disable CS0618
                list = Singleton<JsonHelper>.Instance.DeserizalizeObject<List<ConditionalFieldModel>>(json);
#pragma warning restore CS0618
                // A file that deserializes to null becomes an empty list, so neither a missing
                // file nor one holding null reaches callers as null.
                if (list == null)
                {
                    list = new List<ConditionalFieldModel>();
                }
            }
            return list;
        }

        public static void SaveCatalog(List<ConditionalFieldModel> list)
        {
            var path = PathConstants.NCConditionalFieldsJson;
            // A null argument is saved as an empty JSON list rather than skipped.
            if (list == null)
            {
                list = new List<ConditionalFieldModel>();
            }
#pragma warning disable CS0618
            var json = Singleton<JsonHelper>.Instance.SerializeObject(list, false);
#pragma warning restore CS0618
            Singleton<FileHelper>.Instance.WriteToFile(path, json);
        }

        public static List<ConditionalFieldModel> GetCachedParameters()
        {
            var key = "GetCachedConditionalFields";
            var value = SharedMemory.Get<List<ConditionalFieldModel>>(key);
            // A null entry counts as not yet cached; once a list is stored, later calls return it
            // without reading the file again.
            if (value == null)
            {
                var list = LoadParameters();
                if (list != null)
                {
                    SharedMemory.AddOrUpdate(key, list);
                    return list;
                }

                value = new List<ConditionalFieldModel>();
                SharedMemory.AddOrUpdate(key, value);
            }

            return value;
        }
    }
}
