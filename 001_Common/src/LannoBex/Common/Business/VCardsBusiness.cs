/*
 * Reads, writes and caches a list of vCard models stored as JSON at a fixed path. LoadVCards falls
 * back to an empty list when the file is missing or deserializes to null, and SaveVCards writes an
 * empty list for null input. GetCachedVCards loads the list on first use and keeps it in
 * SharedMemory, and saving does not touch that cached entry.
 */
using LannoBex.Common.Contants;
using LannoBex.Common.Item;
using System.Collections.Generic;

namespace LannoBex.Common.Business
{
    public class VCardsBusiness
    {
        public static List<VCardModel> LoadVCards()
        {
            var list = new List<VCardModel>();
            var path = PathConstants.VCardsJson;
            if (path.IsExists())
            {
                var raw = Singleton<FileHelper>.Instance.ReadAllText(path);
                list = Singleton<JsonHelper>.Instance.DeserizalizeObject<List<VCardModel>>(raw);

                // A null deserialization result is replaced, so callers get an empty list instead
                // of null.
                if (list == null)
                {
                    list = new List<VCardModel>();
                }
            }
            return list;
        }

        public static void SaveVCards(List<VCardModel> list)
        {
            var path = PathConstants.VCardsJson;
            if (list == null)
            {
                list = new List<VCardModel>();
            }
            string raw = Singleton<JsonHelper>.Instance.SerializeObject(list, false);
            Singleton<FileHelper>.Instance.WriteToFile(path, raw);
        }

        public static List<VCardModel> GetCachedVCards()
        {
            var key = "GetCachedVCards";
            var value = SharedMemory.Get<List<VCardModel>>(key);
            // On a cache miss the file is read and the list stored under the fixed key, so later
            // calls skip the file read.
            if (value == null)
            {
                var vCards = LoadVCards();
                if (vCards != null)
                {
                    SharedMemory.AddOrUpdate(key, vCards);
                    return vCards;
                }
                else
                {
                    value = new List<VCardModel>();
                    SharedMemory.AddOrUpdate(key, value);
                }
            }
            return value;
        }
    }
}
