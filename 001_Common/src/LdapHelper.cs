/*
 * Wraps System.DirectoryServices queries against Active Directory: looking up users and groups by
 * distinguished name, mail address or sAMAccountName, listing users, groups and OUs, expanding
 * nested group membership, and exporting mailbox users to JSON. Most lookups start from
 * GetRootDirectoryEntry, which reads the default naming context from RootDSE once, keeps it in a
 * static field guarded by a lock, and hands out a fresh DirectoryEntry per call for the caller to
 * dispose. Most searches set seven-second server and client limits and turn failures into an empty
 * item, false or an empty collection, logging through EventLogHelper, rather than throwing. Group
 * expansion walks memberOf breadth-first with a visited set, so cyclic nesting ends. Several mail
 * lookups escape input with EscapeLdapFilterValue, while keyword, sAMAccountName and
 * GetPropertiesByFromAddress inputs go through ToLdapSanitize instead.
 */
using Newtonsoft.Json;
using LannoBex.Common.Business;
using LannoBex.Common.Helper;
using LannoBex.Common.DirectoryServicesManager;
using System;
using System.Collections;
using System.Collections.Generic;
using System.DirectoryServices;
using System.DirectoryServices.ActiveDirectory;
using System.IO;
using System.Linq;
using System.Security.Principal;
using System.Text;

public class LdapHelper
{
    /// <summary>
    /// Lower-cased names of every public static field on LdapAttributeNameLoaders, read once by
    /// reflection when the class is first used. GetADUserAttributesWithSearcher always loads this
    /// set and leaves its members out of OtherAttributes. Because the names are lowered, every
    /// comparison against the set is case-insensitive.
    /// </summary>
    public static readonly HashSet<string> BaseAttributesLoaders = typeof(LdapAttributeNameLoaders).GetFields(System.Reflection.BindingFlags.Public | System.Reflection.BindingFlags.Static).Select(f => f.Name.ToLowerInvariant()).ToHashSet();

    /// <summary>
    /// Default naming context read from RootDSE, shared by all threads; once set, nothing here
    /// clears it, so it holds for the life of the process.
    /// </summary>
    private static string _cachedNamingContext = null;
    /// <summary>
    /// Guards the first RootDSE read so that concurrent first callers do not each query it.
    /// </summary>
    private static readonly object _namingContextLock = new object();

    /// <summary>
    /// Every call returns a new DirectoryEntry bound to the domain root, which the caller must
    /// dispose; only the naming-context string is reused between calls.
    /// </summary>
    public static DirectoryEntry GetRootDirectoryEntry()
    {
        // Double-checked locking: the outer test skips the lock once the cache is filled, and the
        // inner test stops a thread that waited on the lock from repeating the read. If RootDSE
        // yields a null or empty value, the cache stays empty and the next call reads RootDSE
        // again.
        if (string.IsNullOrEmpty(_cachedNamingContext))
        {
            lock (_namingContextLock)
            {
                if (string.IsNullOrEmpty(_cachedNamingContext))
                {
                    using (var rootDSE = new DirectoryEntry("LDAP://RootDSE"))
                    {
                        // RootDSE is bound without naming a server, so the domain comes from the
                        // logon context of the running process.
                        _cachedNamingContext = (string)rootDSE.Properties["defaultNamingContext"].Value;
                    }
                }
            }
        }

        return new DirectoryEntry("LDAP://" + _cachedNamingContext);
    }



    /// <summary>
    /// Reads one object by DN with a base-scope search and maps it to an LdapUserItem. The caller
    /// must tell three outcomes apart: an empty item when the DN converts to empty or any exception
    /// occurs, null when the bind succeeds but the search returns nothing, and a filled item
    /// otherwise. ObjectType is set to User without looking at objectClass.
    /// </summary>
    public static LdapUserItem? GetADUserAttributesWithSearcher(string distinguishedName, List<string>? attributes = null)
    {
        try
        {
            // The DN is normalised first, so the empty check and the LDAP path below both use the
            // converted form.
            distinguishedName = distinguishedName.ToConvertDistinguishedName();
            if (distinguishedName.IsNullOrEmpty())
            {
                return new LdapUserItem();
            }

            // Merge base attributes with additional attributes
            var baseAttributesLoaders = BaseAttributesLoaders.ToList();

            // A case-insensitive set, so a requested attribute that differs from a base name only
            // in case is loaded once.
            var attributeSet = new HashSet<string>(baseAttributesLoaders, StringComparer.OrdinalIgnoreCase);
            if (attributes != null)
            {
                foreach (var value in attributes)
                {
                    attributeSet.Add(value);
                }
            }

            // The search is scoped to the bound entry itself, so the (objectClass=*) filter only
            // confirms that the object exists and returns the requested attributes.
            using (var entry = GetDirectoryEntryByDistinguishedName(distinguishedName))
            using (var searcher = new DirectorySearcher(entry))
            {
                // A server or client timeout surfaces as an exception and lands in the catch
                // below, which returns an empty item.
                searcher.ServerTimeLimit = new TimeSpan(0, 0, 7);
                searcher.ClientTimeout = new TimeSpan(0, 0, 7);
                searcher.SearchScope = SearchScope.Base;
                searcher.Filter = "(objectClass=*)";
                searcher.PropertiesToLoad.Clear();

                // Add all attributes to load
                foreach (var attr in attributeSet)
                {
                    searcher.PropertiesToLoad.Add(attr);
                }

                // This is the only path that returns null: the DN was bound but the search matched
                // nothing.
                var result = searcher.FindOne();
                if (result == null)
                {
                    return null;
                }

                var props = result.Properties;
                // Only the first value of each mapped attribute is kept. The objectGUID bytes
                // become a Guid and the objectSID bytes become the string form of the SID. A
                // missing GUID leaves Guid.Empty, and missing strings stay null.
                var userItem = new LdapUserItem
                {
                    ObjectType = LdapItemTypeEnum.User,
                    ObjectGUID = props["objectGUID"]?.Count > 0 ? new Guid((byte[])props["objectGUID"][0]) : Guid.Empty,
                    ObjectSid = props["objectSID"]?.Count > 0 ? new SecurityIdentifier((byte[])props["objectSID"][0], 0).ToString() : null,
                    Name = props["name"]?.Count > 0 ? props["name"][0]?.ToString() : null,
                    SamAccountName = props["sAMAccountName"]?.Count > 0 ? props["sAMAccountName"][0]?.ToString() : null,
                    UserPrincipalName = props["userPrincipalName"]?.Count > 0 ? props["userPrincipalName"][0]?.ToString() : null,
                    DisplayName = props["displayName"]?.Count > 0 ? props["displayName"][0]?.ToString() : null,
                    DistinguishedName = props["distinguishedName"]?.Count > 0 ? props["distinguishedName"][0]?.ToString() : null,
                    OtherAttributes = new Dictionary<string, object>()
                };

                // The DN read back from the directory is normalised the same way as the input DN.
                userItem.DistinguishedName = userItem.DistinguishedName.ToConvertDistinguishedName();

                // Add other attributes dynamically
                if (attributes != null)
                {
                    // Requested names that differ only in case are handled once, and names in the
                    // base set are skipped. OtherAttributes therefore holds only extra attributes
                    // that returned at least one value, and keeps the first value only. For
                    // example, requesting department and Department, neither of which is in the
                    // base set, stores a single entry.
                    foreach (var attr in attributes.Distinct(StringComparer.OrdinalIgnoreCase))
                    {
                        if (!baseAttributesLoaders.Contains(attr, StringComparer.OrdinalIgnoreCase))
                        {
                            object? value = props[attr]?.Count > 0 ? props[attr][0] : null;
                            if (value != null)
                            {
                                userItem.OtherAttributes[attr] = value;
                            }
                        }
                    }
                }

                return userItem;
            }
        }
        catch (Exception)
        {
            // Any failure, such as a timeout or an unknown DN, yields an empty item rather than
            // null.
            return new LdapUserItem();
        }
    }


