using LannoBex.Common.Helper;
using LannoBex.Common.Item;
using Newtonsoft.Json;
using Newtonsoft.Json.Linq;
using System;
using System.Collections.Generic;
using System.Linq;

namespace LannoBex.Common.Business
{
    /// <summary>
    /// Holds the turbo cache snapshot, read from four JSON files of a Data folder:
    /// TurboCacheUsers.json (user records as LdapHelper.WriteAllActiveMailboxUsersToJson writes
    /// them), TurboCacheGroupUsers.json (groups with their users, [{"DN","Users":[{"DN","Mail"}]}]),
    /// TurboCacheGroups.json and TurboCacheUserMails.json (group and user [{"DN","Mail"}] lists).
    /// </summary>
    public static class TurboCacheBusiness
    {
        private const string UsersFile = "TurboCacheUsers.json";
        private const string GroupUsersFile = "TurboCacheGroupUsers.json";
        private const string GroupsFile = "TurboCacheGroups.json";
        private const string UserMailsFile = "TurboCacheUserMails.json";

        /// <summary>
        /// The loaded snapshot; null when none is loaded, and the lookups then go to the directory.
        /// </summary>
        public static TurboCacheModel2 ReadModel { get; set; }

        /// <summary>
        /// Replaces ReadModel with the snapshot read from the folder. A missing file gives an
        /// empty list; a file that cannot be read leaves ReadModel null and writes an error.
        /// </summary>
        public static void LoadTurboCacheModel2(string folder)
        {
            try
            {
                // Null records are dropped. Keys become case-insensitive, so two keys differing
                // only in case make ToDictionary throw, and the catch then leaves ReadModel null.
                var users = Read<List<Dictionary<string, object>>>(folder, UsersFile)?
                    .Where(x => x != null)
                    .Select(x => x.ToDictionary(kv => kv.Key, kv => ToEngineValue(kv.Value), StringComparer.OrdinalIgnoreCase))
                    .ToList();

                // ReadModel gets the new snapshot in one assignment, after all four files are
                // read, so a failing file never leaves a half-built model.
                ReadModel = new TurboCacheModel2(
                    users,
                    Read<List<GroupUsersCacheItem>>(folder, GroupUsersFile),
                    Read<List<MailDNCacheItem>>(folder, GroupsFile),
                    Read<List<MailDNCacheItem>>(folder, UserMailsFile));
            }
            catch (Exception ex)
            {
                ReadModel = null;
                EventLogHelper.WriteError($"LoadTurboCacheModel2 {folder} {ex.Message}");
            }
        }

        /// <summary>
        /// Rough size of the loaded snapshot in bytes (MemoryHelper estimates); 0 when none is loaded.
        /// </summary>
        public static long GetTurboCacheSize()
        {
            // The reference is taken once, so a reload during the sum cannot mix two snapshots.
            var model = ReadModel;
            if (model == null)
            {
                return 0;
            }

            long size = 0;
            foreach (var record in model.Algorithm01)
            {
                foreach (var kv in record)
                {
                    size += MemoryHelper.CalculateKeyValuePairSize(kv.Key, kv.Value);
                }
            }

            // Photo bytes are counted by their length; only the keys are estimated.
            size += model.ThumbnailByDn.Sum(x => MemoryHelper.CalculateObjectSize(x.Key) + x.Value.Length);
            // Groups whose Users is null count as having no users.
            var items = model.Algorithm02.SelectMany(x => x.Users ?? new List<MailDNCacheItem>()).Concat(model.Algorithm03).Concat(model.Algorithm04);
            size += model.Algorithm02.Sum(x => MemoryHelper.CalculateObjectSize(x.DN)) + items.Sum(x => MemoryHelper.CalculateObjectSize(x.DN) + MemoryHelper.CalculateObjectSize(x.Mail));
            return size;
        }

        private static T Read<T>(string folder, string fileName) where T : class
        {
            var path = fileName.ToAttachPath(folder);
            // The file is read whole. Invalid JSON throws up to LoadTurboCacheModel2's catch.
            return path.IsExists() ? JsonConvert.DeserializeObject<T>(System.IO.File.ReadAllText(path)) : null;
        }

        /// <summary>
        /// JSON numbers come as long and arrays as JArray; the engine reads int (userAccountControl)
        /// and List&lt;object&gt; (multi-valued attributes).
        /// </summary>
        private static object ToEngineValue(object value)
        {
            // Only values that fit stay numbers of the smaller type: 512 becomes int, while
            // 5000000000 stays long.
            if (value is long number && number >= int.MinValue && number <= int.MaxValue)
            {
                return (int)number;
            }

            if (value is JArray array)
            {
                // JValue items are unwrapped to their raw value and nested arrays become nested
                // lists. For example [1,"a"] gives List<object>{1, "a"} with 1 as int.
                return array.Select(x => ToEngineValue(x is JValue item ? item.Value : x)).ToList();
            }

            return value;
        }
    }
}
