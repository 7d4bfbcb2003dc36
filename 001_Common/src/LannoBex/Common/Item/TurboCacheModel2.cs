/*
 * Builds a read-only lookup cache from four input sequences. These are attribute dictionaries
 * keyed by name, groups with member lists, and two flat lists of mail/DN items. The constructor
 * copies each sequence into an array, then builds every index once. All indexes use
 * case-insensitive ordinal keys, so later lookups are plain dictionary hits. While building,
 * thumbnail photos are moved out of the attribute dictionaries into their own map, which changes
 * the dictionary objects the caller passed in. The public helpers only read these prebuilt
 * indexes. Only the constructor assigns the properties.
 */
using System;
using System.Collections.Generic;
using System.Linq;

namespace LannoBex.Common.Item
{
    public sealed class TurboCacheModel2
    {
        /// <summary>
        /// These lists keep the input order. The dictionary objects are the caller's own, shared by
        /// reference with the ByDn and ByMail indexes below.
        /// </summary>
        public IReadOnlyList<Dictionary<string, Object>> Algorithm01 { get; private set; }
        public IReadOnlyList<GroupUsersCacheItem> Algorithm02 { get; private set; }
        public IReadOnlyList<MailDNCacheItem> Algorithm03 { get; private set; }
        public IReadOnlyList<MailDNCacheItem> Algorithm04 { get; private set; }

        /// <summary>
        /// Keys come from each record's distinguishedName and mail entries. Values are the same
        /// record objects held in Algorithm01.
        /// </summary>
        public IReadOnlyDictionary<string, Dictionary<string, Object>> Algorithm01ByDn { get; private set; }
        public IReadOnlyDictionary<string, Dictionary<string, Object>> Algorithm01ByMail { get; private set; }
        public IReadOnlyDictionary<string, byte[]> ThumbnailByDn { get; private set; }

        public IReadOnlyDictionary<string, GroupUsersCacheItem> Algorithm02ByGroupDn { get; private set; }
        /// <summary>
        /// Outer key is the group DN. The inner map holds that group's members, keyed by DN or by
        /// mail.
        /// </summary>
        public IReadOnlyDictionary<string, IReadOnlyDictionary<string, MailDNCacheItem>> Algorithm02UsersByGroupDn_UserDnKey { get; private set; }
        public IReadOnlyDictionary<string, IReadOnlyDictionary<string, MailDNCacheItem>> Algorithm02UsersByGroupDn_UserMailKey { get; private set; }
        /// <summary>
        /// Reverse maps from a member's mail or DN to every group DN that lists it, merged across
        /// all groups.
        /// </summary>
        public IReadOnlyDictionary<string, IReadOnlyCollection<string>> Algorithm02GroupsByUserMail { get; private set; }
        public IReadOnlyDictionary<string, IReadOnlyCollection<string>> Algorithm02GroupsByUserDn { get; private set; }

        public IReadOnlyDictionary<string, MailDNCacheItem> Algorithm03ByGroupDn { get; private set; }
        public IReadOnlyDictionary<string, MailDNCacheItem> Algorithm03ByGroupMail { get; private set; }

        public IReadOnlyDictionary<string, MailDNCacheItem> Algorithm04ByUserDn { get; private set; }
        public IReadOnlyDictionary<string, MailDNCacheItem> Algorithm04ByUserMail { get; private set; }

        public TurboCacheModel2(
            IEnumerable<Dictionary<string, Object>> algo01,
            IEnumerable<GroupUsersCacheItem> algo02,
            IEnumerable<MailDNCacheItem> algo03,
            IEnumerable<MailDNCacheItem> algo04)
        {
            // A null argument becomes an empty array, so every index below is built, just empty.
            // ToArray fixes the contents at construction, so later changes to the source sequence
            // are not seen.
            Algorithm01 = (algo01 ?? new Dictionary<string, Object>[0]).ToArray();
            Algorithm02 = (algo02 ?? new GroupUsersCacheItem[0]).ToArray();
            Algorithm03 = (algo03 ?? new MailDNCacheItem[0]).ToArray();
            Algorithm04 = (algo04 ?? new MailDNCacheItem[0]).ToArray();

            Algorithm01ByDn = BuildIndexForDictRecords(Algorithm01, "distinguishedName");
            Algorithm01ByMail = BuildIndexForDictRecords(Algorithm01, "mail");
            // Runs after the two record indexes, but they share the same dictionaries. Once the
            // photo is stripped, records found through either index no longer hold thumbnailPhoto
            // either.
            ThumbnailByDn = BuildThumbnailIndexAndStrip(Algorithm01, "distinguishedName", "thumbnailPhoto");

            Algorithm02ByGroupDn = BuildIndex_GroupToItem(Algorithm02);
            Algorithm02UsersByGroupDn_UserDnKey = BuildNestedUserIndex(Algorithm02, u => u.DN);
            Algorithm02UsersByGroupDn_UserMailKey = BuildNestedUserIndex(Algorithm02, u => u.Mail);
            Algorithm02GroupsByUserMail = BuildReverseIndex_UserMailToGroups(Algorithm02);
            Algorithm02GroupsByUserDn = BuildReverseIndex_UserDnToGroups(Algorithm02);

            Algorithm03ByGroupDn = BuildIndex_MailDnList(Algorithm03, x => x.DN);
            Algorithm03ByGroupMail = BuildIndex_MailDnList(Algorithm03, x => x.Mail);

            Algorithm04ByUserDn = BuildIndex_MailDnList(Algorithm04, x => x.DN);
            Algorithm04ByUserMail = BuildIndex_MailDnList(Algorithm04, x => x.Mail);
        }