    /// <summary>
    /// Recursively gets all groups (direct and nested) for the given groups.
    /// </summary>
    /// <param name="directGroups">Distinguished names of the starting groups</param>
    /// <returns>List of all group DNs (direct and nested)</returns>
    public static List<string> GetAllGroupsTransitive(List<string> directGroups)
    {
        // Breadth-first expansion that starts from the given groups. The visited set decides both
        // the output and when the walk ends: a group's parents are fetched only the first time Add
        // succeeds. Example: start with [A], where A is in B and B is in A. A is added and queues
        // B; B is added and queues A; A is already present, so the result is A and B. A null list
        // throws in the Queue constructor.
        var allGroups = new HashSet<string>(StringComparer.OrdinalIgnoreCase);
        // 使用迭代算法代替递归，避免栈溢出
        var processQueue = new Queue<string>(directGroups);
        
        while (processQueue.Count > 0)
        {
            var groupDn = processQueue.Dequeue();
            if (allGroups.Add(groupDn))
            {
                // GetDirectGroupsOfGroup returns an empty list for non-groups and on errors, so an
                // unreadable group simply ends that branch.
                var currentGroupGroups = GetDirectGroupsOfGroup(groupDn);
                if (currentGroupGroups != null)
                {
                    foreach (var parentGroupDn in currentGroupGroups)
                    {
                        processQueue.Enqueue(parentGroupDn);
                    }
                }
            }
        }
        // The starting groups are part of the result. HashSet enumeration order is not defined, so
        // the list has no particular order.
        return allGroups.ToList();
    }

    /// <summary>
    /// Gets direct groups for a group DN via LDAP.
    /// </summary>
    /// <param name="groupDn">Group's distinguished name</param>
    /// <returns>List of group DNs</returns>
    public static List<string> GetDirectGroupsOfGroup(string groupDn)
    {
        // Base-scope search on the group itself that returns its memberOf values. The filter is
        // (objectClass=group), so a DN naming a user or any other non-group yields an empty list,
        // unlike GetDirectGroups, which accepts any object. Timeouts, malformed DNs and every
        // other failure also yield an empty list.
        try
        {
            // The DN goes into the path as given, without ToConvertDistinguishedName, so callers
            // pass values already in directory DN form, such as those read from memberOf.
            using (var entry = new DirectoryEntry("LDAP://" + groupDn))
            using (var searcher = new DirectorySearcher(entry))
            {
                searcher.ServerTimeLimit = new TimeSpan(0, 0, 7);
                searcher.ClientTimeout = new TimeSpan(0, 0, 7);
                searcher.SearchScope = SearchScope.Base;
                searcher.Filter = "(objectClass=group)";
                searcher.PropertiesToLoad.Clear();
                searcher.PropertiesToLoad.Add("memberOf");
                var result = searcher.FindOne();
                if (result != null && result.Properties["memberOf"] != null)
                {
                    // memberOf is multi-valued, and each value is turned into a DN string with
                    // ToString.
                    return result.Properties["memberOf"].Cast<object>().Select(x => x.ToString()).ToList();
                }
            }
        }
        catch
        {
            // ignore errors, return empty list
        }
        return new List<string>();
    }

    /// <summary>
    /// Retrieves specified attributes for a user or group via LDAP using distinguished name.
    /// </summary>
    /// <param name="distinguishedName">Distinguished name</param>
    /// <param name="attributes">Attributes to load</param>
    /// <returns>Dictionary of attribute name and value</returns>
    public static Dictionary<string, object?> GetAttributesWithSearcher(string distinguishedName, List<string> attributes)
    {
        // Case-insensitive keys, so callers can read an attribute back with any casing of its
        // name.
        var result = new Dictionary<string, object?>(StringComparer.OrdinalIgnoreCase);
        distinguishedName = distinguishedName.ToConvertDistinguishedName();
        // An empty DN returns an empty dictionary before any directory call; it never falls back
        // to the root entry.
        if (distinguishedName.IsNullOrEmpty())
        {
            return result;
        }

        // The try also covers both loops, so a null attributes list or a failure partway through
        // returns the entries gathered so far, possibly none.
        try
        {
            using (var entry = GetDirectoryEntryByDistinguishedName(distinguishedName))
            using (var searcher = new DirectorySearcher(entry))
            {
                searcher.ServerTimeLimit = new TimeSpan(0, 0, 7);
                searcher.ClientTimeout = new TimeSpan(0, 0, 7);
                searcher.SearchScope = SearchScope.Base;
                searcher.Filter = "(objectClass=*)";
                searcher.PropertiesToLoad.Clear();
                foreach (var attr in attributes)
                {
                    searcher.PropertiesToLoad.Add(attr);
                }
                var searchResult = searcher.FindOne();
                if (searchResult != null)
                {
                    var props = searchResult.Properties;
                    foreach (var attr in attributes)
                    {
                        // Only the first value is kept. Attributes without values are left out
                        // rather than stored as null, so ContainsKey tells whether a value exists.
                        object? value = props[attr]?.Count > 0 ? props[attr][0] : null;
                        if (value != null)
                        {
                            result[attr] = value;
                        }
                    }
                }
            }
        }
        catch
        {
            // ignore errors, return what we have
        }
        return result;
    }

    /// <summary>
    /// The caller owns and must dispose the returned entry. A DN that converts to empty yields the
    /// domain root entry rather than an error, so a search built on it starts at the top of the
    /// domain.
    /// </summary>
    public static DirectoryEntry GetDirectoryEntryByDistinguishedName(string distinguishedName)
    {
        distinguishedName = distinguishedName.ToConvertDistinguishedName();
        if (distinguishedName.IsNullOrEmpty())
        {
            return GetRootDirectoryEntry();
        }
        else
        {
            return new DirectoryEntry("LDAP://" + distinguishedName);
        }
    }

    /// <summary>
    /// Returns true only when the object exists and one of its objectClass values equals user,
    /// ignoring case. An empty DN, no match or any exception gives false, and exceptions are
    /// logged.
    /// </summary>
    public static bool IsADUserByDistinguishedName(string distinguishedName)
    {
        distinguishedName = distinguishedName.ToConvertDistinguishedName();
        if (string.IsNullOrWhiteSpace(distinguishedName))
        {
            return false;
        }

        try
        {
            using (var entry = new DirectoryEntry("LDAP://" + distinguishedName))
            using (var searcher = new DirectorySearcher(entry))
            {
                searcher.ServerTimeLimit = new TimeSpan(0, 0, 7);
                searcher.ClientTimeout = new TimeSpan(0, 0, 7);

                // The DN is escaped for the filter; with base scope the bind to the DN already
                // picks the object.
                searcher.Filter = $"(distinguishedName={EscapeLdapFilterValue(distinguishedName)})";
                searcher.PropertiesToLoad.Clear();
                // objectClass is the only attribute loaded because it is the only one read below.
                searcher.PropertiesToLoad.Add("objectClass");
                searcher.SearchScope = SearchScope.Base;

                var result = searcher.FindOne();
                if (result == null)
                {
                    return false;
                }

                // objectClass is multi-valued. For AD users this will typically include "user".
                var objectClasses = result.Properties["objectClass"];
                // The loop stops at the first user value; with classes top, person,
                // organizationalPerson and user, it returns true on the fourth.
                for (var i = 0; i < objectClasses.Count; i++)
                {
                    var oc = objectClasses[i]?.ToString();
                    if (string.Equals(oc, "user", StringComparison.OrdinalIgnoreCase))
                    {
                        return true;
                    }
                }

                return false;
            }
        }
        catch (Exception ex)
        {
            EventLogHelper.WriteError("LdapHelper IsADUserByDistinguishedName " + distinguishedName + " " + ex.Message);
            return false;
        }
    }

