/*
 * Loads and saves a list of NcAttributeItem as JSON in the file at PathConstants.NCAttributesJson,
 * and keeps one copy of that list in SharedMemory. LoadParameters returns an empty list, not null,
 * when the path check fails or the JSON deserializes to null. GetCachedParameters fills the cache
 * from LoadParameters on first use. SaveCatalog writes only the file, so an entry already cached
 * keeps its earlier contents.
 */
using LannoBex.Common.Business;
using LannoBex.Common.Contants;
using LannoBex.Common.Item;
using System.Collections.Generic;
using System.IO.Compression;

namespace LannoBex.Common.Business
{
    public class ParametersBusiness
    {
        public static List<NcAttributeItem> LoadParameters()
        {
            List<NcAttributeItem> list = new List<NcAttributeItem>();
            string path = PathConstants.NCAttributesJson;
            if (path.IsExists())
            {
                string parametersJson = Singleton<FileHelper>.Instance.ReadAllText(path);
                list = Singleton<JsonHelper>.Instance.DeserizalizeObject<List<NcAttributeItem>>(parametersJson);
                if (list == null)
                {
                    list = new List<NcAttributeItem>();
                }
            }
            return list;
        }
        public static void SaveCatalog(List<NcAttributeItem> list)
        {
            string path = PathConstants.NCAttributesJson;
            // A null argument is serialized as an empty list.
            if(list==null)
            {
                list = new List<NcAttributeItem>();
            }
            string parametersJson = Singleton<JsonHelper>.Instance.SerializeObject(list, false);
            Singleton<FileHelper>.Instance.WriteToFile(path, parametersJson);
        }
        public static List<NcAttributeItem> GetCachedParameters()
        {
            // The cache key is the literal text "GetCachedParameters", so any other code reading
            // or replacing this entry must use the same string.
            string cacheName = nameof(GetCachedParameters);
            List<NcAttributeItem> list = SharedMemory.Get<List<NcAttributeItem>>(cacheName);

            if (list == null)
            {

                List<NcAttributeItem> parameters = LoadParameters();
                if (parameters != null)
                {
                    SharedMemory.AddOrUpdate(cacheName, parameters);
                    return parameters;
                }
                list = new List<NcAttributeItem>();
                SharedMemory.AddOrUpdate(cacheName,list);
            }
            return list;
        }
    }
}