        // ------------------- Build indexes (ONE time) -------------------

        private static IReadOnlyDictionary<string, Dictionary<string, Object>> BuildIndexForDictRecords(
            IReadOnlyList<Dictionary<string, Object>> src,
            string keyName)
        {
            // The capacity is the record count, an upper bound, since records can be skipped.
            // OrdinalIgnoreCase makes CN=A and cn=a one key.
            var dict = new Dictionary<string, Dictionary<string, Object>>(src.Count, StringComparer.OrdinalIgnoreCase);

            for (int i = 0; i < src.Count; i++)
            {
                var rec = src[i];
                object v;
                if (rec == null) continue;
                // Records that are null, lack the key, or hold null under it are left out of the
                // index. They stay in Algorithm01.
                if (!rec.TryGetValue(keyName, out v) || v == null) continue;

                // A value that is not a string is keyed by its ToString text.
                var key = v as string ?? v.ToString();
                if (string.IsNullOrWhiteSpace(key)) continue;

                dict[key] = rec;
            }

            return dict;
        }

        private static IReadOnlyDictionary<string, byte[]> BuildThumbnailIndexAndStrip(
            IReadOnlyList<Dictionary<string, Object>> src,
            string dnKey,
            string photoKey)
        {
            // Keys are distinguishedName values, matched without regard to case.
            var dict = new Dictionary<string, byte[]>(src.Count, StringComparer.OrdinalIgnoreCase);

            for (int i = 0; i < src.Count; i++)
            {
                var rec = src[i];
                object dnObj, photoObj;

                if (rec == null) continue;
                // Records without a usable DN are skipped before the photo step, so they keep
                // their thumbnailPhoto entry.
                if (!rec.TryGetValue(dnKey, out dnObj) || dnObj == null) continue;

                var dn = dnObj as string ?? dnObj.ToString();
                if (string.IsNullOrWhiteSpace(dn)) continue;

                // Strip from Algorithm01 record and store bytes separately.
                if (rec.TryGetValue(photoKey, out photoObj) && photoObj != null)
                {
                    // A non-empty string is decoded as base64. Any other value is accepted only if
                    // it is already a byte array. An empty string, or any other type, leaves bytes
                    // null.
                    byte[] bytes = null;

                    // If stored as base64 string, decode it:
                    var s = photoObj as string;
                    if (s != null && s.Length > 0)
                    {
                        // Text that is not valid base64 throws FormatException. That is caught,
                        // leaving bytes null, so nothing is stored for this DN.
                        try { bytes = Convert.FromBase64String(s); }
                        catch { /* if it's not base64, ignore */ }
                    }
                    else
                    {
                        // If already byte[], accept it:
                        bytes = photoObj as byte[];
                    }

                    // Only non-empty byte arrays are stored, with a later duplicate DN replacing
                    // an earlier one. The photo entry is then removed from the record whether or
                    // not bytes were stored, so unreadable photos are also dropped from the
                    // record.
                    if (bytes != null && bytes.Length > 0)
                        dict[dn] = bytes;

                    // Remove from record so Algorithm01 stays small
                    rec.Remove(photoKey);
                }
            }

            return dict;
        }