    public static bool IsADGroupByDistinguishedName(string distinguishedName)
    {
        // The null-conditional call turns a null DN into null, which the blank test then rejects
        // with false.
        distinguishedName = distinguishedName?.ToConvertDistinguishedName();

        if (string.IsNullOrWhiteSpace(distinguishedName))
        {
            return false;
        }

        try
        {
            using (var entry = new DirectoryEntry("LDAP://" + distinguishedName))
            using (var searcher = new DirectorySearcher(entry))
            {
                // Bind directly to the DN
                searcher.SearchScope = SearchScope.Base;

                searcher.ServerTimeLimit = TimeSpan.FromSeconds(7);
                searcher.ClientTimeout = TimeSpan.FromSeconds(7);

                // Group check
                searcher.Filter = "(objectClass=group)";
                // Nothing is added to PropertiesToLoad, and no attribute is read; only whether
                // FindOne finds the object under the group filter matters.
                searcher.PropertiesToLoad.Clear();

                // Return true if the DN exists and is a group
                return searcher.FindOne() != null;
            }
        }
        catch (System.Runtime.InteropServices.COMException)
        {
            // DN does not exist → not an AD group
            return false;
        }
        catch (Exception ex)
        {
            // COMException is caught above without logging. Any other exception is logged with the
            // DN before false is returned; the specific catch has to come first for both to
            // compile.
            EventLogHelper.WriteError("LdapHelper IsADGroupByDistinguishedName " + distinguishedName + " " + ex.Message);
            return false;
        }
    }

    // Determine AD group by fromAddress/SMTP address(distributed group only supports email address matching)
    public static bool IsADGroupByFromAddress(string fromAddress)
    {
        // Accepts a bare address or a display form, reduces it to the address, escapes it, and
        // then searches the whole domain for a group whose mail or SMTP proxy address matches it.
        if (string.IsNullOrWhiteSpace(fromAddress))
        {
            return false;
        }

        var smtp = ExtractSmtpAddress(fromAddress);
        if (string.IsNullOrWhiteSpace(smtp))
        {
            return false;
        }

        // Escape the default LDAP filter values to avoid filter injection and special character issues.
        var safe = EscapeLdapFilterValue(smtp);

        try
        {
            using (var entry = GetRootDirectoryEntry())
            using (var searcher = new DirectorySearcher(entry))
            {
                // Must use subtree: the group object may reside in any OU (Computers, Builtin, Test OU, etc.)
                searcher.SearchScope = SearchScope.Subtree;
                // A SizeLimit of 1 lets the server stop after the first match, since only
                // existence is needed.
                searcher.SizeLimit = 1;

                searcher.ServerTimeLimit = TimeSpan.FromSeconds(7);
                searcher.ClientTimeout = TimeSpan.FromSeconds(7);

                // Only the minimum set of attributes is returned to reduce payload and speed things up
                searcher.PropertiesToLoad.Clear();
                searcher.PropertiesToLoad.Add("objectClass");

                // Exact match:
                // can cover mail or proxyAddresses (allow with or without SMTP: prefix, case-insensitive)
                searcher.Filter =
                    "(&(objectCategory=group)" +
                    "(| " +
                      "(mail=" + safe + ")   " +
                      "(proxyAddresses=SMTP:" + safe + ")   " +
                      "(proxyAddresses=smtp:" + safe + ")" +
                    "))";

                var result = searcher.FindOne();
                if (result == null) return false;

                // objectCategory=group already narrows the filter, and this loop checks the
                // returned objectClass values for group as well. Any exception, including a
                // timeout, is logged with the address and gives false.
                var classes = result.Properties["objectClass"];
                for (int i = 0; i < classes.Count; i++)
                {
                    if (string.Equals(classes[i]?.ToString(), "group", StringComparison.OrdinalIgnoreCase))
                        return true;
                }

                return false;
            }
        }
        catch (Exception ex)
        {
            EventLogHelper.WriteError("LdapHelper IsADGroupByFromAddress " + smtp + " " + ex.Message);
            return false;
        }
    }

    // Utility method: extract smtp address
    private static string? ExtractSmtpAddress(string input)
    {
        // Null or whitespace input returns null, which both callers treat as blank.
        input = input?.Trim();
        if (string.IsNullOrEmpty(input)) return null;

        // Typical: "Name <smtp@domain>"
        var lt = input.LastIndexOf('<');
        // LastIndexOf takes the last bracket pair, so "A <a@x> B <b@y>" yields b@y. If '>' comes
        // before '<', or either one is missing, the trimmed input is returned unchanged.
        var gt = input.LastIndexOf('>');
        if (lt >= 0 && gt > lt)
            return input.Substring(lt + 1, gt - lt - 1).Trim();

        // Otherwise assume it is already a bare smtp address
        return input;
    }

    // Escapes a value for use inside an LDAP search filter (RFC 4515)
    private static string EscapeLdapFilterValue(string value)
    {
        // Null or empty input is returned as it is.
        if (string.IsNullOrEmpty(value)) return value;

        var builder = new StringBuilder(value.Length);
        foreach (var ch in value)
        {
            // Backslash, asterisk, both parentheses and NUL each become a backslash followed by
            // two hex digits, and every other character is copied. Example: a*b(c) becomes
            // a\2ab\28c\29, so the asterisk is matched literally instead of acting as a wildcard.
            switch (ch)
            {
                case '\\': builder.Append("\\5c"); break;
                case '*': builder.Append("\\2a"); break;
                case '(': builder.Append("\\28"); break;
                case ')': builder.Append("\\29"); break;
                case '\0': builder.Append("\\00"); break;
                default: builder.Append(ch); break;
            }
        }
        return builder.ToString();
    }

