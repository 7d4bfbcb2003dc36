// Stands in for System.DirectoryServices.DirectorySearcher, SearchScope, SearchResult, SearchResultCollection,
// ResultPropertyCollection and ResultPropertyValueCollection (System.DirectoryServices.dll): only the members LannoBex
// calls. A search is one LDAP search below the SearchRoot's DN, run by Novell.Directory.Ldap through LdapServer.
using System.Collections;
using System.Collections.Generic;
using System.Collections.Specialized;
using System.Linq;
using System.Text.RegularExpressions;
using Novell.Directory.Ldap;

namespace System.DirectoryServices
{
    /// <summary>
    /// How deep a search goes below its root.
    /// </summary>
    public enum SearchScope
    {
        Base = 0,
        OneLevel = 1,
        Subtree = 2
    }

    /// <summary>
    /// An LDAP search below a DirectoryEntry.
    /// </summary>
    public class DirectorySearcher : IDisposable
    {
        /// <summary>
        /// Searches below the given entry, everything by default: filter (objectClass=*), subtree, all attributes.
        /// </summary>
        public DirectorySearcher(DirectoryEntry searchRoot)
        {
            SearchRoot = searchRoot;
        }

        /// <summary>
        /// The entry the search starts from.
        /// </summary>
        public DirectoryEntry SearchRoot { get; set; }

        /// <summary>
        /// The LDAP filter (RFC 4515); blanks between its parts are allowed, as ADSI and OpenLDAP's libldap allow them.
        /// </summary>
        public string Filter { get; set; } = "(objectClass=*)";

        /// <summary>
        /// The attributes to return; empty means all user attributes.
        /// </summary>
        public StringCollection PropertiesToLoad { get; } = new StringCollection();

        /// <summary>
        /// Base, OneLevel or Subtree (the default).
        /// </summary>
        public SearchScope SearchScope { get; set; } = SearchScope.Subtree;

        /// <summary>
        /// Non-zero asks for all results page by page; here the whole result comes in one answer (the server sets no size limit).
        /// </summary>
        public int PageSize { get; set; }

        /// <summary>
        /// Most results to return; 0 means no limit.
        /// </summary>
        public int SizeLimit { get; set; }

        /// <summary>
        /// Time the server may spend on the search (whole seconds).
        /// </summary>
        public TimeSpan ServerTimeLimit { get; set; }

        /// <summary>
        /// Time the client waits for the answer.
        /// </summary>
        public TimeSpan ClientTimeout { get; set; }

        /// <summary>
        /// The first matching object, or null.
        /// </summary>
        public SearchResult FindOne()
        {
            return Search(1).FirstOrDefault();
        }

        /// <summary>
        /// All matching objects.
        /// </summary>
        public SearchResultCollection FindAll()
        {
            return new SearchResultCollection(Search(SizeLimit));
        }

        private List<SearchResult> Search(int sizeLimit)
        {
            var constraints = new LdapSearchConstraints
            {
                MaxResults = sizeLimit,
                ServerTimeLimit = (int)ServerTimeLimit.TotalSeconds,
                TimeLimit = (int)ClientTimeout.TotalMilliseconds,
                ReferralFollowing = false
            };
            var filter = Regex.Replace(Filter, @"(?<=[()&|!])\s+(?=[()])", string.Empty);
            var attributes = PropertiesToLoad.Count == 0 ? null : PropertiesToLoad.Cast<string>().ToArray();
            var baseDn = SearchRoot.DistinguishedName;
            return LdapServer.Run(conn =>
            {
                var list = new List<SearchResult>();
                var results = conn.Search(baseDn, (int)SearchScope, filter, attributes, false, constraints);
                while (results.hasMore())
                {
                    try
                    {
                        var entry = results.next();
                        list.Add(new SearchResult(entry.DN, LdapServer.ToProperties(entry)));
                    }
                    catch (LdapReferralException)
                    {
                        // A referral to another server is not followed.
                    }
                    catch (LdapException ex) when (ex.ResultCode == LdapException.SIZE_LIMIT_EXCEEDED)
                    {
                        break;
                    }
                }
                return list;
            });
        }

        /// <summary>
        /// Nothing is held open.
        /// </summary>
        public void Dispose()
        {
        }
    }

    /// <summary>
    /// One object found by a search.
    /// </summary>
    public class SearchResult
    {
        private readonly string _distinguishedName;

        internal SearchResult(string distinguishedName, Dictionary<string, List<object>> properties)
        {
            _distinguishedName = distinguishedName;
            Properties = new ResultPropertyCollection(properties);
        }

        /// <summary>
        /// The returned attributes by name, ignoring case.
        /// </summary>
        public ResultPropertyCollection Properties { get; }

        /// <summary>
        /// The found object as a DirectoryEntry, to read all its attributes or change them.
        /// </summary>
        public DirectoryEntry GetDirectoryEntry()
        {
            return new DirectoryEntry("LDAP://" + _distinguishedName);
        }
    }

    /// <summary>
    /// The results of FindAll.
    /// </summary>
    public class SearchResultCollection : ReadOnlyCollectionBase, IDisposable
    {
        internal SearchResultCollection(List<SearchResult> results)
        {
            InnerList.AddRange(results);
        }

        /// <summary>
        /// Nothing is held open.
        /// </summary>
        public void Dispose()
        {
        }
    }

    /// <summary>
    /// The attributes of a SearchResult; an absent name gives an empty collection.
    /// </summary>
    public class ResultPropertyCollection
    {
        private readonly Dictionary<string, List<object>> _values;

        internal ResultPropertyCollection(Dictionary<string, List<object>> values)
        {
            _values = values;
        }

        /// <summary>
        /// The values of one attribute.
        /// </summary>
        public ResultPropertyValueCollection this[string name] => new ResultPropertyValueCollection(_values.TryGetValue(name, out var values) ? values : new List<object>());

        /// <summary>
        /// Whether the attribute was returned.
        /// </summary>
        public bool Contains(string propertyName)
        {
            return _values.ContainsKey(propertyName);
        }

        /// <summary>
        /// The names of the returned attributes.
        /// </summary>
        public ICollection PropertyNames => _values.Keys.ToList();
    }

    /// <summary>
    /// The values of one attribute of a SearchResult.
    /// </summary>
    public class ResultPropertyValueCollection : ReadOnlyCollectionBase
    {
        internal ResultPropertyValueCollection(List<object> values)
        {
            InnerList.AddRange(values);
        }

        /// <summary>
        /// One value.
        /// </summary>
        public object this[int index] => InnerList[index];
    }
}