        private static IReadOnlyDictionary<string, GroupUsersCacheItem> BuildIndex_GroupToItem(
            IReadOnlyList<GroupUsersCacheItem> groups)
        {
            // Groups with a null item or a blank DN are skipped. On a duplicate group DN, the
            // later item wins.
            var dict = new Dictionary<string, GroupUsersCacheItem>(groups.Count, StringComparer.OrdinalIgnoreCase);

            for (int i = 0; i < groups.Count; i++)
            {
                var g = groups[i];
                if (g == null || string.IsNullOrWhiteSpace(g.DN)) continue;
                dict[g.DN] = g;
            }
            return dict;
        }

        private static IReadOnlyDictionary<string, IReadOnlyDictionary<string, MailDNCacheItem>> BuildNestedUserIndex(
            IReadOnlyList<GroupUsersCacheItem> groups,
            Func<MailDNCacheItem, string> userKeySelector)
        {
            // The key selector picks DN or Mail, so one routine builds both nested indexes.
            var outer = new Dictionary<string, IReadOnlyDictionary<string, MailDNCacheItem>>(groups.Count, StringComparer.OrdinalIgnoreCase);

            for (int i = 0; i < groups.Count; i++)
            {
                var g = groups[i];
                if (g == null || string.IsNullOrWhiteSpace(g.DN)) continue;

                // An inner map is created even when Users is null. A known group with no member
                // list is then present with zero members.
                var inner = new Dictionary<string, MailDNCacheItem>(
                    (g.Users != null ? g.Users.Count : 0),
                    StringComparer.OrdinalIgnoreCase);

                if (g.Users != null)
                {
                    for (int j = 0; j < g.Users.Count; j++)
                    {
                        var u = g.Users[j];
                        if (u == null) continue;
                        var k = userKeySelector(u);
                        if (string.IsNullOrWhiteSpace(k)) continue;
                        // Members with a null or blank key are skipped. Within one group, a later
                        // member with the same key replaces the earlier one.
                        inner[k] = u;
                    }
                }

                // A repeated group DN replaces the whole inner map rather than merging with it.
                // This differs from the reverse indexes below, which merge.
                outer[g.DN] = inner;
            }

            return outer;
        }

        private static IReadOnlyDictionary<string, IReadOnlyCollection<string>> BuildReverseIndex_UserMailToGroups(
            IReadOnlyList<GroupUsersCacheItem> groups)
        {
            // This temporary map gathers group DNs in sets, so one user across many groups
            // collects all of them.
            var tmp = new Dictionary<string, HashSet<string>>(StringComparer.OrdinalIgnoreCase);

            for (int i = 0; i < groups.Count; i++)
            {
                var g = groups[i];
                // Unlike the nested index, groups with a null member list add nothing here.
                if (g == null || string.IsNullOrWhiteSpace(g.DN) || g.Users == null) continue;

                for (int j = 0; j < g.Users.Count; j++)
                {
                    var u = g.Users[j];
                    if (u == null || string.IsNullOrWhiteSpace(u.Mail)) continue;

                    HashSet<string> set;
                    if (!tmp.TryGetValue(u.Mail, out set))
                    {
                        set = new HashSet<string>(StringComparer.OrdinalIgnoreCase);
                        tmp[u.Mail] = set;
                    }
                    set.Add(g.DN);
                }
            }

            // The HashSet is stored as is, through its IReadOnlyCollection interface. The outer
            // dictionary is rebuilt to fit the IReadOnly value type.
            var final = new Dictionary<string, IReadOnlyCollection<string>>(tmp.Count, StringComparer.OrdinalIgnoreCase);
            foreach (var kv in tmp)
                final[kv.Key] = kv.Value;

            return final;
        }

        private static IReadOnlyDictionary<string, IReadOnlyCollection<string>> BuildReverseIndex_UserDnToGroups(
            IReadOnlyList<GroupUsersCacheItem> groups)
        {
            // Same merge as the mail version, keyed by the member's DN instead.
            var tmp = new Dictionary<string, HashSet<string>>(StringComparer.OrdinalIgnoreCase);

            for (int i = 0; i < groups.Count; i++)
            {
                var g = groups[i];
                if (g == null || string.IsNullOrWhiteSpace(g.DN) || g.Users == null) continue;

                for (int j = 0; j < g.Users.Count; j++)
                {
                    var u = g.Users[j];
                    if (u == null || string.IsNullOrWhiteSpace(u.DN)) continue;

                    HashSet<string> set;
                    if (!tmp.TryGetValue(u.DN, out set))
                    {
                        set = new HashSet<string>(StringComparer.OrdinalIgnoreCase);
                        tmp[u.DN] = set;
                    }
                    set.Add(g.DN);
                }
            }

            var final = new Dictionary<string, IReadOnlyCollection<string>>(tmp.Count, StringComparer.OrdinalIgnoreCase);
            foreach (var kv in tmp) final[kv.Key] = kv.Value;
            return final;
        }