    // Retrieve a list of mail-enabled users
    public static List<LdapUserItem> GetAllUsers(string keyword)
    {
        // Lists users whose name, sAMAccountName, userPrincipalName or mail contains the keyword,
        // or all matching users when the keyword is empty. Errors are logged, and whatever was
        // collected before the failure is still sorted and returned, so an empty list can mean no
        // match or a failed search.
        var users = new List<LdapUserItem>();
        try
        {
            if (!keyword.IsNullOrEmpty())
            {
                keyword = keyword.ToLdapSanitize();
            }

            // The sanitised keyword is wrapped in wildcards, so ann becomes *ann* and matches
            // anywhere in the value. An empty keyword gives *, which matches any object that has
            // the attribute.
            var searchPattern = keyword.IsNullOrEmpty() ? "*" : "*" + keyword + "*";

            using (var entry = GetRootDirectoryEntry())
            using (var searcher = new DirectorySearcher(entry))
            {
                searcher.ServerTimeLimit = new TimeSpan(0, 0, 7);
                searcher.ClientTimeout = new TimeSpan(0, 0, 7);
                // A nonzero PageSize makes FindAll fetch results in pages of 1500, so result sets
                // larger than one server response still come back in full.
                searcher.PageSize = 1500;

                searcher.PropertiesToLoad.Add("name");
                searcher.PropertiesToLoad.Add("objectGUID");
                searcher.PropertiesToLoad.Add("objectSID");
                searcher.PropertiesToLoad.Add("sAMAccountName");
                searcher.PropertiesToLoad.Add("userPrincipalName");
                searcher.PropertiesToLoad.Add("displayName");
                searcher.PropertiesToLoad.Add("distinguishedName");

                //(objectClass=User) cannot retrieve computer accounts, "objectClass=User" and "objectClass=unclassified" cannot distinguish between user and inetOrgPerson
                //(&(objectClass=User)(objectCategory=person)) -- Query for objects that are both users and persons.This is a more accurate way of distinguishing between user and inetOrgPerson.

                searcher.Filter =
                    "(&(objectCategory=User)(objectClass=person)" +
                    "(|" +
                      "(name=" + (searchPattern) + ")" +
                      "(sAMAccountName=" + (searchPattern) + ")" +
                      "(userPrincipalName=" + (searchPattern) + ")" +
                      "(mail=" + (searchPattern) + ")" +
                    "))";

                // The using block disposes the result collection, and each SearchResult is read
                // while the collection is still open.
                using (var results = searcher.FindAll())
                {
                    foreach (SearchResult result in results)
                    {
                        var user = new LdapUserItem();
                        user.ObjectType = LdapItemTypeEnum.User;
                        user.Name = result.GetPropertyValue("name");

                        // GUID and SID are read only when present. Absent ones leave Guid.Empty
                        // and a null SID, which the check below rejects.
                        if (result.IsExistsProperty("objectGUID"))
                        {
                            user.ObjectGUID = new Guid((byte[])result.Properties["objectGUID"][0]);
                        }

                        if (result.IsExistsProperty("objectSID"))
                        {
                            // Keep the same behavior/encoding as the existing implementation in this project.
                            user.ObjectSid = new SecurityIdentifier((byte[])result.Properties["objectSID"][0], 0).ToString();
                        }


                        // Entries that lack either a GUID or a SID are dropped, so the list holds
                        // only objects that carry both identifiers.
                        if (user.ObjectGUID != Guid.Empty && !user.ObjectSid.IsNullOrEmpty())
                        {
                            user.SamAccountName = result.GetPropertyValue("sAMAccountName");
                            user.UserPrincipalName = result.GetPropertyValue("userPrincipalName");
                            user.DisplayName = result.GetPropertyValue("displayName");
                            user.DistinguishedName = result.GetPropertyValue("distinguishedName");
                            user.DistinguishedName = user.DistinguishedName.ToConvertDistinguishedName();

                            users.Add(user);
                        }
                    }
                }
            }
        }
        catch (Exception ex)
        {
            EventLogHelper.WriteError("LdapHelper GetAllUsers " + ex.Message);
        }

        // Sorted by sAMAccountName with the default string comparer; this also runs after an
        // error, on the partial list.
        users = users.OrderBy(x => x.SamAccountName).ToList();
        return users;
    }

    /// <summary>
    /// Finds a user by mail or by an smtp: proxy address. Every path returns a non-null item: an
    /// empty one for empty input, no match or an error, and a filled one otherwise. When the match
    /// lacks a GUID or a SID, the item carries only the type, the name and whichever identifier was
    /// present.
    /// </summary>
    public static LdapUserItem? GetSingleUser(string fromAddress)
    {
        // Starting with an empty item lets the empty-input, no-match and catch paths return it
        // instead of null.
        LdapUserItem? user = new LdapUserItem();
        try
        {
            if (fromAddress.IsNullOrEmpty())
            {
                return user;
            }

            using (var entry = GetRootDirectoryEntry())
            using (var searcher = new DirectorySearcher(entry))
            {
                searcher.ServerTimeLimit = new TimeSpan(0, 0, 7);
                searcher.ClientTimeout = new TimeSpan(0, 0, 7);
                searcher.PageSize = 1500;

                searcher.PropertiesToLoad.Add("name");
                searcher.PropertiesToLoad.Add("objectGUID");
                searcher.PropertiesToLoad.Add("objectSID");
                searcher.PropertiesToLoad.Add("sAMAccountName");
                searcher.PropertiesToLoad.Add("userPrincipalName");
                searcher.PropertiesToLoad.Add("displayName");
                searcher.PropertiesToLoad.Add("distinguishedName");

                //(objectClass=User) cannot retrieve computer accounts, "objectClass=User" and "objectClass=unclassified" cannot distinguish between user and inetOrgPerson
                //(&(objectClass=User)(objectCategory=person)) -- Query for objects that are both users and persons.This is a more accurate way of distinguishing between user and inetOrgPerson.

                searcher.Filter =
                    "(&(objectCategory=User)" +
                    "(|" +
                      "(mail=" + EscapeLdapFilterValue(fromAddress) + ")" +
                      "(proxyAddresses=smtp:" + EscapeLdapFilterValue(fromAddress) + ")" +
                    "))";

                // FindOne returns only the first match; if several objects share the address, only
                // one of them is mapped.
                var result = searcher.FindOne();
                if (result != null)
                {
                    user = new LdapUserItem();
                    user.ObjectType = LdapItemTypeEnum.User;
                    user.Name = result.GetPropertyValue("name");
                    if (result.IsExistsProperty("objectGUID"))
                    {
                        user.ObjectGUID = new Guid((byte[])result.Properties["objectGUID"][0]);
                    }

                    if (result.IsExistsProperty("objectSID"))
                    {
                        // Keep the same behavior/encoding as the existing implementation in this project.
                        user.ObjectSid = new SecurityIdentifier((byte[])result.Properties["objectSID"][0], 0).ToString();
                    }

                    if (user.ObjectGUID != Guid.Empty && !user.ObjectSid.IsNullOrEmpty())
                    {
                        user.SamAccountName = result.GetPropertyValue("sAMAccountName");
                        user.UserPrincipalName = result.GetPropertyValue("userPrincipalName");
                        user.DisplayName = result.GetPropertyValue("displayName");
                        user.DistinguishedName = result.GetPropertyValue("distinguishedName");
                        user.DistinguishedName = user.DistinguishedName.ToConvertDistinguishedName();
                    }

                    return user;
                }
            }
        }
        catch (Exception ex)
        {
            EventLogHelper.WriteError("LdapHelper GetSingleUser " + ex.Message);
        }

        return user;
    }

    /// <summary>
    /// Returns the DN of the first group whose mail or smtp: proxy address equals the input. Empty
    /// input, no match or an error gives an empty string. The DN is returned as read, without
    /// ToConvertDistinguishedName, unlike the user lookups.
    /// </summary>
    public static string? GetSingleGroup(string fromAddress)
    {
        string dn = string.Empty;
        try
        {
            if (fromAddress.IsNullOrEmpty())
            {
                return dn;
            }

            using (var entry = GetRootDirectoryEntry())
            using (var searcher = new DirectorySearcher(entry))
            {
                searcher.ServerTimeLimit = new TimeSpan(0, 0, 7);
                searcher.ClientTimeout = new TimeSpan(0, 0, 7);
                searcher.PageSize = 1500;
                // distinguishedName is the only attribute loaded because it is the only value
                // returned.
                searcher.PropertiesToLoad.Add("distinguishedName");

                searcher.Filter =
                    "(&(objectCategory=Group)" +
                    "(|" +
                      "(mail=" + EscapeLdapFilterValue(fromAddress) + ")" +
                      "(proxyAddresses=smtp:" + EscapeLdapFilterValue(fromAddress) + ")" +
                    "))";

                var result = searcher.FindOne();
                if (result != null)
                {
                    dn = result.GetPropertyValue("distinguishedName");
                }
            }

            return dn;
        }
        catch (Exception ex)
        {
            EventLogHelper.WriteError("LdapHelper GetSingleGroup " + ex.Message);
        }

        return dn;
    }

    // Retrieve all user groups
    public static List<LdapUserItem> GetAllGroups(string keyword = "")
    {
        // Lists groups whose name contains the keyword, or every group for an empty keyword, as
        // LdapUserItem entries typed Group. As in GetAllUsers, entries missing a GUID or SID are
        // dropped, errors are logged, and the partial list is still sorted, here by Name.
        var groups = new List<LdapUserItem>();
        try
        {
            if (!keyword.IsNullOrEmpty())
            {
                keyword = keyword.ToLdapSanitize();
            }

            // Same wildcard wrapping as GetAllUsers: sales becomes *sales*.
            var searchPattern = keyword.IsNullOrEmpty() ? "*" : "*" + keyword + "*";

            using (var entry = GetRootDirectoryEntry())
            using (var searcher = new DirectorySearcher(entry))
            {
                searcher.ServerTimeLimit = new TimeSpan(0, 0, 7);
                searcher.ClientTimeout = new TimeSpan(0, 0, 7);
                searcher.PageSize = 1500;

                searcher.PropertiesToLoad.Add("name");
                searcher.PropertiesToLoad.Add("objectGUID");
                searcher.PropertiesToLoad.Add("objectSID");
                searcher.PropertiesToLoad.Add("sAMAccountName");
                searcher.PropertiesToLoad.Add("userPrincipalName");
                searcher.PropertiesToLoad.Add("displayName");
                searcher.PropertiesToLoad.Add("distinguishedName");

                searcher.Filter = "(&(objectCategory=Group)(name=" + (searchPattern) + "))";

                using (var results = searcher.FindAll())
                {
                    foreach (SearchResult result in results)
                    {
                        var user = new LdapUserItem();
                        user.ObjectType = LdapItemTypeEnum.Group;

                        // Name is set only when present, so a group without one keeps the item's
                        // default Name.
                        if (result.IsExistsProperty("name"))
                        {
                            user.Name = result.GetPropertyValue("name");
                        }

                        if (result.IsExistsProperty("objectGUID"))
                        {
                            user.ObjectGUID = new Guid((byte[])result.Properties["objectGUID"][0]);
                        }

                        if (result.IsExistsProperty("objectSID"))
                        {
                            // Keep the same behavior/encoding as the existing implementation in this project.
                            user.ObjectSid = new SecurityIdentifier((byte[])result.Properties["objectSID"][0], 0).ToString();
                        }


                        if (user.ObjectGUID != Guid.Empty && !user.ObjectSid.IsNullOrEmpty())
                        {
                            user.SamAccountName = result.GetPropertyValue("sAMAccountName");
                            user.UserPrincipalName = result.GetPropertyValue("userPrincipalName");
                            user.DisplayName = result.GetPropertyValue("displayName");
                            user.DistinguishedName = result.GetPropertyValue("distinguishedName");
                            user.DistinguishedName = user.DistinguishedName.ToConvertDistinguishedName();
                            groups.Add(user);
                        }
                    }
                }
            }
        }
        catch (Exception ex)
        {
            EventLogHelper.WriteError("LdapHelper GetAllGroups " + ex.Message);
        }

        groups = groups.OrderBy(x => x.Name).ToList();
        return groups;
    }

    /// <summary>
    /// Gets all nested (direct and recursive parent) groups for a given user/group distinguished name.
    /// </summary>
    /// <param name="distinguishedName">User or group DN</param>
    /// <returns>List of group DNs (all nested groups, including direct and recursive parent groups)</returns>
    public static List<string> GetNestedGroupsByDistinguishedName(string distinguishedName)
    {
        // Hands the normalised DN to the string overload with null direct groups, so that overload
        // reads memberOf itself and expands it breadth-first. The starting DN is not listed unless
        // nesting cycles back to it: for a group G in H, with H in G, the result holds H and G.
        distinguishedName = distinguishedName.ToConvertDistinguishedName();
        if (distinguishedName.IsNullOrEmpty())
        {
            return new List<string>();
        }
        // 只获取所有嵌套组DN，不获取名称
        return GetAllGroupsTransitive(distinguishedName, null);
    }

    /// <summary>
    /// Builds a dictionary, including AllMemberOf, for every active mailbox user under ldapPath and
    /// writes them as indented JSON, replacing any existing file. A null or empty attribute list
    /// returns before the directory or the file is touched.
    /// </summary>
    public static void WriteAllActiveMailboxUsersToJson(string ldapPath, string outputJsonFile, List<string> attributes)
    {
        if (attributes == null || attributes.Count == 0)
        {
            return;
        }
        var resultList = new List<Dictionary<string, object?>>();
        // The lazy sequence is drained here, so the directory connection stays open until the last
        // user is processed, and all users are held in memory before serialising.
        foreach (var user in GetAllActiveMailboxUsersAsDictionary(ldapPath, attributes, true))
        {
            resultList.Add(user);
        }

        var json = Newtonsoft.Json.JsonConvert.SerializeObject(resultList, Formatting.Indented);
        // Passing Encoding.UTF8 makes WriteAllText write a byte order mark before the JSON.
        System.IO.File.WriteAllText(outputJsonFile, json, Encoding.UTF8);
        Console.WriteLine("DONE. Output: " + outputJsonFile);
    }