        private static IReadOnlyDictionary<string, MailDNCacheItem> BuildIndex_MailDnList(
            IReadOnlyList<MailDNCacheItem> list,
            Func<MailDNCacheItem, string> keySelector)
        {
            // Shared by Algorithm03 and Algorithm04. Items that are null or have a blank key are
            // skipped, and a later duplicate key wins.
            var dict = new Dictionary<string, MailDNCacheItem>(list.Count, StringComparer.OrdinalIgnoreCase);

            for (int i = 0; i < list.Count; i++)
            {
                var it = list[i];
                if (it == null) continue;
                var k = keySelector(it);
                if (string.IsNullOrWhiteSpace(k)) continue;
                dict[k] = it;
            }

            return dict;
        }

        // ------------------- Public lookup helpers -------------------

        // Algorithm01
        public bool TryGetUserRecordByDn(string dn, out Dictionary<string, Object> rec)
        {
            // These indexes are Dictionary instances, so a null dn throws ArgumentNullException
            // rather than returning false. The record returned no longer contains thumbnailPhoto,
            // because the constructor stripped it.
            return Algorithm01ByDn.TryGetValue(dn, out rec);
        }

        public bool TryGetUserRecordByMail(string mail, out Dictionary<string, Object> rec)
        {
            return Algorithm01ByMail.TryGetValue(mail, out rec);
        }

        // Thumbnails (stored separately)
        public bool TryGetThumbnailBytesByDn(string dn, out byte[] bytes)
        {
            // The returned array is the cached instance itself. Writing to it changes what later
            // lookups return.
            return ThumbnailByDn.TryGetValue(dn, out bytes);
        }

        public string GetThumbnailBase64ByDn(string dn)
        {
            byte[] b;
            // Returns null when no thumbnail is stored for this DN. Otherwise it re-encodes the
            // stored bytes, which were decoded from base64 or taken as given.
            if (!ThumbnailByDn.TryGetValue(dn, out b)) return null;
            return Convert.ToBase64String(b);
        }

        // Algorithm02
        public bool TryGetGroup(string groupDn, out GroupUsersCacheItem group)
            => Algorithm02ByGroupDn.TryGetValue(groupDn, out group);

        /// <summary>
        /// Returns false both for an unknown group and for a missing member. A group whose Users
        /// was null is known, but contains nobody.
        /// </summary>
        public bool GroupContainsUserDn(string groupDn, string userDn)
        {
            IReadOnlyDictionary<string, MailDNCacheItem> inner;
            if (!Algorithm02UsersByGroupDn_UserDnKey.TryGetValue(groupDn, out inner)) return false;
            return inner.ContainsKey(userDn);
        }

        public bool GroupContainsUserMail(string groupDn, string userMail)
        {
            IReadOnlyDictionary<string, MailDNCacheItem> inner;
            if (!Algorithm02UsersByGroupDn_UserMailKey.TryGetValue(groupDn, out inner)) return false;
            return inner.ContainsKey(userMail);
        }

        /// <summary>
        /// The collection lists each group DN once, ignoring case, in no defined order.
        /// </summary>
        public bool TryGetGroupsByUserMail(string userMail, out IReadOnlyCollection<string> groupDns)
            => Algorithm02GroupsByUserMail.TryGetValue(userMail, out groupDns);

        public bool TryGetGroupsByUserDn(string userDn, out IReadOnlyCollection<string> groupDns)
            => Algorithm02GroupsByUserDn.TryGetValue(userDn, out groupDns);

        // Algorithm03
        public bool TryGetGroupByDn(string groupDn, out MailDNCacheItem item)
            => Algorithm03ByGroupDn.TryGetValue(groupDn, out item);

        /// <summary>
        /// These Algorithm03 lookups use a separate input from Algorithm02. TryGetGroup and
        /// TryGetGroupByDn can disagree for the same DN.
        /// </summary>
        public bool TryGetGroupByMail(string groupMail, out MailDNCacheItem item)
            => Algorithm03ByGroupMail.TryGetValue(groupMail, out item);

        // Algorithm04
        public bool TryGetUserByDn(string userDn, out MailDNCacheItem item)
            => Algorithm04ByUserDn.TryGetValue(userDn, out item);

        public bool TryGetUserByMail(string userMail, out MailDNCacheItem item)
            => Algorithm04ByUserMail.TryGetValue(userMail, out item);
    }
}