    // 根据属性列表获取所有邮箱用户，返回格式为属性名、属性值（一对多）的字典（Dictionary<string, List<string>>），并可选包含AllMemberOf
    public static IEnumerable<Dictionary<string, object?>> GetAllActiveMailboxUsersAsDictionary(string ldapPath, List<string> attributes, bool includeAllMemberOf = false)
    {
        // Iterator method: nothing runs until the caller enumerates, and the entry, the searcher
        // and the result collection stay open until enumeration ends or the enumerator is
        // disposed. No timeouts are set and nothing is caught here, so a directory failure
        // surfaces in the caller's foreach.
        using (var entry = new DirectoryEntry(ldapPath))
        using (var searcher = new DirectorySearcher(entry))
        {
            // Matches person-category user objects that have msExchMailboxGuid set and whose
            // userAccountControl does not have bit value 2, the disabled flag that IsDisabledUser
            // also tests.
            searcher.Filter = "(&(objectClass=user)(objectCategory=person)(!(userAccountControl:1.2.840.113556.1.4.803:=2))(msExchMailboxGuid=*))";
            searcher.SearchScope = SearchScope.Subtree;
            // 加载请求的属性（去重，忽略大小写）
            foreach (var property in attributes.Distinct(StringComparer.OrdinalIgnoreCase)) searcher.PropertiesToLoad.Add(property);
            searcher.PageSize = 1500;

            // 分页查询并流式处理
            using (var results = searcher.FindAll())
            foreach (SearchResult result in results)
            {
                // Each user gets a fresh case-insensitive dictionary with a key for every
                // requested attribute, set to null when the attribute has no values.
                var dictionary = new Dictionary<string, object?>(StringComparer.OrdinalIgnoreCase);

                // 处理请求的属性
                foreach (var attribute in attributes)
                {
                    if (result.Properties.Contains(attribute) && result.Properties[attribute].Count > 0)
                    {
                        object? value = null;
                        // objectSID and objectGUID are recognised by name and become a SID string
                        // and a Guid. Every other attribute is converted according to how many
                        // values it has and their types.
                        if (attribute.Equals("objectSID", StringComparison.OrdinalIgnoreCase))
                        {
                            value = new SecurityIdentifier((byte[])result.Properties[attribute][0], 0).ToString();
                        }
                        else if (attribute.Equals("objectGUID", StringComparison.OrdinalIgnoreCase))
                        {
                            value = new Guid((byte[])result.Properties[attribute][0]);
                        }
                        else if (result.Properties[attribute].Count == 1)
                        {
                            var raw = result.Properties[attribute][0];
                            // A single binary value becomes Base64 text; for example, bytes 1, 2,
                            // 3 give AQID. An empty byte array gives null.
                            if (raw is byte[] bytes)
                            {
                                // Output as Base64, preserving rawness instead of UTF8 decoding
                                value = (bytes.Length > 0) ? Convert.ToBase64String(bytes) : null;
                            }
                            else
                            {
                                value = raw;
                            }
                        }
                        else
                        {
                            object?[] values = result.Properties[attribute].Cast<object>().ToArray();
                            // A multi-valued attribute becomes a string array of Base64 when every
                            // value is binary, and otherwise the raw object array, so mixed binary
                            // and text values stay unconverted.
                            if (values.All(x => x is byte[]))
                            {
                                value = values.Select(x => Convert.ToBase64String((byte[])x!)).ToArray();
                            }
                            else
                            {
                                value = values;
                            }
                        }
                        dictionary[attribute] = value;
                    }
                    else
                    {
                        dictionary[attribute] = null;
                    }
                }
                // 处理AllMemberOf（递归查找）
                if (includeAllMemberOf)
                {
                    // memberOf直接取
                    List<string>? directMemberOf = null;
                    // memberOf is present in the result only when the caller requested it;
                    // otherwise the direct groups are read again by DN.
                    if (result.Properties.Contains("memberOf") && result.Properties["memberOf"].Count > 0)
                    {
                        directMemberOf = result.Properties["memberOf"].Cast<object>().Select(x => x.ToString()).ToList();
                    }
                    else
                    {
                        // 没有memberOf时按DN查询直接所属组
                        if (dictionary.ContainsKey("distinguishedName") && dictionary["distinguishedName"] is string dn)
                        {
                            // This fallback needs distinguishedName among the requested
                            // attributes, holding a string; without it, the direct groups are
                            // empty.
                            directMemberOf = GetDirectGroups(dn);
                        }
                        else
                        {
                            directMemberOf = new List<string>();
                        }
                    }
                    // AllMemberOf also depends on a requested distinguishedName: without one, the
                    // key holds an empty list even when memberOf was loaded. With a DN, the direct
                    // groups found above seed the expansion, so they are not fetched a second
                    // time.
                    var currentGroupDn = dictionary.ContainsKey("distinguishedName") && dictionary["distinguishedName"] is string dn2 ? dn2 : null;
                    if (!string.IsNullOrWhiteSpace(currentGroupDn))
                    {
                        dictionary["AllMemberOf"] = GetAllGroupsTransitive(currentGroupDn, directMemberOf);
                    }
                    else
                    {
                        dictionary["AllMemberOf"] = new List<string>();
                    }
                }

                // Each dictionary is handed over as soon as it is built, so the caller sees users
                // while paging continues.
                yield return dictionary;
            }
        }
    }

    /// <summary>
    /// 获取用户直接所属组（memberOf）
    /// </summary>
    public static List<string> GetDirectGroups(string dn)
    {
        // 如果传入DN为空，返回空列表
        if (string.IsNullOrWhiteSpace(dn)) return new List<string>();
        // Differs from GetDirectGroupsOfGroup only in accepting any object class, so it serves
        // users as well as groups. The DN goes into the path as given, and every failure returns
        // an empty list.
        try
        {
            using (var entry = new DirectoryEntry("LDAP://" + dn))
            using (var searcher = new DirectorySearcher(entry))
            {
                searcher.ServerTimeLimit = new TimeSpan(0, 0, 7); // 服务器侧查询超时7秒
                searcher.ClientTimeout = new TimeSpan(0, 0, 7);   // 客户端侧查询超时7秒

                searcher.Filter = "(objectClass=*)"; // 匹配目录条目（近似所有对象）
                searcher.SearchScope = SearchScope.Base; // 仅查指定的目录对象本身
                searcher.PropertiesToLoad.Add("memberOf"); // 只需返回memberOf属性
                var result = searcher.FindOne();// 只需取第一个符合的记录

                // 解析并返回memberOf属性的字符串列表；若未定义或无值则返回空列表
                if (result != null && result.Properties["memberOf"] != null)
                {
                    // 强制转换为字符串的集合
                    return result.Properties["memberOf"].Cast<object>().Select(x => x.ToString()).ToList();
                }
            }
        }
        catch (Exception)
        {
        }
        // 异常/无结果等情况返回空集合
        return new List<string>();
    }

    /// <summary>
    /// 递归查询并返回用户所在全部组的DN（支持嵌套组，全部加入，无层级限制，健壮防环）
    /// </summary>
    /// <param name="dn">通过某条属性（如distinguishedName）传入的用户DN</param>
    /// <param name="directGroups">用户直接组，可选传入</param>
    /// <returns>该用户所有直接/间接组的DN去重列表</returns>
    public static List<string> GetAllGroupsTransitive(string dn, List<string>? directGroups = null)
    {
        // 通过ToConvertDistinguishedName规范化DN格式
        dn = dn.ToConvertDistinguishedName();
        // 用于存放所有已查询过的组DN（防止重复查询和死循环，HashSet自动去重）
        var allGroups = new HashSet<string>(StringComparer.OrdinalIgnoreCase); // 忽略大小写
        // A DN that normalises to empty returns an empty list before any directory call.
        if (dn.IsNullOrEmpty()) return allGroups.ToList();
        // 使用队列进行宽度优先遍历，避免递归栈溢出
        var queue = new Queue<string>();
        // 用户直接组初始入队（或传入）
        directGroups = (directGroups == null) ? GetDirectGroups(dn) : directGroups;
        // A caller-supplied list is used as given, even when empty; only null triggers a
        // GetDirectGroups lookup for the DN.
        foreach (var x in directGroups) {
            queue.Enqueue(x);  // 遍历用户所在的每一个直接组
        }

        // 队列BFS（宽度优先遍历），逐层查询所有嵌套组，自动防环
        while (queue.Count > 0)
        {
            var groupDn = queue.Dequeue();  // 取出队首组DN（当前组）
            if (allGroups.Add(groupDn))      // Add返回true表示首次加入，防止重复
            {
                var parentGroups = GetDirectGroups(groupDn);  // 获取该组的直接父组
                foreach (var parent in parentGroups)
                {
                    queue.Enqueue(parent);   // 将父组加入队列，形成递归查询效果
                }
            }
        }
        // 返回所有去重后的组DN列表（包括直接和所有嵌套父组，无任何层数、数量限制）
        return allGroups.ToList();
    }


    /// <summary>
    /// Lists the distinguished names of the OUs directly below the domain root, or below the given
    /// DN, sorted. Errors are logged, and the names gathered so far are still sorted and returned.
    /// </summary>
    public static List<string> GetOUTree(string? distinguishedNameFilter = null)
    {
        var list = new List<string>();
        try
        {
            using (var entry = GetRootDirectoryEntry())
            {
                if (!string.IsNullOrWhiteSpace(distinguishedNameFilter))
                {
                    // Setting Path before the searcher is created makes the search start at the
                    // given DN, used as given, without ToConvertDistinguishedName.
                    entry.Path = "LDAP://" + distinguishedNameFilter;
                }

                using (var searcher = new DirectorySearcher(entry))
                {
                    searcher.PageSize = 1500;
                    // A SizeLimit of 0 sets no client-side cap, and paging at 1500 lets large OU
                    // levels come back whole.
                    searcher.SizeLimit = 0;
                    searcher.Filter = "(objectClass=organizationalUnit)";
                    // OneLevel returns only the immediate child OUs, not the starting object or
                    // deeper levels; deeper OUs need another call with a returned DN.
                    searcher.SearchScope = SearchScope.OneLevel;
                    searcher.PropertiesToLoad.Clear();
                    searcher.PropertiesToLoad.Add("distinguishedName");

                    using (var results = searcher.FindAll())
                    {
                        foreach (SearchResult result in results)
                        {
                            if (result.IsExistsProperty("distinguishedName"))
                            {
                                list.Add(result.Properties["distinguishedName"][0].ToString());
                            }
                        }
                    }
                }
            }
        }
        catch (Exception ex)
        {
            EventLogHelper.WriteError("LdapHelper GetOUTree error with " + distinguishedNameFilter + " " + ex.Message);
        }

        // Sorts with the default culture-aware string comparison.
        list.Sort();
        return list;
    }

    // Retrieve your own LDAP root name
    public static string GetLdapRootName()
    {
        try
        {
            using (var entry = GetRootDirectoryEntry())
            {
                return entry.Path;
            }
        }
        catch (Exception ex)
        {
            EventLogHelper.WriteError("LdapHelper GetLdapRootName " + ex.Message);
            return string.Empty;
        }
    }

    // Reads all attribute names of the "user" schema class from the forest schema and caches them.
    public static List<string> GetUserAttributes()
    {
        // The user-class attribute names are cached in SharedMemory under a fixed key. After one
        // successful read, later calls return the cached list without touching the schema.
        var cacheKey = "AD-GetUserAttributes";
        var cache = SharedMemory.Get<List<string>>(cacheKey);
        if (cache == null)
        {
            var list = new List<string>();
            try
            {
                // Reads the schema of the current forest, not the domain root used by the other
                // methods.
                var context = new DirectoryContext(DirectoryContextType.Forest);
                using (var schema = ActiveDirectorySchema.GetSchema(context))
                {
                    var userClass = schema.FindClass("user");
                    // GetAllProperties covers both the mandatory and the optional attributes of
                    // the class.
                    var properties = userClass.GetAllProperties();
                    foreach (ActiveDirectorySchemaProperty property in properties)
                    {
                        list.Add(property.Name);
                    }
                }

                list.Sort();
                SharedMemory.AddOrUpdate(cacheKey, list);
                cache = list;
            }
            catch (Exception ex)
            {
                // On failure nothing is cached and the method returns null; the next call tries
                // the schema again.
                EventLogHelper.WriteError("LdapHelper GetUserAttributes " + ex.Message);
            }
        }

        return cache;
    }

    /// <summary>
    /// Looks up the first user whose mail equals the address and tests the disabled bit of
    /// userAccountControl. No address, no match or any error gives false, so an unknown address
    /// reads as not disabled.
    /// </summary>
    public static bool IsDisabledUser(string fromAddress)
    {
        if (fromAddress.IsNullOrEmpty())
        {
            return false;
        }

        try
        {
            using (var entry = GetRootDirectoryEntry())
            using (var searcher = new DirectorySearcher(entry))
            {
                searcher.ServerTimeLimit = new TimeSpan(0, 0, 7);
                searcher.ClientTimeout = new TimeSpan(0, 0, 7);

                searcher.PageSize = 1500;
                // Unlike GetSingleUser, this matches mail only, not proxyAddresses, and filters on
                // objectClass=user rather than objectCategory.
                searcher.Filter = "(&(objectClass=user)(mail=" + EscapeLdapFilterValue(fromAddress) + "))";

                searcher.PropertiesToLoad.Add("userAccountControl");

                var result = searcher.FindOne();
                if (result != null)
                {
                    // Bit value 2 marks a disabled account: 514 (512 + 2) returns true, and 512
                    // returns false.
                    return (((int)result.Properties["userAccountControl"][0] & 2) != 0);
                }
            }
        }
        catch (Exception ex)
        {
            EventLogHelper.WriteError("LdapHelper IsDisabledUser " + fromAddress + " " + ex.Message);
        }

        return false;
    }

    /// <summary>
    /// Get all attribute values of a user object (Active Directory) by sAMAccountName.  
    /// 根据 sAMAccountName 获取用户对象指定属性列表的值（Active Directory），并将每个属性的所有属性值作为列表返回。
    /// </summary>
    /// <param name="sAMAccountName">
    /// sAMAccountName of the user. If the input contains '@', only the part before '@' is used.   
    /// 要查询的用户 sAMAccountName；如带'@'则自动只截取@前部分。
    /// </param>
    /// <returns>
    /// Dictionary where key is attribute name, and value is List of attribute values.   
    /// 返回的字典：key 为属性名，value 为属性的所有值的列表（可能有些属性为空列表）。
    /// </returns>
    public static Dictionary<string, List<object>> GetPropertiesBySamAccountName(string sAMAccountName, List<string>? properties)
    {
        // Case-insensitive keys, so callers can look up attributes with any casing.
        var result = new Dictionary<string, List<object>>(StringComparer.OrdinalIgnoreCase);

        // Return empty result if input is null/empty
        // 如果输入为空则直接返回空结果
        if (string.IsNullOrEmpty(sAMAccountName))
        {
            return result;
        }

        // Handle sAMAccountName with domain prefix (user@domain)
        // Use only part before '@' since sAMAccountName must not contain '@'
        // 处理带域名前缀的 sAMAccountName (user@domain)，sAMAccountName 不允许包含 '@'
        var samAccountNameValue = sAMAccountName.Contains("@") ? sAMAccountName.LeftOrRight('@', true, false) : sAMAccountName;
        // The '@' form is cut down before sanitising. A value that is empty after sanitising
        // returns the empty dictionary without searching.
        samAccountNameValue = samAccountNameValue.ToLdapSanitize();
        if (string.IsNullOrEmpty(samAccountNameValue))
        {
            return result;
        }

        try
        {
            using (var entry = GetRootDirectoryEntry())
            using (var searcher = new DirectorySearcher(entry))
            {
                searcher.ServerTimeLimit = TimeSpan.FromSeconds(7);
                searcher.ClientTimeout = TimeSpan.FromSeconds(7);
                searcher.PageSize = 1500;

                // With no requested properties, PropertiesToLoad stays empty, and the searcher
                // then returns every attribute it can read for the object.
                if (properties != null && properties.Count > 0)
                {
                    foreach (var property in properties.Distinct(StringComparer.OrdinalIgnoreCase))
                    {
                        searcher.PropertiesToLoad.Add(property);
                    }
                }

                // Query all attributes of the user (using sAMAccountName as filter)
                // 查询用户对象的属性（使用 sAMAccountName 作为过滤条件）
                searcher.Filter = "(sAMAccountName=" + samAccountNameValue + ")";
                // The filter has no object-class term, so the first object of any class with that
                // sAMAccountName is read.
                var searchResult = searcher.FindOne();
                if (searchResult != null)
                {
                    // Without requested properties, all returned property names are used
                    foreach (var property in (properties != null && properties.Count > 0) ? properties : searchResult.Properties.PropertyNames.Cast<string>().ToList())
                    {
                        // Collect all values of each attribute, ensure results list for every attribute
                        // 收集每个属性所有值，确保每个属性都在结果中 - 单值或多值都统一为 List<object>
                        var values = new List<object>();
                        // A requested attribute that the object lacks still gets a key with an
                        // empty list, so every requested name appears in the result.
                        if (searchResult.Properties.Contains(property))
                        {
                            foreach (var value in searchResult.Properties[property])
                            {
                                values.Add(value);
                            }
                        }

                        result[property] = values;
                    }
                }
            }
        }
        catch (Exception ex)
        {
            // Errors are logged with the original input, and the dictionary is returned with
            // whatever was filled before the failure.
            EventLogHelper.WriteError("LdapHelper GetPropertiesBySamAccountName " + sAMAccountName + " " + ex.Message);
        }

        return result;
    }

    /// <summary>
    /// Get all properties and their values of an AD user object by fromAddress via LDAP.  
    /// 通过LDAP getAddress获取AD用户对象所有属性名及其属性值
    /// </summary>
    /// <param name="fromAddress">Email address of the user/组条目</param>
    /// <returns>
    /// Dictionary of {属性名: [属性值1, 属性值2, ...]}
    /// </returns>
    public static Dictionary<string, List<object>> GetPropertiesByFromAddress(string fromAddress, List<string>? properties)
    {
        // Same shape as GetPropertiesBySamAccountName, but it matches on mail, and the address
        // goes through ToLdapSanitize rather than EscapeLdapFilterValue.
        var result = new Dictionary<string, List<object>>(StringComparer.OrdinalIgnoreCase);

        if (string.IsNullOrEmpty(fromAddress))
        {
            return result;
        }

        fromAddress = fromAddress.ToLdapSanitize();
        if (string.IsNullOrEmpty(fromAddress))
        {
            return result;
        }

        try
        {
            using (var entry = GetRootDirectoryEntry())
            using (var searcher = new DirectorySearcher(entry))
            {
                searcher.ServerTimeLimit = TimeSpan.FromSeconds(7);
                searcher.ClientTimeout = TimeSpan.FromSeconds(7);
                searcher.PageSize = 1500;

                if (properties != null && properties.Count > 0)
                {
                    foreach (var property in properties.Distinct(StringComparer.OrdinalIgnoreCase))
                    {
                        searcher.PropertiesToLoad.Add(property);
                    }
                }

                // Query the attributes of the object (using mail as filter)
                // 查询对象的属性（使用 mail 作为过滤条件）
                searcher.Filter = "(mail=" + fromAddress + ")";
                // Only the first object with that exact mail value is read, whatever its class, so
                // a group that holds the address can be returned.
                var searchResult = searcher.FindOne();
                if (searchResult != null)
                {
                    // Without requested properties, all returned property names are used
                    foreach (var property in (properties != null && properties.Count > 0) ? properties : searchResult.Properties.PropertyNames.Cast<string>().ToList())
                    {
                        var values = new List<object>();
                        if (searchResult.Properties.Contains(property))
                        {
                            foreach (var value in searchResult.Properties[property])
                            {
                                values.Add(value);
                            }
                        }

                        // Every requested name gets a list, which is empty when the object has no
                        // value for it.
                        result[property] = values;
                    }
                }
            }
        }
        catch (Exception ex)
        {
            EventLogHelper.WriteError("LdapHelper GetPropertiesBySamAccountName " + fromAddress + " " + ex.Message);
        }

        return result;
    }


    /// <summary>
    /// Classifies a name from its characters alone, without any directory lookup.
    /// </summary>
    public static NameFormatEnum IdentifyNameFormat(string input)
    {
        if (input.IsNullOrEmpty())
        {
            return NameFormatEnum.Unknown;
        }

        // Lower-casing first lets the CN=, OU= and DC= tests below match any casing, since both
        // sides pass through ToLowerEng.
        input = input.ToLowerEng();

        // A slash with no '=' counts as canonical: example.com/Users/user1 gives CanonicalName,
        // while CN=a/b,DC=x contains '=' and falls through to the DN test.
        if (input.Contains("/") && !input.Contains("="))
        {
            return NameFormatEnum.CanonicalName;
        }

        // Any cn=, ou= or dc= substring marks a DN; anything else, such as a bare address or
        // account name, is Unknown.
        if (input.Contains("CN=".ToLowerEng()) || input.Contains("OU=".ToLowerEng()) || input.Contains("DC=".ToLowerEng()))
        {
            return NameFormatEnum.DistinguishedName;
        }

        return NameFormatEnum.Unknown;
    }


    /// <summary>
    /// Convert Active Directory ObjectName to Distinguished Name (DN) format.  
    /// 将 AD ObjectName 转换为 DN 格式。
    /// </summary>
    /// <param name="canonicalName">ObjectName, e.g. "example.com/Sales/Users/jdoe"</param>
    /// <returns>Distinguished Name (DN) string or original ObjectName if invalid</returns>
    public static string CanonicalNameToDistinguishedName(string canonicalName)
    {
        // Empty input returns an empty string. Input with fewer than two slashes is returned
        // unchanged, because it cannot hold a domain, a container and a leaf.
        if (canonicalName.IsNullOrEmpty())
        {
            return string.Empty;
        }

        if (!canonicalName.Contains("/"))
        {
            return canonicalName;
        }

        // The minimum ObjectName must contain two "/" separators
        if (canonicalName.Count(x => x == '/') < 2)
        {
            return canonicalName;
        }

        try
        {
            // Worked example: example.com/Sales/Users/user1 splits into example.com, Sales, Users
            // and user1. The domain gives DC=example,DC=com, and the rest, reversed, gives
            // OU=user1, OU=Users, OU=Sales, whose first entry becomes CN=user1. The result is
            // CN=user1,OU=Users,OU=Sales,DC=example,DC=com.
            var parts = canonicalName.Split('/');

            // DC parts from first segment before '/'
            var dcParts = parts[0].Split('.').Select(d => "DC=" + d);

            // OU parts from the rest, reversed for correct hierarchical order
            var ouParts = parts.Skip(1).Reverse().Select(ou => "OU=" + ou).ToList();

            // CN part, from last path element, with the "OU=" prefix removed
            var cnPart = "CN=" + ouParts[0].Substring(3);
            // After this removal, ouParts lists the containers nearest the leaf first; with
            // exactly two slashes, a.b/X/y gives CN=y,OU=X,DC=a,DC=b.
            ouParts.RemoveAt(0);  // Remove CN part from OU list

            // Compose DN: CN + OUs + DCs, separated by commas
            return cnPart + "," + string.Join(",", ouParts) + "," + string.Join(",", dcParts);
        }
        catch (Exception ex)
        {
            // Any exception is logged and the input is returned unchanged, the same result as the
            // early returns for input that is not a canonical name.
            EventLogHelper.WriteError("LdapHelper CanonicalNameToDistinguishedName " + canonicalName + " " + ex.Message);
            return canonicalName;
        }
    }
}
